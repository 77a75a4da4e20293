using System.Collections.Generic;
using System.Reactive.Linq;
using 똜;

namespace 뙉;

/// <summary>
///     마스킹 해제를 진행합니다.
/// </summary>
public class 똀 : 똬 {
    // 생성자
    public 똀(ReactiveUI.IScreen screen) {
        HostScreen = screen;
    }

    /// <summary>
    /// Songs stays null when a bordero item is given.
    /// </summary>
    public 똀(ReactiveUI.IScreen screen, 똜.뙁 navigation, 뙂 borderoItem) {
        HostScreen = screen;
        NavigationParameter = navigation;
        BorderoItem = borderoItem;
    }

    /// <summary>
    /// BorderoItem stays null when songs are given.
    /// </summary>
    public 똀(ReactiveUI.IScreen screen, 똜.뙁 navigation, List<뙍.뙰> songs) {
        HostScreen = screen;
        NavigationParameter = navigation;
        Songs = songs;
    }

    /// <summary>
    /// Both BorderoItem and Songs stay null here.
    /// </summary>
    public 똀(ReactiveUI.IScreen screen, 똜.뙁 navigation) {
        HostScreen = screen;
        NavigationParameter = navigation;
    }

    public 뙂 BorderoItem { get; }
    public List<뙍.뙰> Songs { get; }


    public 똜.뙁 NavigationParameter { get; }

    public async void 뙍() {
        await TaskToExecute(typeof(똙));
        // The back stack is cleared, so this screen cannot be returned to.
        await HostScreen.Router.NavigateAndReset.Execute(new 똙(HostScreen));
    }

    public async void 똜() {
        await TaskToExecute(typeof(똋));
        await HostScreen.Router.NavigateAndReset.Execute(new 똋(HostScreen));
    }
}
