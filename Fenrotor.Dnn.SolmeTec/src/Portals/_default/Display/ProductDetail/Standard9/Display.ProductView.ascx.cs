/*
 * Binds the product detail view for one product and one of its variants. It fills the main and
 * detailed gallery images and their thumbnail lists, the comparison checkbox and the
 * required-products grid with calculated prices. It then sets which order buttons show from
 * inventory and product settings, and wires the wish-list button and menu. Visibility flags are
 * changed step by step and then filtered once more at the end, so the order of the steps decides
 * the final state of each control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard9
{
    public partial class Display
        : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Must be called with both a product and the variant being shown, and after the gallery
        /// lists, the comparison tab id and the wish-list tab id fields are loaded, since it reads
        /// them and does not load them itself.
        /// </summary>
        private void BindProductDetail(Fenrotor.Business.Fenrotor.SolmeTec.Product product, Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant productVariant)
        {
            // Used later to fetch the required variants of the shown variant.
            Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantController productVariantController = new Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantController();
            Fenrotor.Business.Fenrotor.SolmeTec.SalesPromotionController salesPromotionController = new Fenrotor.Business.Fenrotor.SolmeTec.SalesPromotionController();

            //galleries
            DisplayGalleryImage.Visible = false;
            // With no display galleries the main image stays hidden. Otherwise the first gallery
            // becomes the main image.
            if (this.displayGalleries.Count > 0)
            {
                DisplayGalleryImage.Visible = true;
                // The main image points at the gallery image handler with the portal id and the
                // localized media file name, and passes no width.
                DisplayGalleryImage.ImageUrl = "~/Providers/GalleryProvider/HttpImageHandler.ashx?portalID=" + this.PortalId.ToString() + "&mediaFile=" + Fenrotor.Data.Dnn.ContentLocale.GetValue(this.displayGalleries[0].MediaFile);
                DisplayGalleryImage.AlternateText = Fenrotor.Data.Dnn.ContentLocale.GetValue(this.displayGalleries[0].AlternateText);
                DisplayGalleryImage.ToolTip = DisplayGalleryImage.AlternateText;

                // Thumbnails are built only for two or more images; a single image gets no tile
                // list.
                if (this.displayGalleries.Count > 1)
                {
                    DataTable displayTileGalleryListViewDataTable = new DataTable();
                    displayTileGalleryListViewDataTable.Columns.Add("GalleyImageUrl");
                    displayTileGalleryListViewDataTable.Columns.Add("GalleryHyperlinkOnClick");
                    displayTileGalleryListViewDataTable.Columns.Add("GalleryHyperlinkAlternateText");

                    // The loop starts at index 0, so the first image, already shown as the main
                    // image, also gets a tile and can be swapped back in.
                    for (int i = 0; i < this.displayGalleries.Count; i++)
                    {
                        Fenrotor.Business.Fenrotor.SolmeTec.Gallery gallery = this.displayGalleries[i];

                        DataRow newDataRow = displayTileGalleryListViewDataTable.NewRow();
                        // Full-size URL, resolved from "~" to a client path because it is written
                        // into JavaScript, where the server cannot resolve it.
                        string galleryImageUrl = this.ResolveUrl("~/Providers/GalleryProvider/HttpImageHandler.ashx?portalID=" + this.PortalId.ToString() + "&mediaFile=" + Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile));
                        // Tile URL: the configured tile width sets the size, and the media file
                        // name is URL-encoded. It stays app-relative because the bound control
                        // resolves it.
                        newDataRow["GalleyImageUrl"] = "~/Providers/GalleryProvider/HttpImageHandler.ashx?" + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.Width + "=" + Configuration.GalleryProductsTileWidth.ToString() + "&" + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CacheLevel + "=default&" + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PortalID + "=" + this.PortalId.ToString() + "&" + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.MediaFile + "=" + System.Web.HttpUtility.UrlEncode(Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile));
                        // Clicking a tile swaps the main image to the full-size URL. The alternate
                        // text is JavaScript-encoded because it sits inside a single-quoted script
                        // string, and "return false" stops the hyperlink from navigating.
                        newDataRow["GalleryHyperlinkOnClick"] = "swapImageByElementIDAndURL('" + this.DisplayGalleryImage.ClientID + "', '" + galleryImageUrl + "', '" + System.Web.HttpUtility.JavaScriptStringEncode(Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText)) + "'); return false;";
                        newDataRow["GalleryHyperlinkAlternateText"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText);

                        displayTileGalleryListViewDataTable.Rows.Add(newDataRow);
                    }

                    this.DisplayTileGalleryListView.DataSource = displayTileGalleryListViewDataTable;
                    this.DisplayTileGalleryListView.DataBind();
                }
            }

            // The detailed image starts as a transparent pixel. Its real source is only set in the
            // browser when the main image is clicked.
            this.DetailedGalleryImage.ImageUrl = "~/DesktopModules/SolmeTec/Images/transparent-pixel.gif";
            // Same thumbnail build as for the display galleries, but the tiles swap the detailed
            // image instead of the main one.
            if (this.detailedGalleries.Count > 0)
            {
                if (this.detailedGalleries.Count > 1)
                {
                    DataTable detailedTileGalleryListViewDataTable = new DataTable();
                    detailedTileGalleryListViewDataTable.Columns.Add("GalleyImageUrl");
                    detailedTileGalleryListViewDataTable.Columns.Add("GalleryHyperlinkOnClick");
                    detailedTileGalleryListViewDataTable.Columns.Add("GalleryHyperlinkAlternateText");

                    for (int i = 0; i < this.detailedGalleries.Count; i++)
                    {
                        Fenrotor.Business.Fenrotor.SolmeTec.Gallery gallery = this.detailedGalleries[i];

                        DataRow newDataRow = detailedTileGalleryListViewDataTable.NewRow();
                        string galleryImageUrl = this.ResolveUrl("~/Providers/GalleryProvider/HttpImageHandler.ashx?portalID=" + this.PortalId.ToString() + "&mediaFile=" + Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile));
                        newDataRow["GalleyImageUrl"] = "~/Providers/GalleryProvider/HttpImageHandler.ashx?" + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.Width + "=" + Configuration.GalleryProductsTileWidth.ToString() + "&" + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CacheLevel + "=default&" + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PortalID + "=" + this.PortalId.ToString() + "&" + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.MediaFile + "=" + System.Web.HttpUtility.UrlEncode(Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile));
                        newDataRow["GalleryHyperlinkOnClick"] = "swapImageByElementIDAndURL('" + this.DetailedGalleryImage.ClientID + "', '" + galleryImageUrl + "', '" + System.Web.HttpUtility.JavaScriptStringEncode(Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText)) + "'); return false;";
                        newDataRow["GalleryHyperlinkAlternateText"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText);

                        detailedTileGalleryListViewDataTable.Rows.Add(newDataRow);
                    }

                    this.DetailedTileGalleryListView.DataSource = detailedTileGalleryListViewDataTable;
                    this.DetailedTileGalleryListView.DataBind();
                }

                // Clicking the main image loads the first detailed gallery into the detailed
                // image. This depends on at least one detailed gallery existing, which the
                // enclosing check ensures.
                this.DisplayGalleryImage.Attributes["onclick"] = "javascript:swapImageByElementIDAndURL('" + this.DetailedGalleryImage.ClientID + "', '" + this.ResolveUrl("~/Providers/GalleryProvider/HttpImageHandler.ashx?portalID=" + this.PortalId.ToString() + "&mediaFile=" + Fenrotor.Data.Dnn.ContentLocale.GetValue(this.detailedGalleries[0].MediaFile)) + "'); return false;";

                // Chrome and Safari user agents both get a 30em limit. Any other or a null user
                // agent gets 100%. Since both branches set the same value, it does not matter that
                // Chrome user agents also contain "Safari".
                if (this.Request.UserAgent != null && this.Request.UserAgent.Contains("Chrome"))
                {
                    this.DisplayGalleryImage.Style["max-width"] = "30em";
                }
                else if (this.Request.UserAgent != null && this.Request.UserAgent.Contains("Safari"))
                {
                    this.DisplayGalleryImage.Style["max-width"] = "30em";
                }
                else
                {
                    this.DisplayGalleryImage.Style["max-width"] = "100%";
                }

                this.DetailedGalleryImage.AlternateText = Fenrotor.Data.Dnn.ContentLocale.GetValue(this.detailedGalleries[0].AlternateText);
                this.DetailedGalleryImage.ToolTip = this.DetailedGalleryImage.AlternateText;
                // If the detailed image fails to load in the browser, it falls back to the
                // transparent pixel.
                this.DetailedGalleryImage.Attributes["onerror"] = "javascript:this.src='" + this.ResolveUrl("~/DesktopModules/SolmeTec/Images/transparent-pixel.gif") + "'";
            }

            // The comparison panel is shown only when comparison is on in the configuration, a
            // comparison tab id is set (not 0), and the variant allows comparison.
            if (!Configuration.ProductComparisonActive || this.productComparisonTabID == 0 || !productVariant.AllowProductComparison)
            {
                this.ProductComparisonPanel.Visible = false;
            }
            else
            {
                this.ProductComparisonPanel.Visible = true;
                // The session key has the portal id appended, so each portal keeps its own
                // comparison list.
                List<int> productComparisonList = (List<int>)this.SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.ProductComparisonList + this.PortalId.ToString());
                // A missing list (null) counts as not compared, so the box stays unchecked.
                this.ProductComparisonCheckBox.Checked = productComparisonList != null && productComparisonList.Contains(productVariant.ProductVariantID);
                // Checking the box calls the page script with the variant id. Unchecking it only
                // hides the notification.
                this.ProductComparisonCheckBox.Attributes["onclick"] = "javascript:if(this.checked) { DisplayNotification('" + productVariant.ProductVariantID.ToString() + "'); } else { HideNotification(); }";
                this.ProductComparisonHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(this.productComparisonTabID, string.Empty);
            }

            this.ManageMarkup(product, productVariant);

            //required products
            Fenrotor.Business.Fenrotor.SolmeTec.ProductController productController = new Fenrotor.Business.Fenrotor.SolmeTec.ProductController();

            // Hidden by default and shown only when at least one active, published required
            // variant exists.
            this.RequiredProductPanel.Visible = false;
            // Turned into a list because it is walked twice: once for the price grid and again for
            // the inventory check on the buttons.
            List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant> requiredProductVariants = productVariantController.GetActivePublishedRequiredProductVariantsByProductVariant(productVariant.ProductVariantID).ToList();

            if (requiredProductVariants.Count > 0)
            {
                this.RequiredProductPanel.Visible = true;
                DataTable requiredProductGridViewDataTable = new DataTable();
                requiredProductGridViewDataTable.Columns.Add("ProductVariantName");
                requiredProductGridViewDataTable.Columns.Add("ProductVariantPrice");

                foreach (Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant requiredProductVariant in requiredProductVariants)
                {
                    // Runs for each required variant, at its default quantity, before its price
                    // fields are read below. It passes no part, no dates and no form XML.
                    Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.CalculateProduct(requiredProductVariant, default(Fenrotor.Business.Fenrotor.SolmeTec.ProductPart), requiredProductVariant.DefaultQuantity, default(DateTime?), default(DateTime?), default(System.Xml.Linq.XElement), this.UserInfo, this.Request.UserHostAddress, this.PortalId);//for promotions
                    Fenrotor.Business.Fenrotor.SolmeTec.Product relatedProduct = productController.GetProduct(requiredProductVariant.ProductID);

                    // Only in price display mode 2 is tax estimated for the variant. The same mode
                    // decides below whether the price is formatted with its taxed value.
                    if (Configuration.GeneralPriceDisplayMode == 2)
                    {
                        Fenrotor.Business.Fenrotor.SolmeTec.TaxClassController taxClassController = new Fenrotor.Business.Fenrotor.SolmeTec.TaxClassController();
                        taxClassController.EstimateProductTax(relatedProduct, requiredProductVariant, default(DateTime?), default(DateTime?), default(System.Xml.Linq.XElement), this.PortalId, Fenrotor.Business.Fenrotor.SolmeTec.Global.GetDefaultCountry(this.PortalId).IsoAlpha2Code, this.UserInfo, Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderOriginType.Web);
                    }

                    DataRow newDataRow = requiredProductGridViewDataTable.NewRow();
                    // The product name plus the variant name, e.g. product "Shirt" and variant
                    // "Red" give "Shirt - Red". An empty variant name gives just "Shirt".
                    newDataRow["ProductVariantName"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(relatedProduct.Name) + (string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(requiredProductVariant.Name)) ? string.Empty : " - " + Fenrotor.Data.Dnn.ContentLocale.GetValue(requiredProductVariant.Name));
                    // A promotion price, when present, is shown instead of the regular price.
                    if (requiredProductVariant.PromotionPrice.HasValue)
                    {
                        newDataRow["ProductVariantPrice"] = Configuration.GeneralPriceDisplayMode == 2 ? Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, requiredProductVariant.PromotionPrice, requiredProductVariant.PromotionPriceWithTax) : Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, requiredProductVariant.PromotionPrice);
                    }
                    else
                    {
                        newDataRow["ProductVariantPrice"] = Configuration.GeneralPriceDisplayMode == 2 ? Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, requiredProductVariant.Price, requiredProductVariant.PriceWithTax) : Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, requiredProductVariant.Price);
                    }

                    requiredProductGridViewDataTable.Rows.Add(newDataRow);
                }

                this.RequiredProductGridView.DataSource = requiredProductGridViewDataTable;
                this.RequiredProductGridView.DataBind();
            }

            //more buttons
            int quantity = productVariant.DefaultQuantity;

            // When inventory is not tracked (null) or the variant keeps selling when stock runs
            // out, the buttons show and no upper limit is put on the quantity.
            if (!productVariant.Inventory.HasValue || productVariant.InventoryEmptyBehavior == (int)Fenrotor.Business.Fenrotor.SolmeTec.ProductInventoryEmptyBehaviorType.ContinueSelling)
            {
                this.AddToCartDnnRadButton.Visible = true;
                this.BuyNowDnnRadButton.Visible = true;
                this.SoldOutLabel.Visible = false;
            }
            else if (productVariant.Inventory.HasValue && productVariant.Inventory.Value >= quantity)
            {
                this.AddToCartDnnRadButton.Visible = true;
                this.BuyNowDnnRadButton.Visible = true;
                this.SoldOutLabel.Visible = false;
                this.QuantityRangeValidator.MaximumValue = productVariant.Inventory.Value.ToString();
            }
            else
            {
                this.AddToCartDnnRadButton.Visible = false;
                this.BuyNowDnnRadButton.Visible = false;
                this.SoldOutLabel.Visible = true;
            }

            // A single required variant whose tracked stock is below its own default quantity
            // marks the whole product as sold out. Only the stock count is compared here. The loop
            // stops at the first such variant.
            foreach (Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant requiredProductVariant in requiredProductVariants)
            {
                quantity = requiredProductVariant.DefaultQuantity;

                if (requiredProductVariant.Inventory.HasValue && requiredProductVariant.Inventory.Value < quantity)
                {
                    this.AddToCartDnnRadButton.Visible = false;
                    this.BuyNowDnnRadButton.Visible = false;
                    this.SoldOutLabel.Visible = true;
                    // Setting the maximum equal to the minimum leaves only the minimum quantity as
                    // a valid value.
                    this.QuantityRangeValidator.MaximumValue = this.QuantityRangeValidator.MinimumValue;
                    break;
                }
            }

            // Products not ordered online lose the quantity entry and both order buttons, whatever
            // the inventory checks decided.
            if (!product.AllowInternetOrder)
            {
                this.OrderQuantityLabelControl.Visible = false;
                this.QuantityDnnNumericTextBox.Visible = false;
                this.AddToCartDnnRadButton.Visible = false;
                this.BuyNowDnnRadButton.Visible = false;
            }

            // Reads the quantity box's visibility as set so far, before the configuration filter
            // at the end. So only a hide from the steps above counts here.
            if (!this.QuantityDnnNumericTextBox.Visible && new Fenrotor.Business.Fenrotor.SolmeTec.Code(productVariant.DynamicFormCode).Type == Fenrotor.Business.Fenrotor.SolmeTec.CodeType.GiftCertificate)
            {
                this.UpdateDnnRadButton.Visible = false;
            }

            this.LoadScripts();

            //wish list
            this.AddToWishListDnnRadButton.Visible = manageWishListTabID > 0;
            // The text is reloaded from resources each time, so the wish-list name added below
            // starts from a fresh label.
            this.AddToWishListDnnRadButton.Text = DotNetNuke.Services.Localization.Localization.GetString("AddToWishListDnnRadButton.Text", base.LocalResourceFile);
            // The wish-list menu is built only when a manage tab exists and the user is signed in.
            // Otherwise the else branch wires a click with no wish-list id.
            if (manageWishListTabID > 0 && this.Request.IsAuthenticated)
            {
                // Counts the user's lists in name order. The first list becomes the button's
                // target and the rest become menu entries.
                int wishListIndex = 0;
                this.AddToWishListDnnContextMenu.Items.Clear();

                // Used as-is only when the user has no wish lists. Then the click URL carries no
                // wish-list id.
                string[] defaultParameters = new string[]
                {
                    Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), !string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName) : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name))),
                    Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())),
                    Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction + "=" + ((int)Fenrotor.Business.Fenrotor.SolmeTec.PageActionType.AddProductVariantToWishList).ToString(),
                    Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity + "={{QuantityDnnNumericTextBox}}"
                };

                // The "{{QuantityDnnNumericTextBox}}" placeholder in the URL is replaced in the
                // browser with the current value of the quantity box before the request starts.
                this.AddToWishListDnnRadButton.OnClientClicking = "function(sender, args) { var quantityTextBox = $find('" + this.QuantityDnnNumericTextBox.ClientID + "'); var url = '" + DotNetNuke.Common.Globals.NavigateURL(string.Empty, defaultParameters) + "'; RadAjaxManager_OnRequestStart(url.replace('{{QuantityDnnNumericTextBox}}', quantityTextBox.get_value())); }";

                foreach (Fenrotor.Business.Fenrotor.SolmeTec.WishList wishList in
                        new Fenrotor.Business.Fenrotor.SolmeTec.WishListController().GetWishListsByUser
                        (
                            this.UserId
                        ).OrderBy(item => item.Name).ToList()
                    )
                {
                    wishListIndex++;

                    // The first list's click replaces the default one set above, so a user with
                    // lists adds to the first list by name.
                    if (wishListIndex == 1)
                    {
                        if (!string.IsNullOrEmpty(wishList.Name))
                        {
                            // Names longer than 10 characters are cut to 7 plus "...", e.g.
                            // "Birthday Gifts" becomes "Birthda...". Names of 10 or fewer
                            // characters are shown whole.
                            this.AddToWishListDnnRadButton.Text += " (" + (wishList.Name.Length > 10 ? wishList.Name.Substring(0, 7) + "..." : wishList.Name) + ")";
                        }

                        string[] parameters = new string[]
                        {
                            Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), !string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName) : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name))),
                            Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())),
                            Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction + "=" + ((int)Fenrotor.Business.Fenrotor.SolmeTec.PageActionType.AddProductVariantToWishList).ToString(),
                            Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.WishListID + "=" + wishList.WishListID.ToString(),
                            Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity + "={{QuantityDnnNumericTextBox}}"
                        };

                        this.AddToWishListDnnRadButton.OnClientClicking = "function(sender, args) { var quantityTextBox = $find('" + this.QuantityDnnNumericTextBox.ClientID + "'); var url = '" + DotNetNuke.Common.Globals.NavigateURL(string.Empty, parameters) + "'; RadAjaxManager_OnRequestStart(url.replace('{{QuantityDnnNumericTextBox}}', quantityTextBox.get_value())); }";
                    }
                    else
                    {
                        string[] parameters = new string[]
                        {
                            Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), !string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName) : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name))),
                            Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())),
                            Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction + "=" + ((int)Fenrotor.Business.Fenrotor.SolmeTec.PageActionType.AddProductVariantToWishList).ToString(),
                            Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.WishListID + "=" + wishList.WishListID.ToString(),
                            Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity + "={{QuantityDnnNumericTextBox}}"
                        };

                        // Later lists become context menu entries, labelled with the localized
                        // copy text and the same shortened name.
                        Telerik.Web.UI.RadMenuItem newRadMenu = new Telerik.Web.UI.RadMenuItem(DotNetNuke.Services.Localization.Localization.GetString("Copy.Text", base.LocalResourceFile) + " (" + (wishList.Name.Length > 10 ? wishList.Name.Substring(0, 7) + "..." : wishList.Name) + ")");
                        // A "javascript:" URL with "void(0)" keeps the menu entry from navigating
                        // and only starts the request with the quantity filled in.
                        newRadMenu.NavigateUrl = "javascript:var quantityTextBox = $find('" + this.QuantityDnnNumericTextBox.ClientID + "'); var url = '" + DotNetNuke.Common.Globals.NavigateURL(string.Empty, parameters) + "'; RadAjaxManager_OnRequestStart(url.replace('{{QuantityDnnNumericTextBox}}', quantityTextBox.get_value())); void(0);";
                        this.AddToWishListDnnContextMenu.Items.Add(newRadMenu);
                    }
                }

                // A last menu entry always links to the wish-list management tab, passing a
                // wish-list id of -1.
                this.AddToWishListDnnContextMenu.Items.Add(new Telerik.Web.UI.RadMenuItem(DotNetNuke.Services.Localization.Localization.GetString("ManageTitle.Text", base.LocalResourceFile), DotNetNuke.Common.Globals.NavigateURL(manageWishListTabID, string.Empty, Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.WishListID + "=-1")));
            }
            else
            {
                string[] parameters = new string[]
                {
                    Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), !string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName) : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name))),
                    Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())),
                    Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction + "=" + ((int)Fenrotor.Business.Fenrotor.SolmeTec.PageActionType.AddProductVariantToWishList).ToString(),
                    Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity + "={{QuantityDnnNumericTextBox}}"
                };

                // Here the button visibility was already set by the tab id check, so this click
                // script only takes effect when a manage tab exists but the user is not signed in.
                this.AddToWishListDnnRadButton.OnClientClicking = "function(sender, args) { var quantityTextBox = $find('" + this.QuantityDnnNumericTextBox.ClientID + "'); var url = '" + DotNetNuke.Common.Globals.NavigateURL(string.Empty, parameters) + "'; RadAjaxManager_OnRequestStart(url.replace('{{QuantityDnnNumericTextBox}}', quantityTextBox.get_value())); }";
            }

            // Final filter: each control stays visible only if it was still visible after the
            // steps above and both the product's flag and the configuration flag allow it. This
            // pass can only hide controls, so it has to run last; moving earlier steps after it
            // could show controls the settings turn off.
            this.InventoryPanel.Visible = this.InventoryPanel.Visible && product.ShowInventory && Configuration.ProductDetailInventoryShow;
            this.SKUPanel.Visible = this.SKUPanel.Visible && product.ShowSKU && Configuration.ProductDetailSKUShow;
            this.MSRPLabelControl.Visible = this.MSRPLabelControl.Visible && product.ShowMSRP && Configuration.ProductDetailMSRPShow;
            this.MSRPValueLabel.Visible = this.MSRPValueLabel.Visible && product.ShowMSRP && Configuration.ProductDetailMSRPShow;
            this.MSRPRecurringLabel.Visible = this.MSRPRecurringLabel.Visible && product.ShowMSRP && Configuration.ProductDetailMSRPShow;
            this.SavingsLabelControl.Visible = this.SavingsLabelControl.Visible && product.ShowSavings && Configuration.ProductDetailSavingsShow;
            this.SavingsValueLabel.Visible = this.SavingsValueLabel.Visible && product.ShowSavings && Configuration.ProductDetailSavingsShow;
            this.OrderQuantityLabelControl.Visible = this.OrderQuantityLabelControl.Visible && product.ShowQuantity && Configuration.ProductDetailQuantityShow;
            this.QuantityDnnNumericTextBox.Visible = this.QuantityDnnNumericTextBox.Visible && product.ShowQuantity && Configuration.ProductDetailQuantityShow;
            this.AddToCartDnnRadButton.Visible = this.AddToCartDnnRadButton.Visible && product.ShowAddToCart && Configuration.ProductDetailAddToCartShow;
            this.BuyNowDnnRadButton.Visible = this.BuyNowDnnRadButton.Visible && product.ShowBuyNow && Configuration.ProductDetailBuyNowShow;
            this.AddToWishListDnnRadButton.Visible = this.AddToWishListDnnRadButton.Visible && product.ShowAddToWishList && Configuration.ProductDetailAddToWishListShow;
            this.UpdateDnnRadButton.Visible = this.UpdateDnnRadButton.Visible && product.ShowUpdate && Configuration.ProductDetailUpdateShow;
        }
    }
}
