/*
 * One stored payment entry as held in GetPaymentsResponse's list: profile number, payment number
 * and description, each starting as an empty string and stored as given.
 */
namespace Fenrotor.Gateway
{
    public class Payment
    {
        /// <summary>
        /// Empty-string defaults mean a reader sees "" rather than null until a setter assigns
        /// something else.
        /// </summary>
        private string profileNumber = "";
        private string paymentNumber = "";
        private string description = "";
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
        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }
    }
}
