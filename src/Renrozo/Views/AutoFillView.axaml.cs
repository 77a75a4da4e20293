// The code of Views/AutoFillView.axaml: the final review as one table (its rows the final review
// controller's FinalReviewController, shown through AutoFillRow), with listening, insert, CSV and bordero import, and
// "continue" saving the bordero and going on to the sending page.
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using ReactiveUI;
using ReactiveUI.Avalonia;

namespace Renrozo
{
    /// <summary>A final review row as the table shows it.</summary>
    public class AutoFillRow(global::Models.FinalReviewRow row) : ReactiveObject
    {
        public global::Models.FinalReviewRow Row { get; } = row;
        public string? Title { get => Row.TrackTitle; set { Row.TrackTitle = value; Changed(); } }
        public string? Artist { get => Row.TrackArtist; set { Row.TrackArtist = value; Changed(); } }
        public string? Composers { get => Row.TrackCompositor; set { Row.TrackCompositor = value; Changed(); } }
        public string? SourcePath => Row.FileName;
        public TimeSpan? Duration => null;
        /// <summary>It lacks its title, or both artist and composer.</summary>
        public bool Error => !Row.IsValid;
        /// <summary>Complete, but without a composer.</summary>
        public bool Warning => Row.IsValid && string.IsNullOrWhiteSpace(Row.TrackCompositor);
        public object? ConflictingAssociation => null;
        public object? ConflictingAssociationCandidates => null;
        public string MissingAssociationLiteral => Error ? Renrozo.Resources.Resources.BorderoSongIncomplete : string.Empty;

        private void Changed()
        {
            this.RaisePropertyChanged(nameof(Error));
            this.RaisePropertyChanged(nameof(Warning));
            this.RaisePropertyChanged(nameof(MissingAssociationLiteral));
        }
    }

    public class AutoFillViewModel : global::Views.PageViewModel
    {
        public AutoFillViewModel(IScreen screen)
        {
            HostScreen = screen;
            Controller.NewBordero();
            Controller.Rows.CollectionChanged += (_, _) => Dispatcher.UIThread.Post(Sync);
        }

        public Pages.FinalReviewController Controller { get; } = new();

        public ObservableCollection<AutoFillRow> FillSongsRows { get; } = new();

        private void Sync()
        {
            FillSongsRows.Clear();
            foreach (var row in Controller.Rows)
                FillSongsRows.Add(new AutoFillRow(row));
        }

        /// <summary>Saves the bordero, then goes on to the sending page; false when a row is incomplete.</summary>
        public async Task<bool> ContinueAsync()
        {
            if (!await Controller.SaveAsync())
                return false;
            HostScreen.Router.NavigateAndReset.Execute(new Pages.SendViewModel(HostScreen)).Subscribe();
            return true;
        }
    }
}

namespace Renrozo.Converters
{
    public static class StringFormatConverters
    {
        public static readonly IValueConverter TimeSpanToStringConverter =
            new FuncValueConverter<TimeSpan?, string>(time => time is { } t ? t.ToString(t.TotalHours >= 1 ? @"h\:mm\:ss" : @"m\:ss", CultureInfo.CurrentCulture) : string.Empty);
    }

    /// <summary>The icon of a row's source: none for a song entered by hand, a blank placeholder for a file.</summary>
    public static class SourcePathConverters
    {
        public static readonly IValueConverter SourcePathConverter = new FuncValueConverter<string?, Bitmap?>(path =>
            string.IsNullOrEmpty(path) ? null : a.똨.이니셜라이즈콤포넌트네임.Blank);
    }
}

namespace Renrozo.Views
{
    public partial class AutoFillView : ReactiveUserControl<AutoFillViewModel>
    {
        public AutoFillView()
        {
            InitializeComponent();
            DataContextChanged += (_, _) => MessageBox.Text = ViewModel?.Controller.Bordero.Name;
        }

        /// <summary>The source and the row's state columns are shown.</summary>
        public bool ManageProcessInfosVisible { get; set; } = true;

        private Pages.FinalReviewController Controller => ViewModel!.Controller;

        private void OnKeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete && DataGridTracks.SelectedItem is AutoFillRow row && e.Source is not TextBox)
                Controller.Remove(row.Row);
        }

        /// <summary>A press outside the rows clears the choice.</summary>
        private void OnDataGridRowPressed(object? sender, PointerPressedEventArgs e)
        {
            if (ReferenceEquals(sender, e.Source) && sender is not DataGrid)
                DataGridTracks.SelectedItem = null;
        }

        private void OnDataGridRowSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (DataGridTracks.SelectedItem is { } row)
                DataGridTracks.ScrollIntoView(row, null);
        }

        private void OnTracksStateRowLoading(object? sender, DataGridRowEventArgs e) =>
            e.Row.Classes.Set("error", e.Row.DataContext is AutoFillRow { Error: true });

        private void OnTextBoxLostFocus(object? sender, RoutedEventArgs e) => Controller.Bordero.Name = MessageBox.Text ?? string.Empty;

        /// <summary>Listening starts; stopped, the songs it recognised join the rows.</summary>
        private async void OnStartStopClick(object? sender, RoutedEventArgs e)
        {
            var listening = Controller.IsListening();
            await Controller.ToggleListeningAsync(listening);
            if (listening)
                Controller.ProcessSongs();
            BtnCancel.IsVisible = Controller.IsListening();
        }

        /// <summary>Listening stops, and what it recognised is left out.</summary>
        private async void OnCancelClick(object? sender, RoutedEventArgs e)
        {
            await Controller.ToggleListeningAsync(true);
            BtnCancel.IsVisible = false;
        }

        private void OnInsertClick(object? sender, RoutedEventArgs e)
        {
            var row = Controller.AddManualRow();
            Dispatcher.UIThread.Post(() => DataGridTracks.SelectedItem = ViewModel!.FillSongsRows.FirstOrDefault(r => r.Row == row));
        }

        private async void OnImportFileClick(object? sender, RoutedEventArgs e)
        {
            var files = await TopLevel.GetTopLevel(this)!.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                AllowMultiple = false,
                FileTypeFilter = [new FilePickerFileType("CSV") { Patterns = ["*.csv"] }],
            });
            if (files.Count > 0 && files[0].TryGetLocalPath() is { } path)
                await new global::Views.SongsImporter(null!, null!).ImportFromCsvAsync(path, Controller, CancellationToken.None);
        }

        /// <summary>The songs chosen in a saved bordero join the rows.</summary>
        private void OnImportFromBorderoClick(object? sender, RoutedEventArgs e)
        {
            var dialog = new global::Views.ImportBorderoWindow();
            dialog.MyBorderoContentDialogShowed += (_, args) => args.Dialog!.ExportSongsRequested += async (_, songs) =>
            {
                foreach (var song in songs ?? new())
                    await Controller.AddRowAsync(song);
            };
            global::Views.DialogOpener.Open(dialog);
        }

        private async void OnContinueClick(object? sender, RoutedEventArgs e)
        {
            if (!await ViewModel!.ContinueAsync())
                global::Views.DialogOpener.Open(new global::Views.PageMessageWindow(Renrozo.Resources.Resources.BorderoSongIncomplete, Renrozo.Resources.Resources.Ok));
        }
    }
}
