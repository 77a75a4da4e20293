/*
 * This partial view class adapts the settings screen to its width and the selected app mode, and
 * handles data import, update checks, login and ASIO channel selection. Most of its work goes
 * through _settingsController, and control changes are queued onto Dispatcher.UIThread. The import
 * handlers show a progress notice before calling the controller and hide it once the import ends.
 * After a successful login, the view reinitializes and then reapplies the mode-dependent enabled
 * states.
 */
using ReactiveUI.Avalonia;
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Renrozo.Model;
using Renrozo.Model.Update;
using Key = Avalonia.Input.Key;

namespace Views;

public partial class SettingsView
{
    private void OnPropertyChanged(object sender, AvaloniaPropertyChangedEventArgs eventArgs)
    {
        // The size is read before posting, so the queued layout change uses the bounds from when
        // the event fired.
        var size = Bounds.Size;

        Dispatcher.UIThread.Post(() =>
        {
            // For example, a width of 1400 gives a horizontal layout with spacing 50 and a hidden
            // separator. A width of exactly 1300 or less falls through to the vertical layout.
            if(size.Width > 1300)
            {
                MainStackPanel.Orientation = Orientation.Horizontal;
                MainStackPanel.Spacing = 50;
                SeparatoreDueBorder.Opacity = 0;
                
                // Returning here keeps the vertical defaults below from overwriting the wide
                // layout.
                return;
            }
            MainStackPanel.Orientation = Orientation.Vertical;
            MainStackPanel.Spacing = 30;
            SeparatoreDueBorder.Opacity = 1;
        });
    }

    private void UpdateModeControls()
    {
        // Both values are captured now, so the posted lambda uses the mode and flag from the time
        // of the call.
        var appMode = _settingsController.SelectedMode;
        var recordFullEvent = _settingsController.RecordFullEvent;

        Dispatcher.UIThread.Post(() =>
        {
            // In RecordEvents mode the recording controls are enabled. The device area is shown
            // only while full-event recording is on.
            if(appMode is Modalità.RecordEvents)
            {
                RegistraEventoCheckBox.IsChecked = recordFullEvent;

                if(recordFullEvent)
                {
                    ShowRecordingDevice();
                }
                else
                {
                    HideRecordingDevice();
                }

                RegistraEventoCheckBox.IsEnabled = true;
                DispositivoDiRegistrazioneComboBox.IsEnabled = true;

                // The ASIO combo box is enabled only when it is visible, so a hidden one keeps its
                // state.
                if(CanaliAsioComboBox.IsVisible)
                {
                    CanaliAsioComboBox.IsEnabled = true;
                }

                // Login inputs are re-enabled only when nobody is logged in, so a logged-in user
                // keeps the hidden login form.
                if(!_settingsController.IsLoggedIn())
                {
                    EmailField.IsEnabled = true;
                    PasswordField.IsEnabled = true;
                    AccediButton.IsEnabled = true;
                }

                ControllaAggiornamentiButton.IsEnabled = true;

                return;
            }

            // Compilation mode disables the recording controls. Login and update controls are
            // disabled only when no credentials are saved. Any other mode changes nothing.
            if(appMode is Modalità.Compilation)
            {
                HideRecordingDevice();

                RegistraEventoCheckBox.IsEnabled = false;
                DispositivoDiRegistrazioneComboBox.IsEnabled = false;

                if(CanaliAsioComboBox.IsVisible)
                {
                    CanaliAsioComboBox.IsEnabled = false;
                }

                if(!_settingsController.AreCredentialsSaved())
                {
                    EmailField.IsEnabled = false;
                    PasswordField.IsEnabled = false;
                    AccediButton.IsEnabled = false;
                    ControllaAggiornamentiButton.IsEnabled = false;
                }
            }
        });
    }

    private async void BassFolderTextBox_OnTextChanged(object? sender, TextChangedEventArgs e)
    {
        if(BassFolderTextBox is null)
        {
            return;
        }
        
        // The path is taken from the text at the time of the event and is imported as an
        // alternative folder.
        var path = BassFolderTextBox.Text!;

        async Task OnDebounce()
        {
            _settingsController?.ShowSettingsMessage(new Notifica(
                Renrozo.Resources.Resources.DataImportInProgress, 
                default
            ));
            
            // If the controller is null, the short-circuit skips the import and the result is
            // false.
            var isDatiImportati = _settingsController is not null && await _settingsController.ImportDataAsync(path, isAlternativeFolder: true);
            
            if (isDatiImportati)
            {
                // Errors while refreshing the device list are swallowed, so the progress notice
                // below is still hidden.
                try
                {
                    UpdateAudioDevicesComboBox();
                }
                catch
                {
                    
                }
            }
            
            _settingsController?.HideSettingsMessage();
        }

        await OnDebounce();
    }

