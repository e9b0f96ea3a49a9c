/*
 * Lets a user view and edit per-warehouse stock, minimum and maximum for one product variant,
 * named by the ProductVariantID query-string value. On the first request Page_Load checks that the
 * variant belongs to the current portal, then PopulateTrail fills the breadcrumb and binds the
 * grid through DataBindProductInventoryGridView, and the import and export links are built. The
 * grid lists the active warehouses of the product's seller, filled from stored inventory records
 * or left blank. SaveLinkButton_Click reads the rows back, then inserts or updates only the
 * records whose values changed. Page_PreRender hides controls by edit rights and seller context.
 */
#region Imported Namespaces
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using Fenrotor.Data.Dnn;
using Fenrotor.Globalization;

using StorefrontBusiness = Fenrotor.Business.Fenrotor.SolmeTec;
#endregion

namespace Fenrotor.Dnn.SolmeTec
{
    public partial class ProductInventoryControl : StorefrontPortalModuleBase
    {
        #region Private Members
        /// <summary>
        /// Business controllers built once in the constructor; the cached getters feed the grid,
        /// while the trail, the portal check and saving use the uncached lookups.
        /// </summary>
        private StorefrontBusiness.ProductController productController;
        private StorefrontBusiness.ProductInventoryController productInventoryController;
        private StorefrontBusiness.ProductVariantController productVariantController;
        private StorefrontBusiness.WarehouseController warehouseController;
        #endregion

        #region Public Properties
        public int ProductVariantID
        {
            get
            {
                // The query string is re-read and parsed on each access; a missing value or one
                // that is not an integer makes int.Parse throw.
                return int.Parse(Request.QueryString["ProductVariantID"]);
            }
        }
        #endregion

        #region Public Methods
        public ProductInventoryControl()
        {
            this.productController = new StorefrontBusiness.ProductController();
            this.productInventoryController = new StorefrontBusiness.ProductInventoryController();
            this.productVariantController = new StorefrontBusiness.ProductVariantController();
            this.warehouseController = new StorefrontBusiness.WarehouseController();
        }

