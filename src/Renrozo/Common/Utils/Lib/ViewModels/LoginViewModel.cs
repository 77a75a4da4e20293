using System.Reactive.Linq;
using ReactiveUI;

namespace Renrozo.Common.Utils.Lib.ViewModels;

/// <summary>
/// The sign-in page of MainView, shown while nobody is signed in; a successful sign-in goes on to
/// the first page, the one MainView opens for a signed-in user.
/// </summary>
public class LoginViewModel : global::Views.PageViewModel
{
    public LoginViewModel(IScreen screen)
    {
        HostScreen = screen;
    }

    public async void GoToMainView()
    {
        await LeaveForAsync(typeof(Pages.MyBorderosViewModel));
        await HostScreen.Router.NavigateAndReset.Execute(new Pages.MyBorderosViewModel(HostScreen));
    }
}
