/*
 * Drives the Standard10 product detail control. Page_Init finds the buyable variant, shows its
 * first gallery images and builds the cart form; if no variant is buyable it hides the whole
 * panel. The breadcrumb helpers replace this page's own crumb with a trail that leads to the
 * product. Every crumb they add has a TabID of 1000000 or more, so ReloadBreadCrumb can strip them
 * before building the trail again. Redirects and wish-list adds are passed to
 * ProductDetailTemplate, using the variant field set in Page_Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.HtmlControls;
using DotNetNuke.Common;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.Utilities;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Localization = DotNetNuke.Services.Localization.Localization;
using Util = Fenrotor.Dnn.Util;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard10
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Loads the product of the query string, its buyable variants, the variant to show (the
        /// requested one if buyable, else the first), its galleries and its dynamic cart form, before
        /// view state and postback data are applied.
        /// </summary>
        private void Page_Init(object sender, EventArgs e)
        {
            ClientAPI.RegisterControlMethods(this);

            productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);
            manageWishListTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ManageWishList, false);

            variant = ProductDetailTemplate.LoadBuyableVariant(this, null, out product, out variants);

            // A null variant covers both a missing product and a product with nothing buyable.
            // Returning here skips the galleries and the form, so those fields stay unset.
            if (variant == null)
            {
                Skin.AddModuleMessage(this, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning);
                ProductDetailPanel.Visible = false;
                return;
            }

            ProductDetailTemplate.LoadGalleries(product, variant, out displayGalleries, out detailedGalleries);
            // The galleries must be loaded first, because the first image of each list is shown
            // through DisplayGalleryHyperLink and DetailedGalleryImage.
            ProductDetailTemplate.ShowFirstGalleryImages(PortalSettings.HomeDirectory, displayGalleries, detailedGalleries, DisplayGalleryHyperLink, DetailedGalleryImage);

            // dynamic cart form: the variant's, or the product's when the variant inherits it
            dynamicFormControl = ProductDetailTemplate.RenderDynamicForm(Page, product, variant, Configuration.GeneralValidationGroup, out dynamicFormCode);
            // A null control means there is no form to show, and both placeholders stay empty.
            if (dynamicFormControl != null)
            {
                // A declarative form is added whole. A programmatic form is used only when its
                // first child is an HtmlTable, and its rows are spread over the list view. Any
                // other shape is rendered nowhere.
                if (dynamicFormCode.Type == CodeType.Declarative)
                {
                    DynamicFormPlaceHolder.Controls.Add(dynamicFormControl);
                }
                else if (dynamicFormCode.Type == CodeType.Programmatic && dynamicFormControl.Controls.Count > 0 && dynamicFormControl.Controls[0] is HtmlTable)
                {
                    // one empty row per form row: DynamicFormListView_ItemCreated moves the row's controls in
                    DynamicFormListView.DataSource = ProductDetailTemplate.DynamicFormRows(dynamicFormControl);
                    // Binding here in Init means the rows and the controls moved into them exist
                    // before posted values are loaded into them.
                    DynamicFormListView.DataBind();
                }
            }
        }

        /// <summary>
        /// Puts the product in the breadcrumb in place of this page: the manufacturer, distributor or
        /// category of the query string (else the product's first usable category with its
        /// ancestors), then the product itself.
        /// </summary>
        private void LoadBreadCrumb(Product product, ProductVariant variant)
        {
            var breadCrumbs = PortalSettings.ActiveTab.BreadCrumbs;
            if (breadCrumbs.Count > 0)
            {
                // The last crumb is this page's own entry, and the product trail takes its place;
                // an empty list is left as it is.
                breadCrumbs.RemoveAt(breadCrumbs.Count - 1);
            }
            // Every manufacturer, distributor and category crumb links to the product list tab,
            // carrying one query parameter.
            int productListTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductList, true);
            string manufacturerID = Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ManufacturerID]);
            string distributorID = Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.DistributorID]);
            string categoryID = Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.CategoryID]);
            global::Fenrotor.Business.Fenrotor.SolmeTec.Category category = null;

            // The order of precedence is manufacturer, then distributor, then category. For
            // example, a query with both ManufacturerID and CategoryID gives only a manufacturer
            // crumb, and category stays null, so the product link below carries no CategoryID.
            if (!String.IsNullOrEmpty(manufacturerID))
            {
                var manufacturer = new ManufacturerController().GetManufacturer(int.Parse(manufacturerID));
                // An unknown manufacturer adds no crumb, but the product crumb is still added at
                // the end.
                if (manufacturer != null)
                    AddBreadCrumb(1000000, productListTabID, Global.QueryStringKeys.ManufacturerID, manufacturer.ManufacturerID, manufacturer.Name, manufacturer.PageTitle, manufacturer.UrlName);
            }
            else if (!String.IsNullOrEmpty(distributorID))
            {
                var distributor = new DistributorController().GetDistributor(int.Parse(distributorID));
                if (distributor != null)
                    AddBreadCrumb(1000000, productListTabID, Global.QueryStringKeys.DistributorID, distributor.DistributorID, distributor.Name, distributor.PageTitle, distributor.UrlName);
            }
            else
            {
                var categoryController = new CategoryController();
                if (!String.IsNullOrEmpty(categoryID))
                {
                    category = categoryController.GetCategory(int.Parse(categoryID));
                }
                else
                {
                    // the cached product categories come without their category
                    category = new ProductCategoryController().GetCachedProductCategoriesByProduct(PortalId, product.ProductID).Select(pc => categoryController.GetCategory(pc.CategoryID)).FirstOrDefault(c => c != null && c.Published);
                }
                // With no category found, only the product crumb follows the remaining page
                // crumbs.
                if (category != null)
                {
                    // outermost ancestor first, the category itself last
                    var trail = categoryController.GetAncestorCategories(category.CategoryID);
                    trail.Insert(0, category);
                    // The loop walks the trail backwards, so the element at index 0 (the category)
                    // is added last with ID 1000000. A trail of three gives IDs 1000002, 1000001
                    // and 1000000 in that order.
                    for (int i = trail.Count - 1; i >= 0; i--)
                    {
                        AddBreadCrumb(1000000 + i, productListTabID, Global.QueryStringKeys.CategoryID, trail[i].CategoryID, trail[i].Name, trail[i].PageTitle, trail[i].UrlName);
                    }
                }
            }

            // The product link uses the localized UrlName, or the Name when UrlName is empty, as
            // the readable part of the optimized ProductID value.
            var parameters = new List<string> { Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))) };
            // CategoryID is passed on only when the category branch found one; a manufacturer or
            // distributor from the query is not carried into the product link.
            if (category != null)
            {
                parameters.Add(Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(category.CategoryID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(category.UrlName)) ? ContentLocale.GetValue(category.Name) : ContentLocale.GetValue(category.UrlName))));
            }
            // The caption falls back in order: variant page title, then product page title, then
            // product name.
            string caption = ContentLocale.GetValue(variant.PageTitle);
            if (String.IsNullOrEmpty(caption)) caption = ContentLocale.GetValue(product.PageTitle);
            if (String.IsNullOrEmpty(caption)) caption = ContentLocale.GetValue(product.Name);
            // TabID 9999999 is also above the 1000000 threshold, so ReloadBreadCrumb removes this
            // crumb too. An empty control key makes NavigateURL point at the current tab.
            breadCrumbs.Add(new TabInfo { TabID = 9999999, TabName = caption, Url = Globals.NavigateURL(String.Empty, parameters.ToArray()) });
        }

        /// <summary>
        /// Adds one crumb linking to the product list tab, filtered by queryStringKey. The link
        /// uses urlName when it has a value for the current locale and name otherwise, while the
        /// caption always uses name.
        /// </summary>
        private void AddBreadCrumb(int tabID, int productListTabID, string queryStringKey, int id, System.Xml.Linq.XElement name, System.Xml.Linq.XElement pageTitle, System.Xml.Linq.XElement urlName)
        {
            string urlValue = String.IsNullOrEmpty(ContentLocale.GetValue(urlName)) ? ContentLocale.GetValue(name) : ContentLocale.GetValue(urlName);
            PortalSettings.ActiveTab.BreadCrumbs.Add(new TabInfo
            {
                TabID = tabID,
                TabName = ContentLocale.GetValue(name),
                Title = ContentLocale.GetValue(pageTitle),
                Url = Globals.NavigateURL(productListTabID, null, new[] { queryStringKey + "=" + Server.UrlEncode(Util.OptimizeQueryValue(id.ToString(), urlValue)) })
            });
        }

        /// <summary>
        /// Builds the product trail again, dropping the product crumbs (IDs from 1000000 up) a
        /// previous load left in the trail.
        /// </summary>
        private void ReloadBreadCrumb(Product product, ProductVariant variant)
        {
            var breadCrumbs = PortalSettings.ActiveTab.BreadCrumbs;
            // Walking from the end means RemoveAt never shifts an entry that has not been checked
            // yet.
            for (int i = breadCrumbs.Count - 1; i >= 0; i--)
            {
                if (((TabInfo)breadCrumbs[i]).TabID >= 1000000) breadCrumbs.RemoveAt(i);
            }
            LoadBreadCrumb(product, variant);
        }

        /// <summary>
        /// Both redirects go through ProductDetailTemplate.RedirectTo with this control and the
        /// module definition name of the target page.
        /// </summary>
        private void RedirectToCart() => ProductDetailTemplate.RedirectTo(this, Global.ModuleDefinitionNames.Cart);

        private void RedirectToCheckout() => ProductDetailTemplate.RedirectTo(this, Global.ModuleDefinitionNames.Checkout);

        /// <summary>
        /// Puts the shown variant on the given wish list, or on the user's first list; returns the
        /// list's ID.
        /// </summary>
        private int AddProductToWishList(int? wishListID, int quantity) => ProductDetailTemplate.AddToWishList(this, wishListID, variant, quantity);
    }
}
