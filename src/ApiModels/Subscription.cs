/*
 * Subscription payload joining the name, recognition counts, validity window, transaction id and
 * type with nested recurring-subscription and device objects.
 */
using System.Text.Json.Serialization;
using Models;

namespace ApiModels;

public class Subscription
{
    [JsonPropertyName("subscriptionName")]
    public string SubscriptionName { get; set; }

    /// <summary>
    /// Both counts are nullable, so null means no value was supplied, which is distinct from zero.
    /// </summary>
    [JsonPropertyName("initialRecognitionCount")]
    public int? InitialRecognitionCount { get; set; }

    [JsonPropertyName("remainingRecognitionCount")]
    public int? RemainingRecognitionCount { get; set; }

    [JsonPropertyName("startSubscription")] 
    public DateTime StartSubscription { get; set; }


    [JsonPropertyName("endSubscription")] 
    public DateTime EndSubscription { get; set; }

    [JsonPropertyName("transactionId")]
    public string TransactionId { get; set; }

    [JsonPropertyName("subscriptionType")]
    public Renrozo.SubscriptionType SubscriptionType { get; set; }

    /// <summary>
    /// Nested objects stay null when their keys are absent from the JSON.
    /// </summary>
    [JsonPropertyName("recurringSubscriptionDetails")]
    public RecurringSubscriptionInfo RecurringSubscriptionDetails { get; set; }

    [JsonPropertyName("device")]
    public DeviceInfo Device { get; set; }
}
