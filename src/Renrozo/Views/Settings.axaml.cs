/*
 * Builds the settings screen in code. InitializeComponent creates one name scope, places a title
 * and a vertical stack of two columns in a grid inside a scroll viewer, and passes that scope down
 * through the column and section builders so each named control is registered in it. The builders
 * compose small static factories for text, headers, check boxes, buttons, underlines, separators
 * and action rows. These factories bind colours and corner radii to dynamic resources by key, so a
 * change to those resources reaches the controls without rebuilding them. Event handlers are
 * attached as controls are created, and several status controls start hidden. The scope is
 * attached and completed only after every builder has run.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using AvaloniaProgressRing;
using Renrozo.ViewModels;
using ReactiveUI.Avalonia;
using AppResources = Renrozo.Resources.Resources;
using SettingsViewModel = Renrozo.RenrozoViewModel;

namespace Renrozo.Views
{
    public partial class Settings : ReactiveUserControl<SettingsViewModel>
    {
        /// <summary>
        /// The colour value has a zero alpha byte, so this brush draws nothing. Assigning it to
        /// backgrounds and borders hides the default chrome while keeping a non-null brush; the
        /// underlines drawn below the fields take over that visual role.
        /// </summary>
        private static readonly IBrush ClearWhiteBrush = new ImmutableSolidColorBrush(0x00FFFFFFu);

        /// <summary>
        /// Subscribes the key handler and replaces this control's Resources with a dictionary
        /// holding one double under a keyed entry. It then builds the layout grid, whose "*,Auto,*"
        /// columns centre the middle column: the title sits in row 0 and the two section columns in
        /// row 1. The two shake styles live on the grid, so any descendant TextBox or Border
        /// carrying the shake class can play the animation. The scope is set on this control and
        /// completed last, after every Named call in the builders has registered its element;
        /// registering into an already completed scope is not allowed.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = new NameScope();

            KeyDown += Settings_KeyDown;
            Resources = new ResourceDictionary
            {
                { ViewStrings.NumericResourceKey(), 15d }
            };

            var layout = Named(nameScope, new Grid
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                ColumnDefinitions = new ColumnDefinitions("*,Auto,*"),
                RowDefinitions = new RowDefinitions("*,*"),
            }, ViewStrings.LayoutGridName());
            layout.Styles.Add(CreateShakeStyle<TextBox>());
            layout.Styles.Add(CreateShakeStyle<Border>());

            var title = Named(nameScope, CreateText(AppResources.Settings, 24d, FontWeight.Bold, VerticalAlignment.Top, new Thickness(0)), ViewStrings.TitleName());
            Grid.SetRow(title, 0);
            Grid.SetColumn(title, 1);
            layout.Children.Add(title);

            var columns = Named(nameScope, new StackPanel
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 20, 0, 0),
                Spacing = 30d,
            }, ViewStrings.ColumnsPanelName());
            Grid.SetRow(columns, 1);
            Grid.SetColumn(columns, 1);
            columns.Children.Add(CreateLeftColumn(nameScope));
            columns.Children.Add(CreateRightColumn(nameScope));
            layout.Children.Add(columns);

            Content = Named(nameScope, new ScrollViewer { Content = layout }, ViewStrings.ScrollViewerName());

            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        /// <summary>
        /// Stacks the recording, recognition and SIAE sections top to bottom with 30 units between
        /// them. Each builder receives the same scope, so a name registered in one section must not
        /// be reused in another.
        /// </summary>
        private StackPanel CreateLeftColumn(INameScope nameScope)
        {
            var column = Named(nameScope, new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Top,
                Spacing = 30d,
            }, ViewStrings.LeftColumnName());
            column.Children.Add(CreateRecordingSection(nameScope));
            column.Children.Add(CreateRecognitionSection(nameScope));
            column.Children.Add(CreateSiaeSection(nameScope));
            return column;
        }

        /// <summary>
        /// Builds the recording block: a save checkbox, a read-only path display with a Choose
        /// button, and a row pairing the device picker with a channel picker that starts hidden.
        /// </summary>
        private StackPanel CreateRecordingSection(INameScope nameScope)
        {
            var section = new StackPanel { Spacing = 20d };
            section.Children.Add(Named(nameScope, CreateHeader(AppResources.RecordingSettings), ViewStrings.RecordingHeaderName()));
            section.Children.Add(Named(nameScope, CreateCheckBox(AppResources.SaveEventRecording, SaveEventRecording_IsCheckedChanged, true), ViewStrings.SaveEventRecordingName()));

            var pathPanel = new StackPanel { Spacing = 10d };
            pathPanel.Children.Add(Named(nameScope, CreateText(AppResources.RecorindPath, 16d, FontWeight.Normal, VerticalAlignment.Top, new Thickness(0)), ViewStrings.RecordingPathLabelName()));
            // The negative top margin and the positive bottom margin pull the hint 5 units up
            // toward its label and push the same amount down. This offsets part of the panel's
            // 10-unit spacing.
            pathPanel.Children.Add(Named(nameScope, CreateText(AppResources.ChooseWhereSaveFilesCreatedByRenrozo, 12d, FontWeight.Normal, VerticalAlignment.Top, new Thickness(0, -5, 0, 5)), ViewStrings.RecordingPathHintName()));

            // Two equal star columns put the path display on the left and the Choose button on the
            // right. The left margin of 10 indents the row under its label.
            var pathGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,*"),
                Margin = new Thickness(10, 0, 0, 0),
            };
            var pathField = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 6, 0, 0),
            };
            Grid.SetColumn(pathField, 0);
            // The path is shown in a TextBlock, not a TextBox, so the user cannot type into it.
            // Its starting text is the prompt resource, and it wraps within the fixed 345 width,
            // never shrinking below 250.
            var recordingPath = Named(nameScope, new TextBlock
            {
                Width = 345d,
                TextAlignment = TextAlignment.Left,
                Padding = new Thickness(8, 0, 15, 0),
                Text = AppResources.InsertRecordingPath,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Top,
                MinWidth = 250d,
                FontSize = 16d,
            }, ViewStrings.RecordingPathName());
            // This TextBlock gets no direct foreground binding. Its colour comes only from these
            // styles, which match the element itself as well as its descendants, so giving it the
            // TextBlock class switches it to the highlight colour.
            AddTextBlockStyles(recordingPath);
            pathField.Children.Add(recordingPath);
            // Height 8, against 2 for the other underlines, puts a larger gap between the wrapped
            // path text and its bottom rule.
            pathField.Children.Add(Named(nameScope, CreateUnderline(340d, 8d), ViewStrings.RecordingPathUnderlineName()));
            pathGrid.Children.Add(pathField);

            var choose = Named(nameScope, CreateButton(AppResources.Choose, ChooseRecordingPath_Click, VerticalAlignment.Top), ViewStrings.ChooseRecordingPathName());
            Grid.SetColumn(choose, 1);
            pathGrid.Children.Add(choose);
            pathPanel.Children.Add(pathGrid);
            section.Children.Add(pathPanel);

            // Horizontal row, so the channel picker appears to the right of the device picker once
            // it is made visible.
            var deviceRow = new StackPanel
            {
                Spacing = 16d,
                Orientation = Orientation.Horizontal,
            };

            var devicePanel = new StackPanel { Spacing = 10d };
            devicePanel.Children.Add(Named(nameScope, CreateText(AppResources.RecordingDevice, 16d, FontWeight.Normal, VerticalAlignment.Top), ViewStrings.RecordingDeviceLabelName()));
            var deviceField = new StackPanel { Margin = new Thickness(10, 0, 0, 0) };
            // The transparent border and background leave the underline below as the only visible
            // edge of the picker.
            var devices = Named(nameScope, new ComboBox
            {
                PlaceholderText = AppResources.SelectRecordingDevice,
                Padding = new Thickness(8, 0, 0, 0),
                FontSize = 16d,
                Width = 347d,
                BorderBrush = ClearWhiteBrush,
                Background = ClearWhiteBrush,
            }, ViewStrings.RecordingDevicesName());
            // The handler runs when the picker is tapped, not when its selection changes.
            devices.Tapped += RecordingDevices_Tapped;
            // Both the selected-item text and the placeholder use the same foreground resource, so
            // the empty and chosen states look alike in colour.
            BindResource(devices, TemplatedControl.ForegroundProperty, ViewStrings.ForegroundKey());
            BindResource(devices, ComboBox.PlaceholderForegroundProperty, ViewStrings.ForegroundKey());
            // The attached property asks the picker's scroll viewer to always show a vertical
            // scroll bar.
            ScrollViewer.SetVerticalScrollBarVisibility(devices, ScrollBarVisibility.Visible);
            // Applies the TextBlock styles to text inside the picker's template, such as the
            // displayed item.
            AddTextBlockStyles(devices);
            deviceField.Children.Add(devices);
            deviceField.Children.Add(Named(nameScope, CreateUnderline(340d, 2d), ViewStrings.RecordingDevicesUnderlineName()));
            devicePanel.Children.Add(deviceField);
            deviceRow.Children.Add(devicePanel);

            // The whole channels panel, both label and picker, starts hidden.
            var channelsPanel = Named(nameScope, new StackPanel
            {
                IsVisible = false,
                Spacing = 10d,
            }, ViewStrings.ChannelsPanelName());
            var channelsLabel = CreateText(AppResources.Channels, 16d, FontWeight.Normal, VerticalAlignment.Top);
            channelsLabel.TextAlignment = TextAlignment.Left;
            channelsPanel.Children.Add(Named(nameScope, channelsLabel, ViewStrings.ChannelsLabelName()));
            var channelsField = new StackPanel();
            // This picker gets its own ChannelsViewModel as DataContext. Bindings inside it
            // therefore resolve against that object rather than the view's model.
            var channels = Named(nameScope, new ComboBox
            {
                PlaceholderText = AppResources.Choose,
                FontSize = 16d,
                Width = 140d,
                BorderBrush = ClearWhiteBrush,
                Padding = new Thickness(8, 0, 0, 0),
                Background = ClearWhiteBrush,
                DataContext = new ChannelsViewModel(),
            }, ViewStrings.ChannelsName());
            BindResource(channels, TemplatedControl.ForegroundProperty, ViewStrings.ForegroundKey());
            BindResource(channels, ComboBox.PlaceholderForegroundProperty, ViewStrings.ForegroundKey());
            ScrollViewer.SetVerticalScrollBarVisibility(channels, ScrollBarVisibility.Visible);
            AddTextBlockStyles(channels);
            channelsField.Children.Add(channels);
            // Built inline rather than with CreateUnderline, with no explicit margin and a width
            // of 133 to sit under the 140-wide picker. The corner radius and brush are bound to
            // the same resource keys the helper uses.
            var channelsUnderline = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                VerticalAlignment = VerticalAlignment.Top,
                Width = 133d,
                Height = 2d,
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            BindResource(channelsUnderline, Border.CornerRadiusProperty, ViewStrings.CornerRadiusKey());
            BindResource(channelsUnderline, Border.BorderBrushProperty, ViewStrings.UnderlineBrushKey());
            channelsField.Children.Add(Named(nameScope, channelsUnderline, ViewStrings.ChannelsUnderlineName()));
            channelsPanel.Children.Add(channelsField);
            deviceRow.Children.Add(channelsPanel);

            section.Children.Add(deviceRow);
            section.Children.Add(Named(nameScope, CreateSeparator(true), ViewStrings.RecordingSeparatorName()));
            return section;
        }

        /// <summary>
        /// Builds the recognition block: two check boxes grouped in a panel that is itself indented
        /// by 10.
        /// </summary>
        private StackPanel CreateRecognitionSection(INameScope nameScope)
        {
            var section = new StackPanel { Spacing = 20d };
            section.Children.Add(Named(nameScope, CreateHeader(AppResources.RecognitionSettings), ViewStrings.RecognitionHeaderName()));

            var options = new StackPanel
            {
                Spacing = 8d,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 0, 0, 0),
            };
            // Passes indented false because the options panel already supplies the left margin of
            // 10. The helper's indent would otherwise double it.
            options.Children.Add(Named(nameScope, CreateCheckBox(AppResources.PreferTagsInsteadRecognition, PreferTags_IsCheckedChanged, false), ViewStrings.PreferTagsName()));
            var searchMissingTags = CreateCheckBox(AppResources.SearchMissingTags, SearchMissingTags_IsCheckedChanged, false);
            ToolTip.SetTip(searchMissingTags, AppResources.SearchMissingTagsTip);
            // Created disabled, so it cannot be toggled until something enables it. The tooltip is
            // set on it as well.
            searchMissingTags.IsEnabled = false;
            options.Children.Add(Named(nameScope, searchMissingTags, ViewStrings.SearchMissingTagsName()));
            section.Children.Add(options);

            // This separator is not named, so it cannot be looked up in the scope, unlike the
            // other sections' separators.
            section.Children.Add(CreateSeparator(true));
            return section;
        }

        /// <summary>
        /// Builds the SIAE access block. A two-column grid holds the credentials and status in the
        /// left cell and the login, progress and logout controls stacked in the right cell.
        /// </summary>
        private StackPanel CreateSiaeSection(INameScope nameScope)
        {
            var section = new StackPanel { Spacing = 20d };
            section.Children.Add(Named(nameScope, CreateHeader(AppResources.SiaePlatformAccess), ViewStrings.SiaeHeaderName()));
            // The top margin of -10 pulls the hint halfway back across the section's 20-unit
            // spacing, so it sits close to the header.
            section.Children.Add(Named(nameScope, CreateText(AppResources.SiaeLoginOnceStayLogged, 12d, FontWeight.Normal, VerticalAlignment.Top, new Thickness(0, -10, 0, 0)), ViewStrings.SiaeHintName()));

            // Two equal star columns split the row between the credential area and the action
            // area.
            var loginGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };

            // The fixed height of 80 matches the status grid that shares this cell, so swapping
            // between the two does not change the row height.
            var credentials = new StackPanel
            {
                Height = 80d,
                Margin = new Thickness(10, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(credentials, 0);
            // Plain text field for the email. The transparent background and border leave only the
            // underline below as its visible edge.
            var email = Named(nameScope, new TextBox
            {
                Watermark = AppResources.Email,
                Background = ClearWhiteBrush,
                BorderBrush = ClearWhiteBrush,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Top,
                FontSize = 16d,
                FontWeight = FontWeight.Normal,
                Width = 345d,
                HorizontalAlignment = HorizontalAlignment.Left,
                Height = 26d,
                MinWidth = 250d,
                MinHeight = 26d,
                Padding = new Thickness(8, 2, 6, 0),
            }, ViewStrings.EmailName());
            // The shared TextBox class lets grid-level styles such as the shake animation target
            // this field by class.
            email.Classes.Add(ViewStrings.TextBoxClass());
            BindResource(email, TemplatedControl.ForegroundProperty, ViewStrings.ForegroundKey());
            credentials.Children.Add(email);

            var emailUnderline = CreateUnderline(340d, 2d);
            // Gives the underline a translation transform, so the shake animation's horizontal
            // offset frames have a transform to move.
            emailUnderline.RenderTransform = new TranslateTransform();
            credentials.Children.Add(Named(nameScope, emailUnderline, ViewStrings.EmailUnderlineName()));

            // PasswordChar masks each typed character with an asterisk. The field gets a
            // translation transform for the same shake animation as the underlines.
            var password = Named(nameScope, new TextBox
            {
                PasswordChar = '*',
                Width = 345d,
                HorizontalAlignment = HorizontalAlignment.Left,
                Watermark = AppResources.Password,
                Background = ClearWhiteBrush,
                BorderBrush = ClearWhiteBrush,
                BorderThickness = new Thickness(0),
                Margin = new Thickness(0, 10, 0, 0),
                VerticalAlignment = VerticalAlignment.Top,
                Height = 26d,
                MinWidth = 250d,
                MinHeight = 26d,
                FontSize = 16d,
                Padding = new Thickness(8, 2, 6, 0),
                RenderTransform = new TranslateTransform(),
            }, ViewStrings.PasswordName());
            password.Classes.Add(ViewStrings.TextBoxClass());
            // Carries both the shared TextBox class and a password-specific class, so styles can
            // target either.
            password.Classes.Add(ViewStrings.PasswordClass());
            BindResource(password, TemplatedControl.ForegroundProperty, ViewStrings.ForegroundKey());
            credentials.Children.Add(password);

            var passwordUnderline = CreateUnderline(340d, 2d);
            passwordUnderline.RenderTransform = new TranslateTransform();
            credentials.Children.Add(Named(nameScope, passwordUnderline, ViewStrings.PasswordUnderlineName()));
            loginGrid.Children.Add(credentials);

            // Placed in column 0, the same cell as the credentials, so it overlaps them. All its
            // text starts hidden, so the credentials show until something makes the status
            // visible.
            var status = new Grid
            {
                Margin = new Thickness(10, 0, 0, 0),
                Height = 80d,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(status, 0);
            // Progress text, hidden at first, centred in the same 80-high area as the account
            // details.
            var loginInProgress = CreateText(AppResources.LoginInProgress, 18d, FontWeight.Bold, VerticalAlignment.Center, new Thickness(0));
            loginInProgress.IsVisible = false;
            status.Children.Add(Named(nameScope, loginInProgress, ViewStrings.LoginInProgressName()));
            // Holds the logged-in label above the user name; both start hidden.
            var account = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Spacing = 2d,
                VerticalAlignment = VerticalAlignment.Center,
            };
            var loggedIn = CreateText(AppResources.LoggedIn, 16d, FontWeight.Normal, VerticalAlignment.Center, new Thickness(0));
            loggedIn.IsVisible = false;
            account.Children.Add(Named(nameScope, loggedIn, ViewStrings.LoggedInName()));
            var username = CreateText(AppResources.Username, 18d, FontWeight.Bold, VerticalAlignment.Center, new Thickness(0));
            username.IsVisible = false;
            account.Children.Add(Named(nameScope, username, ViewStrings.UsernameName()));
            status.Children.Add(account);
            loginGrid.Children.Add(status);

            // The login button, progress ring and logout button share this single right-aligned
            // cell and overlap. Only the login button is visible at first.
            var actions = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Stretch,
            };
            Grid.SetColumn(actions, 1);
            actions.Children.Add(Named(nameScope, CreateButton(AppResources.Login, Login_Click, VerticalAlignment.Center), ViewStrings.LoginName()));
            // The ring is active while still hidden, so it is already spinning whenever it is
            // shown. Its background colour is all zero, which includes the alpha, so it has no
            // visible fill.
            var loginProgress = Named(nameScope, new ProgressRing
            {
                Margin = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                Height = 35d,
                Width = 35d,
                IsVisible = false,
                IsActive = true,
                Background = new ImmutableSolidColorBrush(0u),
            }, ViewStrings.LoginProgressName());
            // The ring's foreground uses its own resource key rather than the shared text
            // foreground.
            BindResource(loginProgress, TemplatedControl.ForegroundProperty, ViewStrings.ProgressRingForegroundKey());
            actions.Children.Add(loginProgress);
            var logout = Named(nameScope, new Button
            {
                Content = AppResources.Logout,
                Margin = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                Width = 94d,
                Height = 30d,
                IsVisible = false,
            }, ViewStrings.LogoutName());
            // Built directly rather than with CreateButton, so it gets the logout class instead of
            // the shared button class. Its size matches the helper's default 94 by 30.
            logout.Classes.Add(ViewStrings.LogoutButtonClass());
            logout.Click += Logout_Click;
            actions.Children.Add(logout);
            loginGrid.Children.Add(actions);

            section.Children.Add(loginGrid);
            section.Children.Add(Named(nameScope, CreateSeparator(true), ViewStrings.SiaeSeparatorName()));
            return section;
        }

        /// <summary>
        /// Builds the right column with 32-unit spacing: other settings, settings reset,
        /// import/export, and version details with an update check.
        /// </summary>
        private StackPanel CreateRightColumn(INameScope nameScope)
        {
            var column = Named(nameScope, new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Top,
                Spacing = 32d,
            }, ViewStrings.RightColumnName());

            var other = new StackPanel { Spacing = 20d };
            other.Children.Add(Named(nameScope, CreateHeader(AppResources.OtherSettings), ViewStrings.OtherSettingsHeaderName()));
            // These three check boxes use the indented layout: a left margin of 10 plus inner
            // padding.
            other.Children.Add(Named(nameScope, CreateCheckBox(AppResources.EnableDetailedViewInFinalReview, DetailedViewInFinalReview_IsCheckedChanged, true), ViewStrings.DetailedViewName()));
            other.Children.Add(Named(nameScope, CreateCheckBox(AppResources.DisableSiaeDataRequest, DisableSiaeDataRequest_IsCheckedChanged, true), ViewStrings.DisableSiaeDataRequestName()));
            other.Children.Add(Named(nameScope, CreateCheckBox(AppResources.EscludiBraniCortiDaRiconoscimentoLive, ExcludeShortTracks_IsCheckedChanged, true), ViewStrings.ExcludeShortTracksName()));
            other.Children.Add(CreateSeparator(true));
            column.Children.Add(other);

            var reset = new StackPanel { Spacing = 20d };
            reset.Children.Add(Named(nameScope, CreateHeader(AppResources.SettingsReset), ViewStrings.ResetHeaderName()));
            // Pairs the restore label with its button using two equal columns, with the button
            // aligned right.
            reset.Children.Add(CreateActionRow(
                Named(nameScope, CreateText(AppResources.RestoreFactorySettings, 18d, FontWeight.Normal, VerticalAlignment.Center, new Thickness(0)), ViewStrings.RestoreLabelName()),
                Named(nameScope, CreateButton(AppResources.Restore, Restore_Click, VerticalAlignment.Center), ViewStrings.RestoreName())));
            // With alignLeft false the separator keeps its default alignment, which centres this
            // fixed 550-wide rule in its panel.
            reset.Children.Add(Named(nameScope, CreateSeparator(false), ViewStrings.ResetSeparatorName()));
            column.Children.Add(reset);

            var importExport = new StackPanel { Spacing = 20d };
            importExport.Children.Add(Named(nameScope, CreateHeader(AppResources.ImportOrExportData), ViewStrings.ImportExportHeaderName()));
            var importPanel = new StackPanel();
            // Each of import and export sits in its own StackPanel wrapping an action row.
            importPanel.Children.Add(CreateActionRow(
                Named(nameScope, CreateText(AppResources.ImportDataFromAnotherComputer, 18d, FontWeight.Normal, VerticalAlignment.Center, new Thickness(0)), ViewStrings.ImportLabelName()),
                Named(nameScope, CreateButton(AppResources.Import, Import_Click, VerticalAlignment.Center), ViewStrings.ImportName())));
            importExport.Children.Add(importPanel);
            var exportPanel = new StackPanel();
            exportPanel.Children.Add(CreateActionRow(
                Named(nameScope, CreateText(AppResources.ExportDataToAnotherComputer, 18d, FontWeight.Normal, VerticalAlignment.Center, new Thickness(0)), ViewStrings.ExportLabelName()),
                Named(nameScope, CreateButton(AppResources.Export, Export_Click, VerticalAlignment.Center), ViewStrings.ExportName())));
            importExport.Children.Add(exportPanel);
            importExport.Children.Add(Named(nameScope, CreateSeparator(false), ViewStrings.ImportExportSeparatorName()));
            column.Children.Add(importExport);

            var versions = new StackPanel { Spacing = 20d };
            versions.Children.Add(Named(nameScope, CreateHeader(AppResources.VersionAndUpdates), ViewStrings.VersionHeaderName()));
            var details = new StackPanel { Margin = new Thickness(0, 6, 0, 0) };
            // The version label and value sit side by side, with a bottom margin of 22 separating
            // them from the update date line.
            var versionPanel = Named(nameScope, new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4d,
                Margin = new Thickness(0, 0, 0, 22),
            }, ViewStrings.VersionPanelName());
            versionPanel.Children.Add(CreateText(AppResources.CurrentVersion, 18d, FontWeight.Normal, VerticalAlignment.Top));
            // The version and update date texts come from ViewStrings. They are fixed when the
            // view is built and are not bound.
            versionPanel.Children.Add(Named(nameScope, CreateText(ViewStrings.VersionText(), 18d, FontWeight.Normal, VerticalAlignment.Top), ViewStrings.VersionName()));
            details.Children.Add(versionPanel);
            var updateDatePanel = Named(nameScope, new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4d,
                Margin = new Thickness(0, 0, 0, 22),
            }, ViewStrings.UpdateDatePanelName());
            updateDatePanel.Children.Add(CreateText(AppResources.UpdateDate, 18d, FontWeight.Normal, VerticalAlignment.Top));
            updateDatePanel.Children.Add(Named(nameScope, CreateText(ViewStrings.UpdateDateText(), 18d, FontWeight.Normal, VerticalAlignment.Top), ViewStrings.UpdateDateName()));
            details.Children.Add(updateDatePanel);
            // The action row's left cell takes the two-line details panel instead of a single
            // label. The button is 189 wide and top-aligned so it lines up with the first line.
            versions.Children.Add(CreateActionRow(
                details,
                Named(nameScope, CreateButton(AppResources.CheckForUpdates, CheckForUpdates_Click, VerticalAlignment.Top, 189d), ViewStrings.CheckForUpdatesName())));
            column.Children.Add(versions);

            return column;
        }

        /// <summary>
        /// Sets the element's Name and registers it in the scope under that same string, then
        /// returns it so calls can nest inside child additions. A name registered twice, or any
        /// registration after the scope is completed, makes Register throw.
        /// </summary>
        private static T Named<T>(INameScope nameScope, T element, string name) where T : StyledElement
        {
            element.Name = name;
            nameScope.Register(name, element);
            return element;
        }

        /// <summary>
        /// Binds the property through a dynamic resource lookup by key. The value is found through
        /// the target's resource chain and updates when the resource changes.
        /// </summary>
        private static void BindResource(AvaloniaObject target, AvaloniaProperty property, object key)
        {
            target.Bind(property, new DynamicResourceExtension(key));
        }

        /// <summary>
        /// Makes a wrapping TextBlock whose colour follows the shared foreground resource. For
        /// example, CreateHeader calls it with 18, Bold, Top and a zero margin.
        /// </summary>
        private static TextBlock CreateText(string text, double fontSize, FontWeight fontWeight, VerticalAlignment verticalAlignment, Thickness? margin = null)
        {
            var textBlock = new TextBlock
            {
                Text = text,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = verticalAlignment,
                FontSize = fontSize,
                FontWeight = fontWeight,
            };
            // A null margin leaves the TextBlock's default margin untouched, which differs from
            // passing a zero Thickness only if a style sets a margin.
            if (margin.HasValue)
            {
                textBlock.Margin = margin.Value;
            }
            BindResource(textBlock, TextBlock.ForegroundProperty, ViewStrings.ForegroundKey());
            return textBlock;
        }

        /// <summary>
        /// Every section header is 18-point bold text aligned to the top with no margin.
        /// </summary>
        private static TextBlock CreateHeader(string text)
        {
            return CreateText(text, 18d, FontWeight.Bold, VerticalAlignment.Top, new Thickness(0));
        }

        /// <summary>
        /// Builds a check box that starts unchecked and has the shared class and foreground
        /// binding.
        /// </summary>
        private static CheckBox CreateCheckBox(string content, EventHandler<RoutedEventArgs> isCheckedChanged, bool indented)
        {
            var checkBox = new CheckBox
            {
                Content = content,
                FontSize = 18d,
                BorderBrush = ClearWhiteBrush,
                IsChecked = false,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                VerticalContentAlignment = VerticalAlignment.Top,
            };
            checkBox.Classes.Add(ViewStrings.CheckBoxClass());
            // The handler is attached after IsChecked is set in the initializer, so the starting
            // false value does not invoke it.
            checkBox.IsCheckedChanged += isCheckedChanged;
            BindResource(checkBox, TemplatedControl.ForegroundProperty, ViewStrings.ForegroundKey());
            // Indented boxes get a left margin of 10 and inner padding of 8 left and 7 top; others
            // keep the defaults.
            if (indented)
            {
                checkBox.Padding = new Thickness(8, 7, 0, 0);
                checkBox.Margin = new Thickness(10, 0, 0, 0);
            }
            return checkBox;
        }

        /// <summary>
        /// Builds a right-aligned, 30-high button with the shared class. The width defaults to 94
        /// and can be overridden; the update check button uses 189.
        /// </summary>
        private static Button CreateButton(string content, EventHandler<RoutedEventArgs> click, VerticalAlignment verticalAlignment, double width = 94d)
        {
            var button = new Button
            {
                Content = content,
                Margin = new Thickness(0),
                VerticalAlignment = verticalAlignment,
                HorizontalAlignment = HorizontalAlignment.Right,
                Width = width,
                Height = 30d,
            };
            button.Classes.Add(ViewStrings.ButtonClass());
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Two equal star columns with a left indent of 10. The content stays in column 0 by
        /// default, and the button goes to column 1, where its right alignment pushes it to the far
        /// edge.
        /// </summary>
        private static Grid CreateActionRow(Control content, Button button)
        {
            var row = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,*"),
                Margin = new Thickness(10, 0, 0, 0),
            };
            // The column must be set on the button, because Grid reads that attached value when
            // arranging it.
            Grid.SetColumn(button, 1);
            row.Children.Add(content);
            row.Children.Add(button);
            return row;
        }

        /// <summary>
        /// Only the bottom border edge is drawn, 1 unit thick, so the height sets the gap between
        /// the top of the box and the visible line. Width and left alignment keep it flush with the
        /// field above.
        /// </summary>
        private static Border CreateUnderline(double width, double height)
        {
            var border = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                Margin = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Top,
                Width = width,
                HorizontalAlignment = HorizontalAlignment.Left,
                Height = height,
            };
            BindResource(border, Border.CornerRadiusProperty, ViewStrings.CornerRadiusKey());
            BindResource(border, Border.BorderBrushProperty, ViewStrings.UnderlineBrushKey());
            return border;
        }

        /// <summary>
        /// Draws a 550-wide, 1-unit bottom rule inside an 8-high box. Its colour comes from the
        /// same resource key as the underlines.
        /// </summary>
        private static Border CreateSeparator(bool alignLeft)
        {
            var border = new Border
            {
                Height = 8d,
                BorderThickness = new Thickness(0, 0, 0, 1),
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0),
                Width = 550d,
            };
            // Only left-aligned separators set HorizontalAlignment. The others keep the default,
            // which centres a fixed-width element.
            if (alignLeft)
            {
                border.HorizontalAlignment = HorizontalAlignment.Left;
            }
            BindResource(border, Border.BorderBrushProperty, ViewStrings.UnderlineBrushKey());
            return border;
        }

        /// <summary>
        /// Adds two styles to the element that match TextBlocks on the element itself and below it.
        /// The base style sets the normal foreground resource.
        /// </summary>
        private static void AddTextBlockStyles(StyledElement element)
        {
            element.Styles.Add(new Style(x => x.OfType<TextBlock>())
            {
                Setters = { new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension(ViewStrings.ForegroundKey())) }
            });
            // Added after the base style and more specific, so a TextBlock with this class takes
            // the highlight foreground instead.
            element.Styles.Add(new Style(x => x.OfType<TextBlock>().Class(ViewStrings.TextBlockClass()))
            {
                Setters = { new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension(ViewStrings.HighlightForegroundKey())) }
            });
        }

        /// <summary>
        /// Builds a style that plays a 500 ms horizontal shake on any T carrying the shake class.
        /// It is meant to be added to an ancestor's Styles so that it reaches descendants.
        /// </summary>
        private static Style CreateShakeStyle<T>() where T : StyledElement
        {
            var animation = new Animation
            {
                Duration = TimeSpan.FromMilliseconds(500),
                PlaybackDirection = PlaybackDirection.Normal,
                IterationCount = IterationCount.Parse(ViewStrings.ShakeIterationCount()),
            };
            // The offsets alternate between zero and 8, 6, 4, 2, so each swing is smaller than the
            // one before. The last frame returns to 0, leaving the element where it started once
            // the animation ends.
            AddShakeFrame(animation, ViewStrings.ShakeCue1(), 0d);
            AddShakeFrame(animation, ViewStrings.ShakeCue2(), 8d);
            AddShakeFrame(animation, ViewStrings.ShakeCue3(), 0d);
            AddShakeFrame(animation, ViewStrings.ShakeCue4(), 6d);
            AddShakeFrame(animation, ViewStrings.ShakeCue5(), 0d);
            AddShakeFrame(animation, ViewStrings.ShakeCue6(), 4d);
            AddShakeFrame(animation, ViewStrings.ShakeCue7(), 0d);
            AddShakeFrame(animation, ViewStrings.ShakeCue8(), 2d);
            AddShakeFrame(animation, ViewStrings.ShakeCue9(), 0d);

            // The animation runs when a T gains the shake class, so repeating it means removing
            // and re-adding that class.
            var style = new Style(x => x.OfType<T>().Class(ViewStrings.ShakeClass()));
            style.Animations.Add(animation);
            return style;
        }

        /// <summary>
        /// Each frame sets TranslateTransform.X to the given offset at the parsed cue point in the
        /// animation's timeline.
        /// </summary>
        private static void AddShakeFrame(Animation animation, string cue, double offset)
        {
            // Parsing with the invariant culture reads the cue text the same way in every locale,
            // whatever its decimal separator.
            var frame = new KeyFrame { Cue = Cue.Parse(cue, CultureInfo.InvariantCulture) };
            frame.Setters.Add(new Setter(TranslateTransform.XProperty, offset));
            animation.Children.Add(frame);
        }
    }
}
