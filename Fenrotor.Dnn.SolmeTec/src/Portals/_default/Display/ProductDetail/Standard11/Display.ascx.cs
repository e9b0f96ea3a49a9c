/*
 * Handles page initialisation for a product detail control: it takes a product ID from a hidden
 * field or the query string (the query string wins), loads the product and keeps only the variants
 * the current user can buy. It then picks the variant to show and rebuilds the breadcrumb trail
 * from manufacturer, distributor or category context. Finally it loads galleries and renders an
 * optional dynamic cart form. The protected fields hold the state this setup produces. Any lookup
 * that fails shows the shared "not available" message, hides the detail panel and stops, so later
 * steps and fields are left unset.
 */
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.EventQueue;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Web.UI.WebControls;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.UI;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Dnn;
using Fenrotor.Dnn.SolmeTec;
using Fenrotor.Web.UI.WebControls;


namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard11
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Active published product being shown. Stays null when no ID is supplied, and stays
        /// assigned even when the product then fails the purchase-availability check.
        /// </summary>
        protected Fenrotor.Business.Fenrotor.SolmeTec.Product product;
        /// <summary>
        /// Variant on display: the first purchasable variant, unless the query string names another
        /// variant that is still in the filtered list.
        /// </summary>
        protected Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant variant;
        /// <summary>
        /// Only purchasable variants: entries failing the availability check are removed in place
        /// from the list the controller returned.
        /// </summary>
        protected System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant> variants;
        protected System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionView> availableProductVariantOptionViews;
        protected System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionView> selectedProductVariantOptionViews;
        /// <summary>
        /// Display-format galleries of the chosen variant, or of the product when the variant has
        /// no galleries of either format.
        /// </summary>
        protected System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.Gallery> displayGalleries;
        protected System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.Gallery> detailedGalleries;
        /// <summary>
        /// Form code from the variant, replaced by the product's code when the variant's code type
        /// is Inherit.
        /// </summary>
        protected Fenrotor.Business.Fenrotor.SolmeTec.Code dynamicFormCode;
        /// <summary>
        /// Control rendered from dynamicFormCode. It may be null, in which case no form content is
        /// added.
        /// </summary>
        protected System.Web.UI.Control dynamicFormControl;
        /// <summary>
        /// Tab IDs are resolved first in Page_Init, before any product lookup, so they are set even
        /// on the failure paths.
        /// </summary>
        protected int productDetailTabID;
        protected int productListTabID;
        protected int productComparisonTabID;
        protected int manageWishListTabID;

        #region Page Events

        /// <summary>
        /// Order matters here: the product must be found and pass its check before variants are
        /// filtered. The variant must be chosen before breadcrumbs, galleries and the form are
        /// built, because all three read it.
        /// </summary>
        private void Page_Init(object sender, EventArgs e)
        {
            // Registers this control with the DNN ClientAPI so its methods can be reached from
            // client script.
            ClientAPI.RegisterControlMethods(this);

            ModuleController moduleController = new ModuleController();

            productComparisonTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductComparison, false);
            productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);
            productListTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductList, true);
            manageWishListTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ManageWishList, false);

            // Stays null when neither source supplies an ID, which leads to the final else branch
            // and the "not available" message.
            int? productID = null;

            // Hidden by default, and shown again only on a failure path.
            SummaryLabel.Visible = false;

            // Read before the query string, so a query-string ID overwrites it. For example,
            // hidden field 12 and query ID 40 give 40. A non-integer value makes Int32.Parse throw
            // instead of showing the message.
            if (!String.IsNullOrEmpty(OverrideProductIDHiddenField.Value))
            {
                productID = Int32.Parse(OverrideProductIDHiddenField.Value);
            }

            if (!String.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ProductID])))
            {
                productID = Int32.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ProductID]));
            }

            if (productID.HasValue)
            {
                ProductController productController = new ProductController();

                // Only active, published products are returned; anything else comes back null and
                // is handled by the check below.
                product = productController.GetActivePublishedProduct(productID.Value);

                if (product == null || !productController.IsAvailableForPurchase(product, null, UserInfo, Request.UserHostAddress, PortalId))
                {
                    SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile);
                    SummaryLabel.Visible = true;
                    ProductDetailPanel.Visible = false;
                    return;
                }

                GalleryController galleryController = new GalleryController();

                // get possible variants and check availability
                ProductVariantController productVariantController = new ProductVariantController();
                variants = productVariantController.GetActivePublishedProductVariants(product.ProductID);
                // The loop walks backwards so RemoveAt does not shift entries not yet visited.
                // With three variants where indexes 2 and 1 fail, removing 2 then 1 leaves index 0
                // intact.
                for (int i = variants.Count - 1; i >= 0; i--)
                {
                    if (!productVariantController.IsAvailableForPurchase(variants[i], null, UserInfo, Request.UserHostAddress, PortalId))
                    {
                        variants.RemoveAt(i);
                    }
                }

                // If every variant was filtered out, the product cannot be bought and gets the
                // same "not available" outcome as a missing product.
                if (variants.Count > 0)
                {
                    // determine variant to display
                    variant = variants[0];

                    // see if querystring overrides
                    int? productVariantID = !string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ProductVariantID])) ? (int?)int.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ProductVariantID])) : null;
                    // The Exists check means a query-string variant ID that was unpublished or
                    // filtered out is ignored, and the first variant stays selected.
                    if (productVariantID.HasValue && variants.Exists(o => o.ProductVariantID == productVariantID.Value))
                    {
                        // set to querystring variant
                        variant = variants.Find(o => o.ProductVariantID == productVariantID.Value);
                    }
                }
                else
                {
                    SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile);
                    SummaryLabel.Visible = true;
                    ProductDetailPanel.Visible = false;
                    return;
                }

                // add appropriate breadcrumb
                global::Fenrotor.Business.Fenrotor.SolmeTec.Category category = null;
                global::Fenrotor.Business.Fenrotor.SolmeTec.Manufacturer manufacturer = null;
                global::Fenrotor.Business.Fenrotor.SolmeTec.Distributor distributor = null;
                // Drops the last existing breadcrumb so the context crumbs and the product crumb
                // built below take its place.
                PortalSettings.ActiveTab.BreadCrumbs.RemoveAt(PortalSettings.ActiveTab.BreadCrumbs.Count - 1);
                // Context precedence is manufacturer, then distributor, then explicit category,
                // then a category derived from the product. Only one source contributes crumbs.
                if (!String.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ManufacturerID])))
                {
                    ManufacturerController manufacturerController = new ManufacturerController();
                    manufacturer = manufacturerController.GetManufacturer(Int32.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ManufacturerID])));
                    // An unknown manufacturer ID aborts the whole page rather than just omitting
                    // the crumb.
                    if (manufacturer == null)
                    {
                        SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile);
                        SummaryLabel.Visible = true;
                        ProductDetailPanel.Visible = false;
                        return;
                    }

                    TabInfo breadCrumb = new TabInfo();
                    // Synthetic TabID. Context crumbs use 1000000 (plus an index for categories)
                    // and the product crumb uses 9999999, so they stay distinct from each other.
                    breadCrumb.TabID = 1000000;
                    breadCrumb.TabName = ContentLocale.GetValue(manufacturer.Name);
                    breadCrumb.Title = ContentLocale.GetValue(manufacturer.PageTitle);
                    // Links to the product list tab filtered by this manufacturer. The optimized
                    // query value uses UrlName, or Name when UrlName is empty.
                    breadCrumb.Url = Globals.NavigateURL(productListTabID, null, new string[] { Global.QueryStringKeys.ManufacturerID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(manufacturer.UrlName)) ? ContentLocale.GetValue(manufacturer.Name) : ContentLocale.GetValue(manufacturer.UrlName))) });
                    PortalSettings.ActiveTab.BreadCrumbs.Add(breadCrumb);
                }
                else if (!String.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.DistributorID])))
                {
                    DistributorController distributorController = new DistributorController();
                    distributor = distributorController.GetDistributor(Int32.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.DistributorID])));
                    if (distributor == null)
                    {
                        SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile);
                        SummaryLabel.Visible = true;
                        ProductDetailPanel.Visible = false;
                        return;
                    }

                    TabInfo breadCrumb = new TabInfo();
                    breadCrumb.TabID = 1000000;
                    breadCrumb.TabName = ContentLocale.GetValue(distributor.Name);
                    breadCrumb.Title = ContentLocale.GetValue(distributor.PageTitle);
                    // Same construction as the manufacturer crumb, but keyed by distributor ID.
                    breadCrumb.Url = Globals.NavigateURL(productListTabID, null, new string[] { Global.QueryStringKeys.DistributorID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(distributor.DistributorID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(distributor.UrlName)) ? ContentLocale.GetValue(distributor.Name) : ContentLocale.GetValue(distributor.UrlName))) });
                    PortalSettings.ActiveTab.BreadCrumbs.Add(breadCrumb);
                }
                else if (!String.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.CategoryID])))
                {
                    CategoryController categoryController = new CategoryController();
                    category = categoryController.GetCategory(Int32.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.CategoryID])));
                    // An unknown category ID aborts the page, as for the manufacturer and
                    // distributor.
                    if (category == null)
                    {
                        SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile);
                        SummaryLabel.Visible = true;
                        ProductDetailPanel.Visible = false;
                        return;
                    }

                    List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> ancestorCategories = categoryController.GetAncestorCategories(category.CategoryID);
                    // The category itself is put at index 0 ahead of its ancestors, so the reverse
                    // loop below adds it last, right before the product crumb.
                    ancestorCategories.Insert(0, category);
                    // For a list [category, A, B], crumbs are added in the order B, A, category,
                    // with TabIDs 1000002, 1000001 and 1000000.
                    for (int i = ancestorCategories.Count - 1; i >= 0; i--)
                    {
                        global::Fenrotor.Business.Fenrotor.SolmeTec.Category breadCrumbCategory = ancestorCategories[i];

                        TabInfo breadCrumb = new TabInfo();
                        breadCrumb.TabID = 1000000 + i;
                        breadCrumb.TabName = ContentLocale.GetValue(breadCrumbCategory.Name);
                        breadCrumb.Title = ContentLocale.GetValue(breadCrumbCategory.PageTitle);
                        breadCrumb.Url = Globals.NavigateURL(productListTabID, null, new string[] { Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(breadCrumbCategory.CategoryID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(breadCrumbCategory.UrlName)) ? ContentLocale.GetValue(breadCrumbCategory.Name) : ContentLocale.GetValue(breadCrumbCategory.UrlName))) });
                        PortalSettings.ActiveTab.BreadCrumbs.Add(breadCrumb);
                    }
                }
                else
                {
                    // derive category from first available product category
                    List<ProductCategory> productCategories = new ProductCategoryController().GetCachedProductCategoriesByProduct(PortalId, productID.Value);
                    // Only a published category is used. If none qualifies, no category crumbs are
                    // added and category stays null, so the product crumb URL carries no category.
                    ProductCategory productCategory = productCategories.Where(o => o.Category.Published).FirstOrDefault();
                    // A derived category produces the same crumb chain as an explicit CategoryID
                    // and also sets category for the product URL.
                    if (productCategory != null)
                    {
                        CategoryController categoryController = new CategoryController();
                        category = categoryController.GetCategory(productCategory.CategoryID);

                        List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> ancestorCategories = categoryController.GetAncestorCategories(category.CategoryID);
                        ancestorCategories.Insert(0, category);
                        for (int i = ancestorCategories.Count - 1; i >= 0; i--)
                        {
                            global::Fenrotor.Business.Fenrotor.SolmeTec.Category breadCrumbCategory = ancestorCategories[i];

                            TabInfo breadCrumb = new TabInfo();
                            breadCrumb.TabID = 1000000 + i;
                            breadCrumb.TabName = ContentLocale.GetValue(breadCrumbCategory.Name);
                            breadCrumb.Title = ContentLocale.GetValue(breadCrumbCategory.PageTitle);
                            breadCrumb.Url = Globals.NavigateURL(productListTabID, null, new string[] { Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(breadCrumbCategory.CategoryID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(breadCrumbCategory.UrlName)) ? ContentLocale.GetValue(breadCrumbCategory.Name) : ContentLocale.GetValue(breadCrumbCategory.UrlName))) });
                            PortalSettings.ActiveTab.BreadCrumbs.Add(breadCrumb);
                        }
                    }
                }

                TabInfo breadCrumbCurrent = new TabInfo();
                // Caption fallback: variant PageTitle, then product PageTitle, then product Name
                // when both titles are empty.
                string productCaption = String.IsNullOrEmpty(ContentLocale.GetValue(variant.PageTitle)) ? ContentLocale.GetValue(product.PageTitle) : ContentLocale.GetValue(variant.PageTitle);
                if (!string.IsNullOrEmpty(productCaption))
                {
                    breadCrumbCurrent.TabName = productCaption;
                }
                else
                {
                    breadCrumbCurrent.TabName = ContentLocale.GetValue(product.Name);
                }

                // Fixed TabID for the product crumb, above the 1000000+i range used by category
                // crumbs.
                breadCrumbCurrent.TabID = 9999999;

                List<string> r_params = new List<string>();
                // The product crumb URL carries the product ID and, when a category was resolved,
                // the category ID. The variant ID is not included, so following it shows the
                // default first variant.
                r_params.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))));
                if (category != null)
                {
                    r_params.Add(Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(category.CategoryID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(category.UrlName)) ? ContentLocale.GetValue(category.Name) : ContentLocale.GetValue(category.UrlName))));
                }
                // An empty control key keeps the link on the current tab rather than the product
                // detail tab ID resolved earlier.
                breadCrumbCurrent.Url = Globals.NavigateURL(string.Empty, r_params.ToArray());
                PortalSettings.ActiveTab.BreadCrumbs.Add(breadCrumbCurrent);

                // get galleries
                displayGalleries = galleryController.GetGalleriesByProductVariant(variant.ProductVariantID, GalleryFormatType.Display).ToList();
                // Both gallery formats are loaded for the selected variant, not for the whole
                // product.
                detailedGalleries = galleryController.GetGalleriesByProductVariant(variant.ProductVariantID, GalleryFormatType.Detailed).ToList();

                // check for common galleries
                if (displayGalleries.Count == 0 && detailedGalleries.Count == 0)
                {
                    displayGalleries = galleryController.GetGalleriesByProduct(product.ProductID, GalleryFormatType.Display).ToList();
                    detailedGalleries = galleryController.GetGalleriesByProduct(product.ProductID, GalleryFormatType.Detailed).ToList();
                }

                // dynamic cart form
                dynamicFormCode = new Code(variant.DynamicFormCode);
                // Inherit defers to the product's form code. The product's code is used as is,
                // even if it is also Inherit.
                if (dynamicFormCode.Type == CodeType.Inherit)
                {
                    dynamicFormCode = new Code(product.DynamicFormCode);
                }

                // The add-to-cart button's validation group is passed so the form's validators
                // fire together with that button.
                dynamicFormControl = dynamicFormCode.RenderWebControl(Page, AddToCartDnnRadButton.ValidationGroup);
                if (dynamicFormControl != null)
                {
                    // Declarative output is added to the placeholder as a whole.
                    if (dynamicFormCode.Type == CodeType.Declarative)
                    {
                        DynamicFormPlaceHolder.Controls.Add(dynamicFormControl);
                    }
                    else if (dynamicFormCode.Type == CodeType.Programmatic && dynamicFormControl.Controls.Count > 0 && dynamicFormControl.Controls[0].GetType() == typeof(System.Web.UI.HtmlControls.HtmlTable))
                    {
                        // The DataTable has no columns and serves only to make the list view
                        // repeat its template once per table row; a three-row table gives three
                        // items. The HtmlTable itself is not added to the page here.
                        DataTable dataTable = new DataTable();
                        System.Web.UI.HtmlControls.HtmlTable table = (System.Web.UI.HtmlControls.HtmlTable)dynamicFormControl.Controls[0];
                        for (int i = 0; i < table.Rows.Count; i++)
                        {
                            dataTable.Rows.Add(dataTable.NewRow());
                        }
                        DynamicFormListView.DataSource = dataTable;
                        DynamicFormListView.DataBind();

                        // open hyperlink?
                        if (dynamicFormControl.Controls.Count > 1 && dynamicFormControl.Controls[1].GetType() == typeof(System.Web.UI.LiteralControl))
                        {
                            DynamicFormPlaceHolder.Controls.Add(dynamicFormControl.Controls[1]);
                        }
                    }
                }

                // update localresourcefile with control name
                if (this.ID == null)
                {
                    // With no ID, the control's file name is appended to the existing path.
                    LocalResourceFile = LocalResourceFile + System.IO.Path.GetFileName(AppRelativeVirtualPath);
                }
                else
                {
                    // Replace swaps every occurrence of the ID in the path for the control's file
                    // name, not just the trailing one.
                    LocalResourceFile = LocalResourceFile.Replace(ID, System.IO.Path.GetFileName(AppRelativeVirtualPath));
                }
            }
            else
            {
                // No product ID came from either source, so the panel is hidden and none of the
                // state fields are filled.
                SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile);
                SummaryLabel.Visible = true;
                ProductDetailPanel.Visible = false;
            }
        }

        #endregion
    }
}
