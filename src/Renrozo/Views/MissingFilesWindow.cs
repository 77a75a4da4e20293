/*
 * Shows a list of missing file paths, lets the user locate them with a file picker, and hands back
 * the paths that were found when the window closes. When the window opens, a background task posts
 * the fill loop to the UI thread, which adds one entry at a time and waits for the list to lay it
 * out. Picking a file or folder resolves the selected entry and then scans the parent folder of
 * the picked path for other missing names. When the list empties, the window closes itself.
 * Closing cancels loading, raises ClosedEvent with the found paths and releases WaitForCloseAsync.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;

namespace Renrozo.Views
{
    using Resources = Renrozo.Resources.Resources;

    public partial class MissingFilesWindow : Window
    {
        /// <summary>
        /// Starts at zero and is released by ListaFile layout passes, so the fill loop can wait
        /// until each new entry has been laid out.
        /// </summary>
        private SemaphoreSlim _initialLoadingSemaphore = new SemaphoreSlim(0);
        /// <summary>
        /// Cancelled on close so the fill loop stops before adding its next entry.
        /// </summary>
        private CancellationTokenSource _cancellationToken = new CancellationTokenSource();
        public EventHandler ContinueAnywayButtonClickEvent;
        public EventHandler CancelButtonClickEvent;
        /// <summary>
        /// Handlers receive the same list that is cleared right after the event fires, so they must
        /// copy it to keep the paths.
        /// </summary>
        public EventHandler<List<string>> ClosedEvent;
        /// <summary>
        /// Full paths of the files that were located, in the order they were resolved.
        /// </summary>
        private List<string> _foundFilesList = new List<string>();
        private List<string> MissingFilesSourceList;
        /// <summary>
        /// Created only by WaitForCloseAsync; while it is null, the Closed handler has nothing to
        /// release.
        /// </summary>
        private SemaphoreSlim _waitForCloseSemaphore;
        public ObservableList<MissingFile> MissingFiles { get; set; } = new ObservableList<MissingFile>();

        public MissingFilesWindow()
        {
        }

        /// <summary>
        /// Only this constructor calls InitializeComponent and sets the source list that the fill
        /// loop reads.
        /// </summary>
        public MissingFilesWindow(List<string> e)
        {
            InitializeComponent();
            MissingFilesSourceList = e;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The window is 60 smaller than the main window on each side, so an 800x600 main
            // window gives 740x540.
            Height = WindowHelper.GetMainWindow().Height - 60;
            Width = WindowHelper.GetMainWindow().Width - 60;
        }

        private async void Window_Opened(object sender, EventArgs e)
        {
            MissingFiles.CollectionChanged += MissingFiles_CollectionChanged;
            // The background task only posts the fill loop to the UI thread, and that loop does
            // the actual work.
            await Task.Run(StartFillMissingFilesCollection, _cancellationToken.Token);
        }

        private void ListaFile_LayoutUpdated(object sender, EventArgs e)
        {
            _initialLoadingSemaphore?.Release();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            MissingFiles.CollectionChanged -= MissingFiles_CollectionChanged;
            ListaFile.LayoutUpdated -= ListaFile_LayoutUpdated;
            // Cancellation comes before the handlers and collection are released so that a fill
            // loop still running exits at its next check.
            _cancellationToken.Cancel();
            CleanupHelper.Release(MissingFiles);
            CleanupHelper.Release(this);
            _initialLoadingSemaphore?.Dispose();
            _cancellationToken?.Dispose();
            // The event is raised before the list is cleared so that handlers see the found paths.
            ClosedEvent?.Invoke(this, _foundFilesList);
            _foundFilesList.Clear();
            _foundFilesList = null;
            try
            {
                MissingFiles.Clear();
                MissingFiles = null;
            }
            catch
            {
            }
            // This wakes any caller awaiting WaitForCloseAsync.
            _waitForCloseSemaphore?.Release();
            _waitForCloseSemaphore?.Dispose();
        }

        public async Task WaitForCloseAsync()
        {
            // Must be called before the window closes; a semaphore created after Closed has run is
            // never released.
            _waitForCloseSemaphore = new SemaphoreSlim(0);
            await _waitForCloseSemaphore.WaitAsync();
        }

        private async void MissingFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The count is read from the sender, so this works from whichever thread made the
            // change.
            int count = (sender as ObservableList<MissingFile>).Count;
            await Dispatcher.UIThread.InvokeAsync(() => ItemsCountText.Text = Renrozo.Resources.Resources.File + ": " + count.ToString());
            // Removing the last entry closes the window, which raises ClosedEvent with everything
            // found.
            if (count < 1)
            {
                await Dispatcher.UIThread.InvokeAsync(Close);
            }
        }

        private void CancelButton_Click(object sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        {
            CancelButtonClickEvent?.Invoke(this, e);
            Close();
        }

        private void ContinueAnywayButton_Click(object sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        {
            ContinueAnywayButtonClickEvent?.Invoke(this, e);
            Close();
        }

        private async void FindFileButton_Click(object sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        {
            try
            {
                // The picker must run on the UI thread, and any exception from the picker or file
                // access is ignored.
                await Dispatcher.UIThread.InvokeAsync(FindMissingFile);
            }
            catch
            {
            }
        }

        private async Task FindMissingFile()
        {
            // Nothing happens unless an entry is selected.
            if (ListaFile.SelectedItem is not MissingFile missingFile)
            {
                return;
            }

            FilePickerOpenOptions opts = new FilePickerOpenOptions
            {
                AllowMultiple = false,
                Title = Renrozo.Resources.Resources.SelectFile,
                FileTypeFilter = new[] { new FilePickerFileType(Renrozo.Resources.Resources.AudioFile) { Patterns = Globals.AudioFilePatterns } }
            };
            var res = await TopLevel.GetTopLevel(this).StorageProvider.OpenFilePickerAsync(opts);
            // Null when the picker is cancelled or returns no items.
            string path = res?.FirstOrDefault()?.Path.LocalPath;
            if (!string.IsNullOrEmpty(path))
            {
                if (Directory.Exists(path) || File.Exists(path))
                {
                    // If a folder was picked, only a file of exactly the missing file's name counts.
                    if ((File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        // The folder listing runs off the UI thread; this name comparison is
                        // case-sensitive, unlike the folder scan below.
                        if ((await Task.Run(() => Directory.GetFiles(path))).Any(e => Path.GetFileName(e).Equals(missingFile.GetFileName())))
                        {
                            _foundFilesList.Add(path + Path.DirectorySeparatorChar + missingFile.GetFileName());
                            MissingFiles.Remove(missingFile);
                        }
                    }
                    else if (Globals.AudioExtensions.Any(e => path.Contains(e, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        // A picked file is accepted when its path contains any known audio
                        // extension, even if its name differs from the missing one.
                        _foundFilesList.Add(path);
                        MissingFiles.Remove(missingFile);
                    }
                    // The scan runs whether or not the selected entry was resolved and uses the
                    // parent folder of the picked path.
                    await Task.Run(() => FindOtherMissingFilesInFolder(path));
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread, and any exception ends the scan without being reported.
        /// </summary>
        private async void FindOtherMissingFilesInFolder(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }
                // For a picked folder this is the folder's parent, not the folder itself.
                string folder = Path.GetDirectoryName(path);
                if (string.IsNullOrEmpty(folder))
                {
                    return;
                }
                string[] files = Directory.GetFiles(folder);
                if (!files.Any() || MissingFiles == null)
                {
                    return;
                }
                // A snapshot is needed because removals happen on the UI thread during the loop;
                // entries the picker already removed are missing from it, so they are not added
                // twice.
                foreach (MissingFile file in MissingFiles.ToList())
                {
                    // This is a case-insensitive match of the whole file name, so "a.wav" does not
                    // match "ba.wav".
                    string found = files.FirstOrDefault(f => string.Equals(Path.GetFileName(f), file.GetFileName(), StringComparison.InvariantCultureIgnoreCase));
                    if (string.IsNullOrEmpty(found))
                    {
                        continue;
                    }
                    // This runs off the UI thread, so the found file is added on the UI thread
                    // together with the removal. MissingFiles may already be null if the window
                    // has closed.
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        _foundFilesList.Add(found);
                        MissingFiles?.Remove(file);
                    });
                }
            }
            catch
            {
            }
        }

        private async void ListaFile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                // The Find button is enabled only when this change selects an item.
                if (e.AddedItems != null && e.AddedItems.Count > 0)
                {
                    FindFileButton.IsEnabled = true;
                }
                else
                {
                    FindFileButton.IsEnabled = false;
                }
            });
        }

        private void StartFillMissingFilesCollection()
        {
            // The posted work is not awaited, so the background task ends as soon as the loop is
            // queued.
            Dispatcher.UIThread.InvokeAsync(FillMissingFilesCollection);
        }

        private async Task FillMissingFilesCollection()
        {
            // On macOS the count text is moved 2 units lower.
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                ItemsCountText.Margin += new global::Avalonia.Thickness(0, 2, 0, 0);
            }

            // Both buttons stay disabled while entries are being added.
            ContinueAnywayButton.IsEnabled = false;
            FindFileButton.IsEnabled = false;
            foreach (string f in MissingFilesSourceList)
            {
                if (_cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                if (_initialLoadingSemaphore != null)
                {
                    // Each entry gets a fresh semaphore, so layout releases left over from earlier
                    // entries cannot let the next wait finish early.
                    _initialLoadingSemaphore.Dispose();
                    _initialLoadingSemaphore = null;
                }
                _initialLoadingSemaphore = new SemaphoreSlim(0);
                try
                {
                    MissingFiles.Add(new MissingFile(f));
                }
                catch { }
                try
                {
                    // Resumes after ListaFile raises LayoutUpdated for the newly added entry.
                    await _initialLoadingSemaphore.WaitAsync();
                }
                catch { }
                // This adds at least 30 ms per entry, so 100 entries take 3 seconds or more.
                await Task.Delay(30);
            }
            // This is also reached after cancellation, because the loop only breaks out.
            ContinueAnywayButton.IsEnabled = true;
            // The selection handler is attached only after loading, which keeps Find disabled
            // during the fill.
            ListaFile.SelectionChanged += ListaFile_SelectionChanged;
            if (ListaFile.SelectedItem != null)
            {
                FindFileButton.IsEnabled = true;
            }
        }
    }
}
