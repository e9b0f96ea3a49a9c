/*
 * Sets up the product detail view during page init. It takes a product ID from a hidden field or
 * the query string, loads that product if it is active, published and purchasable, and keeps only
 * the variants the current user may buy. It picks one variant and rebuilds the breadcrumb trail
 * from the manufacturer, distributor or category context. It then loads galleries with a fallback
 * from variant to product and renders the dynamic form. Results are stored in instance fields.
 * Every failure path shows the same "product not available" warning and hides ProductDetailPanel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Common;
using DotNetNuke.Framework;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.Utilities;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Image = System.Web.UI.WebControls.Image;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard12
{
    #region

    /// <summary>
    /// Renders the detail view of a product
    /// </summary>
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Event Handlers

        /// <summary>
        /// Does all of its work in Init. Each early exit leaves ProductDetailPanel hidden and the
        /// instance fields that were not yet reached unset.
        /// </summary>
        private void Page_Init(object sender, EventArgs e)
        {
            // Runs first, so the client API registration happens even when the product later turns
            // out to be unavailable.
            ClientAPI.RegisterControlMethods(this);

            var moduleController = new ModuleController();

            // All four tab IDs are resolved before any product check, so they are set on every
            // path. Comparison and wish list pass false as the last argument, while detail and
            // list pass true.
            this.productComparisonTabID = Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductComparison, false);
            this.productDetailTabID = Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductDetail, true);
            this.productListTabID = Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductList, true);
            this.manageWishListTabID = Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ManageWishList, false);

            // Stays null when neither the hidden field nor the query string supplies a value,
            // which leads to the final else branch.
            int? productID = null;

            //Use the OverrideProductIDHiddenField value if one exists
            if (!string.IsNullOrEmpty(this.OverrideProductIDHiddenField.Value))
            {
                // int.Parse throws on a value that is not numeric; nothing here falls back for
                // such a value.
                productID = int.Parse(this.OverrideProductIDHiddenField.Value);
            }

            //If a querystring ProductID value exists, use it instead of the OverrideProductIDHiddenField value
            if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID])))
            {
                // The query string wins over the hidden field. For example, a hidden field of 12
                // and a query value of 34 give productID 34. The raw value is passed through
                // Util.ParseOptimizedQueryValue before parsing.
                productID = int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID]));
            }

            if (productID.HasValue)
            {
                var productController = new ProductController();
                // Yields null when the ID does not match an active published product, which the
                // next check handles.
                this.product = productController.GetActivePublishedProduct(productID.Value);

                // A missing product and one not purchasable for this user, remote address and
                // portal get the same warning. There is no return here because the else branch
                // holds all the remaining work.
                if (this.product == null || !productController.IsAvailableForPurchase(product: this.product, userInfo: this.UserInfo, remoteAddress: this.Request.UserHostAddress, portalID: this.PortalId))
                {
                    this.MessagePlaceHolder.Controls.Add(
                        Skin.GetModuleMessageControl(
                            null,
                            Localization.GetString(key: Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_ProductNotAvailable, resourceFileRoot: Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile),
                            ModuleMessage.ModuleMessageType.YellowWarning));

                    this.ProductDetailPanel.Visible = false;
                }
                else
                {
                    var galleryController = new GalleryController();
                    var productVariantController = new ProductVariantController();

                    // Only variants that are active, published and purchasable by this user
                    // survive the loop below.
                    this.variants = productVariantController.GetActivePublishedProductVariants(this.product.ProductID);

                    // Walks backwards so that RemoveAt does not shift entries not yet checked. For
                    // [A, B, C] with B not purchasable, i=2 keeps C, i=1 removes B, and i=0 still
                    // finds A at index 0.
                    for (var i = this.variants.Count - 1; i >= 0; i--)
                    {
                        if (!productVariantController.IsAvailableForPurchase(variant: this.variants[i], userInfo: this.UserInfo, remoteAddress: this.Request.UserHostAddress, portalID: this.PortalId))
                        {
                            this.variants.RemoveAt(i);
                        }
                    }

                    if (this.variants.Count > 0)
                    {
                        // Defaults to the first remaining variant. A ProductVariantID in the query
                        // string overrides it only when it names a variant that survived the
                        // filter. The ID of a removed variant therefore falls back silently to the
                        // first one.
                        this.variant = variants[0];
                        var productVariantID = !string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID])) ? int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID])) : (int?)null;
                        if (productVariantID.HasValue && this.variants.Exists(v => v.ProductVariantID == productVariantID))
                        {
                            this.variant = this.variants.Find(v => v.ProductVariantID == productVariantID);
                        }
                    }
                    else
                    {
                        // The product exists but no variant is purchasable, so the page shows the
                        // warning and stops before touching the breadcrumbs.
                        this.MessagePlaceHolder.Controls.Add(
                            Skin.GetModuleMessageControl(
                                null,
                                Localization.GetString(key: Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_ProductNotAvailable, resourceFileRoot: Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile),
                                ModuleMessage.ModuleMessageType.YellowWarning));

                        this.ProductDetailPanel.Visible = false;
                        return;
                    }

                    // Only category is read again after the breadcrumb block, where it adds a
                    // CategoryID to the product crumb URL.
                    global::Fenrotor.Business.Fenrotor.SolmeTec.Category category = null;
                    global::Fenrotor.Business.Fenrotor.SolmeTec.Manufacturer manufacturer = null;
                    global::Fenrotor.Business.Fenrotor.SolmeTec.Distributor distributor = null;

                    // Drops the last breadcrumb so the product crumb added further down replaces
                    // it. This runs before the context lookups, so the crumb stays removed even
                    // when a lookup below fails and returns.
                    this.PortalSettings.ActiveTab.BreadCrumbs.RemoveAt(this.PortalSettings.ActiveTab.BreadCrumbs.Count - 1);

                    // Context priority is manufacturer, then distributor, then category from the
                    // query string. When none is present, the product's featured category is used.
                    if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ManufacturerID])))
                    {
                        var manufacturerController = new ManufacturerController();
                        manufacturer = manufacturerController.GetManufacturer(int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ManufacturerID])));
                        if (manufacturer == null)
                        {
                            this.MessagePlaceHolder.Controls.Add(
                                Skin.GetModuleMessageControl(
                                    null,
                                    Localization.GetString(key: Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_ProductNotAvailable, resourceFileRoot: Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile),
                                    ModuleMessage.ModuleMessageType.YellowWarning));
                            this.ProductDetailPanel.Visible = false;
                            return;
                        }

                        var tab = new TabInfo();
                        // 1000000 is a synthetic ID for a crumb that has no real tab behind it.
                        tab.TabID = 1000000;
                        tab.TabName = manufacturer.Name.GetValue();
                        tab.Title = manufacturer.PageTitle.GetValue();
                        // Links to the product list tab filtered by this manufacturer. The query
                        // value combines the ID with the UrlName, or with the Name when UrlName is
                        // empty.
                        tab.Url = Globals.NavigateURL(tabID: this.productListTabID, controlKey: null, additionalParameters: new[] { Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ManufacturerID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(manufacturer.UrlName.GetValue()) ? manufacturer.Name.GetValue() : manufacturer.UrlName.GetValue())) });

                        this.PortalSettings.ActiveTab.BreadCrumbs.Add(tab);
                    }
                    else if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DistributorID])))
                    {
                        var distributorController = new DistributorController();
                        distributor = distributorController.GetDistributor(int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DistributorID])));
                        // An unknown distributor ID is handled like an unknown manufacturer:
                        // warning, hidden panel, return.
                        if (distributor == null)
                        {
                            this.MessagePlaceHolder.Controls.Add(
                                Skin.GetModuleMessageControl(
                                    null,
                                    Localization.GetString(key: Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_ProductNotAvailable, resourceFileRoot: Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile),
                                    ModuleMessage.ModuleMessageType.YellowWarning));
                            this.ProductDetailPanel.Visible = false;
                            return;
                        }

                        var tab = new TabInfo();
                        // Uses the same synthetic crumb ID as the manufacturer branch; the two
                        // branches are mutually exclusive.
                        tab.TabID = 1000000;
                        tab.TabName = distributor.Name.GetValue();
                        tab.Title = distributor.PageTitle.GetValue();
                        tab.Url = Globals.NavigateURL(tabID: this.productListTabID, controlKey: null, additionalParameters: new[] { Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DistributorID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(distributor.DistributorID.ToString(), string.IsNullOrEmpty(distributor.UrlName.GetValue()) ? distributor.Name.GetValue() : distributor.UrlName.GetValue())) });

                        this.PortalSettings.ActiveTab.BreadCrumbs.Add(tab);
                    }
                    else if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID])))
                    {
                        var categoryController = new CategoryController();
                        category = categoryController.GetCategory(int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID])));
                        if (category == null)
                        {
                            this.MessagePlaceHolder.Controls.Add(
                                Skin.GetModuleMessageControl(
                                    null,
                                    Localization.GetString(key: Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_ProductNotAvailable, resourceFileRoot: Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile),
                                    ModuleMessage.ModuleMessageType.YellowWarning));
                            this.ProductDetailPanel.Visible = false;
                            return;
                        }

                        // Puts the category itself at index 0 ahead of its ancestors. The loop
                        // below then adds crumbs from the end of the list, so the category is
                        // always added last.
                        var categories = categoryController.GetAncestorCategories(category.CategoryID);
                        categories.Insert(0, category);

                        for (var i = categories.Count - 1; i >= 0; i--)
                        {
                            var ancestor = categories[i];

                            var tab = new TabInfo();
                            // Each crumb gets 1000000 plus its list index. If the list is [Shoes,
                            // Footwear, Apparel], crumbs are added as Apparel 1000002, Footwear
                            // 1000001 and Shoes 1000000.
                            tab.TabID = 1000000 + i;
                            tab.TabName = ancestor.Name.GetValue();
                            tab.Title = ancestor.PageTitle.GetValue();
                            tab.Url = Globals.NavigateURL(tabID: this.productListTabID, controlKey: null, additionalParameters: new[] { Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(ancestor.CategoryID.ToString(), string.IsNullOrEmpty(ancestor.UrlName.GetValue()) ? ancestor.Name.GetValue() : ancestor.UrlName.GetValue())) });

                            this.PortalSettings.ActiveTab.BreadCrumbs.Add(tab);
                        }
                    }
                    else
                    {
                        // With no context in the query string, the breadcrumb falls back to the
                        // product's own categories.
                        var productCategoryController = new ProductCategoryController();
                        var productCategories = productCategoryController.GetCachedProductCategoriesByProduct(this.PortalId, productID.Value);

                        // Takes the first category with any FeaturedOrder, in the order the cached
                        // list returns them. If none has one, no category crumbs are added and
                        // category stays null.
                        var productCategory = productCategories.Where(c => c.FeaturedOrder != null).FirstOrDefault();

                        if (productCategory != null)
                        {
                            var categoryController = new CategoryController();
                            category = categoryController.GetCategory(productCategory.CategoryID);

                            // Builds the same ancestor trail as the query-string category branch,
                            // with the same IDs and URL format.
                            var categories = categoryController.GetAncestorCategories(category.CategoryID);
                            categories.Insert(0, category);

                            for (var i = categories.Count - 1; i >= 0; i--)
                            {
                                var ancestor = categories[i];

                                var tab = new TabInfo();
                                tab.TabID = 1000000 + i;
                                tab.TabName = ancestor.Name.GetValue();
                                tab.Title = ancestor.PageTitle.GetValue();
                                tab.Url = Globals.NavigateURL(tabID: this.productListTabID, controlKey: null, additionalParameters: new[] { Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(ancestor.CategoryID.ToString(), string.IsNullOrEmpty(ancestor.UrlName.GetValue()) ? ancestor.Name.GetValue() : ancestor.UrlName.GetValue())) });

                                this.PortalSettings.ActiveTab.BreadCrumbs.Add(tab);
                            }
                        }
                    }

                    TabInfo productTab = new TabInfo();
                    // The variant's page title takes precedence over the product's. When both are
                    // empty, the crumb falls back to the product name.
                    string pageTitle = String.IsNullOrEmpty(variant.PageTitle.GetValue())
                        ? product.PageTitle.GetValue()
                        : variant.PageTitle.GetValue();

                    if (!String.IsNullOrEmpty(pageTitle))
                    {
                        productTab.TabName = pageTitle;
                    }
                    else
                    {
                        productTab.TabName = product.Name.GetValue();
                    }
                    // 9999999 is a synthetic ID that marks the product crumb and keeps it apart
                    // from the 1000000-based context crumbs.
                    productTab.TabID = 9999999;

                    List<string> parameters = new List<string>();
                    // The product crumb URL always carries ProductID and adds CategoryID only when
                    // a category was resolved. A manufacturer or distributor context is not
                    // carried into this link.
                    parameters.Add(Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue())));
                    if (category != null)
                    {
                        parameters.Add(Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(category.CategoryID.ToString(), string.IsNullOrEmpty(category.UrlName.GetValue()) ? category.Name.GetValue() : category.UrlName.GetValue())));
                    }

                    // No tabID is passed, so the link targets the current page.
                    productTab.Url = Globals.NavigateURL(controlKey: "", additionalParameters: parameters.ToArray());

                    this.PortalSettings.ActiveTab.BreadCrumbs.Add(productTab);

                    // Icon galleries and image galleries are loaded separately for the chosen
                    // variant.
                    this.displayGalleries = galleryController.GetGalleriesByProductVariant(this.variant.ProductVariantID, GalleryFormatType.Icon).ToList();
                    this.detailedGalleries = galleryController.GetGalleriesByProductVariant(this.variant.ProductVariantID, GalleryFormatType.Image).ToList();

                    // Falls back to the product's galleries only when the variant has neither
                    // kind. A variant with icons but no images keeps its empty image list.
                    if (this.displayGalleries.Count == 0 && this.detailedGalleries.Count == 0)
                    {
                        this.displayGalleries = galleryController.GetGalleriesByProduct(this.product.ProductID, GalleryFormatType.Icon).ToList();
                        this.detailedGalleries = galleryController.GetGalleriesByProduct(this.product.ProductID, GalleryFormatType.Image).ToList();
                    }

                    // The variant's form code is used unless it is marked InheritFromParent, in
                    // which case the product's code replaces it.
                    this.dynamicFormCode = new Code(this.variant.DynamicFormCode);
                    if (this.dynamicFormCode.Type == CodeType.InheritFromParent) //use parent product dynamics
                    {
                        this.dynamicFormCode = new Code(this.product.DynamicFormCode);
                    }

                    // Shares the add-to-cart button's validation group, so the form's validators
                    // run when that button posts back.
                    this.dynamicFormControl = this.dynamicFormCode.RenderWebControl(page: this.Page, controlValidationGroup: this.AddToCartLinkButton.ValidationGroup);

                    if (this.dynamicFormControl != null)
                    {
                        // A storefront dynamic form is added to the placeholder as it is.
                        if (this.dynamicFormCode.Type == CodeType.DynamicControlsCode) //storefront dynamic form
                        {
                            this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl);
                        }
                        else if (this.dynamicFormCode.Type == CodeType.CatalogManagerCode && this.dynamicFormControl.Controls.Count > 0 && this.dynamicFormControl.Controls[0].GetType() == typeof(HtmlTable)) //catalog manager dynamic form
                        {
                            // For a catalog manager form, the HtmlTable is not added itself.
                            // Instead, an empty DataTable with one blank row per table row is
                            // bound to DynamicFormListView, so a 3-row table yields 3 list items.
                            var dataTable = new DataTable();

                            var htmlTable = (HtmlTable)this.dynamicFormControl.Controls[0];

                            for (var i = 0; i < htmlTable.Rows.Count; i++)
                            {
                                dataTable.Rows.Add(dataTable.NewRow());
                            }

                            this.DynamicFormListView.DataSource = dataTable;
                            this.DynamicFormListView.DataBind();

                            // An optional LiteralControl that follows the table is the only other
                            // piece of the catalog manager output that gets placed on the page.
                            if (this.dynamicFormControl.Controls.Count > 1 && this.dynamicFormControl.Controls[1].GetType() == typeof(LiteralControl))
                            {
                                // Adding the control here detaches it from dynamicFormControl's
                                // collection, as ASP.NET moves a control to its new parent.
                                this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl.Controls[1]);
                            }
                        }
                    }

                    // Points the local resource file at this control's own file name. When the
                    // control has no ID, the file name is appended; otherwise it replaces the ID
                    // within the path. This runs only on the path where the product and a variant
                    // were found.
                    this.LocalResourceFile = (this.ID == null) ? this.LocalResourceFile + Path.GetFileName(this.AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, Path.GetFileName(this.AppRelativeVirtualPath));
                }
            }
            else
            {
                // Reached when neither the hidden field nor the query string gave a product ID.
                this.MessagePlaceHolder.Controls.Add(
                    Skin.GetModuleMessageControl(
                        null,
                        Localization.GetString(key: Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_ProductNotAvailable, resourceFileRoot: Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile),
                        ModuleMessage.ModuleMessageType.YellowWarning));

                this.ProductDetailPanel.Visible = false;
            }
        }

        #endregion
    }

    #endregion
}
