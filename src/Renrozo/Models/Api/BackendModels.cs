/*
 * Holds the account, update, plan and error-report data as plain classes whose properties each
 * read and write one private field. Each class has a public parameterless constructor and settable
 * properties, so an instance is filled one property at a time. Plan turns its price strings into
 * VAT-inclusive display strings, and both Plan and AppVersionInfo turn a text field holding a JSON
 * array into a list of lines. Each class keeps only its own instance state, and no member depends
 * on another being called first.
 */
using System;
using System.Collections.Generic;
using Subscription = ApiModels.Subscription;
using Device = ApiModels.DeviceInfo;
using OsInfo = TELREZO.Classes.SystemInformation;
using ExceptionMessage = Models.ExceptionMessage;

namespace Renrozo.Models.Api
{
    /// <summary>
    /// Profile of the signed-in account: the recognition counts, subscription end, subscriptions,
    /// devices and trial flag, side by side.
    /// </summary>
    public class UserProfile
    {
        private string _userId;
        private string _siaeEmail;
        private SubscriptionType _subscriptionType;
        private bool _hasAcceptedEula;
        /// <summary>
        /// Both counts are nullable; null stands apart from zero and should not be treated as none
        /// left.
        /// </summary>
        private int? _totalInitialRecognitionCount;
        private int? _totalRemainingRecognitionCount;
        /// <summary>
        /// Null when no end date is set.
        /// </summary>
        private DateTime? _endSubscription;
        /// <summary>
        /// Both lists are null until assigned, because the constructor creates neither, so readers
        /// must check for null before enumerating.
        /// </summary>
        private List<Subscription> _subscriptions;
        private List<Device> _devices;
        private bool _hasTrial;

        public string UserId
        {
            get => _userId;
            set => _userId = value;
        }

        public string SiaeEmail
        {
            get => _siaeEmail;
            set => _siaeEmail = value;
        }

        public SubscriptionType SubscriptionType
        {
            get => _subscriptionType;
            set => _subscriptionType = value;
        }

        public bool HasAcceptedEula
        {
            get => _hasAcceptedEula;
            set => _hasAcceptedEula = value;
        }

        public int? TotalInitialRecognitionCount
        {
            get => _totalInitialRecognitionCount;
            set => _totalInitialRecognitionCount = value;
        }

        public int? TotalRemainingRecognitionCount
        {
            get => _totalRemainingRecognitionCount;
            set => _totalRemainingRecognitionCount = value;
        }

        public DateTime? EndSubscription
        {
            get => _endSubscription;
            set => _endSubscription = value;
        }

        public List<Subscription> Subscriptions
        {
            get => _subscriptions;
            set => _subscriptions = value;
        }

        public List<Device> Devices
        {
            get => _devices;
            set => _devices = value;
        }

        public bool HasTrial
        {
            get => _hasTrial;
            set => _hasTrial = value;
        }

        public UserProfile()
        {
        }
    }

    /// <summary>
    /// Describes one published program version; Changelog keeps the raw text and ParsedChangelog
    /// derives lines from it each time it is read.
    /// </summary>
    public class AppVersionInfo
    {
        private string _version;
        private string _downloadLink;
        private bool _isMandatory;
        /// <summary>
        /// Expected to contain a JSON array of strings for ParsedChangelog; any other content
        /// leaves that list empty.
        /// </summary>
        private string _changelog;

        public string Version
        {
            get => _version;
            set => _version = value;
        }

        public string DownloadLink
        {
            get => _downloadLink;
            set => _downloadLink = value;
        }

        public bool IsMandatory
        {
            get => _isMandatory;
            set => _isMandatory = value;
        }

        public string Changelog
        {
            get => _changelog;
            set => _changelog = value;
        }

        /// <summary>
        /// Parsed the same way as the plan description: a JSON array of lines, reparsed on every
        /// get, with errors swallowed.
        /// </summary>
        public List<string> ParsedChangelog
        {
            get
            {
                // Reuses one backing list, so earlier references see the new contents and nothing
                // accumulates between reads.
                _parsedChangelog.Clear();

                try
                {
                    // A null Changelog makes Parse throw, and malformed JSON fails here before
                    // anything is added, so both end in an empty list through the catch below.
                    using var doc = System.Text.Json.JsonDocument.Parse(Changelog);
                    var root = doc.RootElement;

                    // EnumerateArray throws when the root is not an array, for example a bare
                    // string, and that case also returns an empty list. Example: ["Fix login","New
                    // menu"] gives two entries.
                    foreach (var element in root.EnumerateArray())
                    {
                        // For a string element ToString gives its text without quotes; a number or
                        // nested object gives its raw JSON text instead.
                        _parsedChangelog.Add(element.ToString());
                    }
                }
                catch
                {
                }

                return _parsedChangelog;
            }
        }

        /// <summary>
        /// Created with the instance so the getter's Clear call never sees null; this one list is
        /// what every read returns.
        /// </summary>
        private List<string> _parsedChangelog = new List<string>();

        public AppVersionInfo()
        {
        }
    }

    /// <summary>
    /// Wraps the plan list in an object; Plans stays null until it is set.
    /// </summary>
    public class PlansResponse
    {
        private List<Plan> _plans;

