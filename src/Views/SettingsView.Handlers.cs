/*
 * Handles the settings page's button clicks and its load event. Each handler reads a picker, combo
 * box or field, passes the work to the settings or ASIO controllers or to the recording-device
 * model, and then updates the controls. Slow device and import work runs through Task.Run, while
 * control updates happen after each await resumes in the handler's context. The device reset and
 * the load handler both choose between showing and hiding the ASIO channel list with the same test
 * on the current device name. Export and import disable their button while they run.
 */
#pragma warning disable IDE0161

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Renrozo.Controllers;
using ReactiveUI.Avalonia;
using System;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Views;

public partial class SettingsView : ReactiveUserControl<global::Pages.SettingsViewModel>
{
    /// <summary>
    /// Clears the ASIO channel selection. Channels are taken from the selected item; when it is not
    /// an AsioChannelEntry, nothing is passed to the controller, but the selection is still cleared.
    /// </summary>
    private async Task CanaliAsioResetButton_Click(object? sender, RoutedEventArgs e)
    {
        // With no selection the handler does nothing: the controller is not called and the combo
        // box is not redrawn.
        if (CanaliAsioComboBox.SelectedItem != null)
        {
            var asioChannels = (CanaliAsioComboBox.SelectedItem as AsioChannelEntry)?.SourceAsioChannels;
            // The controller call runs on a thread-pool thread, and its boolean result is
            // discarded.
            await Task.Run(() =>
            {
                return asioChannels != null ? AsioController.ForgetChannelSelection(asioChannels) : false;
            });

            // This runs after the await resumes. InvalidateVisual redraws the combo box without a
            // selection.
            CanaliAsioComboBox.SelectedItem = null;
            CanaliAsioComboBox.InvalidateVisual();
        }
    }

    /// <summary>
    /// Resets the recording device. It stops capture, then either clears the ASIO channels or
    /// restores the default device. Finally it shows the current device name as the placeholder,
    /// with no selection.
    /// </summary>
    private async Task DispositivoDiRegistrazioneResetButton_Click(object? sender, RoutedEventArgs e)
    {
        // An empty selection or the NoDevices entry skips the device work. Both still reach the
        // placeholder refresh below.
        if (DispositivoDiRegistrazioneComboBox.SelectedItem != null && DispositivoDiRegistrazioneComboBox.SelectedItem.ToString() != NoDevices)
        {
            // Stopping capture is awaited before the device name is read, so each branch below
            // starts only after it finishes.
            await Task.Run(StopCaptureForDeviceChange);
            // The device name decides the follow-up. A name containing this marker takes the ShowAsioChannelsAsync
            // path after CurrentRecordingDevice.ClearAsioChannels runs; any other name takes the HideAsioChannelsAsync path.
            if (global::Models.CurrentRecordingDevice.Name().Contains(a.xt.똜똦()))
            {
                // Clearing the channels is awaited before ShowAsioChannelsAsync runs.
                await Task.Run(global::Models.CurrentRecordingDevice.ClearAsioChannels);
                await ShowAsioChannelsAsync();
            }
            else
            {
                // Fire-and-forget: the HideAsioChannelsAsync refresh does not wait for this task to finish.
                _ = Task.Run(DefaultRecordingDevice.Restore);
                await HideAsioChannelsAsync();
            }
        }

        // The name is read again after the branches. Clearing the selection lets the placeholder
        // text show.
        DispositivoDiRegistrazioneComboBox.PlaceholderText = DeviceLabel(global::Models.CurrentRecordingDevice.Name());
        DispositivoDiRegistrazioneComboBox.SelectedItem = null;
        DispositivoDiRegistrazioneComboBox.InvalidateVisual();
    }

