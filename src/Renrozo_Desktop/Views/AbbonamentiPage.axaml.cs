/*
 * Backs the subscriptions page. It reloads the server's subscriptions into two static observable
 * lists, split by subscription type. It also sums recognition counts from the user's stored
 * subscriptions. Finally, it builds an encrypted checkout request for a chosen plan. The lists are
 * cleared and filled on the UI thread, so views bound to them receive each change there. Checkout
 * serializes the request, encrypts it, appends it to the checkout URL, and falls back to the
 * customer info page if that step throws.
 */
using Renrozo;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using SubscriptionData = ApiModels.Subscription;
using Enums = Renrozo;
using CheckoutData = Models.CheckoutData;
using CheckoutDataAPI = Models.CheckoutRequest;
using MyPlanDto = Models.Plan;

namespace Renrozo_Desktop.Views
{
    public class AbbonamentiPageModel : PageModelBase
    {
        /// <summary>
        /// Static, so every page model instance reads and fills the same two lists; the setters
        /// replace the list object itself.
        /// </summary>
        private static ObservableList<Client.Classes.SubscriptionData> subscriptions = new ObservableList<Client.Classes.SubscriptionData>();
        private static ObservableList<Client.Classes.AbbonamentoNoLive> abbonamentiNoLive = new ObservableList<Client.Classes.AbbonamentoNoLive>();

        public static ObservableList<Client.Classes.SubscriptionData> Subscriptions
        {
            get => subscriptions;
            set => subscriptions = value;
        }

        public static ObservableList<Client.Classes.AbbonamentoNoLive> AbbonamentiNoLive
        {
            get => abbonamentiNoLive;
            set => abbonamentiNoLive = value;
        }

        public AbbonamentiPageModel()
        {
        }

        public bool OpenSubscriptionsPage() => Utils.OpenUrl(WAS.GetSubscriptionsUrl());

        // ── Data loading ──────────────────────────────────────────────────────────
        public async void LoadOrRefreshData()
        {
            // Both lists are cleared before fetching, so a null result from the API leaves them
            // empty rather than holding the previous data.
            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
            {
                Subscriptions.Clear();
                AbbonamentiNoLive.Clear();
            });

            List<SubscriptionData>? subs = await Api.GetSubscriptionsAsync();
            if (subs == null) return;

            foreach (SubscriptionData sub in subs)
            {
                try
                {
                    // Each item is dispatched on its own, and an exception while adding one is
                    // swallowed so the rest still load; subscriptions of any other type are
                    // skipped.
                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        if (sub.SubscriptionType == Enums.SubscriptionType.AbbonamentoLive)
                            Subscriptions.Add(new Client.Classes.SubscriptionData(sub));
                        else if (sub.SubscriptionType == Enums.SubscriptionType.AbbonamentoNoLive)
                            AbbonamentiNoLive.Add(new Client.Classes.AbbonamentoNoLive(sub));
                    });
                }
                catch
                {
                }
            }
        }

        // ── Aggregate getters ────────────────────────────────────────────────────
        public bool CheckNoLive()
            => UserData.GetSubscriptions().Any(s => s.SubscriptionType is Enums.SubscriptionType.AbbonamentoLive or Enums.SubscriptionType.AbbonamentoNoLive)
            && UserData.GetSubscriptions().Any(s => s.SubscriptionType == Enums.SubscriptionType.AbbonamentoNoLive);

        /// <summary>
        /// Adds the remaining counts of live and no-live subscriptions before converting, e.g. 30
        /// plus 20 passes 50 units in the profile's recognition unit to the converter.
        /// </summary>
        public TimeSpan? GetRemainingRecognitionTime()
            => TimeConverter.ToTimeSpan(UserData.GetSubscriptions()
                .Where(s => s.SubscriptionType is Enums.SubscriptionType.AbbonamentoLive or Enums.SubscriptionType.AbbonamentoNoLive)
                .Sum(s => s.RemainingRecognitionCount), UserProfile.RecognitionUnit);

        public TimeSpan? GetInitialRecognitionTime()
            => TimeConverter.ToTimeSpan(UserData.GetSubscriptions()
                .Where(s => s.SubscriptionType is Enums.SubscriptionType.AbbonamentoLive or Enums.SubscriptionType.AbbonamentoNoLive)
                .Sum(s => s.InitialRecognitionCount), UserProfile.RecognitionUnit);

        // ── Checkout ─────────────────────────────────────────────────────────────
        public bool OpenCheckoutLink(MyPlanDto plan)
        {
            // Cloning keeps the separator override off the thread's shared current culture.
            CultureInfo customCulture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
            customCulture.NumberFormat.CurrencyDecimalSeparator = WAS.GetDecimalSeparator();

            // This parse is outside the try block, so a malformed price throws to the caller
            // instead of reaching the customer info fallback.
            float myPlanPrice = float.Parse(plan.Price, NumberStyles.Any, customCulture);

            // Both the user and buyer identifiers are taken from the same Sub value.
            CheckoutData finalData = new CheckoutData()
            {
                UserId = UserData.Sub(),
                BuyerId = UserData.Sub(),
                FirstName = UserData.FirstName(),
                LastName = UserData.LastName(),
                JwtToken = Api.GetJwtToken(),
                ItemSku = plan.PlanSku,
                ItemName = plan.Name,
                ItemPrice = myPlanPrice,
                InvoicingData = UserData.GetInvoicingData()
            };

            CheckoutDataAPI sendDataObject = new CheckoutDataAPI()
            {
                ClientName = WAS.GetClientName(),
                CheckoutData = finalData
            };

            try
            {
                // Camel-case naming turns property names such as ClientName into clientName in the
                // JSON payload.
                string json = JsonSerializer.Serialize(sendDataObject,
                    new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });

                // The encrypted JSON is appended directly to the checkout URL with no separator or
                // extra encoding added here.
                return Utils.OpenUrl(WAS.GetCheckoutUrl() + Encryption.Encrypt(json));
            }
            catch
            {
                // Any failure while serializing, encrypting or opening the link redirects the user
                // to the customer info page, whose result is returned.
                return OpenCustomerInfoPage();
            }
        }

        public bool OpenCustomerInfoPage()
        {
            // Returns false instead of throwing when the URL cannot be opened.
            try { return Utils.OpenUrl(WAS.GetCustomerInfoUrl()); }
            catch { return false; }
        }
    }
}
