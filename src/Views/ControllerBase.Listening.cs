using System.Text.Json;
using keep_up_with_news.DataShare;
using keep_up_with_news.Services;
using Renrozo;
using Renrozo.Audio;
using Renrozo.Common.Utils.Lib.API;
using Renrozo.Integration;
using UserProfile = Renrozo.Models.Api.UserProfile;

namespace Models
{
    /// <summary>
    /// A song recognised for the bordero, as a song of a saved bordero holds it.
    /// </summary>
    public class AcquiredSong : Renrozo.Common.Utils.DataAccess.Models.SongEntity
    {
    }
}

namespace Views
{
    /// <summary>
    /// The bordero being acquired, shared by the acquisition and final review controllers: live
    /// listening through the capture engine, each snippet (and each chosen file) sent to the
    /// recognition service, the songs it recognises kept once each, the listening time counted
    /// while the plan is live, and the level watched for the volume warning.
    /// </summary>
    public partial class ControllerBase
    {
        /// <summary>Seconds of audio in each snippet sent for recognition.</summary>
        public const int SnippetSeconds = 10;

        /// <summary>Seconds the level must stay out of range before the volume warning.</summary>
        public const double WarningSeconds = 5;

        private static readonly AudioEngine engine = new();
        protected static readonly DesktopMonitoringService recognition = new();
        private static readonly List<global::Models.TrackInfo> songs = new();
        private static EventHandler<global::Models.AcquiredSong>? songRecognised;
        private static EventHandler<global::Models.ListeningTickEventArgs>? listeningTick;
        private static EventHandler<global::Models.PageModeEventArgs>? pageModeChanged;
        private static EventHandler? profileChanged;
        private static DateTime? outOfRangeSince;

        /// <summary>The level stayed out of range while listening: its average, in dBV.</summary>
        public static event EventHandler<double>? VolumeWarning;

        /// <summary>The level of what is being listened to.</summary>
        public static event EventHandler<Renrozo.AudioLevelEventArgs>? AudioLevelChanged;

        /// <summary>The capture device failed while listening.</summary>
        public static event EventHandler? CaptureFailed;

        /// <summary>A recognition of files has ended: the files nothing was recognised in.</summary>
        public static event EventHandler<List<string>>? FilesRecognised;

        /// <summary>Seconds listened while the plan is live, since the program started.</summary>
        public static int ListenedSeconds { get; private set; }

        static ControllerBase()
        {
            engine.LiveInfoEvent += (_, e) => _ = recognition.RecognizeLiveAudio(e.Audio);
            engine.LevelUpdateEvent += OnLevel;
            engine.LevelUpdateEvent += VolumeMonitor.Report;
            engine.ConnectionFailedEvent += (s, e) => CaptureFailed?.Invoke(s, e);
            recognition.OnMobileSongSeenRecognized += OnRecognised;
            recognition.OnRecognitionProgress += (s, e) => FilesRecognised?.Invoke(s, e.UnrecognizedFiles ?? new());
        }

        public void AddSongRecognisedHandler(EventHandler<global::Models.AcquiredSong> handler) => songRecognised += handler;

        public void RemoveSongRecognisedHandler(EventHandler<global::Models.AcquiredSong> handler) => songRecognised -= handler;

        public static void AddListeningTickHandler(EventHandler<global::Models.ListeningTickEventArgs> handler) => listeningTick += handler;

        public static void RemoveListeningTickHandler(EventHandler<global::Models.ListeningTickEventArgs> handler) => listeningTick -= handler;

        public static void AddPageModeHandler(EventHandler<global::Models.PageModeEventArgs> handler) => pageModeChanged += handler;

        public static void RemovePageModeHandler(EventHandler<global::Models.PageModeEventArgs> handler) => pageModeChanged -= handler;

        public static void AddProfileChangedHandler(EventHandler handler) => profileChanged += handler;

        public static void RemoveProfileChangedHandler(EventHandler handler) => profileChanged -= handler;

        /// <summary>Enables (AcquisitionMode.뙠) or disables (AcquisitionMode.뙃) the acquisition page's controls.</summary>
        public static void SetPageMode(global::Models.AcquisitionMode mode) => pageModeChanged?.Invoke(null, new global::Models.PageModeEventArgs(mode));

        /// <summary>True while listening.</summary>
        public bool IsCapturing() => engine.GetFFTLevel();

