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
        /// <summary>Keeps the password of the user signing in.</summary>
        public void 뙝(string password) => Renrozo.Common.Utils.Lib.API.BaseController.CurrentLoginRequest.Password = password;

        /// <summary>The session token.</summary>
        public string? 뙇() => Renrozo.Common.Utils.Lib.API.BaseController.CurrentLoginRequest.Token;

        /// <summary>The version of the program.</summary>
        public string? 똸() => typeof(뙑).Assembly.GetName().Version?.ToString();
    }
}

namespace 뙭
{
}
