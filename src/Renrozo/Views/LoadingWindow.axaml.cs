/*
 * Shows a loading message in a window that callers can update and close from any thread, because
 * each public update is queued onto the Avalonia UI thread. After StartInteractivity hooks key
 * presses, Escape raises CancelRequested and then closes the window, which also raises
 * CloseRequested. Both events are raised with a null sender.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using System;
using System.Threading.Tasks;

namespace Renrozo.Views;

public partial class LoadingWindow : Window
{
    public event EventHandler? CloseRequested;
    public event EventHandler? CancelRequested;

    public LoadingWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Updates the inner message with the provided text.
    /// </summary>
    /// <param name="innerText">Text to be displayed in the window.</param>
    public async Task UpdateText(string innerText)
    {
        await Dispatcher.UIThread.InvokeAsync(() 
            =>
        {
            // Null or empty text hides the block rather than setting it, and the earlier text
            // stays in place.
            if (!string.IsNullOrEmpty(innerText))
            {
                InnerTextBlock.Text = innerText;
            }
            else
            {
                this.InnerTextBlock.IsVisible = false;
            }
        },DispatcherPriority.MaxValue);
    }
    
    public async Task StartInteractivity()
    {

        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            // Each call adds one more subscription, and StopInteractivity removes one.
            this.KeyDown += OnKeyDown;
        }, DispatcherPriority.MaxValue);
    }

    public async Task StopInteractivity()
    {
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            this.KeyDown -= OnKeyDown;
        }, DispatcherPriority.MaxValue);
    }

    private async void OnKeyDown(object? s, KeyEventArgs e)
    {
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            if (e.Key == Key.Escape)
            {
                // Cancel is raised before closing, so listeners see CancelRequested ahead of
                // CloseRequested.
                CancelRequested?.Invoke(null, EventArgs.Empty);
                CloseLoadingWindow();
            }

        });
    }
    

    public void CloseLoadingWindow()
    {
        // Raised before Close, so its handlers run while the window is still open.
        CloseRequested?.Invoke(null, EventArgs.Empty);
        Close();
    }
}
