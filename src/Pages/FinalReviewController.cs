using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Renrozo;
using Renrozo.Api;
using Renrozo.Common.Utils.DataAccess;
using Renrozo.Common.Utils.DataAccess.Models;
using Renrozo.Common.Utils.Lib.API;

namespace Pages
{
    /// <summary>
    /// The controller of the final review: the bordero's rows (each song once, the more complete
    /// of two copies kept), its name, the composer lookup, and saving it with its rows in the local
    /// database under the signed-in user.
    /// </summary>
    public partial class FinalReviewController : Views.ControllerBase
    {
        private EventHandler<global::Models.RowChangedEventArgs>? rowChanged;
        private EventHandler<bool>? busyChanged;
        private EventHandler? changed;
        private EventHandler? borderoLoaded;
        private bool saving;

        /// <summary>The rows changed.</summary>
        public event EventHandler? SongsChanged;

        public global::Models.RowCollection<global::Models.FinalReviewRow> Rows { get; } = new();

        public global::Pages.BorderoSession Bordero { get; private set; } = new();

        public void AddRowChangedHandler(EventHandler<global::Models.RowChangedEventArgs> handler) => rowChanged += handler;

        public void RemoveRowChangedHandler(EventHandler<global::Models.RowChangedEventArgs> handler) => rowChanged -= handler;

        public void AddBusyChangedHandler(EventHandler<bool> handler) => busyChanged += handler;

        public void RemoveBusyChangedHandler(EventHandler<bool> handler) => busyChanged -= handler;

        public void AddChangedHandler(EventHandler handler) => changed += handler;

        public void AddBorderoLoadedHandler(EventHandler handler) => borderoLoaded += handler;

        /// <summary>The detailed view (source files shown) is off: the rows show their songs.</summary>
        public bool DetailedViewOff() => false;

        /// <summary>A new bordero with its generated name.</summary>
        public void NewBordero()
        {
            Bordero = new global::Pages.BorderoSession();
            Bordero.Name = global::Pages.BorderoSession.GenerateName(Bordero.Date);
        }

        /// <summary>The songs acquired so far.</summary>
        public List<global::Models.TrackInfo> GetAcquiredSongs() => AcquiredSongs();

        /// <summary>Files are being recognised.</summary>
        public bool IsRecognizingFiles() => recognition.IsProcessing;

        /// <summary>The bordero is being saved.</summary>
        public bool IsSaving() => saving;

        /// <summary>The page is left: no more row events.</summary>
        public void Release()
        {
            rowChanged = null;
            busyChanged = null;
            changed = null;
            borderoLoaded = null;
        }

        /// <summary>Listening, if it goes on, stops with the page.</summary>
        public void StopListeningWithPage() => StopListening(true);

