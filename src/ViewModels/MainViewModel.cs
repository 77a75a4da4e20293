/*
 * Acts as the routing host for the main pages. Initialize pushes the Authentication page, and GoTo
 * maps a page view model type to one of the private GoTo*Page methods. Each of those methods first
 * calls LeaveCurrentPage, which lets the current page delay or cancel the move. Only then does it
 * replace the whole navigation stack with a new page that has this screen as its host. A request
 * for the page already on top does nothing, and so does a request for a type GoTo does not list.
 */
using ReactiveUI;
using System;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Threading.Tasks;
using System.Linq;
using PageViewModels;
namespace ViewModels
{
    public class MainViewModel : ReactiveObject, IScreen
    {
        public RoutingState Router { get; } = new RoutingState();
        public ReactiveCommand<Unit, IRoutableViewModel> GoNext { get; }
        /// <summary>
        /// GoBack is the router's own back command, so going back pops the stack without running
        /// LeaveCurrentPage.
        /// </summary>
        public ReactiveCommand<Unit, IRoutableViewModel> GoBack => Router.NavigateBack;

        public MainViewModel()
        {

        }
        public void Initialize()
        {

            //먼저 라우터 설정을 마친 다음에 첫 번째 페이지로 이동한다. 이동을 할 때에는 페이지의 생성자에서 참조 라우터에 대한 참조를 요구하기 때문에 오류가 발생한다.
            Router.Navigate.Execute(new Authentication(this));
        }
        /// <summary>
        /// Types are compared exactly, so a subclass of a listed page matches no branch and nothing
        /// happens.
        /// </summary>
        async public Task GoTo(Type pageViewModel)
        {
            // The last entry of the navigation stack is the page shown now. Returning here avoids
            // leaving and rebuilding that same page.
            if (Router.NavigationStack.Any() && Router.NavigationStack.Last().GetType() == pageViewModel)
            {
                return;
            }
            if (pageViewModel == typeof(PageViewModels.ConnectWifi))
            {
                await GoToConnectWifiPage();
            }
            else if (pageViewModel == typeof(PageViewModels.Authentication))
            {
                await GoToAuthPage();
            }
            else if (pageViewModel == typeof(PageViewModels.MarkPhotos))
            {
                await GoToMarkPhotoPage();
            }
            else if (pageViewModel == typeof(PageViewModels.FileTransfer))
            {
                await GoToFileTransferPage();
            }
            else if (pageViewModel == typeof(PageViewModels.SignalMap))
            {
                await GoToSignalMapPage();
            }
        }
        /// <summary>
        /// A null result from OnLeaving means no cleanup is needed, so OnLeft runs at once. When
        /// navigation is cancelled, OnLeft is skipped, false is returned and the current page stays.
        /// </summary>
        async private Task<bool> LeaveCurrentPage(Type destinationPageViewModelType)
        {
            // Because of the null-conditional, unloadTask is also null when the stack is empty or
            // the current page is not a PageViewModelBase, and both cases take the no-cleanup
            // path.
            var unloadTask=(Router.GetCurrentViewModel() as PageViewModelBase)?.OnLeaving(destinationPageViewModelType);
            if(unloadTask==null){
                (Router.GetCurrentViewModel() as PageViewModelBase)?.OnLeft();
                return true;
            }
            if(unloadTask.CancelNavigation){
                return false;
            }
            // If the result neither cancels nor carries a task, the page is left at once without
            // waiting.
            if(unloadTask.TaskToExecute!=null){
                await  unloadTask.TaskToExecute;
            }
            (Router.GetCurrentViewModel() as PageViewModelBase)?.OnLeft();
            return true;
        }
        async private Task GoToAuthPage()
        {
            if(!await LeaveCurrentPage(typeof(Authentication))) return;
            // The reset clears the back stack, so GoBack cannot return to the page that was just
            // left.
            Router.NavigateAndReset.Execute(new Authentication(this));

        }
        async private Task GoToConnectWifiPage()
        {
            if(!await LeaveCurrentPage(typeof(ConnectWifi))) return;
            Router.NavigateAndReset.Execute(new ConnectWifi(this));

        }
        async private Task GoToMarkPhotoPage()
        {
            if(!await LeaveCurrentPage(typeof(MarkPhotos))) return;
            Router.NavigateAndReset.Execute(new MarkPhotos(this));
        }
        async private Task GoToFileTransferPage()
        {
            if(!await LeaveCurrentPage(typeof(FileTransfer))) return;
            Router.NavigateAndReset.Execute(new FileTransfer(this));

        }
        async private Task GoToSignalMapPage()
        {
            if(!await LeaveCurrentPage(typeof(SignalMap))) return;
            Router.NavigateAndReset.Execute(new SignalMap(this));

        }
    }
}