        /// <summary>
        /// Builds a seven-column table in two passes: first rows for stored inventory records whose
        /// warehouse is in the filtered set, then blank rows for filtered warehouses with no
        /// record. If the variant is not found, an empty table is still bound so the grid renders
        /// with no rows.
        /// </summary>
        public void DataBindProductInventoryGridView()
        {
            DataTable dt = new DataTable();

            dt.Columns.Add("ProductInventoryID", typeof(int));
            dt.Columns.Add("WarehouseID", typeof(int));
            dt.Columns.Add("WarehouseName");
            dt.Columns.Add("WarehouseAddress");
            dt.Columns.Add("Inventory");
            dt.Columns.Add("MinInventory");
            dt.Columns.Add("MaxInventory");

            // Index 3 is the WarehouseAddress column.
            dt.Columns[3].AllowDBNull = true;

            StorefrontBusiness.ProductVariant productVariant = productVariantController.GetCachedProductVariant(this.PortalId, this.ProductVariantID);

            if (productVariant != null)
            {
                StorefrontBusiness.Product product = productController.GetCachedProduct(this.PortalId, productVariant.ProductID);
                // This query is deferred, so it is evaluated again each time it is enumerated
                // below, both in the first pass and in the second.
                IEnumerable<StorefrontBusiness.Warehouse> warehouses = warehouseController.GetCachedActiveWarehouses(this.PortalId).Where(w => w.SellerID == product.SellerID);

                // Narrows further to the seller from the base class; if that seller differs from
                // the product's seller, for example product seller 5 and SellerID 7, no warehouse
                // survives and the grid is empty.
                if (SellerID.HasValue)
                {
                    warehouses = warehouses.Where(w => w.SellerID == SellerID.Value);
                }

                IEnumerable<StorefrontBusiness.ProductInventory> productInventories = productInventoryController.GetCachedProductInventoriesByProductVariant(this.PortalId, productVariant.ProductVariantID);

                foreach (StorefrontBusiness.ProductInventory productInventory in productInventories)
                {
                    // Records whose warehouse is inactive or belongs to another seller find no
                    // match here and are left out of the grid.
                    StorefrontBusiness.Warehouse warehouse = warehouses.Where(w => w.WarehouseID == productInventory.WarehouseID).FirstOrDefault();

                    if (warehouse != null)
                    {
                        DataRow dr = dt.NewRow();

                        dr["ProductInventoryID"] = productInventory.ProductInventoryID;
                        dr["WarehouseID"] = productInventory.WarehouseID;
                        dr["WarehouseName"] = ContentLocale.GetValue(warehouse.Name);
                        // The subdivision part is added only when a code is set; with no code the
                        // address reads like "1 Main St, Springfield, 12345, US".
                        dr["WarehouseAddress"] = warehouse.StreetSingleLine + ", " + warehouse.City + ", " + (!string.IsNullOrEmpty(warehouse.SubdivisionCode) ? Subdivision.GetSubdivisionByIsoCode(warehouse.SubdivisionCode).Name + ", " : "") + warehouse.PostalCode + ", " + warehouse.CountryCode;
                        dr["Inventory"] = productInventory.Inventory;
                        dr["MinInventory"] = productInventory.MinInventory;
                        dr["MaxInventory"] = productInventory.MaxInventory;

                        dt.Rows.Add(dr);
                    }
                }

                foreach (StorefrontBusiness.Warehouse warehouse in warehouses)
                {
                    // Skips warehouses that already got a row in the first pass, so a warehouse
                    // with a stored record is not listed twice.
                    if (!(productInventories.Any(pi => pi.WarehouseID == warehouse.WarehouseID)))
                    {
                        DataRow dr = dt.NewRow();

                        // Zero marks a warehouse with no stored record; saving looks records up by
                        // variant and warehouse, not by this value.
                        dr["ProductInventoryID"] = 0;
                        dr["WarehouseID"] = warehouse.WarehouseID;
                        dr["WarehouseName"] = ContentLocale.GetValue(warehouse.Name);
                        dr["WarehouseAddress"] = warehouse.StreetSingleLine + ", " + warehouse.City + ", " + (!string.IsNullOrEmpty(warehouse.SubdivisionCode) ? Subdivision.GetSubdivisionByIsoCode(warehouse.SubdivisionCode).Name + ", " : "") + warehouse.PostalCode + ", " + warehouse.CountryCode;
                        dr["Inventory"] = null;
                        dr["MinInventory"] = null;
                        dr["MaxInventory"] = null;

                        dt.Rows.Add(dr);
                    }
                }
            }

            // Sorting the view and copying it with ToTable gives the grid rows in name order
            // instead of the order they were added in.
            dt.DefaultView.Sort = "WarehouseName ASC";

            this.ProductInventoryGridView.DataSource = dt.DefaultView.ToTable();
            this.ProductInventoryGridView.DataBind();
        }
        #endregion

        #region Private Methods
        private bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            string value = url.Trim();
            // These forms would pass the relative check below, yet browsers resolve them to
            // another host, so they are turned away first.
            if (value.StartsWith("//") || value.StartsWith("/\\") || value.StartsWith("\\"))
            {
                return false;
            }

            Uri uri;
            if (Uri.TryCreate(value, UriKind.Relative, out uri))
            {
                return true;
            }

