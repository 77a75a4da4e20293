using System.Reactive.Linq;
using ReactiveUI;

namespace Views;

/// <summary>
/// The router of MainView: it opens the first page and moves to the page of a given type, letting
/// the current page prepare or cancel first.
/// </summary>
public class RouterViewModel : ReactiveObject, IScreen
{
    public RoutingState Router { get; } = new();

    /// <summary>
    /// Opens the sign-in page while nobody is signed in, else the first page.
    /// </summary>
    public void ShowFirstPage()
    {
        IRoutableViewModel first = string.IsNullOrEmpty(Renrozo.Common.Utils.Lib.API.BaseController.CurrentLoginRequest.Token)
            ? new Renrozo.Common.Utils.Lib.ViewModels.LoginViewModel(this)
            : new global::Pages.MyBorderosViewModel(this);
        Router.NavigateAndReset.Execute(first).Subscribe();
    }

    public async Task NavigateAsync(Type page)
    {
        if (Router.GetCurrentViewModel()?.GetType() == page)
            return;
        if (Router.GetCurrentViewModel() is PageViewModel current)
            await current.LeaveForAsync(page);
        await Router.NavigateAndReset.Execute((IRoutableViewModel)Activator.CreateInstance(page, this)!);
    }
}

/// <summary>
/// How the final review page is opened.
/// </summary>
public enum FinalReviewMode
{
    뙝,
    똲,
    뙉,
    똜,
    뙇,
}
