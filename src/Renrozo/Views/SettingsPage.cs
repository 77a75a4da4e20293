/*
 * Wires up the settings page. Settings builds the controls and passes each event to the
 * SettingsView that hosts it, which it finds by walking up the visual tree. SettingsView creates
 * Settings as its content and takes its named controls out of that name scope, using the names
 * ViewStrings returns. It then calls SettingsController for the work. The controller reads the
 * recording devices through BASS, checks and keeps the recording folder, signs in to and out of
 * the portal, restores the defaults, and exports or imports the database copy. Switches are read
 * and written through the controller's settings object, so the page and the controller share that
 * state.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using AvaloniaProgressRing;
using Renrozo;
using Renrozo.Common.Utils.DataAccess;
using Renrozo.Utils;
using Un4seen.Bass;

namespace Renrozo.Views
{
    /// <summary>
    /// The settings page's controls, built in code; what they do is the page's (SettingsView, which hosts
    /// them and finds them by their names).
    /// </summary>
    public partial class Settings
    {
        public Settings() => InitializeComponent();

        /// <summary>
        /// Found again on every call by walking up the visual tree. It is null until this control
        /// sits inside a SettingsView, which is why every handler below goes through ?. and then
        /// does nothing.
        /// </summary>
        private global::Views.SettingsView? Page => this.FindAncestorOfType<global::Views.SettingsView>();

        /// <summary>
        /// A null sender, a sender that is not a CheckBox, and an indeterminate box (IsChecked
        /// null) all count as off.
        /// </summary>
        private static bool On(object? sender) => (sender as CheckBox)?.IsChecked == true;

        private void Settings_KeyDown(object? sender, KeyEventArgs e)
        {
            // Enter signs in only when it comes from a text box, such as the email or password
            // field. Enter on a checkbox or a button is ignored here.
            if (e.Key == Key.Enter && e.Source is TextBox)
                Page?.LoginAsync();
        }

        /// <summary>
        /// Calls the same rebuild that LoadPageAsync starts with, so the device list is read again
        /// on tap.
        /// </summary>
        private void RecordingDevices_Tapped(object? sender, TappedEventArgs e) => Page?.RefreshDevices();

        private void SaveEventRecording_IsCheckedChanged(object? sender, RoutedEventArgs e) => Page?.RecordEventChanged(On(sender));

        /// <summary>
        /// When no page is found, the coalesce awaits an already completed task, so the handler
        /// just returns.
        /// </summary>
        private async void ChooseRecordingPath_Click(object? sender, RoutedEventArgs e) => await (Page?.ChooseRecordingPathAsync(sender, e) ?? Task.CompletedTask);

        private void PreferTags_IsCheckedChanged(object? sender, RoutedEventArgs e) => Page?.PreferTagsChanged(On(sender));

        private void SearchMissingTags_IsCheckedChanged(object? sender, RoutedEventArgs e) => Page?.SearchMissingTagsChanged(On(sender));

        /// <summary>
        /// The page's LoginAsync is async void, so the sign-in is started here and not awaited.
        /// </summary>
        private void Login_Click(object? sender, RoutedEventArgs e) => Page?.LoginAsync();

        private async void Logout_Click(object? sender, RoutedEventArgs e) => await (Page?.LogoutAsync(sender, e) ?? Task.CompletedTask);

        /// <summary>
        /// The detailed-view and short-tracks switches are written straight to the settings by key,
        /// with no other change to the page.
        /// </summary>
        private void DetailedViewInFinalReview_IsCheckedChanged(object? sender, RoutedEventArgs e) => Page?.SetFlag(global::Models.UserSettings.DetailedViewKey, On(sender));

        private void DisableSiaeDataRequest_IsCheckedChanged(object? sender, RoutedEventArgs e) => Page?.DisableSiaeDataRequestChanged(On(sender));

        private void ExcludeShortTracks_IsCheckedChanged(object? sender, RoutedEventArgs e) => Page?.SetFlag(global::Models.UserSettings.ExcludeShortTracksKey, On(sender));

        /// <summary>
        /// RestoreAsync and CheckForUpdatesAsync on the page are async void, so they are started
        /// and not awaited.
        /// </summary>
        private void Restore_Click(object? sender, RoutedEventArgs e) => Page?.RestoreAsync();

        private async void Import_Click(object? sender, RoutedEventArgs e) => await (Page?.ImportAsync(sender, e) ?? Task.CompletedTask);

        private async void Export_Click(object? sender, RoutedEventArgs e) => await (Page?.ExportAsync(sender, e) ?? Task.CompletedTask);

        private void CheckForUpdates_Click(object? sender, RoutedEventArgs e) => Page?.CheckForUpdatesAsync();
    }

    /// <summary>The ASIO channels list's context; the stand-in has no ASIO channels.</summary>
    public class ChannelsViewModel
    {
    }
}

namespace Views
{
    /// <summary>An ASIO channel selection as the settings page lists it (WrappedAsioChannel).</summary>
    public class AsioChannelEntry : Renrozo.Controls.AsioChannelItem
    {
        public AsioChannelEntry(Renrozo.Audio.AsioChannelSelection data) : base(data) { }
    }

    /// <summary>Goes back to the default recording device.</summary>
    public static class DefaultRecordingDevice
    {
        /// <summary>
        /// Index 0 is also what ChooseRecordingDevice falls back to when a name is empty or matches
        /// no enabled device.
        /// </summary>
        public static void Restore() => Renrozo.Integration.RealTime.TargetDeviceIndex = 0;
    }

    /// <summary>
    /// The settings page (SettingsViewModel): its controls come from the page built in code (Settings), found
    /// by the names ViewStrings gives them.
    /// </summary>
    public partial class SettingsView : ReactiveUI.Avalonia.ReactiveUserControl<global::Pages.SettingsViewModel>
    {
        /// <summary>
        /// The only controller this page uses; its GetSettings gives the settings object that every
        /// switch writes to.
        /// </summary>
        private global::Pages.SettingsController _settingsController = new();
        /// <summary>
        /// Each control field is assigned once in the constructor from Settings's name scope. Each
        /// field's name equals the literal ViewStrings returns for it.
        /// </summary>
        private readonly Grid MainGrid;
        private readonly CheckBox RegistraEventoCheckBox;
        private readonly TextBlock PercorsoDiRegistrazioneField;
        private readonly Button PercorsoDiRegistrazioneButton;
        private readonly ComboBox DispositivoDiRegistrazioneComboBox;
        private readonly StackPanel CanaliAsioStackPanel;
        private readonly ComboBox CanaliAsioComboBox;
        private readonly CheckBox PreferisciTagCheckBox;
        private readonly CheckBox CercaMetadataMancantiCheckBox;
        private readonly TextBox EmailField;
        private readonly TextBox PasswordField;
        private readonly Border EmailBorder;
        private readonly Border PasswordBorder;
        private readonly TextBlock LoginInCorsoText;
        private readonly TextBlock AccessoEseguitoText;
        private readonly TextBlock UsernameText;
        private readonly Button AccediButton;
        private readonly ProgressRing SiaeProgressRing;
        private readonly Button LogoutButton;
        private readonly CheckBox AbilitaVisualizzazioneDettagliataInRevisioneFinaleCheckBox;
        private readonly CheckBox DisabilitaSiaeDataRequestCheckBox;
        private readonly CheckBox EscludiBraniCortiDaRiconoscimentoLiveCheckBox;
        private readonly Button ImportaButton;
        private readonly Button EsportaButton;
        private readonly TextBlock VersioneText;
        private readonly TextBlock DataUltimoAggiornamentoText;

        /// <summary>
        /// The text shown when there is no device. The selection handler ignores an item whose text
        /// equals it.
        /// </summary>
        private static string NoDevices => Renrozo.Resources.Resources.NoDevices;

        public SettingsView()
        {
            var view = new Renrozo.Views.Settings();
            Content = view;
            // The names are registered in the scope of the built Settings control, not of this
            // control, so the lookups go there.
            var names = NameScope.GetNameScope(view)!;
            // Find gives null for an unknown name and the ! only silences the warning, so every
            // ViewStrings name used below must be registered by Settings.
            T Find<T>(string name) where T : class => names.Find<T>(name)!;
            MainGrid = Find<Grid>(Renrozo.Views.ViewStrings.LayoutGridName());
            RegistraEventoCheckBox = Find<CheckBox>(Renrozo.Views.ViewStrings.SaveEventRecordingName());
            PercorsoDiRegistrazioneField = Find<TextBlock>(Renrozo.Views.ViewStrings.RecordingPathName());
            PercorsoDiRegistrazioneButton = Find<Button>(Renrozo.Views.ViewStrings.ChooseRecordingPathName());
            DispositivoDiRegistrazioneComboBox = Find<ComboBox>(Renrozo.Views.ViewStrings.RecordingDevicesName());
            CanaliAsioStackPanel = Find<StackPanel>(Renrozo.Views.ViewStrings.ChannelsPanelName());
            CanaliAsioComboBox = Find<ComboBox>(Renrozo.Views.ViewStrings.ChannelsName());
            PreferisciTagCheckBox = Find<CheckBox>(Renrozo.Views.ViewStrings.PreferTagsName());
            CercaMetadataMancantiCheckBox = Find<CheckBox>(Renrozo.Views.ViewStrings.SearchMissingTagsName());
            EmailField = Find<TextBox>(Renrozo.Views.ViewStrings.EmailName());
            PasswordField = Find<TextBox>(Renrozo.Views.ViewStrings.PasswordName());
            EmailBorder = Find<Border>(Renrozo.Views.ViewStrings.EmailUnderlineName());
            PasswordBorder = Find<Border>(Renrozo.Views.ViewStrings.PasswordUnderlineName());
            LoginInCorsoText = Find<TextBlock>(Renrozo.Views.ViewStrings.LoginInProgressName());
            AccessoEseguitoText = Find<TextBlock>(Renrozo.Views.ViewStrings.LoggedInName());
            UsernameText = Find<TextBlock>(Renrozo.Views.ViewStrings.UsernameName());
            AccediButton = Find<Button>(Renrozo.Views.ViewStrings.LoginName());
            SiaeProgressRing = Find<ProgressRing>(Renrozo.Views.ViewStrings.LoginProgressName());
            LogoutButton = Find<Button>(Renrozo.Views.ViewStrings.LogoutName());
            AbilitaVisualizzazioneDettagliataInRevisioneFinaleCheckBox = Find<CheckBox>(Renrozo.Views.ViewStrings.DetailedViewName());
            DisabilitaSiaeDataRequestCheckBox = Find<CheckBox>(Renrozo.Views.ViewStrings.DisableSiaeDataRequestName());
            EscludiBraniCortiDaRiconoscimentoLiveCheckBox = Find<CheckBox>(Renrozo.Views.ViewStrings.ExcludeShortTracksName());
            ImportaButton = Find<Button>(Renrozo.Views.ViewStrings.ImportName());
            EsportaButton = Find<Button>(Renrozo.Views.ViewStrings.ExportName());
            VersioneText = Find<TextBlock>(Renrozo.Views.ViewStrings.VersionName());
            DataUltimoAggiornamentoText = Find<TextBlock>(Renrozo.Views.ViewStrings.UpdateDateName());
            DispositivoDiRegistrazioneComboBox.SelectionChanged += (_, _) =>
            {
                // Only a real device reaches the handler. A null selection, such as after the list
                // is cleared, and the placeholder entry are both skipped.
                if (DispositivoDiRegistrazioneComboBox.SelectedItem is { } device && device.ToString() != NoDevices)
                    DispositivoDiRegistrazioneComboBox_SelectionChanged();
            };
            _settingsController.SetUpdateCheckedHandler(OnUpdateChecked);
            // Runs on every load, not once, so the page reads the stored settings again each time
            // it is shown.
            Loaded += async (s, e) => await LoadPageAsync(s, e);
        }

        /// <summary>The page shows the settings as they are kept, and the portal's user if signed in.</summary>
        private async Task LoadPageAsync(object? sender, RoutedEventArgs e)
        {
            // The controls are rebuilt before UserControl_Loaded runs. The sign-in state is
            // applied after both, so its visibility settings are the final ones.
            BuildVisualTree();
            await UserControl_Loaded(sender!, e);
            // The pattern fails on null and on an empty name, and either one shows the sign-in
            // form.
            if (_settingsController.GetSettings().SiaeUser() is { Length: > 0 } user)
                ShowSignedIn(user);
            else
                MostraFormDiAccesso();
        }

        internal void RefreshDevices() => BuildVisualTree();

        internal void RecordEventChanged(bool on)
        {
            // The flag is stored before the path controls are enabled or disabled, so both follow
            // the same checkbox value.
            SetFlag(Models.UserSettings.RecordEventKey, on);
            if (on)
                EnableOpenPath();
            else
                DisableOpenPath();
        }

        internal void PreferTagsChanged(bool on)
        {
            SetFlag(Models.UserSettings.PreferTagsKey, on);
            if (on)
                PreferisciTag_Checked();
            else
                PreferisciTag_Unchecked();
        }

        internal void SearchMissingTagsChanged(bool on)
        {
            // Unlike the switches above, no flag is written here; only the Checked or Unchecked
            // routine runs.
            if (on)
                CercaMetadataMancantiCheckbox_Checked();
            else
                CercaMetadataMancantiCheckbox_Unchecked();
        }

        internal void DisableSiaeDataRequestChanged(bool on)
        {
            if (on)
                DisabilitaSiaeDataReqCheckBox_Checked();
            else
                DisabilitaSiaeDataReqCheckBox_Unchecked();
        }

        /// <summary>
        /// Writes straight through the controller's settings object. Settings calls it for the
        /// detailed-view and short-tracks switches.
        /// </summary>
        internal void SetFlag(string key, bool on) => _settingsController.GetSettings().Set(key, on);

        internal Task ChooseRecordingPathAsync(object? sender, RoutedEventArgs e) => PercorsoDiRegistrazioneButton_Click(sender, e);

        internal Task LogoutAsync(object? sender, RoutedEventArgs e) => LogoutButton_Click(sender!, e);

        internal Task ImportAsync(object? sender, RoutedEventArgs e) => ImportaButton_Click(sender!, e);

        internal Task ExportAsync(object? sender, RoutedEventArgs e) => EsportaButton_Click(sender!, e);

        /// <summary>Signs in to the SIAE portal with the email and password typed.</summary>
        internal async void LoginAsync()
        {
            var email = EmailField.Text ?? string.Empty;
            var password = PasswordField.Text ?? string.Empty;
            // Null text counts as empty. An email of only spaces is refused, but a password is
            // refused only when empty, so a password of spaces goes through.
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
            {
                // With nothing to send, only the fields' state is cleared and the portal is not
                // called.
                ClearTextFieldStatus();
                return;
            }
            MostraLoginInCorso();
            // The email is sent trimmed and the password exactly as typed. A null result means the
            // portal refused.
            var user = await _settingsController.LoginSiaeAsync(email.Trim(), password);
            if (user != null)
            {
                ShowSignedIn(user);
                return;
            }
            // On refusal the form comes back, the fields' state is cleared, and a message dialog
            // opens.
            MostraFormDiAccesso();
            ClearTextFieldStatus();
            DialogOpener.Open(new PageMessageWindow(Renrozo.Resources.Resources.SiaeLoginProblem, Renrozo.Resources.Resources.Ok), false, null, false);
        }

        private void ShowSignedIn(string user)
        {
            // Hides the form, the sign-in button and the progress parts, then shows the signed-in
            // text, the name and the sign-out button.
            EmailField.IsVisible = PasswordField.IsVisible = EmailBorder.IsVisible = PasswordBorder.IsVisible = false;
            AccediButton.IsVisible = SiaeProgressRing.IsVisible = LoginInCorsoText.IsVisible = false;
            AccessoEseguitoText.IsVisible = UsernameText.IsVisible = LogoutButton.IsVisible = true;
            UsernameText.Text = user;
        }

        /// <summary>Signs out of the portal: its credentials are forgotten.</summary>
        private async Task SignOutOfPortalAsync()
        {
            // The controller clears the stored email, password and name. Here only the email box
            // is emptied before the form shows again.
            await _settingsController.LogoutSiaeAsync();
            EmailField.Text = string.Empty;
            MostraFormDiAccesso();
        }

        internal async void RestoreAsync()
        {
            await _settingsController.RestoreAsync();
            // After the defaults are restored, the page loads again with a fresh RoutedEventArgs,
            // so every control and the sign-in state show the restored values.
            await LoadPageAsync(this, new RoutedEventArgs());
        }

        internal async void CheckForUpdatesAsync()
        {
            // The busy state lasts across the awaited check. Afterwards the last-check date is
            // read back from the settings.
            MostraControlloAggiornamentiInCorso();
            await _settingsController.CheckForUpdatesAsync();
            TerminaControlloAggiornamenti();
            DataUltimoAggiornamentoText.Text = _settingsController.GetSettings().LastUpdateCheck();
        }

        /// <summary>Stops the capture before the recording device changes.</summary>
        private void StopCaptureForDeviceChange() => _settingsController.ChooseRecordingDevice(string.Empty);

        /// <summary>An ASIO device: its channels are offered (the stand-in has none, so they stay hidden).</summary>
        private Task ShowAsioChannelsAsync()
        {
            // The list is cleared first, so a second call does not add the channels twice.
            CanaliAsioComboBox.Items.Clear();
            foreach (var channel in _settingsController.AsioChannels())
                CanaliAsioComboBox.Items.Add(new AsioChannelEntry(channel));
            // The panel shows only when there is at least one channel. AsioChannels returns a new
            // empty list, so the panel ends hidden.
            CanaliAsioStackPanel.IsVisible = CanaliAsioComboBox.Items.Count > 0;
            return Task.CompletedTask;
        }

        /// <summary>Not an ASIO device: no channels.</summary>
        private Task HideAsioChannelsAsync()
        {
            NascondiCanaliAsio();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Null or empty becomes the NoDevices text, the same value the selection handler skips.
        /// </summary>
        private string DeviceLabel(string? device) => string.IsNullOrEmpty(device) ? NoDevices : device;

        private static string DisplayPath(string path) => path;
    }
}

namespace Models
{
    /// <summary>The recording device in use.</summary>
    public static class CurrentRecordingDevice
    {
        /// <summary>Its name: the one chosen, else the default device's.</summary>
        public static string Name() => new UserSettings().RecordingDevice() is { Length: > 0 } device ? device
            : Bass.BASS_RecordGetDeviceInfos().FirstOrDefault(d => d.IsDefault)?.name ?? string.Empty;

        /// <summary>Clears the ASIO channels chosen.</summary>
        public static void ClearAsioChannels() => Renrozo.Integration.RealTime.TargetChannel = null;
    }

    /// <summary>A recording device: its index and name.</summary>
    public record RecordingDeviceEntry(int Index, string Name);
}

namespace Renrozo.Controllers
{
    public static class AsioController
    {
        /// <summary>Drops an ASIO channel selection: the one in use is forgotten.</summary>
        public static bool ForgetChannelSelection(Renrozo.Audio.AsioChannelSelection channels)
        {
            // Returns false and changes nothing unless the selection passed is not unequal, by its
            // type's !=, to the one in use. Only then is the target cleared.
            if (Renrozo.Integration.RealTime.TargetChannel != channels)
                return false;
            Renrozo.Integration.RealTime.TargetChannel = null;
            return true;
        }
    }
}

namespace Pages
{
    /// <summary>
    /// The settings page's controller: the recording devices (BASS), the recording folder, the
    /// switches, the SIAE portal's sign-in, restore, export and import of the data, the update check.
    /// </summary>
    public partial class SettingsController : Views.ControllerBase
    {
        /// <summary>
        /// Names of the enabled devices only, in the order BASS lists them.
        /// </summary>
        public List<string> RecordingDeviceNames() => RecordingDevices().Select(d => d.Name).ToList();

        /// <summary>
        /// Indices are taken before disabled devices are filtered out, so each entry keeps its
        /// position in BASS's full list. With devices [disabled, enabled "Mic"], "Mic" gets index
        /// 1, not 0.
        /// </summary>
        public List<global::Models.RecordingDeviceEntry> RecordingDevices() =>
            Bass.BASS_RecordGetDeviceInfos().Select((d, i) => (d, i)).Where(x => x.d.IsEnabled).Select(x => new global::Models.RecordingDeviceEntry(x.i, x.d.name)).ToList();

        /// <summary>Chooses the recording device by its name (empty: the default one).</summary>
        public void ChooseRecordingDevice(string device)
        {
            // The name is stored even when no enabled device has it. The index then falls back to
            // 0, as it does for the empty name.
            global::Models.UserSettings.Set(global::Models.UserSettings.RecordingDeviceKey, device);
            Renrozo.Integration.RealTime.TargetDeviceIndex = RecordingDevices().FirstOrDefault(d => d.Name == device)?.Index ?? 0;
        }

        public List<Renrozo.Audio.AsioChannelSelection> AsioChannels() => new();

        public void SetPercentageFilter(bool on) => settings.Set(global::Models.UserSettings.PercentageFilterKey, on);

        /// <summary>
        /// The stored key has the opposite meaning, so the value is inverted: checking "search"
        /// stores false.
        /// </summary>
        public void SetSearchMissingTags(bool searchMissingTags) => settings.Set(global::Models.UserSettings.SkipMissingTagsKey, !searchMissingTags);

        public void SetSiaeDataRequestDisabled(bool on) => settings.Set(global::Models.UserSettings.DisableSiaeDataRequestKey, on);

        /// <summary>Keeps the recording folder if it can be written to.</summary>
        public bool SetRecordingFolder(string path)
        {
            try
            {
                // The folder is created first, so a missing folder is made rather than refused.
                Directory.CreateDirectory(path);
                // A fresh GUID in format N (32 hex digits) keeps the probe from touching an
                // existing file. Writing and then deleting it shows the folder can be written to.
                var probe = Path.Combine(path, ".renrozo-" + Guid.NewGuid().ToString("N"));
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
            {
                // Only these four exception kinds mean refusal; any other exception goes up to the
                // caller.
                return false;
            }
            // The path is kept only after the probe has passed.
            settings.SetRecordingPath(path);
            return true;
        }

        /// <summary>Signs in to the SIAE portal; the user's name, or null when refused.</summary>
        public async Task<string?> LoginSiaeAsync(string email, string password)
        {
            // Any earlier session is ended first, so a refused sign-in also leaves the client
            // signed out, while the stored settings keep their old values.
            await siaeClient.LogoutAsync();
            var user = await siaeClient.Login(email, password);
            // Either of the two constants, null or a blank name all count as refusal.
            if (user is AppConstants.ConnectionError or AppConstants.NoLoggedUser || string.IsNullOrWhiteSpace(user))
                return null;
            // Only on success are the email, password and name stored and the client marked as
            // signed in.
            settings.SetSiaeEmail(email);
            settings.SetSiaePassword(password);
            settings.KeepSiaeUserName(user);
            siaeClient.IsLoggedIn = true;
            return user;
        }

        public async Task LogoutSiaeAsync()
        {
            await siaeClient.LogoutAsync();
            settings.SetSiaeEmail(string.Empty);
            settings.SetSiaePassword(string.Empty);
            settings.KeepSiaeUserName(string.Empty);
        }

        public async Task RestoreAsync()
        {
            // Signs out before the settings go back to their defaults. Index 0 then selects the
            // default device, as ChooseRecordingDevice does for an empty name.
            await siaeClient.LogoutAsync();
            global::Models.UserSettings.Restore();
            Renrozo.Integration.RealTime.TargetDeviceIndex = 0;
        }

        /// <summary>Writes a copy of the local database in the folder.</summary>
        public async Task<string?> ExportDatabaseAsync(string folder)
        {
            // Nothing is written when the backup fails, and null tells the caller so.
            if (!await DatabaseContext.BackupDatabase())
                return null;
            // The name carries the local time down to the second, plus the extension of the string
            // the call returns. Overwrite true lets a second export within the same second replace
            // the first.
            var file = Path.Combine(folder, "renrozo-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + Path.GetExtension(a.xt.똲뙐()));
            // The copy is taken from the backup file that was just made, not from the live
            // database.
            File.Copy(PathUtils.DatabaseFileBackupPath, file, true);
            return file;
        }

        /// <summary>Replaces the local database with an exported copy.</summary>
        public async Task<bool> 遼遹迾Async(string file)
        {
            // The chosen file overwrites the backup path first, then RestoreBackup loads it and
            // its result is returned. If the copy throws, nothing is restored.
            File.Copy(file, PathUtils.DatabaseFileBackupPath, true);
            return await DatabaseContext.RestoreBackup();
        }
    }
}
