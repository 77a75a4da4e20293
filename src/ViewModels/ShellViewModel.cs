/*
 * Hosts the shell's own router. Initialize raises the static NavigatingFrom hook with a null
 * sender, then resets the application's main router to a Credentials page whose host is this
 * shell. NavigateToCredentials instead pushes Credentials onto the shell's own router.
 */
using ReactiveUI;
using System;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using Services;
using PageViewModels;
namespace ViewModels
{
    public class ShellViewModel : ReactiveObject, IScreen
    {

        /// <summary>
        /// 페이지
        /// </summary>
        public RoutingState Router { get; } = new RoutingState();
        public ReactiveCommand<Unit, IRoutableViewModel> GoNext { get; }
        public ReactiveCommand<Unit, IRoutableViewModel> GoBack => Router.NavigateBack;
        public ShellViewModel()
        {


        }
        public void Initialize()
        {

            // The null check skips the call when no handler is attached.
            if (NavigatingPageViewModel.NavigatingFrom != null)
            {
                NavigatingPageViewModel.NavigatingFrom(null, EventArgs.Empty);
            }

            // The main router is reset only when AppState's MainRouter has a Router.
            if(AppState.GetInstance().MainRouter.Router!=null){

                AppState.GetInstance().MainRouter.Router.NavigateAndReset.Execute(new Credentials(this));

            }
        }

        public void NavigateToCredentials()
        {

            Router.Navigate.Execute(new Credentials(this));

        }

    }
}
