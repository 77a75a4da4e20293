/*
 * Auto-renewal state: suspension and cancellation each pair a flag with a nullable timestamp,
 * alongside the renewal id and the start and next renewal dates.
 */
using System.Text.Json.Serialization;

namespace ApiModels;

public class RecurringSubscriptionInfo
{
    [JsonPropertyName("isAutoRenewalSubscriptionSuspended")]
    public bool IsAutoRenewalSubscriptionSuspended { get; set; }
    
    [JsonPropertyName("autoRenewalSubscriptionSuspendedOn")]
    public DateTime? AutoRenewalSubscriptionSuspendedOn { get; set; }

    [JsonPropertyName("autoRenewalSubscriptionCanceledOn")]
    public DateTime? AutoRenewalSubscriptionCanceledOn { get; set; }
    
    [JsonPropertyName("isAutoRenewalSubscriptionCancelled")]
    public bool IsAutoRenewalSubscriptionCancelled { get; set; }

    [JsonPropertyName("autoRenewalSubscriptionId")]
    public string AutoRenewalSubscriptionId { get; set; }

    /// <summary>
    /// Non-nullable, so a missing key leaves DateTime's default value rather than null. The same
    /// holds for the next renewal date.
    /// </summary>
    [JsonPropertyName("startRecurringSubscription")]
    public DateTime StartRecurringSubscription { get; set; }

    [JsonPropertyName("nextRenewalRecurringSubscription")]
    public DateTime NextRenewalRecurringSubscription { get; set; }
}
