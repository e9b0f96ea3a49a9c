using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn.SolmeTec;

namespace Fenrotor.Web.UI.WebUserControls.Dnn
{
    /// <summary>
    /// A user's address book as a list: an empty first item, then one item per saved address with
    /// its UserAddressID as the value.
    /// </summary>
    [ValidationProperty("SelectedValue")]
    public partial class UserAddressDropDownListControl : StorefrontPortalModuleBase
    {
        protected DropDownList UserAddressDropDownList;

        /// <summary>
        /// Raised with this control as sender whenever the inner list raises SelectedIndexChanged.
        /// </summary>
        public event EventHandler SelectedIndexChanged;

        public ListItemCollection Items
        {
            get { return this.UserAddressDropDownList.Items; }
        }

        public int SelectedIndex
        {
            get { return this.UserAddressDropDownList.SelectedIndex; }
            set { this.UserAddressDropDownList.SelectedIndex = value; }
        }

        public string SelectedValue
        {
            get { return this.UserAddressDropDownList.SelectedValue; }
            set { this.UserAddressDropDownList.SelectedValue = value; }
        }

        /// <summary>
        /// Fills the list with the user's addresses; a null or anonymous user gets the empty item
        /// only.
        /// </summary>
        public void Populate(int? userID)
        {
            this.UserAddressDropDownList.Items.Clear();
            this.UserAddressDropDownList.Items.Add(new ListItem(string.Empty, string.Empty));

            if (userID.HasValue && userID.Value > 0)
            {
                foreach (UserAddress userAddress in new UserAddressController().GetUserAddressesByUser(userID.Value).ToList())
                {
                    string text = string.Join(", ", new[] { (userAddress.FirstName + " " + userAddress.LastName).Trim(), userAddress.Company, userAddress.Street, userAddress.City, userAddress.SubdivisionCode, userAddress.PostalCode, userAddress.CountryCode }.Where(s => !string.IsNullOrEmpty(s)));
                    this.UserAddressDropDownList.Items.Add(new ListItem(text, userAddress.UserAddressID.ToString()));
                }
            }
        }

        protected void UserAddressDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.SelectedIndexChanged != null)
            {
                this.SelectedIndexChanged(this, e);
            }
        }
    }
}
