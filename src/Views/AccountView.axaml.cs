using Avalonia.Controls;
using Avalonia.Interactivity;
using ReactiveUI.Avalonia;

using AccountController = global::Pages.AccountController;
using AccountViewModel = global::Pages.AccountViewModel;

namespace Views
{
    public partial class AccountView : ReactiveUserControl<AccountViewModel>
    {
        private AccountController _accountController;

        /// <summary>
        /// This is null whenever DataContext is not an AccountViewModel.
        /// </summary>
        private AccountViewModel? _dataContext => DataContext as AccountViewModel;

        public AccountView()
        {
            InitializeComponent();
        }

        private void AccountButton_Click(object? sender, RoutedEventArgs e)
        {
            _accountController.OpenCustomerPage();
        }

        /// <summary>
        /// Whichever button carries the 똜뙮 class has its grid shown; that button is switched to 똜똵
        /// and the other button to 똜뙮. Each call therefore swaps the two buttons' classes.
        /// </summary>
        private void TogglePlansView()
        {
            if (AbbonamentiLiveButton.Classes.Contains(a.xt.똜뙮()))
            {
                AbbonamentiLiveGridView.IsVisible = true;
                AbbonamentiNoLiveGridView.IsVisible = false;
                AbbonamentiLiveButton.Classes.Clear();
                AbbonamentiLiveButton.Classes.Add(a.xt.똜똵());
                AbbonamentiNoLiveButton.Classes.Clear();
                AbbonamentiNoLiveButton.Classes.Add(a.xt.똜뙮());
                // This return is needed. Without it, the second check would now find 똜뙮 on the
                // no-live button and immediately undo the swap.
                return;
            }
            if (AbbonamentiNoLiveButton.Classes.Contains(a.xt.똜뙮()))
            {
                AbbonamentiNoLiveGridView.IsVisible = true;
                AbbonamentiLiveGridView.IsVisible = false;
                AbbonamentiLiveButton.Classes.Clear();
                AbbonamentiLiveButton.Classes.Add(a.xt.똜뙮());
                AbbonamentiNoLiveButton.Classes.Clear();
                AbbonamentiNoLiveButton.Classes.Add(a.xt.똜똵());
            }
        }

        private void ShowCantOpenBrowser()
        {
            var dialog = new PageMessageWindow(Renrozo.Resources.Resources.CantOpenBrowser, Renrozo.Resources.Resources.Ok);
            // EndWork runs before the dialog is shown and is skipped when there is no controller.
            _accountController?.EndWork();
            DialogOpener.Open(dialog, false, null, false);
        }

        private void RefreshViewModel()
        {
            _dataContext.ReloadAccountPage();
        }

        /// <summary>
        /// The two class sets depend on IsLivePlan(). The other branch's classes are removed before its own
        /// are added, so a panel never holds classes from both sets after a switch.
        /// </summary>
        private void ApplyCounterClasses()
        {
            if (_accountController.IsLivePlan())
            {
                AbbonamentoHoursStackPanel.Classes.Remove(a.xt.똜뙐());
                AbbonamentoSongsStackPanel.Classes
                    .Remove(a.xt.똜똹());
                AbbonamentoLiveHoursStackPanel.Classes
                .Add(a.xt.똜뙭());
                AbbonamentoHoursStackPanel.Classes.Add(
                    a.xt.똜똓());
                AbbonamentoSongsStackPanel.Classes
                .Add(a.xt.똜뙥());
                return;
            }
            AbbonamentoLiveHoursStackPanel.Classes
                .Remove(a.xt.똜뙭());
            AbbonamentoHoursStackPanel.Classes
                .Remove(a.xt.똜똓());
            AbbonamentoSongsStackPanel.Classes
                .Remove(a.xt.똜뙥());
            AbbonamentoHoursStackPanel.Classes.Add(
                a.xt.똜뙐());
            AbbonamentoSongsStackPanel.Classes
            .Add(a.xt.똜똹());
        }

        /// <summary>
        /// Only the set for the current IsLivePlan() result is removed. If IsLivePlan() changed since
        /// ApplyCounterClasses ran, the previously added classes stay.
        /// </summary>
        private void ClearCounterClasses()
        {
            if (_accountController.IsLivePlan())
            {
                AbbonamentoLiveHoursStackPanel.Classes
                    .Remove(a.xt.똜뙭());
                AbbonamentoHoursStackPanel.Classes
                    .Remove(a.xt.똜똓());
                AbbonamentoSongsStackPanel.Classes
                    .Remove(a.xt.똜뙥());
                return;
            }
            AbbonamentoHoursStackPanel.Classes.Remove(
                a.xt.똜뙐());
            AbbonamentoSongsStackPanel.Classes
                .Remove(a.xt.똜똹());
        }
    }
}
