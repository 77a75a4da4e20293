global using ViewModelBase = Views.ControllerBase;
using System.Runtime.InteropServices;
using Avalonia.Threading;
using Renrozo.Api;
using Renrozo.Common.Utils.Lib.API;
using Renrozo.Common.Utils.RuntimeBootstrapper;
using Renrozo.Services;
using Renrozo.ViewModels;

namespace Renrozo.ViewModels
{
    /// <summary>
    /// The pages ShowView opens.
    /// </summary>
    public enum ViewKind
    {
        Main,
    }
}

namespace Renrozo.Services
{
    /// <summary>
    /// The signed-in user as the view models of Renrozo.ViewModels see it, over LoginController.
    /// </summary>
    public class UserSession
    {
        public event EventHandler? SessionChanged;

        public bool RememberLogin
        {
            get => BaseController.CurrentLoginRequest.StoreUser;
            set => BaseController.CurrentLoginRequest.StoreUser = value;
        }

        /// <summary>
        /// Signs in with the backend, which takes the email and the password; the client id is not
        /// part of its sign-in.
        /// </summary>
        public bool Login(string? userName, string clientId, string? password)
        {
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
                return false;
            using var controller = new LoginController();
            if (!Task.Run(() => controller.LoginUserAsync(userName, password)).GetAwaiter().GetResult())
                return false;
            SessionChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Goes on to the home page of the signed-in user.
        /// </summary>
        public void Connect() => global::Views.ControllerBase.Open(ViewKind.Main);
    }

    /// <summary>
    /// Licence check. There is no licence server for this program here: this stand-in refuses
    /// every key, with the answer the callers read as refused.
    /// </summary>
    public class LicenceService
    {
        public event EventHandler? StatusChanged;

        public Task<string> ValidateAsync(string licenseKey, string machineId) => Task.FromResult(a.xt.똲똗());

        /// <summary>
        /// The heartbeat: validates the stored key again; a change of the answer is told.
        /// </summary>
        public async Task CheckAsync()
        {
            var before = Status;
            Status = await ValidateAsync(AppSettings.Current.GetLicenseKey(), AppSettings.Current.GetMachineId());
            if (Status != before)
                StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        public string Status { get; private set; } = a.xt.똲똗();
    }

    /// <summary>
    /// Account requests to the backend.
    /// </summary>
    public class AccountService
    {
        public Task<bool> RegisterAsync(string userName, string password) =>
            new RenrozoClient().SubmitAccountRequestAsync(new AccountRequest { Email = userName, Password = password });
    }

    /// <summary>
    /// The program's data was refreshed.
    /// </summary>
    public class AppEventHub
    {
        public event EventHandler? Updated;

        public void RaiseUpdated() => Updated?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Messages for the user.
    /// </summary>
    public class NotificationHub
    {
        public event EventHandler<string>? MessageReceived;
    }
}

namespace Renrozo
{
    /// <summary>
    /// The settings view model with the sign-in, licence and start-up settings of Renrozo.ViewModels.
    /// </summary>
    public class AppSettings : RenrozoViewModel
    {
        private const string LicenseKeyKey = "LicenseKey";

        public static AppSettings Current => AppState.Settings;

        public static string ClientId => Current.GetClientId();

        public string? GetUserName() => BaseController.CurrentLoginRequest.Email;

        public string? GetPassword() => BaseController.CurrentLoginRequest.Password;

        public string GetLicenseKey() => Task.Run(() => RuntimeConfigurationStore.GetPropertyAsync(LicenseKeyKey)).GetAwaiter().GetResult()?.Value ?? string.Empty;

        public string GetMachineId() => Environment.MachineName;

        /// <summary>
        /// Starts the program when the user logs in to the system: a shortcut in the Windows
        /// start-up folder, an autostart entry elsewhere.
        /// </summary>
        public void SetAutoStart(bool enabled)
        {
            var windows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
            var folder = windows
                ? Environment.GetFolderPath(Environment.SpecialFolder.Startup)
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "autostart");
            var entry = Path.Combine(folder, StaticValues.assemblyProductName + (windows ? ".url" : ".desktop"));
            if (!enabled || Environment.ProcessPath == null)
            {
                File.Delete(entry);
                return;
            }
            Directory.CreateDirectory(folder);
            File.WriteAllText(entry, windows
                ? LoginController.InternetShortcutTo(Environment.ProcessPath)
                : "[Desktop Entry]\nType=Application\nName=" + StaticValues.assemblyProductName + "\nExec=\"" + Environment.ProcessPath + "\"\n");
        }
    }
}

namespace Views
{
    public partial class ControllerBase
    {
        protected static UserSession Users { get; } = new();

        protected static Renrozo.AppSettings Settings => Renrozo.AppSettings.Current;

        protected static LicenceService Licensing { get; } = new();

        protected static AccountService Accounts { get; } = new();

        protected static AppEventHub AppEvents { get; } = new();

        protected static NotificationHub Notifications { get; } = new();

        public bool IsBusy { get; private set; }

        protected void SetBusy(bool busy) => IsBusy = busy;

        /// <summary>
        /// Opens a page of the main window.
        /// </summary>
        protected void ShowView(ViewKind view) => Open(view);

        /// <summary>
        /// Shows a notification over the main window.
        /// </summary>
        public static void ShowNotification(global::Renrozo.NotificationMessage message) =>
            global::Renrozo.MainWindow.Instance?.NotificationManager.Show(new global::Avalonia.Controls.Notifications.Notification(
                message.Title, message.Message, message.Type, message.Duration, message.OnClick, message.OnClose));

        internal static void Open(ViewKind view)
        {
            if (view == ViewKind.Main)
                Dispatcher.UIThread.Post(async () => await (global::Renrozo.MainWindow.Instance?.MainView.ShowFirstPage() ?? Task.CompletedTask));
        }

        /// <summary>
        /// Renews the session, and tells the listeners when it was renewed.
        /// </summary>
        protected static async Task RefreshAsync()
        {
            var before = BaseController.CurrentLoginRequest.Token;
            await RenewTokenAsync(true);
            if (BaseController.CurrentLoginRequest.Token != before)
                AppEvents.RaiseUpdated();
        }
    }
}
