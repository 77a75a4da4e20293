/*
 * Tests audio capture and recognition end to end, using generated sine-tone WAV files that are
 * tagged into the recognition catalogue or served as the capture device through
 * RENROZO_RECORD_WAV. The tests check that AudioEngine hands on snippets and starts one recording
 * file for each start, and that DesktopMonitoringService recognises a catalogued song but neither
 * unknown tones nor silence. They also check that AudioLevelCalculator agrees for 16-bit and float
 * samples, and that listening through NewBorderoController and the acquisition page gives one row
 * per song and leads on to the final review. The UI tests set environment variables, backend plans
 * and event handlers back in finally blocks.
 */
using keep_up_with_news.DataShare;
using keep_up_with_news.Services;
using Renrozo.Integration;
using Avalonia.Controls;
using ReactiveUI;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Renrozo.UI.Controls;
using Xunit;

namespace Renrozo.Tests;

public class LiveRecognitionTests
{
    /// <summary>
    /// Two five-tone sequences act as distinct songs; only SongA is played on the device in the
    /// recognition tests.
    /// </summary>
    private static readonly int[] SongA = [440, 660, 880, 550, 330];
    private static readonly int[] SongB = [1200, 300, 1500, 700, 900];

    /// <summary>
    /// A WAV of the tones, half a second each, the sequence played from the given tone on, at a
    /// level within the range the volume warning accepts.
    /// </summary>
    internal static byte[] Tones(int[] tones, int count, int from = 0)
    {
        const int rate = 44100;
        var pcm = new List<short>();
        // t indexes the sequence modulo its length, so a five-tone song with from: 3 and count 20
        // plays tones 3, 4, 0, 1 and so on, a shifted stretch of the same looped melody; each tone
        // lasts rate / 2 = 22050 samples.
        for (var t = from; t < from + count; t++)
            for (var i = 0; i < rate / 2; i++)
                pcm.Add((short)(2000 * Math.Sin(2 * Math.PI * tones[t % tones.Length] * i / rate)));
        return Wav(pcm, rate);
    }

