#pragma warning disable XAML1014
#pragma warning disable XAML1, XAC1003

using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Renrozo.Resources;
using Resources = Renrozo.Resources.Resources;
namespace Renrozo.Views
{
    /// <summary>
    /// A window that allows the user to send a log comment and provides options to cancel or confirm the action.
    /// </summary>
    /// <remarks>The dialog includes a text box for entering a log comment and buttons to either cancel or send
    /// the log. This window can be used to collect user feedback or annotations before logging an action.</remarks>
    public partial class SendLogDialog : Window
    {
        /// <summary>
        /// Raised by Send with the current comment text, before the dialog closes; the text can be
        /// null if nothing was typed.
        /// </summary>
        private EventHandler<string>? PrimaryButtonClickEvent;
        private EventHandler? CloseButtonClickEvent;
        private SemaphoreSlim? _waitForCloseSemaphore;

        public event EventHandler<string>? PrimaryButtonClicked
        {
            add => PrimaryButtonClickEvent += value;
            remove => PrimaryButtonClickEvent -= value;
        }

        public event EventHandler? CloseButtonClicked
        {
            add => CloseButtonClickEvent += value;
            remove => CloseButtonClickEvent -= value;
        }

        public SendLogDialog()
        {
            // Loads the layout that defines LogCommentText and wires the Click handlers to the
            // buttons.
            InitializeComponent(true);
        }

        private void CloseButtonClick(object? sender, RoutedEventArgs e)
        {
            CloseButtonClickEvent?.Invoke(sender, e);

            // Release before Dispose so a caller awaiting DialogShowAsyncModal resumes; without
            // the Release that await never completes. Null-conditional because the dialog can be
            // closed without ever being awaited.
            _waitForCloseSemaphore?.Release();
            _waitForCloseSemaphore?.Dispose();

            Close();
        }

        private void PrimaryButtonClick(object? sender, RoutedEventArgs e)
        {
            // The comment is read here, while the window is still open, and handed to subscribers
            // as the event argument.
            PrimaryButtonClickEvent?.Invoke(sender, LogCommentText.Text);

            _waitForCloseSemaphore?.Release();
            _waitForCloseSemaphore?.Dispose();

            Close();
        }

        /// <summary>
        /// Asynchronously waits until the dialog is closed by one of its buttons.
        /// </summary>
        /// <returns>Task that completes when the dialog is closed.</returns>
        public async Task DialogShowAsyncModal()
        {
            // Starts at zero so the await blocks until a button releases it. Each call replaces
            // the previous semaphore.
            _waitForCloseSemaphore = new SemaphoreSlim(0);
            await _waitForCloseSemaphore.WaitAsync();
        }
    }
}
