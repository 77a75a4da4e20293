using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using ReactiveUI;
using ReactiveUI.Avalonia;
using Pages;

namespace Views
{
    /// <summary>
    /// The values of the sending page's hand-built tree (SendView.Tree.cs): its document, the names of its
    /// controls (the fields of SendView), style classes, resource keys and the animation and layout values.
    /// </summary>
    public partial class PageViewModel
    {
        public const string SendViewDocument = "avares://Renrozo/Views/SendView.axaml";
        public const string MainGridName = "MainGrid";
        public const string StepsGridName = "StepsGrid";
        public const string FirstStepShapeName = "FirstStepShape";
        public const string FirstStepTextName = "FirstStepText";
        public const string SecondStepShapeName = "SecondStepShape";
        public const string SecondStepTextName = "SecondStepText";
        public const string ThirdStepShapeName = "ThirdStepShape";
        public const string ThirdStepTextName = "ThirdStepText";
        public const string DataBorderoStackPanelName = "DataBorderoStackPanel";
        public const string NomeBorderoTextName = "NomeBorderoText";
        public const string NomeBorderoUnderlineName = "NomeBorderoUnderline";
        public const string RicaricaGridName = "RicaricaGrid";
        public const string AnimazioneLogoEllipseName = "AnimazioneLogoEllipse";
        public const string RicaricaButtonName = "RicaricaButton";
        public const string ListaPMName = "ListaPM";
        public const string IndietroButtonName = "IndietroButton";
        public const string CaricaPlaylistButtonName = "CaricaPlaylistButton";
        public const string EsportaPlaylistButtonName = "EsportaPlaylistButton";
        public const string CompilaBorderoButtonName = "CompilaBorderoButton";
        public const string NomeBorderoTextBoxName = "NomeBorderoTextBox";
        public const string CustomDataGridClass = "CustomDataGrid";
        public const string DialogCornerRadiusKey = "DialogCornerRadius";
        public const string WindowBackgroundBrushKey = "WindowBackgroundBrush";
        public const string BlueKey = "Blue";
        public const string PrimaryTextBrushKey = "PrimaryTextBrush";
        public const string InfiniteIterations = "Infinite";
        public const string AnimationStart = "0%";
        public const string AnimationMiddle = "50%";
        public const string AnimationEnd = "100%";
        public const string TableShadow = "0 2 8 0 #33000000";
        public const string StarColumnWidth = "*";
        public const string ActionColumnWidth = "40";
        public static readonly string 뙇뙠 = a.xt.뙇뙠();
        public static readonly string 뙇뙇 = a.xt.뙇뙇();
        public static readonly string 똜똵 = a.xt.똜똵();
        public static readonly string 뙰 = a.xt.뙰();
    }

    /// <summary>The deferred templates of the sending page: the refresh button and a programme's arrow.</summary>
    public static class SendViewTemplates
    {
        public static object BuildRefreshIcon(IServiceProvider services) => new TextBlock
        {
            Text = "⟳", FontSize = 22, Foreground = Brushes.White, Background = Brushes.Transparent,
            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
        };

        public static object BuildArrowIcon(IServiceProvider services) => new TextBlock
        {
            Text = "›", FontSize = 18, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
        };
    }

    /// <summary>The main window, as the sending page's code reaches it.</summary>
    public static class MainViewHelper
    {
        public static TopLevel GetMainView() => Renrozo.MainWindow.Instance!;
    }

    /// <summary>Shows a message window through the dialog queue.</summary>
    public static class HelperControl
    {
        public static void ShowMessageBox(Window window) => DialogOpener.Open(window, false, null, false);
    }

    /// <summary>A progress notice of the sending page.</summary>
    public class ProgressBarHelper(string text, bool isError) : ReviewNotice(text, isError);

    /// <summary>
    /// The programme types a bordero can't be compiled onto, and the answer of a destination the
    /// user backed out of.
    /// </summary>
    public static class Calmevo
    {
        public static string GetSemCartãoType() => "107C";
        public static string GetSelecaoDuploType() => "107C/D";
        public static string GetCancel() => nameof(GetCancel);
    }

