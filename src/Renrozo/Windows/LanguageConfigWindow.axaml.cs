/*
 * Lets the user map the header fields of a playlist file to track title, artist, compositor and
 * file columns, then reports the choice. On open, the header fields are read from the file path
 * and loaded into four combo boxes. The selection handlers store each choice in a private field,
 * and the OK button packs these fields into PlaylistImportEventArgs and raises PrimaryButtonClick.
 * A caller can await WaitForCloseAsync, which is released when either button or the Closed handler
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Interactivity;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Styling;
using System.IO;
using Renrozo.Resources;

namespace Renrozo.Windows
{
    public partial class LanguageConfigWindow : Window
    {
        /// <summary>
        /// Backing delegate for the custom event accessors below, invoked directly by the OK
        /// handler.
        /// </summary>
        private EventHandler<global::Models.PlaylistImportEventArgs>? PrimaryButtonClickEvent;

        public event EventHandler<global::Models.PlaylistImportEventArgs>? PrimaryButtonClick
        {
            add => PrimaryButtonClickEvent += value;
            remove => PrimaryButtonClickEvent -= value;
        }

        private EventHandler? CloseButtonClickEvent;

        public event EventHandler? CloseButtonClick
        {
            add => CloseButtonClickEvent += value;
            remove => CloseButtonClickEvent -= value;
        }

        private string? TrackTitleField { get; set; }
        private string? TrackArtistField { get; set; }
        private string? TrackCompositorField { get; set; }
        private string? TrackFileField { get; set; }

        /// <summary>
        /// When false, OK raises the event but leaves the window open and the waiter unreleased.
        /// </summary>
        private bool _closeOnPrimaryButtonClick = true;

        private readonly string _filePath;

        /// <summary>
        /// Created only by WaitForCloseAsync, so a release before that call finds null and does
        /// nothing.
        /// </summary>
        private SemaphoreSlim? _waitForCloseSemaphore;
        private List<string>? Fields { get; set; }

        public LanguageConfigWindow()
        {
            InitializeComponent(true);
        }

        public LanguageConfigWindow(string filePath)
        {
            _filePath = filePath;

            InitializeComponent(true);
        }

        private void CloseButton_OnClickEvent(object sender, RoutedEventArgs e)
        {
            CloseButtonClickEvent?.Invoke(sender, e);
            // Release, dispose and null out before Close, because Close raises Closed, whose
            // handler would otherwise release an already disposed semaphore.
            _waitForCloseSemaphore?.Release();
            _waitForCloseSemaphore?.Dispose();
            _waitForCloseSemaphore = null;
            Close();
        }

        private void OkButton_OnClickEvent(object sender, RoutedEventArgs e)
        {
            var data = new global::Models.PlaylistImportEventArgs
            {
                Title = global::Models.TagNames.FileName(_filePath),
                FilePath = _filePath,
                TrackTitleField = TrackTitleField,
                TrackArtistField = TrackArtistField,
                TrackCompositorField = TrackCompositorField,
                TrackFileField = TrackFileField
            };
            // Raised before closing, so handlers run while the window is still open.
            PrimaryButtonClickEvent?.Invoke(sender, data);

            if (!_closeOnPrimaryButtonClick)
            {
                return;
            }

            _waitForCloseSemaphore?.Release();
            _waitForCloseSemaphore?.Dispose();
            _waitForCloseSemaphore = null;
            Close();
        }

        public async Task WaitForCloseAsync()
        {
            // Initial count zero makes WaitAsync block until one of the close paths calls Release.
            _waitForCloseSemaphore = new SemaphoreSlim(0);
            await _waitForCloseSemaphore.WaitAsync();
        }

        /// <summary>
        /// Selection handlers are hooked here and unhooked in the Closed handler.
        /// </summary>
        private async void LanguageConfigWindow_OnOpened(object? sender, EventArgs e)
        {
            TrackTitleComboBox.SelectionChanged += TrackTitleComboBoxSelectionChanged;

            TrackArtistComboBox.SelectionChanged += TrackArtistComboBoxSelectionChanged;

            TrackCompositorComboBox.SelectionChanged += TrackCompositorComboBoxSelectionChanged;

            TrackFileComboBox.SelectionChanged += TrackFileComboBoxSelectionChanged;

            Fields = global::Models.CsvPlaylistReader.ReadHeaderFields(_filePath);

            if (!Fields.Any())
            {
                // A file with no header fields closes the window at once, and the Closed handler
                // then releases any waiter.
                await Dispatcher.UIThread.InvokeAsync(Close);
                return;
            }

            try
            {
                var titleItems = TrackTitleComboBox.Items;
                var artistItems = TrackArtistComboBox.Items;
                var compositorItems = TrackCompositorComboBox.Items;
                var fileNameItems = TrackFileComboBox.Items;

                // Any exception while filling the lists is swallowed by the catch below, leaving
                // the window open.
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // The title list gets no NoneM entry, so a real column must be picked, and
                    // only that pick enables OK.
                    Fields.ForEach(f => titleItems.Add(f));
                    artistItems.Add(Renrozo.Resources.Resources.NoneM);
                    Fields.ForEach(f => artistItems.Add(f));
                    compositorItems.Add(Renrozo.Resources.Resources.NoneM);
                    Fields.ForEach(f => compositorItems.Add(f));
                    fileNameItems.Add(Renrozo.Resources.Resources.NoneM);
                    Fields.ForEach(f => fileNameItems.Add(f));
                    // For example, a path ending in list.csv gives the FileImport text, a space,
                    // then list.csv.
                    TitleTextBlock.Text =
                        Renrozo.Resources.Resources.FileImport +  ' ' + Path.GetFileName(_filePath);
                });
            }
            catch
            {
                // ignored
            }
        }

        private void LanguageConfigWindow_OnClosed(object? sender, EventArgs e)
        {
            TrackTitleComboBox.SelectionChanged -= TrackTitleComboBoxSelectionChanged;

            TrackArtistComboBox.SelectionChanged -= TrackArtistComboBoxSelectionChanged;

            TrackCompositorComboBox.SelectionChanged -= TrackCompositorComboBoxSelectionChanged;

            TrackFileComboBox.SelectionChanged -= TrackFileComboBoxSelectionChanged;

            // Closed by the title bar, or at once for a file with no fields: the waiter is
            // released here, as the buttons do.
            _waitForCloseSemaphore?.Release();
            _waitForCloseSemaphore?.Dispose();
            _waitForCloseSemaphore = null;
        }

        private void TrackTitleComboBoxSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            // Picking a title is what enables the OK button.
            TrackTitleField = e.AddedItems[0]?.ToString();
            PrimaryButton.IsEnabled = true;
        }

        private void TrackCompositorComboBoxSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            var item = e.AddedItems[0]?.ToString();

            // Choosing NoneM stores an empty string, while never choosing leaves null, so event
            // receivers can see either value.
            TrackCompositorField = item == Renrozo.Resources.Resources.NoneM ? string.Empty : item;
        }

        private void TrackArtistComboBoxSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            var item = e.AddedItems[0]?.ToString();

            TrackArtistField = item == Renrozo.Resources.Resources.NoneM ? string.Empty : item;
        }

        private void TrackFileComboBoxSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            var item = e.AddedItems[0]?.ToString();

            TrackFileField = item == Renrozo.Resources.Resources.NoneM ? string.Empty : item;
        }
    }
}
