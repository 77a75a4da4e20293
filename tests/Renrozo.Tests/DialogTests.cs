/*
 * Queues three messages over a shown main window and checks that they appear one at a time under
 * the overlay, and that a unique message whose text differs from the first only in letter case
 * never appears.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Xunit;

namespace Renrozo.Tests;

public class DialogTests
{
    [AvaloniaFact]
    public async Task QueuedMessagesShowOneAtATimeOverTheMainWindow()
    {
        await TestApp.ServicesAsync();
        var window = new MainWindow();
        window.Show();
        var overlay = window.FindControl<global::Avalonia.Controls.Border>("Overlay")!;
        var first = new MessageWindow("Primo");
        var second = new MessageWindow("Secondo");
        var repeated = new MessageWindow("PRIMO");

        first.Enqueue(owner: window);
        second.Enqueue(owner: window);
        repeated.Enqueue(owner: window, unique: true);
        Dispatcher.UIThread.RunJobs();

        Assert.True(first.IsVisible);
        Assert.False(second.IsVisible);
        Assert.True(overlay.IsVisible);

        first.FindControl<Button>("CloseButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
        Assert.True(second.IsVisible);

        second.FindControl<Button>("CloseButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
        // Once both messages are closed, the repeated one has not shown and the overlay is hidden
        // again.
        Assert.False(repeated.IsVisible);
        Assert.False(overlay.IsVisible);
        window.Close();
    }
}
