namespace Pages
{
    /// <summary>
    /// A bordero being compiled: the item the final review page opens. Id is 0 until it is saved.
    /// </summary>
    public partial class BorderoSession
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public DateTime Date { get; set; } = DateTime.Now;
        public bool IsUploaded { get; set; }
        public List<global::Models.TrackInfo> Songs { get; set; } = new();

        /// <summary>
        /// A bordero's generated name: "Borderò" and the date and time it was begun.
        /// </summary>
        public static string GenerateName(DateTime date) => "Borderò " + date.ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.GetCultureInfo("it-IT"));
    }
}

namespace Models
{
    /// <summary>
    /// A track downloaded from the recording device's history.
    /// </summary>
    public class DeviceHistoryTrack : TrackInfo
    {
    }

    /// <summary>
    /// The mode the song acquisition page runs in.
    /// </summary>
    public enum AcquisitionMode
    {
        Начинально,
        ExtraPor,
        CIO,
        локальΓACIОHilolKалJahAJAHнюн,
        localAbbonamento,
        뙠,
        뙃,
    }
}

namespace Models
{
    /// <summary>
    /// The kind of a device, as the backend numbers it.
    /// </summary>
    public enum DeviceKind
    {
    }
}

namespace Models
{
    /// <summary>
    /// The signed-in user's session values as the controllers use them, over the
    /// settings they share.
    /// </summary>
    public class FixSettings : UserSettings
    {
        /// <summary>The audio files and playlists that can be chosen for recognition.</summary>
        public static readonly List<string> AudioFilePatterns = ["*.mp3", "*.wav", "*.flac", "*.m4a", "*.aac", "*.ogg", "*.m3u", "*.m3u8", "*.csv", "*.xml"];

        /// <summary>The session token.</summary>
        public string? SessionToken() => Renrozo.Common.Utils.Lib.API.BaseController.CurrentLoginRequest.Token;

        private static bool checkPending;

        /// <summary>The signed-in user: name, surname and email.</summary>
        public string SignedInUser() => string.IsNullOrEmpty(Field("email")) ? string.Empty : $"{Field("name")} {Field("surname")} ({Field("email")})";

        /// <summary>A text field of the profile the backend gave.</summary>
        public static string Field(string name)
        {
            try
            {
                return System.Text.Json.JsonDocument.Parse(Renrozo.Common.Utils.Lib.API.BaseController.CurrentLoginRequest.Profile ?? "{}").RootElement
                    .TryGetProperty(name, out var value) && value.ValueKind == System.Text.Json.JsonValueKind.String ? value.GetString() ?? string.Empty : string.Empty;
            }
            catch (System.Text.Json.JsonException)
            {
                return string.Empty;
            }
        }

        /// <summary>The plan is active: there is one, and it has not ended.</summary>
        public bool PlanActive() => Profile() is { } p && p.SubscriptionType != Renrozo.SubscriptionType.None && (p.EndSubscription == null || p.EndSubscription >= DateTime.Now);

        /// <summary>Asks for the subscription to be checked again once it is reloaded.</summary>
        public void RequestSubscriptionCheck(bool pending) => checkPending = pending;

        /// <summary>A subscription check is pending.</summary>
        public bool SubscriptionCheckPending() => checkPending;

        /// <summary>When the plan ends.</summary>
        public DateTime? PlanEnd() => Profile()?.EndSubscription;

        /// <summary>The recognition time left: one snippet per recognition left.</summary>
        public TimeSpan RecognitionTimeLeft() => TimeSpan.FromSeconds((RecognitionsLeft() ?? 0) * 10);

        /// <summary>The recognitions left.</summary>
        public int? RecognitionsLeft() => Profile()?.TotalRemainingRecognitionCount;

        /// <summary>The recognitions the plan began with.</summary>
        public int? RecognitionsAtStart() => Profile()?.TotalInitialRecognitionCount;
    }
}

// Namespaces that files of the program import and that hold nothing of their own.
namespace Renrozo.Common.Logging { }
namespace Services { }
