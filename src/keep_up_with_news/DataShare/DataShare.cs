using System.Text.Json;
using Renrozo.Api;
using AudioHistoryRequest = ApiModels.ReportRequest;
using AudioSample = Models.AudioSample;
using RecognitionType = Renrozo.Api.ContentKind;
using TrackCorrectionRequest = ApiModels.TrackCorrection;

namespace keep_up_with_news.DataShare;

/// <summary>
/// Where a recognised song came from.
/// </summary>
public enum RecognitionSource
{
    Live,
    File,
}

/// <summary>
/// A song the backend recognised: title, artist and composer, how and from what (the file's name).
/// </summary>
public class SongRecognizedEventArgs(string title, string artist, string composer, RecognitionType type, RecognitionSource source, string fileName) : EventArgs
{
    public string Title { get; } = title;
    public string Artist { get; } = artist;
    public string Composer { get; } = composer;
    public RecognitionType Type { get; } = type;
    public RecognitionSource Source { get; } = source;
    public string FileName { get; } = fileName;

    public bool IsEmpty => string.IsNullOrEmpty(Title) && string.IsNullOrEmpty(Artist) && string.IsNullOrEmpty(Composer);
}

/// <summary>
/// The end of a recognition run: the files left unrecognised.
/// </summary>
public class RecognitionProgressEventArgs : EventArgs
{
    public List<string> UnrecognizedFiles { get; set; } = new();
}

public class ActionLogEventArgs : EventArgs
{
}

public class VersionInfo
{
    public string Version { get; set; } = string.Empty;
}

public class VersionNote
{
}

public class VersionNotesResponse
{
    public List<VersionNote> Plans { get; set; } = new();
}

public class MobileNotAssociatedInfo
{
}

public class MobileNotAssociatedRequest(MobileNotAssociatedInfo info)
{
    public MobileNotAssociatedInfo Info { get; } = info;
}

public class PollingMobileNumbersRequest
{
}

public class LoginCredentials
{
}

public class ComposerResponse
{
    public string TrackCompositor { get; set; } = string.Empty;
}

public class BooleanResultResponse
{
    public bool Result { get; set; }
}

public class JwtResponse
{
    public string JwtToken { get; set; } = string.Empty;
}

/// <summary>
/// The shortest audio, in seconds, that is sent for recognition.
/// </summary>
public static partial class AudioSettings
{
    public const int MinimumSampleLength = 5;
}

public static class AppGlobals
{
    /// <summary>
    /// The recognition service's hidden strings: the value where its callers show it, else a token.
    /// </summary>
    public static class Strings
    {
        public static string NoResultValue() => Services.DesktopMonitoringService.NoResult;
        public static string ApiBaseWithSlash() => Texts.PrimaryServer().TrimEnd('/') + "/";
        public static string ApiBaseWithoutSlash() => Texts.PrimaryServer().TrimEnd('/');
        public static string BearerPrefix() => "Bearer ";
        public static string FieldSeparator() => "|";
        public static string TrackKeySeparator() => "|";
        public static string PollingFailureResponse() => "StringsPollingFailureResponse";
        public static string TokenRefreshTimerKey() => "StringsTokenRefreshTimerKey";
        public static char[] VersionSeparators() => ['.'];
        public static string PathSeparator() => "/";
        public static string WindowsPackageSuffix() => ".msix";
        public static string MacX64PackageSuffix() => "-x64.pkg";
        public static string MacArm64PackageSuffix() => "-arm64.pkg";
    }
}

public interface IBackendClient
{
    Task DownloadUpdateAsync(string url, string fileName, string version);
    void ClearPollingMobileNumbers();
}

/// <summary>
/// The backend client under the names the recognition service calls: the calls RenrozoClient
/// makes, and the service's own routes, posted as JSON with the token.
/// </summary>
public class BackendClient : RenrozoClient, IBackendClient
{
    public event EventHandler? OnNoSampleAudio;
    public event EventHandler<ActionLogEventArgs>? ActionLogRequested;
    public event EventHandler<string>? PhaseChanged;
    public event EventHandler<int>? DownloadProgressChanged;

    private static string Jwt(string token) => string.IsNullOrEmpty(token) ? string.Empty : JsonSerializer.Serialize(new JwtResponse { JwtToken = token });

    public Task<string> RecognizeSample(AudioSample sample, string jwt, RecognitionType type) => RecognizeMediaAsync(sample, jwt, type);

    public Task<string> RecognizeSongAudioClip(string audioClip) => RecognizeMediaAsync(new AudioSample { Audio = Convert.FromBase64String(audioClip) }, string.Empty, RecognitionType.Live);

    public async Task<string> AddNew(string artist, string title, RecognitionType type, string jwt) =>
        JsonSerializer.Serialize(new ComposerResponse { TrackCompositor = await SearchTrackAsync(artist, title, type, jwt) });

    public Task<string> GetAudioOfCurrentHour(AudioHistoryRequest request, string jwt) => SendReportAsync(request, jwt);

    public async Task<string> Login(string username, string password) => Jwt(await LoginAsync(username, password));

    public async Task<string> RefreshToken() => Jwt(await RefreshSessionAsync());

    public Task<string> GetLatestVersion() => GetPublicInfoAsync();

    public Task CheckBackendVersion(string version, string jwt) => GetServiceInfoAsync();

    public Task<string> GetLatestBackendVersion(string version, string jwt) => GetServiceInfoAsync();

    public Task<string> ReportTrackCorrection(TrackCorrectionRequest request, string jwt) => Call("correction", request, jwt);

    public Task<string> CheckMobileNotAssociatedMessage(MobileNotAssociatedRequest request, string jwt) => Call("mobile/associated", request, jwt);

    public Task<string> IamPollingMobileNumbers(PollingMobileNumbersRequest request, string deviceId, string jwt) => Call("mobile/polling/" + deviceId, request, jwt);

    public Task<string> NumberHaveOrdersLeft(string number, string deviceId, string jwt) => Call("mobile/orders/" + deviceId, number, jwt);

    public Task<string> LoginAuthenticationCredentials(LoginCredentials credentials, string jwt, string deviceId) => Call("devices/" + deviceId + "/credentials", credentials, jwt);

    public Task<string> GetAllLanguages(string languageCode, string jwt) => Call("languages/" + languageCode, string.Empty, jwt);

    public Task<string> ActiveDevicesCounter() => Call("devices/active", string.Empty, string.Empty);

    public Task<string> LoadChangingVersionNotes() => Call("versions/notes", string.Empty, string.Empty);

    public void ClearPollingMobileNumbers() => Call("mobile/polling/clear", string.Empty, string.Empty);

    /// <summary>
    /// Downloads the package into the data folder, telling the phase and the progress.
    /// </summary>
    public async Task DownloadUpdateAsync(string url, string fileName, string version)
    {
        PhaseChanged?.Invoke(this, version);
        using var http = new HttpClient();
        var data = await http.GetByteArrayAsync(url);
        await File.WriteAllBytesAsync(Path.Combine(Renrozo.PathUtils.DataFolder, fileName), data);
        DownloadProgressChanged?.Invoke(this, 100);
    }

    private async Task<string> Call(string route, object body, string jwt)
    {
        var headers = new Dictionary<string, string> { ["X-Renrozo-Token"] = jwt };
        var result = await PostAsync(ApiBaseUrl + route, JsonSerializer.Serialize(body), headers, DefaultRequestOptions);
        return string.IsNullOrEmpty(result.Content) ? string.Empty : ParseResponse(result);
    }
}