    private void UpdateAudioDevicesComboBox()
    {
        var items = DispositivoDiRegistrazioneComboBox.Items;
        
        // The list is cleared first so that repeated imports do not add duplicate devices.
        items.Clear();
        
        // If the controller is null, the list stays empty.
        _settingsController?.GetAudioDevices().ForEach(device => items.Add(device));
    }

    private async void BassFolderOpenButton_OnClick(object? sender, RoutedEventArgs e)
    {
        if (TopLevel.GetTopLevel(this) is null)
        {
            return;
        }

        // Only the first chosen folder is used. Cancelling the picker returns an empty list and
        // ends the handler.
        var folders = await TopLevel.GetTopLevel(this)!.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions());

        if (folders.Count == 0)
        {
            return;
        }
            
        var path = folders[0].Path.LocalPath;
            
        _settingsController?.ShowSettingsMessage(new Notifica(
            Renrozo.Resources.Resources.DataImportInProgress,
            default
        ));
            
        // Unlike the typed path, a picked folder is imported with isAlternativeFolder set to
        // false.
        var isDatiImportati = _settingsController is not null && await _settingsController.ImportDataAsync(path, isAlternativeFolder: false);

        if (isDatiImportati)
        {
            try
            {
                UpdateAudioDevicesComboBox();
            }
            catch
            {
                    
            }
        }