        /// <summary>The settings the controllers share.</summary>
        public global::Models.UserSettings GetSettings() => settings;

        /// <summary>The bordero's rows so far.</summary>
        protected static List<global::Models.TrackInfo> AcquiredSongs()
        {
            lock (songs)
                return songs.ToList();
        }

        /// <summary>The signed-in user's plan.</summary>
        public SubscriptionType CurrentPlan() => Profile()?.SubscriptionType ?? SubscriptionType.None;

        /// <summary>The signed-in user's profile, as the backend gave it.</summary>
        protected static UserProfile? Profile() => global::Models.UserSettings.Profile();

        /// <summary>
        /// Starts listening: the recognition service signs in with the user's credentials, then the
        /// engine captures snippets and measures the level. False when the service can't sign in.
        /// </summary>
        protected static async Task<bool> StartListeningAsync()
        {
            if (await LoginRecognitionAsync() == DesktopMonitoringService.NoResult)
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

        protected static void StopListening(bool stopCapture) => engine.StopRecord(stopCapture);

        /// <summary>Sends audio files to the recognition service; their songs join the rows.</summary>
        protected static async Task RecognizeFilesAsync(List<string> files)
        {
            await SignInRecognitionAsync();
            recognition.RecognizeFiles(files, true, false, false);
        }

        /// <summary>The recognition service signs in with the user's credentials, once.</summary>
        protected static async Task SignInRecognitionAsync()
        {
            if (string.IsNullOrEmpty(recognition.IdString))
                await LoginRecognitionAsync();
        }

        private static Task<string> LoginRecognitionAsync()
        {
            var login = BaseController.CurrentLoginRequest;
            return recognition.Login(login.Email ?? string.Empty, login.Password ?? string.Empty);
        }

        /// <summary>A new bordero: no rows yet.</summary>
        protected static void ClearSongs()
        {
            lock (songs)
                songs.Clear();
        }

        /// <summary>
        /// Counts the listening time while listening goes on, each second telling the share of
        /// the current minute gone.
        /// </summary>
        protected static async Task CountListeningAsync()
        {
            while (engine.GetFFTLevel())
            {
                await Task.Delay(1000);
                ListenedSeconds++;
                listeningTick?.Invoke(null, new global::Models.ListeningTickEventArgs(ListenedSeconds % 60 / 60.0));
            }
        }

        private static void OnRecognised(object? sender, SongRecognizedEventArgs e) =>
            AddSong(new global::Models.TrackInfo(e.Title, e.Artist, e.Composer)
            {
                SongInsertType = e.Source == RecognitionSource.File ? SongInsertType.File : SongInsertType.Listening,
                FileName = e.FileName,
            });

        /// <summary>A song joins the bordero's rows, unless it is there already.</summary>
        public static void AddSong(global::Models.TrackInfo song)
        {
            lock (songs)
            {
                if (songs.Any(s => string.Equals(s.TrackTitle, song.TrackTitle, StringComparison.InvariantCultureIgnoreCase)
                                   && string.Equals(s.TrackArtist, song.TrackArtist, StringComparison.InvariantCultureIgnoreCase)))
                    return;
                songs.Add(song);
            }
            songRecognised?.Invoke(null, new global::Models.AcquiredSong
            {
                TrackTitle = song.TrackTitle, TrackArtist = song.TrackArtist, TrackCompositor = song.TrackCompositor,
                SongInsertType = song.SongInsertType, FileName = song.FileName,
            });
        }

        /// <summary>
        /// Levels from -60 to -18 dBV are in range (as the warning window counts them); out of range
        /// for WarningSeconds in a row, the warning is raised once, until the level comes back.
        /// </summary>
        private static void OnLevel(object? sender, LevelUpdateEventArgs e)
        {
            AudioLevelChanged?.Invoke(null, new Renrozo.AudioLevelEventArgs(e.Average));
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
                VolumeWarning?.Invoke(null, e.Average);
            }
        }
    }
}

namespace Views
{
    public partial class ControllerBase
    {
        /// <summary>Work begins, with its notice shown when there is one.</summary>
        public void BeginWork(ReviewNotice? notice)
        {
            SetBusy(true);
            if (notice != null)
                ShowNotification(new NotificationMessage(notice.IsError ? Renrozo.Resources.Resources.Warning : Renrozo.Resources.Resources.Info, notice.Text));
        }

        /// <summary>The work is done.</summary>
        public void EndWork() => SetBusy(false);
    }
}
