/*
 * Starts the Avalonia desktop app and allows one running instance per build through a named mutex.
 * Main takes the mutex, then on macOS copies files from a folder under the parent of the Documents
 * folder into MacOSPaths.AblageOrdnerPfad. It then builds and runs the app and releases the mutex
 * when the app's lifetime ends.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Avalonia;
using ReactiveUI;
using ReactiveUI.Avalonia;

namespace Renrozo.Desktop
{
    /// <summary>
    /// Hauptprogrammklasse für die Avalonia-App.
    /// </summary>
    public class Program
    {
        private static Mutex mutexInstance;

        [STAThread]
        public static void Main(string[] args)
        {
            string mutexName = Assembly.GetEntryAssembly().GetName().FullName;
            // The module version id changes with each build, so copies built separately use
            // different mutex names and don't block each other.
            string mutexValue = Assembly.GetEntryAssembly().ManifestModule.ModuleVersionId.ToString();
            string mutexStamp = string.Format(StaticValues.culture, mutexName + mutexValue);
            mutexInstance = new Mutex(false, mutexStamp);
            // A zero timeout makes this a test that doesn't wait: when another instance holds the
            // mutex, Main returns and no window opens.
            if (mutexInstance.WaitOne(TimeSpan.Zero, true))
            {
                try
                {
                    CopyLocalizationFiles();
                    BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
                }
                finally
                {
                    mutexInstance.ReleaseMutex();
                    mutexInstance.Close();
                }
            }
        }

        private static void CopyLocalizationFiles()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                string processpath = MacOSPaths.AblageOrdnerPfad;
                if (!Directory.Exists(processpath))
                {
                    Directory.CreateDirectory(processpath);
                }

                // A file ending in StaticValues.soxDllFileName marks the copy as done, so later
                // starts skip it. If the source folder is missing, nothing is copied.
                if (Directory.GetFiles(processpath).Any(f => f.EndsWith(StaticValues.soxDllFileName)))
                {
                    return;
                }

                string exeDirName = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)).FullName + Path.DirectorySeparatorChar + StaticValues.assemblyProductName + Path.DirectorySeparatorChar + StaticValues.exesDirName;
                if (!Directory.Exists(exeDirName))
                {
                    return;
                }

                foreach (string filepath in Directory.GetFiles(exeDirName))
                {
                    string copyPath = processpath + Path.DirectorySeparatorChar + Path.GetFileName(filepath);
                    // Existing files of the same name are overwritten.
                    File.Copy(filepath, copyPath, true);
                }
            }
        }

        /// <summary>
        /// Avalonia konfigurieren (nicht auf Avalonia Designer entfernen)
        /// </summary>
        public static AppBuilder BuildAvaloniaApp()
        {
            // The culture is set for the current thread, and as the default for threads created
            // later, before any Avalonia code runs.
            CultureInfo culture = new CultureInfo(StaticValues.cultureInfo);
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;

            return AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .LogToTrace()
                .UseReactiveUI(builder =>
                {
                    builder.WithAvalonia();
                    builder.WithViewsFromAssembly(typeof(App).Assembly);
                    // Unhandled errors from ReactiveUI pipelines go to GlobalExceptionObserver.
                    builder.WithExceptionHandler(new GlobalExceptionObserver());
                })
                .RegisterReactiveUIViewsFromEntryAssembly();
        }
    }
}
