/*
 * Announces a new version: the constructor lists the changes, the primary button opens a download
 * window and then closes this one, and the close button closes it. Callers await
 * WaitForCloseAsync, which blocks on a semaphore that the button handlers release. A click before
 * WaitForCloseAsync runs finds the semaphore null, so no release happens. For mandatory updates
 * the close button is rewired to an exit action and no longer releases the semaphore.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using Legacy.Dialogs;

namespace Renrozo.Views;

public partial class UpdateAvailableWindow : Window
{
    public string TitleText { get; set; } = Renrozo.Resources.Resources.UpdateAvailable;
    public EventHandler PrimaryButtonClickEvent;
    private string _downloadLink;
    private string _version;
    private bool _isMandatory;
    private SemaphoreSlim _waitForCloseSemaphore;

    public UpdateAvailableWindow()
    {
        InitializeComponent();
    }

    public UpdateAvailableWindow(string version, string downloadLink, List<string> changes, bool isMandatory)
    {
        InitializeComponent();
        TitleTextBlock.Text += $" {version}";
        _downloadLink = downloadLink;
        _version = version;
        _isMandatory = isMandatory;
        var mainText = string.Empty;
        foreach (var change in changes) mainText += $"- {change}\n";
        // Drops the trailing newline, so the changes "a" and "b" give "- a\n- b". An empty list
        // leaves the text empty.
        if (mainText.Length > 0) mainText = mainText.Remove(mainText.Length - 1);
        MainText.Text = mainText;

        if (_isMandatory)
        {
            TitleText = Renrozo.Resources.Resources.MandatoryUpdateAvailable;
            // Detaches the default handler so the close button only triggers the exit action.
            CloseButton.Click -= CloseButton_OnClick;
            CloseButton.Click += (_, _) => NewVersionAvailableWindow.GetInstance().OnExitClick();
            CloseButton.Content = Renrozo.Resources.Resources.ExitFromRenrozo;
        }
    }

    private async void PrimaryButton_OnClick(object? sender, global::Avalonia.Interactivity.RoutedEventArgs e)
    {
        PrimaryButtonClickEvent?.Invoke(null, EventArgs.Empty);
        await ShowDownloadWindowAsync(_version, _downloadLink);
        // Releases the semaphore only after the download window has been shown, so the awaiting
        // caller resumes after that.
        _waitForCloseSemaphore?.Release();
        _waitForCloseSemaphore?.Dispose();
        await Dispatcher.UIThread.InvokeAsync(Close);
    }

    private async Task ShowDownloadWindowAsync(string version, string downloadLink)
    {
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            var windowToShow = new UpdateDownloadWindow(version, downloadLink, _isMandatory);
            windowToShow.Enqueue(true, null, false);
        });
    }

    private void CloseButton_OnClick(object? sender, global::Avalonia.Interactivity.RoutedEventArgs e)
    {
        _waitForCloseSemaphore?.Release();
        _waitForCloseSemaphore?.Dispose();
        Close();
    }

    public async Task WaitForCloseAsync()
    {
        // A count of zero makes the wait finish only once a button handler calls Release.
        _waitForCloseSemaphore = new SemaphoreSlim(0);
        await _waitForCloseSemaphore.WaitAsync();
    }
}
