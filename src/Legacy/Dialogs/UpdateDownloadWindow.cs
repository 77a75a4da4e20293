/*
 * Shows a window that downloads an installer from a given link while a progress bar tracks it,
 * then runs the downloaded file and shuts the application down. Opening the window starts
 * DownloadAsync, which attaches progress and completion handlers to the shared UpdateDownloader
 * instance, awaits the download and detaches the handlers whether it succeeded or not. The close
 * button cancels that shared download before closing.
 */
using AppCore;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Renrozo.Resources;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Legacy.Dialogs
{
    public partial class UpdateDownloadWindow : Window
    {
        public string TitleText { get; set; } = Renrozo.Resources.Resources.Warning;

        public EventHandler CloseButtonClickEvent;

        private string _downloadLink;
        public UpdateDownloadWindow() { InitializeComponent(); }

        public UpdateDownloadWindow(string message, string downloadLink, bool hideCloseButton)
        {
            InitializeComponent();
            _downloadLink = downloadLink;

            // With the button hidden, the user cannot stop the download from this window.
            if (hideCloseButton)
            {
                CloseButton.IsVisible = false;
            }
        }

        private async void OnOpened(object sender, EventArgs e) => await DownloadAsync();

        private void OnCloseButtonClick(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            UpdateDownloader.Instance.CancelDownload();
            Close();
        }

        private async Task DownloadAsync()
        {
            UpdateDownloader.Instance.SubscribeDownloadCompleted(OnDownloadCompleted);
            UpdateDownloader.Instance.SubscribeProgressChanged(OnDownloadProgressChanged);

            try
            {
                // Any exception is swallowed, so a failed or cancelled download just leads to the
                // window closing.
                await UpdateDownloader.Instance.DownloadAsync(_downloadLink, DownloadTarget.Installer);
            }
            catch
            {
            }
            finally
            {
                UpdateDownloader.Instance.UnsubscribeDownloadCompleted(OnDownloadCompleted);
                UpdateDownloader.Instance.UnsubscribeProgressChanged(OnDownloadProgressChanged);
            }

            await Dispatcher.UIThread.InvokeAsync(Close);
        }

        private void OnDownloadProgressChanged(object sender, int progress) => DownloadProgress.Value = progress;

        private void OnDownloadCompleted(object sender, string filePath)
        {
            // Shutdown happens only if the process reports it started.
            if (StartProcess(filePath))
                AppLifetime.Current().Shutdown();
        }

        private bool StartProcess(string filePath) => new Process { StartInfo = new ProcessStartInfo(filePath) { UseShellExecute = true } }.Start();
    }
}
