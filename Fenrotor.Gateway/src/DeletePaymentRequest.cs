/*
 * Names the stored payment to remove by customer ID, profile number and payment number, each an
 * empty string until set.
 */
namespace Fenrotor.Gateway
{
    public class DeletePaymentRequest
    {
        /// <summary>
        /// No identifier is required by this class; an unset one simply reads as "".
        /// </summary>
        private string customerID = "";
        private string profileNumber = "";
        private string paymentNumber = "";
        public string CustomerID
        {
            get
            {
                return this.customerID;
            }
            set
            {
                this.customerID = value;
            }
        }
        public string ProfileNumber
        {
            get
            {
                return this.profileNumber;
            }
            set
            {
                this.profileNumber = value;
            }
        }
        public string PaymentNumber
        {
            get
            {
                return this.paymentNumber;
            }
            set
            {
                this.paymentNumber = value;
            }
        }
    }
}
