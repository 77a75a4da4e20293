// The rest of SettingsView that Views/SettingPageView.cs holds (the settings page under another
// name): its options are flags of the settings store, its controls Settings' (see SettingsPage.cs);
// the primary option is the event recording, the secondary the tags preference.
global using ControllerBase = Views.ControllerBase;
global using MainWindowLocator = Renrozo.WindowHelper;
using Avalonia;
using Avalonia.Controls;

namespace Pages
{
    /// <summary>Options kept in the settings store, each raising its event when it changes.</summary>
    public class StoredOptions
    {
        /// <summary>
        /// Set is the only place these three events are raised, and it raises them after the store
        /// has been written, so a handler that reads a flag sees the new value.
        /// </summary>
        public event EventHandler? ToogleApiIsAllowedChanged;
        public event EventHandler? ToogleAutoMove1WithLtsChanged;
        public event EventHandler? CambiarYTResaltarReproduccion;

        /// <summary>
        /// Set matches these keys to choose its event; any other key, such as RecordEventKey or
        /// PreferTagsKey, is stored without raising an event.
        /// </summary>
        public const string ApiIsAllowedKey = "ApiIsAllowed", AutoMoveKey = "AutoMove1WithLts", HighlightPlaybackKey = "HighlightPlayback",
            ButtonDefaultColorKey = "ButtonDefaultColor";

        /// <summary>
        /// Read from the store at each call; nothing is cached in this class.
        /// </summary>
        public bool ToogleApiIsAllowed() => global::Models.UserSettings.Flag(ApiIsAllowedKey);

        public bool ToogleAutoMove1WithLts() => global::Models.UserSettings.Flag(AutoMoveKey);

        public string ButtonDefaultColor() => global::Models.UserSettings.Get(ButtonDefaultColorKey);

        public void Set(string key, bool on)
        {
            // The flag is stored as bool.ToString, so as "True" or "False"; for an unmatched key
            // the switch yields null and the ?. skips the invoke.
            global::Models.UserSettings.Set(key, on.ToString());
            (key switch { ApiIsAllowedKey => ToogleApiIsAllowedChanged, AutoMoveKey => ToogleAutoMove1WithLtsChanged, HighlightPlaybackKey => CambiarYTResaltarReproduccion, _ => null })
                ?.Invoke(this, EventArgs.Empty);
        }
    }

    public partial class SettingsController
    {
        /// <summary>
        /// A single static instance: Button, Media and ControllerBase.Appearance all return it, so
        /// a handler attached through one accessor hears changes made through any other.
        /// </summary>
        internal static readonly StoredOptions options = new();

        public StoredOptions Button() => options;

        public StoredOptions Media() => options;

        /// <summary>The settings are read from the store at each use: nothing to reload but the profile.</summary>
        public Task Refresh() => Task.Run(Profile);

        /// <summary>
        /// Restore is called directly rather than through Set, so none of the StoredOptions change
        /// events fire here.
        /// </summary>
        public void RestoreDefaults() => global::Models.UserSettings.Restore();
    }
}

namespace Views
{
    public partial class ControllerBase
    {
        /// <summary>Raised once the main window has been drawn.</summary>
        public static event EventHandler? WindowRendered;

        public global::Pages.StoredOptions Appearance() => global::Pages.SettingsController.options;
    }

    public partial class SettingsView
    {
        private IDisposable? _isDispositivoDiRegistrazioneComboBoxOpenDisposable, _isCanaliAsioComboBoxOpenDisposable, _sizeChangedDisposable;
        /// <summary>
        /// The semaphore starts at a count of zero, so a WaitAsync on it waits until something
        /// calls Release.
        /// </summary>
        private readonly SemaphoreSlim? _initializeSemaphore = new(0);
        private bool _initializeSemaphoreDisposed;
        /// <summary>
        /// Uses the null-forgiving operator: reading members through it while ViewModel is null
        /// throws.
        /// </summary>
        private global::Pages.SettingsViewModel _dataContext => ViewModel!;

        private void InitializeComponent() => BuildVisualTree();

