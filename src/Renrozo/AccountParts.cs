using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Renrozo;
using Renrozo.Common.Utils.DataAccess;
using Renrozo.Common.Utils.DataAccess.Models;
using Renrozo.Common.Utils.Lib.API;

namespace Renrozo
{
    /// <summary>
    /// Encrypts the checkout data the checkout page is opened with: AES with the key that
    /// RENROZO_CHECKOUT_KEY names, the IV first, in URL-safe base64.
    /// </summary>
    public static class Encryption
    {
        public static string Encrypt(string text)
        {
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.GetEnvironmentVariable("RENROZO_CHECKOUT_KEY") ?? string.Empty));
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
            return Convert.ToBase64String([.. aes.IV, .. cipher]).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}

namespace Renrozo.Entities
{
    /// <summary>A feature line of a plan card: its text and whether the plan includes it.</summary>
    public class Description : global::Models.PlanDescription
    {
        public Description(global::Models.PlanDescription line)
        {
            Text = line.Text;
            Available = line.Available;
        }

        public bool IsIncluded => Available;
    }
}

namespace Renrozo.Avalonia.Lib
{
}

namespace Models
{
    /// <summary>The recognition session's notices to the acquisition page.</summary>
    public static class SessionNotices
    {
        public delegate void ModeHandler(AcquisitionMode mode);
    }

    /// <summary>A plan as its card shows it: price with VAT, name, features, hours or songs, discount.</summary>
    public class PlanCardInfo(Plan plan)
    {
        public Plan Plan { get; } = plan;
        public string PrezzoText => Plan.ParsedPrice;
        public string NomeText => Plan.Name;
        public List<Renrozo.Entities.Description> Descriptions => Plan.Descriptions.Select(d => new Renrozo.Entities.Description(d)).ToList();
        public string QuantitaText => (Plan.RecognitionHours ?? Plan.RecognitionCount)?.ToString() ?? string.Empty;
        public string DiscountDescriptionText => Plan.DiscountDescription;
        public string OriginalPriceText => Plan.OriginalPrice;
    }
}

namespace Sessions
{
    /// <summary>Keeps recognition sessions: in the local database, or as a CSV file.</summary>
    public static class SessionStore
    {
        /// <summary>The recording folder is made ready for the sessions.</summary>
        public static void PrepareRecordingFolder() => Directory.CreateDirectory(new Models.UserSettings().RecordingFolder());

        /// <summary>Saves the session as a bordero of the signed-in user.</summary>
        public static void SaveBordero(global::Pages.BorderoSession session) => Task.Run(async () =>
        {
            using var scope = RpcHelper.GetServiceProvider()!.CreateScope();
            await using var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            context.Borderos.Add(new BorderoEntity
            {
                BorderoUser = BaseController.CurrentLoginRequest.UserId, Name = session.Name, LastModified = DateTime.Now, SongsCount = session.Songs.Count,
                SongList = session.Songs.Select(s => new SongEntity { TrackTitle = s.TrackTitle, TrackArtist = s.TrackArtist, TrackCompositor = s.TrackCompositor, SongInsertType = s.SongInsertType }).ToList(),
            });
            await context.SaveChangesAsync();
        }).GetAwaiter().GetResult();

        /// <summary>Writes the session's songs as a CSV file.</summary>
        public static void WriteCsv(global::Pages.BorderoSession session, string path) => Task.Run(() => MyBorderosUserControl.WriteCsvAsync(session.Songs, path)).GetAwaiter().GetResult();
    }
}

namespace Pages
{
    /// <summary>A bordero as a recognition session: its name, its owner's token, its songs.</summary>
    public partial class BorderoSession : IDisposable
    {
        public BorderoSession()
        {
        }

        public BorderoSession(string name, string? token)
        {
            Name = name;
            Token = token;
        }

        public string? Token { get; }

        /// <summary>Tells the acquisition page when the session's songs can be worked on.</summary>
        public global::Models.SessionNotices.ModeHandler? SongsReady;

