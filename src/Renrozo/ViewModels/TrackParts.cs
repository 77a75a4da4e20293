using Avalonia.Input;

namespace Renrozo.ViewModels
{
    /// <summary>A row of the final review (FinalReviewRow) as the track control shows it.</summary>
    public class TrackViewModel(global::Models.TrackInfo track) : global::Models.FinalReviewRow(track);
}

namespace Renrozo
{
    /// <summary>
    /// A track's row: title, artist, composers, and its report and delete icons, whose taps the
    /// host (the final review) handles.
    /// </summary>
    public partial class TrackControl
    {
        public event EventHandler? ReportRequested;

        public event EventHandler? DeleteRequested;

        public TrackControl()
        {
            InitializeComponent();
            ReportContent.Content = TrackTemplates.CreateReportButton(this);
            DeleteContent.Content = TrackTemplates.CreateDeleteButton(this);
        }

        private void OnReportTapped(object? sender, TappedEventArgs e) => ReportRequested?.Invoke(this, EventArgs.Empty);

        private void OnDeleteTapped(object? sender, TappedEventArgs e) => DeleteRequested?.Invoke(this, EventArgs.Empty);
    }
}
