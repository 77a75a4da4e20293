using Avalonia.Controls.Shapes;
using Avalonia.Media;

namespace Models
{
    /// <summary>
    /// A tick of the listening time counted for the plan: the share of the current minute gone.
    /// </summary>
    public class ListeningTickEventArgs(double progress) : EventArgs
    {
        public double Progress() => progress;
    }

    /// <summary>
    /// The acquisition page's controls are to be enabled (AcquisitionMode.뙠) or disabled (AcquisitionMode.뙃).
    /// </summary>
    public class PageModeEventArgs(AcquisitionMode mode) : EventArgs
    {
        public AcquisitionMode Mode() => mode;
    }

    /// <summary>
    /// A device and the period of its history to download (the device-history window's choice).
    /// </summary>
    public class DeviceHistoryRequest : ApiModels.ReportRequest
    {
    }
}

namespace Views
{
    /// <summary>
    /// The dialog queue (DialogQueue.Enqueue) under the name the pages call.
    /// </summary>
    public static class DialogOpener
    {
        public static void Open(global::Avalonia.Controls.Window window, bool first = false, global::Avalonia.Controls.Window? owner = null, bool unique = false) =>
            global::Renrozo.DialogQueue.Enqueue(window, first, owner, unique);
    }

    /// <summary>
    /// The pulse of the acquisition page's round buttons: an ellipse grows with the progress, up to
    /// the given scale, and is set back to its size.
    /// </summary>
    public static class ButtonPulse
    {
        public static void Reset(Ellipse ellipse) => ellipse.RenderTransform = new ScaleTransform(1, 1);

        public static void Grow(Ellipse ellipse, double progress, double maxScale)
        {
            var scale = 1 + (maxScale - 1) * Math.Clamp(progress, 0, 1);
            ellipse.RenderTransform = new ScaleTransform(scale, scale);
        }
    }
}

namespace Contracts.Dtos
{
    /// <summary>
    /// A device and the period of its history to download (DeviceHistoryRequest, ApiModels.ReportRequest).
    /// </summary>
    public class CaptureDataDto : Models.DeviceHistoryRequest
    {
    }

    /// <summary>
    /// A recording device of the account (ApiModels.DeviceDetails) under the names the
    /// device-history window reads.
    /// </summary>
    public class DeviceInfoDto : ApiModels.DeviceDetails
    {
        public string Id { get => DeviceId; set => DeviceId = value; }
    }
}

namespace Views
{
    /// <summary>
    /// The device-history window (DownloadRecognizedTracksWindow) as the acquisition page opens it.
    /// </summary>
    public class DeviceHistoryWindow : global::Renrozo.Gui.Views.DownloadRecognizedTracksWindow
    {
        public DeviceHistoryWindow(List<Contracts.Dtos.DeviceInfoDto> devices) : base(devices)
        {
            base.PrimaryButtonClickEvent += (sender, period) => PrimaryButtonClickEvent?.Invoke(sender, period);
        }

        public new event EventHandler<global::Models.DeviceHistoryRequest>? PrimaryButtonClickEvent;

        protected override Type StyleKeyOverride => typeof(global::Avalonia.Controls.Window);
    }
}

namespace Views
{
    /// <summary>
    /// A round button of the acquisition page that can hide itself and take a text as content.
    /// </summary>
    public class RoundActionButton : global::Avalonia.Controls.Button
    {
        protected override Type StyleKeyOverride => typeof(global::Avalonia.Controls.Button);

        public bool ShowButton
        {
            get => IsVisible;
            set => IsVisible = value;
        }

        public string? ButtonContent
        {
            get => Content as string;
            set => Content = value ?? Content;
        }
    }
}
