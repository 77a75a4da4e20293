/*
 * Tests sending the log from the info page: cancelling the SendLogDialog leaves the backend's
 * received logs unchanged, while confirming it adds exactly one log that carries the typed comment
 * and the signed-in account. It then checks that LoggingManager.ClearLogIfHandledAsync keeps a log
 * file whose content cannot be read as entries.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Renrozo.UI.Controls;
using Renrozo.Views;
using Xunit;

namespace Renrozo.Tests;

public class InfoTests
{
    [AvaloniaFact]
    public async Task TheInfoPageSendsTheLogWithTheUsersComment()
    {
        var window = await TestApp.SignedInWindowAsync();
        Dispatcher.UIThread.RunJobs();
        // The info page is opened through the nav button's view-model command rather than a click.
        window.FindControl<NavButton>("InfoButton")!.ViewModel!.Command.Execute(null);
        await TestApp.UntilAsync(() => window.GetVisualDescendants().OfType<Info>().Any());
        var info = window.GetVisualDescendants().OfType<Info>().Single();

        // Cancelling the dialog sends nothing.
        var sent = RenrozoServer.Backend.ReceivedLogs.Count;
        info.FindControl<Button>("InviaLogButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await TestApp.UntilAsync(() => window.OwnedWindows.OfType<SendLogDialog>().Any());
        var dialog = window.OwnedWindows.OfType<SendLogDialog>().Single();
        dialog.FindControl<Button>("CloseButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await TestApp.UntilAsync(() => !window.OwnedWindows.OfType<SendLogDialog>().Any());

        info.FindControl<Button>("InviaLogButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await TestApp.UntilAsync(() => window.OwnedWindows.OfType<SendLogDialog>().Any());
        dialog = window.OwnedWindows.OfType<SendLogDialog>().Single();
        dialog.FindControl<TextBox>("LogCommentText")!.Text = "la lista non si apre";
        dialog.FindControl<Button>("PrimaryButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await TestApp.UntilAsync(() => RenrozoServer.Backend.ReceivedLogs.Count > sent);
        // Equal to sent + 1 rules out the cancelled dialog having sent a log as well.
        Assert.Equal(sent + 1, RenrozoServer.Backend.ReceivedLogs.Count);
        var log = RenrozoServer.Backend.ReceivedLogs.Last();
        Assert.Contains("la lista non si apre", log);
        Assert.Contains("dj@renrozo.test", log);

        // A log that can't be read as entries is kept, not cleared as if it held no unhandled errors.
        var logFile = TELREZO.Classes.Settings.LogFile;
        // The current log text is kept so it can be written back after the broken entry; if no
        // file existed, an empty one is written back.
        var before = File.Exists(logFile) ? File.ReadAllText(logFile) : string.Empty;
        // An unterminated brace makes the log unreadable as entries.
        File.AppendAllText(logFile, "{ rotto,");
        // False means the log was not cleared; the next assertion confirms the broken text is
        // still in the file.
        Assert.False(await TELREZO.Managers.LoggingManager.ClearLogIfHandledAsync());
        Assert.Contains("{ rotto,", File.ReadAllText(logFile));
        File.WriteAllText(logFile, before);
        window.Close();
        await TestApp.SignOutAsync();
    }
}