        /// <summary>The session takes these songs.</summary>
        public void TakeSongs(List<global::Models.FinalReviewRow> songs)
        {
            Songs = songs.Cast<global::Models.TrackInfo>().ToList();
            SongsReady?.Invoke(global::Models.AcquisitionMode.뙠);
        }

        /// <summary>The session ends: its songs are dropped.</summary>
        public void End() => Songs.Clear();

        public void Dispose() => SongsReady = null;
    }

    /// <summary>
    /// The account page's controller: the signed-in user's profile and plan (SubscriptionFix
    /// decides its notices), the plans on offer for the live and no-live tabs, the checkout and the
    /// customer page.
    /// </summary>
    public class AccountController : SubscriptionFix
    {
        private bool checkoutOpened;

        /// <summary>No browser could be opened.</summary>
        public event EventHandler? BrowserNotOpened;

        public ObservableCollection<global::Models.PlanCardInfo> LivePlans { get; } = new();

        public ObservableCollection<global::Models.PlanCardInfo> NoLivePlans { get; } = new();

        /// <summary>The page opens: no plans until they are loaded.</summary>
        public void ClearPlans()
        {
            LivePlans.Clear();
            NoLivePlans.Clear();
        }

        /// <summary>Reloads the profile and the plans on offer.</summary>
        public async Task ReloadAsync()
        {
            await RefreshProfileAsync();
            var plans = await PlansAsync();
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                ClearPlans();
                foreach (var plan in plans.Where(p => p.SubscriptionType == SubscriptionType.AbbonamentoLive))
                    LivePlans.Add(Card(plan));
                foreach (var plan in plans.Where(p => p.SubscriptionType == SubscriptionType.AbbonamentoNoLive))
                    NoLivePlans.Add(Card(plan));
            });
        }

        /// <summary>The plans on offer, as the backend lists them.</summary>
        public static async Task<List<Renrozo.Models.Api.Plan>> PlansAsync()
        {
            var reply = await backendClient.GetPlansAsync();
            try
            {
                return JsonSerializer.Deserialize<Renrozo.Models.Api.PlansResponse>(reply, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })?.Plans ?? new();
            }
            catch (JsonException)
            {
                return new();
            }
        }

        /// <summary>A plan's card: a live plan is an offer, the others options.</summary>
        public static global::Models.PlanCardInfo Card(Renrozo.Models.Api.Plan plan) => plan.SubscriptionType == SubscriptionType.AbbonamentoLive
            ? new(new global::Models.PlanOffer(plan)) : new(new global::Models.PlanOption(plan));

        /// <summary>The plan listens live: its live hours are counted.</summary>
        public bool IsLivePlan() => base.CurrentPlan() is SubscriptionType.AbbonamentoLive or SubscriptionType.ProvaGratuita or SubscriptionType.Plus or SubscriptionType.Advanced;

        /// <summary>The user's name and email, from the profile.</summary>
        public string Name() => (global::Models.FixSettings.Field("name") + " " + global::Models.FixSettings.Field("surname")).Trim();

        public string Email() => global::Models.FixSettings.Field("email");

        public int? RemainingRecognitions() => ((global::Models.FixSettings)settings).RecognitionsLeft();

        public TimeSpan RemainingTime() => ((global::Models.FixSettings)settings).RecognitionTimeLeft();

        /// <summary>Opens the customer page ("manage account").</summary>
        public bool OpenCustomerPage()
        {
            if (new Renrozo_Desktop.Views.AbbonamentiPageModel().OpenCustomerInfoPage())
                return true;
            BrowserNotOpened?.Invoke(this, EventArgs.Empty);
            return false;
        }

        /// <summary>Opens the checkout page of the plan, with the checkout data encrypted.</summary>
        public bool OpenCheckout(global::Models.PlanCardInfo card)
        {
            checkoutOpened = new Renrozo_Desktop.Views.AbbonamentiPageModel().OpenCheckoutLink(card.Plan);
            return checkoutOpened;
        }

        /// <summary>A checkout was opened from the page.</summary>
        public bool CheckoutOpened() => checkoutOpened;
    }
}

