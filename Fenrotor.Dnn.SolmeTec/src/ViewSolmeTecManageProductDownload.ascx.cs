/*
 * Builds a table of download links for the product variants returned for the current user and
 * binds it to a grid on the page's first request. Each row pairs a localized product and variant
 * name with a LinkClick URL for the variant's file. The control is hidden from anonymous visitors,
 * and the module offers no actions.
 */
namespace Fenrotor.Dnn.SolmeTec
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Web.UI.WebControls;
    using DotNetNuke.Common;
    using DotNetNuke.Entities.Modules.Actions;
    using DotNetNuke.Services.Localization;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using Fenrotor.Data.Dnn;
    
    public class ViewSolmeTecManageProductDownload : StorefrontPortalModuleBase, DotNetNuke.Entities.Modules.IActionable
    {
        protected GridView ProductDownloadGridView;
        
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request, postbacks included, so grid headers are localized even when
            // the rows are restored from view state.
            Localization.LocalizeGridView(ref this.ProductDownloadGridView, this.LocalResourceFile);

            if(!this.IsPostBack)
            {
                // Hides the whole control for anonymous visitors, but the query and binding below
                // still run.
                this.Visible = this.Request.IsAuthenticated;

                IEnumerable<ProductVariant> productVariants = new ProductVariantController().GetActivePurchasedDownloadableProductVariants(this.UserId);
                ProductController productController = new ProductController();
                DataTable productDownloadTable = new DataTable();
                productDownloadTable.Columns.Add("Name");
                productDownloadTable.Columns.Add("Download");

                foreach(ProductVariant productVariant in productVariants)
                {
                    // Looks up the parent product once per variant, to get the product name.
                    Product product = productController.GetProduct(productVariant.ProductID);
                    DataRow row = productDownloadTable.NewRow();
                    // Product "Guide" with variant "PDF" gives "Guide - PDF"; when the localized
                    // variant name is empty, the row shows just "Guide".
                    row["Name"] = ContentLocale.GetValue(product.Name) + (string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Name)) ? string.Empty : " - " + ContentLocale.GetValue(productVariant.Name));
                    // The stored value, a "fileid=" reference or a file name, is resolved by
                    // Globals.LinkClick for the active tab, with module id -1.
                    row["Download"] = Globals.LinkClick(productVariant.DownloadFile, PortalSettings.ActiveTab.TabID, -1);
                    productDownloadTable.Rows.Add(row);
                }

                ProductDownloadGridView.DataSource = productDownloadTable;
                ProductDownloadGridView.DataBind();
            }
        }

        public ModuleActionCollection ModuleActions
        {
            get
            {
                ModuleActionCollection Actions = new ModuleActionCollection();
                return Actions;
            }
        }
    }
}
