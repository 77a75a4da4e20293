using System.Collections.Generic;
using System.Reactive.Linq;
using ReactiveUI;
using 똜;

namespace 뙉;

/// <summary>
/// 작업 선택 화면입니다.
/// </summary>
public class 뙌 : 똬 {
    public 뙌(IScreen screen) {
        HostScreen = screen;
    }

    /// <summary>
    /// True for a path that names a file, not a folder.
    /// </summary>
    public bool isFile(string path) => System.IO.File.Exists(path);

    public async void 뙍(똜.뙁 navigateParameter) {
        await TaskToExecute(typeof(똀));
        // NavigateAndReset clears the back stack, and the current screen's navigation handlers run
        // first.
        await HostScreen.Router.NavigateAndReset.Execute(new 똀(HostScreen, navigateParameter));
    }

    public async void 뙍(List<뙍.뙰> songs) {
        await TaskToExecute(typeof(똀));
        // Song lists always open the processing screen in the 뙉 mode.
        await HostScreen.Router.NavigateAndReset.Execute(new 똀(HostScreen, global::똜.뙁.뙉, songs));
    }
}
