namespace Renrozo;

/// <summary>
/// How a song came into a bordero (also named 뗷 in the pages). Stored as an integer: keep the
/// order of the members.
/// </summary>
public enum SongInsertType
{
    Manual,
    Listening,
    File,
    Device,
    Search,
    Anziche,
    뙍 = Manual,
    똜 = Listening,
    뙠 = File,
    뙇 = Device,
}
