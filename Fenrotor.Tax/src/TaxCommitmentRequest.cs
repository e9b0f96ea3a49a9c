using System;

namespace Fenrotor.Tax
{
    ///<summary>
    ///A request detailing information about a certain query of a taxing authority.
    ///</summary>
    [System.SerializableAttribute()]
    public class TaxCommitmentRequest : TaxRateRequest
    {
        /// <summary>
        /// Order-level totals sent when committing; the per-line amounts come from the inherited
        /// RequestDetails.
        /// </summary>
        public Decimal TotalAmount { get; set; }
        public Decimal TotalTaxAmount { get; set; }
        public Decimal TotalShippingAmount { get; set; }
        public DateTime OrderDate { get; set; }
    }
}