    private async Task EsportaButton_Click(object sender, RoutedEventArgs e)
    {
        // The button stays disabled through both the picker and the export. The catch handles
        // every exception, so the lines after it always run.
        EsportaButton.IsEnabled = false;
        try
        {
            var storageProvider = TopLevel.GetTopLevel(this)!.StorageProvider;
            var options = new FolderPickerOpenOptions { AllowMultiple = false };
            var result = await storageProvider.OpenFolderPickerAsync(options);
            // An empty picker result gives null here, so nothing is exported.
            var export = result.FirstOrDefault()?.Path.LocalPath;
            if (!string.IsNullOrEmpty(export))
            {
                _settingsController?.BeginWork(new ReviewNotice(Renrozo.Resources.Resources.DataExportInProgress, false));
                if (_settingsController != null)
                {
                    await _settingsController.ExportDatabaseAsync(export);
                }
            }
        }
        catch (Exception) { }
        // EndWork runs on every path, including when no folder was picked and BeginWork was never
        // called.
        _settingsController?.EndWork();
        EsportaButton.IsEnabled = true;
    }

    private async Task ImportaButton_Click(object sender, RoutedEventArgs e)
    {
        ImportaButton.IsEnabled = false;
        try
        {
            var storageProvider = TopLevel.GetTopLevel(this)!.StorageProvider;
            var options = new FilePickerOpenOptions
            {
                AllowMultiple = false,
                Title = Renrozo.Resources.Resources.SelectFile,
                FileTypeFilter = new[]
                {
                    new FilePickerFileType(Renrozo.Resources.Resources.RenrozoArchive) 
                    {
                        Patterns = new[] { a.xt.똲뙐() }
                    }
                }
            };
            var result = await storageProvider.OpenFilePickerAsync(options);
            // Both the result and its first item may be null. Either case skips the confirmation
            // dialog.
            var import = result?.FirstOrDefault()?.Path.LocalPath;
            if (!string.IsNullOrEmpty(import))
            {
                // The import does not run here. It runs later, only from the OnPrimary callback.
                var confirmContentDialog = new PageMessageWindow(
                    Renrozo.Resources.Resources.ConfirmImportData,
                    Renrozo.Resources.Resources.Yes,
                    Renrozo.Resources.Resources.No,
                    Renrozo.Resources.Resources.Cancel
                );
                confirmContentDialog.OnPrimary(async (o, e) =>
                {
                    try
                    {
                        await Task.Run(async () =>
                        {
                            // ConfigureAwait(false) lets the rest of the import continue off the
                            // UI thread.
                            await _settingsController!.遼遹迾Async(import).ConfigureAwait(false);
                        });
                    }
                    catch (Exception) { }
                });
                // The secondary callback does no work, so the import is not run.
                confirmContentDialog.OnSecondary(async (o, e) => { try { await Task.Run(() => { }); } catch (Exception) { } });
                // The dialog is shown on the UI thread. The button is re-enabled after this call
                // returns.
                await Dispatcher.UIThread.InvokeAsync(() => confirmContentDialog.Show());
            }
        }
        catch (Exception) { }
        ImportaButton.IsEnabled = true;
    }

    private async Task LogoutButton_Click(object sender, RoutedEventArgs e)
    {
        // Both credential fields are cleared before the sign-out call.
        UsernameText.Text = string.Empty;
        PasswordField.Text = string.Empty;
        await SignOutOfPortalAsync();
    }

    private async Task AggiornaButton_Click(object? sender, RoutedEventArgs e)
    {
        // The message window opens first. The update check and the profile refresh then run in
        // that order.
        DialogOpener.Open(new PageMessageWindow(Renrozo.Resources.Resources.CantSetSiaeEmail), false, null, false);
        await _settingsController!.CheckForUpdatesAsync();
        await ControllerBase.RefreshProfileAsync();
    }

