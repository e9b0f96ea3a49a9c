/*
 * Holds the tax results for one request line. TaxRateResponse creates it with RequestDetail set to
 * the matching TaxRateRequestDetail, and its five tax amounts start at zero until they are set
 * through their properties.
 */
namespace Fenrotor.Tax
{
    ///<summary>
    ///A line of a response detailing the results of a query by a taxing authority.
    ///</summary>
    [System.SerializableAttribute()]
    public class TaxRateResponseDetail
    {
        public TaxRateRequestDetail RequestDetail
        {
            get { return this.requestDetail; }
            set { this.requestDetail = value; }
        }
        /// <summary>
        /// Stays null when the object is created directly rather than by the TaxRateResponse
        /// constructor.
        /// </summary>
        private TaxRateRequestDetail requestDetail;

        /// <summary>
        /// Summed on every read and never stored, so it always matches the five amounts: 1.25, 0.50
        /// and three unset zeros give 1.75. Decimal addition throws OverflowException if the sum
        /// leaves the decimal range.
        /// </summary>
        public decimal TotalTaxAmount
        {
            get { return this.TaxAmount1 + this.TaxAmount2 + this.TaxAmount3 + this.TaxAmount4 + this.TaxAmount5; }
        }

        public decimal TaxAmount1
        {
            get { return this.taxAmount1; }
            set { this.taxAmount1 = value; }
        }
        private decimal taxAmount1;

        public decimal TaxAmount2
        {
            get { return this.taxAmount2; }
            set { this.taxAmount2 = value; }
        }
        private decimal taxAmount2;

        public decimal TaxAmount3
        {
            get { return this.taxAmount3; }
            set { this.taxAmount3 = value; }
        }
        private decimal taxAmount3;

        public decimal TaxAmount4
        {
            get { return this.taxAmount4; }
            set { this.taxAmount4 = value; }
        }
        private decimal taxAmount4;

        public decimal TaxAmount5
        {
            get { return this.taxAmount5; }
            set { this.taxAmount5 = value; }
        }
        private decimal taxAmount5;
    }
}
