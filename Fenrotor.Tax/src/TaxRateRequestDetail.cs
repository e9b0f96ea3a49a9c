/*
 * Describes one line of a TaxRateRequest: what is sold, how many, for how much, and under which
 * tax code and type. Each TaxRateResponse line refers back to the same instance through
 * RequestDetail, so a response line can be matched to its request line by reference.
 */
using System;

namespace Fenrotor.Tax
{
    ///<summary>
    ///A line of a request detailing information about a certain query of a taxing authority.
    ///</summary>
    [System.SerializableAttribute()]
    public class TaxRateRequestDetail
    {
        public string Description
        {
            get { return this.description; }
            set { this.description = value; }
        }
        private string description = "";

        public string UniqueKey
        {
            get { return this.uniqueKey; }
            set { this.uniqueKey = value; }
        }
        private string uniqueKey = "";

        public string SKU
        {
            get { return this.sku; }
            set { this.sku = value; }
        }
        private string sku = "";

        public int Quantity
        {
            get { return this.quantity; }
            set { this.quantity = value; }
        }
        private int quantity;

        public decimal Amount
        {
            get { return this.amount; }
            set { this.amount = value; }
        }
        private decimal amount;

        public string TaxCode
        {
            get { return this.taxCode; }
            set { this.taxCode = value; }
        }
        private string taxCode = "";

        public TaxType TaxType
        {
            get { return this.taxType; }
            set { this.taxType = value; }
        }
        /// <summary>
        /// Set to Product explicitly because the enum has no member with value 0. Left at the
        /// default of zero, the field would hold a value that names no defined TaxType.
        /// </summary>
        private TaxType taxType = TaxType.Product;
    }
}
