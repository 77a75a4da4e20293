using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Renrozo.ViewModels;
using ReactiveUI.Avalonia;

namespace Renrozo;

/// <summary>
/// Represents a UI control for displaying and managing an audio track in a list, including playback, rating, and related actions.
/// </summary>
public partial class TrackControl : ReactiveUserControl<TrackViewModel>
{
    private partial class TrackTemplates
    {
        /// <summary>
        /// Builds a single rating star whose look follows the bound star state.
        /// </summary>
        public static Control CreateRatingStar()
        {
            var star = new Image
            {
                Name = "RatingStar"
            };
            // Each class tracks one boolean on the star's data context; styles keyed on these
            // classes pick the image, so exactly one of full, half or empty should be true.
            star.BindClass("full", new Binding("IsFull"), null);
            star.BindClass("half", new Binding("IsHalf"), null);
            star.BindClass("empty", new Binding("IsEmpty"), null);
            // Hover is a separate class so it can layer over whichever fill state is active.
            star.BindClass("hover", new Binding("IsHovered"), null);
            star.Stretch = Stretch.Uniform;
            star.Width = 20;
            star.VerticalAlignment = VerticalAlignment.Center;
            star.HorizontalAlignment = HorizontalAlignment.Center;
            star.Bind(ToolTip.TipProperty, new Binding("ToolTipText"));
            return star;
        }

        /// <summary>
        /// Builds the clickable flag image used to report a track.
        /// </summary>
        public static Control CreateReportButton(TrackControl owner)
        {
            var report = new Image
            {
                Name = "ReportImage",
                Cursor = new Cursor(StandardCursorType.Hand)
            };
            // Tapping the flag calls the owning control's handler, so the image only works when
            // built for a live TrackControl.
            report.Tapped += owner.OnReportTapped;
            report.Stretch = Stretch.Uniform;
            report.Height = 34;
            report.Margin = new Thickness(0, 1, 0, 0);
            // The icon comes from a resource lookup that follows the resource tree, so a theme
            // change swaps the flag without rebuilding the row.
            report.Bind(Image.SourceProperty, report.GetResourceObservable("FlagIcon"));
            report.VerticalAlignment = VerticalAlignment.Stretch;
            report.HorizontalAlignment = HorizontalAlignment.Stretch;
            ToolTip.SetTip(report, global::Renrozo.Resources.Resources.ReportTrack);
            return report;
        }

        /// <summary>
        /// Builds the clickable image used to delete a track.
        /// </summary>
        public static Control CreateDeleteButton(TrackControl owner)
        {
            var delete = new Image
            {
                Name = "DeleteImage",
                Cursor = new Cursor(StandardCursorType.Hand)
            };
            // The delete handler lives on the owning control; the image itself holds no delete
            // logic.
            delete.Tapped += owner.OnDeleteTapped;
            delete.Stretch = Stretch.Uniform;
            // Height is 36 against the flag's 34 plus a one-pixel top margin, so the two icons sit
            // at nearly the same visual size in the row.
            delete.Height = 36;
            delete.Bind(Image.SourceProperty, delete.GetResourceObservable("DeleteIcon"));
            delete.VerticalAlignment = VerticalAlignment.Stretch;
            delete.HorizontalAlignment = HorizontalAlignment.Stretch;
            ToolTip.SetTip(delete, global::Renrozo.Resources.Resources.Delete);
            return delete;
        }

        /// <summary>
        /// Builds an empty spacer row.
        /// </summary>
        public static Control CreateSpacer()
        {
            // A bare control with a fixed 60 height takes up space without drawing anything.
            return new Control
            {
                Height = 60
            };
        }
    }
}
