/*
 * Hosts routed pages by creating its own RouterViewModel and, once the control is loaded, asking
 * it to show its first page. Public methods switch pages by passing a page view model type to the
 * router's NavigateAsync. Each navigation runs through the UI dispatcher, so callers on other
 * threads can use these methods.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Threading;
using ReactiveUI.Avalonia;
namespace Views
{
    public partial class MainView: ReactiveUserControl<RouterViewModel>
    {
        /// <summary>
        /// Null when DataContext is not a RouterViewModel; every call below dereferences it with ! and would
        /// throw instead of skipping.
        /// </summary>
        private RouterViewModel? _dataContext => DataContext as RouterViewModel;

        /// <summary>
        /// The constructor always sets a fresh RouterViewModel, so the XAML's Router binding resolves.
        /// </summary>
        public MainView()
        {
            InitializeComponent(true);
            DataContext = new RouterViewModel();
        }
        protected override async void OnInitialized()
        {
            base.OnInitialized();
            // Queued at Loaded priority so the first page is requested after the control finishes
            // loading rather than during initialization.
            await Dispatcher.UIThread.InvokeAsync(
                () => { _dataContext!.ShowFirstPage(); },
                DispatcherPriority.Loaded
            );
        }

        // NAVIGATE
        public async Task NavigateTo(Type page)
        {
            // The async lambda is awaited inside the dispatcher call, so the returned task
            // completes only after NavigateAsync finishes.
            await Dispatcher.UIThread.InvokeAsync(async () => await _dataContext!.NavigateAsync(page));
        }
        public async Task ShowFirstPage()
        {
            // The numbered helpers each hard-code one view model type, for example ShowSecondPage
            // navigates to HubViewModel.
            await Dispatcher.UIThread.InvokeAsync(async () => await _dataContext!.NavigateAsync(typeof(global::Pages.MyBorderosViewModel)));
        }
        public async Task ShowSecondPage()
        {
            await Dispatcher.UIThread.InvokeAsync(async () => await _dataContext!.NavigateAsync(typeof(global::Pages.HubViewModel)));
        }
        public async Task ShowThirdPage()
        {
            await Dispatcher.UIThread.InvokeAsync(async () => await _dataContext!.NavigateAsync(typeof(global::Pages.AccountViewModel)));
        }
        public async Task ShowFourthPage()
        {
            await Dispatcher.UIThread.InvokeAsync(async () => await _dataContext!.NavigateAsync(typeof(global::Pages.SettingsViewModel)));
        }
        public async Task ShowFifthPage()
        {
            await Dispatcher.UIThread.InvokeAsync(async () => await _dataContext!.NavigateAsync(typeof(global::Pages.InfoViewModel)));
        }
    }
}
