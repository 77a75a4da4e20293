// What the sending page's part UnchainePage.axaml.cs (a part of SendView) names and the program lacked:
// its view model (UnchaineMainModel = SendViewModel), its popups (the message window), the playlist
// importer, the page's logos (blank placeholders) and its selection.
global using UnchaineMainModel = Pages.SendViewModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;

namespace Views
{
    public partial class SendView
    {
        /// <summary>The grid the programmes' arrows are laid out on: the page's own.</summary>
        private Grid ArrowsGrid => MainGrid;

        private void UpdateArrowsLayout(Size size) => ListaPM.MaxWidth = Math.Max(0, size.Width);
    }
}

namespace a.똝
{
    /// <summary>The message window as the sending page's popups: buttons, or a notice with logos that an action waits on.</summary>
    public class Popup : Views.PageMessageWindow
    {
        public Popup(string text, string primary, string close) : base(text, primary, close) { }

        public Popup(string text, int seconds, string title, List<Bitmap?>? logosBitmaps = null) : base(text)
        {
            TitleText = title;
        }

        /// <summary>Shown over the window while the action runs; closed after it, then the last action.</summary>
        public async void 뙍(Func<Task> action, Window? owner, Action closed)
        {
            Renrozo.DialogQueue.Enqueue(this, true, owner!);
            await action();
            Close();
            closed();
        }
    }
}

namespace a.뗺
{
    /// <summary>Loads a playlist CSV as a new saved bordero, read as the final review reads one.</summary>
    public class PlaylistManager
    {
        public async Task<bool> 뙍(string? path, bool open)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            var controller = new Pages.FinalReviewController();
            controller.NewBordero();
            await new Views.SongsImporter(null!, null!).ImportFromCsvAsync(path, controller, CancellationToken.None);
            return await controller.SaveAsync();
        }
    }

    /// <summary>The genres of music metadata: none are kept in this program.</summary>
    public static class MusicMetadata
    {
        public static Dictionary<string, string> Genres { get; } = new();

        public static Task InitializeGenreDictionaryAsync() => Task.CompletedTask;
    }
}

namespace a.똨
{
    /// <summary>The programme chosen on the sending page, for the pages that follow it.</summary>
    public static class Global
    {
        public static Renrozo.Models.ProgramView? SelectedProgram { get; private set; }

        public static void 뗻(Renrozo.Models.ProgramView? program) => SelectedProgram = program;
    }

    /// <summary>The logos of the "sent" notice: blank placeholders.</summary>
    public static class 이니셜라이즈콤포넌트네임
    {
        private static Bitmap? blank;

        /// <summary>One blank 1x1 image, made when first asked for.</summary>
        public static Bitmap Blank => blank ??= new Avalonia.Media.Imaging.WriteableBitmap(new PixelSize(1, 1), new Vector(96, 96));

        public static Bitmap siadaLogoBitmap => Blank;
        public static Bitmap siaeLogoBitmap => Blank;
        public static Bitmap aimiLogoBitmap => Blank;
        public static Bitmap v2LogoBitmap => Blank;
    }
}

namespace AvaloniaApp
{
    /// <summary>The program's services.</summary>
    public static class AppHost
    {
        public static IServiceProvider Services => Renrozo.RpcHelper.GetServiceProvider()!;
    }
}
