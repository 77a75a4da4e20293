/*
 * Runs the device history from the acquisition page end to end. Two catalogue songs are recognised
 * as live audio through the monitoring service, the account gets a live plan, and the history
 * window opened from the download button is used twice. A period with no recognitions is expected
 * to bring a message and leave the router on the new-bordero page. The default period is expected
 * to put both songs on the final review as device rows, and the plan is removed in the finally
 * block because the plan table outlives the test.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using keep_up_with_news.Services;
using ReactiveUI;
using Renrozo.UI.Controls;
using Xunit;

namespace Renrozo.Tests;

public class DeviceHistoryTests
{
    [AvaloniaFact]
    public async Task TheDevicesHistoryOfAPeriodOpensOnTheFinalReviewAsDeviceRows()
    {
        // Two songs recognised earlier for the account, whose recording device keeps them.
        await TestApp.BackendAsync();
        // Earlier recognitions are cleared on the backend so that only the two below can appear in
        // the history.
        RenrozoServer.Backend.History.Clear();
        LiveRecognitionTests.AddToCatalogue("d1", LiveRecognitionTests.Tones([300, 900, 600], 12), "Primo Giro", "La Banda", "Ivo Primo");
        LiveRecognitionTests.AddToCatalogue("d2", LiveRecognitionTests.Tones([1600, 250, 1100, 450], 12), "Secondo Giro", "La Banda", "Ivo Primo");
        var service = new DesktopMonitoringService();
        await service.Login("dj@renrozo.test", "Password1!");
        // Each call sends the same tones from a later offset rather than from their start, and
        // each must be recognised.
        Assert.NotEqual(DesktopMonitoringService.NoResult, await service.RecognizeLiveAudio(LiveRecognitionTests.Tones([300, 900, 600], 12, from: 1)));
        Assert.NotEqual(DesktopMonitoringService.NoResult, await service.RecognizeLiveAudio(LiveRecognitionTests.Tones([1600, 250, 1100, 450], 12, from: 2)));

        // The window's period ends at the second it opens: the songs are heard a second before.
        await Task.Delay(1100);
        // A live subscription is set before the window opens; the download button is then waited
        // for until it is visible and enabled.
        RenrozoServer.Backend.Plans["dj@renrozo.test"] = (int)SubscriptionType.AbbonamentoLive;
        var window = await TestApp.SignedInWindowAsync();
        try
        {
            var page = await TestApp.AcquisitionPageAsync(window);
            var download = page.FindControl<Button>("DownloadButton")!;
            await TestApp.UntilAsync(() => download.IsEffectivelyVisible && download.IsEnabled);

            // Clicks download and returns the history window the main window owns; Single requires
            // that the previous history window has closed.
            async Task<Renrozo.Gui.Views.DownloadRecognizedTracksWindow> OpenHistory()
            {
                download.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                await TestApp.UntilAsync(() => window.OwnedWindows.OfType<global::Views.DeviceHistoryWindow>().Any());
                return window.OwnedWindows.OfType<global::Views.DeviceHistoryWindow>().Single();
            }

            // A period in which nothing was recognised brings the page's message and no rows.
            var history = await OpenHistory();
            // A two-day period long before the recognitions above, in which nothing was
            // recognised.
            history.FindControl<CalendarDatePicker>("StartDateDatePicker")!.SelectedDate = new DateTime(2025, 1, 1);
            history.FindControl<CalendarDatePicker>("EndDateDatePicker")!.SelectedDate = new DateTime(2025, 1, 2);
            history.FindControl<Button>("PrimaryButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            await TestApp.UntilAsync(() => window.OwnedWindows.OfType<MessageWindow>().Any());
            Assert.Equal(Renrozo.Resources.Resources.NoTracksForPeriod, window.OwnedWindows.OfType<MessageWindow>().Single().MainText.Text);
            // The message is closed by hand, and the router must still show the new-bordero page,
            // so an empty result leaves the page where it was.
            window.OwnedWindows.OfType<MessageWindow>().Single().Close();
            Assert.IsType<Pages.NewBorderoViewModel>(window.MainView.ViewModel!.Router.GetCurrentViewModel());

            // The last day gives both songs, on the final review, as rows from the device.
            history = await OpenHistory();
            // Pressing the primary button without changing the dates uses the default period,
            // which holds both recognitions.
            history.FindControl<Button>("PrimaryButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            await TestApp.UntilAsync(() => window.GetVisualDescendants().OfType<global::Views.FinalReviewView>().Any(p => p.Rows?.Count == 2));
            var review = window.GetVisualDescendants().OfType<global::Views.FinalReviewView>().Single();
            // Both rows are expected to carry the Device insert type, in the order the songs were
            // recognised.
            Assert.Equal(["Primo Giro|Device", "Secondo Giro|Device"], review.Rows!.Select(r => $"{r.TrackTitle}|{r.SongInsertType}"));
        }
        finally
        {
            RenrozoServer.Backend.Plans.TryRemove("dj@renrozo.test", out _);
            window.Close();
            await TestApp.SignOutAsync();
        }
    }
}
