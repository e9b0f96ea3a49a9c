/*
 * Handles the page's init stage for a product detail view. It takes the product ID from a hidden
 * override field or the query string and loads the product and its purchasable variants. It then
 * rebuilds the DNN breadcrumb trail from a manufacturer, distributor or category chain and picks
 * the image galleries. Last, it renders the product's dynamic form. Every failed lookup adds the
 * same yellow "product not available" warning, hides ProductDetailPanel and returns at once, so
 * the steps after it never run. Results are kept in instance fields such as product, variant,
 * variants, the gallery lists and the resolved tab IDs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Security;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Utilities;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Xml.Linq;
using Control = System.Web.UI.Control;
using HtmlTable = System.Web.UI.HtmlControls.HtmlTable;
using LiteralControl = System.Web.UI.LiteralControl;
using UserControl = System.Web.UI.UserControl;
using File = System.IO.File;
using Path = System.IO.Path;
using Regex = System.Text.RegularExpressions.Regex;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard15
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Protected Fields
        #endregion

        #region Event Handlers
        #region Page Lifecylce Events
        /// <summary>
        /// Runs once per request during init, before view state loads. It works from the request's
        /// query string and hidden field, plus the posted value of the override field if it has
        /// been set by then.
        /// </summary>
        private void Page_Init(object sender, EventArgs e)
        {
            // Registered before any early return, so the client API hookup is in place even when
            // the product turns out to be unavailable.
            ClientAPI.RegisterControlMethods(this);
            ModuleController m = new ModuleController();

            // Determine TabID for Product Detail page that we can use for localizing resource keys to links for each individual product.
            productComparisonTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductComparison, false);
            // Tab IDs are resolved before the product is checked, so they are set on every path,
            // including the not-available ones. Breadcrumb URLs below link to productListTabID.
            productDetailTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductDetail, true);
            productListTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductList, true);
            manageWishListTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ManageWishList, false);           

            // Determine ProductID (allow override from SearchResults, WishList/ProductComparison modules on this page).
            int? productID = null;
            // The query string is checked after the hidden field, so a ProductID in the query
            // string wins when both are present. Int32.Parse throws FormatException on a
            // non-numeric value instead of reaching the warning message.
            if (!String.IsNullOrEmpty(OverrideProductIDHiddenField.Value))
                productID = Int32.Parse(OverrideProductIDHiddenField.Value);
            // ParseOptimizedQueryValue pulls the numeric ID out of the SEO-friendly form that
            // OptimizeQueryValue produces further down for breadcrumb links.
            if (!String.IsNullOrEmpty(Fenrotor.Dnn.Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ProductID])))
                productID = Int32.Parse(Fenrotor.Dnn.Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ProductID]));

            // If a ProductID is specifed in query string.
            if (productID.HasValue)
            {
                // Attempt to get product, display not available message if product is not accessible.
                ProductController pc = new ProductController();
                // Returns null when no active, published product has this ID, and the next line
                // treats that the same as one that can't be bought.
                this.product = pc.GetActivePublishedProduct(productID.Value);
                // The null test comes first; short-circuit evaluation keeps IsAvailableForPurchase
                // from being called with a null product.
                if (this.product == null || !pc.IsAvailableForPurchase(this.product, null, this.UserInfo, Request.UserHostAddress, this.PortalId))
                {
                    this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, 
                        Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile),
                        ModuleMessage.ModuleMessageType.YellowWarning));
                    this.ProductDetailPanel.Visible = false;
                    return;
                }

                // Populate galleries collections by type.
                GalleryController gc = new GalleryController();

                // Populate variants list.
                ProductVariantController pvc = new ProductVariantController();
                // The list is filtered in place below, so this.variants ends up holding only the
                // variants this user and address may buy.
                this.variants = pvc.GetActivePublishedProductVariants(this.product.ProductID);
                // Remove any variants that are not available for purchase.
                for (int j = this.variants.Count - 1; j >= 0; j--)
                    if (!pvc.IsAvailableForPurchase(this.variants[j], null, this.UserInfo, Request.UserHostAddress, this.PortalId))
                        this.variants.RemoveAt(j);
                // If there is at least one active product variant, set its properties to display (or get variant ID from query string if available).
                if (this.variants.Count > 0)
                {
                    // Defaults to the first purchasable variant. A ProductVariantID from the query
                    // string is honoured only if it survived the filter. For example, a requested
                    // variant that is unavailable silently falls back to variants[0].
                    this.variant = this.variants[0];
                    // A missing or empty value gives a null int? and keeps the default. A
                    // non-numeric value makes Int32.Parse throw.
                    int? productVariantID = !String.IsNullOrEmpty(Fenrotor.Dnn.Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ProductVariantID])) ? Int32.Parse(Fenrotor.Dnn.Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ProductVariantID])) : new Nullable<int>();
                    if (productVariantID.HasValue && this.variants.Exists(v => v.ProductVariantID == productVariantID.Value))
                        this.variant = this.variants.Find(v => v.ProductVariantID == productVariantID.Value);
                }
                else
                {
                    // No active product variant was found, show not available message.
                    this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, 
                        Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile),
                        ModuleMessage.ModuleMessageType.YellowWarning));
                    this.ProductDetailPanel.Visible = false;
                    return;
                }

                // Remove default breadcrumb.
                this.PortalSettings.ActiveTab.BreadCrumbs.RemoveAt(this.PortalSettings.ActiveTab.BreadCrumbs.Count - 1);
                // These hold whichever entity the branch below resolves. Only category is read
                // later, to add a CategoryID pair to the product crumb's URL.
                global::Fenrotor.Business.Fenrotor.SolmeTec.Category category = null;
                global::Fenrotor.Business.Fenrotor.SolmeTec.Manufacturer manufacturer = null;
                global::Fenrotor.Business.Fenrotor.SolmeTec.Distributor distributor = null;

                // Attempt to add as much of the product categories and manufacturer/distributor to the breadcrumb as possible, starting with
                // the manufacturer or category chain in the query string. (The sitemap will use the last category in the breadcrumb, so we need
                // to be careful about the order in which we add the elements.)

                // Add ManufacturerID to breadcrumb if it exists.
                if (!String.IsNullOrEmpty(Fenrotor.Dnn.Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ManufacturerID])))
                {
                    // Manufacturer takes precedence over distributor, and distributor over
                    // category. Only the first key present in the query string builds the trail.
                    ManufacturerController mc = new ManufacturerController();
                    manufacturer = mc.GetManufacturer(Int32.Parse(Fenrotor.Dnn.Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ManufacturerID])));
                    // An unknown ManufacturerID hides the whole detail panel, even though the
                    // product itself was valid.
                    if (manufacturer == null)
                    {
                        this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null,
                            Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile),
                            ModuleMessage.ModuleMessageType.YellowWarning));
                        this.ProductDetailPanel.Visible = false;
                        return;
                    }
                    TabInfo tab = new TabInfo();
                    // These breadcrumbs are synthetic TabInfo objects, not real tabs. The fixed ID
                    // keeps them apart from real tab IDs in the trail.
                    tab.TabID = 1000000;
                    tab.TabName = manufacturer.Name.GetValue();
                    tab.Title = manufacturer.PageTitle.GetValue();
                    // Each parameter is the query key joined to the URL-encoded optimized value of
                    // the ID and a name. UrlName is used when it is set, otherwise Name.
                    string[] parameters = new string[] { Global.QueryStringKeys.ManufacturerID + Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), (String.IsNullOrEmpty(manufacturer.UrlName.GetValue()) ? manufacturer.Name.GetValue() : manufacturer.UrlName.GetValue()))) };
                    // The crumb links to the product list tab filtered by this manufacturer, with
                    // no control key.
                    tab.Url = DotNetNuke.Common.Globals.NavigateURL(productListTabID, "", parameters);
                    this.PortalSettings.ActiveTab.BreadCrumbs.Add(tab);
                }
                // Add DistributorID to breadcrumb if it exists.
                else if (!String.IsNullOrEmpty(Fenrotor.Dnn.Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.DistributorID])))
                {
                    // Mirrors the manufacturer branch. It runs only when no ManufacturerID is
                    // present.
                    DistributorController dc = new DistributorController();
                    distributor = dc.GetDistributor(Int32.Parse(Fenrotor.Dnn.Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.DistributorID])));
                    // An unknown DistributorID also hides the detail panel.
                    if (distributor == null)
                    {
                        this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null,
                            Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile),
                            ModuleMessage.ModuleMessageType.YellowWarning));
                        this.ProductDetailPanel.Visible = false;
                        return;
                    }
                    // Uses the same synthetic TabID as the manufacturer crumb. Only one of the two
                    // branches ever runs, so they never clash.
                    TabInfo tab = new TabInfo();
                    tab.TabID = 1000000;
                    tab.TabName = distributor.Name.GetValue();
                    tab.Title = distributor.PageTitle.GetValue();
                    // Built the same way as the manufacturer parameter: key plus the encoded ID,
                    // using UrlName if set and Name otherwise.
                    string[] parameters = new string[] { Global.QueryStringKeys.DistributorID + Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(distributor.DistributorID.ToString(), (String.IsNullOrEmpty(distributor.UrlName.GetValue()) ? distributor.Name.GetValue() : distributor.UrlName.GetValue()))) };
                    tab.Url = DotNetNuke.Common.Globals.NavigateURL(productListTabID, "", parameters);
                    this.PortalSettings.ActiveTab.BreadCrumbs.Add(tab);
                }
                // Add CategoryID (or CategoryPath from SEO friendly URL) chain to breadcrumb if it exist.
                else if (!String.IsNullOrEmpty(Fenrotor.Dnn.Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.CategoryID])))
                {
                    // Reached only when neither ManufacturerID nor DistributorID is in the query
                    // string.
                    CategoryController cc = new CategoryController();
                    category = cc.GetCategory(Int32.Parse(Fenrotor.Dnn.Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.CategoryID])));
                    // An unknown CategoryID hides the detail panel.
                    if (category == null)
                    {
                        this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null,
                            Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile),
                            ModuleMessage.ModuleMessageType.YellowWarning));
                        this.ProductDetailPanel.Visible = false;
                        return;
                    }
                    // The requested category is inserted at index 0, so the loop, which runs from
                    // the end, adds it last and it ends the trail. For example, if the ancestors
                    // come back as [Parent, Root], the list becomes [Leaf, Parent, Root]. The
                    // crumbs are then added as Root (TabID 1000002), Parent (1000001) and Leaf
                    // (1000000).
                    List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> categories = cc.GetAncestorCategories(category.CategoryID);
                    categories.Insert(0, category);
                    for (int i = categories.Count - 1; i >= 0; i--)
                    {
                        // TabID is offset by the list index, so each crumb in the chain gets a
                        // distinct synthetic ID.
                        global::Fenrotor.Business.Fenrotor.SolmeTec.Category crumbCategory = categories[i];
                        TabInfo tab = new TabInfo();
                        tab.TabID = 1000000 + i;
                        tab.TabName = crumbCategory.Name.GetValue();
                        tab.Title = crumbCategory.PageTitle.GetValue();
                        // Each crumb links to the product list tab for that category, using
                        // UrlName if set and Name otherwise.
                        string[] parameters = new string[] { Global.QueryStringKeys.CategoryID + Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(crumbCategory.CategoryID.ToString(), (String.IsNullOrEmpty(crumbCategory.UrlName.GetValue()) ? crumbCategory.Name.GetValue() : crumbCategory.UrlName.GetValue()))) };
                        tab.Url = DotNetNuke.Common.Globals.NavigateURL(productListTabID, "", parameters);
                        this.PortalSettings.ActiveTab.BreadCrumbs.Add(tab);
                    }
                }
                // Add preferred ProductCategory chain if one exists.
                else
                {
                    // Fallback when the query string names no manufacturer, distributor or
                    // category. The trail comes from the product's own category links, read
                    // through the cached lookup.
                    List<ProductCategory> productCategories = new ProductCategoryController().GetCachedProductCategoriesByProduct(this.PortalId, productID.Value);
                    // Only the primary product category contributes a trail. Without one, the trail
                    // holds just the product crumb.
                    ProductCategory productCategory = productCategories.Where(item => item.Primary).FirstOrDefault();
                    // With no primary link, category stays null and the product crumb's URL
                    // carries only the ProductID.
                    if (productCategory != null)
                    {
                        CategoryController cc = new CategoryController();
                        // This assumes the primary link's category still exists. A null result
                        // here would throw on the next line rather than show the warning.
                        category = cc.GetCategory(productCategory.CategoryID);
                        // Same ordering as the query-string branch: the primary category ends the
                        // trail, and its ancestors come before it.
                        List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> categories = cc.GetAncestorCategories(category.CategoryID);
                        categories.Insert(0, category);
                        for (int i = categories.Count - 1; i >= 0; i--)
                        {
                            global::Fenrotor.Business.Fenrotor.SolmeTec.Category crumbCategory = categories[i];
                            TabInfo tab = new TabInfo();
                            tab.TabID = 1000000 + i;
                            tab.TabName = crumbCategory.Name.GetValue();
                            tab.Title = crumbCategory.PageTitle.GetValue();
                            string[] parameters = new string[] { Global.QueryStringKeys.CategoryID + Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(crumbCategory.CategoryID.ToString(), (String.IsNullOrEmpty(crumbCategory.UrlName.GetValue()) ? crumbCategory.Name.GetValue() : crumbCategory.UrlName.GetValue()))) };
                            tab.Url = DotNetNuke.Common.Globals.NavigateURL(productListTabID, "", parameters);
                            this.PortalSettings.ActiveTab.BreadCrumbs.Add(tab);
                        }
                    }
                }

                // Create breadcrumb TabInfo for the active tab.
                TabInfo tabInfo = new TabInfo();
                // The title falls back in three steps: the variant's page title, then the
                // product's page title, then the product name (below).
                string pageTitle = (String.IsNullOrEmpty(this.variant.PageTitle.GetValue()) ? this.product.PageTitle.GetValue() : this.variant.PageTitle.GetValue());
                if (!String.IsNullOrEmpty(pageTitle))
                    tabInfo.TabName = pageTitle;
                else
                    tabInfo.TabName = this.product.Name.GetValue();
                // This fixed synthetic ID marks the product's own crumb, the last one added to the
                // trail.
                tabInfo.TabID = 9999999;
                // Pairs are passed separately to NavigateURL, which joins them into the final URL.
                List<string> pairs = new List<string>();
                // The ProductID pair uses the same optimized form the top of this method parses,
                // so the crumb links back to this same product.
                pairs.Add(Global.QueryStringKeys.ProductID + Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(this.product.ProductID.ToString(), (String.IsNullOrEmpty(this.product.UrlName.GetValue()) ? this.product.Name.GetValue() : this.product.UrlName.GetValue()))));
                // Set only by the category or primary-category branches. Manufacturer and
                // distributor trails don't add a pair to the product link.
                if (category != null)
                    pairs.Add(Global.QueryStringKeys.CategoryID + Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(category.CategoryID.ToString(), (String.IsNullOrEmpty(category.UrlName.GetValue()) ? category.Name.GetValue() : category.UrlName.GetValue()))));
                // An empty control key with no tab ID makes the link point at the current tab.
                tabInfo.Url = DotNetNuke.Common.Globals.NavigateURL("", pairs.ToArray());
                this.PortalSettings.ActiveTab.BreadCrumbs.Add(tabInfo);

                // Populate main and additional galleries for product or search by variant.
                this.displayGalleries = gc.GetGalleriesByProductVariant(this.variant.ProductVariantID, GalleryFormatType.Display).ToList();
                // Detailed galleries are looked up per variant first, like the display galleries
                // on the line above.
                this.detailedGalleries = gc.GetGalleriesByProductVariant(this.variant.ProductVariantID, GalleryFormatType.Detailed).ToList();
                // Falls back to the product's galleries only when the variant has no galleries of
                // either kind. If it has even one display or one detailed gallery, the product's
                // galleries are not used.
                if (this.displayGalleries.Count == 0 && this.detailedGalleries.Count == 0)
                {
                    this.displayGalleries = gc.GetGalleriesByProduct(this.product.ProductID, GalleryFormatType.Display).ToList();
                    this.detailedGalleries = gc.GetGalleriesByProduct(this.product.ProductID, GalleryFormatType.Detailed).ToList();
                }

                // Render dynamic form from the variant, falling back to the product's form when the variant inherits it.
                this.dynamicFormCode = new Code(this.variant.DynamicFormCode);
                // A ProductType code marks a variant that inherits its form, so the product's
                // DynamicFormCode is used in its place.
                if(this.dynamicFormCode.Type == CodeType.ProductType)
                    this.dynamicFormCode = new Code(this.product.DynamicFormCode);
                // Passes the add-to-cart button's validation group. A null result skips all form
                // placement below.
                this.dynamicFormControl = this.dynamicFormCode.RenderWebControl(this.Page, this.AddToCartLinkButton.ValidationGroup);
                if(this.dynamicFormControl != null)
                {
                    // A JavaScript form is added to the placeholder as a whole control.
                    if(this.dynamicFormCode.Type == CodeType.JavaScript)
                        this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl);
                    else if(this.dynamicFormCode.Type == CodeType.HtmlTable && this.dynamicFormControl.Controls.Count > 0 && this.dynamicFormControl.Controls[0].GetType() == typeof(HtmlTable))
                    {
                        // Builds a DataTable with no columns and one empty row per HTML table row.
                        // Binding it makes DynamicFormListView render one item per form row. For
                        // example, a 4-row table gives 4 items.
                        DataTable dt = new DataTable();
                        HtmlTable table = (HtmlTable)this.dynamicFormControl.Controls[0];
                        for(int i = 0; i < table.Rows.Count; i++)
                            dt.Rows.Add(dt.NewRow());
                        this.DynamicFormListView.DataSource = dt;
                        this.DynamicFormListView.DataBind();
                        // A LiteralControl in second position is moved into the placeholder on its
                        // own, apart from the list view's rows.
                        if(this.dynamicFormControl.Controls.Count > 1 && this.dynamicFormControl.Controls[1].GetType() == typeof(LiteralControl))
                            this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl.Controls[1]);
                    }
                }
                // Runs only on the success path. With no control ID, the .ascx file name is
                // appended to the resource path. Otherwise the ID inside the path is replaced by
                // that file name, so localized strings resolve against this control's own resource
                // file.
                this.LocalResourceFile = (this.ID == null) ? this.LocalResourceFile + Path.GetFileName(this.AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, Path.GetFileName(this.AppRelativeVirtualPath));
            }
            else
            {
                // With no ProductID in either the hidden field or the query string, the same
                // warning is shown and the panel hidden.
                this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null,
                    Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile),
                        ModuleMessage.ModuleMessageType.YellowWarning));
                this.ProductDetailPanel.Visible = false;
                return;
            }
        }
        #endregion
        #endregion

    }
}
