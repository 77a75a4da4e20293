using Renrozo.Common.Utils.Lib.API;

namespace Renrozo_Desktop
{
    /// <summary>The base of the page models: the controllers' base (ControllerBase).</summary>
    public class PageModelBase : global::Views.ControllerBase
    {
    }

    /// <summary>The signed-in user, as the backend's profile gives it.</summary>
    public static class UserData
    {
        public static List<ApiModels.Subscription> GetSubscriptions() => Models.UserSettings.Profile()?.Subscriptions ?? new();

        public static string? Sub() => BaseController.CurrentLoginRequest.UserId;

        public static string FirstName() => Models.FixSettings.Field("name");

        public static string LastName() => Models.FixSettings.Field("surname");

        /// <summary>The profile holds no invoicing data: the checkout page asks for it.</summary>
        public static Models.InvoicingData? GetInvoicingData() => null;
    }

    /// <summary>The backend, as the subscriptions page calls it.</summary>
    public static class Api
    {
        public static async Task<List<ApiModels.Subscription>?> GetSubscriptionsAsync()
        {
            await global::Views.ControllerBase.RefreshProfileAsync();
            return UserData.GetSubscriptions();
        }

        public static string? GetJwtToken() => BaseController.CurrentLoginRequest.Token;
    }

    /// <summary>The vendor's pages (WebLinks) and the checkout's client and number format.</summary>
    public static class WAS
    {
        public static string GetSubscriptionsUrl() => Models.WebLinks.Purchase;
        public static string GetCustomerInfoUrl() => Models.WebLinks.CustomerArea;
        public static string GetCheckoutUrl() => Models.WebLinks.Checkout + "?data=";
        public static string GetClientName() => "Renrozo";
        public static string GetDecimalSeparator() => ".";
    }

    /// <summary>Opens a link in the browser (ProcessLauncher).</summary>
    public static class Utils
    {
        public static bool OpenUrl(string url) => Renrozo.Controllers.ProcessLauncher.Open(url);
    }

    /// <summary>Recognitions as time: so many seconds each.</summary>
    public static class TimeConverter
    {
        public static TimeSpan? ToTimeSpan(int? count, int unitSeconds) => count is { } n ? TimeSpan.FromSeconds(n * unitSeconds) : null;
    }

    /// <summary>What one recognition counts for: a ten-second snippet.</summary>
    public static class UserProfile
    {
        public const int RecognitionUnit = 10;
    }
}

namespace Renrozo_Desktop.Client.Classes
{
    /// <summary>A live subscription as the subscriptions page lists it.</summary>
    public class SubscriptionData : ApiModels.Subscription
    {
        public SubscriptionData(ApiModels.Subscription subscription)
        {
            SubscriptionName = subscription.SubscriptionName;
            SubscriptionType = subscription.SubscriptionType;
            InitialRecognitionCount = subscription.InitialRecognitionCount;
            RemainingRecognitionCount = subscription.RemainingRecognitionCount;
            StartSubscription = subscription.StartSubscription;
            EndSubscription = subscription.EndSubscription;
        }
    }

    /// <summary>A no-live subscription as the subscriptions page lists it.</summary>
    public class AbbonamentoNoLive(ApiModels.Subscription subscription) : SubscriptionData(subscription);
}