    /// <summary>
    /// The sending page (SendViewModel): the music programmes still to fill in, compile a bordero onto one,
    /// upload it as a playlist only, or export it.
    /// </summary>
    public partial class SendView : ReactiveUserControl<SendViewModel>
    {
        private Grid MainGrid = null!;
        private StackPanel DataBorderoStackPanel = null!;
        private TextBox NomeBorderoText = null!;
        private DataGrid ListaPM = null!;
        private Button CompilaBorderoButton = null!;
        private Button CaricaPlaylistButton = null!;
        private Button IndietroButton = null!;
        private Button EsportaPlaylistButton = null!;
        private Button RicaricaButton = null!;
        private Ellipse AnimazioneLogoEllipse = null!;
        private readonly SearchArea TrovaPlaylistTextBox = new();

        /// <summary>The room the playlist search has.</summary>
        private class SearchArea
        {
            public double 뙝 { get; set; }
            public double 뙜 { get; set; }
        }

        /// <summary>The message window as this page's code names it: OK and Cancel, waited on.</summary>
        private class MainWindow : PageMessageWindow
        {
            public MainWindow(string text, string ok) : base(text, ok) { }

            public MainWindow(string text, string ok, string cancel) : base(text, ok, cancel)
            {
                CloseButtonClickEvent += (s, e) => CancelClick?.Invoke(s, e);
            }

            public event EventHandler? OkClick
            {
                add => PrimaryButtonClickEvent += value;
                remove => PrimaryButtonClickEvent -= value;
            }

            public event EventHandler? CancelClick;

            public Task OkContinue() => ShowUntilClosedAsync();
        }

        /// <summary>The page's tree (SendView.Tree.cs) and its named controls.</summary>
        private void InitializeComponent()
        {
            BuildTree(null!, this);
            var names = NameScope.GetNameScope(this)!;
            MainGrid = names.Find<Grid>(PageViewModel.MainGridName)!;
            DataBorderoStackPanel = names.Find<StackPanel>(PageViewModel.DataBorderoStackPanelName)!;
            NomeBorderoText = names.Find<TextBox>(PageViewModel.NomeBorderoTextName)!;
            ListaPM = names.Find<DataGrid>(PageViewModel.ListaPMName)!;
            CompilaBorderoButton = names.Find<Button>(PageViewModel.CompilaBorderoButtonName)!;
            CaricaPlaylistButton = names.Find<Button>(PageViewModel.CaricaPlaylistButtonName)!;
            IndietroButton = names.Find<Button>(PageViewModel.IndietroButtonName)!;
            EsportaPlaylistButton = names.Find<Button>(PageViewModel.EsportaPlaylistButtonName)!;
            RicaricaButton = names.Find<Button>(PageViewModel.RicaricaButtonName)!;
            AnimazioneLogoEllipse = names.Find<Ellipse>(PageViewModel.AnimazioneLogoEllipseName)!;
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            _uploadPlaylistController = new UploadPlaylistController();
            _uploadPlaylistController.LoginProblem += OnLoginProblem;
            _ = UserControl_Loaded(this, new RoutedEventArgs());
        }

        protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnDetachedFromVisualTree(e);
            _sizeChangedDisposable?.Dispose();
            if (_uploadPlaylistController != null)
                _uploadPlaylistController.LoginProblem -= OnLoginProblem;
            _uploadPlaylistController = null;
        }

        /// <summary>A press outside the programmes' rows clears the choice.</summary>
        private void OnPointerPressedOutside(object? sender, PointerPressedEventArgs e)
        {
            if (!e.Handled && ReferenceEquals(sender, e.Source))
                ListaPM.SelectedItem = null;
        }

        private void OnProgrammeSelected(object? sender, SelectionChangedEventArgs e)
        {
            if (_uploadPlaylistController != null)
                _uploadPlaylistController.SelectedProgram = ListaPM.SelectedItem as Renrozo.Models.ProgramView;
            ListaPM_OnSelectionChanged(sender!, e);
        }

        /// <summary>Back to the final review.</summary>
        private void Back_Click(object? sender, RoutedEventArgs e) => _dataContext.GoToFinalReview();

        private async void OnNameLostFocus(object? sender, RoutedEventArgs e) => await NomeBorderoText_LostFocus(sender, e);

        private async void OnRefreshClick(object? sender, RoutedEventArgs e) => await CaricaProgrammiAsync();

        private void OnCompileClick(object? sender, RoutedEventArgs e) => CompilaBordero_Click(sender, e);

