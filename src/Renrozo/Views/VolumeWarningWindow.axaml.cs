/*
 * Shows a warning about the average volume level and closes itself once the level settles inside
 * the accepted range. The constructor sets the first text, OnOpened subscribes to VolumeMonitor,
 * and each change updates the text on the UI thread and may start a two-second close timer.
 * OnClosed unsubscribes and releases whoever awaits WaitForCloseAsync.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using Renrozo.Audio;
using Renrozo.Services;

namespace Renrozo.Views;

public partial class VolumeWarningWindow : Window
{
    private bool _waitingToClose;
    /// <summary>
    /// Latest level received, read after the delay to decide whether to close.
    /// </summary>
    private double _lastVolume;
    private SemaphoreSlim? _waitForCloseSemaphore;
    
    
    public VolumeWarningWindow()
    {
    }

    public VolumeWarningWindow(double averageVolume)
    {
        InitializeComponent();
        // Levels from -60 to -18 inclusive leave MainText unchanged; for example -10 picks the
        // too-high text and -70 the too-low text.
        if (averageVolume > -18)
        {
            MainText.Text = Renrozo.Resources.Resources.VolumeTooHigh;
        }
        else if (averageVolume < -60)
        {
            MainText.Text = Renrozo.Resources.Resources.VolumeTooLow;
        }
        AverageText.Text = Math.Round(averageVolume, 2).ToString();
    }

    private void OnOpened(object? sender, EventArgs e)
    {
        VolumeMonitor.VolumeChanged += OnVolumeChange;
    }

    private async void OnVolumeChange(object? sender, VolumeEventArgs args)
    {
        _lastVolume = args.AverageVolume;
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            // Skips the update when the controls are not available.
            if (AverageText == null || MainText == null) return;
            
            AverageText.Text = Math.Round(args.AverageVolume, 2).ToString(CultureInfo.InvariantCulture);
            if (args.AverageVolume > -18)
            {
                MainText.Text = Renrozo.Resources.Resources.VolumeTooHigh;
            }
            else if (args.AverageVolume < -60)
            {
                MainText.Text = Renrozo.Resources.Resources.VolumeTooLow;
            }

        });
        // Only an in-range level starts the close timer, and only one timer runs at a time.
        if (args.AverageVolume <= -60 || args.AverageVolume >= -18 || _waitingToClose) return;
        
        _waitingToClose = true;
        // After the two-second wait the latest level decides: if it left the range meanwhile,
        // the window stays open and the next in-range level starts the timer again.
        await Task.Delay(2000);
        if (_lastVolume <= -60 || _lastVolume >= -18)
        {
            _waitingToClose = false;
            return;
        }
        
        // Unsubscribing here keeps later changes from starting another timer while the close is
        // pending.
        VolumeMonitor.VolumeChanged -= OnVolumeChange;
        Dispatcher.UIThread.InvokeAsync(Close);
    }
    
    public event EventHandler CloseButtonClickEvent;

    private void OnCloseButtonClick(object? sender, RoutedEventArgs e)
    {
        CloseButtonClickEvent?.Invoke(sender, e);
        Close();
    }

    public async Task WaitForCloseAsync()
    {
        // A zero count makes the await finish only when OnClosed releases it.
        _waitForCloseSemaphore = new SemaphoreSlim(0);
        await _waitForCloseSemaphore.WaitAsync();
    }
    
    private void OnClosed(object? sender, EventArgs e)
    {
        VolumeMonitor.VolumeChanged -= OnVolumeChange;
        // Release comes before Dispose so the waiting caller resumes.
        _waitForCloseSemaphore?.Release();
        _waitForCloseSemaphore?.Dispose();
    }

    public string TitleText { get; set; } = Renrozo.Resources.Resources.Warning;
}
