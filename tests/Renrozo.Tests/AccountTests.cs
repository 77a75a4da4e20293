/*
 * Drives the account page of a signed-in main window, and the account controller on its own,
 * against the local test backend, whose shared plan tables SetPlan and ClearPlan edit for one
 * account. AccountPageAsync navigates through the account button and waits until the page has
 * loaded. The UI tests then read the page's texts, plan cards and notification cards. Each test
 * that sets a plan clears it in its finally block, along with closing the window and signing out,
 * because the tables outlive the test and would change what later tests see.
 */
using Avalonia.Controls;
using global::Avalonia.Controls.Notifications;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using RenrozoServer;
using Xunit;

namespace Renrozo.Tests;

public class AccountTests
{
    /// <summary>
    /// The account these tests use; the backend's plan tables are keyed by it, and the controller
    /// test signs in with it.
    /// </summary>
    private const string Email = "dj@renrozo.test";

    /// <summary>
    /// Flushes pending UI work so the window's buttons are ready, then runs the account button's
    /// command. It waits until an account view shows the account's full name and a non-null expiry
    /// text, which the test takes as the page having loaded. It returns that view; Single throws if
    /// more than one is present.
    /// </summary>
    private static async Task<global::Views.AccountView> AccountPageAsync(MainWindow window)
    {
        global::Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        window.FindControl<Renrozo.UI.Controls.NavButton>("AccountButton")!.ViewModel!.Command.Execute(null);
        await TestApp.UntilAsync(() => window.GetVisualDescendants().OfType<global::Views.AccountView>().Any(p => p.FindControl<TextBlock>("NomeText")!.Text == "Mario Rossi"
            && p.FindControl<TextBlock>("DataScadenzaAbbonamentoText")!.Text != null));
        return window.GetVisualDescendants().OfType<global::Views.AccountView>().Single();
    }

    /// <summary>A plan for the account on the stand-in, ending at noon so many days from today, with its recognitions.</summary>
    private static void SetPlan(SubscriptionType plan, int days, int initial = 600, int remaining = 600)
    {
        // The plan is stored as its enum's integer value. With days = 2 the end is today at
        // midnight plus two days and twelve hours, which is noon two days on; a negative count
        // gives an end already past.
        RenrozoServer.Backend.Plans[Email] = (int)plan;
        // The tuple holds the end, the recognitions the plan started with and those left; the
        // defaults give a full 600 of 600.
        RenrozoServer.Backend.PlanDetails[Email] = (DateTime.Today.AddDays(days).AddHours(12), initial, remaining);
    }

    /// <summary>
    /// TryRemove does nothing when an entry is absent, so this can run in a finally block whether
    /// or not a plan was set.
    /// </summary>
    private static void ClearPlan()
    {
        RenrozoServer.Backend.Plans.TryRemove(Email, out _);
        RenrozoServer.Backend.PlanDetails.TryRemove(Email, out _);
    }

