/*
 * Exercises sending borderos to the SIAE portal, first through the connector's calls against a
 * backend the tests start. It then follows the whole page path: from the final review, through the
 * sending page, to compiling a bordero onto an open programme or uploading it as a new playlist.
 * The bordero is then marked uploaded, exported, and finally deleted together with its setlist.
 * Portal credentials are written into the settings store before the window signs in. The portal's
 * side is read back through SiaePortal's Programmes and Setlists. Message windows are matched by
 * their main text and answered by clicking their buttons, so each step waits for the exact prompt
 * it expects.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.EntityFrameworkCore;
using Renrozo.Api;
using RenrozoServer;
using Xunit;

namespace Renrozo.Tests;

public class SendingTests
{
    private static void Click(Control owner, string button) =>
        owner.FindControl<Button>(button)!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    private static async Task SiaeCredentialsAsync(string password)
    {
        // The settings live in the database, which the App makes at its start.
        await TestApp.ServicesAsync();
        // Both keys are written in one save. Only the password varies between tests, so a test can
        // choose whether the portal accepts or refuses the sign-in.
        await SettingsStore.SaveAsync(new()
        {
            [global::Models.UserSettings.SiaeEmailKey] = "dj@renrozo.test",
            [global::Models.UserSettings.SiaePasswordKey] = password,
        });
    }

    /// <summary>
    /// Matching on the text as well as the type matters because the window can own several message
    /// windows at once. Single with the same filter then fails if two of them show that text.
    /// </summary>
    private static async Task<MessageWindow> MessageAsync(MainWindow window, string text)
    {
        await TestApp.UntilAsync(() => window.OwnedWindows.OfType<MessageWindow>().Any(m => m.FindControl<TextBlock>("MainText")!.Text == text));
        return window.OwnedWindows.OfType<MessageWindow>().Single(m => m.FindControl<TextBlock>("MainText")!.Text == text);
    }

    /// <summary>
    /// A saved bordero of three songs, from the final review's "Continua" to the sending page.
    /// </summary>
    private static async Task<(Pages.FinalReviewViewModel, global::Views.SendView)> SendingPageAsync(MainWindow window, string name)
    {
        // Runs the UI jobs queued so far before the view model is read and navigation starts.
        Dispatcher.UIThread.RunJobs();
        var screen = window.MainView.ViewModel!;
        // NavigateAndReset clears the navigation stack. A ReactiveCommand's Execute does nothing
        // until its observable is subscribed, hence the Subscribe call.
        screen.Router.NavigateAndReset.Execute(new Pages.FinalReviewViewModel(screen, global::Views.FinalReviewMode.뙇)).Subscribe();
        // The review page opens with one row. That row is removed below and three manual songs are
        // added, so the bordero sent has exactly three songs.
        await TestApp.UntilAsync(() => window.GetVisualDescendants().OfType<global::Views.FinalReviewView>().Any(p => p.Rows?.Count == 1));
        var review = window.GetVisualDescendants().OfType<global::Views.FinalReviewView>().Single();
        review.Controller!.Remove(review.Rows![0]);
        foreach (var (title, artist) in new[] { ("Notte di luna", "I Notturni"), ("Estate al mare", "Le Onde"), ("Alba", "Ugo Sole") })
            await review.Controller.AddRowAsync(new global::Models.TrackInfo(title, artist, "Autore") { SongInsertType = SongInsertType.Manual });
        review.FindControl<TextBox>("NomeBorderoTextBox")!.Text = name;
        // Continuing first asks to confirm the song list. The primary button accepts, and only
        // then does the sending page appear.
        Click(review, "ProseguiButton");
        Click(await MessageAsync(window, Renrozo.Resources.Resources.ConfirmSongListBeforeUploadToSiae), "PrimaryButton");
        await TestApp.UntilAsync(() => window.GetVisualDescendants().OfType<global::Views.SendView>().Any());
        // The review's view model and the sending page are returned together, because the sending
        // test drives the page a second time with the same window.
        return ((Pages.FinalReviewViewModel)review.DataContext!, window.GetVisualDescendants().OfType<global::Views.SendView>().Single());
    }

    [AvaloniaFact]
    public async Task TheConnectorSignsInListsProgrammesAndKeepsASetlistOnThePortal()
    {
        await TestApp.BackendAsync();
        var portal = new AppConnector();
        // A refused password gives back the NoLoggedUser constant rather than throwing.
        Assert.Equal(Renrozo.Utils.AppConstants.NoLoggedUser, await portal.GetLoggedUser("dj@renrozo.test", "wrong"));
        // The right password gives back the portal user's display name.
        Assert.Equal("Mario Rossi", await portal.GetLoggedUser("dj@renrozo.test", "siae-pass"));

        var programmes = new List<Renrozo.Api.MusicProgram>();
        await foreach (var programme in portal.GetMusicPrograms())
            programmes.Add(programme);
        // Newest first, without the ones a setlist already fills (the page's test may have filled 5001).
        var open = SiaePortal.Programmes.Where(p => p.Stato != SiaePortal.FilledProgramme).OrderByDescending(p => p.DataOraInizio);
        Assert.Contains("5002", programmes.Select(p => p.Id));
        // Assert.Equal on two sequences also checks their order, so the connector must list open
        // programmes newest first.
        Assert.Equal(open.Select(p => p.IdProgrammaMusicale.ToString()), programmes.Select(p => p.Id));

        var name = "Connettore " + Guid.NewGuid().ToString("N")[..6];
        var (complete, id) = await portal.SaveCanzoniBrani(name, [new global::Models.TrackInfo("Uno", "A", "X"), new global::Models.TrackInfo("Due", "B", "Y")]);
        Assert.True(complete);
        // The titles come back from the portal in upper case, whatever case was sent.
        Assert.Equal(["UNO", "DUE"], SiaePortal.Setlists[id].Canzoni.Select(c => (string)c["titolo"]!));
        Assert.Equal(id.ToString(), await portal.GetPlaylistIdByName(name));
        // A second save under a name already taken reports (false, 0): not complete, with no new
        // id.
        Assert.Equal((false, 0), await portal.SaveCanzoniBrani(name, [new global::Models.TrackInfo("Tre", "C", "Z")]));

        // The rename is checked by looking the setlist up under its new name, and the delete by
        // its key being gone from Setlists.
        Assert.True(await portal.RenameActPerformance(id.ToString(), name + " bis"));
        Assert.Equal(id.ToString(), await portal.GetPlaylistIdByName(name + " bis"));
        Assert.True(await portal.DeleteShow(id.ToString()));
        Assert.False(SiaePortal.Setlists.ContainsKey(id));
    }

    [AvaloniaFact]
    public async Task ABorderoIsCompiledOntoAProgrammeMarkedUploadedExportedAndItsSetlistDeletedWithIt()
    {
        // Credentials the portal accepts, so the sending page can list programmes.
        await SiaeCredentialsAsync("siae-pass");
        var window = await TestApp.SignedInWindowAsync();
        try
        {
            var name = "Serata SIAE " + Guid.NewGuid().ToString("N")[..6];
            var (_, page) = await SendingPageAsync(window, name);
            // The collection is watched as the page fills it. Two open programmes are expected
            // before one is chosen.
            var programmes = global::Models.OpenProgrammes.Items();
            await TestApp.UntilAsync(() => programmes.Count == 2);
            var nameBox = page.FindControl<TextBox>("NomeBorderoText")!;
            Assert.Equal(name, nameBox.Text);

            // An emptied name comes back.
            nameBox.Focus();
            nameBox.Text = string.Empty;
            // Moving focus to the grid makes the name box lose focus, and that is when the emptied
            // name is put back.
            page.FindControl<DataGrid>("ListaPM")!.Focus();
            await TestApp.UntilAsync(() => nameBox.Text == name);

            var grid = page.FindControl<DataGrid>("ListaPM")!;
            // Choosing a programme is what enables the compile button, hence the wait on
            // IsEnabled.
            grid.SelectedItem = programmes.Single(p => p.Id == "5001");
            await TestApp.UntilAsync(() => page.FindControl<Button>("CompilaBorderoButton")!.IsEnabled);
            Click(page, "CompilaBorderoButton");
            // Compiling asks for confirmation first and then announces the delivery. Each prompt
            // is answered with its primary button.
            Click(await MessageAsync(window, Renrozo.Resources.Resources.ConfirmAutomaticBorderoDelivery), "PrimaryButton");
            Click(await MessageAsync(window, Renrozo.Resources.Resources.SentToBind), "PrimaryButton");

            var setlist = SiaePortal.Setlists.Values.Single(s => s.NomeSetlist == name);
            Assert.Equal(3, setlist.Canzoni.Count);
            // The programme now points at the new setlist, which is how the portal shows it as
            // filled.
            Assert.Equal(setlist.Id, SiaePortal.Programmes.Single(p => p.IdProgrammaMusicale == 5001).IdSetlist);
            var saved = await DatabaseTests.WithContext(c => c.Borderos.SingleAsync(b => b.Name == name));
            Assert.True(saved.IsUploaded);
            // After sending, the app goes on to the new-bordero page.
            await TestApp.UntilAsync(() => window.GetVisualDescendants().OfType<global::Views.NewBorderoView>().Any());

            // Export writes the bordero's three songs.
            var folder = Directory.CreateTempSubdirectory().FullName;
            var csv = await new Pages.UploadPlaylistController().ExportAsync(folder);
            // Four lines: the header and the three songs.
            Assert.Equal(4, File.ReadAllLines(csv!).Length);

            // A second bordero of that name, sent alone onto a new playlist, keeps the numbered name it was sent under.
            (_, page) = await SendingPageAsync(window, name);
            // Only one open programme is left, since 5001 was filled above.
            await TestApp.UntilAsync(() => programmes.Count == 1);
            Click(page, "CaricaPlaylistButton");
            // The name already exists on the portal, and the prompt is answered with Close. The
            // page then uploads under the name with " (1)" added and shows that name in its box.
            Click(await MessageAsync(window, Renrozo.Resources.Resources.PlaylistAlreadyExists), "CloseButton");
            var sent = await MessageAsync(window, Renrozo.Resources.Resources.PlaylistUploadSuccess);
            Assert.Equal(name + " (1)", page.FindControl<TextBox>("NomeBorderoText")!.Text);
            Click(sent, "CloseButton");
            await TestApp.UntilAsync(() => window.GetVisualDescendants().OfType<global::Views.NewBorderoView>().Any());
            var numbered = SiaePortal.Setlists.Values.Single(s => s.NomeSetlist == name + " (1)");
            var copy = await DatabaseTests.WithContext(c => c.Borderos.SingleAsync(b => b.Name == name + " (1)"));
            Assert.True(copy.IsUploaded);

            // Deleting an uploaded bordero deletes its own setlist on the portal.
            foreach (var (bordero, deleted) in new[] { (copy, numbered), (saved, setlist) })
            {
                // Wait(0) starts the navigation without blocking. The wait for the list control
                // below covers its completion.
                window.MainView.ShowFirstPage().Wait(0);
                await TestApp.UntilAsync(() => window.GetVisualDescendants().OfType<MyBorderosUserControl>().Any());
                await window.GetVisualDescendants().OfType<MyBorderosUserControl>().Single().OpenBorderoAsync(bordero.Id);
                await TestApp.UntilAsync(() => window.OwnedWindows.OfType<RenrozoDesktop.Views.BorderoContentDialog>().Any());
                Click(window.OwnedWindows.OfType<RenrozoDesktop.Views.BorderoContentDialog>().Single(), "DeleteButton");
                await TestApp.UntilAsync(() => !SiaePortal.Setlists.ContainsKey(deleted.Id));
                // While the copy is deleted, the original's setlist must still exist. Once the
                // original is deleted, it must be gone.
                Assert.Equal(bordero == copy, SiaePortal.Setlists.ContainsKey(setlist.Id));
            }
        }
        finally
        {
            // Closing and signing out in finally keeps the next test from inheriting this window
            // or session when an assertion fails.
            window.Close();
            await TestApp.SignOutAsync();
        }
    }

    [AvaloniaFact]
    public async Task WrongPortalCredentialsShowThePagesSiaeLoginMessage()
    {
        // Stores a password the portal refuses.
        await SiaeCredentialsAsync("wrong");
        // Any portal session left open by an earlier test is ended first, so the page has to sign
        // in with the stored wrong password. The null-coalescing operator covers the case with no
        // session.
        await (Renrozo.UI.ViewModels.MainWindowViewModel.Soldaro?.LogoutAsync() ?? Task.CompletedTask);
        var window = await TestApp.SignedInWindowAsync();
        try
        {
            await SendingPageAsync(window, "Serata rifiutata " + Guid.NewGuid().ToString("N")[..6]);
            await MessageAsync(window, Renrozo.Resources.Resources.SiaeLoginProblemBackToSettings);
            // After the refused sign-in, no programmes are listed.
            Assert.Empty(global::Models.OpenProgrammes.Items());
        }
        finally
        {
            window.Close();
            await TestApp.SignOutAsync();
        }
    }
}
