#pragma warning disable 1591

namespace CompiledAvaloniaXaml {
    using System;
    using System.ComponentModel;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Primitives;
    using Avalonia.Controls.Shapes;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Markup.Xaml.Templates;
    using Avalonia.Markup.Xaml.XamlIl.Runtime;
    using Avalonia.Media;
    using Avalonia.Media.Immutable;
    using Avalonia.Styling;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public partial class DataGridStyles
    {
        private const uint Transparent = 0x00FFFFFF;
        private const uint White = 0xFFFFFFFF;

        private static readonly string[] InsertTypes =
        {
            "ManualInsertType",
            "ListeningInsertType",
            "FileInsertType",
            "DeviceInsertType"
        };

        public static unsafe void PopulateStyles(IServiceProvider serviceProvider, Styles styles)
        {
            var context = new XamlIlContext.Context<Styles>(serviceProvider, new object[] { SharedServices.Singleton }, "avares://Renrozo/Themes/DataGrid.xaml");
            context.RootObject = styles;
            context.IntermediateRoot = styles;
            context.PushParent(styles);

            // NoPointerOverDataGrid
            Style style = BeginStyle(context, NoPointerOverRow);
            AddResourceSetter(context, style, TemplatedControl.ForegroundProperty, "DarkBlue");
            EndStyle(context, styles, style);

            styles.Add(new Style(s => NoPointerOverRow(s).Class(":pointerover").Template().OfType<Rectangle>())
            {
                Setters = { new Setter(Shape.FillProperty, new ImmutableSolidColorBrush(Transparent)) }
            });

            styles.Add(new Style(s => NoPointerOverRow(s).Class(":selected").Template().OfType<Rectangle>())
            {
                Setters = { new Setter(Shape.FillProperty, new ImmutableSolidColorBrush(Transparent)) }
            });

            styles.Add(new Style(s => NoPointerOverRow(s).Descendant().OfType<TextBlock>())
            {
                Setters =
                {
                    new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap),
                    new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis),
                    new Setter(TextBlock.MaxLinesProperty, 3),
                    new Setter(TextBlock.PaddingProperty, new Thickness(0, 0, 0, 0)),
                    new Setter(Layoutable.MarginProperty, new Thickness(4, 4, 4, 4))
                }
            });

