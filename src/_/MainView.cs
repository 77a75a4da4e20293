using System;
using System.Threading.Tasks;
using Avalonia.Threading;
using ReactiveUI.Avalonia;
namespace 똜
{
    public partial class MainView: ReactiveUserControl<똔>
    {
        /// <summary>
        /// Null when DataContext is not a 똔; every call below dereferences it with ! and would
        /// throw instead of skipping.
        /// </summary>
        private 똔? _dataContext => DataContext as 똔;

        /// <summary>
        /// The constructor always sets a fresh 똔, so the XAML's Router binding resolves.
        /// </summary>
        public MainView()
        {
            InitializeComponent(true);
            DataContext = new 똔();
        }
        protected override async void OnInitialized()
        {
            base.OnInitialized();
            // Loaded priority runs 뙍() only after layout and loading, so page setup waits until
            // the screen has loaded.
            await Dispatcher.UIThread.InvokeAsync(
                () => { _dataContext!.뙍(); },
                DispatcherPriority.Loaded
            );
        }

        // NAVIGATE
        public async Task NavigateTo(Type page)
        {
            // InvokeAsync lets callers on any thread switch pages; awaiting covers the inner
            // navigation, not just the dispatch.
            await Dispatcher.UIThread.InvokeAsync(async () => await _dataContext!.뙍(page));
        }
        public async Task ShowFirstPage()
        {
            await Dispatcher.UIThread.InvokeAsync(async () => await _dataContext!.뙍(typeof(global::뙉.똾)));
        }
        public async Task ShowSecondPage()
        {
            await Dispatcher.UIThread.InvokeAsync(async () => await _dataContext!.뙍(typeof(global::뙉.뙊)));
        }
        public async Task ShowThirdPage()
        {
            await Dispatcher.UIThread.InvokeAsync(async () => await _dataContext!.뙍(typeof(global::뙉.똆)));
        }
        public async Task ShowFourthPage()
        {
            await Dispatcher.UIThread.InvokeAsync(async () => await _dataContext!.뙍(typeof(global::뙉.똙)));
        }
        public async Task ShowFifthPage()
        {
            await Dispatcher.UIThread.InvokeAsync(async () => await _dataContext!.뙍(typeof(global::뙉.똣)));
        }
    }
}