        /// <summary>Upload only: the bordero goes to the portal as a playlist under its name.</summary>
        private async void UploadOnly_Click(object? sender, RoutedEventArgs e)
        {
            CaricaPlaylistButton.IsEnabled = false;
            IndietroButton.IsEnabled = false;
            await UploadPlaylistAsync(NomeBorderoText.Text ?? string.Empty, true);
        }

        /// <summary>Export: the bordero's songs as a playlist CSV in a chosen folder.</summary>
        private async void Export_Click(object? sender, RoutedEventArgs e)
        {
            var folders = await TopLevel.GetTopLevel(this)!.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions { AllowMultiple = false });
            if (folders.Count == 0 || _uploadPlaylistController == null)
                return;
            _uploadPlaylistController.ShowProgressBar(new ProgressBarHelper(Renrozo.Resources.Resources.DataExportInProgress, false));
            await _uploadPlaylistController.ExportAsync(folders[0].Path.LocalPath);
            _uploadPlaylistController.HideProgressBar();
            HelperControl.ShowMessageBox(new PageMessageWindow(Renrozo.Resources.Resources.PlaylistExportSuccess, Renrozo.Resources.Resources.Ok));
        }

        /// <summary>The same bordero goes onto the existing playlist of its name.</summary>
        private async void OnExistingPlaylist_OnClick() => await UploadPlaylistAsync(NomeBorderoText.Text ?? string.Empty, false);

        /// <summary>The bordero goes to a new playlist, numbered after the existing one.</summary>
        private async void OnNewPlaylist_OnClick()
        {
            _nameCounter++;
            await UploadPlaylistAsync(NomeBorderoText.Text + Renrozo.Constants.PlaylistNameCounterPrefix + _nameCounter + Renrozo.Constants.PlaylistNameCounterSuffix, true);
        }

        private void OnSizeChanged(Size size) => MainAndroid_OnSizeChanged(this, null);

        private void AggiornaScrollViewer()
        {
            if (ListaPM.SelectedItem is { } selected)
                ListaPM.ScrollIntoView(selected, null);
        }

        /// <summary>The portal's programmes still to fill in, for the bordero being sent.</summary>
        private async Task InizializzaBordero(global::Pages.BorderoSession? bordero)
        {
            if (bordero != null && bordero.Songs.Count > 0)
                await CaricaProgrammiAsync();
        }

        private async Task CaricaProgrammiAsync()
        {
            if (_uploadPlaylistController is not { } controller)
                return;
            AddReloadButtonLoadingClass();
            AddLogoLoadingClass();
            await controller.LoadProgramsAsync();
            RemoveReloadButtonLoadingClass();
            RemoveLogoLoadingClass();
        }

        private void OnLoginProblem(object? sender, EventArgs e) => Dispatcher.UIThread.Post(ShowLoginProblemPopup);

        private void OnGoToSettingsClick() => _dataContext.GoToSettings();

        private async void OnReloadClick(object? sender, RoutedEventArgs e) => await CaricaProgrammiAsync();

        /// <summary>An empty bordero isn't sent: it is deleted and the page goes back to the hub.</summary>
        private async Task EliminaBordero()
        {
            if (_uploadPlaylistController != null)
                await _uploadPlaylistController.DeleteBorderoAsync();
            _dataContext.GoToHub();
        }

        private Task SelezionaBordEro()
        {
            DisableCompileButton();
            return Task.CompletedTask;
        }

        private async Task<bool> DeliverBorderoAsync(long setlistId) =>
            _uploadPlaylistController != null && await _uploadPlaylistController.AssignAsync(setlistId);

        /// <summary>The outcome of compiling: sent, back to the hub; else the error, to try again.</summary>
        private async void PassaProssimoProceso(bool delivered, string pmId)
        {
            var message = delivered ? new PageMessageWindow(Renrozo.Resources.Resources.SentToBind, Renrozo.Resources.Resources.GoBackToHome) : new PageMessageWindow(Renrozo.Resources.Resources.PlaylistUploadError);
            HelperControl.ShowMessageBox(message);
            await message.ShowUntilClosedAsync();
            if (delivered)
                _dataContext.GoToHub();
            else
                await CaricaProgrammiAsync();
        }
    }
}
