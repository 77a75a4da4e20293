/*
 * Feeds audio to the acquisition page and its controllers: tagged and untagged WAVs, an M3U
 * playlist with a missing entry, an unknown file, a column-mapped CSV playlist, XML playlists and
 * the audio sampler. Tagged writes a WAV under the test data folder and tags it with TagLib when a
 * title is given, while Wav makes a tone or silence. The UI tests wait until no earlier file
 * recognition is running, act on the page, then poll a new controller for the acquired songs,
 * relying on it to see what the page acquired. The last two tests run without the headless UI.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Renrozo.UI.Controls;
using Xunit;

namespace Renrozo.Tests;

public class FileRecognitionTests
{
    /// <summary>
    /// With a null title the file stays untagged. A title requires a non-null artist, which becomes
    /// the only performer, and the composer is set only when one is given.
    /// </summary>
    internal static string Tagged(string name, byte[] wav, string? title, string? artist, string? composer)
    {
        var path = Path.Combine(TestApp.DataFolder, name + ".wav");
        File.WriteAllBytes(path, wav);
        if (title != null)
        {
            using var file = TagLib.File.Create(path);
            file.Tag.Title = title;
            file.Tag.Performers = [artist!];
            if (composer != null)
                file.Tag.Composers = [composer];
            file.Save();
        }
        return path;
    }

    [AvaloniaFact]
    public async Task TaggedFilesAreReadAndAnUntaggedCatalogueSongIsRecognised()
    {
        var window = await TestApp.SignedInWindowAsync();
        try
        {
            // This catalogue song's tones are repeated, from a later offset, by the untagged third
            // file.
            LiveRecognitionTests.AddToCatalogue("f", LiveRecognitionTests.Tones([820, 410, 1230], 60), "Terzo Tempo", "Gli Archi", "Rita Corda");
            var files = new List<string>
            {
                Tagged("uno", LiveRecognitionTests.Tones([500], 40), "Notte di luna (Remastered)", "Gli Astri Blu", "Rossi Marco Antonio"),
                Tagged("due", LiveRecognitionTests.Tones([600], 40), "Secondo Brano", "Due", "Compositore Due"),
                Tagged("tre", LiveRecognitionTests.Tones([820, 410, 1230], 60, from: 1), null, null, null),
            };
            // A new controller is used only to ask whether a recognition is still running; the
            // test waits so that its own files are taken.
            await TestApp.UntilAsync(() => !new Pages.FinalReviewController().IsRecognizingFiles());
            var page = await TestApp.AcquisitionPageAsync(window);
            var controller = new Pages.NewBorderoController();
            await controller.RecognizeFileListAsync(files);
            // Polls up to 300 times, 100 ms apart, for about 30 seconds, until all three songs are
            // acquired.
            for (var i = 0; i < 300 && controller.GetAcquiredSongs().Count < 3; i++)
                await Task.Delay(100);
            // Order makes the result independent of recognition order. The first title is expected
            // with its bracketed suffix removed and each word capitalised, and the untagged file
            // is expected to take all its fields from the catalogue song.
            Assert.Equal(["Notte Di Luna|Gli Astri Blu|Rossi Marco Antonio|File", "Secondo Brano|Due|Compositore Due|File", "Terzo Tempo|Gli Archi|Rita Corda|File"],
                controller.GetAcquiredSongs().Select(s => $"{s.TrackTitle}|{s.TrackArtist}|{s.TrackCompositor}|{s.SongInsertType}").Order());

            // Once the files are recognised the page goes on to the final review with the rows.
            await TestApp.UntilAsync(() => window.GetVisualDescendants().OfType<global::Views.FinalReviewView>().Any(p => p.Rows?.Count == 3));
        }
        finally
        {
            window.Close();
            await TestApp.SignOutAsync();
        }
    }

    [AvaloniaFact]
    public async Task ADroppedPlaylistNamingAMissingFileOpensTheMissingFilesWindowAndGoesOnWithTheRest()
    {
        var window = await TestApp.SignedInWindowAsync();
        try
        {
            var folder = Path.Combine(TestApp.DataFolder, "playlist");
            Directory.CreateDirectory(folder);
            // The name includes the playlist folder, so the WAV lands next to the playlist.
            Tagged(Path.Combine("playlist", "quattro"), LiveRecognitionTests.Tones([700], 40), "Quarto Brano", "Quattro", "Compositore Quattro");
            var playlist = Path.Combine(folder, "serata.m3u");
            // The playlist has its header, an existing file, a missing one and a picture, all
            // relative to its folder. Only the missing WAV is expected to be reported, so the
            // picture does not count as missing.
            File.WriteAllLines(playlist, ["#EXTM3U", "quattro.wav", "perso.wav", "copertina.jpg"]);

            await TestApp.UntilAsync(() => !new Pages.FinalReviewController().IsRecognizingFiles());
            var page = await TestApp.AcquisitionPageAsync(window);
            await Drop.FilesAsync(page, playlist);

            await TestApp.UntilAsync(() => window.OwnedWindows.OfType<Renrozo.Views.MissingFilesWindow>().Any());
            // The window can appear before its list is filled, so the count is waited for
            // separately.
            await TestApp.UntilAsync(() => window.OwnedWindows.OfType<Renrozo.Views.MissingFilesWindow>().Any(w => w.MissingFiles?.Count == 1));
            var missing = window.OwnedWindows.OfType<Renrozo.Views.MissingFilesWindow>().Single();
            // Entries are resolved against the playlist's folder, which gives the full path shown.
            Assert.Equal(Path.Combine(folder, "perso.wav"), missing.MissingFiles.Single().Path);
            await TestApp.UntilAsync(() => missing.FindControl<Button>("ContinueAnywayButton")!.IsEnabled);
            missing.FindControl<Button>("ContinueAnywayButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            var controller = new Pages.NewBorderoController();
            // UI jobs run on each of up to 200 turns, about 20 seconds, so work queued for the UI
            // thread can progress while the test waits.
            for (var i = 0; i < 200 && controller.GetAcquiredSongs().All(s => s.TrackTitle != "Quarto Brano"); i++)
            {
                Dispatcher.UIThread.RunJobs();
                await Task.Delay(100);
            }
            Assert.Contains(controller.GetAcquiredSongs(), s => s.TrackTitle == "Quarto Brano" && s.SongInsertType == SongInsertType.File);
        }
        finally
        {
            window.Close();
            await TestApp.SignOutAsync();
        }
    }

    [AvaloniaFact]
    public async Task AnUnknownFileOpensTheUnrecognisedSongsWindowWhoseComposerLookupAsksTheBackend()
    {
        var window = await TestApp.SignedInWindowAsync();
        try
        {
            LiveRecognitionTests.AddToCatalogue("g", LiveRecognitionTests.Tones([260, 520], 30), "Notturno", "Ignoti", "Eva Nota");
            // The file is untagged and named artist, dash, title, with tones unlike those of the
            // catalogue song added above.
            var unknown = Tagged("Ignoti - Notturno", LiveRecognitionTests.Tones([3100, 150, 2700], 40), null, null, null);

            // The service takes new files once an earlier recognition has ended.
            await TestApp.UntilAsync(() => !new Pages.FinalReviewController().IsRecognizingFiles());
            var page = await TestApp.AcquisitionPageAsync(window);
            await Drop.FilesAsync(page, unknown);

            Renrozo.Views.NotRecognizedSongsWindow? unrecognised = null;
            // Re-reads the owned window on each turn, since it may not exist yet, and stops once
            // it holds one row or after about 20 seconds.
            for (var i = 0; i < 200 && unrecognised?.NotFoundSongsCollection?.Count != 1; i++)
            {
                Dispatcher.UIThread.RunJobs();
                await Task.Delay(100);
                unrecognised = window.OwnedWindows.OfType<Renrozo.Views.NotRecognizedSongsWindow>().SingleOrDefault();
            }
            var row = Assert.Single(unrecognised!.NotFoundSongsCollection);
            // Title and artist come from the file name, and the composer matches the catalogue
            // song added above.
            Assert.Equal(("Notturno", "Ignoti", "Eva Nota"), (row.TrackTitle, row.TrackArtist, row.TrackCompositor));

            await TestApp.UntilAsync(() => unrecognised.FindControl<Button>("AddToBorderoButton")!.IsEnabled);
            unrecognised.FindControl<Button>("AddToBorderoButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            await TestApp.UntilAsync(() => new Pages.NewBorderoController().GetAcquiredSongs().Any(s => s.TrackTitle == "Notturno" && s.TrackCompositor == "Eva Nota"));
        }
        finally
        {
            window.Close();
            await TestApp.SignOutAsync();
        }
    }

    [AvaloniaFact]
    public async Task ACsvPlaylistMappedInTheFieldWindowBecomesRowsWithTheMissingComposerLookedUp()
    {
        var window = await TestApp.SignedInWindowAsync();
        try
        {
            LiveRecognitionTests.AddToCatalogue("h", LiveRecognitionTests.Tones([330, 990], 20), "Mattino", "Coro Alba", "Pia Luce");
            var csv = Path.Combine(TestApp.DataFolder, "scaletta.csv");
            // A semicolon-separated file whose first row names the columns. The second row has no
            // composer, and the third has a quoted artist containing the separator, which must
            // stay one field.
            File.WriteAllLines(csv, ["Brano;Interprete;Autori;Percorso", "Mattino;Coro Alba;;mattino.mp3", "Sera;\"Coro Notte; Archi\";Leo Buio;sera.mp3"]);

            var page = await TestApp.AcquisitionPageAsync(window);
            await Drop.FilesAsync(page, csv);

            // The mapping window is taken as ready once its file combo box holds five items.
            await TestApp.UntilAsync(() => window.OwnedWindows.OfType<Renrozo.Windows.LanguageConfigWindow>().Any(w => w.FindControl<ComboBox>("TrackFileComboBox")!.ItemCount == 5));
            var mapping = window.OwnedWindows.OfType<Renrozo.Windows.LanguageConfigWindow>().Single();
            mapping.FindControl<ComboBox>("TrackTitleComboBox")!.SelectedItem = "Brano";
            mapping.FindControl<ComboBox>("TrackArtistComboBox")!.SelectedItem = "Interprete";
            mapping.FindControl<ComboBox>("TrackCompositorComboBox")!.SelectedItem = "Autori";
            mapping.FindControl<ComboBox>("TrackFileComboBox")!.SelectedItem = "Percorso";
            mapping.FindControl<Button>("PrimaryButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            var controller = new Pages.NewBorderoController();
            await TestApp.UntilAsync(() => controller.GetAcquiredSongs().Count == 2);
            // The first row's missing composer is expected from the catalogue song, and the quoted
            // artist keeps its semicolon.
            Assert.Equal(["Mattino|Coro Alba|Pia Luce|mattino.mp3", "Sera|Coro Notte; Archi|Leo Buio|sera.mp3"],
                controller.GetAcquiredSongs().Select(s => $"{s.TrackTitle}|{s.TrackArtist}|{s.TrackCompositor}|{s.FileName}"));

            // Without a title column the rows still come, with no title.
            var untitled = new List<string>();
            // Reading with a title column the file lacks still yields every row, each with an
            // empty title.
            await foreach (var track in global::Models.CsvPlaylistReader.EnumerateTracks(csv, "Titolo", "Interprete", "Autori", "Percorso"))
                untitled.Add(track.TrackTitle + "|" + track.TrackArtist);
            Assert.Equal(["|Coro Alba", "|Coro Notte; Archi"], untitled);

            // A file with no fields closes the mapping window, and whoever waits for it goes on.
            var empty = Path.Combine(TestApp.DataFolder, "vuota.csv");
            File.WriteAllText(empty, string.Empty);
            var emptyMapping = new Renrozo.Windows.LanguageConfigWindow(empty);
            // The close task is taken before the window is shown so the test can wait on it.
            var closed = emptyMapping.WaitForCloseAsync();
            emptyMapping.Show();
            await TestApp.UntilAsync(() => closed.IsCompleted);
        }
        finally
        {
            window.Close();
            await TestApp.SignOutAsync();
        }
    }

    /// <summary>
    /// A mono WAV at 8 kHz: a tone, or silence.
    /// </summary>
    private static string Wav(string name, double seconds, int tone)
    {
        // At 8000 samples a second, 10 seconds give 80,000 samples. Each sample is a sine at the
        // tone's frequency with amplitude 3000 within the 16-bit range, or 0 when tone is 0, which
        // makes silence.
        const int rate = 8000;
        var pcm = Enumerable.Range(0, (int)(seconds * rate))
            .Select(i => (short)(tone == 0 ? 0 : 3000 * Math.Sin(2 * Math.PI * tone * i / rate))).ToList();
        var path = Path.Combine(TestApp.DataFolder, name + ".wav");
        Directory.CreateDirectory(TestApp.DataFolder);
        File.WriteAllBytes(path, LiveRecognitionTests.Wav(pcm, rate));
        return path;
    }

    [Fact]
    public void XmlPlaylistsOfEitherQuotingAndLineEndingAndTitlesWithALoneBracketAreRead()
    {
        // A well-formed playlist with its location in single quotes, and one that is not well
        // formed, with a header line and old line endings.
        var first = Tagged("xml-uno", LiveRecognitionTests.Tones([440], 2), "Luna) e Sole (Live", "Astri", null);
        var second = Tagged("xml-due", LiveRecognitionTests.Tones([440], 2), null, null, null);
        var quoted = Path.Combine(TestApp.DataFolder, "uno.iss");
        // The first playlist has an XML declaration and its location in single quotes.
        File.WriteAllText(quoted, $"<?xml version=\"1.0\"?>\n<playlist location='{first}'/>");
        var oldEndings = Path.Combine(TestApp.DataFolder, "due.xspf");
        // The second has a header line, carriage-return line endings and an unclosed element, so
        // it is not well-formed XML.
        File.WriteAllText(oldEndings, $"#lista\r<playlist location=\"{second}\">\r");
        // Only files with the listed audio extensions are kept; errors must be empty, and the
        // files come back in playlist order.
        var files = Renrozo.Desktop.XmlPlaylistReader.ResolvePlaylistFiles([quoted, oldEndings], Globals.AudioExtensions, out var errors);
        Assert.Empty(errors);
        Assert.Equal([first, second], files);

        // A closing bracket before the only opening one is kept, as the rest of the title.
        Assert.Equal("Luna) E Sole (Live", Renrozo.Helpers.LocalTagReader.GetTitle(first));
    }

    [Fact]
    public async Task TheSamplerTakesNothingFromAShortFileThreeSamplesFromASongAndSlicesALongMix()
    {
        // Collects every batch the sampler yields for a file, each as a list of audio files.
        async Task<List<List<global::Models.AudioFile>>> Samples(string path)
        {
            var batches = new List<List<global::Models.AudioFile>>();
            await foreach (var batch in new Renrozo.Core.Mashing.AudioSampler().GetSamplesAsync(path, Renrozo.Core.Mashing.AudioSampler.GetDuration(path)))
                batches.Add(batch.ToList());
            return batches;
        }

        var shortFile = Wav("breve", 10, 440);
        Assert.Equal(10, Renrozo.Core.Mashing.AudioSampler.GetDuration(shortFile));
        // A 10-second file gives one batch with no audio file in it.
        Assert.Empty(Assert.Single(await Samples(shortFile)));

        // A 90-second song gives one batch holding one file with three samples, each 14 seconds
        // long and not marked as coming from a mix.
        var song = Assert.Single(Assert.Single(await Samples(Wav("canzone", 90, 440))));
        Assert.Equal(3, song.AudioSamples.Count);
        Assert.All(song.AudioSamples, sample => Assert.Equal(14, Renrozo.Core.Mashing.AudioSampler.GetDuration(sample.Audio)));
        Assert.False(song.IsFromMix);

        // A mix of ten minutes is cut into consecutive slices of 14 seconds; the tail is dropped.
        var mix = await Samples(Wav("mix", 600, 440));
        // 600 / 14 = 42 slices cover 588 seconds, and the last 12 seconds are dropped. Each slice
        // is its own batch with one file marked as coming from a mix.
        Assert.Equal(600 / 14, mix.Count);
        Assert.All(mix, slice => Assert.True(Assert.Single(slice).IsFromMix));

        // Thirty seconds of silence counts as silent; the 10-second tone file does not.
        Assert.True(Renrozo.Core.Mashing.AudioSampler.IsSilent(File.ReadAllBytes(Wav("silenzio", 30, 0))));
        Assert.False(Renrozo.Core.Mashing.AudioSampler.IsSilent(File.ReadAllBytes(shortFile)));
    }
}
