/*
 * A search-and-pick user control: the user types a query, and clicking the search link fills a
 * check box list with matching active products or product variants for the current portal. The
 * host then reads back which items are checked. Enabled, Width and Height act on the inner panel,
 * while the selection properties act on the check box list. SearchType, set before a search runs,
 * decides whether item values are product IDs or variant IDs. A selection change in the list is
 * raised again as this control's own SelectedIndexChanged event, with the control as sender.
 */
using System;
using System.Collections.Generic;

// Fenrotor
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec
{
    public class ProductVariantCheckBoxListControl : StorefrontPortalModuleBase
    {
        protected System.Web.UI.WebControls.Panel SearchPanel;
        protected System.Web.UI.WebControls.TextBox QueryTextBox;
        protected System.Web.UI.WebControls.LinkButton SearchLinkButton;
        protected System.Web.UI.WebControls.Panel ProductVariantPanel;
        protected System.Web.UI.WebControls.CheckBoxList ProductVariantCheckBoxList;

        /// <summary>
        /// Raised from the list's selection-change handler at the end of the class, and only when
        /// something has subscribed.
        /// </summary>
        public event EventHandler SelectedIndexChanged;
        /// <summary>
        /// Only the exact, case-sensitive value "Product" searches products; any other value, null
        /// included, searches variants.
        /// </summary>
        public string SearchType { get; set; }
        #region Properties
        public bool Enabled
        {
            get { return this.ProductVariantPanel.Enabled; }
            set { this.ProductVariantPanel.Enabled = value; }
        }
        public System.Web.UI.WebControls.Unit Width
        {
            get { return this.ProductVariantPanel.Width; }
            set { this.ProductVariantPanel.Width = value; }
        }
        public System.Web.UI.WebControls.Unit Height
        {
            get { return this.ProductVariantPanel.Height; }
            set { this.ProductVariantPanel.Height = value; }
        }
        public int SelectedIndex
        {
            get { return this.ProductVariantCheckBoxList.SelectedIndex; }
            set { this.ProductVariantCheckBoxList.SelectedIndex = value; }
        }
        public System.Web.UI.WebControls.ListItemCollection Items
        {
            get { return this.ProductVariantCheckBoxList.Items; }
        }
        /// <summary>
        /// Scans every item and builds a new collection on each read, so the result reflects the
        /// current check state.
        /// </summary>
        public System.Web.UI.WebControls.ListItemCollection SelectedItems
        {
            get
            {
                System.Web.UI.WebControls.ListItemCollection oListItemCollection = new System.Web.UI.WebControls.ListItemCollection();
                foreach (System.Web.UI.WebControls.ListItem oListItem in this.ProductVariantCheckBoxList.Items)
                {
                    if (oListItem.Selected) oListItemCollection.Add(oListItem);
                }
                return oListItemCollection;
            }
        }
        public System.Web.UI.WebControls.ListItemCollection UnselectedItems
        {
            get
            {
                System.Web.UI.WebControls.ListItemCollection oListItemCollection = new System.Web.UI.WebControls.ListItemCollection();
                foreach (System.Web.UI.WebControls.ListItem oListItem in this.ProductVariantCheckBoxList.Items)
                {
                    if (!oListItem.Selected) oListItemCollection.Add(oListItem);
                }
                return oListItemCollection;
            }
        }
        /// <summary>
        /// Counts checked items one by one; for example, five items with two checked gives 2.
        /// </summary>
        public int SelectedItemsCount
        {
            get
            {
                int nSelectedItemsCount = 0;
                foreach (System.Web.UI.WebControls.ListItem oListItem in this.ProductVariantCheckBoxList.Items)
                {
                    if (oListItem.Selected) nSelectedItemsCount++;
                }
                return nSelectedItemsCount;
            }
        }
        /// <summary>
        /// The checked item with the lowest index, or null when nothing is checked; SelectedIndex
        /// then reads -1.
        /// </summary>
        public System.Web.UI.WebControls.ListItem SelectedItem
        {
            get { return this.ProductVariantCheckBoxList.SelectedItem; }
        }
        public string SelectedValue
        {
            get { return this.ProductVariantCheckBoxList.SelectedValue; }
            set { this.ProductVariantCheckBoxList.SelectedValue = value; }
        }
        #endregion

        // Protected Events
        protected void Page_Load(object sender, EventArgs e) { }
        protected void SearchLinkButton_Click(object sender, EventArgs e)
        {
            // Clearing first means an empty query leaves the list empty instead of showing stale
            // results, and earlier checks are lost.
            this.ProductVariantCheckBoxList.Items.Clear();
            if (this.QueryTextBox.Text.Length > 0)
            {
                if (this.SearchType == "Product")
                {
                    IEnumerable<Product> arrProductCollection = new ProductController().GetActiveProductsBySKUName(this.QueryTextBox.Text, this.PortalId);
                    foreach (Product oProduct in arrProductCollection)
                    {
                        // Each item shows the localized product name and carries the product ID as
                        // its value.
                        this.ProductVariantCheckBoxList.Items.Add(new System.Web.UI.WebControls.ListItem(ContentLocale.GetValue(oProduct.Name), oProduct.ProductID.ToString()));
                    }
                }
                else
                {
                    IEnumerable<ProductVariant> arrProductVariantCollection = new ProductVariantController().GetActiveProductVariantsBySearch(this.QueryTextBox.Text, this.PortalId);
                    ProductController oProductController = new ProductController();
                    foreach (ProductVariant oProductVariant in arrProductVariantCollection)
                    {
                        // Each variant costs one extra product lookup to get the parent's name for
                        // the label.
                        Product oProduct = oProductController.GetProduct(oProductVariant.ProductID);
                        // A product "Lamp" with variant "Red" and SKU "L-1" shows "Lamp: Red
                        // (L-1)". If the localized variant name is empty, it shows "Lamp (L-1)".
                        // The item's value is the variant ID.
                        this.ProductVariantCheckBoxList.Items.Add(new System.Web.UI.WebControls.ListItem(ContentLocale.GetValue(oProduct.Name) + (string.IsNullOrEmpty(ContentLocale.GetValue(oProductVariant.Name)) ? "" : ": " + ContentLocale.GetValue(oProductVariant.Name)) + " (" + oProductVariant.SKU + ")", oProductVariant.ProductVariantID.ToString()));
                    }
                }
            }
        }

        // Public Methods
        public void Reset()
        {
            // Empties both the query and the results, unlike ClearSelection, which keeps the
            // items.
            this.QueryTextBox.Text = "";
            this.ProductVariantCheckBoxList.Items.Clear();
        }
        public void ClearSelection()
        {
            // Unchecks every item but keeps the search results in place.
            this.ProductVariantCheckBoxList.ClearSelection();
        }

        // Protected Events
        protected void CategoryCheckBoxList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips raising the event when no handler is attached.
            if (SelectedIndexChanged != null)
            {
                this.SelectedIndexChanged(this, e);
            }
        }
    }
}
