/*
 * Selects the stored payments to list by customer ID and profile number, both empty strings until
 * assigned.
 */
namespace Fenrotor.Gateway
{
    public class GetPaymentsRequest
    {
        /// <summary>
        /// Nothing here requires either value, so an unset one reads as "".
        /// </summary>
        private string customerID = "";
        private string profileNumber = "";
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
    }
}
