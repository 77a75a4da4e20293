namespace Renrozo;

using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Markup.Xaml;
using global::Avalonia.Threading;
using System;
using System.Threading.Tasks;

/// <summary>
/// Represents the splash screen window displayed while Renrozo starts.
/// </summary>
public partial class SplashWindow : Window
{
    public SplashWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Stops the splash progress ring on the UI thread and then waits briefly.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task CloseAsync()
    {
        // The ring belongs to the UI thread, so stopping it from a startup task must go through
        // the dispatcher.
        await Dispatcher.UIThread.InvokeAsync(StopSplashProgressRing);
        // The short pause gives the stopped ring a chance to render before startup moves on.
        await Task.Delay(30);
    }

    private void StopSplashProgressRing()
    {
        SplashProgressRing.IsActive = false;
    }
}
