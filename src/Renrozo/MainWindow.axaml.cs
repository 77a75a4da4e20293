using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Notifications;
using ReactiveUI.Avalonia;
using Renrozo.UI.Controls;
using Renrozo.UI.ViewModels;
using Renrozo.ViewModels;

namespace Renrozo
{
    /// <summary>
    /// The one main window: the navigation buttons beside MainView and the overlay shown under
    /// dialogs. Closing it ends the program.
    /// </summary>
    public partial class MainWindow : ReactiveWindow<MainWindowViewModel>
    {
        public static MainWindow? Instance { get; private set; }

        public static MainWindow? Current => Instance;

        /// <summary>
        /// Recognises audio files dropped on a page.
        /// </summary>
        public global::Views.DroppedFilesRecognizer DroppedFilesRecognizer { get; } = new();

        /// <summary>
        /// Shows the program's notifications over the window.
        /// </summary>
        public WindowNotificationManager NotificationManager { get; }

        public MainWindow()
        {
            InitializeComponent();
            Instance = this;
            NotificationManager = new WindowNotificationManager(this) { Position = NotificationPosition.BottomRight, MaxItems = 3 };
            MyBorderosButton.ViewModel = new NavButtonView(Renrozo.Resources.Resources.MyBorderos, MainView.ShowFirstPage);
            NewBorderoButton.ViewModel = new NavButtonView(Renrozo.Resources.Resources.SongsAcquisition, MainView.ShowSecondPage);
            AccountButton.ViewModel = new NavButtonView(Renrozo.Resources.Resources.Subscription, MainView.ShowThirdPage);
            SettingsButton.ViewModel = new NavButtonView(Renrozo.Resources.Resources.Settings, MainView.ShowFourthPage);
            InfoButton.ViewModel = new NavButtonView(Renrozo.Resources.Resources.Info, MainView.ShowFifthPage);
            // The navigation buttons are hidden while the sign-in page is shown.
            ((global::Views.RouterViewModel)MainView.DataContext!).Router.CurrentViewModel.Subscribe(page => NavigationPanel.IsVisible = page is not Renrozo.Common.Utils.Lib.ViewModels.LoginViewModel);
            Closed += (_, _) => (global::Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
        }

        /// <summary>
        /// Opens the account page anew, so it shows the account as it is now.
        /// </summary>
        public Task ShowAccountPageAsync() => MainView.ShowThirdPage();
    }
}

namespace Models
{
    /// <summary>
    /// Gives the main window to the pages.
    /// </summary>
    public static class MainWindowAccess
    {
        public static Renrozo.MainWindow GetMainWindow() => Renrozo.MainWindow.Instance!;
    }
}
