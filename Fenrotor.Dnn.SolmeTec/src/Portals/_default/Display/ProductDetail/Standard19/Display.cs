/*
 * Builds a storefront product detail view during page initialisation. A product ID is taken from a
 * hidden field or the query string, the product and its purchasable variants are loaded, and one
 * variant is chosen. The page's breadcrumb trail is then rebuilt from a manufacturer, distributor
 * or category. Galleries and a dynamic form are loaded for the chosen variant, falling back to the
 * product when the variant has none. Whenever the product, its variants or the named manufacturer,
 * distributor or category cannot be used, a yellow warning is shown, the detail panel is hidden
 * and initialisation stops early.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard19
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Runs at page Init and fills the instance fields product, variants, variant,
        /// displayGalleries, detailedGalleries, dynamicFormCode and dynamicFormControl, plus the
        /// four tab IDs. Every early exit shows the same localized not-available warning and hides
        /// ProductDetailPanel. When that happens, the fields assigned after the exit point keep
        /// whatever values they had before this method ran.
        /// </summary>
        private void Page_Init(object sender, EventArgs e)
        {
            ClientAPI.RegisterControlMethods(this);

            ModuleController moduleController = new ModuleController();

            // These tab IDs are resolved before the product check, so they are set even when the
            // product turns out to be unavailable; productListTabID is later used as the target of
            // every manufacturer, distributor and category crumb link.
            this.productComparisonTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductComparison, false);
            this.productDetailTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductDetail, true);
            this.productListTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductList, true);
            this.manageWishListTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ManageWishList, false);

            int? productID = null;
            // The query string value is checked second and overwrites the hidden field value, so a
            // ProductID in the URL wins when both are present. Either value must parse as an
            // integer, or int.Parse throws a FormatException.
            if (!string.IsNullOrEmpty(this.OverrideProductIDHiddenField.Value)) { productID = int.Parse(this.OverrideProductIDHiddenField.Value); }
            if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.ProductID]))) { productID = int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.ProductID])); }
            if (productID.HasValue)
            {
                // The product must pass two checks before any further work: it must be returned as
                // cached, active and published, and it must be available for purchase to the
                // current user from the request's host address. If either check fails, control
                // falls to the warning in the outer else branch.
                this.product = this.productController.GetCachedActivePublishedProduct(this.PortalId, productID.Value);
                if (this.product != null && productController.IsAvailableForPurchase(this.product, null, this.UserInfo, Request.UserHostAddress, this.PortalId))
                {
                    GalleryController galleryController = new GalleryController();

                    this.variants = this.productVariantController.GetActivePublishedProductVariants(this.product.ProductID).ToList();
                    // Walks the list from the end so that RemoveAt does not shift items that have
                    // not been checked yet. For example, with variants [A, B, C] where B is
                    // unavailable, i runs 2, 1, 0; removing index 1 leaves C already visited and A
                    // still at index 0.
                    for (int i = this.variants.Count - 1; i >= 0; i--)
                    {
                        if (!this.productVariantController.IsAvailableForPurchase(this.variants[i], null, this.UserInfo, Request.UserHostAddress, this.PortalId))
                        {
                            this.variants.RemoveAt(i);
                        }
                    }
                    if (this.variants.Count > 0)
                    {
                        // The first remaining variant is the default. A ProductVariantID in the
                        // query string replaces it only when that ID matches one of the
                        // purchasable variants, so an unknown or filtered-out ID silently keeps
                        // the default.
                        this.variant = this.variants[0];
                        int? productVariantID = !string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.ProductVariantID])) ? int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.ProductVariantID])) : (int?)null;
                        if (productVariantID.HasValue && variants.Exists(pv => pv.ProductVariantID == productVariantID))
                        {
                            this.variant = this.variants.Find(pv => pv.ProductVariantID == productVariantID);
                        }
                    }
                    else
                    {
                        // No purchasable variant remains, so the page shows the same warning as an
                        // unavailable product and stops before any breadcrumbs are changed.
                        this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
                        this.ProductDetailPanel.Visible = false;
                        return;
                    }

                    global::Fenrotor.Business.Fenrotor.SolmeTec.Category category = null;
                    global::Fenrotor.Business.Fenrotor.SolmeTec.Manufacturer manufacturer = null;
                    global::Fenrotor.Business.Fenrotor.SolmeTec.Distributor distributor = null;

                    // Drops the active tab's last crumb before the new trail is appended. This
                    // needs at least one crumb in the list, because RemoveAt with an index of
                    // Count-1 throws when the list is empty.
                    this.PortalSettings.ActiveTab.BreadCrumbs.RemoveAt(this.PortalSettings.ActiveTab.BreadCrumbs.Count-1);

                    // The checks run in a fixed priority: a manufacturer ID is used first, then a
                    // distributor ID, then a category ID. When none of these is in the query
                    // string, the product's default category is used instead.
                    if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.ManufacturerID])))
                    {
                        // An ID that parses but matches no manufacturer hides the panel, just as
                        // an unavailable product does.
                        manufacturer = new ManufacturerController().GetManufacturer(int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.ManufacturerID])));
                        if (manufacturer == null)
                        {
                            this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
                            this.ProductDetailPanel.Visible = false;
                            return;
                        }
                        TabInfo breadcrumbTabInfo = new TabInfo();
                        // A single manufacturer crumb gets this fixed TabID. Its link points to
                        // the product list tab, filtered by the manufacturer, and the URL value is
                        // built from the UrlName, or from the Name when the UrlName is empty.
                        breadcrumbTabInfo.TabID = 1000000;
                        breadcrumbTabInfo.TabName = ContentLocale.GetValue(manufacturer.Name);
                        breadcrumbTabInfo.Title = ContentLocale.GetValue(manufacturer.PageTitle);
                        string[] parms = { Global.QueryStringKeys.ManufacturerID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(manufacturer.UrlName)) ? ContentLocale.GetValue(manufacturer.Name) : ContentLocale.GetValue(manufacturer.UrlName))) };
                        breadcrumbTabInfo.Url = Globals.NavigateURL(this.productListTabID, string.Empty, parms);
                        this.PortalSettings.ActiveTab.BreadCrumbs.Add(breadcrumbTabInfo);
                    }
                    else if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.DistributorID])))
                    {
                        // Same handling as the manufacturer branch: an unknown distributor ID
                        // hides the panel, and a known one adds a single crumb that links to the
                        // product list filtered by that distributor.
                        distributor = new DistributorController().GetDistributor(int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.DistributorID])));
                        if (distributor == null)
                        {
                            this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
                            this.ProductDetailPanel.Visible = false;
                            return;
                        }
                        TabInfo breadcrumbTabInfo = new TabInfo();
                        breadcrumbTabInfo.TabID = 1000000;
                        breadcrumbTabInfo.TabName = ContentLocale.GetValue(distributor.Name);
                        breadcrumbTabInfo.Title = ContentLocale.GetValue(distributor.PageTitle);
                        string[] parms = { Global.QueryStringKeys.DistributorID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(distributor.DistributorID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(distributor.UrlName)) ? ContentLocale.GetValue(distributor.Name) : ContentLocale.GetValue(distributor.UrlName))) };
                        breadcrumbTabInfo.Url = Globals.NavigateURL(this.productListTabID, string.Empty, parms);
                        this.PortalSettings.ActiveTab.BreadCrumbs.Add(breadcrumbTabInfo);
                    }
                    else if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.CategoryID])))
                    {
                        CategoryController categoryController = new CategoryController();
                        // The category variable declared above is assigned here, so it can be
                        // added as a CategoryID parameter to the product crumb's URL further down.
                        category = categoryController.GetCategory(int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.CategoryID])));
                        if (category == null)
                        {
                            this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
                            this.ProductDetailPanel.Visible = false;
                            return;
                        }

                        // The list holds the ancestors with the category itself inserted at index
                        // 0. Because the loop runs from the last index down to 0, the crumbs are
                        // appended in reverse list order, and the category itself becomes the last
                        // category crumb.
                        List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> hierarchy = categoryController.GetAncestorCategories(category.CategoryID);
                        hierarchy.Insert(0, category);
                        for (int i = hierarchy.Count - 1; i >= 0; i--)
                        {
                            global::Fenrotor.Business.Fenrotor.SolmeTec.Category c = hierarchy[i];
                            TabInfo breadcrumbTabInfo = new TabInfo();
                            // Adding the index keeps the TabIDs distinct within the trail. For
                            // example, with two ancestors the list is [category, a1, a2], and the
                            // crumbs are appended as a2 with TabID 1000002, then a1 with 1000001,
                            // then the category with 1000000.
                            breadcrumbTabInfo.TabID = 1000000 + i;
                            breadcrumbTabInfo.TabName = ContentLocale.GetValue(c.Name);
                            breadcrumbTabInfo.Title = ContentLocale.GetValue(c.PageTitle);
                            string[] parms = { Global.QueryStringKeys.CategoryID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(c.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(c.UrlName)) ? ContentLocale.GetValue(c.Name) : ContentLocale.GetValue(c.UrlName))) };
                            breadcrumbTabInfo.Url = Globals.NavigateURL(this.productListTabID, string.Empty, parms);
                            this.PortalSettings.ActiveTab.BreadCrumbs.Add(breadcrumbTabInfo);
                        }
                    }
                    else
                    {
                        // No filter was given in the URL, so the product's category marked
                        // DefaultCategory is used. When the product has no such category, no
                        // category crumbs are added and category stays null.
                        ProductCategory productCategory = new ProductCategoryController().GetCachedProductCategoriesByProduct(this.PortalId, productID.Value).Where(pc => pc.DefaultCategory).FirstOrDefault();
                        if (productCategory != null)
                        {
                            CategoryController categoryController = new CategoryController();
                            category = categoryController.GetCategory(productCategory.CategoryID);

                            List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> hierarchy = categoryController.GetAncestorCategories(category.CategoryID);
                            hierarchy.Insert(0, category);
                            for (int i = hierarchy.Count - 1; i >= 0; i--)
                            {
                                global::Fenrotor.Business.Fenrotor.SolmeTec.Category c = hierarchy[i];
                                TabInfo breadcrumbTabInfo = new TabInfo();
                                breadcrumbTabInfo.TabID = 1000000 + i;
                                breadcrumbTabInfo.TabName = ContentLocale.GetValue(c.Name);
                                breadcrumbTabInfo.Title = ContentLocale.GetValue(c.PageTitle);
                                string[] parms = { Global.QueryStringKeys.CategoryID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(c.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(c.UrlName)) ? ContentLocale.GetValue(c.Name) : ContentLocale.GetValue(c.UrlName))) };
                                breadcrumbTabInfo.Url = Globals.NavigateURL(this.productListTabID, string.Empty, parms);
                                this.PortalSettings.ActiveTab.BreadCrumbs.Add(breadcrumbTabInfo);
                            }
                        }
                    }

                    TabInfo productBreadcrumbTabInfo = new TabInfo();
                    // The product crumb is always appended last with this fixed TabID. Its Title
                    // prefers the chosen variant's page title and falls back to the product's page
                    // title when the variant's is empty.
                    productBreadcrumbTabInfo.TabID = 9999999;
                    productBreadcrumbTabInfo.TabName = ContentLocale.GetValue(this.product.Name);
                    productBreadcrumbTabInfo.Title = string.IsNullOrEmpty(ContentLocale.GetValue(this.variant.PageTitle)) ? ContentLocale.GetValue(this.product.PageTitle) : ContentLocale.GetValue(this.variant.PageTitle);
                    List<string> productPages = new List<string>();
                    productPages.Add(Global.QueryStringKeys.ProductID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(this.product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(this.product.UrlName)) ? ContentLocale.GetValue(this.product.Name) : ContentLocale.GetValue(this.product.UrlName))));
                    // Only a category is carried into the product crumb's link. A manufacturer or
                    // distributor filter is not added, so in those branches the link holds just
                    // the product parameter.
                    if (category != null) { productPages.Add(Global.QueryStringKeys.CategoryID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(category.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(category.UrlName)) ? ContentLocale.GetValue(category.Name) : ContentLocale.GetValue(category.UrlName)))); }
                    // With no tab ID given, NavigateURL builds the link for the current page using
                    // these parameters.
                    productBreadcrumbTabInfo.Url = Globals.NavigateURL(string.Empty, productPages.ToArray());
                    this.PortalSettings.ActiveTab.BreadCrumbs.Add(productBreadcrumbTabInfo);

                    this.displayGalleries = galleryController.GetGalleriesByProductVariant(this.variant.ProductVariantID, GalleryFormatType.Display).ToList();
                    this.detailedGalleries = galleryController.GetGalleriesByProductVariant(this.variant.ProductVariantID, GalleryFormatType.Detailed).ToList();
                    // The product's galleries are used only when the chosen variant has neither
                    // display nor detailed galleries. If the variant has just one of the two
                    // kinds, that set is kept and the other stays empty.
                    if (this.displayGalleries.Count == 0 && this.detailedGalleries.Count == 0)
                    {
                        this.displayGalleries = galleryController.GetGalleriesByProduct(this.product.ProductID, GalleryFormatType.Display).ToList();
                        this.detailedGalleries = galleryController.GetGalleriesByProduct(this.product.ProductID, GalleryFormatType.Detailed).ToList();
                    }

                    this.dynamicFormCode = new DynamicFormCode(this.variant.DynamicFormCode);
                    // The variant's form code takes precedence; the product's code is used only
                    // when the variant's code is of type None.
                    if (this.dynamicFormCode.Type == CodeType.None) { this.dynamicFormCode = new DynamicFormCode(this.product.DynamicFormCode); }
                    // The rendered form shares the add-to-cart button's validation group, so its
                    // validators are checked together with that button.
                    this.dynamicFormControl = dynamicFormCode.RenderWebControl(this.Page, this.AddToCartLinkButton.ValidationGroup);
                    if(this.dynamicFormControl != null)
                    {
                        // XHtml output is placed directly into the placeholder, while Xml output
                        // is handled separately below. For any other type, or when the Xml output
                        // does not start with an HtmlTable, the rendered control is not added to
                        // the page at all.
                        if(this.dynamicFormCode.Type == CodeType.XHtml)
                        {
                            this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl);
                        }
                        else if(this.dynamicFormCode.Type == CodeType.Xml && this.dynamicFormControl.Controls.Count > 0 && this.dynamicFormControl.Controls[0].GetType() == typeof(HtmlTable))
                        {
                            // The DataTable has no columns and exists only to give the list view
                            // one empty row per form-table row. A three-row form table, for
                            // example, produces three list view items, which the list view's
                            // template can fill from the form table's rows.
                            DataTable table = new DataTable();
                            HtmlTable formTable = (HtmlTable)dynamicFormControl.Controls[0];
                            for(int i = 0; i < formTable.Rows.Count; i++)
                            {
                                table.Rows.Add(table.NewRow());
                            }
                            this.DynamicFormListView.DataSource = table;
                            this.DynamicFormListView.DataBind();
                            // A LiteralControl in second position is added to the placeholder on
                            // its own; the HtmlTable itself is never added here.
                            if(this.dynamicFormControl.Controls.Count > 1 && this.dynamicFormControl.Controls[1].GetType() == typeof(LiteralControl))
                            {
                                this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl.Controls[1]);
                            }
                        }
                    }
                    
                }
                else
                {
                    // Reached when the product is missing, inactive, unpublished or not available
                    // for purchase by this user.
                    this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
                    this.ProductDetailPanel.Visible = false;
                    return;
                }
            }
            else
            {
                // Reached when neither the hidden field nor the query string supplies a product
                // ID.
                this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
                this.ProductDetailPanel.Visible = false;
                return;
            }
        }
    }
}
