using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Renrozo.Desktop;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(Renrozo.Tests.TestApp))]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Renrozo.Tests;

/// <summary>
/// Starts the program's own App headless, its data in a folder of its own.
/// </summary>
public static class TestApp
{
    public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "renrozo-tests-" + Guid.NewGuid().ToString("N"));

    public const string BackendUrl = "http://127.0.0.1:5180";

    public const string SiaeUrl = "http://127.0.0.1:5181";

    /// <summary>
    /// The stand-in backend's catalogue of reference audio, which tests fill.
    /// </summary>
    public static readonly string CatalogueFolder = Path.Combine(DataFolder, "catalogue");

    static TestApp()
    {
        Environment.SetEnvironmentVariable("RENROZO_DATA_DIR", DataFolder);
        Environment.SetEnvironmentVariable("RENROZO_API_URL", BackendUrl);
        Environment.SetEnvironmentVariable("RENROZO_SIAE_URL", SiaeUrl);
        Environment.SetEnvironmentVariable("RENROZO_STUB_TOKEN_SECONDS", "6");
        Environment.SetEnvironmentVariable("RENROZO_STUB_CATALOGUE", CatalogueFolder);
    }

    private static readonly Lazy<Task> Backend = new(() => RenrozoServer.Backend.Create(["--urls", BackendUrl + ";" + SiaeUrl]).StartAsync());

    /// <summary>
    /// Starts the stand-in backend of stubs/RenrozoServer on this machine, once.
    /// </summary>
    public static Task BackendAsync() => Backend.Value;

    public static AppBuilder BuildAvaloniaApp()
    {
        return Program.BuildAvaloniaApp().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    /// <summary>
    /// Runs the UI's jobs until the condition holds (at most ten seconds).
    /// </summary>
    public static async Task UntilAsync(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++)
        {
            global::Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            await Task.Delay(50);
        }
        Assert.True(condition());
    }

    /// <summary>
    /// Waits until App has built its services and migrated the database.
    /// </summary>
    public static async Task<IServiceProvider> ServicesAsync()
    {
        for (var i = 0; i < 200 && (RpcHelper.GetServiceProvider() == null || !AppState.IsInitialized); i++)
            await Task.Delay(50);
        return RpcHelper.GetServiceProvider() ?? throw new TimeoutException("App did not start");
    }

    /// <summary>
    /// Signs out after a test's windows are closed, and takes the "just logged out" message that
    /// the next sign-in page would otherwise show over another test's window.
    /// </summary>
    public static async Task SignOutAsync()
    {
        await Renrozo.Common.Utils.Lib.API.LoginController.LogoutAsync();
        new Renrozo.Common.Utils.Lib.API.LoginController().GetJustLogOut();
        global::Avalonia.Threading.Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// Signs in the verified account of the stand-in backend and opens the main window on it.
    /// </summary>
    public static async Task<MainWindow> SignedInWindowAsync()
    {
        await BackendAsync();
        await ServicesAsync();
        Assert.True(await new Renrozo.Common.Utils.Lib.API.LoginController().LoginUserAsync("dj@renrozo.test", "Password1!"));
        var window = new MainWindow();
        window.Show();
        return window;
    }

    /// <summary>
    /// Opens the acquisition page from the main window's second button.
    /// </summary>
    public static async Task<global::Views.NewBorderoView> AcquisitionPageAsync(MainWindow window)
    {
        global::Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        window.FindControl<Renrozo.UI.Controls.NavButton>("NewBorderoButton")!.ViewModel!.Command.Execute(null);
        await TestApp.UntilAsync(() => global::Avalonia.VisualTree.VisualExtensions.GetVisualDescendants(window).OfType<global::Views.NewBorderoView>().Any());
        return global::Avalonia.VisualTree.VisualExtensions.GetVisualDescendants(window).OfType<global::Views.NewBorderoView>().Single();
    }
}
