/*
 * Adds review display and cart, quote and wish-list actions to the Standard17 product detail
 * control, working on the product and variant fields set elsewhere in the class. Approved reviews
 * go through a DataTable whose column names are localized strings, so the same lookup names a
 * column and fills its cells. Adding to the cart collects the dynamic form answers and booking
 * dates, adds the variant, and then adds each selected component part as a child line under it.
 * Adding to a wish list creates a default list for the user when there is none and merges repeated
 * variants into one detail.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard17
{
    using DotNetNuke.Services.Localization;
    using DotNetNuke.Web.UI.WebControls;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using Fenrotor.Web.UI.DynamicControls;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Does nothing when product is null. Otherwise it rebuilds the review list and sets the
        /// average rating each time it is called.
        /// </summary>
        void BindProductReviews()
        {
            if (product != null)
            {
                ProductReviewController productReviewController = new ProductReviewController();

                using (DataTable approvedTable = new DataTable())
                {
                    // The first column is typed decimal to hold OverallRating, and the others take
                    // strings. DataTable rejects two columns with the same name, so the five
                    // resource values must differ.
                    approvedTable.Columns.Add(Localization.GetString("Liute_0286.Text", Global.FilePaths.ModuleFolder), typeof(decimal));
                    approvedTable.Columns.Add(Localization.GetString("Litu_1038.Text", Global.FilePaths.ModuleFolder));
                    approvedTable.Columns.Add(Localization.GetString("liCh_2006.Text", Global.FilePaths.ModuleFolder));
                    approvedTable.Columns.Add(Localization.GetString("glit_1225.Text", Global.FilePaths.ModuleFolder));
                    approvedTable.Columns.Add(Localization.GetString("Lite_1226.Text", Global.FilePaths.ModuleFolder));

                    // Only approved reviews are kept, and the list is built once because both the
                    // loop and the average below read it.
                    var productReviews = productReviewController.GetProductReviewsByProduct(product.ProductID).Where(x => x.Approved).ToList();

                    foreach (ProductReview productReview in productReviews)
                    {
                        DataRow approvedDataRow = approvedTable.NewRow();

                        approvedDataRow[Localization.GetString("Liute_0286.Text", Global.FilePaths.ModuleFolder)] = productReview.OverallRating;
                        // CreateDate is treated as UTC and shown in the portal's time zone, using
                        // a format string from the resource file.
                        approvedDataRow[Localization.GetString("Litu_1038.Text", Global.FilePaths.ModuleFolder)] = TimeZoneInfo.ConvertTimeFromUtc(productReview.CreateDate, PortalSettings.TimeZone).ToString(Localization.GetString("Litu_0219.Text", Global.FilePaths.ModuleFolder));

                        if (productReview.UserID != null)
                        {
                            DotNetNuke.Entities.Users.UserInfo reviewUser = DotNetNuke.Entities.Users.UserController.GetUserById(PortalId, productReview.UserID.Value);
                            // A registered reviewer is shown by account display name if the
                            // account is still found; otherwise the stored first and last names
                            // are joined by a localized separator.
                            approvedDataRow[Localization.GetString("liCh_2006.Text", Global.FilePaths.ModuleFolder)] = reviewUser != null ? reviewUser.DisplayName : productReview.FirstName + Localization.GetString("Litu_1085.Text", Global.FilePaths.ModuleFolder) + productReview.LastName;
                        }
                        else
                        {
                            approvedDataRow[Localization.GetString("liCh_2006.Text", Global.FilePaths.ModuleFolder)] = productReview.FirstName + Localization.GetString("Litu_1085.Text", Global.FilePaths.ModuleFolder) + productReview.LastName;
                        }

                        approvedDataRow[Localization.GetString("glit_1225.Text", Global.FilePaths.ModuleFolder)] = Fenrotor.Data.Dnn.ContentLocale.GetValue(productReview.Title);
                        // The comment is HTML-encoded first, so only the inserted breaks become
                        // markup. Each \r and each \n becomes its own break, so "a\r\nb" gives
                        // "a<br /><br />b".
                        approvedDataRow[Localization.GetString("Lite_1226.Text", Global.FilePaths.ModuleFolder)] = System.Web.HttpUtility.HtmlEncode(Fenrotor.Data.Dnn.ContentLocale.GetValue(productReview.Comment)).Replace("\r", "<br />").Replace("\n", "<br />");

                        approvedTable.Rows.Add(approvedDataRow);
                    }

                    ProductReviewListView.DataSource = approvedTable;
                    ProductReviewListView.DataBind();

                    if (productReviews.Count() > 0)
                    {
                        // Math.Round uses round-half-to-even, so ratings 4 and 5 (average 4.5)
                        // give 4, while ratings 3 and 4 (average 3.5) give 4.
                        ProductReviewAverageOverallRatingDnnRating.Value = (int)System.Math.Round(productReviews.Select(x => x.OverallRating).Average());
                    }
                    else
                    {
                        // With no approved reviews the rating shows zero rather than being left at
                        // its previous value.
                        ProductReviewAverageOverallRatingDnnRating.Value = 0;
                    }
                }
            }
        }

        protected void AddToQuoteLinkButton_Click(object sender, EventArgs e)
        {
            // A quote runs exactly the same path as adding to the cart.
            AddToCartLinkButton_Click(sender, e);
        }

        protected void AddToCartLinkButton_Click(object sender, EventArgs e)
        {
            // When validation fails, nothing is added and no redirect happens.
            if (Page.IsValid)
            {
                var additionalDataElement = new System.Xml.Linq.XElement("AdditionalData");

                string formTemplateFile = Request.MapPath(Global.FilePaths.ModuleFolder) + Global.FilePaths.FormsFolder + PortalId + Global.FilePaths.FormTemplateFile;

                DynamicForm.CollectDynamicFormResult(DynamicFormListView, additionalDataElement, true, formTemplateFile);
                // Both containers are read into one AdditionalData element, because the form lives
                // in whichever container Page_Init-style setup filled for its code type.
                DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, additionalDataElement, true, formTemplateFile);

                int quantity = (int)QuantityDnnNumericTextBox.Value.Value;

                // Picked booking dates are in the portal's time zone and stored as UTC; an
                // unpicked date stays null.
                DateTime? bookingStartDateTime = (BookingStartDateDnnDateTimePicker.SelectedDate == null) ? null : (DateTime?)TimeZoneInfo.ConvertTimeToUtc(BookingStartDateDnnDateTimePicker.SelectedDate.Value, PortalSettings.TimeZone);
                DateTime? bookingStopDateTime = (BookingStopDateDnnDateTimePicker.SelectedDate == null) ? null : (DateTime?)TimeZoneInfo.ConvertTimeToUtc(BookingStopDateDnnDateTimePicker.SelectedDate.Value, PortalSettings.TimeZone);

                List<SalesOrderDetail> parentSalesOrderDetails = CartController.Instance.AddProductToCart(PortalId, variant, null, quantity, bookingStartDateTime, bookingStopDateTime, additionalDataElement, UserInfo, Request.UserHostAddress, null);
                // The cart call returns a list of details, and the one for this variant becomes
                // the parent of the part lines below; FirstOrDefault gives null if none matches.
                SalesOrderDetail parentSalesOrderDetail = parentSalesOrderDetails.Where(x => x.ProductVariantID == variant.ProductVariantID).FirstOrDefault();

                // Reading the parts also writes each part's Quantity, which the loop below
                // multiplies.
                List<Models.ProductComponentModel> productComponentModels = GetSelectedProductComponentAndParts(ProductComponentListView, variant);

                IEnumerable<Models.ProductPartModel> selectedProductPartModels = productComponentModels.SelectMany(y => y.ProductPartModels).Where(x => x.Selected);

                IEnumerable<ProductPart> selectedProductParts = selectedProductPartModels.Select(x => x.ProductPart);

                foreach (ProductPart selectedProductPart in selectedProductParts)
                {
                    // Each part line is scaled by the ordered quantity (part quantity 2, quantity
                    // 3 gives 6), linked to the parent detail, and carries no booking dates or
                    // form data.
                    CartController.Instance.AddProductToCart(PortalId, selectedProductPart.ProductVariant, selectedProductPart, (selectedProductPart.Quantity * quantity), null, null, null, UserInfo, Request.UserHostAddress, parentSalesOrderDetail);
                }

                // When the in-place setting is on, the shopper stays on this page after adding.
                if (!Configuration.ProductDetailAddToCartInPlace)
                {
                    RedirectModule(DotNetNuke.Common.Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Cart, true)));
                }
            }
        }

        /// <summary>
        /// Groups the variant's non-deleted parts by component into models, with one model per
        /// ProductComponentID created on its first part. Cumulative components take Selected from
        /// the part itself. Other components take it from the checkbox whose ProductPartID
        /// attribute matches, and parts with no such checkbox are left out.
        /// </summary>
        private List<Models.ProductComponentModel> GetSelectedProductComponentAndParts(Control control, ProductVariant productVariant)
        {
            List<Models.ProductComponentModel> productComponentModels = new List<Models.ProductComponentModel>();

            List<CheckBox> checkBoxes = new List<CheckBox>();
            List<DnnNumericTextBox> dnnNumericTextBoxes = new List<DnnNumericTextBox>();

            Fenrotor.Web.UI.WebControls.Util.FindControlsRecursiveByMatchingType(checkBoxes, control);
            // Both searches cover the whole subtree of the given control, and each runs once
            // rather than once per part.
            Fenrotor.Web.UI.WebControls.Util.FindControlsRecursiveByMatchingType(dnnNumericTextBoxes, control);

            foreach (ProductPart productPart in productVariant.ActiveProductComponents.SelectMany(x => x.ProductParts).Where(y => !y.Deleted))
            {
                if (productPart.ProductComponent.ComponentType == (int)Global.ProductComponentTypes.Cumulative)
                {
                    Models.ProductComponentModel productComponentModel = productComponentModels.Where(x => x.ProductComponent.ProductComponentID == productPart.ProductComponentID).FirstOrDefault();

                    if (productComponentModel == null)
                    {
                        productComponentModel = new Models.ProductComponentModel(productPart.ProductComponent);

                        productComponentModels.Add(productComponentModel);
                    }

                    Models.ProductPartModel productPartModel = new Models.ProductPartModel(productPart);

                    productPartModel.Selected = productPart.Selected;

                    productComponentModel.ProductPartModels.Add(productPartModel);
                }
                else
                {
                    CheckBox checkBox = checkBoxes.Where(x => x.Attributes[Global.CommandAttributeNames.ProductPartID.ToString()] == productPart.ProductPartID.ToString()).FirstOrDefault();

                    if (checkBox != null)
                    {
                        Models.ProductComponentModel productComponentModel = productComponentModels.Where(x => x.ProductComponent.ProductComponentID == productPart.ProductComponentID).FirstOrDefault();

                        if (productComponentModel == null)
                        {
                            productComponentModel = new Models.ProductComponentModel(productPart.ProductComponent);

                            productComponentModels.Add(productComponentModel);
                        }

                        Models.ProductPartModel productPartModel = new Models.ProductPartModel(productPart);

                        productPartModel.Selected = checkBox.Checked;

                        productComponentModel.ProductPartModels.Add(productPartModel);
                    }
                }

                // This runs for every part, including those left out of the models. It writes the
                // numeric box value back onto the ProductPart object, or DefaultQuantity when no
                // box matches.
                DnnNumericTextBox dnnNumericTextBox = dnnNumericTextBoxes.Where(x => x.Attributes[Global.CommandAttributeNames.ProductPartID.ToString()] == productPart.ProductPartID.ToString()).FirstOrDefault();

                if (dnnNumericTextBox != null)
                {
                    productPart.Quantity = (int)dnnNumericTextBox.Value.Value;
                }
                else
                {
                    productPart.Quantity = productPart.DefaultQuantity;
                }
            }

            return productComponentModels;
        }

        private void RedirectModule(string url)
        {
            // Passing false lets the request finish its page lifecycle instead of ending the
            // response at this call.
            Response.Redirect(url, false);
        }

        /// <summary>
        /// Loads the given wish list, or else the user's first list, creating and inserting a
        /// default one when the user has none. It then adds the shown variant and returns the
        /// list's ID.
        /// </summary>
        private int AddProductToWishList(int? wishListId, int quantity)
        {
            WishListController wishListController = new WishListController();

            global::Fenrotor.Business.Fenrotor.SolmeTec.WishList wishList = null;

            if (wishListId.HasValue)
            {
                wishList = wishListController.GetWishList(wishListId.Value);
            }
            else
            {
                wishList = wishListController.GetFirstWishListByUser(UserId);

                if (wishList == null)
                {
                    wishList = new global::Fenrotor.Business.Fenrotor.SolmeTec.WishList();

                    wishList.PortalID = this.PortalId;
                    wishList.UserID = this.UserId;
                    wishList.CreateDate = DateTime.UtcNow;
                    wishList.UpdateDate = DateTime.UtcNow;
                    wishList.Name = DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_Default, Global.FilePaths.LocalSharedResourceFile);
                    wishList.EventDate = null;
                    wishList.WishListGUID = Guid.NewGuid();
                    // A new list is typed Recent, has no event date and is named from the shared
                    // resource file.
                    wishList.WishListType = (int)Global.WishListTypes.Recent;

                    Fenrotor.Globalization.Country defaultCountry = Global.GetDefaultCountry(PortalId);

                    if (defaultCountry != null)
                    {
                        wishList.ShippingCountryCode = defaultCountry.IsoAlpha2Code;
                    }
                    else
                    {
                        // Without a portal default country, the shipping country falls back to a
                        // fixed code.
                        wishList.ShippingCountryCode = "US";
                    }

                    List<Fenrotor.Globalization.Subdivision> subdivisions = Fenrotor.Globalization.Subdivision.GetActiveSubdivisionsByCountryCode(wishList.ShippingCountryCode);

                    // The shipping subdivision is the first active one of that country, and it
                    // stays unset for a country with none.
                    if (subdivisions.Count > 0)
                    {
                        wishList.ShippingSubdivisionCode = subdivisions.First().IsoCode;
                    }

                    // The list is inserted before the detail below, which takes its WishListID.
                    wishListController.Insert(wishList);
                }
            }

            WishListDetailController wishListDetailController = new WishListDetailController();
            // There is at most one detail per list and variant. Adding 3 to a detail that already
            // wants 2 updates it to 5 instead of adding a second row.
            WishListDetail wishListDetail = wishListDetailController.GetMatchingWishListDetail(wishList.WishListID, variant.ProductVariantID);

            if (wishListDetail == null)
            {
                wishListDetail = new WishListDetail();

                wishListDetail.CreateDate = DateTime.UtcNow;
                wishListDetail.DesiredQuantity = quantity;
                wishListDetail.ProductVariantID = variant.ProductVariantID;
                wishListDetail.UpdateDate = DateTime.UtcNow;
                wishListDetail.WishListDetailDate = DateTime.UtcNow;
                wishListDetail.WishListID = wishList.WishListID;

                wishListDetailController.Insert(wishListDetail);
            }
            else
            {
                wishListDetail.DesiredQuantity += quantity;
                wishListDetail.UpdateDate = DateTime.UtcNow;

                wishListDetailController.Update(wishListDetail);
            }

            return wishList.WishListID;
        }

        protected void QuoteNowLinkButton_Click(object sender, EventArgs e)
        {
            // A quote-now click runs the same handler as buy now, with the same arguments.
            BuyNowLinkButton_Click(sender, e);
        }
    }
}
