/*
 * Starts the Avalonia desktop application. It loads the XAML plus an extra DataGrid style set,
 * attaches process, first-chance and dispatcher exception handlers, and shows a splash window. It
 * then builds the dependency-injection host and awaits AppState initialization on a background
 * thread before replacing the splash with the main window. ConfigureHost fills the static Services
 * provider and bridges it to Splat's locator. It also registers the database context, a playlist
 * manager singleton and the view-for-view-model mappings that ReactiveUI uses to pick views.
 */
using Avalonia.Markup.Xaml;
using Renrozo.Resources;
using Renrozo.ViewModels;
using Renrozo.UI.ViewModels;
using ViewLocator = Renrozo.Controllers.ViewLocator;
using Renrozo.Views;
using ReactiveUI;
using Splat;
using Splat.Microsoft.Extensions.DependencyInjection;
using System;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Renrozo.Common.Utils.DataAccess;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ReactiveUI.Avalonia;

namespace Renrozo;

public partial class App : Application
{
    private static IServiceProvider Services { get; set; }
    
    /// <summary>
    /// Null when the app is not running under the classic desktop lifetime, when the main window
    /// has not yet been assigned in OnFrameworkInitializationCompleted, or when that window is not
    /// a MainWindow.
    /// </summary>
    public static MainWindow? CurrentMainWindow => (Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow as MainWindow;

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
        // The program's DataGrid styles (Themes/DataGrid.xaml, in its compiled form).
        var dataGridStyles = new global::Avalonia.Styling.Styles();
        // Fills the new Styles collection from its compiled form, passing null as the service
        // provider. The result is appended after the styles loaded from the application's XAML
        // above.
        CompiledAvaloniaXaml.DataGridStyles.PopulateStyles(null!, dataGridStyles);
        Styles.Add(dataGridStyles);
    }

