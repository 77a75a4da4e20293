/*
 * A menu page that opens a bordero transfer or a file transfer page, first awaiting LeaveTo for
 * the target type and then replacing the whole navigation stack with the new page.
 */
using System;
using System.Reactive.Linq;
using ReactiveUI;
using BorderoItem = Pages.BorderoSession;

namespace PageViewModels
{
    public class TransferMenu : ViewModels.PageViewModelBase
    {
        public TransferMenu(IScreen hostScreen)
         {
            HostScreen = hostScreen;


        }




        async public void OpenBorderoTransfer(BorderoItem borderoItem)
        {
            // LeaveTo is awaited before NavigateAndReset, so it finishes before the stack is
            // replaced.
            await LeaveTo(typeof(BorderoTransfer));
            await HostScreen.Router.NavigateAndReset.Execute(new BorderoTransfer(HostScreen,ViewModels.TransferMode.Bordero, borderoItem));
        }
        async public void OpenFileTransfer()
        {
            await LeaveTo(typeof(FileTransfer));
            await HostScreen.Router.NavigateAndReset.Execute(new FileTransfer(HostScreen));
        }

    }
}