namespace Views
{
    /// <summary>A plan card (LibraryAlbumView) as the account page lists it.</summary>
    public class PlanCard : Renrozo.Avalonia.UI.Controllers.LibraryElements.LibraryAlbumView
    {
        protected override Type StyleKeyOverride => typeof(UserControl);
    }

    public partial class AccountView
    {
        protected override void OnAttachedToVisualTree(global::Avalonia.VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            AttachController();
        }

        protected override void OnDetachedFromVisualTree(global::Avalonia.VisualTreeAttachmentEventArgs e)
        {
            base.OnDetachedFromVisualTree(e);
            if (_accountController != null)
                DetachController();
        }

        /// <summary>The page follows the controller's notices and its own buttons.</summary>
        private void AttachHandlers()
        {
            _accountController.SubscriptionNotice += OnSubscriptionNotice;
            _accountController.BrowserNotOpened += OnBrowserNotOpened;
            AbbonamentiLiveButton.Click += OnPlansTab;
            AbbonamentiNoLiveButton.Click += OnPlansTab;
            AggiornaButton.Click += OnRefresh;
            LogoutButton.Click += OnLogout;
            var cards = new CompiledAvaloniaXaml.XamlIlContext.Context<AccountView>(null, [], "avares://Renrozo/Views/AccountView.axaml") { RootObject = this };
            AbbonamentiLiveGridView.ItemTemplate = AbbonamentiNoLiveGridView.ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)PlanCardTemplate.BuildPlanCard(cards));
            AbbonamentiLiveGridView.ItemsSource = _accountController.LivePlans;
            AbbonamentiNoLiveGridView.ItemsSource = _accountController.NoLivePlans;
        }

        /// <summary>The subscription's notices, as SubscriptionFix decides them.</summary>
        private void ShowSubscriptionNotices() => _accountController?.CheckSubscription();

        private void DetachHandlers()
        {
            if (_accountController == null)
                return;
            ClearCounterClasses();
            _accountController.SubscriptionNotice -= OnSubscriptionNotice;
            _accountController.BrowserNotOpened -= OnBrowserNotOpened;
            AbbonamentiLiveButton.Click -= OnPlansTab;
            AbbonamentiNoLiveButton.Click -= OnPlansTab;
            AggiornaButton.Click -= OnRefresh;
            LogoutButton.Click -= OnLogout;
        }

        private async Task RefreshAllAsync()
        {
            await RefreshAccountAsync();
            await UpdateViewAsync();
            await UpdateStateAsync();
            await ShowExpirationAsync();
        }

        private void ReloadAccount() => _accountController?.ReloadAsync().GetAwaiter().GetResult();

        private async void UpdateAccountView()
        {
            await UpdateViewAsync();
            await UpdateStateAsync();
            await ShowExpirationAsync();
        }

        /// <summary>The user, the plan and the counters.</summary>
        private void ShowAccount()
        {
            if (_accountController == null)
                return;
            NomeText.Text = _accountController.Name();
            EmailText.Text = _accountController.Email();
            var plan = _accountController.CurrentPlan();
            PianoText.Text = plan == Renrozo.SubscriptionType.None ? Renrozo.Resources.Resources.NoActiveSubscription : plan.ToString();
            var time = _accountController.RemainingTime();
            OreLiveText.Text = OreRimanentiText.Text = $"{(int)time.TotalHours}:{time.Minutes:00}";
            BraniRimanentiText.Text = _accountController.RemainingRecognitions()?.ToString() ?? "-";
            ApplyCounterClasses();
            AbbonamentoLiveHoursStackPanel.IsVisible = _accountController.IsLivePlan();
            AbbonamentoHoursStackPanel.IsVisible = !_accountController.IsLivePlan();
        }

        /// <summary>The tab of the plans shown follows the buttons' classes.</summary>
        private void ApplyPlanTab()
        {
            // The live plans first.
            if (!AbbonamentiLiveButton.Classes.Contains(a.xt.똜똵()) && !AbbonamentiLiveButton.Classes.Contains(a.xt.똜뙮()))
            {
                AbbonamentiLiveButton.Classes.Add(a.xt.똜똵());
                AbbonamentiNoLiveButton.Classes.Add(a.xt.똜뙮());
            }
            AbbonamentiLiveGridView.IsVisible = AbbonamentiLiveButton.Classes.Contains(a.xt.똜똵());
            AbbonamentiNoLiveGridView.IsVisible = !AbbonamentiLiveGridView.IsVisible;
        }

        /// <summary>A plan card was tapped: its checkout opens in the browser.</summary>
        private void PlanCard_Tapped(object? sender, TappedEventArgs e)
        {
            if (sender is PlanCard { DataContext: global::Models.PlanCardInfo card } && _accountController != null && !_accountController.OpenCheckout(card))
                ShowCantOpenBrowser();
        }

        private void OnPlansTab(object? sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.Classes.Contains(a.xt.똜뙮()))
                TogglePlansView();
        }

        private void OnRefresh(object? sender, RoutedEventArgs e) => ReloadAccounts();

        private async void OnLogout(object? sender, RoutedEventArgs e) => await LoginController.LogoutAsync();

        private void OnBrowserNotOpened(object? sender, EventArgs e) => ShowCantOpenBrowser();

        private void OnSubscriptionNotice(object? sender, string notice) =>
            ControllerBase.ShowNotification(new NotificationMessage(Renrozo.Resources.Resources.Subscription, notice));
    }
}

