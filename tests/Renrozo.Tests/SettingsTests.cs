/*
 * Checks the settings page and its controller against a signed-in window. Switches and the
 * recording folder persist when the page is reopened, and Restore brings the defaults back. Portal
 * sign-in and logout update the page and the stored credentials. A database export can be imported
 * back to restore a deleted bordero. A separate test runs the update downloader against a local
 * HTTP listener for error answers and concurrent downloads. The page is reached through its
 * navigation button's command. Its controls are looked up inside the page's content, and each
 * window test closes its window and signs out in finally.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Renrozo.Tests;

public class SettingsTests
{
    /// <summary>
    /// Runs the queued UI jobs, executes the settings button's command and waits for the page to be
    /// loaded, so its controls exist before they are looked up.
    /// </summary>
    private static async Task<global::Views.SettingsView> SettingsPageAsync(MainWindow window)
    {
        global::Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        window.FindControl<Renrozo.UI.Controls.NavButton>("SettingsButton")!.ViewModel!.Command.Execute(null);
        await TestApp.UntilAsync(() => window.GetVisualDescendants().OfType<global::Views.SettingsView>().Any(p => p.IsLoaded));
        return window.GetVisualDescendants().OfType<global::Views.SettingsView>().Single();
    }

    /// <summary>A control of the page, by name (the controls are those of the page built in code).</summary>
    private static T Find<T>(global::Views.SettingsView page, string name) where T : Control => ((Control)page.Content!).FindControl<T>(name)!;

    private static CheckBox Check(global::Views.SettingsView page, string name) => Find<CheckBox>(page, name);

    [AvaloniaFact]
    public async Task TheSwitchesAndTheRecordingFolderAreKeptAndRestoreBringsTheDefaultsBack()
    {
        var window = await TestApp.SignedInWindowAsync();
        try
        {
            var page = await SettingsPageAsync(window);
            // The five switches checked below all start off. The test turns all of them on.
            string[] switches = ["RegistraEventoCheckBox", "PreferisciTagCheckBox", "AbilitaVisualizzazioneDettagliataInRevisioneFinaleCheckBox",
                "EscludiBraniCortiDaRiconoscimentoLiveCheckBox", "DisabilitaSiaeDataRequestCheckBox"];
            Assert.All(switches, name => Assert.False(Check(page, name).IsChecked));
            // The recording device list holds exactly one entry.
            Assert.Equal(["Renrozo stand-in input"], Find<ComboBox>(page, "DispositivoDiRegistrazioneComboBox")!.Items.Cast<string>());
            // The ASIO channel panel starts hidden.
            Assert.False(Find<StackPanel>(page, "CanaliAsioStackPanel")!.IsVisible);
            foreach (var name in switches)
                Check(page, name).IsChecked = true;
            // This switch starts on and is turned off, the opposite way from the others, so
            // Restore is checked in both directions.
            Check(page, "CercaMetadataMancantiCheckBox").IsChecked = false;

            // A folder that can't be written to is refused; one that can is kept.
            var controller = new Pages.SettingsController();
            var file = Path.GetTempFileName();
            // A path under an existing file cannot be made a directory, so the controller returns
            // false.
            Assert.False(controller.SetRecordingFolder(Path.Combine(file, "sub")));
            var folder = Directory.CreateTempSubdirectory().FullName;
            Assert.True(controller.SetRecordingFolder(folder));

            // The page opened again shows what was kept.
            window.MainView.ShowFirstPage().Wait(0);
            page = await SettingsPageAsync(window);
            Assert.All(switches, name => Assert.True(Check(page, name).IsChecked));
            Assert.False(Check(page, "CercaMetadataMancantiCheckBox").IsChecked);
            Assert.Equal(folder, Find<TextBlock>(page, "PercorsoDiRegistrazioneField")!.Text);

            Find<Button>(page, "RipristinaButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // Waits on one switch going back to off before checking all of them.
            await TestApp.UntilAsync(() => Check(page, "RegistraEventoCheckBox").IsChecked == false);
            Assert.All(switches, name => Assert.False(Check(page, name).IsChecked));
            Assert.True(Check(page, "CercaMetadataMancantiCheckBox").IsChecked);
            // Restore also sets the recording path back to UserSettings.DefaultRecordingPath.
            Assert.Equal(global::Models.UserSettings.DefaultRecordingPath, Find<TextBlock>(page, "PercorsoDiRegistrazioneField")!.Text);
        }
        finally
        {
            window.Close();
            await TestApp.SignOutAsync();
        }
    }

    [AvaloniaFact]
    public async Task ThePortalSignInShowsTheUserOrTheErrorAndLogoutClearsIt()
    {
        var window = await TestApp.SignedInWindowAsync();
        try
        {
            var page = await SettingsPageAsync(window);
            Find<TextBox>(page, "EmailField")!.Text = "dj@renrozo.test";
            // A password the portal refuses.
            Find<TextBox>(page, "PasswordField")!.Text = "sbagliata";
            Find<Button>(page, "AccediButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // The refusal shows the SiaeLoginProblem message in a message window owned by the main
            // window.
            await TestApp.UntilAsync(() => window.OwnedWindows.OfType<MessageWindow>().Any(m => m.FindControl<TextBlock>("MainText")!.Text == Renrozo.Resources.Resources.SiaeLoginProblem));
            window.OwnedWindows.OfType<MessageWindow>().Single().Close();
            // After the message is closed, the form is back: no user name, no progress ring, and
            // the sign-in button showing.
            Assert.False(Find<TextBlock>(page, "UsernameText")!.IsVisible);
            Assert.False(Find<Control>(page, "SiaeProgressRing")!.IsVisible);
            Assert.True(Find<Button>(page, "AccediButton")!.IsVisible);
            // The form comes back with its fields' status cleared.
            Assert.DoesNotContain("error", Find<TextBox>(page, "EmailField")!.Classes);
            Assert.DoesNotContain("error", Find<TextBox>(page, "PasswordField")!.Classes);

            Find<TextBox>(page, "PasswordField")!.Text = "siae-pass";
            Find<Button>(page, "AccediButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            await TestApp.UntilAsync(() => Find<TextBlock>(page, "UsernameText")!.IsVisible);
            Assert.Equal("Mario Rossi", Find<TextBlock>(page, "UsernameText")!.Text);
            // A successful sign-in stores the password in the user settings.
            Assert.Equal("siae-pass", new global::Models.UserSettings().SiaePassword());

            Find<Button>(page, "LogoutButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // Logout shows the email field again.
            await TestApp.UntilAsync(() => Find<TextBox>(page, "EmailField")!.IsVisible);
            // Logout clears both the stored user and the stored password to empty strings.
            Assert.Equal(string.Empty, new global::Models.UserSettings().SiaeUser());
            Assert.Equal(string.Empty, new global::Models.UserSettings().SiaePassword());
        }
        finally
        {
            window.Close();
            await TestApp.SignOutAsync();
        }
    }

    [AvaloniaFact]
    public async Task ExportedDataImportedBackRestoresASavedBordero()
    {
        // Starts the services first, since the controller works on the app's database.
        await TestApp.ServicesAsync();
        var name = "Da esportare " + Guid.NewGuid().ToString("N")[..6];
        var id = await DatabaseTests.AddBordero(name);
        var controller = new Pages.SettingsController();
        // Exports into a new temporary folder, so the file name is checked on its own.
        var file = await controller.ExportDatabaseAsync(Directory.CreateTempSubdirectory().FullName);
        // The copy is one that the import's picker offers.
        Assert.True(System.IO.Enumeration.FileSystemName.MatchesSimpleExpression(a.xt.똲뙐(), Path.GetFileName(file!)));
        // Deleting the row means the import has to bring it back.
        await DatabaseTests.WithContext(c => c.Borderos.Where(b => b.Id == id).ExecuteDeleteAsync());
        // The restore needs the database to itself: a read that another test's background work
        // makes at that moment refuses it, and the user would press "Importa" again.
        var restored = false;
        // The assignment inside the condition stops the loop at the first success. At most 20
        // tries are made, 100 ms apart.
        for (var i = 0; i < 20 && !(restored = await controller.遼遹迾Async(file!)); i++)
            await Task.Delay(100);
        Assert.True(restored);
        // The restored row has the same id and name as the one deleted.
        Assert.Equal(name, (await DatabaseTests.WithContext(c => c.Borderos.SingleAsync(b => b.Id == id))).Name);
    }

    [Fact]
    public async Task AnUpdateDownloadSavesOnlyWhatTheServerSendsAndTwoDownloadsBothFinish()
    {
        Directory.CreateDirectory(TestApp.DataFolder);
        // The downloader is pointed at this local listener instead of a real update server.
        const string server = "http://127.0.0.1:5189/";
        using var listener = new System.Net.HttpListener();
        listener.Prefixes.Add(server);
        listener.Start();
        // The accept loop runs in the background. Each request gets its own task, so the slow
        // answer does not hold back the fast one.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                _ = Task.Run(async () =>
                {
                    var name = context.Request.Url!.AbsolutePath;
                    // Paths containing "manca" get a 404 with a short text body. Every other path
                    // gets 200,000 bytes of 'x'.
                    var body = System.Text.Encoding.UTF8.GetBytes(name.Contains("manca") ? "non trovato" : new string('x', 200000));
                    context.Response.StatusCode = name.Contains("manca") ? 404 : 200;
                    context.Response.ContentLength64 = body.Length;
                    // The body is sent in two halves. For "lento" there is an 800 ms pause between
                    // them, so both downloads are in progress at once.
                    var half = body.Length / 2;
                    await context.Response.OutputStream.WriteAsync(body.AsMemory(0, half));
                    await Task.Delay(name.Contains("lento") ? 800 : 0);
                    await context.Response.OutputStream.WriteAsync(body.AsMemory(half));
                    context.Response.Close();
                });
            }
        });
        var completed = new List<string>();
        // The handler takes a lock because the two completions can be raised on different threads.
        EventHandler<string> done = (_, file) => { lock (completed) completed.Add(Path.GetFileName(file)); };
        AppCore.UpdateDownloader.Instance.SubscribeDownloadCompleted(done);
        try
        {
            // An error answer is no installer: nothing is kept and the download is not complete.
            await Assert.ThrowsAnyAsync<HttpRequestException>(() => AppCore.UpdateDownloader.Instance.DownloadAsync(server + "manca.exe", AppCore.DownloadTarget.Installer));
            // Nothing is left under the name of the file that was asked for.
            Assert.False(File.Exists(Path.Combine(PathUtils.DataFolder, "manca.exe")));
            Assert.Empty(completed);

            await Task.WhenAll(
                AppCore.UpdateDownloader.Instance.DownloadAsync(server + "lento.exe", AppCore.DownloadTarget.Installer),
                AppCore.UpdateDownloader.Instance.DownloadAsync(server + "veloce.exe", AppCore.DownloadTarget.Installer));
            // Order() sorts the names, so the check holds whichever download finished first.
            Assert.Equal(["lento.exe", "veloce.exe"], completed.Order());
            // The slow file is complete at 200,000 bytes, so the pause in the middle did not cut
            // it short.
            Assert.Equal(200000, new FileInfo(Path.Combine(PathUtils.DataFolder, "lento.exe")).Length);
        }
        finally
        {
            // Unsubscribing keeps this handler off the shared downloader instance for later tests.
            AppCore.UpdateDownloader.Instance.UnsubscribeDownloadCompleted(done);
            listener.Stop();
        }
    }
}
