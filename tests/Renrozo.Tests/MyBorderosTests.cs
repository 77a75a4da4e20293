/*
 * Drives the saved-borderos list of a signed-in window in headless Avalonia, with no real screen.
 * Each test puts a bordero row straight into the database, opens it through the list control and
 * works the dialog's controls by raising routed events. It then checks the result by querying the
 * database again. The first test takes one bordero through a rename, a CSV export, a copy and a
 * delete. The second covers the confirmation that renaming an uploaded bordero asks for. Each test
 * ends by closing its window and signing out, so the next one starts from a new session.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.EntityFrameworkCore;
using Renrozo.Common.Utils.DataAccess.Models;
using RenrozoDesktop.Views;
using Xunit;

namespace Renrozo.Tests;

public class MyBorderosTests
{
    [AvaloniaFact]
    public async Task ASavedBorderoOpensWithItsSongsAndIsRenamedCopiedAndDeleted()
    {
        // A random six-character hex suffix keeps the name unique, so the name-based queries below
        // find only the rows this run made, even when the shared database holds older ones.
        var id = await DatabaseTests.AddBordero("Serata " + Guid.NewGuid().ToString("N")[..6]);
        var window = await TestApp.SignedInWindowAsync();
        await TestApp.UntilAsync(() => window.GetVisualDescendants().OfType<MyBorderosUserControl>().Any());
        var list = window.GetVisualDescendants().OfType<MyBorderosUserControl>().Single();
        var grid = list.FindControl<DataGrid>("BorderosGrid")!;
        // Waits until the grid lists the seeded row, so the list reflects the database before the
        // test drives it.
        await TestApp.UntilAsync(() => grid.ItemsSource is IEnumerable<BorderoEntity> rows && rows.Any(b => b.Id == id));

        async Task<BorderoContentDialog> Open(int bordero)
        {
            await list.OpenBorderoAsync(bordero);
            // The dialog counts as ready only once its song collection holds two entries, the two
            // songs the seeded bordero carries (see the title check below).
            await TestApp.UntilAsync(() => window.OwnedWindows.OfType<BorderoContentDialog>().Any(d => d.SongsCollection.Count == 2));
            return window.OwnedWindows.OfType<BorderoContentDialog>().Single();
        }
        // Raising ClickEvent directly runs the button's handlers with no pointer input.
        static void Click(Window dialog, string button) =>
            dialog.FindControl<Button>(button)!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // Include loads SongList in the same query, so the copy's songs can be read from the
        // returned entities.
        Task<List<BorderoEntity>> Named(string name) =>
            DatabaseTests.WithContext(c => c.Borderos.Include(b => b.SongList).Where(b => b.Name == name).ToListAsync());

        // A local bordero: the name is changed in place, keeping its date.
        var dialog = await Open(id);
        Assert.Equal(["007", "Brano due"], dialog.SongsCollection.Select(s => s.TrackTitle));
        var name = "Rinominata " + id;
        dialog.FindControl<TextBox>("NomeBorderoText")!.Text = name;
        // Raising LostFocus after the text change stands in for the user leaving the field, and
        // that is what triggers the save.
        dialog.FindControl<TextBox>("NomeBorderoText")!.RaiseEvent(new RoutedEventArgs(InputElement.LostFocusEvent));
        await TestApp.UntilAsync(() => Named(name).Result.Count == 1);
        // The timestamp is the one the seed gave the row, so an unchanged LastModified shows that
        // a local rename keeps the date.
        Assert.Equal(new DateTime(2026, 12, 13, 22, 30, 0), Named(name).Result[0].LastModified);

        // The export writes the songs in the SIAE columns.
        var file = await MyBorderosUserControl.ExportAsync((await RenrozoDesktop.Models.Bordero.LoadAsync(id))!, TestApp.DataFolder);
        // The file is named after the bordero, so the export already sees the rename saved above.
        Assert.Equal(name + ".csv", Path.GetFileName(file));
        // One header line comes first, then one line per song in the order Titolo, Autore,
        // Compositore, Performer, Durata. Empty cells stay as empty fields between the commas.
        Assert.Equal(["Titolo,Autore,Compositore,Performer,Durata", "007,,,Artista,", "Brano due,,,,"], File.ReadAllLines(file));

        // Its copy has the same songs and is listed.
        Click(dialog, "SecondaryButton");
        // Two rows under the new name mean the copy took the renamed name, not the seeded one.
        await TestApp.UntilAsync(() => Named(name).Result.Count == 2);
        var copy = Named(name).Result.Single(b => b.Id != id);
        // Ordering by Id makes the comparison independent of the order in which the included songs
        // are returned.
        Assert.Equal(["007", "Brano due"], copy.SongList!.OrderBy(s => s.Id).Select(s => s.TrackTitle));
        Assert.False(copy.IsUploaded);
        await TestApp.UntilAsync(() => ((IEnumerable<BorderoEntity>)grid.ItemsSource!).Any(b => b.Id == copy.Id));

        // Deleting the copy leaves the original.
        Click(await Open(copy.Id), "DeleteButton");
        await TestApp.UntilAsync(() => Named(name).Result.Count == 1);
        Assert.Equal(id, Named(name).Result[0].Id);
        window.Close();
        await TestApp.SignOutAsync();
    }

    [AvaloniaFact]
    public async Task RenamingABorderoSentToSiaeAsksToTakeTodaysDate()
    {
        var id = await DatabaseTests.AddBordero("Inviata " + Guid.NewGuid().ToString("N")[..6]);
        // ExecuteUpdateAsync marks the row as sent in a single UPDATE, without loading or tracking
        // the entity.
        await DatabaseTests.WithContext(c => c.Borderos.Where(b => b.Id == id).ExecuteUpdateAsync(b => b.SetProperty(x => x.IsUploaded, true)));
        var window = await TestApp.SignedInWindowAsync();
        await TestApp.UntilAsync(() => window.GetVisualDescendants().OfType<MyBorderosUserControl>().Any());
        await window.GetVisualDescendants().OfType<MyBorderosUserControl>().Single().OpenBorderoAsync(id);
        await TestApp.UntilAsync(() => window.OwnedWindows.OfType<BorderoContentDialog>().Any());
        var dialog = window.OwnedWindows.OfType<BorderoContentDialog>().Single();
        var title = dialog.FindControl<TextBox>("NomeBorderoText")!;
        // The name as loaded is kept, so the test can check that a refused rename puts it back.
        var original = title.Text;
        Task<BorderoEntity> Read() => DatabaseTests.WithContext(c => c.Borderos.SingleAsync(b => b.Id == id));

        // Types the name, commits it through LostFocus, waits for the confirmation window owned by
        // the dialog and presses the given button on it.
        async Task Rename(string name, string answer)
        {
            title.Text = name;
            title.RaiseEvent(new RoutedEventArgs(InputElement.LostFocusEvent));
            await TestApp.UntilAsync(() => dialog.OwnedWindows.OfType<MessageWindow>().Any());
            dialog.OwnedWindows.OfType<MessageWindow>().Single().FindControl<Button>(answer)!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        // Refused: the name and the date stay.
        await Rename("Rifiutata", "CloseButton");
        // After the refusal the text box returns to the loaded name, and the stored name is
        // unchanged too.
        await TestApp.UntilAsync(() => title.Text == original);
        Assert.Equal(original, Read().Result.Name);

        // Confirmed: the new name with today's date.
        await Rename("Accettata " + id, "PrimaryButton");
        await TestApp.UntilAsync(() => Read().Result.Name == "Accettata " + id);
        // Only the date part is compared, so the test does not depend on the time of day of the
        // save.
        Assert.Equal(DateTime.Today, Read().Result.LastModified.Date);
        window.Close();
        await TestApp.SignOutAsync();
    }
}
