// What Renrozo/Views/DashboardView.axaml.cs (the acquisition hub built in code) names: its view
// model over the program's state (the main window's router), the files it opens for recognition on
// the acquisition page, listening (the acquisition controller NewBorderoController), the signed-in user it checks
// (UserProfileViewModel: its page is the Italian account page) and the borderos it writes as CSV.
using Avalonia.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;

namespace Com.Dalralor.Extensions { }

namespace Renrozo.Runtime.Exceptions { }

namespace Renrozo.Core.Objects
{
    /// <summary>The acquisition page, opened on files to recognise: they are sent when set.</summary>
    public class OpenMultipleAudioFilesOrPlaylists() : Pages.NewBorderoViewModel(global::ViewModels.AppState.GetInstance().MainRouter!)
    {
        public IStorageFile[] Files
        {
            init => _ = Renrozo.Core.Services.AudioService.Controller.RecognizeFileListAsync(value.Select(f => f.TryGetLocalPath()).OfType<string>().ToList());
        }
    }

    public static class FileTypes
    {
        public static FilePickerFileType Mp4Audio { get; } = new("MP4 audio") { Patterns = ["*.m4a", "*.mp4", "*.aac"] };
        public static FilePickerFileType FlacAudio { get; } = new("FLAC") { Patterns = ["*.flac"] };
        public static FilePickerFileType MP3Audio { get; } = new("MP3") { Patterns = ["*.mp3"] };
        public static FilePickerFileType M3UPlaylist { get; } = new("M3U") { Patterns = ["*.m3u", "*.m3u8"] };
    }
}

namespace Renrozo.Core.Services
{
    /// <summary>Listening on a new bordero, as the acquisition page does it.</summary>
    public static class AudioService
    {
        internal static readonly Pages.NewBorderoController Controller = new();

        public static void StartContinousRecognition() => _ = Controller.StartNewListeningAsync();

        public static void StopContinousRecognition() => Controller.EndListening(true);
    }

    public static class NewVersionService
    {
        /// <summary>Writes the bordero's CSV (the bordero dialog's export) in the folder.</summary>
        public static void CreateBorderoFile(IStorageFolder folder, RenrozoDesktop.Models.Bordero bordero) =>
            _ = MyBorderosUserControl.ExportAsync(bordero, folder.Path.LocalPath);
    }
}

namespace Renrozo.Core.ViewModels
{
    public class DashboardViewModel : global::Views.PageViewModel
    {
        public DashboardViewModel()
        {
            HostScreen = AppState.MainRouter!;
            _ = LoadAsync();
        }

        public global::ViewModels.AppState AppState => global::ViewModels.AppState.GetInstance();

        /// <summary>The signed-in user's saved borderos with their songs.</summary>
        public List<RenrozoDesktop.Models.Bordero> AllSongs { get; private set; } = new();

        public async Task LoadAsync()
        {
            var user = Renrozo.Common.Utils.Lib.API.BaseController.CurrentLoginRequest.UserId;
            var ids = await RpcHelper.WithContextAsync(c => c.Borderos.Where(b => b.BorderoUser == user).Select(b => b.Id).ToListAsync());
            AllSongs = (await Task.WhenAll(ids.Select(RenrozoDesktop.Models.Bordero.LoadAsync))).OfType<RenrozoDesktop.Models.Bordero>().ToList();
        }
    }
}

namespace ViewModels
{
    public partial class AppState
    {
        /// <summary>The main window's router.</summary>
        public RoutingState Router => MainRouter!.Router;

        public Renrozo.UserProfileViewModel UserProfile => Renrozo.App.UserProfileViewModel ??= new();

        public bool IsContinouslyRecognized { get; set; }
    }
}

namespace Renrozo
{
    public partial class App
    {
        /// <summary>The signed-in user, as the acquisition hub checks it.</summary>
        public static UserProfileViewModel? UserProfileViewModel { get; set; }
    }

    /// <summary>The signed-in user's account page (AccountPagina), with the user's sign-in.</summary>
    public class UserProfileViewModel() : Pages.AccountViewModel(global::ViewModels.AppState.GetInstance().MainRouter!)
    {
        public string? Email => Renrozo.Common.Utils.Lib.API.BaseController.CurrentLoginRequest.Email;

        public string? Password => Renrozo.Common.Utils.Lib.API.BaseController.CurrentLoginRequest.Password;

        /// <summary>The page asks the user to sign in.</summary>
        public bool ShowLoginRequestMessage { get; set; }

        /// <summary>An empty bordero opens in the final review.</summary>
        public void CreateEmptyBordero() => HostScreen.Router.Navigate.Execute(new Pages.FinalReviewViewModel(HostScreen, global::Views.FinalReviewMode.뙇)).Subscribe();
    }
}
