namespace 뙉
{
    /// <summary>
    /// A bordero being compiled: the item the final review page opens.
    /// </summary>
    public class 뙂
    {
    }
}

namespace 뙍
{
    /// <summary>
    /// A track downloaded from the recording device's history.
    /// </summary>
    public class 뙰
    {
    }

    /// <summary>
    /// The mode the song acquisition page runs in.
    /// </summary>
    public enum 똷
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

namespace 뙍
{
    /// <summary>
    /// The kind of a device, as the backend numbers it.
    /// </summary>
    public enum 뙫
    {
    }
}

namespace 뙍
{
    /// <summary>
    /// The signed-in user's settings as the controllers use them (FixSettings).
    /// </summary>
    public class 뙑
    {
        /// <summary>The audio files and playlists that can be chosen for recognition.</summary>
        public static readonly List<string> agu = ["*.mp3", "*.wav", "*.flac", "*.m4a", "*.aac", "*.ogg", "*.m3u", "*.m3u8", "*.csv", "*.xml"];

        /// <summary>Keeps the password of the user signing in.</summary>
        public void 뙝(string password) => Renrozo.Common.Utils.Lib.API.BaseController.CurrentLoginRequest.Password = password;

        /// <summary>The session token.</summary>
        public string? 뙇() => Renrozo.Common.Utils.Lib.API.BaseController.CurrentLoginRequest.Token;

        /// <summary>The version of the program.</summary>
        public string? 똸() => typeof(뙑).Assembly.GetName().Version?.ToString();
    }
}

// Namespaces that files of the program import and that hold nothing of their own.
namespace 뙭 { }
namespace ekk0KC1HY0GtmRZDb1pu0g { }
namespace Mi9NdRZuGYkmZIpyKU8_pw { }
namespace WkA0CYCPgkCtXJErCn9cZw { }
namespace sPzFfmXCH0iV_XRh8Ic4Hg { }
namespace 똙 { }
namespace 똝 { }
namespace 똚 { }
namespace 똦 { }
namespace 뙊 { }
namespace 뙋 { }
namespace 뙌 { }
namespace 뙎 { }
namespace 뙰 { }
namespace 뙱 { }
namespace 똣 { }
namespace 뙳 { }
namespace 뙪 { }
namespace 똥 { }
namespace 뙆 { }
