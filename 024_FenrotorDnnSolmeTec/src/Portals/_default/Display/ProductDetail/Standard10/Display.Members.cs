using System;
using System.Collections.Generic;
using System.Data;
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

            string productID = Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ProductID]);
            var productController = new ProductController();
            var productVariantController = new ProductVariantController();
            product = String.IsNullOrEmpty(productID) ? null : productController.GetActivePublishedProduct(int.Parse(productID));
            if (product != null && productController.IsAvailableForPurchase(product, null, UserInfo, Request.UserHostAddress, PortalId))
            {
                variants = productVariantController.GetActivePublishedProductVariants(product.ProductID).ToList();
                variants.RemoveAll(pv => !productVariantController.IsAvailableForPurchase(pv, null, UserInfo, Request.UserHostAddress, PortalId));
                string productVariantID = Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ProductVariantID]);
                variant = variants.Find(pv => !String.IsNullOrEmpty(productVariantID) && pv.ProductVariantID == int.Parse(productVariantID)) ?? variants.FirstOrDefault();
            }

            if (variant == null)
            {
                product = null;
                Skin.AddModuleMessage(this, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning);
                ProductDetailPanel.Visible = false;
                return;
            }

            // galleries of the variant, else the ones common to the product
            var galleryController = new GalleryController();
            displayGalleries = galleryController.GetGalleriesByProductVariant(variant.ProductVariantID, GalleryFormatType.Display).ToList();
            detailedGalleries = galleryController.GetGalleriesByProductVariant(variant.ProductVariantID, GalleryFormatType.Detailed).ToList();
            if (displayGalleries.Count == 0 && detailedGalleries.Count == 0)
            {
                displayGalleries = galleryController.GetGalleriesByProduct(product.ProductID, GalleryFormatType.Display).ToList();
                detailedGalleries = galleryController.GetGalleriesByProduct(product.ProductID, GalleryFormatType.Detailed).ToList();
            }
            // the first display image links to the first detailed one (uploaded under the portal's Gallery folder)
            if (displayGalleries.Count > 0)
            {
                DisplayGalleryHyperLink.ImageUrl = PortalSettings.HomeDirectory + "Gallery/" + ContentLocale.GetValue(displayGalleries[0].MediaFile);
                DisplayGalleryHyperLink.NavigateUrl = PortalSettings.HomeDirectory + "Gallery/" + ContentLocale.GetValue((detailedGalleries.Count > 0 ? detailedGalleries[0] : displayGalleries[0]).MediaFile);
            }
            DetailedGalleryImage.Visible = detailedGalleries.Count > 0;
            if (detailedGalleries.Count > 0)
            {
                DetailedGalleryImage.ImageUrl = PortalSettings.HomeDirectory + "Gallery/" + ContentLocale.GetValue(detailedGalleries[0].MediaFile);
            }

            // dynamic cart form: the variant's, or the product's when the variant inherits it
            dynamicFormCode = new Code(variant.DynamicFormCode);
            if (dynamicFormCode.Type == CodeType.Inherit)
            {
                dynamicFormCode = new Code(product.DynamicFormCode);
            }
            dynamicFormControl = dynamicFormCode.RenderWebControl(Page, Configuration.GeneralValidationGroup);
            if (dynamicFormControl != null)
            {
                if (dynamicFormCode.Type == CodeType.Declarative)
                {
                    DynamicFormPlaceHolder.Controls.Add(dynamicFormControl);
                }
                else if (dynamicFormCode.Type == CodeType.Programmatic && dynamicFormControl.Controls.Count > 0 && dynamicFormControl.Controls[0] is HtmlTable)
                {
                    // one empty row per form row: DynamicFormListView_ItemCreated moves the row's controls in
                    var rows = new DataTable();
                    for (int i = 0; i < ((HtmlTable)dynamicFormControl.Controls[0]).Rows.Count; i++)
                    {
                        rows.Rows.Add(rows.NewRow());
                    }
                    DynamicFormListView.DataSource = rows;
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
                breadCrumbs.RemoveAt(breadCrumbs.Count - 1);
            }
            int productListTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductList, true);
            string manufacturerID = Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ManufacturerID]);
            string distributorID = Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.DistributorID]);
            string categoryID = Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.CategoryID]);
            global::Fenrotor.Business.Fenrotor.SolmeTec.Category category = null;

            if (!String.IsNullOrEmpty(manufacturerID))
            {
                var manufacturer = new ManufacturerController().GetManufacturer(int.Parse(manufacturerID));
                AddBreadCrumb(1000000, productListTabID, Global.QueryStringKeys.ManufacturerID, manufacturer.ManufacturerID, manufacturer.Name, manufacturer.PageTitle, manufacturer.UrlName);
            }
            else if (!String.IsNullOrEmpty(distributorID))
            {
                var distributor = new DistributorController().GetDistributor(int.Parse(distributorID));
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
                    var productCategory = new ProductCategoryController().GetCachedProductCategoriesByProduct(PortalId, product.ProductID).FirstOrDefault(pc => pc.Category.Published);
                    category = productCategory == null ? null : categoryController.GetCategory(productCategory.CategoryID);
                }
                if (category != null)
                {
                    // outermost ancestor first, the category itself last
                    var trail = categoryController.GetAncestorCategories(category.CategoryID);
                    trail.Insert(0, category);
                    for (int i = trail.Count - 1; i >= 0; i--)
                    {
                        AddBreadCrumb(1000000 + i, productListTabID, Global.QueryStringKeys.CategoryID, trail[i].CategoryID, trail[i].Name, trail[i].PageTitle, trail[i].UrlName);
                    }
                }
            }

            var parameters = new List<string> { Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))) };
            if (category != null)
            {
                parameters.Add(Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(category.CategoryID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(category.UrlName)) ? ContentLocale.GetValue(category.Name) : ContentLocale.GetValue(category.UrlName))));
            }
            string caption = ContentLocale.GetValue(variant.PageTitle);
            if (String.IsNullOrEmpty(caption)) caption = ContentLocale.GetValue(product.PageTitle);
            if (String.IsNullOrEmpty(caption)) caption = ContentLocale.GetValue(product.Name);
            breadCrumbs.Add(new TabInfo { TabID = 9999999, TabName = caption, Url = Globals.NavigateURL(String.Empty, parameters.ToArray()) });
        }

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
            for (int i = breadCrumbs.Count - 1; i >= 0; i--)
            {
                if (((TabInfo)breadCrumbs[i]).TabID >= 1000000) breadCrumbs.RemoveAt(i);
            }
            LoadBreadCrumb(product, variant);
        }

        private void RedirectToCart()
        {
            Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Cart, true)), false);
        }

        private void RedirectToCheckout()
        {
            Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Checkout, true)), false);
        }

        /// <summary>
        /// Puts the shown variant on the given wish list, or on the user's first list; returns the
        /// list's ID.
        /// </summary>
        private int AddProductToWishList(int? wishListID, int quantity)
        {
            return new WishListController().AddProductVariantToWishList(PortalId, UserId, wishListID, variant.ProductVariantID, quantity,
                Localization.GetString(Global.LocalizedStrings.Message_Default, Global.FilePaths.LocalSharedResourceFile));
        }
    }
}
