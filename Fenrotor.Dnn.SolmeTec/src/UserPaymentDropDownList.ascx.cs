using System.Web.UI;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>
    /// A user's stored payments as a list, with the UserPaymentID as the value.
    /// </summary>
    [ValidationProperty("SelectedValue")]
    public partial class UserPaymentDropDownListControl : StorefrontPortalModuleBase
    {
        protected DropDownList UserPaymentDropDownList;

        public ListItemCollection Items
        {
            get { return this.UserPaymentDropDownList.Items; }
        }

        public int SelectedIndex
        {
            get { return this.UserPaymentDropDownList.SelectedIndex; }
            set { this.UserPaymentDropDownList.SelectedIndex = value; }
        }

        public string SelectedValue
        {
            get { return this.UserPaymentDropDownList.SelectedValue; }
            set { this.UserPaymentDropDownList.SelectedValue = value; }
        }

        /// <summary>
        /// Fills the list with the user's stored payments in the portal, each shown by its hint;
        /// with showNone an empty first item comes before them.
        /// </summary>
        public void Populate(int userID, int portalID, bool showNone)
        {
            this.UserPaymentDropDownList.Items.Clear();
            if (showNone)
            {
                this.UserPaymentDropDownList.Items.Add(new ListItem(string.Empty, string.Empty));
            }

            foreach (UserPayment userPayment in new UserPaymentController().GetAllowedUserPaymentsByUser(userID, portalID))
            {
                string text = !string.IsNullOrEmpty(userPayment.PaymentHint) ? userPayment.PaymentHint : !string.IsNullOrEmpty(userPayment.CreditCardHint) ? userPayment.CreditCardHint : userPayment.AccountNumber;
                this.UserPaymentDropDownList.Items.Add(new ListItem(text, userPayment.UserPaymentID.ToString()));
            }
        }
    }
}
