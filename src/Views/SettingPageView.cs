/*
 * Wires a settings page to a settings controller, running controller work on thread-pool tasks and
 * control updates through the Avalonia UI dispatcher. ExecutePrepareUi builds the controls,
 * creates and refreshes the controller, then subscribes to controller, window and combo box
 * events, keeping each observable subscription in a field. The handlers are async void, so the
 * work after each await runs after the raising event has already returned.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using CsvHelper.Expressions;
using System;
using System.Threading.Tasks;
using Renrozo.ViewModels;
using Renrozo.Services;

namespace Views;

public partial class SettingsView
{
    private async void PrimaryCheckBox_CheckedChanged(object? sender, RoutedEventArgs e)
    {
        CheckBox? checkbox = sender as CheckBox;
        // IsChecked is a nullable bool, so an indeterminate (null) state takes the same branch as
        // unchecked.
        if (checkbox?.IsChecked.HasValue == true && checkbox.IsChecked.Value)
        {
            if (_settingsController == null)
                return;

            // The controller change finishes on a background thread before the UI shows the new
            // state.
            await Task.Run(EnablePrimaryOption);
            await Dispatcher.UIThread.InvokeAsync(ShowPrimaryOptionEnabled);
        }
        else
        {
            if (_settingsController == null)
                return;

            await Task.Run(DisablePrimaryOption);
            await Dispatcher.UIThread.InvokeAsync(ShowPrimaryOptionDisabled);
        }
    }

    private async void SecondaryCheckBox_CheckedChanged(object? sender, RoutedEventArgs e)
    {
        CheckBox? checkbox = sender as CheckBox;
        if (checkbox?.IsChecked.HasValue == true && checkbox.IsChecked.Value)
        {
            // This handler reverses the primary order: the UI is updated first, even when no
            // controller exists yet, and the controller work follows.
            await Dispatcher.UIThread.InvokeAsync(ShowSecondaryOptionEnabled);
            if (_settingsController != null)
                await Task.Run(EnableSecondaryOption);
        }
        else
        {
            await Dispatcher.UIThread.InvokeAsync(ShowSecondaryOptionDisabled);
            if (_settingsController != null)
                await Task.Run(DisableSecondaryOption);
        }
    }

    private async void SettingPage_KeyDown(object? sender, KeyEventArgs e)
    {
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            // The modifiers must equal exactly Alt plus Control, so adding Shift, for example,
            // also returns.
            if (e.KeyModifiers != (KeyModifiers.Alt | KeyModifiers.Control))
                return;
            if (e.Key != Key.C)
                return;
        });
    }

    private async void ExecutePrepareUi()
    {
        InitializeComponent();
        _settingsController = new();
        // The controller is refreshed before any event is subscribed, so the checks below read its
        // refreshed values.
        await _settingsController.Refresh();

        ControllerBase.WindowRendered += WindowRendered;
        _settingsController.Button().ToogleApiIsAllowedChanged += ToogleApiIsAllowedChanged;
        _settingsController.Button().ToogleAutoMove1WithLtsChanged += ToogleAutoMove1WithLtsChanged;
        _settingsController.Media().CambiarYTResaltarReproduccion += CambiarYTResaltarReproduccion;

        // When the API toggle is on, the handler runs once here with a null sender to apply the
        // current state. The default request is sent only when both toggles are off.
        if (_settingsController.Button().ToogleApiIsAllowed())
            ToogleAutoMove1WithLtsChanged(null, EventArgs.Empty);
        else if (!_settingsController.Button().ToogleAutoMove1WithLts())
            await InitializeWhenSettingsAreInitialized_InvokeSaveDefaultMiddlewareServiceConfigurationRequest();

        if (!string.IsNullOrEmpty(_settingsController.Appearance().ButtonDefaultColor()))
            await InitializeWhenSettingsAreInitialized_SetAccent(_settingsController.Appearance().ButtonDefaultColor());

        // The flag check skips releasing a semaphore that is already disposed. The maximum count
        // lets every waiter proceed.
        if (!_initializeSemaphoreDisposed)
            _initializeSemaphore?.Release(int.MaxValue);

        IObservable<bool> isDispositivoDiRegistrazioneComboBoxOpenObservable =
            DispositivoDiRegistrazioneComboBox.GetObservable(ComboBox.IsDropDownOpenProperty);

        // The returned disposable is stored so this subscription can be ended later.
        _isDispositivoDiRegistrazioneComboBoxOpenDisposable = isDispositivoDiRegistrazioneComboBoxOpenObservable.Subscribe(OnDispositivoDiRegistrazioneComboBoxOpenChanged);

        IObservable<bool> isCanaliAsioComboBoxOpenObservable =
            CanaliAsioComboBox.GetObservable(ComboBox.IsDropDownOpenProperty);

        _isCanaliAsioComboBoxOpenDisposable = isCanaliAsioComboBoxOpenObservable.Subscribe(OnCanaliAsioComboBoxOpenChanged);

        IObservable<Size> observableSizeChanged =
            MainWindowLocator.GetMainWindow().GetObservable(TopLevel.ClientSizeProperty);

        _sizeChangedDisposable = observableSizeChanged.Subscribe(OnWindowClientSizeChanged);

        _dataContext.NavigatedFrom += ToogleControls;
    }

    private async void RequestControlsUpdate()
    {
        await Dispatcher.UIThread.InvokeAsync(UpdateControls);
    }

    private async Task ResetViewAsync()
    {
        await Dispatcher.UIThread.InvokeAsync(ResetView);
    }

    private async void OnWindowClientSizeChanged(Size size)
    {
        await Dispatcher.UIThread.InvokeAsync(() => ApplyClientSize(size));
    }

    private async void RestoreDefaults()
    {
        // Defaults are restored on the calling thread, and the controls are reloaded from them on
        // the UI thread afterwards.
        _settingsController.RestoreDefaults();
        await Dispatcher.UIThread.InvokeAsync(ReloadControls);
    }

    private async void ReloadDevices()
    {
        try
        {
            // Any exception from the reload is caught and discarded here, so it does not leave
            // this async void method.
            await Dispatcher.UIThread.InvokeAsync(ReloadDevicesAsync);
        }
        catch (Exception)
        {
        }
    }
}
