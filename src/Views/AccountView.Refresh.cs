/*
 * Manages the account controller's lifetime for this view and sends UI work to the UI thread.
 * AttachController creates a controller, initializes the view, and only if that controller is
 * still current wires handlers, the navigation event and subscription notices. Leaving the page
 * calls the controller's checkout methods, and a false result runs DetachController.
 * DetachController unsubscribes, removes handlers and clears the controller field, which
 * AttachController compares by reference. The remaining methods reload data or push account, plan
 * tab and expiry state to controls through the dispatcher.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using Renrozo.Resources;
using ReactiveUI.Avalonia;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Pages;
using Models;

namespace Views
{
    public partial class AccountView : ReactiveUserControl<AccountViewModel>
    {
        private async void OnNavigatedFrom(object? sender, EventArgs e)
        {
            // A navigation source carrying a PlanCardInfo context is handed to the controller; any other
            // source takes the alternative call. Either way, a false result releases the
            // controller.
            if ((sender as PlanCard)?.DataContext is PlanCardInfo sender1)
            {
                if (!_accountController.OpenCheckout(sender1))
                {
                    await Dispatcher.UIThread.InvokeAsync(DetachController);
                }
            }
            else
            {
                if (!_accountController.CheckoutOpened())
                {
                    await Dispatcher.UIThread.InvokeAsync(DetachController);
                }
            }
        }

        private async Task RefreshAccountAsync()
        {
            await _accountController.ReloadAsync();
        }

        private async Task InitializeViewAsync()
        {
            // Thickness addition is component-wise, so on macOS a margin of (0,0,0,0) becomes
            // (0,8,0,0) and only the top grows.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                AbbonamentoStackPanel.Margin += new Thickness(0, 8, 0, 0);
                MainGrid.Margin += new Thickness(0, 8, 0, 0);
            }
            _accountController.ClearPlans();
            await TryRefreshAsync();
        }

        /// <summary>
        /// Any exception from RefreshAllAsync stops here, so InitializeViewAsync and the attach
        /// that awaits it still complete.
        /// </summary>
        private async Task TryRefreshAsync()
        {
            try
            {
                await RefreshAllAsync();
            }
            catch { }
        }

        #region event Control
        private async void AttachController()
        {
            // Keeping a local reference lets the check after the await notice that
            // DetachController cleared the field, or that a newer attach replaced it.
            var controller = _accountController = new AccountController();
            await Dispatcher.UIThread.InvokeAsync(InitializeViewAsync);
            // The page left before it had loaded: its controller is already released.
            if (_accountController != controller)
                return;
            AttachHandlers();
            _dataContext.NavigatedFrom += OnNavigatedFrom;
            ShowSubscriptionNotices();
        }

        public async void DetachController()
        {
            // Unsubscribing first stops further navigation from reaching the controller, and the
            // field is cleared only after the handlers are removed on the UI thread.
            _dataContext.NavigatedFrom -= OnNavigatedFrom;
            await Dispatcher.UIThread.InvokeAsync(DetachHandlers);
            _accountController = null;
        }

        private async void ReloadAccounts()
        {
            ((ControllerBase)_accountController)?.BeginWork(null);
            await Task.Delay(50);
            await Task.Run(ReloadAccount);
            _accountController?.EndWork();
            await Dispatcher.UIThread.InvokeAsync(UpdateAccountView);
        }

        private async Task UpdateViewAsync()
        {
            await Dispatcher.UIThread.InvokeAsync(ShowAccount);
        }

        private async Task UpdateStateAsync()
        {
            await Dispatcher.UIThread.InvokeAsync(ApplyPlanTab);
        }

        private async Task ShowExpirationAsync()
        {
            // The plan end is read before switching threads; a missing value, or one earlier than
            // now such as yesterday, shows the NoneF text.
            var expiration = ((FixSettings)((ControllerBase)_accountController).GetSettings()).PlanEnd();
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                if (!expiration.HasValue || expiration < DateTime.Now)
                {
                    DataScadenzaAbbonamentoText.Text = Renrozo.Resources.Resources.NoneF;
                }
                else
                {
                    DataScadenzaAbbonamentoText.Text = expiration.Value.ToString(global::a.xt.똲똏(), new System.Globalization.CultureInfo(global::a.xt.똶()));
                }
            });
        }
        #endregion
    }
}