            return Uri.TryCreate(value, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && string.Equals(uri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }

        private void ClearTrail()
        {
            // Clear trail controls.
            BreadcrumbControl.Items.Clear();

            this.ProductVariantIDLabel.Text = "";
        }

        /// <summary>
        /// Loads the variant without the cache, shows its localized name as the only breadcrumb
        /// item with an empty value, shows its ID, then binds the grid. It is called only from the
        /// first-request path of Page_Load.
        /// </summary>
        private void PopulateTrail(int productVariantID)
        {
            ClearTrail();

            // Populate product trail
            StorefrontBusiness.ProductVariant productVariant = productVariantController.GetProductVariant(productVariantID);
            BreadcrumbControl.Items.Add(new System.Web.UI.WebControls.ListItem(ContentLocale.GetValue(productVariant.Name), ""));
            this.ProductVariantIDLabel.Text = productVariant.ProductVariantID.ToString();

            DataBindProductInventoryGridView();
        }
        #endregion

        #region Event Handlers
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request, postbacks included, so the grid headers stay localized after
            // a save.
            Localization.LocalizeGridView(ref ProductInventoryGridView, this.LocalResourceFile);

            // Observe AJAX option.
            if (AJAX.IsInstalled())
            {
                AJAX.RegisterScriptManager();
            }

            if (!IsPostBack)
            {
                // Check for message.
                if (Request.Cookies["Message"] != null)
                {
                    // The cookie text is HTML-encoded before display; the cookie is then sent back
                    // already expired, so the message shows only once.
                    this.MessagePlaceHolder.Controls.Add(new System.Web.UI.WebControls.Literal()
                    {
                        Text = @"<p class=""Success"">" + HttpUtility.HtmlEncode(Request.Cookies["Message"].Value) + @"</p>"
                    });

                    // Delete message cookie.
                    Response.SetCookie(new HttpCookie("Message") { Expires = DateTime.UtcNow.AddDays(-1d) });
                }

                StorefrontBusiness.ProductVariant productVariant = productVariantController.GetProductVariant(ProductVariantID);
                // A missing variant, or one from another portal, stops the page before anything is
                // bound or any link is built.
                if (productVariant == null || productVariant.PortalID != this.PortalId)
                {
                    throw new System.ArgumentException("ProductVariantID");
                }

                PopulateTrail(ProductVariantID);

                // Set Import URL.
                this.ImportHyperLink.NavigateUrl = StorefrontBusiness.Global.RouteUrl(new System.Collections.Specialized.NameValueCollection  
                { 
                    { "tab", "ImportExport" },
                    { "ctl", "Import" },
                    { "CallingPageUrl", Request.RawUrl }
                });

                // Set Export View URL.
                this.ExportViewHyperLink.NavigateUrl = StorefrontBusiness.Global.RouteUrl(new System.Collections.Specialized.NameValueCollection  
                { 
                    { "tab", "ImportExport" },
                    { "ctl", "Export" },
                    { "ProductVariantID", this.ProductVariantID.ToString() },
                    { "CallingPageUrl", Request.RawUrl }
                });

                // Set Export All URL.
                this.ExportAllHyperLink.NavigateUrl = StorefrontBusiness.Global.RouteUrl(new System.Collections.Specialized.NameValueCollection  
                { 
                    { "tab", "ImportExport" },
                    { "ctl", "Export" },
                    { "CallingPageUrl", Request.RawUrl }
                });
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Runs after the click handlers. Without edit rights, import and both save buttons are
            // hidden; with a seller set, import and both export links are hidden, and both cases
            // can apply together.
            if (!(this.ModuleSecurity.CanEditControl))
            {
                // ReadOnly for View
                this.ImportHyperLink.Visible = false;
                this.SaveLinkButton.Visible = false;
                this.SaveAndBackLinkButton.Visible = false;
            }
            if (Seller != null)
            {
                // ReadOnly for Seller
                this.ImportHyperLink.Visible = false;
                this.ExportAllHyperLink.Visible = false;
                this.ExportViewHyperLink.Visible = false;
            }
        }

        protected void SaveLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Nothing is saved unless every validator on the page passes.
                if (this.Page.IsValid)
                {
                    for (int i = 0; i < ProductInventoryGridView.Rows.Count; i++)
                    {
                        // The row's data key is cast to int and used as the warehouse ID for the
                        // lookup below.
                        int warehouseID = (int)ProductInventoryGridView.DataKeys[i].Value;
                        GridViewRow row = ProductInventoryGridView.Rows[i];
                        int? inventory = null;
                        int? oldInventory = null, oldMinInventory = null, oldMaxInventory = null;

                        TextBox inventoryTextBox = (TextBox)row.FindControl("InventoryTextBox");
                        // A blank box maps to null. Non-numeric text, including spaces only, makes
                        // int.Parse throw FormatException, which the catch below reports; rows
                        // handled before that row have already been written.
                        if (!(string.IsNullOrEmpty(inventoryTextBox.Text)))
                        {
                            inventory = int.Parse(inventoryTextBox.Text.Trim());
                        }

                        int? minInventory = null;
                        TextBox minInventoryTextBox = (TextBox)row.FindControl("MinInventoryTextBox");
                        if (!(string.IsNullOrEmpty(minInventoryTextBox.Text)))
                        {
                            minInventory = int.Parse(minInventoryTextBox.Text.Trim());
                        }

                        int? maxInventory = null;
                        TextBox maxInventoryTextBox = (TextBox)row.FindControl("MaxInventoryTextBox");
                        if (!(string.IsNullOrEmpty(maxInventoryTextBox.Text)))
                        {
                            maxInventory = int.Parse(maxInventoryTextBox.Text.Trim());
                        }

                        // The stored record is looked up fresh by variant and warehouse, so a
                        // record added since the grid was bound is updated rather than duplicated.
                        StorefrontBusiness.ProductInventory productInventory = productInventoryController.GetProductInventoryByProductVariantAndWarehouse(this.ProductVariantID, warehouseID);

                        if (productInventory == null)
                        {
                            productInventory = new StorefrontBusiness.ProductInventory();

                            productInventory.CreateDate = DateTime.UtcNow;
                            productInventory.Inventory = inventory;
                            productInventory.MaxInventory = maxInventory;
                            productInventory.MinInventory = minInventory;
                            productInventory.ProductVariantID = ProductVariantID;
                            productInventory.UpdateDate = DateTime.UtcNow;
                            productInventory.WarehouseID = warehouseID;
                        }
                        else
                        {
                            oldInventory = productInventory.Inventory;
                            oldMinInventory = productInventory.MinInventory;
                            oldMaxInventory = productInventory.MaxInventory;

                            productInventory.Inventory = inventory;
                            productInventory.MaxInventory = maxInventory;
                            productInventory.MinInventory = minInventory;
                            productInventory.UpdateDate = DateTime.UtcNow;
                        }

                        // For a new record the old values are all null, so a new row left fully
                        // blank is skipped and no empty record is written. For an existing record
                        // with old values 10, 2 and 20, entering the same three numbers skips it,
                        // while changing Inventory to 12 leads to an update.
                        if (oldInventory == inventory && oldMaxInventory == maxInventory && oldMinInventory == minInventory)
                        {
                            continue;
                        }

                        // An ID of 0 is treated as not yet stored and goes to Insert; any other ID
                        // goes to Update.
                        if (productInventory.ProductInventoryID == 0)
                        {
                            productInventoryController.Insert(productInventory);
                        }
                        else
                        {
                            productInventoryController.Update(productInventory);
                        }
                    }

                    // Redirects only for the save-and-back button, and only when CallingPageUrl is
                    // present and passes IsLocalUrl. Passing false lets the rest of the page run
                    // instead of ending the response at once.
                    if (((LinkButton)sender).CommandArgument == "saveandback" && !string.IsNullOrEmpty(Request.QueryString["CallingPageUrl"]) && IsLocalUrl(Request.QueryString["CallingPageUrl"]))
                    {
                        // Go to calling page.
                        Response.Redirect(Request.QueryString["CallingPageUrl"], false);
                    }
                    else
                    {
                        // Refresh grid.
                        DataBindProductInventoryGridView();

                        // Add message.
                        this.MessagePlaceHolder.Controls.Add(new System.Web.UI.WebControls.Literal() { Text = @"<p class=""Success"">" + DotNetNuke.Services.Localization.Localization.GetString("ChangeMessage.Text", LocalResourceFile) + @"</p>" });
                    }
                }
            }
            catch (Exception ex)
            {
                //Module failed to load
                Exceptions.ProcessModuleLoadException(ex.Message, this, ex);
                // The exception is logged through the platform's exception service, and its
                // HTML-encoded message is shown in the placeholder.
                this.MessagePlaceHolder.Controls.Add(new System.Web.UI.WebControls.Literal() { Text = @"<p class=""Failure"">" + HttpUtility.HtmlEncode(ex.Message) + @"</p>" });
            }
        }
        #endregion
    }
}
