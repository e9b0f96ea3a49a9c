/*
 * Renders a storefront product detail page and carries out actions requested through its query
 * string. Page_Load reads the product, variant and variant list held by the control, then builds
 * one of two pickers: a grouped option list when every variant has a full set of options, or
 * otherwise a dropdown whose entries each navigate to another variant's URL. On the first request
 * it sets up navigation links and tab labels, shows the product, and may add it to the cart or a
 * wish list from query values, restoring form fields and part choices first. On postback it only
 * re-renders the product with the part choices read back from the component list. IsLocalUrl
 * decides whether a ReturnUrl value may be used as a redirect target.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard18
{
	using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Xml.Linq;

	using Fenrotor.Business.Fenrotor.SolmeTec;
	using Fenrotor.Data.Dnn;
	using Fenrotor.Xml.Linq;

	using DotNetNuke.Common;
	using DotNetNuke.Framework;
	using DotNetNuke.Services.Localization;
	using DotNetNuke.UI.Utilities;
	using DotNetNuke.Web.Client.ClientResourceManagement;
	using DotNetNuke.Web.UI.WebControls;
	using Telerik.Web.UI;

	public partial class Display : StorefrontPortalModuleBase
	{
		#region Event Handlers

		private void Page_Load(object sender, EventArgs e)
		{
			// Registers the script manager only when the AJAX check passes, so the page still
			// loads without it.
			if (AJAX.IsInstalled())
			{
				AJAX.RegisterScriptManager();
			}

			if (variant != null)
			{
				// With one variant there is nothing to choose, so the pickers are hidden and only
				// the hidden field carries the variant ID.
				if (variants.Count > 1)
				{
					availableProductVariantOptionViews = new ProductVariantOptionController().GetProductVariantOptionViewsByProduct(product.ProductID);
					// A variant is complete when it has one option view for each distinct group.
					// For example, with groups Color and Size, a variant that has only a Color
					// option counts 1 against 2 and is dropped.
					var numProductVariantGroups = availableProductVariantOptionViews.Select(apvov => apvov.ProductVariantGroup).Distinct().Count();

					foreach (var pv in variants)
					{
						if (availableProductVariantOptionViews.Where(apvov => apvov.ProductVariantID == pv.ProductVariantID).Count() != numProductVariantGroups)
						{
							// The list is reassigned, so later iterations and every step below see
							// only the views of complete variants.
							availableProductVariantOptionViews = availableProductVariantOptionViews.Where(apvov => apvov.ProductVariantID != pv.ProductVariantID).ToList();
						}
					}

					selectedProductVariantOptionViews = availableProductVariantOptionViews.Where(apvov => selectedProductVariantOptionIDs.Exists(o => o == apvov.ProductVariantOptionID)).ToList();
					var productVariantIDs = availableProductVariantOptionViews.Select(apvov => apvov.ProductVariantOption.ProductVariantID).Distinct().ToList();

					var productVariantOptionsAvailable = true;

					// If any variant lost all of its views, or never had any, the grouped picker
					// cannot reach it, so the dropdown is used instead.
					foreach (var pv in variants)
					{
						if (!availableProductVariantOptionViews.Exists(o => o.ProductVariantID == pv.ProductVariantID))
						{
							productVariantOptionsAvailable = false;
							break;
						}
					}

					//ProductVariantSelectionListView

					if (productVariantOptionsAvailable)
					{
						// Holds one row per distinct group, ordered by DisplayOrder and then by
						// localized name. ProductVariantSelectionListView binds its group rows to
						// this table.
						var dt = new DataTable();

						dt.Columns.Add("Name");
						dt.Columns.Add("HelpText");
						dt.Columns.Add("ProductVariantGroupID", typeof(int));
						dt.Columns.Add("FieldType", typeof(int));

						foreach (var pvg in availableProductVariantOptionViews.Select(apvov => apvov.ProductVariantGroup).Distinct().OrderBy(pvg => pvg.DisplayOrder).ThenBy(pvg => pvg.Name.GetValue()))
						{
							var dr = dt.NewRow();

							dr["Name"] = pvg.Name.GetValue();
							dr["HelpText"] = pvg.HelpText.GetValue();
							dr["ProductVariantGroupID"] = pvg.ProductVariantGroupID;
							dr["FieldType"] = pvg.FieldType;

							dt.Rows.Add(dr);
						}

						ProductVariantSelectionListView.DataSource = dt;
						ProductVariantSelectionListView.DataBind();

						ProductVariantSelectionListView.Visible = true;
						SelectOptionPanel.Visible = false;
					}
					else
					{
						// Each item's Value is a complete page URL rather than an ID, so choosing
						// an item loads that variant with a new GET request.
						SelectOptionDropDownList.Items.Clear();

						foreach (var v in variants)
						{
							var li = new System.Web.UI.WebControls.ListItem();

							li.Text = v.Name.GetValue();

							// A variant with no localized name still gets a visible label, so its
							// entry is never blank.
							if (string.IsNullOrEmpty(li.Text))
							{
								li.Text = "UNDEFINED";
							}

							var qsParams = new List<string>();

							foreach (var key in Request.QueryString.AllKeys)
							{
								// Copies the current query string except alert and swc, matched
								// case-insensitively, and the variant key, matched exactly. Null
								// keys are skipped because a query segment without a name yields a
								// null key.
								if (key != null && key.ToLower() != "alert" && key.ToLower() != "swc" && key != Global.QueryStringKeys.ProductVariantID)
								{
									qsParams.Add(System.Web.HttpUtility.UrlEncode(key) + "=" + System.Web.HttpUtility.UrlEncode(Request.QueryString[key]));
								}
							}

							// The chosen variant's own ID is appended last, replacing the one that
							// was filtered out above.
							qsParams.Add(Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(v.ProductVariantID.ToString(), v.GetLocalizedUrlNameOrDefault())));

							li.Value = Globals.NavigateURL("", qsParams.ToArray());

							// Preselects the variant that is currently shown, so the dropdown
							// opens on the right entry.
							if (variant.ProductVariantID == v.ProductVariantID)
							{
								li.Selected = true;
							}

							SelectOptionDropDownList.Items.Add(li);
						}

						// Switching variants in the dropdown navigates the browser to the stored
						// URL instead of posting back.
						SelectOptionDropDownList.Attributes["onchange"] = "location = this.options[this.selectedIndex].value;";
						ProductVariantSelectionListView.Visible = false;
						SelectOptionPanel.Visible = true;
					}
				}
				else
				{
					ProductVariantIDHiddenField.Value = variant.ProductVariantID.ToString();
					SelectOptionPanel.Visible = false;
					ProductVariantSelectionListView.Visible = false;
				}

				// The zoom script and its files are registered only when zooming is enabled. The
				// script's options are built from configuration values.
				if (Configuration.GalleryProductsZoomActive)
				{
					var script = @"$(document).ready(function () {
	$('.zoom').EZPZ({
		action: '" + Configuration.GalleryProductsZoomEffect + @"',
		width: " + Configuration.GalleryProductsZoomWidth + @",
		height: " + Configuration.GalleryProductsZoomWidth + @",
		position: '" + Configuration.GalleryProductsZoomPosition + @"'
	});
});";

					// The fixed key lets the page register this block only once per control type.
					Page.ClientScript.RegisterClientScriptBlock(GetType(), "DownloadFenrotorEZPZ", script, true);
					ClientResourceManager.RegisterScript(Page, ResolveUrl("~/DesktopModules/SolmeTec/js/EZPZ/jquery.ezpz.js"));
					ClientResourceManager.RegisterStyleSheet(Page, ResolveUrl("~/DesktopModules/SolmeTec/js/EZPZ/jquery.ezpz.css"));
				}
			}

			if (!IsPostBack)
			{
				// Only plain views are stored as the last viewed detail page, so action URLs such
				// as add-to-cart links are never saved as the way back.
				if (string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.PageAction]))
				{
					SessionStore.SetValue(Global.SessionKeys.LastViewedProductDetailPage, Request.RawUrl);
				}

				//ViewCartHyperLink

				if (Configuration.ProductDetailViewCartShow)
				{
					ViewCartHyperLink.NavigateUrl = Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Cart, true));
				}
				else
				{
					ViewCartHyperLink.Visible = false;
				}

				//ContinueShoppingHyperLink

				if (Configuration.ProductDetailContinueShoppingShow)
				{
					// With "[DEFAULT]" and a stored list page, the link returns to that list. With
					// "[DEFAULT]" but no stored page, the digit test below fails and the default
					// product list tab is used.
					if (Configuration.ProductDetailContinueShoppingNavigateUrl == "[DEFAULT]" && !string.IsNullOrEmpty((string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductListPage)))
					{
						ContinueShoppingHyperLink.NavigateUrl = (string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductListPage);
					}
					else if (!string.IsNullOrEmpty(Configuration.ProductDetailContinueShoppingNavigateUrl) && Regex.Match(Configuration.ProductDetailContinueShoppingNavigateUrl, @"^\d+$").Success)
					{
						ContinueShoppingHyperLink.NavigateUrl = Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.ProductDetailContinueShoppingNavigateUrl), this.PortalId));
					}
					else
					{
						ContinueShoppingHyperLink.NavigateUrl = Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductList, true));
					}
				}
				else
				{
					ContinueShoppingHyperLink.Visible = false;
				}

				OverviewDetailsViewTabLabel.Text = Localization.GetString("DetailsViewTabLabelText.Text", this.LocalResourceFile);
				SpecificationsDetailsViewTabLabel.Text = Localization.GetString("SpecificationsDetailsViewTabLabelText.Text", this.LocalResourceFile);
				TermsDetailsViewTabLabel.Text = Localization.GetString("TermsDetailsViewTabLabelText.Text", this.LocalResourceFile);
				FAQDetailsViewTabLabel.Text = Localization.GetString("FAQDetailsViewTabLabelText.Text", this.LocalResourceFile);
				BuyingGuideDetailsViewTabLabel.Text = Localization.GetString("BuyingGuideDetailsViewTabLabelText.Text", this.LocalResourceFile);
				ReviewsDetailsViewTabLabel.Text = Localization.GetString("ReviewsDetailsViewTabLabelText.Text", this.LocalResourceFile);

				if (product != null && variant != null)
				{
					ShowProduct(product, variant);

					// Lets a link, such as a re-order link, add the product straight from the
					// query string. The form values are restored first, so the add uses the same
					// inputs a user would submit.
					if (Request.QueryString[Global.QueryStringKeys.PageAction] == PageActions.AddToCart || Request.QueryString[Global.QueryStringKeys.PageAction] == PageActions.AddToWishList)
					{
						// For Re-Order

						if (Request.QueryString[Global.QueryStringKeys.ResetCart] == "1")
						{
							CartController.Instance.ResetCart(PortalId, UserInfo, Request.UserHostAddress);
						}

						if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity]))
						{
							QuantityDnnNumericTextBox.Text = Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity];
						}

						// DateTime.Parse throws if a date value is present but malformed. An
						// absent value clears the picker.
						BookingStartDateDnnDateTimePicker.SelectedDate = !string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.BookingStartDate]) ? DateTime.Parse(Request.QueryString[Global.QueryStringKeys.BookingStartDate]) : (DateTime?)null;
						BookingStopDateDnnDateTimePicker.SelectedDate = !string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.BookingStopDate]) ? DateTime.Parse(Request.QueryString[Global.QueryStringKeys.BookingStopDate]) : (DateTime?)null;

						if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.DynamicFormResult]))
						{
							var result = System.Web.HttpUtility.ParseQueryString(Request.QueryString[Global.QueryStringKeys.DynamicFormResult]);
							Fenrotor.Web.UI.DynamicControls.DynamicForm.RestoreControlValuesFromResult(DynamicFormPlaceHolder, result);
							Fenrotor.Web.UI.DynamicControls.DynamicForm.RestoreControlValuesFromResult(DynamicFormListView, result);
						}

						// The three lists line up by index: entry i of ProductPartSelections and
						// ProductPartQuantities belongs to ProductPartIDs[i]. Each setting is
						// applied to the first part model with that ID.
						if (ProductPartIDs.Count > 0)
						{
							// restore setting of product parts

							var ppms = CollectProductParts(ProductComponentListView, variant);

							for (var i = 0; i < ProductPartIDs.Count; i++)
							{
								foreach (var ppm in ppms)
								{
									foreach (var ppm2 in ppm.ProductPartModels)
									{
										if (ppm2.ProductPartID == ProductPartIDs[i])
										{
											if (ProductPartSelections.Count > i && ProductPartSelections[i] != null)
											{
												ppm2.Selected = (bool)ProductPartSelections[i];
											}

											if (ProductPartSelections.Count > i && ProductPartQuantities[i] != null)
											{
												ppm2.ProductPart.Quantity = (int)ProductPartQuantities[i];
											}

											// Stops at the first matching part in this group only.
											// The other component groups are still searched.
											break;
										}
									}
								}
							}

							// The list is rebound so that the part settings restored above are
							// what CollectProductParts reads back later on.
							ProductComponentListView.DataSource = ppms;
							ProductComponentListView.DataBind();
						}

						// Runs the validators of this one group, so the add goes ahead only when
						// the dynamic form passes.
						Page.Validate("DynamicFormPanelEdit");

						if (Page.IsValid)
						{
							var dynamicFormResult = new XElement("results");
							var uploadPath = Request.MapPath(Global.FilePaths.ModuleFolder) + @"/Portals/" + PortalId + @"/UserFiles/";
							Fenrotor.Web.UI.DynamicControls.DynamicForm.CollectDynamicFormResult(DynamicFormListView, dynamicFormResult, true, uploadPath);
							Fenrotor.Web.UI.DynamicControls.DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, dynamicFormResult, true, uploadPath);

							// Value.Value throws if the quantity box is empty.
							var productVariantQuantity = (int)QuantityDnnNumericTextBox.Value.Value;
							// Booking dates are entered in the portal's time zone and stored in
							// UTC.
							var bookingStartDate = BookingStartDateDnnDateTimePicker.SelectedDate != null ? (DateTime?)TimeZoneInfo.ConvertTimeToUtc((DateTime)BookingStartDateDnnDateTimePicker.SelectedDate, PortalSettings.TimeZone) : null;
							var bookingStopDate = BookingStopDateDnnDateTimePicker.SelectedDate != null ? (DateTime?)TimeZoneInfo.ConvertTimeToUtc((DateTime)BookingStopDateDnnDateTimePicker.SelectedDate, PortalSettings.TimeZone) : null;

							// The returned lines include child lines. The one without a parent is
							// the main product line, and the selected parts are attached to it.
							var sod = CartController.Instance.AddProductToCart(PortalId, variant, null, productVariantQuantity, bookingStartDate, bookingStopDate, dynamicFormResult, UserInfo, Request.UserHostAddress, null).Where(o => o.ParentSalesOrderDetailID == null).FirstOrDefault();

							// Only parts that are selected and have a quantity above zero are
							// added.
							var addedComponentParts = CollectProductParts(ProductComponentListView, variant).SelectMany(pcm => pcm.ProductPartModels).Where(ppm => ppm.Selected == true && ppm.Quantity > 0).Select(ppm => ppm.ProductPart);

							foreach (var addedComponentPart in addedComponentParts)
							{
								// A part's quantity is per product unit. For example, a part
								// quantity of 2 with 3 products adds 6 of that part.
								CartController.Instance.AddProductToCart(PortalId, addedComponentPart.ProductVariant, addedComponentPart, addedComponentPart.Quantity * productVariantQuantity, null, null, null, UserInfo, Request.UserHostAddress, sod);
							}

							// A ReturnUrl is followed only when IsLocalUrl accepts it. Otherwise
							// the submit method for the action runs. Passing false to Redirect
							// lets the page lifecycle finish.
							if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ReturnUrl]) && IsLocalUrl(Request.QueryString[Global.QueryStringKeys.ReturnUrl]))
							{
								Response.Redirect(Request.QueryString[Global.QueryStringKeys.ReturnUrl], false);
							}
							else if (Request.QueryString[Global.QueryStringKeys.PageAction] == PageActions.AddToCart)
							{
								AddToCart_Submit();
							}
							else if (Request.QueryString[Global.QueryStringKeys.PageAction] == PageActions.AddToWishList)
							{
								AddToWishList_Submit();
							}
						}
					}
					else if (Request.QueryString[Global.QueryStringKeys.PageAction] == PageActions.SigninRedirectToAddToWishList)
					{
						// Anonymous users are sent to sign in, with the current raw URL as the
						// place to return to, so the wish-list add runs again after login.
						if (!Request.IsAuthenticated)
						{
							if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
							{
								Response.Redirect(Globals.LoginURL(System.Web.HttpUtility.UrlEncode(Request.RawUrl), false), false);
							}
							else
							{
								// A custom login setting is parsed as a tab ID. int.Parse throws
								// if it is not a number.
								Response.Redirect(Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), string.Empty, new[] { Global.QueryStringKeys.ReturnUrl + '=' + System.Web.HttpUtility.UrlEncode(Request.RawUrl) }), false);
							}
						}
						else
						{
							if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity]))
							{
								QuantityDnnNumericTextBox.Text = Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity];
							}

							// Without a WishListID the item goes to the user's default list.
							// Otherwise it goes to the list with the given number.
							var wishListItemID = string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.WishListID]) ? AddProductVariantToWishList(null, (int)QuantityDnnNumericTextBox.Value.Value) : AddProductVariantToWishList(int.Parse(Request.QueryString[Global.QueryStringKeys.WishListID]), (int)QuantityDnnNumericTextBox.Value.Value);

							// specify <return url> if the item is added from a wish list

							if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ReturnUrl]) && IsLocalUrl(Request.QueryString[Global.QueryStringKeys.ReturnUrl]))
							{
								Response.Redirect(Request.QueryString[Global.QueryStringKeys.ReturnUrl], false);
							}
							else if (manageWishListTabID > 0)
							{
								Response.Redirect(Globals.NavigateURL(manageWishListTabID, string.Empty, new[] { Global.QueryStringKeys.WishListID + '=' + wishListItemID }), false);
							}
						}
					}
				}
			}
			else
			{
				if (product != null && variant != null)
				{
					// On postback the parts are read back from the list view so the user's current
					// choices are shown again.
					ShowProductWithParts(product, variant, CollectProductParts(ProductComponentListView, variant));
				}
			}
		}

		private bool IsLocalUrl(string url)
		{
			// Empty values and values with control characters are rejected first.
			if (string.IsNullOrEmpty(url) || url.Any(char.IsControl))
			{
				return false;
			}

			var value = url.Trim();
			Uri uri;

			if (Uri.TryCreate(value, UriKind.Absolute, out uri))
			{
				// An absolute URL must be http or https and have the same host as this request,
				// compared without regard to case. The port is not compared.
				return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && string.Equals(uri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
			}

			// A relative value is refused if it starts with "//", "/\" or "\", or if it holds any
			// colon. For example, "/shop/cart" passes, while "//example.com/x" is refused.
			return !value.StartsWith("//") && !value.StartsWith("/\\") && !value.StartsWith("\\") && value.IndexOf(':') < 0;
		}

		#endregion
	}
}
