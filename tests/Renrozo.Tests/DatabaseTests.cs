/*
 * Checks the local database through its entity context and its static maintenance calls. It tests
 * that the file on disk is encrypted, that borderos keep their songs and take them along when
 * deleted, that a restore brings back the backed-up state, that view-model settings survive a
 * reload, and that compilations from the music-player library store works added later. WithContext
 * gives each step its own scoped context, AddBordero creates a bordero with two songs and returns
 * its id, and ReadBordero loads one back with its songs, so writes and reads never share tracked
 * entities.
 */
using Avalonia.Headless.XUnit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Renrozo.Common.Utils.DataAccess;
using Renrozo.Common.Utils.DataAccess.Models;
using Xunit;

namespace Renrozo.Tests;

public class DatabaseTests
{
    /// <summary>
    /// Each call opens a new scope and context and disposes both when the work ends. A later call
    /// therefore reads from the database, not from entities an earlier context still tracks, and
    /// the work must finish its queries before it returns.
    /// </summary>
    internal static async Task<T> WithContext<T>(Func<DatabaseContext, Task<T>> work)
    {
        using var scope = (await TestApp.ServicesAsync()).CreateScope();
        await using var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        return await work(context);
    }

    internal static Task<int> AddBordero(string name) => WithContext(async c =>
    {
        // The two songs have different insert types, one with a cover and one with a file name, so
        // the read-back can check the fields that belong to each.
        var bordero = new BorderoEntity
        {
            Name = name,
            LastModified = new DateTime(2026, 12, 13, 22, 30, 0),
            SongsCount = 2,
            SongList =
            [
                new SongEntity { TrackTitle = "007", TrackArtist = "Artista", SongInsertType = SongInsertType.Listening, CoverImage = "cover.png" },
                new SongEntity { TrackTitle = "Brano due", FileName = "due.mp3", SongInsertType = SongInsertType.File },
            ],
        };
        c.Add(bordero);
        await c.SaveChangesAsync();
        // The id is assigned by SaveChangesAsync, so it is read only after saving.
        return bordero.Id;
    });

    /// <summary>
    /// Include loads the song list along with the bordero. SingleOrDefault gives null once the
    /// bordero no longer exists, which the restore test relies on.
    /// </summary>
    private static Task<BorderoEntity?> ReadBordero(int id) =>
        WithContext(c => c.Borderos.Include(b => b.SongList).SingleOrDefaultAsync(b => b.Id == id));

