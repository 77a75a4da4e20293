using AppCore;

namespace Renrozo.Views;

/// <summary>
/// What the update dialog does when a mandatory update is refused: the program ends.
/// </summary>
public class NewVersionAvailableWindow
{
    private static readonly NewVersionAvailableWindow Instance = new();

    public static NewVersionAvailableWindow GetInstance() => Instance;

    public void OnExitClick() => AppLifetime.Current()?.Shutdown();
}