    /// <summary>
    /// A mono 16-bit WAV of the samples.
    /// </summary>
    internal static byte[] Wav(IReadOnlyCollection<short> pcm, int rate)
    {
        var stream = new MemoryStream();
        var w = new BinaryWriter(stream);
        // The RIFF size counts the bytes after that field: 36 header bytes plus two per sample, so
        // 22050 samples give 44136.
        w.Write("RIFF"u8); w.Write(36 + pcm.Count * 2); w.Write("WAVE"u8);
        // A 16-byte fmt chunk: PCM format 1, one channel, the sample rate, byte rate rate * 2,
        // block align 2 and 16 bits per sample, all matching mono 16-bit audio.
        w.Write("fmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
        w.Write("data"u8); w.Write(pcm.Count * 2);
        // BinaryWriter writes each short little-endian, as WAV requires.
        foreach (var sample in pcm)
            w.Write(sample);
        return stream.ToArray();
    }

    /// <summary>
    /// Puts a tagged reference file in the stand-in's catalogue.
    /// </summary>
    internal static void AddToCatalogue(string name, byte[] wav, string title, string artist, string composer)
    {
        // A file of the same name is overwritten, so tests that reuse the name a replace the same
        // catalogue entry.
        Directory.CreateDirectory(TestApp.CatalogueFolder);
        var path = Path.Combine(TestApp.CatalogueFolder, name + ".wav");
        File.WriteAllBytes(path, wav);
        // TagLib opens the file already written on disk and rewrites it with the tags on Save; the
        // using declaration disposes it afterwards.
        using var file = TagLib.File.Create(path);
        file.Tag.Title = title;
        file.Tag.Performers = [artist];
        file.Tag.Composers = [composer];
        file.Save();
    }

    [Fact]
    public async Task ASnippetCapturedFromTheDeviceIsRecognisedByTheBackend()
    {
        // There is no signed-in window in this test, so the backend is awaited directly.
        await TestApp.BackendAsync();
        AddToCatalogue("a", Tones(SongA, 20), "Onde Lunghe", "Gli Oscillatori", "Mario Seno");
        AddToCatalogue("b", Tones(SongB, 20), "Altra Storia", "I Battimenti", "Luisa Coseno");
        var device = Path.Combine(TestApp.DataFolder, "device.wav");
        // The device plays SongA from its fourth tone, so the capture is an excerpt that does not
        // begin where the catalogue file begins.
        File.WriteAllBytes(device, Tones(SongA, 20, from: 3));
        Environment.SetEnvironmentVariable("RENROZO_RECORD_WAV", device);

        // The engine captures the device and hands on a snippet of the length it was given.
        var engine = new AudioEngine();
        var snippet = new TaskCompletionSource<byte[]>();
        // TrySetResult keeps only the first snippet and ignores later events.
        engine.LiveInfoEvent += (_, e) => snippet.TrySetResult(e.Audio);
        Assert.True(engine.BreakConnection(TestApp.DataFolder, 6, false));
        engine.StartLiveRecord();
        // The 30-second timeout fails the test instead of letting it hang if no snippet arrives.
        var audio = await snippet.Task.WaitAsync(TimeSpan.FromSeconds(30));
        engine.StopRecord();
        // Cleared right after the capture, so later code uses no device file unless it sets one.
        Environment.SetEnvironmentVariable("RENROZO_RECORD_WAV", null);

        // The service schedules its refresh five minutes before the token expires.
        var service = new DesktopMonitoringService();
        Environment.SetEnvironmentVariable("RENROZO_STUB_TOKEN_SECONDS", "3600");
        Assert.NotEqual(DesktopMonitoringService.NoResult, await service.Login("dj@renrozo.test", "Password1!"));
        Environment.SetEnvironmentVariable("RENROZO_STUB_TOKEN_SECONDS", "6");
        SongRecognizedEventArgs? recognised = null;
        service.OnMobileSongSeenRecognized += (_, e) => recognised = e;
        // NoResult is the failure value; a success also raises OnMobileSongSeenRecognized with
        // title, artist, composer and source.
        Assert.NotEqual(DesktopMonitoringService.NoResult, await service.RecognizeLiveAudio(audio));
        Assert.Equal(("Onde Lunghe", "Gli Oscillatori", "Mario Seno"), (recognised!.Title, recognised.Artist, recognised.Composer));
        Assert.Equal(RecognitionSource.Live, recognised.Source);

        // Music that the catalogue does not hold, and silence, are not recognised.
        recognised = null;
        // None of these frequencies is in either catalogued song, so nothing should match.
        Assert.Equal(DesktopMonitoringService.NoResult, await service.RecognizeLiveAudio(Tones([2000, 2500, 180, 3000, 4000], 12)));
        Assert.Equal(DesktopMonitoringService.NoResult, await service.RecognizeLiveAudio(Tones([0], 12)));
        // recognised was reset before both calls, so Null shows that neither raised the event.
        Assert.Null(recognised);
    }

    [Fact]
    public async Task TheFileRecordingStartsAgainWithTheSnippetsAndLevelsAgreeForBothSampleForms()
    {
        // With file recording on, each start of the snippets starts a recording file too.
        var folder = Path.Combine(TestApp.DataFolder, "registrazioni");
        var engine = new AudioEngine();
        // true makes the engine also record into the registrazioni folder, whose mp3 files are
        // counted below.
        Assert.True(engine.BreakConnection(folder, 6, true));
        // Counts mp3 files in all subfolders and treats a missing folder as holding none.
        int Files() => Directory.Exists(folder) ? Directory.GetFiles(folder, "*.mp3", SearchOption.AllDirectories).Length : 0;
        engine.StartLiveRecord();
        // Polls at most 50 times every 100 ms, about five seconds, for the first file.
        for (var i = 0; i < 50 && Files() < 1; i++)
            await Task.Delay(100);
        // The snippets stop too, so that the second start's channel is the only one they run on.
        engine.StopRecord(false);
        engine.StopLiveRecord();
        // Two seconds leave time for the snippet loop, which ends a second after it is stopped,
        // before the next start.
        await Task.Delay(2000);
        engine.StartLiveRecord();
        for (var i = 0; i < 50 && Files() < 2; i++)
            await Task.Delay(100);
        engine.StopRecord();
        // Exactly two files: one for each start.
        Assert.Equal(2, Files());

        // The same audio as 16-bit and as float samples has the same RMS and peak in dBFS.
        var pcm = Enumerable.Range(0, 4410).Select(i => (short)(3000 * Math.Sin(2 * Math.PI * 440 * i / 44100))).ToArray();
        var (rms, peak) = Renrozo.Desktop.AudioLevelCalculator.GetAudioLevels(pcm);
        // Dividing by short.MaxValue scales the samples into -1..1, so both forms describe the
        // same signal.
        var (floatRms, floatPeak) = Renrozo.Desktop.AudioLevelCalculator.GetAudioLevels(pcm.Select(v => v / (float)short.MaxValue).ToArray());
        // RMS and peak are compared to two decimal places.
        Assert.Equal(rms, floatRms, 2);
        Assert.Equal(peak, floatPeak, 2);
    }

    [AvaloniaFact]
    public async Task ListeningKeepsEachRecognisedSongOnce()
    {
        var window = await TestApp.SignedInWindowAsync();
        AddToCatalogue("a", Tones(SongA, 20), "Onde Lunghe", "Gli Oscillatori", "Mario Seno");
        var device = Path.Combine(TestApp.DataFolder, "device.wav");
        File.WriteAllBytes(device, Tones(SongA, 20, from: 7));
        Environment.SetEnvironmentVariable("RENROZO_RECORD_WAV", device);
        Environment.SetEnvironmentVariable("RENROZO_STUB_TOKEN_SECONDS", "3600");
        // The controller is created directly, without the acquisition page.
        var controller = new Pages.NewBorderoController();
        var warnings = 0;
        EventHandler<double> warned = (_, _) => warnings++;
        // VolumeWarning is static, so the handler is removed in finally; otherwise it would keep
        // counting warnings raised in later tests.
        global::Views.ControllerBase.VolumeWarning += warned;
        try
        {
            Assert.True(await controller.StartNewListeningAsync());
            Assert.True(controller.IsCapturing());
            // Two snippets of the same song give one row, marked as recognised by listening.
            for (var i = 0; i < 300 && controller.GetAcquiredSongs().Count == 0; i++)
                await Task.Delay(100);
            // Twelve more seconds let further snippets of the same song be recognised, and these
            // must not add a second row.
            await Task.Delay(TimeSpan.FromSeconds(12));
            controller.EndListening(true);
            Assert.False(controller.IsCapturing());
            var song = Assert.Single(controller.GetAcquiredSongs());
            Assert.Equal(("Onde Lunghe", SongInsertType.Listening), (song.TrackTitle, song.SongInsertType));
            // The device tones are at amplitude 2000, so no volume warning is expected.
            Assert.Equal(0, warnings);
        }
        finally
        {
            global::Views.ControllerBase.VolumeWarning -= warned;
            // EndListening runs again in finally so that capture stops even if an assertion failed
            // partway through.
            controller.EndListening(true);
            Environment.SetEnvironmentVariable("RENROZO_RECORD_WAV", null);
            Environment.SetEnvironmentVariable("RENROZO_STUB_TOKEN_SECONDS", "6");
            window.Close();
            await TestApp.SignOutAsync();
        }
    }

    [AvaloniaFact]
    public async Task TheListenButtonNeedsALivePlanAndGoesOnToTheFinalReviewWithTheSongs()
    {
        // Without a plan listening is not offered.
        var window = await TestApp.SignedInWindowAsync();
        var page = await TestApp.AcquisitionPageAsync(window);
        // The drag-or-select text being visible shows that the page has loaded before its disabled
        // button is checked.
        await TestApp.UntilAsync(() => page.FindControl<TextBlock>("TrascinaOSelezionaText")!.IsVisible);
        Assert.False(page.FindControl<Button>("RenrozoButton")!.IsEnabled);
        window.Close();
        await TestApp.SignOutAsync();

        AddToCatalogue("a", Tones(SongA, 20), "Onde Lunghe", "Gli Oscillatori", "Mario Seno");
        var device = Path.Combine(TestApp.DataFolder, "device.wav");
        File.WriteAllBytes(device, Tones(SongA, 20, from: 2));
        Environment.SetEnvironmentVariable("RENROZO_RECORD_WAV", device);
        Environment.SetEnvironmentVariable("RENROZO_STUB_TOKEN_SECONDS", "3600");
        // Plans is keyed by account; the entry is removed in finally so that later sign-ins have
        // no live plan.
        RenrozoServer.Backend.Plans["dj@renrozo.test"] = (int)SubscriptionType.AbbonamentoLive;
        window = await TestApp.SignedInWindowAsync();
        try
        {
            page = await TestApp.AcquisitionPageAsync(window);
            var listen = page.FindControl<Button>("RenrozoButton")!;
            // The button can become enabled after the page appears, so its state is awaited.
            await TestApp.UntilAsync(() => listen.IsEnabled);

            // A silent device brings the volume warning; stopping without songs stays on the page.
            Environment.SetEnvironmentVariable("RENROZO_RECORD_WAV", null);
            listen.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // UI jobs run inside the loop so that dispatcher work, such as showing the window,
            // goes on while the test waits; after 150 × 100 ms = 15 s the loop gives up and Single
            // below fails.
            for (var i = 0; i < 150 && !window.OwnedWindows.OfType<Renrozo.Views.VolumeWarningWindow>().Any(); i++)
            {
                Dispatcher.UIThread.RunJobs();
                await Task.Delay(100);
            }
            window.OwnedWindows.OfType<Renrozo.Views.VolumeWarningWindow>().Single().Close();
            // The second click stops listening; with no songs acquired, the router stays on
            // NewBorderoViewModel.
            listen.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            await TestApp.UntilAsync(() => !new Pages.NewBorderoController().IsCapturing());
            Assert.IsType<Pages.NewBorderoViewModel>(window.MainView.ViewModel!.Router.GetCurrentViewModel());
            // The engine's snippet loop ends a second after it is stopped.
            await Task.Delay(2000);

            // The device file is set again before the next start, so this round captures the song.
            Environment.SetEnvironmentVariable("RENROZO_RECORD_WAV", device);
            listen.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            var recognition = page.FindControl<TextBlock>("_recognitionText")!;
            // Text may still be null before the first result, hence the empty-string fallback; the
            // wait lasts at most about thirty seconds.
            for (var i = 0; i < 300 && !(recognition.Text ?? "").Contains("Onde Lunghe"); i++)
            {
                Dispatcher.UIThread.RunJobs();
                await Task.Delay(100);
            }
            Assert.Contains("Onde Lunghe", recognition.Text);

            // Stopping goes on to the final review page, which holds the song.
            listen.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            var router = window.MainView.ViewModel!.Router;
            await TestApp.UntilAsync(() => router.GetCurrentViewModel() is Pages.FinalReviewViewModel);
            var review = (Pages.FinalReviewViewModel)router.GetCurrentViewModel()!;
            // Stopping after songs were acquired navigates with mode 똜, unlike 뙇 and 똲 in the
            // final review tests.
            Assert.Equal(global::Views.FinalReviewMode.똜, review.NavigationParameter);
            // A new NewBorderoController is expected to see the songs acquired through the page,
            // so the acquired list does not belong to a single controller instance.
            Assert.Equal("Onde Lunghe", Assert.Single(new Pages.NewBorderoController().GetAcquiredSongs()).TrackTitle);
        }
        finally
        {
            RenrozoServer.Backend.Plans.TryRemove("dj@renrozo.test", out _);
            Environment.SetEnvironmentVariable("RENROZO_RECORD_WAV", null);
            Environment.SetEnvironmentVariable("RENROZO_STUB_TOKEN_SECONDS", "6");
            window.Close();
            await TestApp.SignOutAsync();
        }
    }
}