        /// <summary>
        /// The primary and secondary keys match no case in Set's switch, so these writes raise no
        /// StoredOptions event.
        /// </summary>
        private void EnablePrimaryOption() => _settingsController.Button().Set(global::Models.UserSettings.RecordEventKey, true);
        private void DisablePrimaryOption() => _settingsController.Button().Set(global::Models.UserSettings.RecordEventKey, false);
        private void EnableSecondaryOption() => _settingsController.Button().Set(global::Models.UserSettings.PreferTagsKey, true);
        private void DisableSecondaryOption() => _settingsController.Button().Set(global::Models.UserSettings.PreferTagsKey, false);
        private void ShowPrimaryOptionEnabled() => RegistraEventoCheckBox.IsChecked = true;
        private void ShowPrimaryOptionDisabled() => RegistraEventoCheckBox.IsChecked = false;
        private void ShowSecondaryOptionEnabled() => PreferisciTagCheckBox.IsChecked = true;
        private void ShowSecondaryOptionDisabled() => PreferisciTagCheckBox.IsChecked = false;

        /// <summary>
        /// Every one of these handlers does the same thing: UpdateControls, which refreshes the
        /// device lists.
        /// </summary>
        private void WindowRendered(object? sender, EventArgs e) => UpdateControls();
        private void ToogleApiIsAllowedChanged(object? sender, EventArgs e) => UpdateControls();
        private void ToogleAutoMove1WithLtsChanged(object? sender, EventArgs e) => UpdateControls();
        private void CambiarYTResaltarReproduccion(object? sender, EventArgs e) => UpdateControls();

        /// <summary>Both options off: their defaults are kept.</summary>
        private Task InitializeWhenSettingsAreInitialized_InvokeSaveDefaultMiddlewareServiceConfigurationRequest() => Task.Run(() =>
        {
            // Both writes go through Set, so each raises its change event; a view subscribed to
            // both runs UpdateControls twice, on the thread-pool thread that Task.Run uses.
            _settingsController.Button().Set(global::Pages.StoredOptions.ApiIsAllowedKey, false);
            _settingsController.Button().Set(global::Pages.StoredOptions.AutoMoveKey, false);
        });

        private Task InitializeWhenSettingsAreInitialized_SetAccent(string color)
        {
            // A colour string that does not parse leaves the existing SystemAccentColor resource
            // unchanged.
            if (Avalonia.Media.Color.TryParse(color, out var accent))
                Application.Current!.Resources["SystemAccentColor"] = accent;
            return Task.CompletedTask;
        }

        private void OnDispositivoDiRegistrazioneComboBoxOpenChanged(bool open)
        {
            // Devices are reloaded only when the combo box opens; closing it does nothing.
            if (open)
                ReloadDevices();
        }

        private void OnCanaliAsioComboBoxOpenChanged(bool open)
        {
            // The task is discarded, so exceptions from ShowAsioChannelsAsync are not observed
            // here.
            if (open)
                _ = ShowAsioChannelsAsync();
        }

        /// <summary>
        /// The fields are not cleared after disposal, so a later call disposes the same objects
        /// again.
        /// </summary>
        private void ToogleControls(object? sender, EventArgs e)
        {
            _isDispositivoDiRegistrazioneComboBoxOpenDisposable?.Dispose();
            _isCanaliAsioComboBoxOpenDisposable?.Dispose();
            _sizeChangedDisposable?.Dispose();
        }

        private void UpdateControls() => RefreshDevices();
        private void ResetView() => MainGrid.IsEnabled = true;
        /// <summary>
        /// Caps the grid's width at the client width.
        /// </summary>
        private void ApplyClientSize(Size size) => MainGrid.MaxWidth = size.Width;
        private async Task ReloadControls() => await LoadPageAsync(this, new Avalonia.Interactivity.RoutedEventArgs());
        /// <summary>
        /// The visual tree is rebuilt synchronously, so the work is already done when the returned
        /// completed task is awaited.
        /// </summary>
        private Task ReloadDevicesAsync()
        {
            BuildVisualTree();
            return Task.CompletedTask;
        }
    }
}
