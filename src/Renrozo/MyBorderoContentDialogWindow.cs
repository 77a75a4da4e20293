/*
 * A dialog window, sized slightly smaller than the manager's window, that passes on the content
 * dialog's shown and closed notifications from MyBorderosUserControl through its own events. It
 * subscribes once opened. When the dialog reports it was shown, the window passes that on and
 * closes itself. Closing detaches both handlers and hands the window to
 * WindowPlacerService.MinimizeWindows.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Renrozo.Base.Element;
using Renrozo.Base.Layout;
using Renrozo.Backend.Functions;
using Renrozo.Base.ViewModels;

namespace Renrozo
{
    public partial class MyBorderoContentDialogWindow : Window
    {
        #region Properties & Events

        /// <summary>
        /// A public delegate field rather than an event, so outside code can assign or invoke it
        /// directly.
        /// </summary>
        public EventHandler? CloseButtonClickEvent;
        public event EventHandler<MyBorderoContentDialogEventArgs>? MyBorderoContentDialogShowed;

        public event EventHandler<MyBorderoContentDialogEventArgs>? MyBorderoContentDialogClosed;

        #endregion Properties & Events

        #region Constructors

        public MyBorderoContentDialogWindow()
        {
            InitializeComponent();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Each dimension is 60 smaller than the manager's window, e.g. 800x600 gives 740x540.
            Height = MyBorderoContentDialogManager.Window.Height - 60;
            Width = MyBorderoContentDialogManager.Window.Width - 60;
        }

        #endregion Constructors

        #region Events

        private void OnOpened(object? sender, EventArgs e)
        {
            // Attached only once opened and detached in OnClosed, so a closed window stops
            // relaying.
            MyBorderosUserControl.MyBorderoContentDialogShowed += OnMyBorderoContentDialogShowed;
            MyBorderosUserControl.MyBorderoContentDialogClosed += OnMyBorderoContentDialogClosed;
        }

        private void OnMyBorderoContentDialogClosed(object? sender, MyBorderoContentDialogEventArgs e)
        {
            MyBorderosUserControl.MyBorderoContentDialogClosed -= OnMyBorderoContentDialogClosed;
            MyBorderoContentDialogClosed?.Invoke(sender, e);
        }

        private void OnMyBorderoContentDialogShowed(object? sender, MyBorderoContentDialogEventArgs e)
        {
            // Detaching first means this window passes on a single shown notification before
            // closing itself.
            MyBorderosUserControl.MyBorderoContentDialogShowed -= OnMyBorderoContentDialogShowed;
            MyBorderoContentDialogShowed?.Invoke(sender, e);
            Close();
        }

        private void OnClosed(object? sender, EventArgs e)
        {
            // Removing a handler that is already detached has no effect, so this is harmless after
            // the earlier detaches.
            MyBorderosUserControl.MyBorderoContentDialogClosed -= OnMyBorderoContentDialogClosed;
            MyBorderosUserControl.MyBorderoContentDialogShowed -= OnMyBorderoContentDialogShowed;
            WindowPlacerService.MinimizeWindows(this);
        }
        private void CloseButton_Click(object? sender, RoutedEventArgs e)
        {
            // Listeners run before Close, while the window is still open.
            CloseButtonClickEvent?.Invoke(sender, e);
            Close();
        }
        #endregion Events
    }
}
