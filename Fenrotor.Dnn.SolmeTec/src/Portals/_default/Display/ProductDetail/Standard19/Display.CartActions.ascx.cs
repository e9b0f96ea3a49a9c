/*
 * Adds the displayed product variant and its chosen parts to the cart, sends the shopper on to the
 * cart or checkout page, saves the variant to a wish list, and reads part settings from the query
 * string. The add-to-cart and buy-now handlers run the same steps in order: validate the page,
 * collect the dynamic form into one XML element, convert the booking dates to UTC, add the
 * variant, then add each selected part under the variant's top-level order detail.
 * GetProductComponentModels reads the posted part controls and, as a side effect, writes each
 * part's Quantity, which the handlers then scale by the main quantity. Each of the three query
 * string properties splits one pipe-separated value into a list.
 */
using System;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn.SolmeTec.Models.WebForms;
using Fenrotor.Web.UI.DynamicControls;
using System.Xml.Linq;
using Fenrotor.Dnn.SolmeTec;
using Fenrotor.Web.UI.WebControls;
using PortalSettings = DotNetNuke.Entities.Portals.PortalSettings;
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;
using System.Linq;
using System.Web.UI.HtmlControls;
using DotNetNuke.Services.Exceptions;
using System.Web.UI;
using Telerik.Web.UI;
using Fenrotor.Globalization;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard19
{
    /// <summary>
    /// The detail display module for the standard product variant detail page.
    /// </summary>
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Event Handlers

        #region AddToCartLinkButton_Click Method

        /// <summary>
        /// The event handler to evoke when the user clicks the AddToCartLinkButton.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The object that contains the event data.</param>
        protected void AddToCartLinkButton_Click(object sender, EventArgs e)
        {
            // When any validator on the page fails, nothing is added and the page simply
            // re-renders with its validation messages.
            if (Page.IsValid)
            {
                // Both dynamic form containers write into this one "dynamicform" root, so the cart
                // line gets a single XML document holding every answer.
                XElement dynamicForm = new XElement("dynamicform");

                // Map the path of the uploaded files root folder.
                string uploadPath = Request.MapPath(
                    Global.FilePaths.ModuleFolder)
                    + Global.FilePaths.UploadFilesURL + PortalId.ToString() + @"\";

                // The upload path is the mapped module folder plus the upload URL plus the portal
                // ID and a trailing backslash, so uploaded files land in a per-portal subfolder.
                DynamicForm.CollectDynamicFormResult(DynamicFormListView, dynamicForm, true, uploadPath);
                DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, dynamicForm, true, uploadPath);

                // Parse value.
                int quantity = (int)QuantityDnnNumericTextBox.Value.Value;

                // Booking dates are picked in the portal's time zone and stored as UTC; with a
                // portal at UTC+2, a 10:00 pick becomes 08:00 UTC, and an empty picker gives null.
                DateTime? productBookingStartDateTime = BookingStartDateDnnDateTimePicker.SelectedDate.HasValue ? 
                 TimeZoneInfo.ConvertTimeToUtc(BookingStartDateDnnDateTimePicker.SelectedDate.Value, PortalSettings.TimeZone)
                : (DateTime?)null;

                DateTime? productBookingStopDateTime = BookingStopDateDnnDateTimePicker.SelectedDate.HasValue ? 
            TimeZoneInfo.ConvertTimeToUtc(BookingStopDateDnnDateTimePicker.SelectedDate.Value, PortalSettings.TimeZone)
                : (DateTime?)null;

                // AddProductToCart returns a set of order details; the one with no parent detail
                // is the variant's own line, which later becomes the parent of every part line, or
                // null if no such line comes back.
                SalesOrderDetail parentOrderDetail = CartController.Instance.AddProductToCart(
                    PortalId, variant, null, quantity, productBookingStartDateTime, productBookingStopDateTime, dynamicForm, UserInfo,
                    Request.UserHostAddress, null).Where(sod => !sod.ParentSalesOrderDetailID.HasValue).FirstOrDefault();

                // Only parts that are selected and have a quantity above zero are added; a part
                // quantity of 2 with a main quantity of 3 adds 6 units of that part's variant.
                foreach (ProductPart productPart in GetProductComponentModels().SelectMany(pcm => pcm.ProductPartModels).Where(ppm => ppm.Selected && ppm.Quantity > 0).Select(ppm => ppm.ProductPart))
                        {
                            CartController.Instance.AddProductToCart(PortalId, productPart.ProductVariant, productPart, productPart.Quantity * quantity, null, null, null, UserInfo, Request.UserHostAddress,
                                parentOrderDetail);
                        }

                // With in-place adding turned on, the postback finishes on this page instead of
                // leaving it.
                if (!Configuration.ProductDetailAddToCartInPlace)
                {
                    // The redirect ends after the rest of the page lifecycle, because it passes
                    // false for endResponse and so does not abort the thread.
                    RedirectToCartPage();
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the component and part models from the posted controls, grouping parts under
        /// one model per component ID, and sets each part's Quantity from its numeric box or its
        /// default.
        /// </summary>
        private List<ProductComponentModel> GetProductComponentModels()
        {
            List<ProductComponentModel> productComponentModels = new List<ProductComponentModel>();

            // Every checkbox and numeric box under the component list view is gathered once up
            // front, then matched to parts by control ID.
            List<CheckBox> checkboxes = new List<CheckBox>();
            List<DotNetNuke.Web.UI.WebControls.DnnNumericTextBox> numeberTextboxes = new List<DotNetNuke.Web.UI.WebControls.DnnNumericTextBox>();
            Util.FindControlsRecursiveByMatchingType(checkboxes, ProductComponentListView);
            Util.FindControlsRecursiveByMatchingType(numeberTextboxes, ProductComponentListView);

            // Parts marked deleted are skipped, and only components returned as active are
            // considered.
            foreach (ProductPart productPart in variant.ActiveProductComponents.SelectMany(pc => pc.ProductParts.Where(pp => !pp.Deleted)))
            {
                // Fixed-content parts need no checkbox: they are always included, and their
                // selection comes from the part itself, not from user input.
                if (productPart.ProductComponent.ComponentType == (int)ProductComponentType.FixedContent)
                {
                    // The same component model is reused for every part of the component, so parts
                    // group under it rather than creating duplicate component entries.
                    ProductComponentModel productComponentModel = productComponentModels.Where(cct => cct.ProductComponent.ProductComponentID == productPart.ProductComponent.ProductComponentID).FirstOrDefault();
                    if (productComponentModel == null)
                    {
                        productComponentModel = new ProductComponentModel().MapProductComponent(productPart.ProductComponent);
                        productComponentModels.Add(productComponentModel);
                    }

                    ProductPartModel productPartModel = new ProductPartModel().MapProductPart(productPart);
                    productPartModel.Selected = productPart.Selected;
                    productComponentModel.ProductPartModels.Add(productPartModel);
                }
                else
                {
                    // Control IDs take the form "componentId_partId"; component 5 with part 12
                    // matches the control "5_12". Optional parts with no matching checkbox are
                    // left out of the result.
                    CheckBox checkBox = checkboxes.Where(ccu => ccu.ID == productPart.ProductComponent.ProductComponentID + "_" + productPart.ProductPartID).FirstOrDefault();
                    if (checkBox != null)
                    {
                        ProductComponentModel productComponentModel = productComponentModels.Where(ccv => ccv.ProductComponent.ProductComponentID == productPart.ProductComponent.ProductComponentID).FirstOrDefault();
                        if (productComponentModel == null)
                        {
                            productComponentModel = new ProductComponentModel().MapProductComponent(productPart.ProductComponent);
                            productComponentModels.Add(productComponentModel);
                        }

                        ProductPartModel productPartModel = new ProductPartModel().MapProductPart(productPart);
                        // For optional parts, the posted checkbox state decides whether the part
                        // is selected.
                        productPartModel.Selected = checkBox.Checked;
                        productComponentModel.ProductPartModels.Add(productPartModel);

                    }
                }

                // This quantity lookup runs for every part, including fixed-content parts and
                // parts without a checkbox, and it changes the part entity itself.
                var dnnNumericTextBox = numeberTextboxes.Where(ccw => ccw.ID == productPart.ProductComponent.ProductComponentID + "_" + productPart.ProductPartID).FirstOrDefault();
                if (dnnNumericTextBox != null)
                {
                    productPart.Quantity = (int)dnnNumericTextBox.Value.Value;
                }
                else
                {
                    // Without a numeric box for the part, its quantity falls back to
                    // DefaultQuantity.
                    productPart.Quantity = productPart.DefaultQuantity;
                }
            }

            return productComponentModels;
        }

        #region RedirectToCartPage Method

        /// <summary>
        /// Redirects the user to the cart page.
        /// </summary>
        private void RedirectToCartPage()
        {
            // Getting Cart Page Tab ID.
            int cartTabID = Global.GetLocalizedDefaultModuleTabID(PortalId,
                Global.ModuleDefinitionNames.Cart, true);

            // Getting the url of the Cart page.
            string CartPageURL = Globals.NavigateURL(cartTabID);

            // Redirecting.
            Response.Redirect(CartPageURL, false);
        }

        #endregion

        #region SaveToWishList Method

        /// <summary>
        /// Save the product variant to the given wish list.
        /// </summary>
        /// <param name="wishListID">The primary key of the wish list, or null to use the user's default wishlist.</param>
        /// <param name="quantity">The quantity to increment on the wish list.</param>
        /// <returns>The primary key of the wish list.</returns>
        private int SaveToWishList(int? wishListID, int quantity)
        {
            // Construct the controller.
            WishListController wishListController = new WishListController();

            // Attempt to get the wish list.
            global::Fenrotor.Business.Fenrotor.SolmeTec.WishList wishList = null;
            // An explicit wish list ID is used as given, with no lookup by user.
            if (wishListID.HasValue)
            {
                wishList = wishListController.GetWishList(wishListID.Value);
            }
            else
            {
                // Without an ID, the user's first wish list is used, and a default one is created
                // and inserted only when the user has none.
                wishList = wishListController.GetFirstWishListByUser(UserId);

                if (wishList == null)
                {
                    // Construct the wish list.
                    wishList = new global::Fenrotor.Business.Fenrotor.SolmeTec.WishList();
                    wishList.PortalID = PortalId;
                    wishList.UserID = UserId;
                    wishList.CreateDate = System.DateTime.UtcNow;
                    wishList.UpdateDate = System.DateTime.UtcNow;
                    // The new list is named with the localized default message from the shared
                    // resource file.
                    wishList.Name = Localization.GetString(
                        Global.LocalizedStrings.Message_Default,
                        Global.FilePaths.LocalSharedResourceFile);
                    wishList.EventDate = null;
                    wishList.WishListGUID = System.Guid.NewGuid();
                    wishList.WishListType = (int)WishListType.WishList;

                    // Get and set the default country.
                    Country defaultCountry = Global.GetDefaultCountry(PortalId);
                    if (defaultCountry != null)
                    {
                        wishList.ShippingCountryCode = defaultCountry.IsoAlpha2Code;
                    }
                    else
                    {
                        // When no default country is configured for the portal, shipping falls
                        // back to the ISO alpha-2 code "US".
                        wishList.ShippingCountryCode = "US";
                    }

                    // Get the subdivisions for the country and attempt to set
                    // the initial value to the first subdivision.
                    IEnumerable<Subdivision> subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(
                        wishList.ShippingCountryCode);

                    // The first active subdivision of that country becomes the initial shipping
                    // subdivision; a country with none leaves it unset.
                    if (subdivisions.FirstOrDefault() != null)
                    {
                        wishList.ShippingSubdivisionCode =
                            subdivisions.First().IsoCode;
                    }

                    // Save the wish list.
                    wishListController.Insert(wishList);
                }
            }

            WishListDetailController wishListDetailController = new WishListDetailController();

            // See if a detail already exists.
            WishListDetail wishListDetail = wishListDetailController.GetMatchingWishListDetail(
                wishList.WishListID, variant.ProductVariantID);
            // One detail row is kept per wish list and variant: a new row starts at the given
            // quantity, and a match is incremented instead.
            if (wishListDetail == null)
            {
                wishListDetail = new WishListDetail();
                wishListDetail.CreateDate = System.DateTime.UtcNow;
                wishListDetail.DesiredQuantity = quantity;
                wishListDetail.ProductVariantID = variant.ProductVariantID;
                wishListDetail.UpdateDate = System.DateTime.UtcNow;
                wishListDetail.WishListDetailDate = System.DateTime.UtcNow;
                wishListDetail.WishListID = wishList.WishListID;

                wishListDetailController.Insert(wishListDetail);
            }
            else
            {
                // With an existing desired quantity of 2 and a quantity of 3, the row is updated
                // to 5.
                wishListDetail.DesiredQuantity += quantity;
                wishListDetail.UpdateDate = System.DateTime.UtcNow;

                wishListDetailController.Update(wishListDetail);
            }

            // The returned ID is read after any Insert above, so it refers to the list the detail
            // was written to.
            return wishList.WishListID;
        }
        #endregion

        #endregion

        #region Event Handlers
        #region QuoteNowLinkButton_Click Method

        /// <summary>
        /// Controls what occurs when the Quote Now link button is clicked.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The data.</param>
        protected void QuoteNowLinkButton_Click(object sender, EventArgs e)
        {
            // Proceed to checkout.
            BuyNowLinkButton_Click(sender, e);
        }
        #endregion

        #region BuyNowLinkButton_Click Method

        /// <summary>
        /// Controls what occurs when the Buy Now link button is clicked.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The data.</param>
        protected void BuyNowLinkButton_Click(object sender, EventArgs e)
        {
            // Runs the same collection and cart steps as the add-to-cart handler, but always
            // redirects to checkout with no in-place option.
            if (Page.IsValid)
            {
                XElement dynamicForm = new XElement("dynamicform");

                // Map the path of the uploaded files root folder.
                string uploadPath = Request.MapPath(
                    Global.FilePaths.ModuleFolder)
                    + Global.FilePaths.UploadFilesURL + PortalId.ToString() + @"\";

                DynamicForm.CollectDynamicFormResult(DynamicFormListView, dynamicForm, true, uploadPath);
                DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, dynamicForm, true, uploadPath);

                // Parse value.
                int quantity = (int)QuantityDnnNumericTextBox.Value.Value;

                DateTime? productBookingStartDateTime = BookingStartDateDnnDateTimePicker.SelectedDate.HasValue ?
                TimeZoneInfo.ConvertTimeToUtc(BookingStartDateDnnDateTimePicker.SelectedDate.Value, PortalSettings.TimeZone)
                : (DateTime?)null;

                DateTime? productBookingStopDateTime = BookingStopDateDnnDateTimePicker.SelectedDate.HasValue ?
                    TimeZoneInfo.ConvertTimeToUtc(BookingStopDateDnnDateTimePicker.SelectedDate.Value, PortalSettings.TimeZone)
                    : (DateTime?)null;

                SalesOrderDetail parentOrderDetail = CartController.Instance.AddProductToCart(
                    PortalId, variant, null, quantity, productBookingStartDateTime, productBookingStopDateTime, dynamicForm, UserInfo,
                    Request.UserHostAddress, null).Where(sod => !sod.ParentSalesOrderDetailID.HasValue).FirstOrDefault();

                // Part lines are added under the variant's top-level detail, with each part's
                // quantity multiplied by the main quantity.
                foreach (ProductPart productPart in GetProductComponentModels().SelectMany(pcm => pcm.ProductPartModels).Where(ppm => ppm.Selected && ppm.Quantity > 0).Select(ppm => ppm.ProductPart))
                {
                    CartController.Instance.AddProductToCart(PortalId, productPart.ProductVariant, productPart, productPart.Quantity * quantity, null, null, null, UserInfo, Request.UserHostAddress,
                        parentOrderDetail);
                }

                // Quote-now also reaches this line, because its handler delegates here.
                RedirectToCheckoutPage();
            }
        }
        #endregion

        #region ProductPartIDs Property

        /// <summary>
        /// Gets the list of product part IDs from the query string.
        /// </summary>
        /// <returns>The list of product part IDs.</returns>
        private List<int> ProductPartIDs
        {
            // Builds a new list from the query string on every read, so repeated reads parse the
            // value again.
            get
            {
                List<int> productPartIDs = new List<int>();

                // A missing or empty value yields an empty list.
                if (!String.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductPartIDs]))
                {
                    // Construct IDs.
                    foreach (string productPartIdString in Request.QueryString[Global.QueryStringKeys.ProductPartIDs].Split('|'))
                    {
                        int productPartIdNumber = 0;
                        // An entry that doesn't parse as an integer is dropped, so the list can be
                        // shorter than the number of pipe-separated entries; "4|x|9" gives [4, 9].
                        if (int.TryParse(productPartIdString, out productPartIdNumber))
                        {
                            productPartIDs.Add(productPartIdNumber);
                        }
                    }
                }

                return productPartIDs;
            }
        }
        #endregion

        #region ProductPartQuantities Property

        /// <summary>
        /// Gets the list of product part quantities from the query string.
        /// </summary>
        /// <returns>The list of product part quantities.</returns>
        private List<int?> ProductPartQuantities
        {
            get
            {
                List<int?> productPartQuantities = new List<int?>();

                // Unlike the IDs, each entry here keeps its position: "2|x|5" gives [2, null, 5].
                if (!String.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductPartQuantities]))
                {
                    // Construct quantities.
                    foreach (string productPartQuantityString in Request.QueryString[Global.QueryStringKeys.ProductPartQuantities].Split('|'))
                    {
                        int productPartQuantityNumber = 0;
                        if (int.TryParse(productPartQuantityString, out productPartQuantityNumber))
                        {
                            productPartQuantities.Add(productPartQuantityNumber);
                        }
                        else
                        {
                            productPartQuantities.Add(null);
                        }
                    }
                }

                return productPartQuantities;
            }
        }
        #endregion

        #region ProductPartSelections Property

        /// <summary>
        /// Gets the list of product part selections from the query string.
        /// </summary>
        /// <returns>The list of product part selections.</returns>
        private List<bool?> ProductPartSelections
        {
            get
            {
                List<bool?> productPartSelections = new List<bool?>();

                if (!String.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductPartSelections]))
                {
                    // Construct selections.
                    foreach (string productPartSelectionString in Request.QueryString[Global.QueryStringKeys.ProductPartSelections].Split('|'))
                    {
                        bool productPartSelectionBoolean = false;
                        // bool.TryParse accepts "true" or "false" in any letter case, with
                        // surrounding whitespace allowed; other text is compared with the string
                        // forms of the configured True and False tags.
                        if (bool.TryParse(productPartSelectionString, out productPartSelectionBoolean))
                        {
                            productPartSelections.Add(productPartSelectionBoolean);
                        }
                        else if (productPartSelectionString == Global.Tags.True.ToString())
                        {
                            productPartSelections.Add(true);
                        }
                        else if (productPartSelectionString == Global.Tags.False.ToString())
                        {
                            productPartSelections.Add(false);
                        }
                        else
                        {
                            // An entry matching neither form becomes null, which keeps positions
                            // aligned with the input; "true|maybe" gives [true, null].
                            productPartSelections.Add(null);
                        }
                    }
                }

                return productPartSelections;
            }
        }
        #endregion

        /// <summary>
        /// Redirects the user to the checkout page.
        /// </summary>
        private void RedirectToCheckoutPage()
        {
            // Getting Checkout Page Tab ID.
            int cartTabID = Global.GetLocalizedDefaultModuleTabID(PortalId,
                Global.ModuleDefinitionNames.Checkout, true);

            // Getting the url of the Checkout page.
            string CheckoutPageURL = Globals.NavigateURL(cartTabID);

            // Redirecting.
            Response.Redirect(CheckoutPageURL, false);
        }
        #endregion
    }
}
