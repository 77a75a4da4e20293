/*
 * Sends audio samples, live clips and file tags to a backend for song recognition and reports
 * matches through events; it also handles login, token refresh, version checks and update
 * downloads. File work flows from RecognizeFiles through ProcessFilesAsync, which cuts each file
 * into sample batches in parallel and hands each item to ManageSongRecognition without awaiting
 * it. ManageSongRecognition puts items on the shared pendingItems queue and lets one caller at a
 * time drain it, using IsProcessing and processingLock. The drain tries tags first, then samples
 * one by one, and ends with OnRecognitionProgress listing the files with no result. Login stores
 * the token in idString, and ScheduleTokenRefresh arms a timer that renews it before it expires.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Renrozo.Models;
using keep_up_with_news.DataShare;
using AudioHistoryRequest = ApiModels.ReportRequest;
using AudioMetadataReader = Renrozo.Helpers.LocalTagReader;
using AudioQueueItem = Models.AudioFile;
using AudioSample = Models.AudioSample;
using AudioSampleReader = Renrozo.Core.Mashing.AudioSampler;
using JwtHelper = Renrozo.TokenUtility;
using RecognitionType = Renrozo.Api.ContentKind;
using RecognizedTrack = Models.TrackInfo;
using ScheduledTimer = Renrozo.Scheduler;
using TrackCorrectionRequest = ApiModels.TrackCorrection;
using ServerMessageResponse = ApiModels.MessageResponse;

namespace keep_up_with_news.Services;

/// <summary>
/// Servizio di monitoraggio desktop
/// </summary>
public class DesktopMonitoringService : IDisposable
{
    /// <summary>
    /// Raised for each accepted match from live audio, file tags, file samples and mix samples; mix
    /// matches arrive only after the double-match check in ManageSongRecognition.
    /// </summary>
    public event EventHandler<SongRecognizedEventArgs> OnMobileSongSeenRecognized;
    public event EventHandler<RecognitionProgressEventArgs> OnRecognitionProgress;
    /// <summary>
    /// Raised once for each queued item as recognizeItem starts on it.
    /// </summary>
    public event EventHandler OnSongRecognitionRetryStart;
    /// <summary>
    /// Raised only by RecognizeLiveAudio, after the clip passes the length and silence checks and
    /// before the backend call.
    /// </summary>
    public event EventHandler OnSongRecognitionRetryEnd;
    public event EventHandler OnIamPollingMobileStart;
    public event EventHandler<VersionInfo> OnNewVersionAvailable;
    public event EventHandler<string> OnMusicBrainzPromptRequested;
    /// <summary>
    /// Raised through OnRecognitionInfiniteRequested when a backend call loses its race against
    /// RequestTimeout, and on each failed token refresh.
    /// </summary>
    public event EventHandler OnRecognitionInfinite;
    /// <summary>
    /// Raised only when HandleTokenRefresh has used up its five refresh attempts and its five login
    /// attempts.
    /// </summary>
    public event EventHandler OnProcessingTimeout;
    public event EventHandler OnCriticalProcessingError;
    public event EventHandler OnNoSampleAudio;
    public event EventHandler<ActionLogEventArgs> ActionLogRequested;
    public event EventHandler<int> OnInventoryProcessingProgress;
    public event EventHandler<string> OnPhaseChanged;
    /// <summary>
    /// Raised only by NumberHaveOrdersLeft, on a timeout and on any answer other than a parsable
    /// true.
    /// </summary>
    public event EventHandler ForceStopTimeout;
    public event EventHandler OnPollingFailureDetected;

    public const string NoResult = "NO_RESULT";

    /// <summary>
    /// The delay in milliseconds that each awaited backend call races against: 300000 ms is five
    /// minutes. When the delay wins, the backend task is not cancelled and keeps running
    /// unobserved.
    /// </summary>
    protected const int RequestTimeout = 300000;

    /// <summary>
    /// Static, so every instance shares one client: each constructor adds its own handlers to it,
    /// and Dispose disposes it for all instances.
    /// </summary>
    protected static readonly BackendClient backendClient = new BackendClient();

    /// <summary>
    /// The raw token from the last login or refresh; it stays null until then, so JwtString is only
    /// the bearer prefix before any login.
    /// </summary>
    private string idString;

    /// <summary>
    /// Set from the token by ScheduleTokenRefresh; DateTime.MinValue there means the token is
    /// treated as invalid.
    /// </summary>
    private DateTime tokenExpiration;

    /// <summary>
    /// CancellationTokenSource exposes no disposed state, so this flag records it: CancelCapturing
    /// skips Cancel when it is set, and RecognizeFiles builds a new source.
    /// </summary>
    private bool ctsDisposed;

    /// <summary>
    /// When false, HandleTokenRefresh makes no refresh or login calls and only schedules itself
    /// again.
    /// </summary>
    private bool processAudioBuffers = true;

    /// <summary>
    /// Shared between every ManageSongRecognition call, which enqueue, and the single drain loop,
    /// which dequeues in batches.
    /// </summary>
    private ConcurrentQueue<AudioQueueItem> pendingItems = new();

    /// <summary>
    /// One permit that admits the first caller into a drain; that caller then floods it with
    /// permits so the other waiters wake, and the semaphore is replaced when the drain ends.
    /// </summary>
    private SemaphoreSlim processingLock = new(1);

    /// <summary>
    /// Two permits: at most two RecognizeFiles calls split files at the same time.
    /// </summary>
    private SemaphoreSlim captureSemaphore = new(2);

    /// <summary>
    /// Two permits: at most two tag reads with composer lookups run at once across all drain
    /// workers.
    /// </summary>
    private SemaphoreSlim metadataSemaphore = new(2);

    /// <summary>
    /// Counts mix-sample matches for each title and artist key, ignoring case; cleared at the start
    /// and end of each drain so that requireDoubleMatch counts only within one pass.
    /// </summary>
    private readonly ConcurrentDictionary<string, int> mixTrackCounts = new(StringComparer.InvariantCultureIgnoreCase);

    private int maxDegreeOfParallelism = 1;

    /// <summary>
    /// True while a drain runs; it decides whether a new ManageSongRecognition call starts a drain
    /// or just leaves its item queued.
    /// </summary>
    public bool IsProcessing { get; set; }

    private string ApiBaseWithSlash => AppGlobals.Strings.ApiBaseWithSlash();

    private string ApiBaseWithoutSlash => AppGlobals.Strings.ApiBaseWithoutSlash();

    public string IdString => idString;

    protected string JwtString => AppGlobals.Strings.BearerPrefix() + idString;

    /// <summary>
    /// Replaced by RecognizeFiles when it is missing, cancelled or disposed; ProcessFilesAsync, the
    /// drain loop and CancelCapturing all read this same instance.
    /// </summary>
    public CancellationTokenSource CancellationTokenSource { get; private set; }

    public DesktopMonitoringService()
    {
        CancellationTokenSource = new CancellationTokenSource();

        backendClient.OnNoSampleAudio += OnBackendNoSampleAudio;
        backendClient.ActionLogRequested += OnBackendActionLogRequested;

        // Leaves one core free, capped at four: 8 cores give 4, 4 cores give 3, 2 cores give 1,
        // and a single core keeps the default of 1.
        if (Environment.ProcessorCount > 4)
        {
            maxDegreeOfParallelism = 4;
        }
        else if (Environment.ProcessorCount > 1)
        {
            maxDegreeOfParallelism = Environment.ProcessorCount - 1;
        }
    }

    public void SetProcessAudioBuffers(bool value)
    {
        // Read by HandleTokenRefresh each time the refresh timer fires; it pauses token renewal
        // while it is false.
        processAudioBuffers = value;
    }

    private void OnBackendNoSampleAudio(object sender, EventArgs e)
    {
        OnNoSampleAudio?.Invoke(sender, e);
    }

    private void OnBackendActionLogRequested(object sender, ActionLogEventArgs e)
    {
        ActionLogRequested?.Invoke(sender, e);
    }

    /// <summary>
    /// Returns true only if the backend answers within RequestTimeout with text that bool.TryParse
    /// reads as true; an empty, unparsable or late answer gives false.
    /// </summary>
    public async Task<bool> CheckMobileNotAssociatedMessage(MobileNotAssociatedInfo info)
    {
        MobileNotAssociatedRequest request = new MobileNotAssociatedRequest(info);
        Task<string> call = backendClient.CheckMobileNotAssociatedMessage(request, JwtString);
        if (await Task.WhenAny(call, Task.Delay(RequestTimeout)) == call)
        {
            // The call has completed here, so Result does not block; if the call faulted, Result
            // throws an AggregateException to the caller.
            string response = call.Result;
            if (string.IsNullOrEmpty(response))
            {
                return false;
            }
            if (!bool.TryParse(response, out bool result))
            {
                return false;
            }
            return result;
        }
        return false;
    }

    public async Task<bool> IamPollingMobileNumbers(PollingMobileNumbersRequest request, string deviceId)
    {
        // Same race and parse rules as CheckMobileNotAssociatedMessage: anything but a timely,
        // parsable true yields false.
        Task<string> call = backendClient.IamPollingMobileNumbers(request, deviceId, JwtString);
        if (await Task.WhenAny(call, Task.Delay(RequestTimeout)) == call)
        {
            string response = call.Result;
            if (string.IsNullOrEmpty(response))
            {
                return false;
            }
            if (!bool.TryParse(response, out bool result))
            {
                return false;
            }
            return result;
        }
        return false;
    }

    public async Task<bool> NumberHaveOrdersLeft(string number, string deviceId)
    {
        Task<string> call = backendClient.NumberHaveOrdersLeft(number, deviceId, JwtString);
        if (await Task.WhenAny(call, Task.Delay(RequestTimeout)) == call)
        {
            string response = call.Result;
            // The OR chain stops at the first failure, so result is read only after TryParse
            // succeeds; an empty, unparsable or false answer all stop the caller.
            if (string.IsNullOrEmpty(response) || !bool.TryParse(response, out bool result) || !result)
            {
                ForceStopTimeout?.Invoke(null, EventArgs.Empty);
                return false;
            }
            return true;
        }
        ForceStopTimeout?.Invoke(null, EventArgs.Empty);
        return false;
    }

    public async Task CheckBackendVersion(string version)
    {
        // Awaited directly, with no race against RequestTimeout, so this can wait as long as the
        // client call takes.
        await backendClient.CheckBackendVersion(version, JwtString);
    }

    public async Task<bool> LoginAuthenticationCredentials(LoginCredentials credentials, string deviceId)
    {
        Task<string> call = backendClient.LoginAuthenticationCredentials(credentials, JwtString, deviceId);
        if (await Task.WhenAny(call, Task.Delay(RequestTimeout)) == call)
        {
            string response = call.Result;
            if (string.IsNullOrEmpty(response))
            {
                return false;
            }
            if (!bool.TryParse(response, out bool result))
            {
                return false;
            }
            return result;
        }
        return false;
    }

    /// <summary>
    /// async void, so callers cannot await it or see its exceptions; the end of recognition is
    /// reported through OnRecognitionProgress. A source that was cancelled or disposed earlier is
    /// replaced so that a new run can start after a cancel.
    /// </summary>
    public async void RecognizeFiles(List<string> filePaths, bool useMetadata, bool skipComposerLookup, bool requireDoubleMatch)
    {
        if (CancellationTokenSource == null || CancellationTokenSource.IsCancellationRequested || ctsDisposed)
        {
            // Cleared before the new source is made, so CancelCapturing can cancel it again.
            ctsDisposed = false;
            CancellationTokenSource = new CancellationTokenSource();
        }
        try
        {
            try
            {
                // The permit is released on both the success path and the catch path; any
                // exception from ProcessFilesAsync is swallowed here.
                await captureSemaphore.WaitAsync();
                await ProcessFilesAsync(filePaths, useMetadata, skipComposerLookup, requireDoubleMatch);
                captureSemaphore.Release();
            }
            catch
            {
                captureSemaphore.Release();
            }
        }
        finally
        {
            // The source is disposed only when no recognition is draining or queued, because
            // ManageSongRecognition still reads it after this method returns.
            if (!IsProcessing && pendingItems.IsEmpty)
            {
                try
                {
                    CancellationTokenSource.Dispose();
                }
                catch
                {
                }
                ctsDisposed = true;
            }
        }
    }

    /// <summary>
    /// Returns once every file has been split and its items handed off; because
    /// ManageSongRecognition is async void, recognition is usually still running after this
    /// returns.
    /// </summary>
    private async Task ProcessFilesAsync(List<string> filePaths, bool useMetadata, bool skipComposerLookup, bool requireDoubleMatch)
    {
        if (CancellationTokenSource.IsCancellationRequested)
        {
            return;
        }
        ParallelOptions options = new ParallelOptions
        {
            MaxDegreeOfParallelism = maxDegreeOfParallelism,
            CancellationToken = CancellationTokenSource.Token
        };
        try
        {
            // With the cancelled token, ForEachAsync stops starting new files and throws
            // OperationCanceledException, which the empty catch below absorbs.
            await Parallel.ForEachAsync(filePaths, options, async (filePath, token) =>
            {
                if (CancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }
                // A length of -1 marks a file that could not be read; such files and files shorter
                // than AudioSettings.MinimumSampleLength are skipped and never reach the
                // unrecognized list.
                int sampleLength = AudioSampleReader.GetDuration(filePath);
                if (sampleLength != -1 && sampleLength >= AudioSettings.MinimumSampleLength)
                {
                    try
                    {
                        AudioSampleReader reader = new AudioSampleReader();
                        await foreach (List<AudioQueueItem> batch in reader.GetSamplesAsync(filePath, sampleLength).WithCancellation(token))
                        {
                            try
                            {
                                foreach (AudioQueueItem item in batch)
                                {
                                    // Not awaited: every item is queued at once, and only one of
                                    // these calls goes on to drain the queue.
                                    ManageSongRecognition(item, options, useMetadata, skipComposerLookup, requireDoubleMatch);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // Runs after every file, skipped or not, and ignores the cancellation token.
                await Task.Delay(100);
            });
        }
        catch
        {
        }
        // With more than one file and no drain active, an empty progress report is sent so that
        // listeners still get an end signal.
        if (!IsProcessing && filePaths != null && filePaths.Count > 1)
        {
            RecognitionProgressEventArgs progress = new RecognitionProgressEventArgs
            {
                UnrecognizedFiles = new List<string>()
            };
            OnRecognitionProgress?.Invoke(null, progress);
        }
    }

    /// <summary>
    /// Rejects clips that are unreadable, too short or silent before any backend call and returns
    /// the no-result value for them.
    /// </summary>
    public async Task<string> RecognizeLiveAudio(byte[] audio)
    {
        int sampleLength = AudioSampleReader.GetDuration(audio);
        if (sampleLength == -1 || sampleLength < AudioSettings.MinimumSampleLength || AudioSampleReader.IsSilent(audio))
        {
            return AppGlobals.Strings.NoResultValue();
        }
        OnSongRecognitionRetryEnd?.Invoke(null, EventArgs.Empty);
        try
        {
            AudioSample sample = new AudioSample { Audio = audio };
            // Live results always raise OnMobileSongSeenRecognized; the returned raw response is
            // the JSON track list, or the no-result value.
            return await HandleRecognizePlayingMusic(sample, JwtString, RecognitionType.Live, RecognitionSource.Live, null, true);
        }
        catch
        {
            return AppGlobals.Strings.NoResultValue();
        }
    }

    /// <summary>
    /// Sorts the backend reply: empty or no-result gives no result. The slash form of the API base
    /// raises the polling event and then goes on like any other reply. The form without the slash
    /// raises OnCriticalProcessingError. Anything else is read as a JSON track list, and the first
    /// non-empty track makes the whole raw reply the result.
    /// </summary>
    private async Task<string> HandleRecognizePlayingMusic(AudioSample sample, string jwt, RecognitionType type, RecognitionSource source, string fileName = null, bool raiseEvent = true)
    {
        Task<string> call = backendClient.RecognizeSample(sample, jwt, type);
        if (await Task.WhenAny(call, Task.Delay(RequestTimeout)) == call)
        {
            string response = call.Result;
            if (!string.IsNullOrEmpty(response) && !response.Equals(AppGlobals.Strings.NoResultValue(), StringComparison.InvariantCultureIgnoreCase))
            {
                // The slash form differs from the form without it, so after this event it still
                // goes through the deserialization step below.
                if (response.Equals(ApiBaseWithSlash, StringComparison.InvariantCultureIgnoreCase))
                {
                    OnIamPollingMobileStart?.Invoke(null, EventArgs.Empty);
                }
                if (!response.Equals(ApiBaseWithoutSlash, StringComparison.InvariantCultureIgnoreCase))
                {
                    List<RecognizedTrack> tracks;
                    try
                    {
                        tracks = JsonSerializer.Deserialize<List<RecognizedTrack>>(response, new JsonSerializerOptions
                        {
                            PropertyNameCaseInsensitive = true
                        });
                    }
                    catch
                    {
                        // A reply that is not a track list becomes an empty list, so the method
                        // falls through to the no-result value.
                        tracks = new List<RecognizedTrack>();
                    }
                    foreach (RecognizedTrack track in tracks)
                    {
                        SongRecognizedEventArgs args = new SongRecognizedEventArgs(track.TrackTitle, track.TrackArtist, track.TrackCompositor, type, source, fileName);
                        // Tracks whose fields make the event args empty are passed over; only the
                        // first usable track raises the event.
                        if (!args.IsEmpty)
                        {
                            if (raiseEvent)
                            {
                                OnMobileSongSeenRecognized?.Invoke(null, args);
                            }
                            // The raw JSON is returned, not the track, because
                            // ManageSongRecognition parses it again for mix items.
                            return response;
                        }
                    }
                    return AppGlobals.Strings.NoResultValue();
                }
                // Reached only when the reply equals the API base without the slash, as the branch
                // above takes every other reply.
                if (response.Equals(ApiBaseWithoutSlash, StringComparison.InvariantCultureIgnoreCase))
                {
                    OnCriticalProcessingError?.Invoke(null, EventArgs.Empty);
                }
            }
            return AppGlobals.Strings.NoResultValue();
        }
        // On a timeout the backend call is left running, and the no-result value is returned.
        OnRecognitionInfiniteRequested();
        return AppGlobals.Strings.NoResultValue();
    }

    /// <summary>
    /// Recognition fails unless there is a title plus either an artist or a composer. Every path,
    /// a failed read or lookup too, releases the semaphore so the two slots are not lost.
    /// </summary>
    private async Task<string> RecognizeFromMetadata(string filePath, string fileName, bool skipComposerLookup)
    {
        // Checked for null because Dispose sets the semaphore to null; after disposal, reads
        // proceed without the limit.
        if (metadataSemaphore != null)
        {
            await metadataSemaphore.WaitAsync();
        }
        try
        {
            RecognitionType type = RecognitionType.Metadata;
            string artist = AudioMetadataReader.GetArtist(filePath, false);
            string title = AudioMetadataReader.GetTitle(filePath, false);
            string composer = AudioMetadataReader.GetComposer(filePath);
            // && binds tighter than ||, so this rejects a missing title, or a missing artist
            // together with a missing composer; a title with only a composer, for example, passes.
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(artist) && string.IsNullOrEmpty(composer))
            {
                return AppGlobals.Strings.NoResultValue();
            }
            // A missing composer is fetched from the backend unless the caller opts out; the type
            // becomes Brano, and AddNew may still return an empty composer, which is kept.
            if (string.IsNullOrEmpty(composer) && !skipComposerLookup)
            {
                type = RecognitionType.Brano;
                composer = await AddNew(artist, title, type);
            }
            SongRecognizedEventArgs args = new SongRecognizedEventArgs(title, artist, composer, type, RecognitionSource.File, fileName);
            OnMobileSongSeenRecognized?.Invoke(null, args);
            // Callers only compare this joined string against the no-result value; its content is
            // not parsed again.
            return artist + AppGlobals.Strings.FieldSeparator() + title + AppGlobals.Strings.FieldSeparator() + composer;
        }
        finally
        {
            metadataSemaphore?.Release();
        }
    }

    /// <summary>
    /// No timeout race; the reply is read as a ComposerResponse, and a null reply or any
    /// deserialization error gives an empty string.
    /// </summary>
    public async Task<string> AddNew(string artist, string title, RecognitionType type)
    {
        string response = await backendClient.AddNew(artist, title, type, JwtString);
        try
        {
            ComposerResponse composer = JsonSerializer.Deserialize<ComposerResponse>(response, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });
            if (composer != null)
            {
                return composer.TrackCompositor;
            }
        }
        catch
        {
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns an empty list when the reply is null or not valid JSON, so callers never receive
    /// null.
    /// </summary>
    public async Task<List<RecognizedTrack>> GetAudioOfCurrentHour(string deviceId, DateTime startDate, DateTime endDate, bool excludeShortTracks)
    {
        AudioHistoryRequest request = new AudioHistoryRequest
        {
            DeviceId = deviceId,
            StartDate = startDate,
            EndDate = endDate,
            ExcludeShortTracks = excludeShortTracks
        };
        string response = await backendClient.GetAudioOfCurrentHour(request, JwtString);
        try
        {
            List<RecognizedTrack> tracks = JsonSerializer.Deserialize<List<RecognizedTrack>>(response, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });
            if (tracks != null)
            {
                return tracks;
            }
        }
        catch
        {
        }
        return new List<RecognizedTrack>();
    }

    /// <summary>
    /// True only when the reply deserializes and its Result field is true; a missing body or a
    /// parse error gives false.
    /// </summary>
    public async Task<bool> ReportTrackCorrection(string recognizedArtist, string recognizedTitle, string recognizedComposer, string reportedArtist, string reportedTitle, string reportedComposer)
    {
        TrackCorrectionRequest request = new TrackCorrectionRequest
        {
            RecognizedTrackArtist = recognizedArtist,
            RecognizedTrackTitle = recognizedTitle,
            RecognizedTrackComposer = recognizedComposer,
            ReportedTrackArtist = reportedArtist,
            ReportedTrackTitle = reportedTitle,
            ReportedTrackComposer = reportedComposer
        };
        string response = await backendClient.ReportTrackCorrection(request, JwtString);
        try
        {
            return JsonSerializer.Deserialize<BooleanResultResponse>(response, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            })?.Result ?? false;
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Cancels the shared source, which the drain loop checks after each batch; IsProcessing is
    /// cleared at once, without waiting for the running batch to finish.
    /// </summary>
    public void CancelCapturing()
    {
        try
        {
            if (CancellationTokenSource != null && !ctsDisposed)
            {
                CancellationTokenSource.Cancel();
            }
        }
        catch
        {
        }
        IsProcessing = false;
    }

    /// <summary>
    /// Called many times at once, once for each sample item; each call enqueues its item, and only
    /// the call that claims IsProcessing drains the queue for all of them.
    /// </summary>
    private async void ManageSongRecognition(AudioQueueItem item, ParallelOptions options, bool useMetadata, bool skipComposerLookup, bool requireDoubleMatch)
    {
        if (item?.AudioSamples == null || !item.AudioSamples.Any())
        {
            return;
        }
        pendingItems?.Enqueue(item);
        // After its own enqueue a lone item waits 200 ms so that items from the same batch can
        // join before a drain starts; with two or more queued it goes on at once.
        if (pendingItems != null && pendingItems.Count < 2)
        {
            await Task.Delay(200);
        }
        if (!IsProcessing)
        {
            try
            {
                // Null once Dispose has run; the caller then goes straight to the IsProcessing
                // check below.
                if (processingLock != null)
                {
                    await processingLock.WaitAsync();
                }
            }
            catch
            {
            }
        }
        // A drain is already running; this item is already in the queue and will be picked up by
        // it.
        if (IsProcessing)
        {
            return;
        }
        // Claims the drain and starts a fresh double-match count for this pass.
        IsProcessing = true;
        mixTrackCounts.Clear();
        try
        {
            if (processingLock != null && processingLock.CurrentCount < 1)
            {
                // Releasing the maximum wakes every caller still waiting above; each then sees
                // IsProcessing true and returns. This flooded semaphore is disposed and replaced
                // at the end of the drain.
                processingLock?.Release(int.MaxValue);
            }
        }
        catch
        {
        }
        // Shared by the parallel recognizeItem workers, so it is locked on every write.
        List<string> unrecognizedFiles = new List<string>();
        // Recognizes one item: tags first for items not from a mix when useMetadata is set, then
        // its samples in order until one returns a track. Mix items go through the double-match
        // count, and failures from items not from a mix are recorded for the final report.
        Func<AudioQueueItem, CancellationToken, ValueTask> recognizeItem = async (queued, token) =>
        {
            if (queued?.AudioSamples == null || !queued.AudioSamples.Any())
            {
                return;
            }
            IsProcessing = true;
            OnSongRecognitionRetryStart?.Invoke(null, EventArgs.Empty);
            string result = AppGlobals.Strings.NoResultValue();
            if (useMetadata && !queued.IsFromMix)
            {
                try
                {
                    result = await RecognizeFromMetadata(queued.FilePath, queued.FileName, skipComposerLookup);
                }
                catch
                {
                    result = AppGlobals.Strings.NoResultValue();
                }
            }
            // Samples are tried when tags are not used or gave no result; with useMetadata off the
            // tag branch above never runs.
            if (!useMetadata || string.Equals(result, AppGlobals.Strings.NoResultValue(), StringComparison.InvariantCultureIgnoreCase))
            {
                foreach (AudioSample sample in queued.AudioSamples)
                {
                    try
                    {
                        RecognitionType type = queued.IsFromMix ? RecognitionType.MixSample : RecognitionType.FileSample;
                        // Mix samples pass raiseEvent false, so their matches fire events only
                        // through the double-match step below.
                        result = await HandleRecognizePlayingMusic(sample, JwtString, type, RecognitionSource.File, queued.FileName, !queued.IsFromMix);
                    }
                    catch
                    {
                        result = AppGlobals.Strings.NoResultValue();
                    }
                    if (!string.Equals(result, AppGlobals.Strings.NoResultValue(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        break;
                    }
                }
            }
            if (queued.IsFromMix && !string.Equals(result, AppGlobals.Strings.NoResultValue(), StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    List<RecognizedTrack> tracks = JsonSerializer.Deserialize<List<RecognizedTrack>>(result, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });
                    // Takes the first track with a title plus either an artist or a composer, the
                    // same rule as the tag path.
                    RecognizedTrack track = tracks?.FirstOrDefault(t => !string.IsNullOrEmpty(t.TrackTitle) && (!string.IsNullOrEmpty(t.TrackArtist) || !string.IsNullOrEmpty(t.TrackCompositor)));
                    if (track != null)
                    {
                        string key = track.TrackTitle + AppGlobals.Strings.TrackKeySeparator() + track.TrackArtist;
                        // AddOrUpdate returns the new count. With requireDoubleMatch, the first
                        // sample of a mix matching a song gives 1 and no event, the second gives 2
                        // and fires the event, and a third gives 3 and fires again.
                        int count = mixTrackCounts.AddOrUpdate(key, 1, (_, current) => current + 1);
                        if (!requireDoubleMatch || count >= 2)
                        {
                            SongRecognizedEventArgs args = new SongRecognizedEventArgs(track.TrackTitle, track.TrackArtist, track.TrackCompositor, RecognitionType.Brano, RecognitionSource.File, queued.FileName);
                            OnMobileSongSeenRecognized?.Invoke(null, args);
                        }
                    }
                }
                catch
                {
                }
            }
            if (result.Equals(AppGlobals.Strings.NoResultValue(), StringComparison.InvariantCultureIgnoreCase) && !queued.IsFromMix)
            {
                lock (unrecognizedFiles)
                {
                    // Keeps each path once, compared ordinally, since one file yields several
                    // queued items.
                    if (!unrecognizedFiles.Any(path => string.Equals(path, queued.FilePath)))
                    {
                        unrecognizedFiles.Add(queued.FilePath);
                    }
                }
            }
            // Uses the ForEachAsync token, so a cancel ends this pause with an exception that the
            // catch around the batch absorbs.
            await Task.Delay(50, token);
        };
        try
        {
            // Keeps draining while items keep arriving: with 7 queued and parallelism 3, the
            // batches are 3, 3 and 1, plus any items that arrive meanwhile.
            while (pendingItems != null && pendingItems.Count > 0)
            {
                List<AudioQueueItem> batch = new List<AudioQueueItem>();
                int batchSize = pendingItems.Count < options.MaxDegreeOfParallelism ? pendingItems.Count : options.MaxDegreeOfParallelism;
                try
                {
                    if (useMetadata)
                    {
                        // When tags are read, each batch is preceded by a random pause of 400 to
                        // 799 ms, as Next excludes its upper bound.
                        await Task.Delay(Random.Shared.Next(400, 800));
                    }
                    // Dequeues up to batchSize items in parallel; a TryDequeue that finds the
                    // queue empty just adds nothing, and the lock guards the plain list.
                    Parallel.For(0, batchSize, options, _ =>
                    {
                        try
                        {
                            pendingItems.TryDequeue(out AudioQueueItem next);
                            if (next != null)
                            {
                                lock (batch)
                                {
                                    batch.Add(next);
                                }
                            }
                        }
                        catch
                        {
                        }
                    });
                    // Shares the options and its cancellation token, so a cancel stops new items
                    // from starting within the batch.
                    await Parallel.ForEachAsync(batch, options, recognizeItem);
                }
                catch
                {
                }
                // On cancel, queued items are dropped so the loop ends instead of working through
                // them.
                if (CancellationTokenSource != null && CancellationTokenSource.IsCancellationRequested)
                {
                    pendingItems?.Clear();
                    break;
                }
            }
        }
        catch
        {
        }
        // IsProcessing stays true through this pause, so items arriving now are only queued; the
        // check at the end picks them up.
        await Task.Delay(Random.Shared.Next(400, 800));
        IsProcessing = false;
        if (CancellationTokenSource != null && CancellationTokenSource.IsCancellationRequested)
        {
            // After a cancel the report goes out with an empty list, as the remaining files were
            // never tried.
            unrecognizedFiles.Clear();
        }
        RecognitionProgressEventArgs progress = new RecognitionProgressEventArgs
        {
            UnrecognizedFiles = unrecognizedFiles
        };
        OnRecognitionProgress?.Invoke(null, progress);
        mixTrackCounts.Clear();
        try
        {
            processingLock?.Dispose();
        }
        catch
        {
        }
        // A fresh single-permit semaphore undoes the flood of permits at the start of this drain,
        // so the next pass is gated again.
        processingLock = new SemaphoreSlim(1);
        // Items queued while this drain wound down are drained by another pass.
        if (pendingItems != null && pendingItems.TryDequeue(out AudioQueueItem next))
        {
            // Passes on this call's options and flags, so the next pass keeps the same token,
            // parallelism and recognition settings.
            ManageSongRecognition(next, options, useMetadata, skipComposerLookup, requireDoubleMatch);
        }
    }

    /// <summary>
    /// Sent without a bearer token. A reply holding a token schedules its refresh; the raw reply is
    /// returned in every case, and HandleTokenRefresh counts anything other than the no-result
    /// value as a successful login.
    /// </summary>
    public async Task<string> Login(string username, string password)
    {
        Task<string> call = backendClient.Login(username, password);
        if (await Task.WhenAny(call, Task.Delay(RequestTimeout)) == call)
        {
            string response = call.Result;
            if (string.IsNullOrEmpty(response))
            {
                return AppGlobals.Strings.NoResultValue();
            }
            try
            {
                string jwt = BackendJwtFromString(response);
                if (!string.IsNullOrEmpty(jwt))
                {
                    await ScheduleTokenRefresh(username, password, jwt);
                }
                else if (response.Equals(AppGlobals.Strings.PollingFailureResponse(), StringComparison.InvariantCultureIgnoreCase))
                {
                    OnPollingFailureDetected?.Invoke(null, EventArgs.Empty);
                }
                return response;
            }
            catch
            {
                return AppGlobals.Strings.NoResultValue();
            }
        }
        OnRecognitionInfiniteRequested();
        return AppGlobals.Strings.NoResultValue();
    }

    /// <summary>
    /// Returns the raw reply as given, or the no-result value when it is empty or late.
    /// </summary>
    public async Task<string> GetAllLanguages(string languageCode)
    {
        Task<string> call = backendClient.GetAllLanguages(languageCode, JwtString);
        if (await Task.WhenAny(call, Task.Delay(RequestTimeout)) == call)
        {
            string response = call.Result;
            if (string.IsNullOrEmpty(response))
            {
                return AppGlobals.Strings.NoResultValue();
            }
            return response;
        }
        OnRecognitionInfiniteRequested();
        return AppGlobals.Strings.NoResultValue();
    }

    public async Task<string> GetLatestBackendVersion(string version)
    {
        Task<string> call = backendClient.GetLatestBackendVersion(version, JwtString);
        if (await Task.WhenAny(call, Task.Delay(RequestTimeout)) == call)
        {
            string response = call.Result;
            if (string.IsNullOrEmpty(response))
            {
                return AppGlobals.Strings.NoResultValue();
            }
            return response;
        }
        OnRecognitionInfiniteRequested();
        return AppGlobals.Strings.NoResultValue();
    }

    /// <summary>
    /// Reads a message object; a non-empty message is raised through OnMusicBrainzPromptRequested
    /// and returned, a null object gives the no-result value, and a reply that is not valid JSON is
    /// returned raw.
    /// </summary>
    public async Task<string> ActiveDevicesCounter()
    {
        Task<string> call = backendClient.ActiveDevicesCounter();
        if (await Task.WhenAny(call, Task.Delay(RequestTimeout)) == call)
        {
            string response = call.Result;
            if (string.IsNullOrEmpty(response))
            {
                return AppGlobals.Strings.NoResultValue();
            }
            try
            {
                ServerMessageResponse serverMessage = JsonSerializer.Deserialize<ServerMessageResponse>(response, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
                if (serverMessage == null)
                {
                    return AppGlobals.Strings.NoResultValue();
                }
                string message = serverMessage.Message;
                if (!string.IsNullOrEmpty(message))
                {
                    OnMusicBrainzPromptRequested?.Invoke(null, message);
                }
                // May be null or empty when the object has no message, unlike the no-result value
                // used on the other failure paths.
                return message;
            }
            catch
            {
            }
            return response;
        }
        OnRecognitionInfiniteRequested();
        return AppGlobals.Strings.NoResultValue();
    }

    /// <summary>
    /// Returns an empty string for a null object or invalid JSON; a missing JwtToken comes back as
    /// whatever the property holds, so callers test with IsNullOrEmpty.
    /// </summary>
    private string BackendJwtFromString(string json)
    {
        try
        {
            JwtResponse response = JsonSerializer.Deserialize<JwtResponse>(json, new JsonSerializerOptions()
            {
                PropertyNameCaseInsensitive = true
            });
            if (response == null)
            {
                return string.Empty;
            }
            return response.JwtToken;
        }
        catch
        {
        }
        return string.Empty;
    }

    /// <summary>
    /// The timer callback. It clears its own schedule first so that only one refresh timer exists,
    /// and each success re-arms it through ScheduleTokenRefresh. In the worst case it makes five
    /// refresh and then five login attempts, with a 5-second pause after each failure, so 50
    /// seconds of waiting plus the calls themselves.
    /// </summary>
    private async void HandleTokenRefresh(string username, string password)
    {
        await ClearTokenRefreshSchedule();
        if (!processAudioBuffers)
        {
            // While buffer processing is off, it makes no backend calls and only re-arms itself
            // under the same timer key.
            await ScheduledTimer.Schedule(5d, 60d, () => HandleTokenRefresh(username, password), AppGlobals.Strings.TokenRefreshTimerKey());
            return;
        }
        bool refreshed = false;
        int refreshAttempts = 0;
        while (!refreshed && refreshAttempts < 5)
        {
            refreshAttempts++;
            refreshed = await RefreshToken(username, password);
            if (!refreshed)
            {
                await Task.Delay(5000);
            }
        }
        if (refreshed)
        {
            return;
        }
        bool loggedIn = false;
        int loginAttempts = 0;
        while (!loggedIn && loginAttempts < 5)
        {
            loginAttempts++;
            string result = await Login(username, password);
            loggedIn = result != AppGlobals.Strings.NoResultValue();
            if (!loggedIn)
            {
                await Task.Delay(5000);
            }
        }
        if (!loggedIn)
        {
            OnProcessingTimeout?.Invoke(null, EventArgs.Empty);
        }
    }

    public async Task ClearTokenRefreshSchedule()
    {
        await ScheduledTimer.Stop(AppGlobals.Strings.TokenRefreshTimerKey());
    }

    /// <summary>
    /// Each kind of failure, whether a timeout, an empty reply or a reply with no token, raises
    /// OnRecognitionInfinite and returns false so HandleTokenRefresh can try again.
    /// </summary>
    private async Task<bool> RefreshToken(string username, string password)
    {
        Task<string> call = backendClient.RefreshToken();
        if (await Task.WhenAny(call, Task.Delay(RequestTimeout)) != call)
        {
            OnRecognitionInfiniteRequested();
            return false;
        }
        string response = call.Result;
        if (string.IsNullOrEmpty(response))
        {
            OnRecognitionInfiniteRequested();
            return false;
        }
        string jwt = BackendJwtFromString(response);
        if (string.IsNullOrEmpty(jwt))
        {
            OnRecognitionInfiniteRequested();
            return false;
        }
        return await ScheduleTokenRefresh(username, password, jwt);
    }

    private async Task<bool> ScheduleTokenRefresh(string username, string password, string token)
    {
        // The token is stored before it is checked, so even a token whose expiry cannot be read
        // replaces the one in use.
        idString = token;
        tokenExpiration = JwtHelper.GetExpiration(idString);
        if (string.IsNullOrEmpty(idString) || tokenExpiration == DateTime.MinValue)
        {
            return false;
        }
        // Renews five minutes before expiry: a token that expires in 60 minutes gives a 55-minute
        // delay, passed on as 3300 seconds.
        TimeSpan delay = tokenExpiration.Subtract(DateTime.Now.AddMinutes(5d));
        await ScheduledTimer.Schedule((int)delay.TotalSeconds, 60d, () => HandleTokenRefresh(username, password), AppGlobals.Strings.TokenRefreshTimerKey());
        return true;
    }

    /// <summary>
    /// Returns the latest version string and raises OnNewVersionAvailable only when it is strictly
    /// newer; an error while parsing the versions ends in the empty catch and gives the no-result
    /// value.
    /// </summary>
    public async Task<string> CheckForNewVersion(string currentVersion)
    {
        Task<string> call = backendClient.GetLatestVersion();
        if (await Task.WhenAny(call, Task.Delay(RequestTimeout)) == call)
        {
            string response = call.Result;
            if (!string.IsNullOrEmpty(response))
            {
                try
                {
                    VersionInfo versionInfo = JsonSerializer.Deserialize<VersionInfo>(response, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });
                    if (versionInfo == null)
                    {
                        return AppGlobals.Strings.NoResultValue();
                    }
                    string latestVersion = versionInfo.Version;
                    if (IsNewerBackendVersionAvailable(currentVersion, latestVersion))
                    {
                        OnNewVersionAvailable?.Invoke(null, versionInfo);
                        return latestVersion;
                    }
                    return AppGlobals.Strings.NoResultValue();
                }
                catch
                {
                }
            }
            return AppGlobals.Strings.NoResultValue();
        }
        OnRecognitionInfiniteRequested();
        return AppGlobals.Strings.NoResultValue();
    }

    /// <summary>
    /// Compares part by part as integers; version strings with different part counts always compare
    /// as not newer. For example, parts 1,2,10 against 1,3,0 give true at the second part, and
    /// equal parts give false.
    /// </summary>
    private bool IsNewerBackendVersionAvailable(string currentVersion, string latestVersion)
    {
        string[] currentParts = currentVersion.Split(AppGlobals.Strings.VersionSeparators(), StringSplitOptions.None);
        string[] latestParts = latestVersion.Split(AppGlobals.Strings.VersionSeparators(), StringSplitOptions.None);

        if (currentParts.Length != latestParts.Length)
        {
            return false;
        }

        for (int i = 0; i < currentParts.Length; i++)
        {
            // int.Parse throws on a part that is not a number; the caller's catch turns that into
            // no result.
            if (int.Parse(currentParts[i]) > int.Parse(latestParts[i]))
            {
                return false;
            }
            if (int.Parse(currentParts[i]) < int.Parse(latestParts[i]))
            {
                return true;
            }
        }

        return false;
    }

    public async Task DownloadUpdate(string url, string version)
    {
        // The file name is the text after the last separator, or the whole URL when there is none,
        // since LastIndexOf then returns -1.
        string fileName = url.Substring(url.LastIndexOf(AppGlobals.Strings.PathSeparator(), StringComparison.Ordinal) + 1);
        Architecture architecture = RuntimeInformation.OSArchitecture;
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            fileName += AppGlobals.Strings.WindowsPackageSuffix();
            url += AppGlobals.Strings.WindowsPackageSuffix();
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            // Mac architectures other than Arm64 fall back to the X64 package.
            switch (architecture)
            {
                case Architecture.X64:
                    fileName += AppGlobals.Strings.MacX64PackageSuffix();
                    url += AppGlobals.Strings.MacX64PackageSuffix();
                    break;
                case Architecture.Arm64:
                    fileName += AppGlobals.Strings.MacArm64PackageSuffix();
                    url += AppGlobals.Strings.MacArm64PackageSuffix();
                    break;
                default:
                    fileName += AppGlobals.Strings.MacX64PackageSuffix();
                    url += AppGlobals.Strings.MacX64PackageSuffix();
                    break;
            }
        }
        else
        {
            // Other platforms return without downloading.
            return;
        }
        // Inside the class these names are the event delegates, so the handlers subscribed at this
        // moment are attached directly; a handler added to this service later is not reached by
        // this download.
        backendClient.PhaseChanged += OnPhaseChanged;
        backendClient.DownloadProgressChanged += OnInventoryProcessingProgress;
        await ((IBackendClient)backendClient).DownloadUpdateAsync(url, fileName, version);
    }

    public void IamPollingMobileNumbersCheckClear()
    {
        ((IBackendClient)backendClient).ClearPollingMobileNumbers();
    }

    public async Task<List<VersionNote>> LoadChangingVersionNotes()
    {
        Task<string> call = backendClient.LoadChangingVersionNotes();
        if (await Task.WhenAny(call, Task.Delay(RequestTimeout)) == call)
        {
            string response = call.Result;
            if (!string.IsNullOrEmpty(response))
            {
                // Returns the parsed notes, or an empty list when the reply is not usable.
                return AgencyNotesFromString(response);
            }
            return new List<VersionNote>();
        }
        OnRecognitionInfiniteRequested();
        return new List<VersionNote>();
    }

    private List<VersionNote> AgencyNotesFromString(string json)
    {
        List<VersionNote> notes = new();
        try
        {
            VersionNotesResponse response = JsonSerializer.Deserialize<VersionNotesResponse>(json, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });
            if (response == null)
            {
                return notes;
            }
            // If Plans is null, the loop throws into the empty catch and the list comes back
            // empty.
            foreach (VersionNote note in response.Plans)
            {
                notes.Add(note);
            }
        }
        catch
        {
        }
        return notes;
    }

    /// <summary>
    /// No race against RequestTimeout; an empty clip or reply gives the no-result value, and
    /// exceptions are written to the console.
    /// </summary>
    public async Task<string> RecognizeSongAudioClipArray(string audioClip)
    {
        try
        {
            if (!string.IsNullOrEmpty(audioClip))
            {
                string result = await backendClient.RecognizeSongAudioClip(audioClip);
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }
        return AppGlobals.Strings.NoResultValue();
    }

    public void Dispose()
    {
        backendClient?.Dispose();
        processingLock?.Dispose();
        // Set to null so that the null checks in RecognizeFromMetadata and ManageSongRecognition
        // see the disposal instead of using a disposed object.
        processingLock = null;
        captureSemaphore?.Dispose();
        captureSemaphore = null;
        metadataSemaphore?.Dispose();
        metadataSemaphore = null;
        CancellationTokenSource?.Dispose();
        CancellationTokenSource = null;
    }

    /// <summary>
    /// Used by the timeout and refresh-failure paths to raise OnRecognitionInfinite with a null
    /// sender.
    /// </summary>
    protected void OnRecognitionInfiniteRequested()
    {
        OnRecognitionInfinite?.Invoke(null, EventArgs.Empty);
    }
}
