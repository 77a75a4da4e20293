/*
 * Keeps an album-level record in the library database together with the works that belong to it.
 * Works enter through AddWork, which merges them against the shared AllAudioFiles list, removes
 * weaker duplicates and schedules background analysis. AnalyzeWork passes a title and artist to
 * the AnalysisMethodAsync delegate and stores a fuzzy-matched result on the work. Every insert,
 * update or removal passes through Enqueue into the EditActions list, which ProcessQueueAsync
 * drains in batches to SongLibraryService and then mirrors into CachedSimilarObjects. Sync
 * replaces that cache with clones of AllAudioFiles and saves the whole object, and subclasses plug
 * into loading, preparation, renaming and author handling through the virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using BranoTro.H;

namespace BranoTro.MusicPlayer
{
    /// <summary>
    /// Base audio object with common functionality for database operations.
    /// </summary>
    public class AudioAnalysisObject : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Kind of pending database write held in EditActions; ProcessQueueAsync splits a drained
        /// batch by these values and sends inserts, then updates, then removals.
        /// </summary>
        protected enum AnalysisAction
        {
            Insert,
            Update,
            Remove
        }

        /// <summary>
        /// Signature of the lookup that AnalyzeWork calls with a title and artist; a null result
        /// leaves the work's SiaeTrackString unchanged.
        /// </summary>
        public delegate Task<WorkCallback?> Analyze(object? sender, AnalysisRequest e);

        private int _id;
        private string _title;
        private string _artist;
        private string _album;
        private string _coverImagePath;
        private DateTime _dateAdded;
        private bool _isLoadedFromDb;
        private CancellationTokenSource? _metadataCancellationTokenSource; // For metadata loading
        private CancellationTokenSource? _postAnalysisCancellationTokenSource; // For post-analysis tasks
        /// <summary>
        /// Serialises Sync and SyncNow on this instance; the default constructor leaves this and
        /// _mergeSemaphore null, and the callers then skip the wait.
        /// </summary>
        private SemaphoreSlim? _updateSemaphore;
        /// <summary>
        /// Serialises MergeWorkAsync, so duplicate selection and removal for one work finish before
        /// the next work is merged.
        /// </summary>
        private SemaphoreSlim? _mergeSemaphore;
        /// <summary>
        /// Lookup used by AnalyzeWork; BreakAnalysis sets it to null, after which no results are
        /// stored until a new delegate is assigned.
        /// </summary>
        public Analyze? AnalysisMethodAsync;
        /// <summary>
        /// Static, so one analysis runs at a time across every instance; Dispose does not dispose
        /// it.
        /// </summary>
        private static SemaphoreSlim _analSemaphore = new SemaphoreSlim(1);

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raised with the work as sender: true when AnalyzeWork starts on it, false when it
        /// finishes without cancellation.
        /// </summary>
        public event EventHandler<bool>? AnalysisStateChanged;

        // Static collection of all works in the library
        public static ObservableList<Work> AllAudioFiles { get; set; } = new();
        /// <summary>
        /// Database-side view of this object's works: ProcessQueueAsync adds clones after each
        /// successful batch, and Sync replaces it with clones of AllAudioFiles.
        /// </summary>
        private List<Work> _cachedSimilarObjects = [];
        /// <summary>
        /// Pending writes not yet sent to SongLibraryService; every change to it happens under a
        /// lock on the list itself.
        /// </summary>
        private List<KeyValuePair<AnalysisAction, Work>> EditActions = [];
        /// <summary>
        /// Static, raised with a null sender after AnalyzeWorksAsync has prepared and synced the
        /// works of any instance.
        /// </summary>
        public static event EventHandler? LibraryCompleted;

        // Queue for saving analysis results after loading
        private SemaphoreSlim _similaritySemaphore = new(1);

        // Properties
        public int Id
        {
            get => _id;
            set { _id = value; }
        }

        public string Title
        {
            get => _title;
            set { _title = value; }
        }

        public string Artist
        {
            get => _artist;
            set { _artist = value; }
        }

        public string Album
        {
            get => _album;
            set { _album = value; }
        }

        public string CoverImagePath
        {
            get => _coverImagePath;
            set { _coverImagePath = value; }
        }

        public DateTime DateAdded
        {
            get => _dateAdded;
            set { _dateAdded = value; }
        }

        public List<Work> CachedSimilarObjects
        {
            get => _cachedSimilarObjects; set
            {
                _cachedSimilarObjects = value;
            }
        }
        public int CachedSimilarObjectsCount => CachedSimilarObjects.Count;

        public bool IsLoadedFromDb
        {
            get => _isLoadedFromDb;
            set { _isLoadedFromDb = value; }
        }

        // Default constructor
        public AudioAnalysisObject()
        {
            // A fresh, uncancelled metadata source lets AnalyzeWork proceed; BreakAnalysis cancels
            // it and InitializeMetadataCancellation replaces it.
            InitializeMetadataCancellation();
            _postAnalysisCancellationTokenSource = new CancellationTokenSource();
        }

        // Copy constructor
        protected AudioAnalysisObject(AudioAnalysisObject source)
        {
            Album = source.Album;
            Artist = source.Artist;
            Title = source.Title;
            // Only the list reference is assigned, so the copy and the source share one cache list
            // until either replaces it, as Sync does.
            CachedSimilarObjects = source.CachedSimilarObjects;
            Id = source.Id;
            CoverImagePath = source.CoverImagePath;
            InitializeMetadataCancellation();
            _postAnalysisCancellationTokenSource = new CancellationTokenSource();
            _updateSemaphore = new SemaphoreSlim(1);
            _mergeSemaphore = new SemaphoreSlim(1);

            // Fire-and-forget: the constructor returns before the cached works are bound to this
            // Id, prepared and synced, and exceptions in that task are not observed here.
            Task.Run(RefreshInBackground);
        }

        // Constructor for creating a new entry in the database
        protected AudioAnalysisObject(string album, string coverImagePath)
        {
            Album = album;
            CoverImagePath = coverImagePath;

            // Load runs to completion first, so anything it sets is in place when SaveNew inserts
            // the row.
            Load().GetAwaiter().GetResult();
            // Id becomes the value InsertAsync returns, or -1 if saving threw; Save may also
            // change Album to a numbered variant when the name is already taken.
            Id = Task.Run(SaveNew).Result;

            InitializeMetadataCancellation();
            _postAnalysisCancellationTokenSource = new CancellationTokenSource();
            _updateSemaphore = new SemaphoreSlim(1);
            _mergeSemaphore = new SemaphoreSlim(1);
        }

        // Constructor for creating from full data
        protected AudioAnalysisObject(string artist, string album, DateTime dateAdded, string coverImagePath, int id, List<Work> similarIIDs)
        {
            Artist = artist;
            Album = album;
            CoverImagePath = coverImagePath;
            DateAdded = dateAdded;
            Id = id;
            // The caller's list itself becomes the cache, without copying.
            CachedSimilarObjects = similarIIDs;

            InitializeMetadataCancellation();
            _postAnalysisCancellationTokenSource = new CancellationTokenSource();
            _updateSemaphore = new SemaphoreSlim(1);
            _mergeSemaphore = new SemaphoreSlim(1);
        }

        // Constructor for creating from existing works
        protected AudioAnalysisObject(string artist, string album, List<Work>? similarIIDs, string title)
        {
            Artist = artist;
            Album = album;
            Title = title;
            // A null list leaves the cache empty; otherwise each work is appended to this object's
            // own list, so the caller's list is not shared.
            similarIIDs?.ForEach(AddSimilarityToCache);
            InitializeMetadataCancellation();
            _postAnalysisCancellationTokenSource = new CancellationTokenSource();
            _updateSemaphore = new SemaphoreSlim(1);
            _mergeSemaphore = new SemaphoreSlim(1);
        }

        /// <summary>
        /// Prepares all cached works again and saves the result.
        /// </summary>
        public async Task Refresh()
        {
            // Same path as the copy constructor's background refresh, but the caller can await it.
            await AnalyzeWorksAsync(CachedSimilarObjects);
        }

        private async Task RefreshInBackground()
        {
            await AnalyzeWorksAsync(CachedSimilarObjects);
        }

        /// <summary>
        /// Adds a work, merging it with duplicates already in the library.
        /// </summary>
        public async Task<bool> AddWork(Work work)
        {
            try
            {
                // Empty works are rejected before any merge or database write; any exception below
                // also yields false.
                if (work.IsEmpty)
                    return false;

                await Task.Delay(50);
                // True only when the merge scheduled a database write for this work.
                return await MergeWorkAsync(work);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Cancelling the metadata source makes analyses waiting on the shared semaphore give up,
        /// makes an in-flight lookup discard its result and makes new ones return at once; analysis
        /// resumes only after InitializeMetadataCancellation and a new AnalysisMethodAsync.
        /// </summary>
        public bool BreakAnalysis()
        {
            try
            {
                _metadataCancellationTokenSource?.Cancel();
                AnalysisMethodAsync = null;

                return true;
            }
            catch
            {
                return false;
            }

        }

        public void InitializeMetadataCancellation()
        {
            // Create a new cancellation token source
            _metadataCancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Inserts or updates this object and returns the service result, or -1 when anything
        /// throws.
        /// </summary>
        private async Task<int> Save(bool update)
        {
            try
            {
                if (update)
                    return await SongLibraryService.UpdateAsync(this).ConfigureAwait(false);

                var copy = 1;
                // While the album name is taken, a counter is appended: first prefix, 1 and
                // suffix; if that name is taken too and Album contains the copy marker, four
                // characters from the last prefix are removed before prefix, 2 and suffix are
                // appended. The loop ends only when NameExistsAsync returns false.
                while (await SongLibraryService.NameExistsAsync(Album).ConfigureAwait(false))
                {
                    if (Album.Contains(Strings.CopyMarker()))
                        Album = Album.Remove(Album.LastIndexOf(Strings.CopyPrefix(), StringComparison.Ordinal), 4);

                    Album = Album + Strings.CopyPrefix() + copy.ToString() + Strings.CopySuffix();
                    copy++;
                }

                return await SongLibraryService.InsertAsync(this, true).ConfigureAwait(false);
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Refreshes the cached works and saves this object to the database.
        /// </summary>
        public async Task<bool> Sync(bool cancelPending = true)
        {
            if (_updateSemaphore != null)
                await _updateSemaphore.WaitAsync();
            var success = false;

            try
            {
                // Cancelling pending work first keeps queued batch writes from racing the full
                // save. AnalyzeWorksAsync passes false so that its own queued writes survive. Later
                // writes run under a new token.
                if (cancelPending && _postAnalysisCancellationTokenSource != null)
                {
                    await _postAnalysisCancellationTokenSource.CancelAsync();
                    _postAnalysisCancellationTokenSource = new CancellationTokenSource();
                }

                // The cache becomes clones of every entry in the shared AllAudioFiles list,
                // regardless of OwnerId, before the object is written.
                CachedSimilarObjects = AllAudioFiles.Select(c => c.Clone()).ToList();

                // The actual database operation is delegated to SongLibraryService
                await Task.Run(UpdateInLibraryAsync).ConfigureAwait(false);
                // Any failure leaves success false; the exception is swallowed and the semaphore
                // is still released below.
                success = true;
            }
            catch
            {
            }

            _updateSemaphore?.Release();
            return success;
        }

        /// <summary>
        /// Refreshes the cached works and saves this object to the database without awaiting.
        /// </summary>
        public bool SyncNow(bool cancelPending = true)
        {
            // Blocks the calling thread for up to 5000 ms on the same semaphore Sync uses.
            _updateSemaphore?.Wait(5000);
            var success = false;

            try
            {
                if (cancelPending && _postAnalysisCancellationTokenSource != null)
                {
                    _postAnalysisCancellationTokenSource.Cancel();
                    _postAnalysisCancellationTokenSource = new CancellationTokenSource();
                }

                CachedSimilarObjects = AllAudioFiles.Select(c => c.Clone()).ToList();

                // Called directly on the caller's thread, unlike Sync, which goes through
                // Task.Run.
                SongLibraryService.Sync(this);
                success = true;
            }
            catch
            {
            }

            _updateSemaphore?.Release();
            return success;
        }

        public async Task<bool> UpdateState(bool state)
        {
            try
            {
                // The hook runs before the database call; if either throws, the result is false.
                await OnStateUpdating(state);
                return await SongLibraryService.UpdateStateAsync(Id, state).ConfigureAwait(false);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Rebinds, prepares and saves a list of works, running the per-work loop on the thread
        /// pool so the caller's thread is not held for the delays.
        /// </summary>
        private async Task AnalyzeWorksAsync(List<Work> works)
        {
            await Load();
            await Task.Run(async () =>
            {
                foreach (var work in works)
                {
                    if (!work.IsValid)
                        continue;

                    // A work owned by another object becomes a new one for this object: Id 0 makes
                    // later merges and Enqueue treat it as not yet stored.
                    if (work.OwnerId != Id)
                    {
                        work.Id = 0;
                        work.OwnerId = Id;
                    }

                    await PrepareWork(work);
                    await Task.Delay(50);
                }
            });
            await Sync(false);
            // Raised after Sync(false) returns, whether or not it succeeded.
            LibraryCompleted?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Returns true when a database write was scheduled for the incoming work; the writes
        /// themselves run in background tasks.
        /// </summary>
        private async Task<bool> MergeWorkAsync(Work work)
        {
            var queued = false;
            try
            {
                if (_mergeSemaphore != null)
                    await _mergeSemaphore.WaitAsync();

                // Duplicates come from the shared library list and can include the work itself
                // when it is already there; the first match starts as the copy to keep.
                var duplicates = AllAudioFiles.Where(e => e.IsSameTrack(work)).ToList();
                if (duplicates.Count > 0)
                {
                    var kept = duplicates.First();
                    // Each other duplicate is compared with the current keeper: a same-track entry
                    // loses unless it has a TrackCompositor; otherwise the entry with a
                    // TrackArtist wins, then the one with a TrackCompositor, and if no rule
                    // applies both stay. Example: the keeper has no artist and a duplicate has
                    // one, so the keeper is removed and the duplicate becomes the keeper.
                    foreach (var duplicate in duplicates)
                    {
                        if (!ReferenceEquals(duplicate, kept) && duplicate.IsSameTrack(kept))
                        {
                            if (string.IsNullOrEmpty(duplicate.TrackCompositor))
                            {
                                await RemoveWork(duplicate);
                            }
                            else
                            {
                                await RemoveWork(kept);
                                kept = duplicate;
                            }
                        }
                        else if (string.IsNullOrEmpty(duplicate.TrackArtist) && !string.IsNullOrEmpty(kept.TrackArtist))
                        {
                            await RemoveWork(duplicate);
                        }
                        else if (!string.IsNullOrEmpty(duplicate.TrackArtist) && string.IsNullOrEmpty(kept.TrackArtist))
                        {
                            await RemoveWork(kept);
                            kept = duplicate;
                        }
                        else if (string.IsNullOrEmpty(duplicate.TrackCompositor) && !string.IsNullOrEmpty(kept.TrackCompositor))
                        {
                            await RemoveWork(duplicate);
                        }
                        else if (!string.IsNullOrEmpty(duplicate.TrackCompositor) && string.IsNullOrEmpty(kept.TrackCompositor))
                        {
                            await RemoveWork(kept);
                            kept = duplicate;
                        }
                    }

                    // Only the incoming work gets a write scheduled, and only if it survived; a
                    // work that lost to an existing entry returns false.
                    if (ReferenceEquals(work, kept))
                    {
                        // Id 0 means not yet stored: analysis runs only if no SiaeTrackString is
                        // present, then an Insert is queued.
                        if (kept.Id == 0)
                        {
                            // AnalyzeWork is async void, so it returns here at its first
                            // incomplete await and Enqueue does not wait for the analysis; the
                            // Update it queues later is folded into this pending Insert by
                            // Enqueue.
                            _ = Task.Run(() =>
                            {
                                if (string.IsNullOrEmpty(kept.SiaeTrackString))
                                    AnalyzeWork(kept);
                                Enqueue(kept, AnalysisAction.Insert);
                            });
                            queued = true;
                        }
                        else
                        {
                            // A stored work is compared by Id with its cached clone; with no
                            // cached clone nothing is queued.
                            var stored = CachedSimilarObjects.FirstOrDefault(e => e.Id == kept.Id);
                            if (stored != null)
                            {
                                if (!kept.IsSameTrack(stored) || kept.DiffersFrom(stored))
                                {
                                    // Only a change in details clears SiaeTrackString and re-runs
                                    // analysis; a differing track identity alone just queues an
                                    // Update.
                                    var changed = kept.DiffersFrom(stored);
                                    _ = Task.Run(() =>
                                    {
                                        if (changed)
                                        {
                                            kept.SiaeTrackString = null;
                                            AnalyzeWork(kept);
                                        }
                                        Enqueue(kept, AnalysisAction.Update);
                                    });
                                    queued = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A work with no duplicate is treated as new: any earlier SiaeTrackString is
                    // dropped, and the work is prepared before analysis and Insert.
                    if (!string.IsNullOrEmpty(work.SiaeTrackString))
                        work.SiaeTrackString = null;

                    await PrepareWork(work);
                    _ = Task.Run(() =>
                    {
                        // AnalyzeWork keeps a result only if the work is in AllAudioFiles by the
                        // time the lookup returns.
                        AnalyzeWork(work);
                        Enqueue(work, AnalysisAction.Insert);
                    });
                    queued = true;
                }
            }
            catch
            {
            }

            // Released outside the try, so a failed merge does not block later ones.
            _mergeSemaphore?.Release();
            return queued;
        }

        public async Task<bool> RemoveWork(Work work)
        {
            // Returns true once the hook finishes; the removal itself is queued in the background.
            await OnWorkRemoving(work);
            _ = Task.Run(() => Enqueue(work, AnalysisAction.Remove));
            return true;
        }

        public async Task<bool> Rename(string name, bool persist = true)
        {
            try
            {
                // This class changes no field from the name; a subclass applies it in OnRenaming,
                // and persist false skips the database call but still raises the change
                // notification.
                name = name.Trim();
                await OnRenaming(name);
                OnPropertyChanged(Strings.RenamedProperty());

                if (!persist)
                    return true;

                return await SongLibraryService.RenameAsync(Id, name).ConfigureAwait(false);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Looks up metadata for one work under the static semaphore, stores a matching result as
        /// JSON and queues an Update; async void, so callers cannot await it or see its exceptions.
        /// </summary>
        private async void AnalyzeWork(Work work)
        {
            if ((AnalysisMethodAsync == null && _metadataCancellationTokenSource == null) || _metadataCancellationTokenSource!.IsCancellationRequested)
                return;

            await OnAnalysisStateChanged(work, true);

            try
            {
                // The wait observes the metadata token, so cancellation while queued returns here
                // without holding the shared semaphore.
                if (_analSemaphore != null)
                    await _analSemaphore.WaitAsync(_metadataCancellationTokenSource.Token);
            }
            catch
            {
                return;
            }

            // Works lacking TrackArtist or TrackTitle skip the lookup but still hold the semaphore
            // and are queued as an Update below.
            if (AnalysisMethodAsync != null && _metadataCancellationTokenSource != null && !_metadataCancellationTokenSource.IsCancellationRequested
                && !string.IsNullOrEmpty(work.TrackArtist) && !string.IsNullOrEmpty(work.TrackTitle))
            {
                try
                {
                    var request = new AnalysisRequest(work.TrackTitle, work.TrackArtist);
                    var result = await AnalysisMethodAsync.Invoke(null, request).ConfigureAwait(false);

                    // A result counts only if analysis was not cancelled meanwhile, Performer and
                    // Titolo are non-blank and the work is still in AllAudioFiles.
                    if (_metadataCancellationTokenSource != null && !_metadataCancellationTokenSource.IsCancellationRequested && result != null
                        && !string.IsNullOrWhiteSpace(result.Performer) && !string.IsNullOrWhiteSpace(result.Titolo) && AllAudioFiles.Contains(work))
                    {
                        var names = new List<string>();

                        void AddNames(string? value)
                        {
                            // Each field may list several names; empty pieces are dropped and the
                            // rest trimmed.
                            var parts = value?.Split(Strings.NameSeparators(), StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                            if (parts == null)
                                return;

                            foreach (var name in parts)
                            {
                                names.Add(name);
                                // A name containing the joiner is also added with its part before
                                // the first space and the remainder swapped around the joiner, so
                                // either word order can match.
                                if (name.Contains(Strings.NameJoiner()))
                                {
                                    var split = name.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                                    names.Add(split[1] + Strings.NameJoiner() + split[0]);
                                }
                            }
                        }

                        AddNames(result.Artista);
                        AddNames(result.Performer);
                        AddNames(result.Compositore);
                        AddNames(result.Autore);

                        // The result is kept only if some collected name matches TrackArtist and
                        // Titolo matches TrackTitle, each with the threshold 40 passed to
                        // FuzzyMatcher.
                        if (names.Any(n => FuzzyMatcher.IsMatch(work.TrackArtist, n, 40)) && FuzzyMatcher.IsMatch(work.TrackTitle, result.Titolo, 40))
                        {
                            var siaeTrack = new SiaeTrack(result);
                            // MergeWorkAsync checks this string later to skip analysing a new work
                            // that already has one.
                            work.SiaeTrackString = JsonSerializer.Serialize(siaeTrack);

                            // Autore is reported as the author when present, otherwise
                            // Compositore.
                            if (!string.IsNullOrWhiteSpace(result.Autore))
                                await OnAuthorFound(work, result.Autore);
                            else if (!string.IsNullOrWhiteSpace(result.Compositore))
                                await OnAuthorFound(work, result.Compositore);
                        }
                    }
                }
                catch
                {
                }
            }

            // Unless cancelled, the finish signal is raised and an Update is queued whether or not
            // a match was stored.
            if (_metadataCancellationTokenSource != null && !_metadataCancellationTokenSource.IsCancellationRequested)
            {
                await OnAnalysisStateChanged(work, false);
                Enqueue(work, AnalysisAction.Update);
            }

            try
            {
                // A random 400 to 900 ms wait, still holding the shared semaphore, spaces out
                // successive lookups; cancellation ends it early.
                if (_metadataCancellationTokenSource != null && !_metadataCancellationTokenSource.IsCancellationRequested)
                    await Task.Delay(Random.Shared.Next(400, 900), _metadataCancellationTokenSource.Token);
            }
            catch
            {
            }

            _analSemaphore?.Release();
        }

        /// <summary>
        /// async void, so the Task.Run callers do not wait for the database write, and exceptions
        /// from draining are swallowed.
        /// </summary>
        private async void Enqueue(Work work, AnalysisAction action)
        {
            // Pending entries for the same work are matched by reference or, for stored works, by
            // Id. They are replaced only if one of them shares this Id, so the newest action for a
            // stored work wins; an update of a work still waiting for its insert stays that insert.
            // The list is shared by concurrent callers, so it is changed under its lock.
            lock (EditActions)
            {
                var pending = EditActions
                    .Where(e => ReferenceEquals(work, e.Value) || (work.Id != 0 && e.Value.Id == work.Id))
                    .ToArray();

                if (action == AnalysisAction.Update && pending.Any(e => e.Key == AnalysisAction.Insert))
                    action = AnalysisAction.Insert;

                // Trace: a stored work with Id 7 queued as Update twice leaves one Update; a
                // Remove queued after it replaces that Update with the Remove.
                if (pending.Any(e => e.Value.Id == work.Id))
                {
                    foreach (var item in pending)
                        EditActions.Remove(item);
                }

                EditActions.Add(new KeyValuePair<AnalysisAction, Work>(action, work));
            }

            // Every call tries to drain the queue; concurrent drains take their batches in turn
            // through _similaritySemaphore.
            if (EditActions.Any())
            {
                try
                {
                    await ProcessQueueAsync();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Sends one batch of pending writes to the service, mirrors it into the cache and repeats
        /// while entries remain.
        /// </summary>
        private async Task ProcessQueueAsync()
        {
            if (_similaritySemaphore != null)
                await _similaritySemaphore.WaitAsync();

            List<KeyValuePair<AnalysisAction, Work>> batch;
            lock (EditActions)
            {
                // Snapshot and removal happen under the list lock, so entries added meanwhile stay
                // for the next pass.
                batch = EditActions.ToList();
                EditActions.RemoveRange(0, batch.Count);
            }
            // The semaphore covers only taking the batch, so database writes from two batches can
            // overlap.
            _similaritySemaphore?.Release();

            var inserts = batch.Where(e => e.Key == AnalysisAction.Insert).Select(e => e.Value).ToList();
            var updates = batch.Where(e => e.Key == AnalysisAction.Update).Select(e => e.Value).ToList();
            var removals = batch.Where(e => e.Key == AnalysisAction.Remove).Select(e => e.Value).ToList();

            try
            {
                // Inserts, updates and removals are sent in that order under the post-analysis
                // token; if any call throws or is cancelled, the remaining calls and all cache
                // changes for this batch are skipped, and its entries have already left the queue.
                await SongLibraryService.AddWorksAsync(Id, inserts, _postAnalysisCancellationTokenSource!.Token).ConfigureAwait(false);
                await SongLibraryService.UpdateWorksAsync(updates, _postAnalysisCancellationTokenSource.Token).ConfigureAwait(false);
                await SongLibraryService.RemoveWorksAsync(removals, _postAnalysisCancellationTokenSource.Token).ConfigureAwait(false);

                // The cache holds clones, so later edits to a live work do not reach it until a
                // new Update replaces the clone by Id.
                foreach (var item in inserts)
                {
                    try
                    {
                        CachedSimilarObjects.Add(item.Clone());
                    }
                    catch
                    {
                    }
                }

                foreach (var item in updates)
                {
                    try
                    {
                        foreach (var old in CachedSimilarObjects.Where(e => e.Id == item.Id).ToList())
                            CachedSimilarObjects.Remove(old);

                        CachedSimilarObjects.Add(item.Clone());
                    }
                    catch
                    {
                    }
                }

                foreach (var item in removals)
                {
                    try
                    {
                        // Removals are matched by the list's equality for Work, while updates
                        // match by Id.
                        CachedSimilarObjects.Remove(item);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            // Entries queued while this batch was written are drained by a recursive call.
            if (EditActions.Any())
            {
                try
                {
                    await ProcessQueueAsync();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// No-op hook awaited before a work is queued, in AnalyzeWorksAsync and for new works in
        /// MergeWorkAsync.
        /// </summary>
        protected virtual Task PrepareWork(Work work)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Awaited by RemoveWork before the Remove is queued.
        /// </summary>
        protected virtual Task OnWorkRemoving(Work work)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Hook for loading data before the works are prepared.
        /// </summary>
        protected virtual Task Load()
        {
            // Awaited by AnalyzeWorksAsync and synchronously by the album constructor before
            // SaveNew.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Awaited by UpdateState before the database call.
        /// </summary>
        protected virtual Task OnStateUpdating(bool state)
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnRenaming(string name)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called from AnalyzeWork, after a match is stored, with Autore, or with Compositore when
        /// Autore is blank.
        /// </summary>
        protected virtual Task OnAuthorFound(Work work, string author)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// An override that skips the base stops AnalysisStateChanged from being raised.
        /// </summary>
        protected virtual Task OnAnalysisStateChanged(Work work, bool isAnalyzing)
        {
            AnalysisStateChanged?.Invoke(work, isAnalyzing);
            return Task.CompletedTask;
        }

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The static _analSemaphore is not disposed, since other instances share it.
        /// </summary>
        public void Dispose()
        {
            _metadataCancellationTokenSource?.Dispose();
            _postAnalysisCancellationTokenSource?.Dispose();
            _similaritySemaphore?.Dispose();
            _updateSemaphore?.Dispose();
            _mergeSemaphore?.Dispose();
        }

        /// <summary>
        /// Method-group target for Task.Run in the album constructor; always inserts.
        /// </summary>
        private Task<int> SaveNew()
        {
            return Save(false);
        }

        /// <summary>
        /// Adds a similarity to the cached list.
        /// </summary>
        private void AddSimilarityToCache(Work item)
        {
            // Appends the item itself, not a clone.
            CachedSimilarObjects.Add(item);
        }

        /// <summary>
        /// Writes the whole object through UpdateAsync; Sync runs it on the thread pool.
        /// </summary>
        private async Task<int> UpdateInLibraryAsync()
        {
            return await SongLibraryService.UpdateAsync(this);
        }
    }
}
