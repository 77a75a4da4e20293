namespace Renrozo;

/// <summary>
/// Fixed values of the local database: its key, its tables (named as the migrations name them) and
/// the statement that compacts it; the names of the portal's playlists.
/// </summary>
public static class Constants
{
    public const string TheMightyKey = "Renrozo.LocalStore";
    public static readonly string TheBigPicture = a.xt.똜뙑();
    public static readonly string MightyLittleVariables = a.xt.똜똎();
    public static readonly string UniverseDefyingConstants = a.xt.똜똳();
    public const string WipingCleaner = "VACUUM;";

    /// <summary>A playlist numbered after an existing one of its name: "name (2)".</summary>
    public const string PlaylistNameCounterPrefix = " (";
    public const string PlaylistNameCounterSuffix = ")";
    /// <summary>The name of the portal's own playlist: an opaque token made from its own name.</summary>
    public const string SiaePlaylistName = nameof(SiaePlaylistName);
}
