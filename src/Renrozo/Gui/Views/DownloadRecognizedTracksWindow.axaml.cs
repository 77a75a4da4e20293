/*
 * A window that collects a device name and a start and end date-time range and hands them out as a
 * capture request. On opening it sets defaults and shows the first device by name as placeholder
 * text. Each tap on the window refills the combo box with device names, and closing the drop-down
 * with a selection moves that name into the placeholder. The primary button builds the request,
 * raises the event, releases any caller of WaitForCloseAsync and closes the window; the close
 * button only releases and closes.
 */
using Avalonia;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using global::Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Renrozo.Resources;

namespace Renrozo.Gui.Views;

public partial class DownloadRecognizedTracksWindow : Window
{
    /// <summary>
    /// Raised with a null sender; handlers run before the window closes.
    /// </summary>
    public event EventHandler<Contracts.Dtos.CaptureDataDto>? PrimaryButtonClickEvent;

    private readonly List<Contracts.Dtos.DeviceInfoDto> _devices;
    private System.Threading.SemaphoreSlim? _waitForCloseSemaphore;
    private IDisposable? _isDevicesComboBoxOpenDisposable;

    public DownloadRecognizedTracksWindow()
    {
        _devices = [];
        InitializeComponent();
    }

    public DownloadRecognizedTracksWindow(List<Contracts.Dtos.DeviceInfoDto> devices)
    {
        // Sorting by name sets both the list order and which device is the default placeholder.
        _devices = devices.OrderBy(t => t.Name).ToList();
        InitializeComponent();
    }

    private async void PrimaryButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // The placeholder holds the current choice because the drop-down handler clears
        // SelectedItem. If no name matches, including the resource fallback text, the device id is
        // null.
        var name = DevicesComboBox.PlaceholderText;
        var deviceId = _devices.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.InvariantCultureIgnoreCase))?.Id;

        // Dates are cut to midnight so that a picked time can be added: today 00:00 plus 14:30:00
        // gives today 14:30.
        var startDate = StartDateDatePicker.SelectedDate?.Date ?? DateTime.Today;
        var endDate = EndDateDatePicker.SelectedDate?.Date ?? DateTime.Now;

        if (StartDateTimePicker.SelectedTime != null)
        {
            startDate += StartDateTimePicker.SelectedTime.Value;
        }

        if (EndDateTimePicker.SelectedTime != null)
        {
            endDate += EndDateTimePicker.SelectedTime.Value;
        }

        var result = new Contracts.Dtos.CaptureDataDto
        {
            DeviceId = deviceId,
            StartDate = startDate,
            EndDate = endDate
        };
        PrimaryButtonClickEvent?.Invoke(null, result);

        _waitForCloseSemaphore?.Release();
        _waitForCloseSemaphore?.Dispose();
        await global::Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(Close);
    }

    private void Close_OnClick(object? sender, RoutedEventArgs e)
    {
        _waitForCloseSemaphore?.Release();
        _waitForCloseSemaphore?.Dispose();
        Close();
    }

    public async System.Threading.Tasks.Task WaitForCloseAsync()
    {
        // Starts at count zero, so the wait ends only when a close handler releases it.
        _waitForCloseSemaphore = new System.Threading.SemaphoreSlim(0);
        await _waitForCloseSemaphore.WaitAsync();
    }

    private async void TopLevel_OnTapped(object? sender, TappedEventArgs e)
    {
        try
        {
            await global::Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
            {
                var items = DevicesComboBox.Items;
                // With no devices, the items are left as they are.
                if (_devices.Count > 0)
                {
                    items.Clear();
                    _devices.ForEach(t => items.Add(t.Name));
                }
            });
        }
        catch
        {
            // ignored
        }
    }

    private void InitializeWindowStates_OnOpened(object? sender, EventArgs e)
    {
        var observable = DevicesComboBox.GetObservable(ComboBox.IsDropDownOpenProperty);
        _isDevicesComboBoxOpenDisposable = observable.Subscribe(OnIsDevicesComboBoxOpenChange);

        // The defaults cover one day, from yesterday at the current time to today at the current
        // time, to the second.
        StartDateDatePicker.SelectedDate = DateTime.Today.AddDays(-1);
        EndDateDatePicker.SelectedDate = DateTime.Today;

        EndDateTimePicker.SelectedTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
        StartDateTimePicker.SelectedTime = EndDateTimePicker.SelectedTime;

        DevicesComboBox.PlaceholderText = _devices.FirstOrDefault()?.Name ?? Renrozo.Resources.Resources.Device;
    }

    private void Window_OnClosed(object? sender, EventArgs e)
    {
        _isDevicesComboBoxOpenDisposable.Dispose();
    }

    [SuppressMessage("AsyncUsage", "AsyncFixer04:A disposable object used in a fire & forget async call", Justification = "Actions are executed before the class is disposed")]
    private async void OnIsDevicesComboBoxOpenChange(bool isOpen)
    {
        // Runs only when the drop-down closes with an item selected. The chosen name goes into the
        // placeholder and the selection is cleared.
        if (isOpen == false && DevicesComboBox.SelectedItem != null)
        {
            await global::Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
            {
                DevicesComboBox.PlaceholderText = DevicesComboBox.SelectedItem?.ToString();
                DevicesComboBox.SelectedItem = null;
                DevicesComboBox.InvalidateVisual();
            });
        }
    }
}