    private async Task PercorsoDiRegistrazioneButton_Click(object? sender, RoutedEventArgs e)
    {
        var storageProvider = TopLevel.GetTopLevel(this)!.StorageProvider;
        var options = new FolderPickerOpenOptions { AllowMultiple = false };
        var result = await storageProvider.OpenFolderPickerAsync(options);
        var recordingPath = result?.FirstOrDefault()?.Path.LocalPath;
        if (!string.IsNullOrEmpty(recordingPath))
        {
            // A false result from SetRecordingFolder shows an error dialog and leaves the field
            // unchanged.
            bool didSetRecordingPath = _settingsController!.SetRecordingFolder(recordingPath);
            if (didSetRecordingPath)
            {
                var recordingPathText = DisplayPath(recordingPath);
                // When DisplayPath returns an empty string, the field keeps its previous text.
                if (!string.IsNullOrEmpty(recordingPathText))
                {
                    PercorsoDiRegistrazioneField.Text = recordingPathText;
                }
            }
            else
            {
                DialogOpener.Open(new PageMessageWindow(Renrozo.Resources.Resources.CantSetRecordingPath, Renrozo.Resources.Resources.Ok), false, null, false);
            }
        }
    }

    private async Task UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            // On macOS the top margin grows by 8. Because += adds to the current margin, each run
            // of this handler adds another 8.
            MainGrid.Margin += new Thickness(0, 8, 0, 0);
        }
        var email = _settingsController!.GetSettings().SiaeEmail();
        // A stored email fills the field and locks it. A blank or whitespace email leaves the
        // field editable.
        if (!string.IsNullOrWhiteSpace(email))
        {
            EmailField.Text = email;
            EmailField.IsEnabled = false;
        } else 
        { 
            EmailField.IsEnabled = true;
        }
        PercorsoDiRegistrazioneField.Text = DisplayPath(_settingsController.GetSettings().RecordingFolder());
        if (!string.IsNullOrEmpty(global::Models.CurrentRecordingDevice.Name()))
        {
            DispositivoDiRegistrazioneComboBox.PlaceholderText = DeviceLabel(global::Models.CurrentRecordingDevice.Name());
        } 
        else 
        {
            // An empty or null device name shows the NoDevices text as the placeholder.
            DispositivoDiRegistrazioneComboBox.PlaceholderText = NoDevices;
        }
        // This is the same marker test as the device reset. A null name takes the hide path.
        if (global::Models.CurrentRecordingDevice.Name() != null && global::Models.CurrentRecordingDevice.Name()!.Contains(a.xt.똜똦()))
        {
            await ShowAsioChannelsAsync();
        } 
        else 
        {
            await HideAsioChannelsAsync();
        }
        DataUltimoAggiornamentoText.Text = _settingsController.GetSettings().LastUpdateCheck();
        VersioneText.Text = _settingsController.GetSettings().ProgramVersion();
        // The saved setting sets the checkbox and also decides whether the open-path control is
        // enabled.
        var isRegistraEventoChecked = _settingsController.GetSettings().SavesEventRecordings();
        RegistraEventoCheckBox.IsChecked = isRegistraEventoChecked;
        if (isRegistraEventoChecked)
        {
            EnableOpenPath();
        }
        else 
        {
            DisableOpenPath();
        }
        PreferisciTagCheckBox.IsChecked = _settingsController.GetSettings().PrefersTags();
        // The checkbox is the inverse of SkipsMissingTags, so checked means missing metadata is
        // searched for.
        CercaMetadataMancantiCheckBox.IsChecked = !_settingsController.GetSettings().SkipsMissingTags();
        AbilitaVisualizzazioneDettagliataInRevisioneFinaleCheckBox.IsChecked = _settingsController.GetSettings().ShowsDetailedView();
        EscludiBraniCortiDaRiconoscimentoLiveCheckBox.IsChecked = _settingsController.GetSettings().SkipsShortSongs();
        DisabilitaSiaeDataRequestCheckBox.IsChecked = _settingsController.GetSettings().SkipsSiaeCatalogue();
        // SavesEventRecordings is read a second time. When it is false, DisableOpenPath runs again
        // after the earlier branch.
        if (!_settingsController.GetSettings().SavesEventRecordings())
        {
            DisableOpenPath();
        }
    }
}
