/*
 * Drives the final review page through headless Avalonia UI tests, clicking buttons by their
 * control names and waiting on conditions with TestApp.UntilAsync. Each test signs in a window,
 * uses ManualReview to reset the router onto a FinalReviewViewModel in mode 뙇, then uses
 * ReviewAsync to wait until the FinalReviewView has bound its Rows. The first test saves a bordero
 * built by hand, checks it in the database, reopens it from the borderos list and imports a song
 * from another bordero. The second looks up a row's composer, reports a wrong title to the backend
 * and drops a tagged file on the page. Both close the window and sign out in finally, so the next
 * test starts signed out.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using RenrozoDesktop.Views;
using Xunit;

namespace Renrozo.Tests;

public class FinalReviewTests
{
    /// <summary>
    /// Raises Click straight on the named Button instead of simulating pointer input; the
    /// null-forgiving FindControl result throws a NullReferenceException if owner's name scope has
    /// no control of that name.
    /// </summary>
    private static void Click(Control owner, string button) =>
        owner.FindControl<Button>(button)!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    private static async Task<global::Views.FinalReviewView> ReviewAsync(MainWindow window)
    {
        // A FinalReviewView with non-null Rows is the sign that the page is ready, not just that
        // the view exists; Single on the next line throws if two review views are in the tree.
        await TestApp.UntilAsync(() => window.GetVisualDescendants().OfType<global::Views.FinalReviewView>().Any(p => p.Rows != null));
        return window.GetVisualDescendants().OfType<global::Views.FinalReviewView>().Single();
    }

    /// <summary>
    /// Opens the final review of a bordero begun by hand.
    /// </summary>
    private static ReactiveUI.IScreen ManualReview(MainWindow window)
    {
        // Pending UI jobs run first so the signed-in main view has its ViewModel before it is
        // read.
        Dispatcher.UIThread.RunJobs();
        var screen = window.MainView.ViewModel!;
        // NavigateAndReset clears the navigation stack, so the review becomes the only page; a
        // ReactiveCommand's Execute does nothing until it is subscribed, hence the Subscribe call.
        screen.Router.NavigateAndReset.Execute(new Pages.FinalReviewViewModel(screen, global::Views.FinalReviewMode.뙇)).Subscribe();
        return screen;
    }

    [AvaloniaFact]
    public async Task ABorderoBegunByHandIsSavedWithItsRowsAndResumedFromMyBorderos()
    {
        var window = await TestApp.SignedInWindowAsync();
        try
        {
            var screen = ManualReview(window);

            // By hand: one empty manual row to fill in, and a generated name.
            var page = await ReviewAsync(window);
            // A manual review starts with one row, which is awaited before it is taken as index 0.
            await TestApp.UntilAsync(() => page.Rows!.Count == 1);
            var manual = page.Rows![0];
            Assert.Equal(SongInsertType.Manual, manual.SongInsertType);
            Assert.StartsWith("Borderò ", page.FindControl<TextBox>("NomeBorderoTextBox")!.Text);
            // "Inserisci" adds no second blank row while the last one is blank.
            Click(page, "InserisciButton");
            Assert.Single(page.Rows);

            // An incomplete row stops the save with the page's message.
            Click(page, "SalvaButton");
            // The incomplete-row message shows as an owned MessageWindow; closing it and running
            // jobs lets the page go on before the row is filled in.
            await TestApp.UntilAsync(() => window.OwnedWindows.OfType<MessageWindow>().Any());
            window.OwnedWindows.OfType<MessageWindow>().Single().Close();
            Dispatcher.UIThread.RunJobs();

            manual.TrackTitle = "Notturno";
            manual.TrackArtist = "Quartetto Sera";
            // The same song again only completes its row; another song is a second row.
            await page.Controller!.AddRowAsync(new global::Models.TrackInfo("notturno", "QUARTETTO SERA", "Ada Luna") { SongInsertType = SongInsertType.File });
            // The empty artist stays empty, as the expected second entry shows with nothing
            // between its first two bars.
            await page.Controller.AddRowAsync(new global::Models.TrackInfo("Alba", "", "Ugo Sole") { SongInsertType = SongInsertType.Listening });
            Assert.Equal(["Notturno|Quartetto Sera|Ada Luna|Manual", "Alba||Ugo Sole|Listening"],
                page.Rows.Select(r => $"{r.TrackTitle}|{r.TrackArtist}|{r.TrackCompositor}|{r.SongInsertType}"));
            // The counter text is updated asynchronously, so it is awaited rather than asserted.
            await TestApp.UntilAsync(() => page.FindControl<TextBlock>("ContatoreText")!.Text == "2");

            // A random six-character suffix keeps the name unique across runs; the saved bordero
            // is found below by SingleAsync on its name, which throws if two match.
            var name = "Serata a mano " + Guid.NewGuid().ToString("N")[..6];
            page.FindControl<TextBox>("NomeBorderoTextBox")!.Text = name;
            Click(page, "SalvaButton");
            // A non-zero Bordero.Id means the save has finished and the database has assigned a
            // key.
            await TestApp.UntilAsync(() => page.Controller.Bordero.Id != 0);
            // Include loads SongList together with the bordero; SongsCount must then be 2, one for
            // each row.
            var saved = await DatabaseTests.WithContext(c => c.Borderos.Include(b => b.SongList).SingleAsync(b => b.Name == name));
            Assert.Equal(2, saved.SongsCount);
            Assert.Equal(Renrozo.Common.Utils.Lib.API.BaseController.CurrentLoginRequest.UserId, saved.BorderoUser);

            // "I miei borderò" lists it; "Riprendi borderò" opens it again on the final review.
            window.MainView.ShowFirstPage().Wait(0);
            await TestApp.UntilAsync(() => window.GetVisualDescendants().OfType<MyBorderosUserControl>().Any());
            var list = window.GetVisualDescendants().OfType<MyBorderosUserControl>().Single();
            await list.OpenBorderoAsync(saved.Id);
            // The content dialog is ready once it holds both saved songs; its PrimaryButton
            // resumes the bordero.
            await TestApp.UntilAsync(() => window.OwnedWindows.OfType<BorderoContentDialog>().Any(d => d.SongsCollection.Count == 2));
            Click(window.OwnedWindows.OfType<BorderoContentDialog>().Single(), "PrimaryButton");
            // Resuming navigates on the same screen's router to a review in mode 똲 rather than 뙇.
            await TestApp.UntilAsync(() => screen.Router.GetCurrentViewModel() is Pages.FinalReviewViewModel { NavigationParameter: global::Views.FinalReviewMode.똲 });
            page = await ReviewAsync(window);
            await TestApp.UntilAsync(() => page.Rows!.Count == 2);
            Assert.Equal(["Notturno|Quartetto Sera|Ada Luna|Manual", "Alba||Ugo Sole|Listening"],
                page.Rows!.Select(r => $"{r.TrackTitle}|{r.TrackArtist}|{r.TrackCompositor}|{r.SongInsertType}"));
            Assert.Equal(name, page.FindControl<TextBox>("NomeBorderoTextBox")!.Text);

            // "Importa da borderò": the songs selected in another bordero join the rows.
            var other = await DatabaseTests.AddBordero("Altra serata " + Guid.NewGuid().ToString("N")[..6]);
            Click(page, "ImportaDaBorderoButton");
            await TestApp.UntilAsync(() => window.OwnedWindows.OfType<global::Views.ImportBorderoWindow>().Any());
            var import = window.OwnedWindows.OfType<global::Views.ImportBorderoWindow>().Single();
            // Opening a bordero from the import window's own list brings up a BorderoSongsDialog,
            // not the BorderoContentDialog used for resuming.
            await import.GetVisualDescendants().OfType<MyBorderosUserControl>().Single().OpenBorderoAsync(other);
            await TestApp.UntilAsync(() => window.OwnedWindows.OfType<global::Views.BorderoSongsDialog>().Any(d => d.SongsCollection.Count == 2));
            var songs = window.OwnedWindows.OfType<global::Views.BorderoSongsDialog>().Single();
            var grid = songs.FindControl<DataGrid>("ListaCanzoni")!;
            // Only one song is selected, so the two rows become three.
            grid.SelectedItems.Add(songs.SongsCollection.Single(s => s.TrackTitle == "Brano due"));
            Click(songs, "SecondaryButton");
            await TestApp.UntilAsync(() => page.Rows!.Count == 3);
            // The imported song is appended last, with SongInsertType.Anziche.
            Assert.Equal(("Brano due", SongInsertType.Anziche), (page.Rows![2].TrackTitle, page.Rows[2].SongInsertType));
        }
        finally
        {
            window.Close();
            await TestApp.SignOutAsync();
        }
    }

    [AvaloniaFact]
    public async Task ARowsComposerIsLookedUpAndAWrongSongIsReportedToTheBackend()
    {
        // Four half-second tones make a two-second catalogue entry; the composer the lookup below
        // must find comes from this entry's tags.
        LiveRecognitionTests.AddToCatalogue("c", LiveRecognitionTests.Tones([500, 700], 4), "Cielo Chiaro", "I Sereni", "Nina Vento");
        var window = await TestApp.SignedInWindowAsync();
        try
        {
            var screen = ManualReview(window);
            var page = await ReviewAsync(window);
            await TestApp.UntilAsync(() => page.Rows!.Count == 1);
            var row = page.Rows![0];
            // The title is lowercase against the catalogue's capitalised one, and the lookup is
            // still expected to find the composer.
            row.TrackTitle = "cielo chiaro";
            row.TrackArtist = "I Sereni";
            // Running jobs lets the grid create the row's buttons after the edit.
            Dispatcher.UIThread.RunJobs();

            // Finds a row button by name inside the ListaCanzoni grid's visual tree; it returns
            // null until the grid has generated it.
            Button? RowButton(string name) => page.ListaCanzoni.GetVisualDescendants().OfType<Button>().FirstOrDefault(b => b.Name == name);
            await TestApp.UntilAsync(() => RowButton("CompositoreButton") != null);
            RowButton("CompositoreButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            await TestApp.UntilAsync(() => row.TrackCompositor == "Nina Vento");

            // Counting before the report lets the wait below notice the new correction, whatever
            // earlier tests have sent.
            var reported = RenrozoServer.Backend.ReceivedCorrections.Count;
            await TestApp.UntilAsync(() => RowButton("SegnalaButton") != null);
            RowButton("SegnalaButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            await TestApp.UntilAsync(() => window.OwnedWindows.OfType<Renrozo.Dialogs.ReportDialog>().Any());
            var dialog = window.OwnedWindows.OfType<Renrozo.Dialogs.ReportDialog>().Single();
            dialog.FindControl<TextBox>("ReportTitleTextBlock")!.Text = "Cielo Scuro";
            Click(dialog, "SendButton");
            await TestApp.UntilAsync(() => RenrozoServer.Backend.ReceivedCorrections.Count > reported);
            var correction = RenrozoServer.Backend.ReceivedCorrections.Last();
            // The correction is JSON with camel-case keys and carries both the title typed into
            // the row and the one entered in the dialog.
            Assert.Contains("\"recognizedTrackTitle\":\"cielo chiaro\"", correction);
            Assert.Contains("\"reportedTrackTitle\":\"Cielo Scuro\"", correction);

            // A tagged audio file dropped on the page is read and joins the rows.
            await TestApp.UntilAsync(() => !new Pages.FinalReviewController().IsRecognizingFiles());
            // Forty half-second tones make a twenty-second tagged file, and the row is expected to
            // take its title and composer from the tags.
            await Drop.FilesAsync(page, FileRecognitionTests.Tagged("pioggia", LiveRecognitionTests.Tones([640], 40), "Pioggia", "Le Gocce", "Ugo Nube"));
            await TestApp.UntilAsync(() => page.Rows!.Any(r => r.TrackTitle == "Pioggia" && r.TrackCompositor == "Ugo Nube"));
        }
        finally
        {
            window.Close();
            await TestApp.SignOutAsync();
        }
    }
}
