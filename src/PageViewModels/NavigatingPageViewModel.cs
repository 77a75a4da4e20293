/*
 * A page view model that stores its host screen and exposes a static, shared NavigatingFrom hook.
 */
using ReactiveUI;
using System;


namespace PageViewModels
{
    public class NavigatingPageViewModel : ViewModels.PageViewModelBase
    {
        public static EventHandler NavigatingFrom;
        public NavigatingPageViewModel(IScreen hostScreen)
        {
            HostScreen = hostScreen;
        }
    }
}
