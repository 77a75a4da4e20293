/*
 * Partial view code for a settings page: it fills and toggles Avalonia controls and passes the
 * user's choices to the controller held in _settingsController. Recording device names fill a
 * combo box, with NoDevices used when the controller returns none. Initial values come from the
 * controller's settings and the current device name. Checkbox handlers map checked and unchecked
 * onto boolean controller setters, and a group of methods switches the sign-in area between its
 * form and an in-progress state.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using AvaloniaProgressRing;
using Renrozo.Resources;
using ReactiveUI.Avalonia;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;

namespace Views;

public partial class SettingsView : ReactiveUserControl<global::Pages.SettingsViewModel>
{
    private void BuildVisualTree()
    {
        List<string> runnnfDevices = _settingsController.RecordingDeviceNames();

        var items = DispositivoDiRegistrazioneComboBox.Items;
        // Existing items are cleared only when at least one name comes back; with none, NoDevices
        // is appended to whatever the box already holds.
        if (runnnfDevices.Count > 0)
        {
            items.Clear();
            runnnfDevices.ForEach(name => items.Add(name));
        }
        else
            items.Add(NoDevices);
    }

    private void CaricaValoriIniziali()
    {
        PercorsoDiRegistrazioneField.Text = DisplayPath(_settingsController.GetSettings().RecordingFolder());
        // The current device is shown as placeholder text, not as a selection, so SelectedItem
        // stays null until the user picks an entry.
        if (!string.IsNullOrEmpty(global::Models.CurrentRecordingDevice.Name()))
        {
            DispositivoDiRegistrazioneComboBox.PlaceholderText = DeviceLabel(global::Models.CurrentRecordingDevice.Name());
        }
        else
        {
            DispositivoDiRegistrazioneComboBox.PlaceholderText = NoDevices;
        }
    }

    private void MostraControlloAggiornamentiInCorso()
    {
        // The null-conditional makes this and EndWork do nothing while the controller is null.
        _settingsController?.BeginWork(new ReviewNotice(Renrozo.Resources.Resources.CheckingForUpdateInProgress, false));
    }

    private void TerminaControlloAggiornamenti()
    {
        _settingsController?.EndWork();
    }

    private void DispositivoDiRegistrazioneComboBox_SelectionChanged()
    {
        // Requires a selection: if SelectedItem is null, the ToString call throws
        // NullReferenceException.
        _settingsController.ChooseRecordingDevice(DispositivoDiRegistrazioneComboBox.SelectedItem!.ToString());
    }

    private void PreferisciTag_Checked()
    {
        // The missing-metadata box is usable only while the prefer-tag box is checked; disabling
        // it does not change its checked value or the stored setting.
        CercaMetadataMancantiCheckBox.IsEnabled = true;
    }

    private void PreferisciTag_Unchecked()
    {
        CercaMetadataMancantiCheckBox.IsEnabled = false;
    }

    private void CercaMetadataMancantiCheckbox_Unchecked()
    {
        _settingsController.SetSearchMissingTags(false);
    }

    private void CercaMetadataMancantiCheckbox_Checked()
    {
        _settingsController.SetSearchMissingTags(true);
    }

    private void FiltrPerPercentualeCheckbox_Unchecked()
    {
        _settingsController.SetPercentageFilter(false);
    }

    private void FiltrPerPercentualeCheckbox_Checked()
    {
        _settingsController.SetPercentageFilter(true);
    }

    private void DisabilitaSiaeDataReqCheckBox_Checked()
    {
        _settingsController.SetSiaeDataRequestDisabled(true);
    }

    private void DisabilitaSiaeDataReqCheckBox_Unchecked()
    {
        _settingsController.SetSiaeDataRequestDisabled(false);
    }

    private void NascondiCanaliAsio()
    {
        CanaliAsioStackPanel.IsVisible = false;
        // Emptying the list as well as hiding it means no stale channels remain if the panel is
        // shown again.
        CanaliAsioComboBox.Items.Clear();
    }

    private void MostraLoginInCorso()
    {
        EmailField.IsVisible = false;
        EmailField.IsEnabled = false;
        PasswordField.IsVisible = false;
        EmailBorder.IsVisible = false;
        PasswordBorder.IsVisible = false;
        AccediButton.IsEnabled = false;
        AccediButton.IsVisible = false;
        SiaeProgressRing.IsVisible = true;
        LoginInCorsoText.IsVisible = true;
    }

    private void MostraFormDiAccesso()
    {
        // This only ever enables the button; if the controller refuses sign-in, the button keeps
        // whatever enabled state it already had.
        if (_settingsController.CanSignInToSiae())
        {
            AccediButton.IsEnabled = true;
        }
        AccediButton.IsVisible = true;
        LogoutButton.IsVisible = false;
        AccessoEseguitoText.IsVisible = false;
        UsernameText.IsVisible = false;
        LoginInCorsoText.IsVisible = false;
        SiaeProgressRing.IsVisible = false;
        EmailField.IsVisible = true;
        // The email can be edited only while no SIAE email is stored; a saved email is shown
        // read-only.
        EmailField.IsEnabled = string.IsNullOrEmpty(_settingsController.GetSettings().SiaeEmail());
        PasswordField.IsVisible = true;
        AccediButton.IsVisible = true;
        EmailBorder.IsVisible = true;
        PasswordBorder.IsVisible = true;
    }

    private List<global::Models.RecordingDeviceEntry> RicavaDispositivi()
    {
        return _settingsController.RecordingDevices();
    }

    /// <summary>
    /// Removes "error" from all four login fields.
    /// </summary>
    private void ClearTextFieldStatus()
    {
        // Removing a class that is not present has no effect, so this can run even when no field
        // is marked.
        EmailField.Classes.Remove("error");
        PasswordField.Classes.Remove("error");
        EmailBorder.Classes.Remove("error");
        PasswordBorder.Classes.Remove("error");
    }

    private void DisableOpenPath()
    {
        PercorsoDiRegistrazioneButton.IsEnabled = false;
        PercorsoDiRegistrazioneField.IsEnabled = false;
    }

    private void EnableOpenPath()
    {
        PercorsoDiRegistrazioneButton.IsEnabled = true;
        PercorsoDiRegistrazioneField.IsEnabled = true;
    }
}
