using System.Runtime.InteropServices;
using Models;

namespace TELREZO.Classes;

public static class Settings
{
    public static string LogFile => Path.Combine(Renrozo.PathUtils.DataFolder, "errors.log");
}

/// <summary>
/// The entries of the error log, read back as one array.
/// </summary>
public class ErrorHolder
{
    public List<ExceptionMessage> ExceptionMessages { get; set; } = new();
}

/// <summary>
/// The machine and process details sent along with the log.
/// </summary>
public class SystemInformation
{
    public string OperatingSystem { get; set; } = RuntimeInformation.OSDescription;
    public string Architecture { get; set; } = RuntimeInformation.ProcessArchitecture.ToString();
    public string Framework { get; set; } = RuntimeInformation.FrameworkDescription;
    public string? ProgramVersion { get; set; } = typeof(Settings).Assembly.GetName().Version?.ToString();
}