    public override async void OnFrameworkInitializationCompleted()
    {
        // The handlers are attached before the splash and the host exist, so failures during
        // startup reach them too. First-chance events fire for every thrown exception, including
        // ones caught later.
        AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;
        AppDomain.CurrentDomain.FirstChanceException += OnFirstChanceException;
        Dispatcher.UnhandledException += OnUnhandledException;

        SplashWindow? splashWindow = null;

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Avvia come finestra "tradizionale" e mostra splash
            desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // The culture name comes from StaticValues.cultureInfo. GetCultureInfo throws
            // CultureNotFoundException if that name is not a known culture.
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(StaticValues.cultureInfo);
                Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(StaticValues.cultureInfo);
            });
            splashWindow = new SplashWindow();
            splashWindow.Show();
            splashWindow.Activate();
        }

        // Host setup and AppState initialization run on a thread-pool thread, so the UI thread
        // stays free to render the splash meanwhile.
        await Task.Run(InitializeAsync);

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime d)
        {   // Avvia come finestra "tradizionale" (Windows / Mac?)
            await splashWindow!.CloseAsync();
            // ShutdownMode was set to OnExplicitShutdown above, so closing the splash before the
            // main window exists does not end the application.
            d.MainWindow = new MainWindow();
            d.MainWindow.Show();
            d.MainWindow.Activate();
            splashWindow?.Close();
        }

        ResourcesAssignment();
        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Copies three localized strings into the application resource dictionary under fixed keys, so
    /// they can be looked up by those names.
    /// </summary>
    private void ResourcesAssignment()
    {
        Resources["RESOURCE_KEY_HOURS"] = global::Renrozo.Resources.Resources.Hours;
        Resources["RESOURCE_KEY_MINUTES"] = global::Renrozo.Resources.Resources.Minutes;
        Resources["RESOURCE_KEY_SECONDS"] = global::Renrozo.Resources.Resources.Seconds;
    }

    private async Task InitializeAsync()
    {
        ConfigureHost();
        await AppState.InitializeAsync();
    }

    private void ConfigureHost()
    {
        // Logging providers are cleared and the environment is forced to Production, so the
        // default host writes no logs through its usual providers and uses production settings.
        Services = Host.CreateDefaultBuilder()
            .ConfigureServices(ConfigureAppServices)
            .ConfigureLogging(cfg => cfg.ClearProviders())
            .UseEnvironment(Environments.Production)
            .Build()
            .Services;

        // Makes Splat resolve through the built provider. This has to follow Build, since only
        // then does the provider exist.
        Services.UseMicrosoftDependencyResolver();
        RpcHelper.Initialize(Services);
        // SQLite honours sqlite3_config only before the library is initialized, so this must run
        // before the first connection is opened.
        SQLitePCL.raw.sqlite3_config(SQLitePCL.raw.SQLITE_CONFIG_MULTITHREAD);
    }

    private void ConfigureAppServices(IServiceCollection services)
    {
        services.UseMicrosoftDependencyResolver();
        Locator.CurrentMutable.InitializeSplat();
        RegisterServices(services);
    }

    private void RegisterServices(IServiceCollection services)
    {
        // The options lambda runs when DatabaseContext options are built, and each time it calls
        // InitializeSQLiteConnection for the connection.
        services.AddDbContext<DatabaseContext>(cfg =>
        {
            cfg.UseSqlite(DatabaseContext.InitializeSQLiteConnection());
        });

        // One instance is shared for the provider's lifetime.
        services.AddSingleton<a.뗺.PlaylistManager>();

        new DbContextOptionsBuilder<DatabaseContext>()
            .UseSqlite(DatabaseContext.InitializeSQLiteConnection());

        // Splat - ReactiveUI
        Locator.CurrentMutable.RegisterConstant<IActivationForViewFetcher>(new AvaloniaActivationForViewFetcher());
        // Uses Register, not RegisterConstant, so a new POCOObservableForProperty is created on
        // each resolve.
        Locator.CurrentMutable.Register<ICreatesObservableForProperty>(() => new POCOObservableForProperty());
        Locator.CurrentMutable.RegisterConstant<IViewLocator>(new ViewLocator());

        // Splat - Servizi - Pagine - Controllo Utente
        Locator.CurrentMutable.Register<IViewFor<MainWindowViewModel>>(() => new MainWindow());
        // Each factory creates a fresh view whenever ReactiveUI resolves the view for that
        // view-model type.
        Locator.CurrentMutable.Register<IViewFor<Pages.MyBorderosViewModel>>(() => new MyBorderosView());
        Locator.CurrentMutable.Register<IViewFor<Pages.InfoViewModel>>(() => new Info());
        Locator.CurrentMutable.Register<IViewFor<global::Pages.NewBorderoViewModel>>(() => new global::Views.NewBorderoView());
        Locator.CurrentMutable.Register<IViewFor<global::Pages.FinalReviewViewModel>>(() => new global::Views.FinalReviewView());
        Locator.CurrentMutable.Register<IViewFor<global::Pages.SendViewModel>>(() => new global::Views.SendView());
        Locator.CurrentMutable.Register<IViewFor<global::Pages.SettingsViewModel>>(() => new global::Views.SettingsView());
        Locator.CurrentMutable.Register<IViewFor<global::Pages.AccountViewModel>>(() => new global::Views.AccountView());
        Locator.CurrentMutable.Register<IViewFor<Renrozo.Core.ViewModels.DashboardViewModel>>(() => new Renrozo.Views.DashboardView());
        Locator.CurrentMutable.Register<IViewFor<AutoFillViewModel>>(() => new Renrozo.Views.AutoFillView());
        // The non-generic overload maps a type that is not a view model to NewBorderoView, the
        // same view registered for NewBorderoViewModel.
        Locator.CurrentMutable.Register(() => new global::Views.NewBorderoView(), typeof(IViewFor<Renrozo.Core.Objects.OpenMultipleAudioFilesOrPlaylists>));
        Locator.CurrentMutable.Register(() => new AccountPagina(), typeof(IViewFor<UserProfileViewModel>));
        Locator.CurrentMutable.Register<IViewFor<Renrozo.Common.Utils.Lib.ViewModels.LoginViewModel>>(() => new Renrozo.AuthenticationViews.LoginView());

        // Splat - DI
        Locator.CurrentMutable.Register<IServiceProvider>(() => Services);
    }

    /// <summary>
    /// Logs every first-chance exception with the flag true. The process-level handler below passes
    /// false and also saves AppState.
    /// </summary>
    void OnFirstChanceException(object? sender, System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs e)
    {
        SE.LogException(e.Exception, true);
    }

    /// <summary>
    /// Called for an exception no handler caught. ExceptionObject is cast with as, so a value that
    /// is not an Exception arrives as null.
    /// </summary>
    void OnAppDomainUnhandledException(object? sender, UnhandledExceptionEventArgs e)
    {
        SE.ManageException(e.ExceptionObject as Exception, false);
        AppState.Save();
    }

    /// <summary>
    /// Handles exceptions raised on the UI dispatcher, logged the same way as first-chance ones.
    /// </summary>
    void OnUnhandledException(object? sender, DispatcherUnhandledExceptionEventArgs e)
    {
        SE.LogException(e.Exception, true);
    }
}

/// <summary>
/// Routes exceptions received through either OnNext or OnError to SE.ManageException with the flag
/// false; completion is ignored.
/// </summary>
public class GlobalExceptionObserver : IObserver<Exception>
{
    public void OnNext(Exception e) => SE.ManageException(e, false);
    public void OnError(Exception e) => SE.ManageException(e, false);
    public void OnCompleted() { }
}
