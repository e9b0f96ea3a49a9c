/*
 * Fills a storefront product detail view for one product and its chosen variant. It picks the
 * first display and detailed gallery images, sets up the comparison checkbox, lists required
 * companion products with their prices, decides whether the item can be bought, wires the wish
 * list button and menu, and finally masks control visibility by configuration and per-product
 * flags. Variant galleries take precedence over product galleries. When a chosen list holds more
 * than one image, it is kept in a class member with its index reset to zero, so the forward and
 * back buttons have a list to step through. The steps run in a fixed order because later ones read
 * or narrow the Visible values set by earlier ones.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Linq;
using System.Text;
using System.Transactions;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using DotNetNuke.Application;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Instrumentation;
using DotNetNuke.Security;
using DotNetNuke.Security.Membership;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.ClientCapability;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Telerik.Web.UI;

#endregion

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard8
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Methods

        #region Private

        /// <summary>
        /// All four gallery lists are read through Count and indexed directly, so none may be null.
        /// The product and productVariant arguments are likewise used without null checks.
        /// </summary>
        private void BindProductDetail(Product product, ProductVariant productVariant, List<Gallery> productDisplayGalleries, List<Gallery> productDetailedGalleries, List<Gallery> variantDisplayGalleries, List<Gallery> variantDetailedGalleries)
        {
            var productVariantController = new ProductVariantController();

            // The display image and its arrows start hidden, so a product and variant with no
            // display galleries show nothing; the branches below only switch them on.
            DisplayGalleryImage.Visible = false;
            ForwardDisplayGalleryImageButton.Visible = false;
            BackDisplayGalleryImageButton.Visible = false;
            if (productDisplayGalleries.Count > 0)
            {
                DisplayGalleryImage.Visible = true;
                DisplayGalleryImage.ImageUrl = Util.GetImageProductPath(PortalId, Fenrotor.Data.Dnn.ContentLocale.GetValue(productDisplayGalleries[0].MediaFile));
                DisplayGalleryImage.AlternateText = Fenrotor.Data.Dnn.ContentLocale.GetValue(productDisplayGalleries[0].AlternateText);
                DisplayGalleryImage.ToolTip = DisplayGalleryImage.AlternateText;
                // Arrows appear only with at least two images. With exactly one image, the image
                // shows but DisplayGalleries and its index are not touched.
                if (productDisplayGalleries.Count > 1)
                {
                    ForwardDisplayGalleryImageButton.Visible = true;
                    BackDisplayGalleryImageButton.Visible = true;
                    DisplayGalleries = productDisplayGalleries;
                    DisplayGalleriesIndex = 0;
                }
            }
            // Checked after the product block so that a variant with its own display images
            // replaces the product image. The arrows are hidden first and reopened only if the
            // variant has two or more images, so a product with three images and a variant with
            // one shows just the variant image with no arrows.
            if (variantDisplayGalleries.Count > 0)
            {
                ForwardDisplayGalleryImageButton.Visible = false;
                BackDisplayGalleryImageButton.Visible = false;
                DisplayGalleryImage.Visible = true;
                DisplayGalleryImage.ImageUrl = Util.GetImageProductVariantPath(PortalId, Fenrotor.Data.Dnn.ContentLocale.GetValue(variantDisplayGalleries[0].MediaFile));
                DisplayGalleryImage.AlternateText = Fenrotor.Data.Dnn.ContentLocale.GetValue(variantDisplayGalleries[0].AlternateText);
                DisplayGalleryImage.ToolTip = DisplayGalleryImage.AlternateText;
                if (variantDisplayGalleries.Count > 1)
                {
                    ForwardDisplayGalleryImageButton.Visible = true;
                    BackDisplayGalleryImageButton.Visible = true;
                    DisplayGalleries = variantDisplayGalleries;
                    DisplayGalleriesIndex = 0;
                }
            }

            // The detailed image keeps a clear placeholder as its ImageUrl. The detailed picture
            // itself is reached only through the popup that the link's click script opens.
            SeeDetailedGalleryImage.Visible = false;
            DetailedGalleryImage.ImageUrl = Util.ResolveStaticUrl("Images/Clear.gif");
            if (productDetailedGalleries.Count > 0)
            {
                ForwardDetailedGalleryImageButton.Visible = false;
                BackDetailedGalleryImageButton.Visible = false;

                SeeDetailedGalleryImage.Visible = true;
                string url = ResolveUrl(
                    Util.GetImageProductPath(PortalId, Fenrotor.Data.Dnn.ContentLocale.GetValue(productDetailedGalleries[0].MediaFile))
                );
                // The client script sizes the popup from the placeholder element's current size,
                // clamped between a minimum and the screen. For example, an element 100 by 200
                // pixels gives width max(240, min(screen, 135)) = 240 and height max(320,
                // min(screen, 360)) = 360.
                SeeDetailedGalleryImage.Attributes["onclick"] =
                    "var width = Math.max(240, Math.min(window.screen.availWidth, " + DetailedGalleryImage.ClientID + ".width + 35));" +
                    "var height = Math.max(320, Math.min(window.screen.availHeight, " + DetailedGalleryImage.ClientID + ".height + 160));" +
                    "var win = window.open('" + url +
                    "', '', 'width=' + width + ',height=' + height + ',resizable=yes,scrollbars=yes');" +
                    "win.resizeTo(width, height);";
                DetailedGalleryImage.AlternateText = Fenrotor.Data.Dnn.ContentLocale.GetValue(productDetailedGalleries[0].AlternateText);
                DetailedGalleryImage.ToolTip = DetailedGalleryImage.AlternateText;
                // Clicking the detailed image closes the window it is shown in.
                DetailedGalleryImage.Attributes["onclick"] = "window.close();";

                if (productDetailedGalleries.Count > 1)
                {
                    ForwardDetailedGalleryImageButton.Visible = true;
                    BackDetailedGalleryImageButton.Visible = true;
                    DetailedGalleries = productDetailedGalleries;
                    DetailedGalleriesIndex = 0;
                }
            }
            // As with display images, a variant's detailed images override the product's. The same
            // link script is rebuilt with the variant image path, and arrows show only for two or
            // more variant images.
            if (variantDetailedGalleries.Count > 0)
            {
                ForwardDetailedGalleryImageButton.Visible = false;
                BackDetailedGalleryImageButton.Visible = false;

                SeeDetailedGalleryImage.Visible = true;
                var url = ResolveUrl(
                    Util.GetImageProductVariantPath(PortalId, Fenrotor.Data.Dnn.ContentLocale.GetValue(variantDetailedGalleries[0].MediaFile))
                );
                SeeDetailedGalleryImage.Attributes["onclick"] =
                    "var width = Math.max(240, Math.min(window.screen.availWidth, " + DetailedGalleryImage.ClientID + ".width + 35));" +
                    "var height = Math.max(320, Math.min(window.screen.availHeight, " + DetailedGalleryImage.ClientID + ".height + 160));" +
                    "var win = window.open('" + url +
                    "', '', 'width=' + width + ',height=' + height + ',resizable=yes,scrollbars=yes');" +
                    "win.resizeTo(width, height);";
                DetailedGalleryImage.AlternateText = Fenrotor.Data.Dnn.ContentLocale.GetValue(variantDetailedGalleries[0].AlternateText);
                DetailedGalleryImage.ToolTip = DetailedGalleryImage.AlternateText;
                DetailedGalleryImage.Attributes["onclick"] = "window.close();";

                if (variantDetailedGalleries.Count > 1)
                {
                    ForwardDetailedGalleryImageButton.Visible = true;
                    BackDetailedGalleryImageButton.Visible = true;
                    DetailedGalleries = variantDetailedGalleries;
                    DetailedGalleriesIndex = 0;
                }
            }

            // The comparison panel needs all three conditions: the feature switched on in
            // configuration, a comparison page set (a tab id of zero counts as none), and the
            // variant allowing comparison.
            if (
                !Configuration.ProductComparisonActive ||
                productComparisonTabID == 0 ||
                !productVariant.AllowProductComparison
            )
            {
                ProductComparisonPanel.Visible = false;
            }
            else
            {
                ProductComparisonPanel.Visible = true;
                // The comparison list lives in session under a key suffixed with the portal id, so
                // each portal keeps its own list. A missing list leaves the box unchecked.
                var productComparisonList = (List<int>)
                    SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + PortalId);
                ProductComparisonCheckBox.Checked =
                    productComparisonList != null &&
                    productComparisonList.Contains(productVariant.ProductVariantID);
                // Toggling the box calls the client function updateSessionValue with this
                // variant's id and the box's new checked state.
                ProductComparisonCheckBox.Attributes["onclick"] =
                    "javascript: updateSessionValue(" + productVariant.ProductVariantID.ToString() + ", this.checked);";
                ProductComparisonHyperLink.NavigateUrl = Globals.NavigateURL(productComparisonTabID);
            }

            Meta(product, productVariant);

            var productController = new ProductController();
            RequiredProductPanel.Visible = false;
            // Required variants are fetched once here and reused by the availability loop further
            // down.
            var productVariantRequired = productVariantController.GetActivePublishedRequiredProductVariantsByProductVariant(productVariant.ProductVariantID).ToList();
            if (productVariantRequired.Count > 0)
            {
                RequiredProductPanel.Visible = true;

                // Two text columns feed the grid: the combined product and variant name, and the
                // already formatted price string.
                var dataTable = new DataTable();
                dataTable.Columns.Add("Name");
                dataTable.Columns.Add("PriceFormatted");
                foreach (var variantRequired in productVariantRequired)
                {
                    // Pricing runs on each required variant at its default quantity, with the
                    // current user, request address and portal. It runs on the same object whose
                    // Price, PromotionPrice and WithTax values the row reads below.
                    CartController.Instance.CalculateProduct(
                        variantRequired,
                        null,
                        variantRequired.DefaultQuantity,
                        null,
                        null,
                        null,
                        UserInfo,
                        Request.UserHostAddress,
                        PortalId
                    );

                    var productRequired = productController.GetProduct(variantRequired.ProductID);

                    // Tax is estimated only when prices are shown with tax included, using the
                    // portal's default country, because only that mode reads the WithTax amounts
                    // below.
                    if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
                    {
                        new TaxClassController().EstimateProductTax(productRequired, variantRequired, null, null, null, PortalId, Global.GetDefaultCountry(PortalId).IsoAlpha2Code, UserInfo, SalesOrderOriginType.StaffOrder);
                    }

                    var row = dataTable.NewRow();
                    // The variant name is appended after a space only when it is non-empty. A
                    // product named Cable with variant 2m gives "Cable 2m"; with an empty variant
                    // name it gives just "Cable".
                    row["Name"] =
                        Fenrotor.Data.Dnn.ContentLocale.GetValue(productRequired.Name) +
                        (string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(variantRequired.Name)) ? "" : " " + Fenrotor.Data.Dnn.ContentLocale.GetValue(variantRequired.Name))
                        ;
                    // A set promotion price wins over the regular price. In tax-inclusive mode the
                    // formatter gets both the net and the with-tax amount; otherwise it gets the
                    // net amount alone.
                    if (variantRequired.PromotionPrice != null)
                    {
                        row["PriceFormatted"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ?
                                Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, (decimal)variantRequired.PromotionPrice, (decimal)variantRequired.PromotionPriceWithTax) :
                                Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, (decimal)variantRequired.PromotionPrice);
                    }
                    else
                    {
                        row["PriceFormatted"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ?
                            Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, variantRequired.Price, variantRequired.PriceWithTax) :
                            Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, variantRequired.Price);
                    }
                    dataTable.Rows.Add(row);
                }
                RequiredProductGridView.DataSource = dataTable;
                RequiredProductGridView.DataBind();
            }

            #region Visualizations and Settings

            // defaultQuantity starts as the variant's own default and is overwritten with each
            // required variant's default in the loop below.
            int defaultQuantity = productVariant.DefaultQuantity;
            // No inventory tracking, or empty-behaviour ContinueSelling, keeps the item buyable at
            // any stock level. In that case no upper quantity limit is set.
            if (productVariant.Inventory == null || productVariant.InventoryEmptyBehavior == ProductInventoryEmptyBehaviorType.ContinueSelling)
            {
                AddToCartDnnRadButton.Visible = true;
                BuyNowDnnRadButton.Visible = true;
                SoldOutLabel.Visible = false;
            }
            else if (productVariant.Inventory >= defaultQuantity)
            {
                // Tracked stock that covers the default quantity keeps the item buyable and caps
                // the quantity validator at the stock, so inventory 5 with default 1 allows up to
                // 5.
                AddToCartDnnRadButton.Visible = true;
                BuyNowDnnRadButton.Visible = true;
                SoldOutLabel.Visible = false;
                QuantityRangeValidator.MaximumValue = productVariant.Inventory.Value.ToString();
            }
            else
            {
                // Tracked stock below the default quantity, such as inventory 0 with default 1,
                // shows the sold-out label instead of both buy buttons.
                AddToCartDnnRadButton.Visible = false;
                BuyNowDnnRadButton.Visible = false;
                SoldOutLabel.Visible = true;
            }
            // A required variant with tracked stock below its own default quantity makes this item
            // sold out as well and pins the validator's maximum to its minimum. The first such
            // variant ends the loop. Here only a null inventory exempts a required variant; its
            // empty behaviour is not consulted.
            foreach (var variantRequired in productVariantRequired)
            {
                defaultQuantity = variantRequired.DefaultQuantity;
                if (variantRequired.Inventory != null &&
                    variantRequired.Inventory < defaultQuantity)
                {
                    AddToCartDnnRadButton.Visible = false;
                    BuyNowDnnRadButton.Visible = false;
                    SoldOutLabel.Visible = true;
                    QuantityRangeValidator.MaximumValue = QuantityRangeValidator.MinimumValue;
                    break;
                }
            }

            // Products not orderable online lose the quantity input and both buy buttons, whatever
            // the stock checks above decided.
            if (!product.AllowInternetOrder)
            {
                OrderQuantityLabelControl.Visible = false;
                QuantityDnnNumericTextBox.Visible = false;
                AddToCartDnnRadButton.Visible = false;
                BuyNowDnnRadButton.Visible = false;
            }
            // The quantity box's visibility at this point reflects the stock and online-order
            // steps but not the configuration mask applied at the end. The Update button is hidden
            // when that box is hidden and the variant's dynamic form code is of the gallery type.
            if (
                !QuantityDnnNumericTextBox.Visible &&
                new Code(productVariant.DynamicFormCode).Type == CodeType.Gallery
            )
            {
                UpdateDnnRadButton.Visible = false;
            }

            UpdatePriceControl();

            // The wish list button needs a management page configured. Its text is reset to the
            // localized base, so the list-name suffix added below does not pile up across repeated
            // bindings.
            AddToWishListDnnRadButton.Visible = manageWishListTabID > 0;
            AddToWishListDnnRadButton.Text = Localization.GetString("AddToWishListDnnRadButton.Text", LocalResourceFile);
            // Named wish lists are offered only to signed-in users when a management page exists;
            // otherwise the button gets a link without a wish list id.
            if (manageWishListTabID > 0 && Request.IsAuthenticated)
            {
                int index = 0;
                // The context menu is emptied first, so lists are not added twice when the view is
                // bound again.
                AddToWishListDnnContextMenu.Items.Clear();

                // The product and variant ids are each combined with a URL name through
                // OptimizeQueryValue and URL-encoded; the product falls back to its name when its
                // URL name is empty. The quantity is the literal __QUANTITY__ placeholder.
                string[] parametersDefault = new string[] {
                    Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(
                        product.ProductID.ToString(),
                        string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName))),
                    Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())),
                    Global.QueryStringKeys.PageAction + "=" + (int)PageAction.WishListAdd ,
                    Global.QueryStringKeys.ProductVariantQuantity + "=__QUANTITY__"
                };
                // The typed quantity only exists in the browser, so the click script reads the
                // quantity box and swaps the placeholder for the encoded value before navigating.
                // This default target stays in place when the user has no wish lists.
                AddToWishListDnnRadButton.OnClientClicking =
                    "var quantity = document.getElementById('" + QuantityDnnNumericTextBox.ClientID + "').value; window.location.href = '" +
                    Globals.NavigateURL("", parametersDefault) +
                    "'.replace('__QUANTITY__', encodeURIComponent(quantity));";

                // Lists are sorted by name, so the alphabetically first one backs the button
                // itself and the rest become menu items.
                foreach (var wishList in new WishListController().GetWishListsByUser(UserId).OrderBy(list => list.Name).ToList())
                {
                    // index is incremented before the test, so the first list gives 1. Names
                    // longer than 10 characters are cut to 7 characters plus three dots: a
                    // 14-character name shows its first 7 characters followed by "...", while a
                    // 10-character name shows in full.
                    if (++index == 1)
                    {
                        // first item
                        if (!string.IsNullOrEmpty(wishList.Name)) AddToWishListDnnRadButton.Text += " (" + (wishList.Name.Length > 10 ? wishList.Name.Substring(0, 7) + "..." : wishList.Name) + ")";
                        // The first list's link adds its WishListID and replaces the default click
                        // script set above.
                        string[] parametersFirstItem = new string[] {
                            Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(
                            product.ProductID.ToString(),
                            string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName))),
                            Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())),
                            Global.QueryStringKeys.PageAction + "=" + (int)PageAction.WishListAdd ,
                            Global.QueryStringKeys.WishListID + "=" + wishList.WishListID,
                            Global.QueryStringKeys.ProductVariantQuantity + "=__QUANTITY__"
                        };
                        AddToWishListDnnRadButton.OnClientClicking =
                            "var quantity = document.getElementById('" + QuantityDnnNumericTextBox.ClientID + "').value; window.location.href = '" +
                            Globals.NavigateURL("", parametersFirstItem) +
                            "'.replace('__QUANTITY__', encodeURIComponent(quantity));";
                    }
                    else
                    {
                        var wishListItem = new RadMenuItem(Localization.GetString("AddToWishListDnnRadButton.Text", LocalResourceFile) + (wishList.Name.Length > 10 ? " (" + wishList.Name.Substring(0, 7) + "..." : " (" + wishList.Name) + ")");
                        string[] parameters = new string[] {
                            Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(
                            product.ProductID.ToString(),
                            string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName))),
                            Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())),
                            Global.QueryStringKeys.PageAction + "=" + (int)PageAction.WishListAdd ,
                            Global.QueryStringKeys.WishListID + "=" + wishList.WishListID,
                            Global.QueryStringKeys.ProductVariantQuantity + "=__QUANTITY__"
                        };
                        // Menu items use a javascript: URL ending in void(0), so the browser does
                        // not replace the page with the expression's result before the redirect
                        // runs.
                        wishListItem.NavigateUrl =
                            "javascript:var quantity = document.getElementById('" + QuantityDnnNumericTextBox.ClientID + "').value; window.location.href = '" +
                            Globals.NavigateURL("", parameters) +
                            "'.replace('__QUANTITY__', encodeURIComponent(quantity)); void(0);";
                        AddToWishListDnnContextMenu.Items.Add(wishListItem);
                    }
                }
                // A final menu item opens the management page with an empty WishListID parameter.
                AddToWishListDnnContextMenu.Items.Add(new RadMenuItem(Localization.GetString("ManageWishListDnnRadMenuItem.Text", LocalResourceFile), Globals.NavigateURL(manageWishListTabID, "", Global.QueryStringKeys.WishListID + "=")));
            }
            else
            {
                // Without sign-in or a management page, the link carries only the product,
                // variant, action and quantity placeholder, with no wish list id.
                string[] parameters = new string[] {
                    Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(
                        product.ProductID.ToString(),
                        string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName))),
                    Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())),
                    Global.QueryStringKeys.PageAction + "=" + (int)PageAction.WishListAdd ,
                    Global.QueryStringKeys.ProductVariantQuantity + "=__QUANTITY__"
                };
                AddToWishListDnnRadButton.OnClientClicking =
                    "var quantity = document.getElementById('" + QuantityDnnNumericTextBox.ClientID + "').value; window.location.href = '" +
                    Globals.NavigateURL("", parameters) +
                    "'.replace('__QUANTITY__', encodeURIComponent(quantity));";
            }

            // Each flag can only narrow visibility: the control's current state is ANDed with the
            // global configuration switch and the product's own switch. A control hidden by the
            // stock, order or wish list logic therefore stays hidden. This block has to stay last,
            // because any earlier step that set Visible to true would otherwise undo the mask.
            InventoryPanel.Visible = InventoryPanel.Visible && Configuration.ProductDetailInventoryShow && product.ShowInventory;
            SKUPanel.Visible = SKUPanel.Visible && Configuration.ProductDetailSKUShow && product.ShowSKU;
            MSRPLabelControl.Visible = MSRPLabelControl.Visible && Configuration.ProductDetailMSRPShow && product.ShowMSRP;
            MSRPValueLabel.Visible = MSRPValueLabel.Visible && Configuration.ProductDetailMSRPShow && product.ShowMSRP;
            MSRPRecurringLabel.Visible = MSRPRecurringLabel.Visible && Configuration.ProductDetailMSRPShow && product.ShowMSRP;
            SavingsLabelControl.Visible = SavingsLabelControl.Visible && Configuration.ProductDetailSavingsShow && product.ShowSavings;
            SavingsValueLabel.Visible = SavingsValueLabel.Visible && Configuration.ProductDetailSavingsShow && product.ShowSavings;
            // The quantity label and box share the same pair of switches, just as the three MSRP
            // controls and the two savings controls above do.
            OrderQuantityLabelControl.Visible = OrderQuantityLabelControl.Visible && Configuration.ProductDetailQuantityShow  && product.ShowQuantity;
            QuantityDnnNumericTextBox.Visible = QuantityDnnNumericTextBox.Visible && Configuration.ProductDetailQuantityShow  && product.ShowQuantity;
            AddToCartDnnRadButton.Visible = AddToCartDnnRadButton.Visible && Configuration.ProductDetailAddToCartShow  && product.ShowAddToCart;
            BuyNowDnnRadButton.Visible = BuyNowDnnRadButton.Visible && Configuration.ProductDetailBuyNowShow  && product.ShowBuyNow;
            AddToWishListDnnRadButton.Visible = AddToWishListDnnRadButton.Visible && Configuration.ProductDetailAddToWishListShow  && product.ShowAddToWishList;
            UpdateDnnRadButton.Visible = UpdateDnnRadButton.Visible && Configuration.ProductDetailUpdateShow && product.ShowUpdate;

            #endregion
        }

        #endregion

        #endregion
    }
}
