// What Views/SettingsControl.cs (another part of the settings page SettingsView) names: the
// settings controller's members under its names, the page's mode, its dialogs (ContentDialog = the
// message window, ChangelogWindow = UpdateAvailableWindow, WindowManager = the dialog queue) and its
// ASIO channel rows (WrappedAsioChannel = AsioChannelEntry).
global using Notifica = Views.ReviewNotice;
global using ChangelogWindow = Renrozo.Views.UpdateAvailableWindow;
global using WrappedAsioChannel = Views.AsioChannelEntry;
global using AudioSettings = keep_up_with_news.DataShare.AudioSettings;
using Avalonia.Controls;
using Avalonia.Threading;
using Renrozo.Model;
using Renrozo.Model.Update;

namespace Renrozo.Model
{
    /// <summary>What the settings page is opened for: recording events, or compiling a bordero.</summary>
    public enum Modalità { RecordEvents, Compilation }

    public static class EmailValidator
    {
        public static bool IsValid(string? email) => !string.IsNullOrWhiteSpace(email) && System.Net.Mail.MailAddress.TryCreate(email, out _);
    }

    /// <summary>The SIAE portal credentials kept in the settings.</summary>
    public record SiaeCredential(string Email);
}

namespace Renrozo.Model.Update
{
    /// <summary>A newer version of the program, as the backend's version check gives it.</summary>
    public class Changelog(Renrozo.Models.Api.AppVersionInfo version)
    {
        public string Version => version.Version;
        public string DownloadLink => version.DownloadLink;
        public bool IsMandatory => version.IsMandatory;
        public List<string> ParsedChangelog => version.ParsedChangelog;
    }
}

namespace keep_up_with_news.DataShare
{
    public static partial class AudioSettings
    {
        /// <summary>The ASIO channels chosen for recording (none with the stand-in's devices).</summary>
        public static Renrozo.Audio.AsioChannelSelection? SelectedAsioChannels { get; set; }
    }
}

namespace Pages
{
    public partial class SettingsController
    {
        private EventHandler<Changelog?>? updateChecked;

        public Modalità SelectedMode { get; set; } = Modalità.RecordEvents;

        public bool RecordFullEvent => settings.SavesEventRecordings();

        public bool IsLoggedIn() => siaeClient.IsLoggedIn;

        public bool AreCredentialsSaved() => settings.SiaeEmail().Length > 0 && settings.SiaePassword().Length > 0;

        public SiaeCredential? SiaeMailCredential => settings.SiaeEmail() is { Length: > 0 } email ? new(email) : null;

        /// <summary>A password to sign in with was given.</summary>
        public bool CredentialsSaved(string? password) => !string.IsNullOrEmpty(password);

        public async Task<string?> SaveCredentialsAsync(string? email, string? password) => await LoginSiaeAsync(email!, password!);

        public void ShowSettingsMessage(Notifica notice) => BeginWork(notice);

        public void HideSettingsMessage() => EndWork();

        public List<string> GetAudioDevices() => RecordingDeviceNames();

        public List<Renrozo.Audio.AsioChannelSelection> GetAsioChannels() => AsioChannels();

        public void SetAsioChannels(Renrozo.Audio.AsioChannelSelection channels) => AudioSettings.SelectedAsioChannels = channels;

        /// <summary>Imports the newest data export found in the folder.</summary>
        public async Task<bool> ImportDataAsync(string path, bool isAlternativeFolder) =>
            Directory.Exists(path) && new DirectoryInfo(path).GetFiles("renrozo-*.db").OrderByDescending(f => f.LastWriteTime).FirstOrDefault() is { } export
            && await 遼遹迾Async(export.FullName);

        public void SetUpdateCheckedHandler(EventHandler<Changelog?> handler) => updateChecked = handler;

        /// <summary>Asks the backend for a newer version; the handler gets it, or null when there is none.</summary>
        public async Task CheckForUpdatesAsync()
        {
            var login = new Renrozo.Common.Utils.Lib.API.LoginController();
            Changelog? found = null;
            login.NewVersionAvailableEvent += version =>
            {
                found = new Changelog(version);
                return Task.CompletedTask;
            };
            await login.GetAppVersion();
            global::Models.UserSettings.Set(global::Models.UserSettings.LastUpdateCheckKey, DateTime.Now.ToString("dd/MM/yyyy HH:mm"));
            updateChecked?.Invoke(this, found);
        }
    }
}

namespace Views
{
    /// <summary>The message window as the settings page's dialogs: confirmed, and waited on.</summary>
    public class ContentDialog : PageMessageWindow
    {
        public ContentDialog(string text, string ok) : base(text, ok) { }

        public ContentDialog(string text, string confirm, string cancel) : base(text, confirm, cancel) { }

        public void AddDialogEventHandler(EventHandler handler) => PrimaryButtonClickEvent += handler;

        public Task WaitForDialogCloseAsync() => ShowUntilClosedAsync();
    }

    public partial class SettingsView
    {
        /// <summary>The page's columns, side by side on a wide window.</summary>
        private StackPanel MainStackPanel => Find<StackPanel>(Renrozo.Views.ViewStrings.ColumnsPanelName());
        private Border SeparatoreDueBorder => Find<Border>(Renrozo.Views.ViewStrings.SiaeSeparatorName());
        private Button ControllaAggiornamentiButton => Find<Button>(Renrozo.Views.ViewStrings.CheckForUpdatesName());
        /// <summary>The page has no field for another data folder: a chosen one is imported.</summary>
        private TextBox? BassFolderTextBox => null;

        private T Find<T>(string name) where T : class => NameScope.GetNameScope((Control)Content!)!.Find<T>(name)!;

        private void ShowRecordingDevice() => DispositivoDiRegistrazioneComboBox.IsVisible = true;
        private void HideRecordingDevice() => DispositivoDiRegistrazioneComboBox.IsVisible = false;
        private void ShowUpdateCheckMessage() => MostraControlloAggiornamentiInCorso();
        private void HideUpdateCheckMessage() => TerminaControlloAggiornamenti();
        private Task InitializeAsync() => LoadPageAsync(this, new Avalonia.Interactivity.RoutedEventArgs());
        private Task ReloadSettingsAsync() => InitializeAsync();
    }
}

/// <summary>Opens windows through the program's dialog queue.</summary>
public static class WindowManager
{
    public static void OpenIfNotAlreadyOpened(Window window, bool first, Window? owner, bool unique) => Renrozo.DialogQueue.Enqueue(window, first, owner!, unique);

    public static void Show(Window window, bool first, Window? owner, bool unique) => Renrozo.DialogQueue.Enqueue(window, first, owner!, unique);
}
