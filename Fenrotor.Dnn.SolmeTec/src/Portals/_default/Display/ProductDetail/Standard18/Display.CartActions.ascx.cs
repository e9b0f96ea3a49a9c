/*
 * Adds the page's product variant to the cart from the product detail display, then adds each
 * chosen product part as a child line under the new top-level cart line. The add-to-cart handler
 * then either stays on the page or goes to the cart, and the buy-now and quote-now handlers go to
 * checkout. CollectProductParts must run before parts are filtered, because it writes each part's
 * Quantity from the form onto the shared part objects. A wish-list helper finds or creates the
 * user's list and merges the variant into it. Three query-string properties parse pipe-separated
 * lists of part IDs, quantities and selections.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn.SolmeTec.Models.WebForms;
using Fenrotor.Web.UI.WebControls;
using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users; 
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Web.UI.WebControls;
using Telerik.Web.UI;
using Global = Fenrotor.Business.Fenrotor.SolmeTec.Global;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard18
{
	public partial class Display : StorefrontPortalModuleBase
	{
		#region Protected

        /// <summary>
        /// Does nothing unless page validation passed. Every user-entered value is read from the
        /// posted controls before anything is written to the cart.
        /// </summary>
        protected void AddToCartLinkButton_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                var properties = new XElement("properties");
                // Builds the portal's folder under the module folder. For example, if the module
                // folder maps to C:\site\Mod and PortalId is 3, this gives C:\site\Mod\Portals\3\.
                var appPath = Request.MapPath(Global.FilePaths.ModuleFolder) + "\\Portals\\" + PortalId + "\\";
                // Both dynamic form containers write into the same properties element, so their
                // fields end up stored together on the one cart line.
                Fenrotor.Web.UI.DynamicControls.DynamicForm.CollectDynamicFormResult(DynamicFormListView, properties, true, appPath);
                Fenrotor.Web.UI.DynamicControls.DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, properties, true, appPath);
                // The cast to int truncates any fraction in the box's value, so 2.7 becomes 2.
                var quantity = (int) QuantityDnnNumericTextBox.Value.Value;
                // The picker's time is read as portal-local time and converted to UTC, then marked
                // Utc. An empty picker stays null.
                var bookingStartDate = BookingStartDateDnnDateTimePicker.SelectedDate == null ? (DateTime?)null : DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeToUtc((DateTime)BookingStartDateDnnDateTimePicker.SelectedDate, PortalSettings.TimeZone), DateTimeKind.Utc);
                var bookingStopDate = BookingStopDateDnnDateTimePicker.SelectedDate == null ? (DateTime?)null : DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeToUtc((DateTime)BookingStopDateDnnDateTimePicker.SelectedDate, PortalSettings.TimeZone), DateTimeKind.Utc);

                // AddProductToCart returns several lines. The one with no parent is the top-level
                // line, and the parts below are attached to it.
                var salesOrderDetail = CartController.Instance.AddProductToCart(PortalId, variant, null, quantity, bookingStartDate, bookingStopDate, properties, UserInfo, Request.UserHostAddress).Where(sod => !sod.ParentSalesOrderDetailID.HasValue).FirstOrDefault();

                // Flattens the components into their parts and keeps only parts that are selected
                // and have a positive quantity. Quantity was set on each part by
                // CollectProductParts just before.
                var productPartModels = CollectProductParts(ProductComponentListView, variant).SelectMany(pcm => pcm.ProductPartModels).Where(ppm => ppm.Selected && ppm.Quantity > 0).Select(ppm => ppm.ProductPart);
                foreach (var productPart in productPartModels)
                {
                    // The part quantity is scaled by the main quantity. For example, 2 per unit
                    // with a main quantity of 3 adds 6, linked to the parent line.
                    CartController.Instance.AddProductToCart(PortalId, productPart.ProductVariant, productPart, productPart.Quantity * quantity, null, null, null, UserInfo, Request.UserHostAddress, salesOrderDetail);
                }
                //redirect to cart unless adding in place
                if (!Configuration.ProductDetailAddToCartInPlace)
                {
                    // Called only when in-place adding is switched off.
                    RedirectToCart();
                }

            }
        }

	    /// <summary>
	    /// Groups the variant's non-deleted active parts into one model per component.
	    /// Quantity-type components take each part's stored Selected flag. Other components take
	    /// the state of the checkbox whose ToolTip equals the part ID, and a part with no such
	    /// checkbox gets no model. Every part still gets its Quantity set, either from the matching
	    /// numeric box or from its default.
	    /// </summary>
	    private List<ProductComponentModel> CollectProductParts(Control allControls, ProductVariant variant)
	    {
	        var productComponentModels = new List<ProductComponentModel>();

            //recursive search for all productPart related select components
            var allCheckBoxes = new List<CheckBox>();
            var allNumericTextBoxes = new List<DnnNumericTextBox>();
            // Both lists are filled by searching recursively under the given root control.
            Util.FindControlsRecursiveByMatchingType(allCheckBoxes, allControls);
            Util.FindControlsRecursiveByMatchingType(allNumericTextBoxes, allControls);

            //collect all productPart related controls in a model to use when loading
            foreach (var productPart in variant.ActiveProductComponents.SelectMany(pc => pc.ProductParts).Where(pp => !pp.Deleted))
            {
                // The loop variable is copied so the lambdas below capture this iteration's part.
                var currentProductPart = productPart;
                // ComponentType is stored as a byte, so the enum is cast to byte for the
                // comparison.
                if (currentProductPart.ProductComponent.ComponentType == (byte) ProductComponentType.Quantity)
                {
                    //radio
                    var productComponentModel = productComponentModels.FirstOrDefault(pcm => pcm.ProductComponentID == currentProductPart.ProductComponentID);
                    // The first part seen for a component creates that component's model. Later
                    // parts of the same component are appended to it.
                    if (productComponentModel == null)
                    {
                        productComponentModel = new ProductComponentModel().MapProductComponent(currentProductPart.ProductComponent);
                        productComponentModels.Add(productComponentModel);
                    }
                    var productPartModel = new ProductPartModel().MapProductPart(currentProductPart);
                    productPartModel.Selected = currentProductPart.Selected;
                    productComponentModel.ProductPartModels.Add(productPartModel);
                }
                else
                {
                    //checkbox
                    var checkBox = allCheckBoxes.Where(cb => cb.ToolTip == currentProductPart.ProductPartID.ToString()).FirstOrDefault();
                    // Parts whose checkbox is missing from the rendered controls are left out of
                    // the models.
                    if (checkBox != null)
                    {
                        var productComponentModel = productComponentModels.FirstOrDefault(pcm => pcm.ProductComponentID == currentProductPart.ProductComponentID);
                        if (productComponentModel == null)
                        {
                            productComponentModel = new ProductComponentModel().MapProductComponent(currentProductPart.ProductComponent);
                            productComponentModels.Add(productComponentModel);
                        }
                        var productPartModel = new ProductPartModel().MapProductPart(currentProductPart);
                        productPartModel.Selected = checkBox.Checked;
                        productComponentModel.ProductPartModels.Add(productPartModel);
                    }
                }

                //additionally store quantity
                var numericTextBox = allNumericTextBoxes.Where(ntb => ntb.ToolTip == currentProductPart.ProductPartID.ToString()).FirstOrDefault();
                // A numeric box is matched by the same ToolTip-equals-part-ID rule. Its value is
                // truncated to int.
                if (numericTextBox != null)
                {
                    currentProductPart.Quantity = (int)numericTextBox.Value.Value;
                }
                else
                {
                    // With no quantity box for a part, its DefaultQuantity is used.
                    currentProductPart.Quantity = currentProductPart.DefaultQuantity;
                }
            }
	        // Models come out in the order their components were first met.
	        return productComponentModels;
	    }

		/// <summary>
		/// Passing false to Redirect does not end the response at once, so the rest of the current
		/// request still runs.
		/// </summary>
		private void RedirectToCart()
		{
            // forward to the cart page
            Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Cart, true)), false);
		}

	    /// <summary>
	    /// Uses the given wish-list ID when there is one. Otherwise it takes the user's first list,
	    /// or builds and inserts a new default list. It then adds the page's variant to that list
	    /// and returns the list's ID.
	    /// </summary>
	    private int AddProductVariantToWishList(int? wishListID, int quantity)
		{
			// check if we need to create the wishlist
			var wishListController = new WishListController();
			global::Fenrotor.Business.Fenrotor.SolmeTec.WishList wishList = null;
			if (wishListID.HasValue)
			{
				wishList = wishListController.GetWishList(wishListID.Value);
			}
			else
			{
				// get the user's default list
				wishList = wishListController.GetFirstWishListByUser(UserId);
				if (wishList == null)
				{
					// create a new wish list
					wishList = new global::Fenrotor.Business.Fenrotor.SolmeTec.WishList();
					wishList.PortalID = PortalId;
					wishList.UserID = UserId;
					wishList.CreateDate = DateTime.UtcNow;
					wishList.UpdateDate = DateTime.UtcNow;
					// The new list's name comes from the shared localized resource file.
					wishList.Name = Localization.GetString(Global.LocalizedStrings.Message_Default, Global.FilePaths.LocalSharedResourceFile);
					wishList.EventDate = null;
					wishList.WishListGUID = System.Guid.NewGuid();
		            wishList.WishListType = (byte) global::Fenrotor.Business.Fenrotor.SolmeTec.WishList.WishListTypes.Wishlist;

					// set default ship to country
					var defaultCountry = Global.GetDefaultCountry(PortalId);
					// Falls back to the USA constant when the portal has no default country.
					if (defaultCountry != null)
					{
						wishList.ShippingCountryCode = defaultCountry.IsoAlpha2Code;
					}
					else
					{
						wishList.ShippingCountryCode = Global.Portal.USA;
					}
					// set default ship to state
					var subdivisions = Fenrotor.Globalization.Subdivision.GetActiveSubdivisionsByCountryCode(wishList.ShippingCountryCode);
					// Picks the first active subdivision of the country as the default ship-to
					// state. If the country has none, the subdivision is left unset.
					if (subdivisions.FirstOrDefault() != null)
					{
						wishList.ShippingSubdivisionCode = subdivisions.First().IsoCode;
					}

					// save the new master wish list
					wishListController.Insert(wishList);
				}
			}

			// check wishlist for existing variant item
			var wishListDetailController = new WishListDetailController();
			// Looks up an existing entry for this variant in this list, so the same variant is
			// never added twice.
			var wishListDetail = wishListDetailController.GetMatchingWishListDetail(wishList.WishListID, variant.ProductVariantID);
			if (wishListDetail == null)
			{
				// create a new wishlist detail, default bundle quantity
				wishListDetail = new WishListDetail();
				wishListDetail.CreateDate = DateTime.UtcNow;
				wishListDetail.DesiredQuantity = quantity;
				wishListDetail.ProductVariantID = variant.ProductVariantID;
				wishListDetail.UpdateDate = DateTime.UtcNow;
				wishListDetail.WishListDetailDate = DateTime.UtcNow;
				wishListDetail.WishListID = wishList.WishListID;

				// save the wishlist detail to the database
				wishListDetailController.Insert(wishListDetail);
			}
			else
			{
				// update db row with increased quantity over the previous wish list item
				wishListDetail.DesiredQuantity += quantity;
				wishListDetail.UpdateDate = DateTime.UtcNow;

				// save the modified wishlist detail to the database
				wishListDetailController.Update(wishListDetail);
			}
			return wishList.WishListID;
		}

        /// <summary>
        /// Behaves exactly like buy now, including the redirect to checkout.
        /// </summary>
        protected void QuoteNowLinkButton_Click(object sender, EventArgs e)
        {
            BuyNowLinkButton_Click(sender, e);
        }

        /// <summary>
        /// Adds to the cart the same way as the add-to-cart handler, but always goes on to checkout
        /// afterwards.
        /// </summary>
        protected void BuyNowLinkButton_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                var properties = new XElement("properties");
                var appPath = Request.MapPath(Global.FilePaths.ModuleFolder) + "\\Portals\\" + PortalId + "\\";
                Fenrotor.Web.UI.DynamicControls.DynamicForm.CollectDynamicFormResult(DynamicFormListView, properties, true, appPath);
                Fenrotor.Web.UI.DynamicControls.DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, properties, true, appPath);
                var quantity = (int) QuantityDnnNumericTextBox.Value.Value;
                var bookingStartDate = BookingStartDateDnnDateTimePicker.SelectedDate == null ? (DateTime?)null : DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeToUtc((DateTime)BookingStartDateDnnDateTimePicker.SelectedDate, PortalSettings.TimeZone), DateTimeKind.Utc);
                var bookingStopDate = BookingStopDateDnnDateTimePicker.SelectedDate == null ? (DateTime?)null : DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeToUtc((DateTime)BookingStopDateDnnDateTimePicker.SelectedDate, PortalSettings.TimeZone), DateTimeKind.Utc);

                var salesOrderDetail = CartController.Instance.AddProductToCart(PortalId, variant, null, quantity, bookingStartDate, bookingStopDate, properties, UserInfo, Request.UserHostAddress).Where(sod => !sod.ParentSalesOrderDetailID.HasValue).FirstOrDefault();

                var productPartModels = CollectProductParts(ProductComponentListView, variant).SelectMany(pcm => pcm.ProductPartModels).Where(ppm => ppm.Selected && ppm.Quantity > 0).Select(ppm => ppm.ProductPart);
                foreach (var productPart in productPartModels)
                {
                    CartController.Instance.AddProductToCart(PortalId, productPart.ProductVariant, productPart, productPart.Quantity * quantity, null, null, null, UserInfo, Request.UserHostAddress, salesOrderDetail);
                }

                RedirectForCheckout();
            }
        }

		#endregion

		#region Methods and fields

	    /// <summary>
	    /// Splits the query value on '|' and drops entries that are not integers. For example,
	    /// "4|x|7" yields [4, 7], and an absent or empty value yields an empty list.
	    /// </summary>
	    private List<int> ProductPartIDs
		{
			get
			{
				var result = new List<int>();
                if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductPartIDs]))
                {
                    foreach (var item in Request.QueryString[Global.QueryStringKeys.ProductPartIDs].Split('|'))
                    {
                        int id = 0;
                        if (Int32.TryParse(item, out id))
                        {
                            result.Add(id);
                        }
                    }
                }
                return result;
			}
		}

        /// <summary>
        /// Keeps one entry for each piece of the query value, using null for pieces that do not
        /// parse. For example, "2||5" yields [2, null, 5].
        /// </summary>
        private List<int?> ProductPartQuantities
        {
            get
            {
                var result = new List<int?>();
                if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductPartQuantities]))
                {
                    foreach (var item in Request.QueryString[Global.QueryStringKeys.ProductPartQuantities].Split('|'))
                    {
                        int quantity = 0;
                        if (Int32.TryParse(item, out quantity))
                        {
                            result.Add(quantity);
                        }
                        else //if null
                        {
                            result.Add(null);
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Boolean.TryParse accepts "true" and "false" in any letter case. The two gateway result
        /// constants are tried next, and anything else becomes null, so each piece keeps its
        /// position in the list.
        /// </summary>
        private List<bool?> ProductPartSelections
        {
            get
            {
                var result = new List<bool?>();
                if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductPartSelections]))
                {
                    foreach (var item in Request.QueryString[Global.QueryStringKeys.ProductPartSelections].Split('|'))
                    {
                        bool selected = false;
                        if (Boolean.TryParse(item, out selected))
                        {
                            result.Add(selected);
                        }
                        else if (item == Fenrotor.Gateway.GatewayResult.TRUE)
                        {
                            result.Add(true);
                        }
                        else if (item == Fenrotor.Gateway.GatewayResult.FALSE)
                        {
                            result.Add(false);
                        }
                        else //if null
                        {
                            result.Add(null);
                        }
                    }
                }
                return result;
            }
        }

		/// <summary>
		/// As with the cart redirect, false lets the current request finish running before the
		/// client is sent to checkout.
		/// </summary>
		private void RedirectForCheckout()
		{
            // forward to the checkout page
            Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Checkout, true)), false);
		}


		#endregion
	}
}