        public List<Plan> Plans
        {
            get => _plans;
            set => _plans = value;
        }

        public PlansResponse()
        {
        }
    }

    public class Plan
    {
        private string _name;
        private string _price;
        private string _originalPrice;
        private string _discountDescription;
        /// <summary>
        /// Not nullable, so a missing value reads as 0 days, unlike the two recognition limits
        /// below.
        /// </summary>
        private int _subscriptionDays;
        /// <summary>
        /// Nullable, so a plan can leave the hours or count unset, which differs from a limit of 0.
        /// </summary>
        private int? _recognitionHours;
        private int? _recognitionCount;
        private string _planSku;
        private string _payPalPlanId;
        private string _stripePlanId;
        private string _description;
        private SubscriptionType _subscriptionType;

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public string Price
        {
            get => _price;
            set => _price = value;
        }

        public string OriginalPrice
        {
            get => _originalPrice;
            set => _originalPrice = value;
        }

        public string DiscountDescription
        {
            get => _discountDescription;
            set => _discountDescription = value;
        }

        public int SubscriptionDays
        {
            get => _subscriptionDays;
            set => _subscriptionDays = value;
        }

        public int? RecognitionHours
        {
            get => _recognitionHours;
            set => _recognitionHours = value;
        }

        public int? RecognitionCount
        {
            get => _recognitionCount;
            set => _recognitionCount = value;
        }

        public string PlanSku
        {
            get => _planSku;
            set => _planSku = value;
        }

        public string PayPalPlanId
        {
            get => _payPalPlanId;
            set => _payPalPlanId = value;
        }

        public string StripePlanId
        {
            get => _stripePlanId;
            set => _stripePlanId = value;
        }

        public string Description
        {
            get => _description;
            set => _description = value;
        }

        public SubscriptionType SubscriptionType
        {
            get => _subscriptionType;
            set => _subscriptionType = value;
        }

        /// <summary>
        /// Computed again on each read and not cached; a change to Price shows on the next read.
        /// </summary>
        public string ParsedPrice
        {
            // The decimal(double) constructor keeps at most 15 significant digits, so the factor
            // is exactly 1.22. The "0.00" format then rounds to two decimals, for example "9.99" ×
            // 1.22 = 12.1878 → "12.19".
            get
            {
                // Price is read with invariant culture, so the source must use a dot as decimal
                // separator; a null, empty or comma value throws here. The factor 1.22 adds 22%
                // VAT. Example: "10.00" gives 12.2000, then formatted with the price format.
                return (decimal.Parse(Price, System.Globalization.CultureInfo.InvariantCulture) * new decimal(1.22)).ToString(
                    Strings.PriceFormat(),
                    System.Globalization.CultureInfo.InvariantCulture
                );
            }
        }

        public string ParsedOriginalPrice
        {
            get
            {
                // An empty original price means no discount, and null is returned instead of
                // throwing as the main price would.
                if (!string.IsNullOrEmpty(OriginalPrice))
                {
                    // Same conversion as the main price: "12.50" gives 15.25, shown as "15.25". A
                    // non-numeric value that is not empty still throws.
                    return (decimal.Parse(OriginalPrice, System.Globalization.CultureInfo.InvariantCulture) * new decimal(1.22)).ToString(
                        Strings.PriceFormat(),
                        System.Globalization.CultureInfo.InvariantCulture
                    );
                }

                return null;
            }
        }

        /// <summary>
        /// The description is expected to be a JSON array; each element's text becomes one line.
        /// Null, invalid JSON or a non-array yields whatever was added before the failure, or an
        /// empty list.
        /// </summary>
        public List<string> ParsedDescription
        {
            get
            {
                // The same list instance is cleared and refilled on each read, so a list kept from
                // an earlier read changes too.
                _parsedDescription.Clear();

                try
                {
                    // A null Description makes Parse throw, and the catch below turns that into an
                    // empty list, so this getter never throws.
                    using var doc = System.Text.Json.JsonDocument.Parse(Description);
                    var root = doc.RootElement;

                    foreach (var element in root.EnumerateArray())
                    {
                        _parsedDescription.Add(element.ToString());
                    }
                }
                catch
                {
                }

                return _parsedDescription;
            }
        }

        private List<string> _parsedDescription = new List<string>();

        public Plan()
        {
        }
    }

    /// <summary>
    /// Gathers what one error report sends: the program version, the collected exception messages,
    /// the OS details and the user's email.
    /// </summary>
    public class ErrorReport
    {
        private string _version;
        /// <summary>
        /// Null until assigned; the constructor creates no list, so the code building the report
        /// must supply one.
        /// </summary>
        private List<ExceptionMessage> _exceptionMessages;
        private OsInfo _osInfo;
        private string _userEmail;

        public string Version
        {
            get => _version;
            set => _version = value;
        }

        public List<ExceptionMessage> ExceptionMessages
        {
            get => _exceptionMessages;
            set => _exceptionMessages = value;
        }

        public OsInfo OsInfo
        {
            get => _osInfo;
            set => _osInfo = value;
        }

        public string UserEmail
        {
            get => _userEmail;
            set => _userEmail = value;
        }

        public ErrorReport()
        {
        }
    }
}
