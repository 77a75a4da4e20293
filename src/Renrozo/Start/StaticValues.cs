using System.Globalization;

namespace Renrozo;

/// <summary>
/// Fixed values of the program: the culture it runs in and the names of its own files.
/// </summary>
public static class StaticValues
{
    public static readonly CultureInfo culture = CultureInfo.InvariantCulture;
    public const string cultureInfo = "it-IT";
    public const string assemblyProductName = "Renrozo";
    public const string exesDirName = "Exes";
    public const string soxDllFileName = "libsox.dylib";
}

/// <summary>
/// Folders the program uses on macOS.
/// </summary>
public static class MacOSPaths
{
    public static string AblageOrdnerPfad => System.IO.Path.Combine(PathUtils.DataFolder, StaticValues.exesDirName);
}
