using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Util = Fenrotor.Dnn.Util;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail
{
    /// <summary>
    /// What the product detail templates (Display/ProductDetail/StandardN) do alike.
    /// </summary>
    internal static class ProductDetailTemplate
    {
        /// <summary>
        /// The variant to show of the product of the query string (else of overrideProductID) when
        /// the product may be bought: the variant of the query string if buyable, else the first
        /// buyable one. With no such variant product comes back null.
        /// </summary>
        public static ProductVariant LoadBuyableVariant(StorefrontPortalModuleBase module, string overrideProductID, out Product product, out List<ProductVariant> variants)
        {
            string productID = Util.ParseOptimizedQueryValue(module.Request.QueryString[Global.QueryStringKeys.ProductID]);
            if (String.IsNullOrEmpty(productID))
            {
                productID = overrideProductID;
            }
            var productController = new ProductController();
            var productVariantController = new ProductVariantController();
            ProductVariant variant = null;
            variants = null;
            product = String.IsNullOrEmpty(productID) ? null : productController.GetActivePublishedProduct(int.Parse(productID));
            if (product != null && productController.IsAvailableForPurchase(product, null, module.UserInfo, module.Request.UserHostAddress, module.PortalId))
            {
                variants = productVariantController.GetActivePublishedProductVariants(product.ProductID).ToList();
                variants.RemoveAll(pv => !productVariantController.IsAvailableForPurchase(pv, null, module.UserInfo, module.Request.UserHostAddress, module.PortalId));
                string productVariantID = Util.ParseOptimizedQueryValue(module.Request.QueryString[Global.QueryStringKeys.ProductVariantID]);
                variant = variants.Find(pv => !String.IsNullOrEmpty(productVariantID) && pv.ProductVariantID == int.Parse(productVariantID)) ?? variants.FirstOrDefault();
            }
            if (variant == null)
            {
                product = null;
            }
            return variant;
        }

        /// <summary>
        /// The galleries of the variant, else the ones common to the product.
        /// </summary>
        public static void LoadGalleries(Product product, ProductVariant variant, out List<Gallery> displayGalleries, out List<Gallery> detailedGalleries)
        {
            var galleryController = new GalleryController();
            displayGalleries = galleryController.GetGalleriesByProductVariant(variant.ProductVariantID, GalleryFormatType.Display).ToList();
            detailedGalleries = galleryController.GetGalleriesByProductVariant(variant.ProductVariantID, GalleryFormatType.Detailed).ToList();
            if (displayGalleries.Count == 0 && detailedGalleries.Count == 0)
            {
                displayGalleries = galleryController.GetGalleriesByProduct(product.ProductID, GalleryFormatType.Display).ToList();
                detailedGalleries = galleryController.GetGalleriesByProduct(product.ProductID, GalleryFormatType.Detailed).ToList();
            }
        }

        /// <summary>
        /// Shows the first display image (uploaded under the portal's Gallery folder), linked to the
        /// first detailed one (else to itself) for the zoom, and the detailed image itself, hidden
        /// when there is none.
        /// </summary>
        public static void ShowFirstGalleryImages(string homeDirectory, List<Gallery> displayGalleries, List<Gallery> detailedGalleries, HyperLink displayGalleryHyperLink, Image detailedGalleryImage)
        {
            detailedGalleryImage.Visible = detailedGalleries != null && detailedGalleries.Count > 0;
            if (displayGalleries != null && displayGalleries.Count > 0)
            {
                displayGalleryHyperLink.ImageUrl = homeDirectory + "Gallery/" + ContentLocale.GetValue(displayGalleries[0].MediaFile);
                displayGalleryHyperLink.NavigateUrl = homeDirectory + "Gallery/" + ContentLocale.GetValue((detailedGalleryImage.Visible ? detailedGalleries[0] : displayGalleries[0]).MediaFile);
            }
            if (detailedGalleryImage.Visible)
            {
                detailedGalleryImage.ImageUrl = homeDirectory + "Gallery/" + ContentLocale.GetValue(detailedGalleries[0].MediaFile);
            }
        }

        /// <summary>
        /// The dynamic cart form: the variant's, or the product's when the variant inherits it;
        /// returns its control (null when the code shows none).
        /// </summary>
        public static Control RenderDynamicForm(Page page, Product product, ProductVariant variant, string validationGroup, out Code dynamicFormCode)
        {
            dynamicFormCode = new Code(variant.DynamicFormCode);
            if (dynamicFormCode.Type == CodeType.Inherit)
            {
                dynamicFormCode = new Code(product.DynamicFormCode);
            }
            return dynamicFormCode.RenderWebControl(page, validationGroup);
        }

        /// <summary>
        /// One empty row per row of a form laid out as a table: the list view's ItemCreated moves
        /// the row's controls in.
        /// </summary>
        public static DataTable DynamicFormRows(Control dynamicFormControl)
        {
            var rows = new DataTable();
            for (int i = 0; i < ((HtmlTable)dynamicFormControl.Controls[0]).Rows.Count; i++)
            {
                rows.Rows.Add(rows.NewRow());
            }
            return rows;
        }

        /// <summary>
        /// Puts the variant first in the session's recently viewed list of the portal (each variant
        /// once, at most ProductShowcaseMaxItems entries).
        /// </summary>
        public static void AddRecentlyViewed(StorefrontPortalModuleBase module, ProductVariant variant)
        {
            string key = Global.SessionKeys.RecentlyViewedProductVariants + "-" + module.PortalId;
            var productVariantIDs = (List<int>)SessionStore.GetValue(key) ?? new List<int>();
            productVariantIDs.Remove(variant.ProductVariantID);
            productVariantIDs.Insert(0, variant.ProductVariantID);
            SessionStore.SetValue(key, productVariantIDs.Take(module.Configuration.ProductShowcaseMaxItems).ToList());
        }

        /// <summary>
        /// Puts the variant on the given wish list, or on the user's first list; returns the list's ID.
        /// </summary>
        public static int AddToWishList(StorefrontPortalModuleBase module, int? wishListID, ProductVariant variant, int quantity)
        {
            return new WishListController().AddProductVariantToWishList(module.PortalId, module.UserId, wishListID, variant.ProductVariantID, quantity,
                Localization.GetString(Global.LocalizedStrings.Message_Default, Global.FilePaths.LocalSharedResourceFile));
        }

        /// <summary>
        /// Goes on to the portal's page holding the module (Global.ModuleDefinitionNames), e.g. the cart or checkout.
        /// </summary>
        public static void RedirectTo(StorefrontPortalModuleBase module, string moduleDefinitionName)
        {
            module.Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(module.PortalId, moduleDefinitionName, true)), false);
        }

        /// <summary>
        /// Fills the text tabs (overview, specifications, terms, FAQ, buying guide; controls in that
        /// order): each shows the variant's text, else the product's, and is hidden with its header
        /// when both are empty.
        /// </summary>
        public static void ShowDetailTabs(StorefrontPortalModuleBase module, Product product, ProductVariant variant, Panel[] panels, HtmlGenericControl[] tabListItems, Literal[] literals)
        {
            var texts = new[]
            {
                Tuple.Create(variant.Overview, product.Overview), Tuple.Create(variant.Specifications, product.Specifications),
                Tuple.Create(variant.Terms, product.Terms), Tuple.Create(variant.FAQ, product.FAQ), Tuple.Create(variant.BuyingGuide, product.BuyingGuide)
            };
            for (int i = 0; i < texts.Length; i++)
            {
                string text = ContentLocale.GetValue(texts[i].Item1);
                if (string.IsNullOrEmpty(text))
                    text = ContentLocale.GetValue(texts[i].Item2);
                if (module.Configuration.GeneralStringTokenizerActive && !string.IsNullOrEmpty(text))
                    text = StringTokenizer.ReplaceTokens(text, null, null, module.PortalId, false);
                panels[i].Visible = tabListItems[i].Visible = !string.IsNullOrEmpty(text);
                literals[i].Text = HttpUtility.HtmlDecode(text);
            }
        }

        /// <summary>
        /// The text tabs as ShowDetailTabs fills them; the specifications tab (index 1) also lists
        /// the variant's attributes (else the product's) and shows when there are any.
        /// </summary>
        public static void ShowDetailTabs(StorefrontPortalModuleBase module, Product product, ProductVariant variant, Panel[] panels, HtmlGenericControl[] tabListItems, Literal[] literals, ListView productAttributeListView)
        {
            ShowDetailTabs(module, product, variant, panels, tabListItems, literals);

            var productAttributeController = new ProductAttributeController();
            var productAttributeViews = productAttributeController.GetProductAttributeViewsByProductVariant(variant.ProductVariantID).ToList();
            if (productAttributeViews.Count == 0)
                productAttributeViews = productAttributeController.GetProductAttributeViewsByProduct(product.ProductID).ToList();

            var attributeRows = new DataTable();
            attributeRows.Columns.Add("AttributeDefinitionName");
            attributeRows.Columns.Add("AttributeDefinitionValue");
            foreach (var view in productAttributeViews.OrderBy(v => v.ProductAttributeDefinition.DisplayOrder))
                attributeRows.Rows.Add(ContentLocale.GetValue(view.ProductAttributeDefinition.Name), HttpUtility.HtmlEncode(view.DisplayValue));
            panels[1].Visible |= attributeRows.Rows.Count > 0;
            tabListItems[1].Visible = panels[1].Visible;
            productAttributeListView.DataSource = attributeRows;
            productAttributeListView.DataBind();
        }

        /// <summary>
        /// The '|'-separated entries of a query string value (none when it is missing).
        /// </summary>
        public static IEnumerable<string> QueryStringList(HttpRequest request, string key)
        {
            return String.IsNullOrEmpty(request.QueryString[key]) ? new string[0] : request.QueryString[key].Split('|');
        }

        /// <summary>
        /// The part IDs of the query string; entries that don't parse are dropped.
        /// </summary>
        public static List<int> ProductPartIDs(HttpRequest request)
        {
            int id;
            return QueryStringList(request, Global.QueryStringKeys.ProductPartIDs).Where(s => int.TryParse(s, out id)).Select(int.Parse).ToList();
        }

        /// <summary>
        /// The part selections of the query string, by position; an entry that doesn't parse is null.
        /// </summary>
        public static List<bool?> ProductPartSelections(HttpRequest request)
        {
            bool selected;
            return QueryStringList(request, Global.QueryStringKeys.ProductPartSelections).Select(s => bool.TryParse(s, out selected) ? selected : (bool?)null).ToList();
        }

        /// <summary>
        /// The part quantities of the query string, by position; an entry that doesn't parse is null.
        /// </summary>
        public static List<int?> ProductPartQuantities(HttpRequest request)
        {
            int quantity;
            return QueryStringList(request, Global.QueryStringKeys.ProductPartQuantities).Select(s => int.TryParse(s, out quantity) ? quantity : (int?)null).ToList();
        }
    }
}