        _settingsController?.HideSettingsMessage();
    }

    private async void ControllaAggiornamentiButton_OnClick(object? sender, RoutedEventArgs e)
    {
        await Dispatcher.UIThread.InvokeAsync(ShowUpdateCheckMessage);

        // The 500 ms pause keeps the check message on screen for at least that long before the
        // check starts.
        await Task.Delay(500);

        // The handler is registered before the check runs, so the result reaches OnUpdateChecked.
        _settingsController.SetUpdateCheckedHandler(OnUpdateChecked);

        await _settingsController.CheckForUpdatesAsync();

        await Dispatcher.UIThread.InvokeAsync(HideUpdateCheckMessage);
    }

    private void OnUpdateChecked(object? sender, Changelog content)
    {
        // A null changelog is treated as "no update" and shows a notice dialog instead of the
        // changelog window.
        if (content is null)
        {
            var confirmContentDialog = new ContentDialog(Renrozo.Resources.Resources.NoUpdatesWarning, Renrozo.Resources.Resources.Ok);

            Dispatcher.UIThread.Post(() => WindowManager.OpenIfNotAlreadyOpened(confirmContentDialog, false, null, false));

            return;
        }

        var version = content.Version;
        var downloadLink = content.DownloadLink;
        var isMandatory = content.IsMandatory;

        // The mandatory flag is passed both to the window and to OpenIfNotAlreadyOpened.
        Dispatcher.UIThread.Post(() => WindowManager.OpenIfNotAlreadyOpened(
            new ChangelogWindow(version, downloadLink, content.ParsedChangelog, isMandatory),
            isMandatory,
            null,
            false
        ));
    }
    
    private async void EmailPasswordField_KeyDown(object? sender, KeyEventArgs e)
    {
        // Enter starts a login only when both fields are non-empty. Moving focus to the main panel
        // first takes it off the input fields.
        if (e is { Key: Key.Enter } && !string.IsNullOrEmpty(EmailField.Text) && !string.IsNullOrEmpty(PasswordField.Text))
        {
            MainStackPanel.Focus(NavigationMethod.Unspecified);
            
            await AccediButton_OnClick();
        }
    }
    
    private async Task AccediButton_OnClick()
    {
        var email = EmailField.Text;
        var password = PasswordField.Text;

        if (string.IsNullOrEmpty(_settingsController!.SiaeMailCredential?.Email) || !string.Equals(email,
                _settingsController.SiaeMailCredential.Email))
        {
            ContentDialog confirmContentDialog = new(
                Renrozo.Resources.Resources.ConfirmSiaeMailWarning,
                Renrozo.Resources.Resources.Confirm,
                Renrozo.Resources.Resources.Cancel);

            var confirmed = false;

            // Only the dialog's event handler sets confirmed. Closing the dialog any other way
            // leaves it false and ends the login.
            confirmContentDialog.AddDialogEventHandler((dialog, args) => confirmed = true);

            WindowManager.OpenIfNotAlreadyOpened(confirmContentDialog, false, null, false);

            await confirmContentDialog.WaitForDialogCloseAsync();

            if (!confirmed)
            {
                return;
            }
        }

        // Credentials are saved only when CredentialsSaved accepts the password and the email
        // passes validation.
        if (_settingsController.CredentialsSaved(password) && EmailValidator.IsValid(email))
        {
            var username = await _settingsController.SaveCredentialsAsync(email, password);

            // A returned username is shown only if it is non-empty and differs from the OS user
            // name, ignoring case. Every other path shows Environment.UserName.
            if (!string.IsNullOrEmpty(username) && !string.Equals(username, Environment.UserName, StringComparison.InvariantCultureIgnoreCase))
            {
                await ShowSettingsFoundAsync(username);

                return;
            }
        }

        await ShowSettingsFoundAsync(Environment.UserName);
    }

    private async Task ShowSettingsFoundAsync(string username)
    {
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            UsernameText.Text = username;
            EmailField.IsEnabled = false;
            EmailField.IsVisible = false;
            PasswordField.IsVisible = false;
            AccediButton.IsVisible = false;
            EmailBorder.IsVisible = false;
            PasswordBorder.IsVisible = false;
            LoginInCorsoText.IsVisible = false;
            LogoutButton.IsVisible = true;
            AccessoEseguitoText.IsVisible = true;
            UsernameText.IsVisible = true;
        });

        // Reinitializing before UpdateModeControls lets the enabled states reflect the new login.
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            await InitializeAsync();

            UpdateModeControls();
        });

        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            // The progress ring is hidden last, after reinitialization has finished.
            SiaeProgressRing.IsVisible = false;
        });
    }

    private async void OnSettingsVisibilityChanged(bool isOpen)
    {
        // The handler waits on the initialization semaphore unless it is null or flagged as
        // disposed.
        if (!_initializeSemaphoreDisposed && _initializeSemaphore is not null)
        {
            await _initializeSemaphore.WaitAsync();
        }

        if (!isOpen)
        {
            // Settings are reloaded only when the panel closes.
            await Dispatcher.UIThread.InvokeAsync(ReloadSettingsAsync);
        }
    }

    private async Task ShowCanaliAsioAsync()
    {
        CanaliAsioStackPanel.IsVisible = true;

        await LoadCanaliAsioAsync();

        var items = CanaliAsioComboBox.Items;

        if (AudioSettings.SelectedAsioChannels != null)
        {
            // The saved channels are matched with Equals on each item's source channels. If
            // nothing matches, the placeholder becomes null.
            CanaliAsioComboBox.SelectedItem = items.FirstOrDefault(item => item is WrappedAsioChannel e && e.SourceAsioChannels.Equals(AudioSettings.SelectedAsioChannels));
            
            CanaliAsioComboBox.PlaceholderText = (CanaliAsioComboBox.SelectedItem as WrappedAsioChannel)?.SourceAsioChannelsString;
            
            // The selection is cleared after copying its text to the placeholder, so the current
            // channel appears as placeholder text with no item selected.
            CanaliAsioComboBox.SelectedItem = null;
            
            CanaliAsioComboBox.InvalidateVisual();
        }
    }

    private async Task LoadCanaliAsioAsync()
    {
        // The channels are fetched on the thread pool. A null result, including when the
        // controller is null, leaves the existing items untouched.
        var asioChannels = await Task.Run(() => _settingsController?.GetAsioChannels());

        if(asioChannels is null)
        {
            return;
        }
        
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            var items = CanaliAsioComboBox.Items;

            items.Clear();
        
            // Each channel set is wrapped so the combo box can display it and later hand back the
            // source channels.
            asioChannels.ForEach(e => items.Add(new WrappedAsioChannel(e)));
        });
    }
    
    private async void CanaliAsioComboBox_OnDropDownClosed(object? sender, EventArgs e)
    {
        // Nothing is saved unless a wrapped item is selected when the drop-down closes. Because
        // ShowCanaliAsioAsync clears the selection, closing without picking saves nothing.
        if (CanaliAsioComboBox.SelectedItem is not WrappedAsioChannel selectedItem || _settingsController is null)
        {
            return;
        }

        var asioChannels = selectedItem.SourceAsioChannels;

        // The chosen channels are stored on the thread pool, off the UI thread.
        await Task.Run(() => _settingsController.SetAsioChannels(asioChannels));
    }
}
