/*
 * Code-behind for an info page. On initialization it nudges the layout on macOS, creates a
 * controller and subscribes to the view model's navigated-from event, which later releases that
 * controller. The log button shows a modal dialog that collects a comment, asks for consent,
 * writes the comment as an error entry and then uploads the log through the controller. The
 * remaining buttons open fixed web links through ProcessLauncher.
 */
using System;
using System.Runtime.InteropServices;
using global::Avalonia.Controls;
using Avalonia.Interactivity;
using ReactiveUI.Avalonia;
using Renrozo.Helpers;
using Renrozo.Models;
using Renrozo.ViewModels;
using Renrozo.Controllers;
using TELREZO.Managers;
using global::Avalonia.Threading;

namespace Renrozo.Views {
    public partial class Info: ReactiveUserControl<Pages.InfoViewModel> {
        InfoController? _infoController;
        /// <summary>
        /// Yields null when DataContext is unset or of another type; OnInitialized assumes it is
        /// already the info view model.
        /// </summary>
        Pages.InfoViewModel? _dataContext => DataContext as Pages.InfoViewModel;

        public Info() {
            InitializeComponent();
        }

        protected override void OnInitialized() {
            base.OnInitialized();
            // Adds 8 units to the top margin only when running on macOS.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) MainGrid.Margin += new global::Avalonia.Thickness(0, 8, 0, 0);
            _infoController = new InfoController();
            _dataContext!.NavigatedFrom += Viewmodel_NavigatedFrom;
        }

        private void Viewmodel_NavigatedFrom(Object? sender, EventArgs e) {
            // The handler removes itself, so it runs only once per subscription.
            _dataContext!.NavigatedFrom -= Viewmodel_NavigatedFrom;
            _infoController = null;
        }

        private async void LogButton_Click(Object? sender, RoutedEventArgs e) {
            Boolean abort = false;
            String logComment = String.Empty;
            SendLogDialog confirmationWithEntryRow = new();
            // These local handlers capture abort and logComment, which are read after the modal
            // dialog returns.
            void ConfirmationWithEntryRow_Closed(Object? sender, EventArgs e) {
                abort = true;
            }
            confirmationWithEntryRow.CloseButtonClicked += ConfirmationWithEntryRow_Closed;
            void ConfirmationWithEntryRow_Confirmed(Object? sender, String e) {
                logComment = e;
            }
            confirmationWithEntryRow.PrimaryButtonClicked += ConfirmationWithEntryRow_Confirmed;
            confirmationWithEntryRow.Enqueue(first: false);
            await confirmationWithEntryRow.DialogShowAsyncModal();
            // Both handlers are detached once the dialog has closed.
            confirmationWithEntryRow.CloseButtonClicked -= ConfirmationWithEntryRow_Closed;
            confirmationWithEntryRow.PrimaryButtonClicked -= ConfirmationWithEntryRow_Confirmed;
            // A close-button click cancels the send; if neither event fires, the send proceeds
            // with an empty comment.
            if (abort) return;
            if (!await LoggingManager.ConfirmLogSending(true)) return;
            // The comment is appended to the UserLog resource text and written synchronously
            // before SendLog runs.
            LoggingManager.WriteErrorToFileSync(new Exception(Renrozo.Resources.Resources.UserLog + logComment));
            Boolean result = await _infoController!.SendLog(false);
            // Only a true result raises a notification, marshalled to the UI thread; false shows
            // nothing here.
            if (result) await Dispatcher.UIThread.InvokeAsync(static () => global::Views.ControllerBase.ShowNotification(new NotificationMessage(Renrozo.Resources.Resources.Warning, Renrozo.Resources.Resources.LogUploaded, type: global::Avalonia.Controls.Notifications.NotificationType.Information)));
        }

        /// <summary>
        /// Each link button passes one fixed link to ProcessLauncher.
        /// </summary>
        private void TACButton_Click(Object? sender, RoutedEventArgs e) => ProcessLauncher.Open(global::Models.WebLinks.Terms);

        private void EULAButton_Click(Object? sender, RoutedEventArgs e) => ProcessLauncher.Open(global::Models.WebLinks.Eula);

        private void RenrozoWebButton_Click(Object? sender, RoutedEventArgs e) => ProcessLauncher.Open(global::Models.WebLinks.Support);

        private void FacebookButton_Click(Object? sender, RoutedEventArgs e) => ProcessLauncher.Open(global::Models.WebLinks.Facebook);

        private void InstagramButton_Click(Object? sender, RoutedEventArgs e) => ProcessLauncher.Open(global::Models.WebLinks.Instagram);

        private void YouTubeButton_Click(Object? sender, RoutedEventArgs e) => ProcessLauncher.Open(global::Models.WebLinks.YouTube);
    }
}
