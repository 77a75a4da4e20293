namespace Renrozo.Common.Tournaments
{
    /// <summary>A tournament's file.</summary>
    public partial class TournamentTracker
    {
        public string Path { get; set; } = string.Empty;
    }
}

namespace Renrozo.Admin.TournamentReader
{
    /// <summary>Reads a tournament's files.</summary>
    public class Reader
    {
    }
}

namespace Renrozo.TournamentView
{
    /// <summary>A tournament: its folder opens in the file browser.</summary>
    public partial class TournamentView
    {
        private readonly Renrozo.Common.Tournaments.TournamentTracker _tournament = new();

        public TournamentView() => InitializeComponent();
    }

    /// <summary>A tournament's playlist.</summary>
    public partial class PlaylistView
    {
        private Renrozo.Common.Tournaments.PlaylistTracker? _playlist;

        public PlaylistView() => InitializeComponent();
    }

    /// <summary>Reports an error of a tournament's file: it is logged and shown.</summary>
    public class ReportExceptionDialog
    {
        public static ReportExceptionDialog Instance { get; } = new();

        public void Enqueue(string path, Exception exception)
        {
            TELREZO.Managers.LoggingManager.WriteErrorToFile(exception, true);
            Renrozo.DialogQueue.Enqueue(new global::Views.PageMessageWindow(path + Environment.NewLine + exception.Message), false, null, false);
        }
    }
}
