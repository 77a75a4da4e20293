using System.Globalization;

namespace Renrozo;

/// <summary>
/// Fixed values of the program: the culture it runs in, the names of its own files and the
/// playlist kinds it reads.
/// </summary>
public static class StaticValues
{
    public static readonly CultureInfo culture = CultureInfo.InvariantCulture;
    public const string cultureInfo = "it-IT";
    public const string assemblyProductName = "Renrozo";
    public const string exesDirName = "Exes";
    public const string soxDllFileName = "libsox.dylib";
    public const string m3uFileExtension = ".m3u";
    public const string m3u8FileExtension = ".m3u8";
    public const string issFileExtension = ".iss";
    public const string xspfFileExtension = ".xspf";
    public const string csvFileExtension = ".csv";
    public const string playlistXmlName = "playlist";
    public const string locationXmlName = "location";
    public const string playlistTagPrefix = "<playlist";
    public const string locationTagPrefix = "location=\"";
}

/// <summary>
/// Folders the program uses on macOS.
/// </summary>
public static class MacOSPaths
{
    public static string AblageOrdnerPfad => System.IO.Path.Combine(PathUtils.DataFolder, StaticValues.exesDirName);
}
