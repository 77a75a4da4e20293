using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;

namespace AppCore;

/// <summary>
/// The desktop lifetime of the running program.
/// </summary>
public static class AppLifetime
{
    public static IClassicDesktopStyleApplicationLifetime? Current() => Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
}

/// <summary>
/// What a download is for.
/// </summary>
public enum DownloadTarget
{
    Installer,
}

/// <summary>
/// Downloads the installer of a new version into the program's data folder (on the HTTP base WebClientBase,
/// which reports progress and completion).
/// </summary>
public class UpdateDownloader : Models.WebClientBase
{
    public static UpdateDownloader Instance { get; } = new();

    private UpdateDownloader() : base(false)
    {
    }

    public Task DownloadAsync(string link, DownloadTarget target) => DownloadFileAsync(link, Path.GetFileName(new Uri(link).LocalPath), Renrozo.PathUtils.DataFolder);

    public void SubscribeDownloadCompleted(EventHandler<string> handler) => AddDownloadCompletedHandler(handler);
    public void UnsubscribeDownloadCompleted(EventHandler<string> handler) => RemoveDownloadCompletedHandler(handler);
    public void SubscribeProgressChanged(EventHandler<int> handler) => AddProgressHandler(handler);
    public void UnsubscribeProgressChanged(EventHandler<int> handler) => RemoveProgressHandler(handler);
    public void CancelDownload() => CancelCurrentDownload();
}