namespace Renrozo.Core
{
    /// <summary>Opens a folder in the file browser (ProcessLauncher.Open).</summary>
    public static class FileSystem
    {
        public static bool ToFileBrowser(string path) => Renrozo.Controllers.ProcessLauncher.Open(path);
    }
}

namespace ViewModels
{
    /// <summary>The page base (PageViewModel) under the name these page view models use.</summary>
    public class PageViewModelBase : Views.PageViewModel
    {
        /// <summary>The page is about to be left for the destination: its answer (cancel, or work first).</summary>
        public Views.NavigationEvent? OnLeaving(Type destination) => RaiseNavigatingFrom(destination);

        /// <summary>The page has been left.</summary>
        public void OnLeft() => RaiseNavigatedFrom();

        protected Task LeaveTo(Type destination) => TaskToExecute(destination);
    }

    /// <summary>What a transfer page sends.</summary>
    public enum TransferMode
    {
        Bordero,
    }

    /// <summary>The program's state as the shell reaches it: the main window's router.</summary>
    public partial class AppState
    {
        private static readonly AppState instance = new();

        public static AppState GetInstance() => instance;

        public ReactiveUI.IScreen? MainRouter => Renrozo.MainWindow.Instance?.MainView.ViewModel;
    }
}

namespace PageViewModels
{
    /// <summary>Pages of the router twins (MainViewModel, ShellViewModel): none of them has a view here.</summary>
    public class Authentication(ReactiveUI.IScreen screen) : ViewModels.PageViewModelBase
    {
        public ReactiveUI.IScreen Screen { get; } = screen;
    }

    public class Credentials(ReactiveUI.IScreen screen) : Authentication(screen);

    public class ConnectWifi(ReactiveUI.IScreen screen) : Authentication(screen);

    public class MarkPhotos(ReactiveUI.IScreen screen) : Authentication(screen);

    public class SignalMap(ReactiveUI.IScreen screen) : Authentication(screen);

    public class FileTransfer(ReactiveUI.IScreen screen) : Authentication(screen);

    public class BorderoTransfer(ReactiveUI.IScreen screen, ViewModels.TransferMode mode, Pages.BorderoSession bordero) : Authentication(screen)
    {
        public ViewModels.TransferMode Mode { get; } = mode;
        public Pages.BorderoSession Bordero { get; } = bordero;
    }
}

namespace Pages
{
    /// <summary>The hub (HubViewModel) as the upload screen (UploaderViewModel) returns to it.</summary>
    public class UploadHubViewModel(ReactiveUI.IScreen screen) : HubViewModel(screen);
}
