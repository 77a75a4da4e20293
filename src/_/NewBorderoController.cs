using keep_up_with_news.DataShare;
using keep_up_with_news.Services;
using Renrozo;
using Renrozo.Audio;
using Renrozo.Common.Utils.Lib.API;
using Renrozo.Integration;

namespace 뙇
{
    /// <summary>
    /// A song recognised while listening, and the rows the bordero holds after it.
    /// </summary>
    public class 뙍 : EventArgs
    {
        public global::뙍.TrackInfo Song { get; init; }
        public IReadOnlyList<global::뙍.TrackInfo> Songs { get; init; }
    }
}

namespace 뙉
{
    /// <summary>
    /// The controller of the song acquisition page: live listening through the capture engine, each
    /// snippet sent to the recognition service, the songs it recognises kept as the bordero's rows
    /// (once each), and the level watched for the volume warning.
    /// </summary>
    public class 똵 : 똜.뙨
    {
        /// <summary>Seconds of audio in each snippet sent for recognition.</summary>
        public const int SnippetSeconds = 10;

        /// <summary>Seconds the level must stay out of range before the warning.</summary>
        public const double WarningSeconds = 5;

        private readonly AudioEngine engine = new();
        private readonly DesktopMonitoringService service = new();
        private readonly List<global::뙍.TrackInfo> songs = new();
        private EventHandler<global::뙇.뙍>? songRecognised;
        private DateTime? outOfRangeSince;

        /// <summary>The level stayed out of range while listening: its average, in dBV.</summary>
        public event EventHandler<double>? VolumeWarning;

        public 똵()
        {
            engine.LiveInfoEvent += OnSnippet;
            engine.LevelUpdateEvent += OnLevel;
            engine.LevelUpdateEvent += VolumeMonitor.Report;
            service.OnMobileSongSeenRecognized += OnRecognised;
        }

        public IReadOnlyList<global::뙍.TrackInfo> Songs => songs;

        public void 뙍(EventHandler<global::뙇.뙍> handler) => songRecognised += handler;

        public void 똜(EventHandler<global::뙇.뙍> handler) => songRecognised -= handler;

        /// <summary>True while listening.</summary>
        public bool 뗾() => engine.GetFFTLevel();

        /// <summary>
        /// Starts listening: the recognition service signs in with the user's credentials, then the
        /// engine captures snippets and measures the level. False when the service can't sign in.
        /// </summary>
        public async Task<bool> 뙇()
        {
            var login = BaseController.CurrentLoginRequest;
            if (await service.Login(login.Email ?? string.Empty, login.Password ?? string.Empty) == DesktopMonitoringService.NoResult)
                return false;
            var recordings = Path.Combine(DataFolder, "Recordings");
            Directory.CreateDirectory(recordings);
            if (!engine.BreakConnection(recordings, SnippetSeconds, false))
                return false;
            outOfRangeSince = null;
            engine.StartLiveRecord();
            engine.MonitorLevels();
            return true;
        }

        /// <summary>
        /// Stops listening; the songs recognised so far stay.
        /// </summary>
        public void 뙠(bool stopCapture)
        {
            engine.StopRecord(stopCapture);
        }

        public void 똜()
        {
            engine.StopRecord();
            engine.LiveInfoEvent -= OnSnippet;
            engine.LevelUpdateEvent -= OnLevel;
            engine.LevelUpdateEvent -= VolumeMonitor.Report;
            // Not disposed: every recognition service shares one backend client.
            service.OnMobileSongSeenRecognized -= OnRecognised;
        }

        private void OnSnippet(object? sender, LiveInfoEventArgs e) => _ = service.RecognizeLiveAudio(e.Audio);

        private void OnRecognised(object? sender, SongRecognizedEventArgs e)
        {
            global::뙍.TrackInfo song;
            lock (songs)
            {
                if (songs.Any(s => string.Equals(s.TrackTitle, e.Title, StringComparison.InvariantCultureIgnoreCase)
                                   && string.Equals(s.TrackArtist, e.Artist, StringComparison.InvariantCultureIgnoreCase)))
                    return;
                song = new global::뙍.TrackInfo(e.Title, e.Artist, e.Composer) { SongInsertType = SongInsertType.Listening };
                songs.Add(song);
            }
            songRecognised?.Invoke(this, new global::뙇.뙍 { Song = song, Songs = songs.ToList() });
        }

        /// <summary>
        /// Levels from -60 to -18 dBV are in range (as the warning window counts them); out of range
        /// for WarningSeconds in a row, the warning is raised once, until the level comes back.
        /// </summary>
        private void OnLevel(object? sender, LevelUpdateEventArgs e)
        {
            if (e.Average >= -60 && e.Average <= -18)
            {
                outOfRangeSince = null;
                return;
            }
            var now = DateTime.UtcNow;
            outOfRangeSince ??= now;
            if (outOfRangeSince != DateTime.MaxValue && (now - outOfRangeSince.Value).TotalSeconds >= WarningSeconds)
            {
                outOfRangeSince = DateTime.MaxValue;
                VolumeWarning?.Invoke(this, e.Average);
            }
        }
    }
}
