/*
 * Renders the product detail page for the variant already loaded into the shared `product`,
 * `variant` and `variants` fields, and carries out the action named in the query string. It first
 * chooses how the shopper switches variants: a grouped option list when every variant has a full
 * option set, otherwise a drop-down of variant URLs. On the first request it wires the cart and
 * continue-shopping links and logs the view. It then either adds the variant and its selected
 * parts to the cart or saves it to a wish list, using values restored from the query string.
 * Redirect targets taken from the query string pass through `IsLocalReturnUrl` first, and
 * postbacks are handed to `BindPostBack`.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Framework;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard19
{
    public partial class Display : Fenrotor.Dnn.SolmeTec.StorefrontPortalModuleBase
    {
        /// <summary>
        /// Runs on every request, so the variant selector and zoom script are rebuilt on postbacks
        /// too. Only the first-request branch reads page actions.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            // The script manager is registered only when the AJAX framework reports itself
            // installed, so the page still loads without it.
            if (AJAX.IsInstalled())
            {
                AJAX.RegisterScriptManager();
            }

            #region PRODUCT VARIANT SELECTION LIST VIEW SECTION

            // BIND BASED ON AVAILABLE PRODUCT VARIANT OPTION VIEWS
            if (variant != null)
            {
                // With one variant there is nothing to choose, so only the hidden ID is set; this
                // branch runs for two or more.
                if (variants.Count > 1)
                {
                    // CHECK IF VARIANTS HAVE DISCREPANCIES IN GROUPS
                    availableProductVariantOptionViews = new Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionController().GetProductVariantOptionViewsByProduct(product.ProductID);
                    // The number of distinct groups is the count a complete variant must match. It
                    // is taken once, before any views are filtered out.
                    var totalProductVariantGroups = availableProductVariantOptionViews.Select(apvov => apvov.ProductVariantGroup).Distinct().Count();

                    foreach (var pv in variants)
                    {
                        // Drops every view of a variant whose view count differs from the group
                        // count. For example, with Color and Size groups, a variant with views in
                        // both keeps them, but one with only a Color view loses it.
                        if (availableProductVariantOptionViews.Where(apvov => apvov.ProductVariantOption.ProductVariantID == pv.ProductVariantID).Count() != totalProductVariantGroups)
                        {
                            // Reassigns the list instead of editing it, so later iterations test
                            // against the list already filtered.
                            availableProductVariantOptionViews = availableProductVariantOptionViews.Where(apvov => apvov.ProductVariantOption.ProductVariantID != pv.ProductVariantID).ToList();
                        }
                    }

                    // Keeps the views of the current variant so the list view can mark its options
                    // as chosen.
                    selectedProductVariantOptionViews = availableProductVariantOptionViews.Where(apvov => apvov.ProductVariantOption.ProductVariantID == variant.ProductVariantID).ToList();

                    var productVariantIDs = availableProductVariantOptionViews.Select(apvov => apvov.ProductVariantOption.ProductVariantID).Distinct().ToList();

                    bool everyVariantHasOptions = true;

                    // CHECK IF VARIANT HAS ENOUGH OPTIONS
                    foreach (var pv in variants)
                    {
                        // A variant emptied by the filter above has no views left. One such
                        // variant forces the drop-down, since the grouped list could not reach it.
                        // In the Color/Size example, the Color-only variant fails this test.
                        if (!availableProductVariantOptionViews.Exists(apvov => apvov.ProductVariantOption.ProductVariantID == pv.ProductVariantID))
                        {
                            everyVariantHasOptions = false;
                            break;
                        }
                    }

                    // SHOW LIST VIEW VARIANT
                    if (everyVariantHasOptions)
                    {
                        // The list view binds to one row per group, not per option. The row holds
                        // the localized name, help text, group ID and field type for each group
                        // template.
                        var dt = new DataTable();
                        dt.Columns.Add("ProductVariantGroupName");
                        dt.Columns.Add("ProductVariantGroupHelpText");
                        dt.Columns.Add("ProductVariantGroupID", typeof(int));
                        dt.Columns.Add("FieldType", typeof(int));

                        // Groups sort by `DisplayOrder`, and groups with equal order sort by
                        // localized name, so the order is stable for each language.
                        foreach (var productVariantGroup in availableProductVariantOptionViews.Select(apvov => apvov.ProductVariantGroup).Distinct().OrderBy(pvg => pvg.DisplayOrder).ThenBy(pvg => Fenrotor.Data.Dnn.ContentLocale.GetValue(pvg.Name)))
                        {
                            var dr = dt.NewRow();

                            dr["ProductVariantGroupName"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(productVariantGroup.Name);
                            dr["ProductVariantGroupHelpText"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(productVariantGroup.HelpText);
                            dr["ProductVariantGroupID"] = productVariantGroup.ProductVariantGroupID;
                            dr["FieldType"] = productVariantGroup.FieldType;

                            dt.Rows.Add(dr);
                        }

                        ProductVariantSelectionListView.DataSource = dt;
                        ProductVariantSelectionListView.DataBind();
                        ProductVariantSelectionListView.Visible = true;

                        SelectOptionPanel.Visible = false;
                    }
                    // SHOW SELECT OPTION DROP DOWN LIST
                    else
                    {
                        // Cleared first because this code runs on postbacks as well, and the items
                        // would otherwise pile up.
                        SelectOptionDropDownList.Items.Clear();

                        foreach (var pv in variants)
                        {
                            var li = new ListItem();

                            li.Text = Fenrotor.Data.Dnn.ContentLocale.GetValue(pv.Name);

                            // Variants with no localized name are listed as "Default" so no item
                            // has an empty caption.
                            if (string.IsNullOrEmpty(li.Text))
                            {
                                li.Text = "Default";
                            }

                            var qs = new List<string>();
                            // Copies the current query string into each item's URL, dropping the
                            // page action and return URL keys (compared case-insensitively) and
                            // the variant ID key (compared exactly). Picking a variant therefore
                            // keeps the other parameters but triggers no action.
                            foreach (var key in Request.QueryString.AllKeys)
                            {
                                // The null check covers query-string entries that have no key,
                                // which `AllKeys` reports as null.
                                if (key != null && key.ToLower() != Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction.ToLower() && key.ToLower() != Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl.ToLower() && key != Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID)
                                {
                                    // Key and value are URL-encoded separately, so characters such
                                    // as `&` or `=` inside them cannot split the pair.
                                    qs.Add(System.Web.HttpUtility.UrlEncode(key) + "=" + System.Web.HttpUtility.UrlEncode(Request.QueryString[key]));
                                }
                            }

                            // Adds this item's own variant ID, built by `Util.OptimizeQueryValue`
                            // from the ID and the variant's localized URL name, then URL-encoded.
                            qs.Add(Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(pv.ProductVariantID.ToString(), pv.GetLocalizedUrlNameOrDefault())));

                            // The item's value is a full page URL, not an ID. The change handler
                            // below navigates to it directly.
                            li.Value = DotNetNuke.Common.Globals.NavigateURL("", qs.ToArray());

                            // Preselects the variant being shown, so the drop-down matches the
                            // page after the reload.
                            if (variant.ProductVariantID == pv.ProductVariantID)
                            {
                                li.Selected = true;
                            }

                            SelectOptionDropDownList.Items.Add(li);
                        }

                        // Choosing an item loads that variant's URL in the browser instead of
                        // posting back, so the server rebuilds the page for the new variant.
                        SelectOptionDropDownList.Attributes["onchange"] = "javascript:window.location = this.value";

                        ProductVariantSelectionListView.Visible = false;
                        SelectOptionPanel.Visible = true;
                    }
                }
                // SINGLE PRODUCT VARIANT
                else
                {
                    // With a single variant, the hidden field gives the later cart and wish-list
                    // steps the variant ID that a selector would otherwise supply.
                    ProductVariantIDHiddenField.Value = variant.ProductVariantID.ToString();

                    SelectOptionPanel.Visible = false;
                    ProductVariantSelectionListView.Visible = false;
                }


                // ZOOM EFFECTS
                if (Configuration.GalleryProductsZoomActive)
                {
                    // Builds a jQuery ready handler that applies the cloud-zoom plugin to the
                    // gallery list. Its position, size and offset come from configuration. The
                    // large and thumbnail images are found by the `ajs_productzoom` and
                    // `ajs_productthumb` classes.
                    string scriptString = @"$(function() {        
                            $('#displayBigImgList ul').cloudZoom({
                                zoomPosition: '" + Configuration.GalleryProductsZoomEffect + @"',
                                zoomWidth: '" + Configuration.GalleryProductsZoomWidth + @"',
                                zoomHeight: '" + Configuration.GalleryProductsZoomWidth + @"',
                                zoomOffsetX: " + Configuration.GalleryProductsZoomPosition + @",
                                bigImageSelector: 'img.ajs_productzoom',
                                smallImageSelector: 'img.ajs_productthumb'
                            });           
                        });
                    ";

                    // Registered under a fixed type and key, so the script block is emitted once
                    // per page. The plugin script and stylesheet follow through the DNN client
                    // resource manager.
                    Page.ClientScript.RegisterClientScriptBlock(GetType(), "ControlScript_CloudZoom", scriptString, true);
                    DotNetNuke.Web.Client.ClientResourceManagement.ClientResourceManager.RegisterScript(Page, ResolveUrl("~/Resources/Shared/Components/cloud-zoom/cloud-zoom.js"));
                    DotNetNuke.Web.Client.ClientResourceManagement.ClientResourceManager.RegisterStyleSheet(Page, ResolveUrl("~/Resources/Shared/Components/cloud-zoom/cloud-zoom.css"));
                }
            }
            #endregion


            #region PAGE LOAD SECTION

            // Everything that changes state (session, view log, cart, wish list) happens only on
            // the first request; postbacks go to the final branch.
            if (!IsPostBack)
            {
                // SET LAST VIEWED PRODUCT DETAIL PAGE SESSION VALUE
                if (string.IsNullOrEmpty(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction]))
                {
                    // The raw URL is saved only when no page action is present, so a return to the
                    // detail page never carries an add-to-cart or wish-list action.
                    SessionStore.SetValue(Business.Fenrotor.SolmeTec.Global.SessionKeys.LastViewedProductDetailPage, Request.RawUrl);
                }

                // VIEW CART
                if (Configuration.ProductDetailViewCartShow)
                {
                    // The cart link targets the localized tab that hosts the default Cart module
                    // of this portal.
                    ViewCartHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalId, Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.Cart, true));
                }
                else
                {
                    ViewCartHyperLink.Visible = false;
                }

                // CONTINUE SHOPPING
                if (Configuration.ProductDetailContinueShoppingShow)
                {
                    // CONFIGURE CONTINUE SHOPPING BUTTON TO RETURN TO LAST VIEWED PRODUCT LIST PAGE
                    if (Configuration.ProductDetailContinueShoppingNavigateUrl == "0" && !string.IsNullOrEmpty((string)SessionStore.GetValue(Business.Fenrotor.SolmeTec.Global.SessionKeys.LastViewedProductListPage)))
                    {
                        // A setting of "0" means "go back to the last product list seen". It
                        // applies only when that session value exists; otherwise the chain falls
                        // through.
                        ContinueShoppingHyperLink.NavigateUrl = (string)SessionStore.GetValue(Business.Fenrotor.SolmeTec.Global.SessionKeys.LastViewedProductListPage);
                    }
                    else if (!string.IsNullOrEmpty(Configuration.ProductDetailContinueShoppingNavigateUrl) && System.Text.RegularExpressions.Regex.Match(Configuration.ProductDetailContinueShoppingNavigateUrl, @"^[1-9]+\d*$").Success)
                    {
                        ContinueShoppingHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(Int32.Parse(Configuration.ProductDetailContinueShoppingNavigateUrl), PortalId));
                    }
                    else
                    {
                        // The fallback is the localized tab holding the portal's default Product
                        // List module.
                        ContinueShoppingHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalId, Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductList, true));
                    }
                }
                else
                {
                    ContinueShoppingHyperLink.Visible = false;
                }

                // SET LANGUAGE LABELS, CHANGE FOR SUBCLASSES
                OverviewDetailsViewTabLabel.Text = DotNetNuke.Services.Localization.Localization.GetString("OverviewDetailsViewTabLabel.Text", LocalResourceFile);
                // These labels are set in code from the control's resource file. Inheriting
                // controls can change the resource keys they load.
                SpecificationsDetailsViewTabLabel.Text = DotNetNuke.Services.Localization.Localization.GetString("SpecificationsDetailsViewTabLabel.Text", LocalResourceFile);
                TermsDetailsViewTabLabel.Text = DotNetNuke.Services.Localization.Localization.GetString("TermsDetailsViewTabLabel.Text", LocalResourceFile);
                FAQDetailsViewTabLabel.Text = DotNetNuke.Services.Localization.Localization.GetString("FAQDetailsViewTabLabel.Text", LocalResourceFile);
                BuyingGuideDetailsViewTabLabel.Text = DotNetNuke.Services.Localization.Localization.GetString("BuyingGuideDetailsViewTabLabel.Text", LocalResourceFile);
                ReviewsDetailsViewTabLabel.Text = DotNetNuke.Services.Localization.Localization.GetString("ReviewsDetailsViewTabLabel.Text", LocalResourceFile);


                // An action needs both a product and a variant. Without either, the page shows its
                // links and labels and does nothing else.
                if (product != null && variant != null)
                {
                    // LOG PRODUCT VIEW
                    InsertProductView(product, variant);

                    // HANDLE PAGE ACTIONS
                    if (Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction] == ((int)ProductPageActions.AddToCart).ToString() || Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction] == ((int)ProductPageActions.AddToCartRecurring).ToString())
                    {
                        // The cart is reset only when the flag equals "True" exactly
                        // (`Boolean.TrueString`); any other text, such as "true", leaves it
                        // unchanged.
                        if (Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ResetCart] == Boolean.TrueString)
                        {
                            Business.Fenrotor.SolmeTec.CartController.Instance.ResetCart(PortalId, UserInfo, Request.UserHostAddress);
                        }

                        if (!string.IsNullOrEmpty(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity]))
                        {
                            // The quantity is first placed in the text box, so the later `Value`
                            // read and the validators both see what the query string asked for.
                            QuantityDnnNumericTextBox.Text = Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity];
                        }

                        // Booking dates are read with `DateTime.Parse`. A present but unparsable
                        // value throws `FormatException`, and an absent one clears the picker.
                        BookingStartDateDnnDateTimePicker.SelectedDate = !String.IsNullOrEmpty(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.BookingStartDate]) ? (DateTime?)DateTime.Parse(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.BookingStartDate]) : null;
                        BookingStopDateDnnDateTimePicker.SelectedDate = !String.IsNullOrEmpty(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.BookingStopDate]) ? (DateTime?)DateTime.Parse(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.BookingStopDate]) : null;

                        if (!string.IsNullOrEmpty(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DynamicFormResult]))
                        {
                            // The dynamic form result is itself query-string encoded. It is parsed
                            // into name/value pairs and restored into both form containers, so
                            // validation below checks the restored values.
                            var nvc = System.Web.HttpUtility.ParseQueryString(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DynamicFormResult]);

                            Fenrotor.Web.UI.DynamicControls.DynamicForm.RestoreControlValuesFromResult(DynamicFormPlaceHolder, nvc);
                            Fenrotor.Web.UI.DynamicControls.DynamicForm.RestoreControlValuesFromResult(DynamicFormListView, nvc);
                        }

                        // `ProductPartIDs`, `ProductPartSelections` and `ProductPartQuantities`
                        // are parallel by index: entry i of each describes the same part.
                        if (ProductPartIDs.Count > 0)
                        {
                            var productComponentModels = GetProductComponentModels();

                            for (var i = 0; i < ProductPartIDs.Count; i++)
                            {
                                foreach (var productComponentModel in productComponentModels)
                                {
                                    foreach (var productPartModel in productComponentModel.ProductPartModels)
                                    {
                                        // For each requested part ID, every component is searched.
                                        // The `break` statements leave only the loop over that
                                        // component's parts, so the outer loops go on.
                                        if (productPartModel.ProductPartID == ProductPartIDs[i])
                                        {
                                            // A selection is applied only if the list reaches
                                            // index i and the entry is not null. A null entry
                                            // leaves the model's own selection as it was.
                                            if (ProductPartSelections.Count > i)
                                            {
                                                if (ProductPartSelections[i] != null)
                                                {
                                                    productPartModel.Selected = ProductPartSelections[i].Value;
                                                }
                                            }

                                            // A missing selection entry at i also skips the
                                            // quantity. A null quantity skips only the quantity,
                                            // leaving the selection already set.
                                            if (ProductPartSelections.Count <= i)
                                            {
                                                break;
                                            }

                                            if (ProductPartQuantities[i] == null)
                                            {
                                                break;
                                            }

                                            productPartModel.ProductPart.Quantity = ProductPartQuantities[i].Value;
                                            break;
                                        }
                                    }
                                }
                            }

                            // Binding the edited models lets the validators and the shopper see
                            // the restored part choices.
                            ProductComponentListView.DataSource = productComponentModels;
                            ProductComponentListView.DataBind();
                        }

                        // Validates only the add-to-cart group, so controls in other groups cannot
                        // block the add.
                        Page.Validate(AddToCartLinkButton.ValidationGroup);

                        if (Page.IsValid)
                        {
                            // PREPARE DYNAMIC FORM RESULT
                            var dynamicFormResult = new XElement("DynamicFormResult");

                            // Uploaded files go under the module folder in a per-portal path. For
                            // portal 0 it ends in "Portal0/Gateway/Order/".
                            var filesDestinationFolderPath = Request.MapPath(Business.Fenrotor.SolmeTec.Global.FilePaths.ModuleFolder) + "Portal" + PortalId.ToString() + "/Gateway/Order/";
                            // Both form containers write into one `DynamicFormResult` element,
                            // which is stored with the cart line.
                            Fenrotor.Web.UI.DynamicControls.DynamicForm.CollectDynamicFormResult(DynamicFormListView, dynamicFormResult, true, filesDestinationFolderPath);
                            Fenrotor.Web.UI.DynamicControls.DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, dynamicFormResult, true, filesDestinationFolderPath);

                            // Reads `.Value` on the nullable value, so an empty quantity box
                            // throws here instead of adding zero.
                            var quantity = (int)QuantityDnnNumericTextBox.Value.Value;
                            // Booking dates are entered in the portal's time zone and converted to
                            // UTC before they reach the cart.
                            var bookingStartDate = BookingStartDateDnnDateTimePicker.SelectedDate == null ? (DateTime?)null : TimeZoneInfo.ConvertTimeToUtc(BookingStartDateDnnDateTimePicker.SelectedDate.Value, PortalSettings.TimeZone);
                            var bookingStopDate = BookingStopDateDnnDateTimePicker.SelectedDate == null ? (DateTime?)null : TimeZoneInfo.ConvertTimeToUtc(BookingStopDateDnnDateTimePicker.SelectedDate.Value, PortalSettings.TimeZone);

                            // `AddProductToCart` can return several order details. The first one
                            // without a parent is the main line that the part lines attach to.
                            var parentSalesOrderDetail = Business.Fenrotor.SolmeTec.CartController.Instance.AddProductToCart(PortalId, variant, null, quantity, bookingStartDate, bookingStopDate, dynamicFormResult, UserInfo, Request.UserHostAddress, null).Where(sod => !sod.ParentSalesOrderDetailID.HasValue).FirstOrDefault();

                            // Only parts marked selected with a quantity above zero are added.
                            foreach (var productPart in GetProductComponentModels().SelectMany(pcm => pcm.ProductPartModels).Where(ppm => ppm.Selected && ppm.Quantity > 0).Select(ppm => ppm.ProductPart))
                            {
                                // A part's quantity is per unit of the main product, so it is
                                // multiplied. Two of a part with a main quantity of 3 adds 6.
                                Business.Fenrotor.SolmeTec.CartController.Instance.AddProductToCart(PortalId, productPart.ProductVariant, productPart, productPart.Quantity * quantity, null, null, null, UserInfo, Request.UserHostAddress, parentSalesOrderDetail);
                            }

                            // A local return URL takes precedence over the action's default
                            // destination. `false` lets the rest of the page lifecycle run instead
                            // of ending the response.
                            if (IsLocalReturnUrl(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl]))
                            {
                                Response.Redirect(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl], false);
                            }
                            else if(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction] == ((int)ProductPageActions.AddToCart).ToString())
                            {
                                RedirectToCartPage();
                            }
                            else if(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction] == ((int)ProductPageActions.AddToCartRecurring).ToString())
                            {
                                RedirectToCartRecurring();
                            }
                        }
                    }
                    else if (Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction] == ((int)ProductPageActions.AddToWishList).ToString())
                    {
                        // A wish list needs a signed-in user. Anonymous shoppers go to login with
                        // the current URL as the return target, so the action repeats after login.
                        if (!Request.IsAuthenticated)
                        {
                            if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                            {
                                Response.Redirect(DotNetNuke.Common.Globals.LoginURL(System.Web.HttpUtility.UrlEncode(Request.RawUrl), false), false);
                            }
                            else
                            {
                                // A configured login setting is parsed as a tab ID, and a value
                                // that is not an integer throws. The return URL is URL-encoded so
                                // its own query string survives.
                                Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(Int32.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), string.Empty, Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl + "=" + System.Web.HttpUtility.UrlEncode(Request.RawUrl)), false);
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity]))
                            {
                                QuantityDnnNumericTextBox.Text = Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity];
                            }

                            // ADD UPDATE PRODUCT VARIANT TO WISH LIST
                            var wishListID = 0;
                            // Without a wish-list ID, `null` is passed to `SaveToWishList`; with
                            // one, that list is used. The returned ID feeds the manage-wish-list
                            // redirect.
                            if (string.IsNullOrEmpty(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.WishListID]))
                            {
                                wishListID = SaveToWishList(null, (int)QuantityDnnNumericTextBox.Value.Value);
                            }
                            else
                            {
                                wishListID = SaveToWishList(int.Parse(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.WishListID]), (int)QuantityDnnNumericTextBox.Value.Value);
                            }

                            if (IsLocalReturnUrl(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl]))
                            {
                                Response.Redirect(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl], false);
                            }
                            else if (manageWishListTabID > 0)
                            {
                                Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(manageWishListTabID, string.Empty, Business.Fenrotor.SolmeTec.Global.QueryStringKeys.WishListID + "=" + wishListID), false);
                            }
                        }
                    }
                }
            }

            #endregion
            else if (product != null && variant != null)
            {
                // On postback, `BindPostBack` receives a fresh set of component models to rebuild
                // the page state.
                BindPostBack(product, variant, GetProductComponentModels());
            }
        }

        /// <summary>
        /// Decides whether a query-string URL may be used as a redirect target, so redirects stay
        /// on this site.
        /// </summary>
        private bool IsLocalReturnUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            Uri uri;
            // `RelativeOrAbsolute` accepts both "/cart" and full URLs; only text that is neither
            // is rejected.
            if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri))
            {
                return false;
            }

            if (uri.IsAbsoluteUri)
            {
                return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    && string.Equals(uri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
            }

            // A relative URL is rejected if it starts with "//", "/\" or "\". Browsers can read
            // these as a link to another host, as in "//other.host", while "/cart" passes.
            return !(url.StartsWith("//") || url.StartsWith("/\\") || url.StartsWith("\\"));
        }
    }
}