    [AvaloniaFact]
    public async Task TheAccountPageShowsTheUserAndThePlansACardOpensTheCheckoutAndLogoutSignsOut()
    {
        // A fresh temporary folder holds a fake xdg-open script that writes its first argument
        // into the file named by opened. A link the app hands to xdg-open then ends up in that
        // file rather than in a browser.
        var bin = Directory.CreateTempSubdirectory().FullName;
        var opened = Path.Combine(bin, "opened");
        File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" > {opened}\n");
        // The mode gives the owner read, write and execute rights and everyone else read and
        // execute, so the shell can run the script.
        File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), (UnixFileMode)0b111_101_101);
        // The original PATH is kept so the finally block can put it back; the change made below
        // affects the whole process and would otherwise reach later tests.
        var path = Environment.GetEnvironmentVariable("PATH");
        var window = await TestApp.SignedInWindowAsync();
        try
        {
            var page = await AccountPageAsync(window);
            Assert.Equal(Email, page.FindControl<TextBlock>("EmailText")!.Text);
            // With no plan set for the account, the page is expected to show the no-subscription
            // texts for the plan and its expiry.
            Assert.Equal(Renrozo.Resources.Resources.NoActiveSubscription, page.FindControl<TextBlock>("PianoText")!.Text);
            Assert.Equal(Renrozo.Resources.Resources.NoneF, page.FindControl<TextBlock>("DataScadenzaAbbonamentoText")!.Text);

            // The stand-in's plans as cards: prices with VAT, the discount, the features.
            await TestApp.UntilAsync(() => page.GetVisualDescendants().OfType<global::Views.PlanCard>().Count() == 2);
            // Each card is reduced to its name, price, original price, discount and quantity
            // texts, so the whole list compares in one assertion.
            var live = page.GetVisualDescendants().OfType<global::Views.PlanCard>().Select(c => (c.NomeText, c.PrezzoText, c.OriginalPriceText, c.DiscountDescriptionText, c.QuantitaText)).ToList();
            // The annual plan has a null original price and an empty discount text, which is how a
            // card without a discount appears here.
            Assert.Equal([("Live Mensile", "35.38", "47.58", "-25%", "40"), ("Live Annuale", "353.80", null, "", "500")], live);
            // The no-live button brings up the second set of cards, which the test waits for
            // inside their own items control.
            page.FindControl<Button>("AbbonamentiNoLiveButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            var noLive = page.FindControl<ItemsControl>("AbbonamentiNoLiveGridView")!;
            await TestApp.UntilAsync(() => noLive.GetVisualDescendants().OfType<global::Views.PlanCard>().Any());
            var card = noLive.GetVisualDescendants().OfType<global::Views.PlanCard>().Single();
            Assert.Equal(("File 100", "10.98", "100"), (card.NomeText, card.PrezzoText, card.QuantitaText));
            // Each description says whether its feature is included: the first is not, the other
            // two are.
            Assert.Equal([false, true, true], card.Descriptions.Select(d => d.IsIncluded));

            // A tapped card opens the checkout page in the browser.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            // The tap is raised straight on the card with null pointer arguments, rather than
            // through a simulated pointer.
            card.RaiseEvent(new global::Avalonia.Input.TappedEventArgs(global::Avalonia.Input.InputElement.TappedEvent, null!));
            // The file exists only once the script has run, so waiting for it is how the test
            // knows a link was opened.
            await TestApp.UntilAsync(() => File.Exists(opened));
            // Trim drops the newline that echo appends. The link must be the checkout address
            // followed by a data query.
            Assert.StartsWith(global::Models.WebLinks.Checkout + "?data=", File.ReadAllText(opened).Trim());

            page.FindControl<Button>("LogoutButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // Logging out must bring the login view back into the same window.
            await TestApp.UntilAsync(() => window.GetVisualDescendants().OfType<Renrozo.AuthenticationViews.LoginView>().Any());
        }
        finally
        {
            // PATH is restored first, then the window is closed and the session ended, so the next
            // test starts signed out.
            Environment.SetEnvironmentVariable("PATH", path);
            window.Close();
            await TestApp.SignOutAsync();
        }
    }

    [AvaloniaFact]
    public async Task APlanWithTwoDaysLeftShowsItsExpiryNoticeOnTheAccountPage()
    {
        // The plan ends at noon two days from today, so the page is expected to raise the
        // days-left notice formatted with 2.
        SetPlan(SubscriptionType.Plus, 2);
        var window = await TestApp.SignedInWindowAsync();
        try
        {
            await AccountPageAsync(window);
            var expected = string.Format(Renrozo.Resources.Resources.SubscriptionExpiresInDays, 2);
            // The notice is matched by its message among the notification cards in the window's
            // visual tree.
            await TestApp.UntilAsync(() => window.GetVisualDescendants().OfType<NotificationCard>().Any(c => (c.Content as INotification)?.Message == expected));
        }
        finally
        {
            // The plan is removed even when an assertion has failed, so later tests see the
            // account without a plan.
            ClearPlan();
            window.Close();
            await TestApp.SignOutAsync();
        }
    }

    [AvaloniaFact]
    public async Task LeavingTheAccountPageBeforeItHasLoadedGoesOnToTheNextPage()
    {
        var window = await TestApp.SignedInWindowAsync();
        try
        {
            // Pending UI jobs run first so the main view is ready to navigate.
            global::Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            // Wait(0) does not block: it starts the navigation to the account page and returns at
            // once, so the page can be left before its data loads. It throws only if the task has
            // already faulted.
            window.MainView.ShowThirdPage().Wait(0);
            global::Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            // After one round of UI jobs the account view must already be in the tree, proving the
            // page was reached.
            Assert.NotNull(window.GetVisualDescendants().OfType<global::Views.AccountView>().SingleOrDefault());
            // The test goes back to the first page while the account page may still be loading.
            window.MainView.ShowFirstPage().Wait(0);
            await TestApp.UntilAsync(() => window.GetVisualDescendants().OfType<MyBorderosUserControl>().Any());
            // Half a second and one more round of UI jobs give the account page's unfinished
            // loading time to complete after the page was left. There is no further assertion, so
            // the test checks only that this runs to the end without error.
            await Task.Delay(500);
            global::Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        }
        finally
        {
            window.Close();
            await TestApp.SignOutAsync();
        }
    }

    [AvaloniaFact]
    public async Task SubscriptionNoticesFollowThePlanItsEndAndItsRecognitionsLeft()
    {
        // No window is used here: the services and the backend are started and the account is
        // signed in directly, so the controller is tested on its own.
        await TestApp.ServicesAsync();
        await TestApp.BackendAsync();
        Assert.True(await new Renrozo.Common.Utils.Lib.API.LoginController().LoginUserAsync(Email, "Password1!"));
        var controller = new Pages.AccountController();
        var notices = new List<string>();
        // Every notice the controller raises through its event is collected here.
        controller.SubscriptionNotice += (_, notice) => notices.Add(notice);
        // Clears the earlier notices, reloads the account data so the latest SetPlan is seen, and
        // runs the check. It returns a copy of the notices so the next call's Clear cannot change
        // a list already returned.
        async Task<List<string>> NoticesAsync()
        {
            notices.Clear();
            await controller.ReloadAsync();
            controller.CheckSubscription();
            return notices.ToList();
        }
        try
        {
            ClearPlan();
            // With no plan, only the no-subscription notice is expected.
            Assert.Equal([Renrozo.Resources.Resources.NoActiveSubscription], await NoticesAsync());
            // A free trial ending tomorrow at noon gives the ends-tomorrow notice; one that ended
            // yesterday at noon gives the ended notice.
            SetPlan(SubscriptionType.ProvaGratuita, 1);
            Assert.Equal([Renrozo.Resources.Resources.FreeTrialEndsTomorrow], await NoticesAsync());
            SetPlan(SubscriptionType.ProvaGratuita, -1);
            Assert.Equal([Renrozo.Resources.Resources.FreeTrialEnded], await NoticesAsync());
            // Five days left gives the days-left notice and ten days gives none, so the expiry
            // notice begins somewhere between nine and five days before the end.
            SetPlan(SubscriptionType.Advanced, 5);
            Assert.Equal([string.Format(Renrozo.Resources.Resources.SubscriptionExpiresInDays, 5)], await NoticesAsync());
            SetPlan(SubscriptionType.Advanced, 10);
            Assert.Empty(await NoticesAsync());
            // Little recognition time left, far from the end: only the time notice.
            SetPlan(SubscriptionType.Plus, 20, remaining: 60);
            Assert.Equal([Renrozo.Resources.Resources.RecognitionTimeEnding], await NoticesAsync());
            // A no-live plan below a twentieth of its recognitions.
            SetPlan(SubscriptionType.AbbonamentoNoLive, 20, initial: 100, remaining: 4);
            Assert.Equal(["Restano 4 riconoscimenti"], await NoticesAsync());
        }
        finally
        {
            // Clearing again removes the last plan set, whichever assertion stopped the test.
            ClearPlan();
            await TestApp.SignOutAsync();
        }
    }
}
