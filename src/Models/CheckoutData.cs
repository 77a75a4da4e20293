/*
 * Plain data carriers for a checkout. CheckoutRequest pairs a client name with one CheckoutData,
 * which describes a single item bought by a user and buyer, optionally with InvoicingData
 * attached. Every property is a get/set over a private field with no validation, so nulls and any
 * price are accepted as given.
 */
namespace Models
{
    public class CheckoutRequest
    {
        private string clientName;
        public string ClientName
        {
            get { return this.clientName; }
            set { this.clientName = value; }
        }

        /// <summary>
        /// Null until assigned, so code reading CheckoutRequest.CheckoutData must expect a request
        /// without one.
        /// </summary>
        private CheckoutData checkoutData;
        public CheckoutData CheckoutData
        {
            get { return checkoutData; }
            set { checkoutData = value; }
        }
    }

    public class CheckoutData
    {
        private string userId;
        public string UserId
        {
            get { return this.userId; }
            set { this.userId = value; }
        }

        private string buyerId;
        public string BuyerId
        {
            get { return this.buyerId; }
            set { this.buyerId = value; }
        }

        private string firstName;
        public string FirstName
        {
            get { return this.firstName; }
            set { this.firstName = value; }
        }

        private string lastName;
        public string LastName
        {
            get { return this.lastName; }
            set { this.lastName = value; }
        }

        /// <summary>
        /// Kept as an ordinary string and returned exactly as set; nothing here checks or parses
        /// it.
        /// </summary>
        private string jwtToken;
        public string JwtToken
        {
            get { return this.jwtToken; }
            set { this.jwtToken = value; }
        }

        private string itemSku;
        public string ItemSku
        {
            get { return this.itemSku; }
            set { this.itemSku = value; }
        }

        private string itemName;
        public string ItemName
        {
            get { return this.itemName; }
            set { this.itemName = value; }
        }

        /// <summary>
        /// A float, so a price such as 0.1 is stored as the nearest binary value rather than
        /// exactly; zero and negative prices are not rejected.
        /// </summary>
        private float itemPrice;
        public float ItemPrice
        {
            get { return itemPrice; }
            set { itemPrice = value; }
        }

        /// <summary>
        /// Null until assigned; as a class instance it is held by reference, so edits made through
        /// another holder of the same InvoicingData show here too.
        /// </summary>
        private InvoicingData invoicingData;
        public InvoicingData InvoicingData
        {
            get { return invoicingData; }
            set { invoicingData = value; }
        }

        /// <summary>
        /// Starts true on every new instance, while IsTransferEnabled starts false; a caller that
        /// never sets them keeps these defaults.
        /// </summary>
        private bool isQuantityEnabled = true;
        public bool IsQuantityEnabled
        {
            get { return isQuantityEnabled; }
            set { isQuantityEnabled = value; }
        }

        private bool isTransferEnabled = false;
        public bool IsTransferEnabled
        {
            get { return isTransferEnabled; }
            set { isTransferEnabled = value; }
        }
    }
}
