/*
 * Invoicing details referenced from CheckoutData. They cover a business or personal name, and a
 * street address split into street name, number, city, province, postal code and country. They
 * also hold tax identifiers: PEC, CodiceDestinatario, FiscalCode, Vat and VatCountry. Each is a
 * string property over a private field with no formatting or validation, so empty, null or
 * malformed values pass through unchanged.
 */
namespace Models
{
    public class InvoicingData
    {
        /// <summary>
        /// Independent of FirstName and LastName; nothing here requires either the business name or
        /// the personal names to be filled.
        /// </summary>
        private string businessName;
        public string BusinessName
        {
            get { return this.businessName; }
            set { this.businessName = value; }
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

        private string city;
        public string City
        {
            get { return this.city; }
            set { this.city = value; }
        }

        private string province;
        public string Province
        {
            get { return this.province; }
            set { this.province = value; }
        }

        private string country;
        public string Country
        {
            get { return this.country; }
            set { this.country = value; }
        }

        /// <summary>
        /// A string rather than a number, so leading zeros, as in 00184, are kept.
        /// </summary>
        private string postalCode;
        public string PostalCode
        {
            get { return this.postalCode; }
            set { this.postalCode = value; }
        }

        private string streetName;
        public string StreetName
        {
            get { return this.streetName; }
            set { this.streetName = value; }
        }

        /// <summary>
        /// Also a string, so values such as 12A fit.
        /// </summary>
        private string streetNumber;
        public string StreetNumber
        {
            get { return this.streetNumber; }
            set { this.streetNumber = value; }
        }

        private string pec;
        public string PEC
        {
            get { return this.pec; }
            set { this.pec = value; }
        }

        private string codiceDestinatario;
        public string CodiceDestinatario
        {
            get { return this.codiceDestinatario; }
            set { this.codiceDestinatario = value; }
        }

        private string fiscalCode;
        public string FiscalCode
        {
            get { return this.fiscalCode; }
            set { this.fiscalCode = value; }
        }

        /// <summary>
        /// Vat and VatCountry are stored separately; nothing here checks that they agree or joins
        /// them.
        /// </summary>
        private string vat;
        public string Vat
        {
            get { return this.vat; }
            set { this.vat = value; }
        }

        private string vatCountry;
        public string VatCountry
        {
            get { return this.vatCountry; }
            set { this.vatCountry = value; }
        }
    }
}
