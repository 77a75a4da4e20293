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