    [AvaloniaFact]
    public async Task NewDatabaseIsEncryptedAndKeepsBorderosWithTheirSongs()
    {
        var id = await AddBordero("Serata");

        // An unencrypted SQLite file begins with the text "SQLite format 3" followed by a NUL.
        // Reading 15 bytes through a share mode that tolerates the app's open connection shows
        // whether the file is plain.
        var header = new byte[15];
        await using (var file = new FileStream(PathUtils.DatabaseFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            await file.ReadExactlyAsync(header);
        Assert.NotEqual("SQLite format 3", System.Text.Encoding.ASCII.GetString(header));

        var read = await ReadBordero(id);
        Assert.Equal("Serata", read!.Name);
        // Ordering by id puts the songs back in insertion order for the positional checks.
        var songs = read.SongList!.OrderBy(s => s.Id).ToList();
        Assert.Equal(["007", "Brano due"], songs.Select(s => s.TrackTitle));
        Assert.Equal([SongInsertType.Listening, SongInsertType.File], songs.Select(s => s.SongInsertType));
        Assert.Equal("cover.png", songs[0].CoverImage);
        Assert.Equal("due.mp3", songs[1].FileName);

        // Songs go with their bordero.
        await WithContext(async c => await c.Borderos.Where(b => b.Id == id).ExecuteDeleteAsync());
        Assert.Equal(0, await WithContext(c => c.Songs.CountAsync(s => s.BorderoEntityId == id)));
    }

    [AvaloniaFact]
    public async Task RestoreGivesBackTheBackedUpData()
    {
        var kept = await AddBordero("Salvato");
        // Only the first bordero exists when the backup is taken.
        Assert.True(await DatabaseContext.BackupDatabase());
        var later = await AddBordero("Dopo il backup");

        Assert.True(await DatabaseContext.RestoreBackup());
        await DatabaseContext.VacuumDatabase();

        // After the restore, the first bordero must be back with both songs and the later one must
        // be gone.
        Assert.Equal(2, (await ReadBordero(kept))!.SongList!.Count);
        Assert.Null(await ReadBordero(later));
    }

    [AvaloniaFact]
    public async Task SettingsWrittenByTheViewModelAreReadBackAfterARestart()
    {
        // The view models need the services started first.
        await TestApp.ServicesAsync();
        var before = new RenrozoViewModel();
        before.SetPlural(true);
        before.SetLowerToUpper(true);
        before.SetUserId("utente-1");
        before.SetCopyResultToClipboard(true);
        before.SetOutputFolder(TestApp.DataFolder);
        Assert.True(await before.SaveAsync());

        // A second view model starts empty, so everything it reports after LoadAsync comes from
        // storage.
        var after = new RenrozoViewModel();
        Assert.True(await after.LoadAsync());
        // Saving the whole set keeps the settings that only their setters write.
        Assert.True(after.GetPlural());
        Assert.True(after.GetLowerToUpper());
        Assert.True(after.GetCopyResultToClipboard());
        Assert.Equal("utente-1", after.GetUserId());
        Assert.Equal(TestApp.DataFolder, after.GetOutputFolder());

        // A stored folder that no longer exists falls back to the default.
        before.SetOutputFolder(Path.Combine(TestApp.DataFolder, "sparita"));
        await after.LoadAsync();
        Assert.Equal(RenrozoViewModel.DefaultOutputFolder, after.GetOutputFolder());
    }

    /// <summary>A compilation of works, made the two ways the library makes one.</summary>
    private class Compilation : BranoTro.MusicPlayer.AudioAnalysisObject
    {
        /// <summary>
        /// Builds a compilation from an album name alone.
        /// </summary>
        public Compilation(string album) : base(album, string.Empty) { }

        /// <summary>
        /// Builds one over the id of a bordero already stored, setting Id to it.
        /// </summary>
        public Compilation(int id, string album) : base(string.Empty, album, null, string.Empty) => Id = id;
    }

    private static async Task UntilStoredAsync(int bordero, string title)
    {
        // Polls a fresh context up to 100 times, 100 ms apart, for about ten seconds, because the
        // work is expected to be written later. The final assertion turns a timeout into a test
        // failure.
        for (var i = 0; i < 100 && !await WithContext(c => c.Songs.AnyAsync(s => s.BorderoEntityId == bordero && s.TrackTitle == title)); i++)
            await Task.Delay(100);
        Assert.True(await WithContext(c => c.Songs.AnyAsync(s => s.BorderoEntityId == bordero && s.TrackTitle == title)));
    }

    [AvaloniaFact]
    public async Task ACompilationStoresTheWorksAddedAfterAFullSaveAndWhenBuiltFromItsWorks()
    {
        await TestApp.ServicesAsync();
        // A full save cancels the writes pending then, not those of works added after it.
        var saved = new Compilation("Raccolta " + Guid.NewGuid().ToString("N")[..6]);
        // A positive id right after construction shows the compilation was stored when it was
        // built.
        Assert.True(saved.Id > 0);
        Assert.True(await saved.Sync());
        Assert.True(await saved.AddWork(new BranoTro.MusicPlayer.Work { TrackTitle = "Dopo il salvataggio", TrackArtist = "Uno" }));
        await UntilStoredAsync(saved.Id, "Dopo il salvataggio");

        // One built from its works stores the works added to it as well.
        var id = await AddBordero("Dalle opere");
        Assert.True(await new Compilation(id, "Dalle opere").AddWork(new BranoTro.MusicPlayer.Work { TrackTitle = "Aggiunta", TrackArtist = "Due" }));
        await UntilStoredAsync(id, "Aggiunta");
    }
}
