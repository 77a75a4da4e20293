/*
 * Shows a message dialog with a main text and one to three buttons. The constructors set the texts
 * and show the primary and secondary buttons only when labels for them are given. Each button
 * click first raises its own event. The close button always ends the dialog, and the primary and
 * secondary buttons do so unless their disable method was called. To end the dialog, a handler
 * releases the semaphore that ShowUntilClosedAsync is waiting on and then closes the window.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Collections;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using System.Threading.Tasks;
using Avalonia.Interactivity;
using System.Threading;
//para traducciones
using Renrozo.Resources;
namespace Renrozo
{
    public partial class MessageWindow : Window
    {
        public event EventHandler PrimaryButtonClickEvent;
        public event EventHandler SecondaryButtonClickEvent;
        public event EventHandler CloseButtonClickEvent;

        /// <summary>
        /// Stays null until ShowUntilClosedAsync creates it. Until then the handlers'
        /// null-conditional calls release nothing.
        /// </summary>
        SemaphoreSlim? _waitForCloseSemaphore;

        /// <summary>
        /// Defaults to the localized warning string from the resources.
        /// </summary>
        public string TitleText { get; set; } = Renrozo.Resources.Resources.Warning;

        /// <summary>
        /// When false, a primary click only raises its event and leaves the window open.
        /// </summary>
        bool _closeOnPrimaryButtonClick = true;

        bool _closeOnSecondaryButtonClick = true;

        public MessageWindow()
        {
            InitializeComponent(true);

        }
        public MessageWindow(string text)
        {
            InitializeComponent(true);

            MainText.Text = text;

        }

        /// <summary>
        /// With one label, only the close button is shown, and its text is replaced.
        /// </summary>
        public MessageWindow(string mainText, string alert)
        {
            InitializeComponent(true);

            MainText.Text = mainText;
            CloseButton.Content = alert;


        }

        /// <summary>
        /// With two labels, the first goes to the now visible primary button and the second to the
        /// close button.
        /// </summary>
        public MessageWindow(string mainText, string Button1, string Button2)
        {
            InitializeComponent(true);

            MainText.Text = mainText;
            CloseButton.Content = Button2;
           
            PrimaryButton.IsVisible = true;             
            PrimaryButton.Content = Button1;

        }

        public MessageWindow(string mainText, string Button1, string Button2, string Button3)
        {
            InitializeComponent(true);

            MainText.Text = mainText;
            CloseButton.Content = Button3;
           
            PrimaryButton.IsVisible = true;            
            PrimaryButton.Content = Button1;
            SecondaryButton.IsVisible = true;
            SecondaryButton.Content = Button2;
            // Only the three-button layout gives grid column index 2 a star share of the width
            // with at least 100 units.
            ButtonsGrid.ColumnDefinitions[2].MinWidth = 100;
            ButtonsGrid.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);

        }
    
        private void CloseButton_Click(object? sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Subscribers run before the release and Close, so the window is still open while they
            // run.
            CloseButtonClickEvent?.Invoke(sender, e);
            _waitForCloseSemaphore?.Release();
            _waitForCloseSemaphore?.Dispose();
            Close();

        }

        private void PrimaryButton_Click(object? sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        {

            PrimaryButtonClickEvent?.Invoke(sender, e);
            if (_closeOnPrimaryButtonClick)
            {

                _waitForCloseSemaphore?.Release();
                _waitForCloseSemaphore?.Dispose();
                Close();
            }
        }


        private void SecondaryButton_Click(object? sender, RoutedEventArgs e)
        {
            SecondaryButtonClickEvent?.Invoke(sender, e);
            if (_closeOnSecondaryButtonClick)
            {
                _waitForCloseSemaphore?.Release();
                _waitForCloseSemaphore?.Dispose();
                Close();
            }
        }
        /// <summary>
        /// Waits until the dialog is closed by one of its buttons.
        /// </summary>
        public async Task ShowUntilClosedAsync()
        {
                        
            // A zero initial count makes WaitAsync wait until a button handler calls Release.
            _waitForCloseSemaphore = new(0);
                        
            await _waitForCloseSemaphore.WaitAsync();
            
        }

        /// <summary>
        /// Must be called before the click to take effect.
        /// </summary>
        public void ClosePrimaryButtonOnClickDisable()
        {
            _closeOnPrimaryButtonClick = false;
        }

        public void CloseSecondaryButtonOnClickDisable()
        {
            _closeOnSecondaryButtonClick = false;
        }

    
    }
}