        /// <summary>Opens a saved bordero with its rows.</summary>
        public void OpenBordero(global::Pages.BorderoSession bordero)
        {
            Bordero = bordero;
            Rows.Clear();
            foreach (var song in bordero.Songs)
                Rows.Add(new global::Models.FinalReviewRow(song));
            borderoLoaded?.Invoke(this, EventArgs.Empty);
            SongsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Adds songs downloaded from a recording device.</summary>
        public async Task AddDeviceSongsAsync(List<global::Models.DeviceHistoryTrack> songs, global::Views.SongSource source)
        {
            foreach (var song in songs ?? new())
            {
                if (source == global::Views.SongSource.DownloadedFromDevice)
                    song.SongInsertType = SongInsertType.Device;
                await AddRowAsync(song);
            }
        }

        /// <summary>The composer of a song, as the backend's catalogue gives it; empty when unknown.</summary>
        public async Task<string> FindComposerAsync(string artist, string title, global::Views.SongSource kind)
        {
            await SignInRecognitionAsync();
            return await recognition.AddNew(artist, title, ContentKind.Brano);
        }

        /// <summary>Reports to the backend what was really played instead of a recognised row.</summary>
        public async Task<bool> ReportAsync(global::Models.TrackInfo row, string title, string artist, string composer)
        {
            await SignInRecognitionAsync();
            return await recognition.ReportTrackCorrection(row.TrackArtist, row.TrackTitle, row.TrackCompositor, artist, title, composer);
        }

        /// <summary>
        /// Adds a row; a song already there (same title and artist) is not added again, but its row
        /// takes what the new copy has and it lacks.
        /// </summary>
        public Task AddRowAsync(global::Models.TrackInfo track)
        {
            var row = new global::Models.FinalReviewRow(track);
            var twin = Rows.FirstOrDefault(r => !string.IsNullOrWhiteSpace(r.TrackTitle)
                && string.Equals(r.TrackTitle?.Trim(), track.TrackTitle?.Trim(), StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(r.TrackArtist?.Trim(), track.TrackArtist?.Trim(), StringComparison.InvariantCultureIgnoreCase));
            if (twin == null)
                Rows.Add(row);
            else if (row.IsMoreCompleteThan(twin))
            {
                twin.TrackTitle = string.IsNullOrWhiteSpace(twin.TrackTitle) ? row.TrackTitle : twin.TrackTitle;
                twin.TrackArtist = string.IsNullOrWhiteSpace(twin.TrackArtist) ? row.TrackArtist : twin.TrackArtist;
                twin.TrackCompositor = string.IsNullOrWhiteSpace(twin.TrackCompositor) ? row.TrackCompositor : twin.TrackCompositor;
                rowChanged?.Invoke(this, new global::Models.RowChangedEventArgs(twin));
            }
            SongsChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        /// <summary>An empty row inserted by hand.</summary>
        public global::Models.FinalReviewRow AddManualRow()
        {
            var row = new global::Models.FinalReviewRow(new global::Models.TrackInfo(string.Empty, string.Empty, string.Empty) { SongInsertType = SongInsertType.Manual });
            Rows.Add(row);
            SongsChanged?.Invoke(this, EventArgs.Empty);
            return row;
        }

        public void Remove(global::Models.FinalReviewRow row)
        {
            Rows.Remove(row);
            SongsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The rows that lack a title, or both artist and composer.</summary>
        public List<global::Models.FinalReviewRow> IncompleteRows() => Rows.Where(r => !r.IsValid).ToList();

        /// <summary>A row as the database keeps it (written into the given song, or a new one).</summary>
        public static SongEntity ToSong(global::Models.TrackInfo row, SongEntity? song = null)
        {
            song ??= new SongEntity();
            song.TrackTitle = row.TrackTitle;
            song.TrackArtist = row.TrackArtist;
            song.TrackCompositor = row.TrackCompositor;
            song.FileName = row.FileName;
            song.SongInsertType = row.SongInsertType;
            song.SiaeTrackString = row.SiaeTrackString;
            song.CoverImage = row.CoverImage;
            song.AppleMusicUrl = row.AppleMusicUrl;
            return song;
        }

        /// <summary>
        /// Saves the bordero with its rows under the signed-in user: a new one is added, a saved one
        /// takes the rows as they are now. False when a row is incomplete or the bordero is empty.
        /// </summary>
        public async Task<bool> SaveAsync()
        {
            if (Rows.Count == 0 || IncompleteRows().Count > 0)
                return false;
            saving = true;
            busyChanged?.Invoke(this, true);
            try
            {
                using var scope = RpcHelper.GetServiceProvider()!.CreateScope();
                await using var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
                var entity = Bordero.Id == 0 ? null : await context.Borderos.Include(b => b.SongList).FirstOrDefaultAsync(b => b.Id == Bordero.Id);
                if (entity == null)
                {
                    entity = new BorderoEntity { BorderoUser = BaseController.CurrentLoginRequest.UserId };
                    context.Borderos.Add(entity);
                }
                entity.Name = string.IsNullOrWhiteSpace(Bordero.Name) ? global::Pages.BorderoSession.GenerateName(Bordero.Date) : Bordero.Name.Trim();
                entity.LastModified = DateTime.Now;
                entity.SongsCount = Rows.Count;
                entity.SongList = Rows.Select(r => ToSong(r)).ToList();
                await context.SaveChangesAsync();
                Bordero.Id = entity.Id;
                Bordero.Name = entity.Name;
                Bordero.Songs = Rows.Cast<global::Models.TrackInfo>().ToList();
                CurrentBordero = Bordero;
                changed?.Invoke(this, EventArgs.Empty);
                return true;
            }
            finally
            {
                saving = false;
                busyChanged?.Invoke(this, false);
            }
        }
    }
}