            style = BeginStyle(context, s => NoPointerOverRow(s).Descendant().OfType<TextBox>());
            AddResourceSetter(context, style, TemplatedControl.ForegroundProperty, "DarkBlue");
            style.Add(new Setter(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center));
            style.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0, 0, 0, 0)));
            style.Add(new Setter(Layoutable.MarginProperty, new Thickness(3, 3, 3, 3)));
            style.Add(new Setter(TextBox.AcceptsReturnProperty, true));
            style.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
            EndStyle(context, styles, style);

            style = BeginStyle(context, s => NoPointerOverRow(s).Descendant().OfType<TextBox>());
            AddResourceSetter(context, style, TextBox.CaretBrushProperty, "TextForeground");
            EndStyle(context, styles, style);

            // CustomDataGrid
            style = BeginStyle(context, CustomRow);
            AddResourceSetter(context, style, TemplatedControl.ForegroundProperty, "DarkBlue");
            EndStyle(context, styles, style);

            style = BeginStyle(context, s => CustomRow(s).Class(":pointerover").Template().OfType<Rectangle>().Name("BackgroundRectangle"));
            AddResourceSetter(context, style, Shape.FillProperty, "BluePointerOver");
            style.Add(new Setter(Visual.OpacityProperty, 130d));
            EndStyle(context, styles, style);

            style = BeginStyle(context, s => CustomRow(s).Class(":selected").Template().OfType<Rectangle>().Name("BackgroundRectangle"));
            AddResourceSetter(context, style, Shape.FillProperty, "Blue");
            EndStyle(context, styles, style);

            styles.Add(new Style(s => CustomRow(s).Descendant().OfType<TextBlock>())
            {
                Setters =
                {
                    new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap),
                    new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis),
                    new Setter(TextBlock.MaxLinesProperty, 3),
                    new Setter(TextBlock.PaddingProperty, new Thickness(0, 4, 4, 4)),
                    new Setter(Layoutable.MarginProperty, new Thickness(4, 4, 4, 4))
                }
            });

            styles.Add(new Style(s => CustomRow(s).Descendant().OfType<TextBox>())
            {
                Setters = { new Setter(TextBox.CaretBrushProperty, new ImmutableSolidColorBrush(White)) }
            });

            style = BeginStyle(context, s => CustomRow(s).Descendant().OfType<TextBox>());
            AddResourceSetter(context, style, TemplatedControl.ForegroundProperty, "DarkBlue");
            style.Add(new Setter(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center));
            style.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0, 4, 4, 4)));
            style.Add(new Setter(Layoutable.MarginProperty, new Thickness(3, 3, 3, 3)));
            style.Add(new Setter(TextBox.AcceptsReturnProperty, true));
            style.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
            EndStyle(context, styles, style);

            styles.Add(new Style(s => CustomRow(s).Class(":selected").Descendant().OfType<TextBox>())
            {
                Setters = { new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(White)) }
            });

            styles.Add(new Style(s => CustomRow(s).Descendant().OfType<TextBox>().Template().OfType<Border>())
            {
                Setters =
                {
                    new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(Transparent)),
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(Transparent))
                }
            });

            styles.Add(new Style(s => CustomRow(s).Descendant().OfType<Grid>().Name("FocusVisual").Descendant().OfType<Rectangle>())
            {
                Setters = { new Setter(Shape.StrokeProperty, new ImmutableSolidColorBrush(Transparent)) }
            });

            styles.Add(new Style(s => CustomRow(s).Class(":pointerover").Descendant().OfType<TextBox>())
            {
                Setters = { new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(White)) }
            });

            styles.Add(new Style(s => CustomRow(s).Class(":selected").Descendant().OfType<TextBlock>())
            {
                Setters = { new Setter(TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(White)) }
            });

            styles.Add(new Style(s => CustomRow(s).Class(":pointerover").Descendant().OfType<TextBlock>())
            {
                Setters = { new Setter(TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(White)) }
            });

            // FinalReviewDataGrid
            style = BeginStyle(context, s => FinalReviewGrid(s).Descendant().OfType<ToolTip>().Child().OfType<TextBlock>());
            AddResourceSetter(context, style, TextBlock.ForegroundProperty, "TextForeground");
            style.Add(new Setter(TextBlock.PaddingProperty, new Thickness(0, 0, 0, 0)));
            style.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 0)));
            EndStyle(context, styles, style);

            foreach (string insertType in InsertTypes)
            {
                style = BeginStyle(context, s => FinalReviewGrid(s).Descendant().OfType<Image>().Class(insertType).Name("SongInsertTypeImage"));
                AddResourceSetter(context, style, Image.SourceProperty, insertType + "Icon");
                EndStyle(context, styles, style);
            }

            foreach (string insertType in InsertTypes)
            {
                style = BeginStyle(context, s => FinalReviewGrid(s).Descendant().OfType<DataGridRow>().Class(":pointerover").Descendant().OfType<Image>().Class(insertType).Name("SongInsertTypeImage"));
                AddResourceSetter(context, style, Image.SourceProperty, insertType + "WhiteIcon");
                EndStyle(context, styles, style);
            }

            foreach (string insertType in InsertTypes)
            {
                style = BeginStyle(context, s => FinalReviewGrid(s).Descendant().OfType<DataGridRow>().Class(":selected").Descendant().OfType<Image>().Class(insertType).Name("SongInsertTypeImage"));
                AddResourceSetter(context, style, Image.SourceProperty, insertType + "WhiteIcon");
                EndStyle(context, styles, style);
            }

            // Column headers
            styles.Add(new Style(ColumnHeader)
            {
                Setters = { new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(White)) }
            });

            styles.Add(new Style(s => ColumnHeader(s).Descendant().OfType<Border>().Descendant().OfType<Grid>())
            {
                Setters = { new Setter(Panel.BackgroundProperty, new ImmutableSolidColorBrush(Transparent)) }
            });

            styles.Add(new Style(s => ColumnHeader(s).Descendant().OfType<Border>())
            {
                Setters = { new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(Transparent)) }
            });

            styles.Add(new Style(s => ColumnHeader(s).Descendant().OfType<Grid>())
            {
                Setters = { new Setter(Layoutable.MarginProperty, new Thickness(-4, 0, 0, 0)) }
            });

            styles.Add(new Style(s => ColumnHeader(s).Descendant().OfType<Grid>().Class(":pointerover"))
            {
                Setters = { new Setter(Panel.BackgroundProperty, new ImmutableSolidColorBrush(Transparent)) }
            });

            style = BeginStyle(context, s => ColumnHeader(s).Descendant().OfType<TextBlock>());
            style.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
            style.Add(new Setter(TextBlock.FontSizeProperty, 14d));
            style.Add(new Setter(TextBlock.BackgroundProperty, new ImmutableSolidColorBrush(White)));
            AddResourceSetter(context, style, TextBlock.ForegroundProperty, "DarkBlue");
            EndStyle(context, styles, style);

            styles.Add(new Style(s => s.OfType<DataGrid>().Descendant().OfType<Rectangle>().Name("PART_ColumnHeadersAndRowsSeparator"))
            {
                Setters =
                {
                    new Setter(Shape.FillProperty, new ImmutableSolidColorBrush(Transparent)),
                    new Setter(Shape.StrokeProperty, new ImmutableSolidColorBrush(Transparent)),
                    new Setter(Layoutable.WidthProperty, 0d),
                    new Setter(Layoutable.HeightProperty, 0d),
                    new Setter(Shape.StrokeThicknessProperty, 0d)
                }
            });

            styles.Add(new Style(s => ColumnHeader(s).Descendant().OfType<Rectangle>().Name("VerticalSeparator"))
            {
                Setters =
                {
                    new Setter(Shape.FillProperty, new ImmutableSolidColorBrush(Transparent)),
                    new Setter(Shape.StrokeProperty, new ImmutableSolidColorBrush(Transparent)),
                    new Setter(Layoutable.WidthProperty, 0d),
                    new Setter(Layoutable.HeightProperty, 0d),
                    new Setter(Shape.StrokeThicknessProperty, 0d)
                }
            });

            // Loading cells
            style = BeginStyle(context, s => s.OfType<DataGridCell>().Class("LoadingCell"));
            var templateSetter = new Setter();
            context.PushParent(templateSetter);
            templateSetter.Property = TemplatedControl.TemplateProperty;
            var template = new ControlTemplate();
            context.PushParent(template);
            template.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)(delegate*<IServiceProvider, object>)&XamlClosure_4.Build_1, context);
            context.PopParent();
            templateSetter.Value = template;
            context.PopParent();
            style.Add(templateSetter);
            EndStyle(context, styles, style);

            context.PopParent();
            context.AvaloniaNameScope.Complete();
        }

        private static Selector NoPointerOverRow(Selector? selector) =>
            selector.OfType<DataGrid>().Class("NoPointerOverDataGrid").Descendant().OfType<DataGridRow>();

        private static Selector CustomRow(Selector? selector) =>
            selector.OfType<DataGrid>().Class("CustomDataGrid").Descendant().OfType<DataGridRow>();

        private static Selector FinalReviewGrid(Selector? selector) =>
            selector.OfType<DataGrid>().Class("FinalReviewDataGrid");

        private static Selector ColumnHeader(Selector? selector) =>
            selector.OfType<DataGrid>().Descendant().OfType<DataGridColumnHeader>();

        private static Style BeginStyle(XamlIlContext.Context<Styles> context, Func<Selector?, Selector> selector)
        {
            var style = new Style(selector);
            context.PushParent(style);
            return style;
        }

        private static void EndStyle(XamlIlContext.Context<Styles> context, Styles styles, Style style)
        {
            context.PopParent();
            styles.Add(style);
        }

        private static void AddResourceSetter(XamlIlContext.Context<Styles> context, Style style, AvaloniaProperty property, string resourceKey)
        {
            var setter = new Setter();
            context.PushParent(setter);
            setter.Property = property;
            var resource = new DynamicResourceExtension(resourceKey);
            context.ProvideTargetProperty = XamlIlHelpers.SetterValueProperty();
            var value = resource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            setter.Value = value;
            context.PopParent();
            style.Add(setter);
        }
    }
}
#pragma warning restore 1591
