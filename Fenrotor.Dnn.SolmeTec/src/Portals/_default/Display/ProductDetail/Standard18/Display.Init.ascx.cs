/*
 * Resolves which product and variant the detail page shows, then sets up the page around them
 * during Page_Init. A product ID comes from a hidden field or the query string. Missing or
 * unpurchasable products, a product with no purchasable variant, or an unresolved manufacturer,
 * distributor or category ID all end the same way: a warning is added, the detail panel is hidden
 * and the method returns. Otherwise it replaces the last breadcrumb with a trail for the product
 * and picks variant or product galleries. It also renders the variant's or product's dynamic form.
 * The shared fields it fills (tab IDs, product, variants, variant, galleries, dynamic form code
 * and control) are left for the rest of the partial class to use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.Utilities;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using DotNetNuke.Services.Localization;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard18
{
	public partial class Display : StorefrontPortalModuleBase
    {
        #region Methods


        /// <summary>
        /// Runs during page initialisation, so the dynamic form controls it adds exist before later
        /// page events. Each early return leaves the fields that come after that point unset.
        /// </summary>
        private void Page_Init(object sender, EventArgs e)
        {
            ClientAPI.RegisterControlMethods(this);
            
            ModuleController mc = new ModuleController();

            // The list tab ID is used below to build every manufacturer, distributor and category
            // breadcrumb URL. The other tab IDs are only stored in fields.
            productComparisonTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductComparison, false);
            productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);
            productListTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductList, true);
            manageWishListTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ManageWishList, false);

            int? productID = null;

            // The hidden field is read first and the query string second, so a query string
            // product ID overrides it. For example, a hidden value "12" and a query value "34"
            // give 34. A non-numeric value makes int.Parse throw.
            if (!string.IsNullOrEmpty(OverrideProductIDHiddenField.Value))
            {
                productID = int.Parse(OverrideProductIDHiddenField.Value);
            }

            if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ProductID])))
            {
                productID = int.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ProductID]));
            }

            if (productID != null)
            {
                // A product that is not returned as active and published, or is not available to
                // this user and host address, is treated the same as a missing ID.
                product = productController.GetCachedActivePublishedProduct(PortalId, productID.Value);

                if (product == null || !productController.IsAvailableForPurchase(product, null, UserInfo, Request.UserHostAddress, PortalId))
                {
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));

                    ProductDetailPanel.Visible = false;

                    return;
                }
                else
                {
                    GalleryController galleryController = new GalleryController();

                    // Keeps only variants that are purchasable by the current user and host
                    // address. A product whose variants are all filtered out is shown as not
                    // available.
                    variants = productVariantController.GetActivePublishedProductVariants(product.ProductID).ToList<ProductVariant>();

                    // Walks backwards so RemoveAt never shifts an index not yet visited. With
                    // three variants where index 1 is removed, index 0 is still checked next and
                    // stays valid.
                    for (int i = variants.Count - 1; i >= 0; i--)
                    {
                        if (!productVariantController.IsAvailableForPurchase(variants[i], null, UserInfo, Request.UserHostAddress, PortalId))
                        {
                            variants.RemoveAt(i);
                        }
                    }

                    if (variants.Count > 0)
                    {
                        // Defaults to the first remaining variant.
                        variant = variants[0];
                        
                        // A requested variant ID is honoured only if it survived the availability
                        // filter. For example, a query ID of 7 that is not in the list leaves the
                        // first variant selected.
                        int? productVariantID = !string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ProductVariantID])) ? (int?)int.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ProductVariantID])) : null;
                        if (productVariantID != null && variants.Exists(delegate (ProductVariant pv) { return pv.ProductVariantID == productVariantID; }))
                        {
                            variant = variants.Find(delegate(ProductVariant pv) { return pv.ProductVariantID == productVariantID; });
                        }
                    }
                    else
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));

                        ProductDetailPanel.Visible = false;

                        return;
                    }

                    global::Fenrotor.Business.Fenrotor.SolmeTec.Category category = null;
                    global::Fenrotor.Business.Fenrotor.SolmeTec.Manufacturer manufacturer = null;
                    global::Fenrotor.Business.Fenrotor.SolmeTec.Distributor distributor = null;

                    // Drops the current last breadcrumb so the trail built below takes its place.
                    // This needs at least one existing crumb, because on an empty list
                    // RemoveAt(-1) throws.
                    PortalSettings.ActiveTab.BreadCrumbs.RemoveAt(PortalSettings.ActiveTab.BreadCrumbs.Count - 1);

                    // Only one context trail is built, in priority order: manufacturer, then
                    // distributor, then an explicit category. If none is given, the product's
                    // default category is used.
                    if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ManufacturerID])))
                    {
                        manufacturer = new ManufacturerController().GetManufacturer(int.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ManufacturerID])));
                        if (manufacturer == null)
                        {
                            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
                            ProductDetailPanel.Visible = false;
                            return;
                        }

                        TabInfo manufacturerBreadCrumb = new TabInfo();
                        // Breadcrumbs here are built in memory rather than loaded as real tabs.
                        // Each gets a fixed TabID, category crumbs get 1000000 plus their
                        // position, and the product crumb gets 9999999.
                        manufacturerBreadCrumb.TabID = 1000000;
                        manufacturerBreadCrumb.TabName = ContentLocale.GetValue(manufacturer.Name);
                        manufacturerBreadCrumb.Title = ContentLocale.GetValue(manufacturer.PageTitle);

                        // The link value pairs the ID with the localized UrlName, falling back to
                        // the localized Name when UrlName is empty. It is URL-encoded and points
                        // at the product list tab.
                        string[] parameters = { Global.QueryStringKeys.ManufacturerID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(manufacturer.UrlName)) ? ContentLocale.GetValue(manufacturer.Name) : ContentLocale.GetValue(manufacturer.UrlName))) };
                        manufacturerBreadCrumb.Url = Globals.NavigateURL(productListTabID, null, parameters);

                        PortalSettings.ActiveTab.BreadCrumbs.Add(manufacturerBreadCrumb);
                    }
                    else if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.DistributorID])))
                    {
                        // Mirrors the manufacturer branch. An unknown distributor ID also hides
                        // the whole detail panel.
                        distributor = new DistributorController().GetDistributor(int.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.DistributorID])));
                        if (distributor == null)
                        {
                            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
                            ProductDetailPanel.Visible = false;
                            return;
                        }

                        TabInfo distributorBreadCrumb = new TabInfo();
                        distributorBreadCrumb.TabID = 1000000;
                        distributorBreadCrumb.TabName = ContentLocale.GetValue(distributor.Name);
                        distributorBreadCrumb.Title = ContentLocale.GetValue(distributor.PageTitle);

                        string[] parameters = { Global.QueryStringKeys.DistributorID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(distributor.DistributorID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(distributor.UrlName)) ? ContentLocale.GetValue(distributor.Name) : ContentLocale.GetValue(distributor.UrlName))) };
                        distributorBreadCrumb.Url = Globals.NavigateURL(productListTabID, null, parameters);

                        PortalSettings.ActiveTab.BreadCrumbs.Add(distributorBreadCrumb);
                    }
                    else if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.CategoryID])))
                    {
                        CategoryController categoryController = new CategoryController();

                        category = categoryController.GetCategory(int.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.CategoryID])));
                        if (category == null)
                        {
                            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
                            ProductDetailPanel.Visible = false;
                            return;
                        }

                        // The chosen category is put at index 0 ahead of its ancestors.
                        List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> ancestorCategories = categoryController.GetAncestorCategories(category.CategoryID);

                        ancestorCategories.Insert(0, category);

                        // The list is walked from the end, so the category at index 0 is added
                        // last, just before the product crumb. For example, ancestors [B, A] give
                        // the list [C, B, A], and crumbs A (1000002), B (1000001) and C (1000000)
                        // are added in that order.
                        for (int i = ancestorCategories.Count - 1; i >= 0; i--)
                        {
                            global::Fenrotor.Business.Fenrotor.SolmeTec.Category ancestorCategory = ancestorCategories[i];

                            TabInfo categoryBreadCrumb = new TabInfo();
                            categoryBreadCrumb.TabID = 1000000 + i;
                            categoryBreadCrumb.TabName = ContentLocale.GetValue(ancestorCategory.Name);
                            categoryBreadCrumb.Title = ContentLocale.GetValue(ancestorCategory.PageTitle);

                            string[] parameters = { Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(ancestorCategory.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(ancestorCategory.UrlName)) ? ContentLocale.GetValue(ancestorCategory.Name) : ContentLocale.GetValue(ancestorCategory.UrlName))) };
                            categoryBreadCrumb.Url = Globals.NavigateURL(productListTabID, null, parameters);

                            PortalSettings.ActiveTab.BreadCrumbs.Add(categoryBreadCrumb);
                        }
                    }
                    else
                    {
                        // Without context in the query string, the product's categories flagged as
                        // default supply the trail, and only the first of them is used. If none is
                        // flagged, no category crumbs are added and category stays null.
                        List<ProductCategory> productCategories = new ProductCategoryController().GetCachedProductCategoriesByProduct(PortalId, productID.Value).Where(pc => pc.DefaultCategory).ToList();

                        if (productCategories.FirstOrDefault() != null)
                        {
                            CategoryController categoryController = new CategoryController();

                            category = categoryController.GetCategory(productCategories.FirstOrDefault().CategoryID);

                            List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> ancestorCategories = categoryController.GetAncestorCategories(category.CategoryID);

                            ancestorCategories.Insert(0, category);

                            // Same ordering as the explicit category branch: the default category
                            // is added last, after its ancestors.
                            for (int i = ancestorCategories.Count - 1; i >= 0; i--)
                            {
                                global::Fenrotor.Business.Fenrotor.SolmeTec.Category ancestorCategory = ancestorCategories[i];

                                TabInfo categoryBreadCrumb = new TabInfo();
                                categoryBreadCrumb.TabID = 1000000 + i;
                                categoryBreadCrumb.TabName = ContentLocale.GetValue(ancestorCategory.Name);
                                categoryBreadCrumb.Title = ContentLocale.GetValue(ancestorCategory.PageTitle);

                                string[] parameters = { Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(ancestorCategory.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(ancestorCategory.UrlName)) ? ContentLocale.GetValue(ancestorCategory.Name) : ContentLocale.GetValue(ancestorCategory.UrlName))) };
                                categoryBreadCrumb.Url = Globals.NavigateURL(productListTabID, null, parameters);

                                PortalSettings.ActiveTab.BreadCrumbs.Add(categoryBreadCrumb);
                            }
                        }
                    }

                    // The product crumb always closes the trail, after any manufacturer,
                    // distributor or category crumbs.
                    TabInfo productBreadCrumb = new TabInfo();
                    productBreadCrumb.TabID = 9999999;
                    productBreadCrumb.TabName = ContentLocale.GetValue(product.Name);
                    // The variant's localized page title wins when it is non-empty, otherwise the
                    // product's is used.
                    productBreadCrumb.Title = string.IsNullOrEmpty(ContentLocale.GetValue(variant.PageTitle)) ? ContentLocale.GetValue(product.PageTitle) : ContentLocale.GetValue(variant.PageTitle);

                    List<string> _Parameters = new List<string>();
                    _Parameters.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))));
                    // Only a category chosen above, explicit or default, is carried into the
                    // product crumb link. Manufacturer and distributor context is not added.
                    if (category != null)
                    {
                        _Parameters.Add(Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(category.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(category.UrlName)) ? ContentLocale.GetValue(category.Name) : ContentLocale.GetValue(category.UrlName))));
                    }
                    // An empty control key with parameters builds a link to the current tab, so
                    // the crumb points back to this detail page.
                    productBreadCrumb.Url = Globals.NavigateURL("", _Parameters.ToArray());

                    PortalSettings.ActiveTab.BreadCrumbs.Add(productBreadCrumb);

                    // Galleries are taken from the selected variant first.
                    displayGalleries = galleryController.GetGalleriesByProductVariant(variant.ProductVariantID, GalleryFormatType.Display).ToList();
                    detailedGalleries = galleryController.GetGalleriesByProductVariant(variant.ProductVariantID, GalleryFormatType.Detail).ToList();

                    // The product's galleries replace the variant's only when both variant lists
                    // are empty. If just one variant list has entries, the other stays empty
                    // rather than falling back.
                    if (displayGalleries.Count == 0 && detailedGalleries.Count == 0)
                    {
                        displayGalleries = galleryController.GetGalleriesByProduct(product.ProductID, GalleryFormatType.Display).ToList();
                        detailedGalleries = galleryController.GetGalleriesByProduct(product.ProductID, GalleryFormatType.Detail).ToList();
                    }

                    // The variant's dynamic form code is used unless its type is Parse, in which
                    // case the product's code is used instead.
                    dynamicFormCode = new Code(variant.DynamicFormCode);

                    if (dynamicFormCode.Type == CodeType.Parse)
                    {
                        dynamicFormCode = new Code(product.DynamicFormCode);
                    }

                    // The form is rendered with the add-to-cart button's validation group, so its
                    // validators fire with that button. A null result adds nothing to the page.
                    dynamicFormControl = dynamicFormCode.RenderWebControl(Page, AddToCartLinkButton.ValidationGroup);
                    if (dynamicFormControl != null)
                    {
                        // A user control is placed as is. Raw HTML is handled only when its first
                        // child is an HtmlTable, and any other type is not added to the page.
                        if (dynamicFormCode.Type == CodeType.UserControl)
                        {
                            DynamicFormPlaceHolder.Controls.Add(dynamicFormControl);
                        }
                        else if (dynamicFormCode.Type == CodeType.RawHtml)
                        {
                            if (dynamicFormControl.Controls.Count > 0 && dynamicFormControl.Controls[0].GetType() == typeof(HtmlTable))
                            {
                                // The table has no columns. Only its row count matters, giving the
                                // list view one item per row of the rendered form table.
                                DataTable dynamicOptionRowKeys = new DataTable();


                                HtmlTable dynamicFormTable = (HtmlTable)dynamicFormControl.Controls[0];

                                for (int i = 0; i < dynamicFormTable.Rows.Count; i++)
                                {
                                    dynamicOptionRowKeys.Rows.Add(dynamicOptionRowKeys.NewRow());
                                }

                                DynamicFormListView.DataSource = dynamicOptionRowKeys;
                                DynamicFormListView.DataBind();

                                // A literal in second position is moved into the placeholder.
                                // Adding a control to another collection takes it out of its
                                // previous parent.
                                if (dynamicFormControl.Controls.Count > 1 && dynamicFormControl.Controls[1].GetType() == typeof(LiteralControl))
                                {
                                    DynamicFormPlaceHolder.Controls.Add(dynamicFormControl.Controls[1]);
                                }

                            }
                        }
                    }
                }
            }
            else
            {
                // Reached when neither the hidden field nor the query string supplied a product
                // ID.
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));

                ProductDetailPanel.Visible = false;

                return;
            }
        }

        #endregion
    }
}
