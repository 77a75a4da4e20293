using Contracts.Dtos;
using Renrozo;

namespace Pages
{
    /// <summary>
    /// The controller of the song acquisition page: starts and stops listening, sends chosen files
    /// for recognition, and tells the plan, the devices and the capture failures the page shows.
    /// </summary>
    public class NewBorderoController : Views.ControllerBase
    {
        /// <summary>The songs acquired so far.</summary>
        public List<global::Models.TrackInfo> GetAcquiredSongs() => AcquiredSongs();

        private List<string> files = new();

        /// <summary>The capture device failed while listening.</summary>
        public event EventHandler? ListeningFailed;

        public NewBorderoController()
        {
            CaptureFailed += OnCaptureFailed;
        }

        /// <summary>Starts listening on a new bordero, unless one is being listened to.</summary>
        public async Task<bool> StartNewListeningAsync()
        {
            if (IsCapturing())
                return true;
            ClearSongs();
            return await StartListeningAsync();
        }

        /// <summary>The acquisition page opens: a new bordero begins, unless listening goes on.</summary>
        public void NewBordero()
        {
            if (!IsCapturing())
                ClearSongs();
        }

        /// <summary>Stops listening; with stopCapture the device is released too.</summary>
        public void EndListening(bool stopCapture) => StopListening(stopCapture);

        /// <summary>Whether the recognition service takes the captured audio.</summary>
        public void SetRecognitionEnabled(bool process) => recognition.SetProcessAudioBuffers(process);

        /// <summary>The files last sent for recognition.</summary>
        public List<string> LastSentFiles() => files;

        /// <summary>Sends the files for recognition.</summary>
        public Task RecognizeFileListAsync(List<string> paths)
        {
            files = paths;
            return RecognizeFilesAsync(paths);
        }

        /// <summary>
        /// The rows of a CSV playlist, its columns mapped in the field-mapping window, join the
        /// bordero; a row without composer has it looked up in the backend.
        /// </summary>
        public async Task ImportPlaylistAsync(global::Models.PlaylistImportEventArgs fields)
        {
            await foreach (var track in global::Models.CsvPlaylistReader.EnumerateTracks(fields.GetFilePath(), fields.GetTitleField(), fields.GetArtistField(), fields.GetComposerField(), fields.GetFileField()))
            {
                if (string.IsNullOrWhiteSpace(track.TrackCompositor) && !string.IsNullOrWhiteSpace(track.TrackArtist))
                {
                    await SignInRecognitionAsync();
                    track.TrackCompositor = await recognition.AddNew(track.TrackArtist, track.TrackTitle, Renrozo.Api.ContentKind.Brano);
                }
                AddSong(track);
            }
        }

        /// <summary>The user's recording devices, as the profile lists them.</summary>
        public List<DeviceInfoDto> RecordingDevices() =>
            (Profile()?.Devices ?? new()).Select(d => new DeviceInfoDto { Id = d.DeviceId, Name = d.DeviceId, DeviceType = d.DeviceType }).ToList();

        /// <summary>
        /// The songs a recording device recognised in a period, marked as downloaded from it.
        /// </summary>
        public async Task<List<global::Models.DeviceHistoryTrack>> DownloadAsync(global::Models.DeviceHistoryRequest period)
        {
            await SignInRecognitionAsync();
            var tracks = await recognition.GetAudioOfCurrentHour(period.DeviceId, period.StartDate, period.EndDate, period.ExcludeShortTracks);
            return tracks.Select(t => new global::Models.DeviceHistoryTrack
            {
                TrackTitle = t.TrackTitle, TrackArtist = t.TrackArtist, TrackCompositor = t.TrackCompositor,
                SongInsertType = SongInsertType.Device,
            }).ToList();
        }

        /// <summary>True when the user has a recording device whose history can be downloaded.</summary>
        public bool HasDeviceHistory() => RecordingDevices().Count > 0;

        /// <summary>True while listening on a live plan, whose listening time is counted.</summary>
        public bool IsListeningLive() => IsCapturing() && CurrentPlan() == SubscriptionType.AbbonamentoLive;

        /// <summary>Counts the listening time until listening stops.</summary>
        public Task CountListeningTimeAsync() => CountListeningAsync();

        public void DetachFromCapture()
        {
            CaptureFailed -= OnCaptureFailed;
        }

        private void OnCaptureFailed(object? sender, EventArgs e) => ListeningFailed?.Invoke(this, e);
    }
}
