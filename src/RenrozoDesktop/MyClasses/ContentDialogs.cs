using System.Collections.ObjectModel;
using Renrozo;
using Renrozo.Views;

namespace MyClasses
{
    /// <summary>
    /// An observable list the bordero dialogs fill and empty.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>, IDisposable
    {
        /// <summary>
        /// Empties the list; a disposed list still takes Clear.
        /// </summary>
        public void Dispose() => Clear();
    }
}

namespace RenrozoDesktop.MyClasses
{
    /// <summary>
    /// Where a bordero dialog was opened from.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// A bordero sent to SIAE as a music programme.
        /// </summary>
        public const string CreateANormalPlaylist = nameof(CreateANormalPlaylist);

        public const string ViewArchive = nameof(ViewArchive);

        /// <summary>
        /// A bordero kept only in the local database.
        /// </summary>
        public const string LocalPlaylist = nameof(LocalPlaylist);
    }

    /// <summary>
    /// What a bordero dialog is opened for.
    /// </summary>
    public enum ContentDialogAction
    {
        CreateACopy,
        ExportSongsFromBordero,
        ViewBorderoOnDevice,
    }

    /// <summary>
    /// The one main window, as the dialogs size themselves on it.
    /// </summary>
    public static class GlobalData
    {
        public static Avalonia.Controls.Window MainWindow => Renrozo.MainWindow.Instance!;
    }

    /// <summary>
    /// A wait notice with its text; with interactive, Escape closes it.
    /// </summary>
    public class WaitingDialog : LoadingWindow
    {
        public WaitingDialog(string text, bool interactive)
        {
            _ = UpdateText(text);
            if (interactive)
                _ = StartInteractivity();
        }
    }

    /// <summary>
    /// The questions and wait notices of the bordero dialog.
    /// </summary>
    public class ContentDialogController
    {
        private WaitingDialog? waitingDialog;

        /// <summary>
        /// Asks whether the renamed bordero takes today's date instead of the given one.
        /// </summary>
        public async Task<bool> ShowAssignNewDateDialog(DateTime date, string name)
        {
            var confirmed = false;
            var dialog = new MessageWindow(string.Format(Renrozo.Resources.Resources.AssignNewDate, name, date), Renrozo.Resources.Resources.Yes, Renrozo.Resources.Resources.No);
            dialog.PrimaryButtonClickEvent += (_, _) => confirmed = true;
            // Over the bordero dialog that asks, which holds the head of the dialog queue.
            await dialog.ShowDialog(GlobalData.MainWindow.OwnedWindows.LastOrDefault() ?? GlobalData.MainWindow);
            return confirmed;
        }

        /// <summary>
        /// Covers the dialog with the wait notice until HideMainContentDialog.
        /// </summary>
        public void HideWaitingDialog(WaitingDialog dialog)
        {
            waitingDialog = dialog;
            dialog.Enqueue(first: true);
        }

        public void HideMainContentDialog() => waitingDialog?.CloseLoadingWindow();
    }
}
