/*
 * Builds the whole visual tree of SendView in code: a fixed-size root grid holding a three-step
 * header, a name field with an underline, an animated refresh button, a read-only programme
 * DataGrid and a bottom row of action buttons. Each interactive element is wired to a handler
 * method on the view, such as OnPointerPressedOutside, OnRefreshClick or OnProgrammeSelected.
 * Elements that other code looks up are named and registered in one name scope, which is attached
 * to the view and completed only after the last registration. Most colors and the corner radius
 * come from resource lookups, and the two icon templates are built lazily by SendViewTemplates.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using ReactiveUI.Avalonia;
using Pages;
using Models;

namespace Views
{
    public partial class SendView : ReactiveUserControl<SendViewModel>
    {
        /// <summary>
        /// Declared unsafe because the icon templates below are handed over as function pointers to
        /// static builder methods in SendViewTemplates.
        /// </summary>
        private static unsafe void BuildTree(IServiceProvider serviceProvider, SendView view)
        {
            // The context carries the service provider, a namespace info provider and the
            // PageViewModel.SendViewDocument identifier, and it is later captured by the deferred
            // template factories. Its root and intermediate root are both set to the view, so
            // anything resolved through it sees the view as the top of the tree.
            var context = new global::CompiledAvaloniaXaml.XamlIlContext.Context<SendView>(serviceProvider, new object[] { global::CompiledAvaloniaXaml.CompiledStyles.NamespaceInfoProvider.Singleton }, PageViewModel.SendViewDocument);
            context.RootObject = view;
            context.IntermediateRoot = view;
            // Every Register call below adds to this scope. The scope is attached to the view and
            // completed only at the end, so any new named element must be registered before that
            // point.
            var nameScope = context.AvaloniaNameScope;

            // Sets Name and registers under that same name, so the element's Name and its lookup
            // key in the scope always match.
            void Register(StyledElement element, string name)
            {
                element.Name = name;
                nameScope.Register(name, element);
            }

            // Binds to the resource observable instead of reading the resource once, so the
            // property follows the resource whenever the lookup result changes, for example when
            // the element joins a tree that defines the key or when resources are swapped.
            static void BindResource(Control control, AvaloniaProperty property, object key)
            {
                control.Bind(property, control.GetResourceObservable(key));
            }

            // Builds a keyframe that sets ScaleX and ScaleY to the same value, so the target grows
            // uniformly. The cue string is parsed with the invariant culture, so the result does
            // not depend on the user's number format.
            static KeyFrame ScaleKeyFrame(string cue, double scale)
            {
                var keyFrame = new KeyFrame { Cue = Cue.Parse(cue, CultureInfo.InvariantCulture) };
                keyFrame.Setters.Add(new Setter(ScaleTransform.ScaleXProperty, scale));
                keyFrame.Setters.Add(new Setter(ScaleTransform.ScaleYProperty, scale));
                return keyFrame;
            }

            // Handlers registered with this fire when the event is raised on the element itself or
            // bubbles up from a child. Events already marked handled are not delivered, because
            // handledEventsToo is not passed.
            const RoutingStrategies routing = RoutingStrategies.Direct | RoutingStrategies.Bubble;

            // The view asks for at least 500 by 500, while the root grid below is fixed at 620 by
            // 600 and centered horizontally.
            view.MinWidth = 500;
            view.MinHeight = 500;
            ScrollViewer.SetVerticalScrollBarVisibility(view, ScrollBarVisibility.Disabled);

            var rootGrid = new Grid();
            view.Content = rootGrid;
            Register(rootGrid, PageViewModel.MainGridName);
            rootGrid.Height = 600;
            rootGrid.Width = 620;
            rootGrid.AddHandler(InputElement.PointerPressedEvent, view.OnPointerPressedOutside, routing);
            rootGrid.VerticalAlignment = VerticalAlignment.Top;
            rootGrid.HorizontalAlignment = HorizontalAlignment.Center;
            // The negative top margin moves the whole layout 10 pixels up into the space above the
            // view's top edge.
            rootGrid.Margin = new Thickness(0, -10, 0, 0);

            // Applies only to an Ellipse that carries the class in PageViewModel.뙇뙠. No element is
            // given that class here, so the pulse runs only while other code adds it.
            var pulseStyle = new Style(x => x.OfType<Ellipse>().Class(PageViewModel.뙇뙠));
            // 10,000,000 ticks of 100 ns each give one second per iteration. With Alternate, every
            // other iteration plays backwards.
            var pulseAnimation = new Animation
            {
                Duration = TimeSpan.FromTicks(10000000),
                PlaybackDirection = PlaybackDirection.Alternate,
                IterationCount = IterationCount.Parse(PageViewModel.InfiniteIterations),
            };
            // Scales 1 → 1.25 → 1. On the 40-pixel refresh ellipse the peak is 50 pixels, which
            // exactly fills the 50-by-50 refresh grid.
            pulseAnimation.Children.Add(ScaleKeyFrame(PageViewModel.AnimationStart, 1d));
            pulseAnimation.Children.Add(ScaleKeyFrame(PageViewModel.AnimationMiddle, 1.25d));
            pulseAnimation.Children.Add(ScaleKeyFrame(PageViewModel.AnimationEnd, 1d));
            pulseStyle.Animations.Add(pulseAnimation);
            rootGrid.Styles.Add(pulseStyle);

            // Applies only to a Button that carries the class in PageViewModel.뙇뙇. It drives the
            // RotateTransform set as the refresh button's RenderTransform further down.
            var spinStyle = new Style(x => x.OfType<Button>().Class(PageViewModel.뙇뙇));
            var spinAnimation = new Animation
            {
                Duration = TimeSpan.FromTicks(10000000),
                PlaybackDirection = PlaybackDirection.Normal,
                IterationCount = IterationCount.Parse(PageViewModel.InfiniteIterations),
            };
            // The only keyframe is at the end cue, so the angle is interpolated from the
            // transform's current angle, 0 for a new RotateTransform, up to 360. With Normal
            // direction each one-second iteration is one full clockwise turn.
            var spinKeyFrame = new KeyFrame { Cue = Cue.Parse(PageViewModel.AnimationEnd, CultureInfo.InvariantCulture) };
            spinKeyFrame.Setters.Add(new Setter(RotateTransform.AngleProperty, 360d));
            spinAnimation.Children.Add(spinKeyFrame);
            spinStyle.Animations.Add(spinAnimation);
            rootGrid.Styles.Add(spinStyle);

            // Added first, so it sits beneath all later siblings in the same grid cell and catches
            // presses on otherwise empty space.
            var canvas = new Canvas();
            rootGrid.Children.Add(canvas);
            // 0x00FFFFFF is white with zero alpha, so the canvas is invisible. Because it has a
            // brush rather than no background, it still takes part in hit testing and receives
            // pointer presses.
            canvas.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
            canvas.AddHandler(InputElement.PointerPressedEvent, view.OnPointerPressedOutside, routing);

            // Header of three chevron-shaped steps. All shapes and texts share the single cell of
            // stepsGrid and are placed by their margins.
            var stepsBorder = new Border();
            rootGrid.Children.Add(stepsBorder);
            BindResource(stepsBorder, Border.CornerRadiusProperty, PageViewModel.DialogCornerRadiusKey);
            stepsBorder.HorizontalAlignment = HorizontalAlignment.Center;
            stepsBorder.Margin = new Thickness(0, 0, 16, 0);

            var stepsGrid = new Grid();
            stepsBorder.Child = stepsGrid;
            Register(stepsGrid, PageViewModel.StepsGridName);
            stepsGrid.Height = 40;
            stepsGrid.VerticalAlignment = VerticalAlignment.Top;
            stepsGrid.HorizontalAlignment = HorizontalAlignment.Center;

            var firstStepShape = new Polygon();
            stepsGrid.Children.Add(firstStepShape);
            Register(firstStepShape, PageViewModel.FirstStepShapeName);
            // With Stretch.Fill the point coordinates only define the outline, which is scaled to
            // 180 by 40. Here the points span x 30–220 and y −17.5–22.5, a 190-by-40 box, so x
            // shrinks by 180/190 and y stays as drawn.
            firstStepShape.Stretch = Stretch.Fill;
            firstStepShape.Width = 180;
            firstStepShape.Height = 40;
            firstStepShape.Fill = new ImmutableSolidColorBrush(0xFFFFFFFFu);
            // The tip at x 30 points left, and the flat edge is on the right.
            firstStepShape.Points = new[] { new Point(50, 22.5), new Point(30, 2.5), new Point(50, -17.5), new Point(220, -17.5), new Point(220, 22.5) };
            firstStepShape.Margin = new Thickness(18, 19, 0, 0);
            firstStepShape.VerticalAlignment = VerticalAlignment.Center;
            firstStepShape.HorizontalAlignment = HorizontalAlignment.Left;
            // ScaleX −1 mirrors the shape around its center, the default render-transform origin,
            // so the tip ends up on the right and the left edge becomes flat. This makes it the
            // opening chevron.
            firstStepShape.RenderTransform = new ScaleTransform { ScaleX = -1 };

            var firstStepText = new TextBlock();
            stepsGrid.Children.Add(firstStepText);
            Register(firstStepText, PageViewModel.FirstStepTextName);
            firstStepText.Margin = new Thickness(44, 18, 0, 0);
            firstStepText.VerticalAlignment = VerticalAlignment.Center;
            firstStepText.Text = global::Renrozo.Resources.Resources.SongsAcquisition;
            firstStepText.TextWrapping = TextWrapping.Wrap;
            BindResource(firstStepText, TextBlock.ForegroundProperty, PageViewModel.WindowBackgroundBrushKey);
            firstStepText.FontSize = 15;
            firstStepText.FontWeight = FontWeight.Bold;
            firstStepText.FontStyle = FontStyle.Normal;
            firstStepText.TextAlignment = TextAlignment.Left;

            var secondStepShape = new Polygon();
            stepsGrid.Children.Add(secondStepShape);
            Register(secondStepShape, PageViewModel.SecondStepShapeName);
            secondStepShape.Stretch = Stretch.Fill;
            secondStepShape.Width = 180;
            secondStepShape.Height = 40;
            secondStepShape.Fill = new ImmutableSolidColorBrush(0xFFFFFFFFu);
            // The notch at x 14 on the left and the tip at x 136 on the right form the middle
            // chevron. No horizontal alignment is set, so the default stretch alignment with a
            // fixed width of 180 centers the shape, and the left margin of 29 shifts it right from
            // the center.
            secondStepShape.Points = new[] { new Point(122, 22.5), new Point(136, 2.5), new Point(122, -17.5), new Point(0, -17.5), new Point(14, 2.5), new Point(0, 22.5) };
            secondStepShape.Margin = new Thickness(29, 19, 0, 0);
            secondStepShape.VerticalAlignment = VerticalAlignment.Center;

            var secondStepText = new TextBlock();
            stepsGrid.Children.Add(secondStepText);
            Register(secondStepText, PageViewModel.SecondStepTextName);
            secondStepText.Margin = new Thickness(24, 18, 0, 0);
            secondStepText.VerticalAlignment = VerticalAlignment.Center;
            secondStepText.Text = global::Renrozo.Resources.Resources.FinalReview;
            secondStepText.TextWrapping = TextWrapping.Wrap;
            BindResource(secondStepText, TextBlock.ForegroundProperty, PageViewModel.WindowBackgroundBrushKey);
            secondStepText.FontSize = 15;
            secondStepText.FontWeight = FontWeight.Bold;
            secondStepText.FontStyle = FontStyle.Normal;
            secondStepText.TextAlignment = TextAlignment.Center;

            var thirdStepShape = new Polygon();
            stepsGrid.Children.Add(thirdStepShape);
            Register(thirdStepShape, PageViewModel.ThirdStepShapeName);
            thirdStepShape.Stretch = Stretch.Fill;
            thirdStepShape.Width = 180;
            thirdStepShape.Height = 40;
            // Unlike the first two steps, this one is filled with the BlueKey resource, and its
            // label is white instead of using the window background brush, so the third step is
            // the highlighted one.
            BindResource(thirdStepShape, Shape.FillProperty, PageViewModel.BlueKey);
            // The notch at x 67 cuts into the left side, and the right edge is flat, making it the
            // closing chevron. The left margin of 329 places it at the right end of the row.
            thirdStepShape.Points = new[] { new Point(50, 22.5), new Point(67, 2.5), new Point(50, -17.5), new Point(220, -17.5), new Point(220, 22.5) };
            thirdStepShape.Margin = new Thickness(329, 19, 0, 0);
            thirdStepShape.VerticalAlignment = VerticalAlignment.Center;
            thirdStepShape.HorizontalAlignment = HorizontalAlignment.Left;

            var thirdStepText = new TextBlock();
            stepsGrid.Children.Add(thirdStepText);
            Register(thirdStepText, PageViewModel.ThirdStepTextName);
            thirdStepText.Margin = new Thickness(0, 18, 48, 0);
            thirdStepText.VerticalAlignment = VerticalAlignment.Center;
            thirdStepText.Text = global::Renrozo.Resources.Resources.SendToSiae;
            thirdStepText.TextWrapping = TextWrapping.Wrap;
            thirdStepText.Foreground = new ImmutableSolidColorBrush(0xFFFFFFFFu);
            thirdStepText.FontSize = 15;
            thirdStepText.FontWeight = FontWeight.Bold;
            thirdStepText.FontStyle = FontStyle.Normal;
            thirdStepText.TextAlignment = TextAlignment.Right;

            // Sits 50 pixels from the top, below the 40-pixel step row, in the same root grid
            // cell.
            var searchPanel = new StackPanel();
            rootGrid.Children.Add(searchPanel);
            Register(searchPanel, PageViewModel.DataBorderoStackPanelName);
            searchPanel.VerticalAlignment = VerticalAlignment.Top;
            searchPanel.Margin = new Thickness(0, 50, 0, 0);
            searchPanel.HorizontalAlignment = HorizontalAlignment.Center;
            searchPanel.Orientation = Orientation.Vertical;

            var searchBox = new TextBox();
            searchPanel.Children.Add(searchBox);
            Register(searchBox, PageViewModel.NomeBorderoTextName);
            // Initial text is taken from PageViewModel.뙰. Edits are handled when focus leaves the
            // box, through OnNameLostFocus, not on every keystroke.
            searchBox.Text = PageViewModel.뙰;
            // Zero padding and zero minimum height let the box shrink to fit its 20-point text, so
            // the underline border below sits right under the text.
            searchBox.Padding = new Thickness(0);
            searchBox.MinHeight = 0;
            searchBox.AddHandler(InputElement.LostFocusEvent, view.OnNameLostFocus, routing);
            searchBox.Classes.Add(PageViewModel.NomeBorderoTextBoxName);
            searchBox.TextAlignment = TextAlignment.Center;
            searchBox.TextWrapping = TextWrapping.NoWrap;
            BindResource(searchBox, TemplatedControl.ForegroundProperty, PageViewModel.PrimaryTextBrushKey);
            searchBox.FontWeight = FontWeight.Bold;
            searchBox.FontSize = 20;
            searchBox.VerticalAlignment = VerticalAlignment.Top;

            var searchUnderline = new Border();
            searchPanel.Children.Add(searchUnderline);
            Register(searchUnderline, PageViewModel.NomeBorderoUnderlineName);
            searchUnderline.Height = 4;
            // Only the bottom edge is drawn, 2 pixels thick, inside a 4-pixel-high border, which
            // produces a plain line under the text box.
            searchUnderline.BorderThickness = new Thickness(0, 0, 0, 2);
            BindResource(searchUnderline, Border.BorderBrushProperty, PageViewModel.PrimaryTextBrushKey);

            // The 50-by-50 grid at top 88 holds a 40-pixel ellipse and a 40-pixel button stacked
            // at its top, which leaves 10 pixels of room for the pulse to grow to 1.25 scale.
            var refreshGrid = new Grid();
            rootGrid.Children.Add(refreshGrid);
            Register(refreshGrid, PageViewModel.RicaricaGridName);
            refreshGrid.Width = 50;
            refreshGrid.Height = 50;
            refreshGrid.Margin = new Thickness(0, 88, 0, 0);
            refreshGrid.VerticalAlignment = VerticalAlignment.Top;
            refreshGrid.HorizontalAlignment = HorizontalAlignment.Center;

            var refreshEllipse = new Ellipse();
            refreshGrid.Children.Add(refreshEllipse);
            Register(refreshEllipse, PageViewModel.AnimazioneLogoEllipseName);
            refreshEllipse.Height = 40;
            refreshEllipse.Width = 40;
            BindResource(refreshEllipse, Shape.FillProperty, PageViewModel.BlueKey);
            BindResource(refreshEllipse, Shape.StrokeProperty, PageViewModel.BlueKey);
            refreshEllipse.VerticalAlignment = VerticalAlignment.Top;
            refreshEllipse.HorizontalAlignment = HorizontalAlignment.Center;
            // The pulse style animates ScaleTransform properties, which take effect through this
            // RenderTransform, so it has to be a ScaleTransform.
            refreshEllipse.RenderTransform = new ScaleTransform();

            var refreshButton = new Button();
            refreshGrid.Children.Add(refreshButton);
            Register(refreshButton, PageViewModel.RicaricaButtonName);
            refreshButton.AddHandler(Button.ClickEvent, view.OnRefreshClick, routing);
            refreshButton.Height = 40;
            refreshButton.Width = 40;
            refreshButton.VerticalAlignment = VerticalAlignment.Top;
            refreshButton.HorizontalAlignment = HorizontalAlignment.Center;
            ToolTip.SetTip(refreshButton, global::Renrozo.Resources.Resources.Refresh);
            // Same for the spin style: the rotation it animates acts on this RotateTransform.
            refreshButton.RenderTransform = new RotateTransform();
            // The button's look comes entirely from this template. The context is pushed as parent
            // while the deferred factory is created and popped right after, so the icon built
            // later by SendViewTemplates.BuildRefreshIcon resolves against this template. The push
            // and pop must stay paired.
            var refreshTemplate = new ControlTemplate();
            context.PushParent(refreshTemplate);
            refreshTemplate.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)(delegate*<IServiceProvider, object>)&SendViewTemplates.BuildRefreshIcon, context);
            context.PopParent();
            refreshButton.Template = refreshTemplate;

            // Starts at 136, just under the refresh grid, which ends at 138, so the table's top
            // edge overlaps it by 2 pixels. The shadow is parsed from the
            // PageViewModel.TableShadow string.
            var gridBorder = new Border();
            rootGrid.Children.Add(gridBorder);
            gridBorder.Margin = new Thickness(20, 136, 20, 0);
            gridBorder.VerticalAlignment = VerticalAlignment.Top;
            gridBorder.BoxShadow = BoxShadows.Parse(PageViewModel.TableShadow);

            // Read-only table of programmes with single selection. OnProgrammeSelected reacts to
            // selection changes, and pointer presses on the grid also reach
            // OnPointerPressedOutside.
            var programGrid = new DataGrid();
            gridBorder.Child = programGrid;
            Register(programGrid, PageViewModel.ListaPMName);
            programGrid.Classes.Add(PageViewModel.CustomDataGridClass);
            programGrid.CanUserResizeColumns = true;
            programGrid.AddHandler(DataGrid.SelectionChangedEvent, view.OnProgrammeSelected, routing);
            programGrid.AddHandler(InputElement.PointerPressedEvent, view.OnPointerPressedOutside, routing);
            programGrid.ColumnHeaderHeight = 30;
            BindResource(programGrid, TemplatedControl.ForegroundProperty, PageViewModel.WindowBackgroundBrushKey);
            programGrid.SelectionMode = DataGridSelectionMode.Single;
            programGrid.VerticalAlignment = VerticalAlignment.Top;
            programGrid.Background = new ImmutableSolidColorBrush(0xFFFFFFFFu);
            // The rows come from OpenProgrammes.Items() once, at build time.
            programGrid.ItemsSource = global::Models.OpenProgrammes.Items();
            programGrid.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;

            // Each text column binds by nameof on a ProgramView property, so renaming a property
            // breaks the build instead of leaving an empty column. All columns are read-only.
            programGrid.Columns.Add(new DataGridTextColumn
            {
                Header = global::Renrozo.Resources.Resources.Status,
                Binding = new Binding(nameof(global::Renrozo.Models.ProgramView.Status)),
                MinWidth = 80,
                IsReadOnly = true,
            });
            programGrid.Columns.Add(new DataGridTextColumn
            {
                Header = global::Renrozo.Resources.Resources.Date,
                Binding = new Binding(nameof(global::Renrozo.Models.ProgramView.Date)),
                MinWidth = 100,
                MaxWidth = 100,
                IsReadOnly = true,
            });
            programGrid.Columns.Add(new DataGridTextColumn
            {
                Header = global::Renrozo.Resources.Resources.Beginning,
                Binding = new Binding(nameof(global::Renrozo.Models.ProgramView.Start)),
                MinWidth = 45,
                MaxWidth = 80,
                IsReadOnly = true,
            });
            programGrid.Columns.Add(new DataGridTextColumn
            {
                Header = global::Renrozo.Resources.Resources.End,
                Binding = new Binding(nameof(global::Renrozo.Models.ProgramView.End)),
                MinWidth = 45,
                MaxWidth = 80,
                IsReadOnly = true,
            });
            // Venue is the only text column without a MaxWidth. Its width comes from the
            // PageViewModel.StarColumnWidth string, converted by DataGridLengthConverter with the
            // invariant culture.
            programGrid.Columns.Add(new DataGridTextColumn
            {
                Header = global::Renrozo.Resources.Resources.Location,
                Binding = new Binding(nameof(global::Renrozo.Models.ProgramView.Venue)),
                MinWidth = 80,
                Width = (DataGridLength)new DataGridLengthConverter().ConvertFrom(null, CultureInfo.InvariantCulture, PageViewModel.StarColumnWidth),
                IsReadOnly = true,
            });
            programGrid.Columns.Add(new DataGridTextColumn
            {
                Header = global::Renrozo.Resources.Resources.ProgramNumber,
                Binding = new Binding(nameof(global::Renrozo.Models.ProgramView.Number)),
                MinWidth = 50,
                MaxWidth = 150,
                IsReadOnly = true,
            });
            programGrid.Columns.Add(new DataGridTextColumn
            {
                Header = global::Renrozo.Resources.Resources.Type,
                Binding = new Binding(nameof(global::Renrozo.Models.ProgramView.Kind)),
                MinWidth = 80,
                MaxWidth = 150,
                IsReadOnly = true,
            });
            // Fixed-size column that cannot be resized. Its cell template is built per row by
            // SendViewTemplates.BuildArrowIcon, and the template creation is wrapped in the same
            // push and pop of the context as the refresh icon.
            var actionColumn = new DataGridTemplateColumn
            {
                Width = (DataGridLength)new DataGridLengthConverter().ConvertFrom(null, CultureInfo.InvariantCulture, PageViewModel.ActionColumnWidth),
                IsReadOnly = true,
                CanUserResize = false,
            };
            context.PushParent(actionColumn);
            actionColumn.CellTemplate = new DataTemplate
            {
                Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)(delegate*<IServiceProvider, object>)&SendViewTemplates.BuildArrowIcon, context),
            };
            context.PopParent();
            programGrid.Columns.Add(actionColumn);

            // The left-aligned button panel and the right-aligned compile button share one cell,
            // so they sit at opposite ends of the bottom row, 20 pixels in from each side and 12
            // pixels above the bottom.
            var bottomGrid = new Grid();
            rootGrid.Children.Add(bottomGrid);
            bottomGrid.VerticalAlignment = VerticalAlignment.Bottom;
            bottomGrid.Margin = new Thickness(20, 0, 20, 12);

            var leftButtons = new StackPanel();
            bottomGrid.Children.Add(leftButtons);
            leftButtons.Orientation = Orientation.Horizontal;
            leftButtons.Spacing = 12;
            leftButtons.HorizontalAlignment = HorizontalAlignment.Left;

            var backButton = new Button();
            leftButtons.Children.Add(backButton);
            Register(backButton, PageViewModel.IndietroButtonName);
            backButton.Content = global::Renrozo.Resources.Resources.Back;
            backButton.Classes.Add(PageViewModel.똜똵);
            backButton.AddHandler(Button.ClickEvent, view.Back_Click, routing);
            backButton.VerticalAlignment = VerticalAlignment.Bottom;
            backButton.Height = 30;

            var uploadButton = new Button();
            leftButtons.Children.Add(uploadButton);
            Register(uploadButton, PageViewModel.CaricaPlaylistButtonName);
            uploadButton.Classes.Add(PageViewModel.똜똵);
            uploadButton.AddHandler(Button.ClickEvent, view.UploadOnly_Click, routing);
            uploadButton.Content = global::Renrozo.Resources.Resources.PlaylistOnlyUpload;
            uploadButton.VerticalAlignment = VerticalAlignment.Top;
            ToolTip.SetTip(uploadButton, global::Renrozo.Resources.Resources.PlaylistOnlyUploadTip);
            uploadButton.Height = 30;

            var exportButton = new Button();
            leftButtons.Children.Add(exportButton);
            Register(exportButton, PageViewModel.EsportaPlaylistButtonName);
            exportButton.Classes.Add(PageViewModel.똜똵);
            exportButton.AddHandler(Button.ClickEvent, view.Export_Click, routing);
            exportButton.Content = global::Renrozo.Resources.Resources.ExportPlaylist;
            exportButton.VerticalAlignment = VerticalAlignment.Top;
            ToolTip.SetTip(exportButton, global::Renrozo.Resources.Resources.ExportPlaylistTip);
            exportButton.Height = 30;

            // Starts disabled, and nothing in this method enables it, so it stays unusable until
            // other code sets IsEnabled.
            var compileButton = new Button();
            bottomGrid.Children.Add(compileButton);
            Register(compileButton, PageViewModel.CompilaBorderoButtonName);
            compileButton.Classes.Add(PageViewModel.똜똵);
            compileButton.AddHandler(Button.ClickEvent, view.OnCompileClick, routing);
            compileButton.IsEnabled = false;
            compileButton.Content = global::Renrozo.Resources.Resources.CompileBordero;
            compileButton.VerticalAlignment = VerticalAlignment.Top;
            compileButton.HorizontalAlignment = HorizontalAlignment.Right;
            ToolTip.SetTip(compileButton, global::Renrozo.Resources.Resources.DeliverBordero);
            compileButton.Height = 30;

            // The scope is attached to the view first and only then completed. After Complete, the
            // name scope accepts no further registrations, so every Register call must come before
            // this point.
            NameScope.SetNameScope(view, nameScope);
            nameScope.Complete();
        }
    }
}
