/*
 * Renders a product detail view and handles the cart and wish-list actions that arrive as
 * query-string page actions. When a variant is present, Page_Load builds either a grouped option
 * selector or a dropdown of per-variant links, and can register an image-zoom script. On first
 * load it localizes the tab captions, sizes the gallery images and sets the breadcrumb. It then
 * may add the variant to the cart or to a wish list and redirect; postbacks only reload the
 * breadcrumb. Return URLs taken from the query string are followed only when IsLocalReturnUrl
 * accepts them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using DotNetNuke.UI.Utilities;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Web.UI.WebControls;
using Telerik.Web.UI;
using Util = Fenrotor.Dnn.Util;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard10
{
    [ControlMethodClass("Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard.Display")]
    public partial class Display : StorefrontPortalModuleBase {
        /// <summary>
        /// Page_Load skips the variant selector, the zoom script, the breadcrumb and every page
        /// action while this or variant is null.
        /// </summary>
        protected Fenrotor.Business.Fenrotor.SolmeTec.Product product;
        /// <summary>
        /// The variant currently shown; it is pre-selected in the dropdown and is the variant added
        /// to the cart.
        /// </summary>
        protected Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant variant;
        /// <summary>
        /// With more than one entry, Page_Load shows a selector; with exactly one, it shows the
        /// variant name in a label instead.
        /// </summary>
        protected System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant> variants;
        protected System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionView> availableProductVariantOptionViews;
        protected System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionView> selectedProductVariantOptionViews;
        protected System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.Gallery> displayGalleries;
        protected System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.Gallery> detailedGalleries;
        protected Fenrotor.Business.Fenrotor.SolmeTec.Code dynamicFormCode;
        protected System.Web.UI.Control dynamicFormControl;
        protected int productDetailTabID;
        /// <summary>
        /// Only a positive value triggers the fallback redirect after a wish-list add; with zero or
        /// less the page simply renders.
        /// </summary>
        protected int manageWishListTabID;

        private void Page_Load(object sender, System.EventArgs e) {
            if (DotNetNuke.Framework.AJAX.IsInstalled()) {
                DotNetNuke.Framework.AJAX.RegisterScriptManager();
            }

            // sets variant selection and price for display
            if (variant != null) {
                // This block runs on every request, postbacks included, so the selector controls
                // are rebuilt each time rather than kept in view state.
                if (variants.Count > 1) {
                    availableProductVariantOptionViews = new ProductVariantOptionController().GetProductVariantOptionViewsByProduct(product.ProductID).ToList();
                    // Counts the variant groups present in the option rows; Distinct relies on
                    // ProductVariantGroup's own equality, so the count reflects distinct groups
                    // only if that type compares by value.
                    int noOfVariantGroups = availableProductVariantOptionViews.Select(g => new ProductVariantGroup {
                        ProductVariantGroupID = g.ProductVariantGroupID,
                        Name = g.ProductVariantGroupName,
                        HelpText = g.ProductVariantGroupHelpText,
                        FieldType = g.ProductVariantGroupFieldType,
                        DisplayOrder = g.ProductVariantGroupDisplayOrder
                    }).Distinct().Count();

                    foreach (var pv1 in variants) {
                        // Narrows the option rows variant by variant, and each pass works on the
                        // list left by the one before. Example: with groups Color and Size and
                        // variants A and B, if A has one row per group the count is 2 and nothing
                        // changes; if B has only a Color row the count is 1, so the list becomes
                        // B's rows plus the ProductVariantID 0 rows and A's rows are dropped.
                        if (availableProductVariantOptionViews.Where(pv =>
                            pv.ProductVariantID == pv1.ProductVariantID ||
                            pv.ProductVariantID == 0).Count() != noOfVariantGroups)
                            availableProductVariantOptionViews = availableProductVariantOptionViews.Where(pv => pv.ProductVariantID == pv1.ProductVariantID || pv.ProductVariantID == 0).ToList();
                    }
                    
                    // Rows that belong to the displayed variant, used to mark its current option
                    // choices.
                    selectedProductVariantOptionViews = availableProductVariantOptionViews.Where(pvov => pvov.ProductVariantID == variant.ProductVariantID).ToList();

                    availableProductVariantOptionViews.Select(pvov => pvov.ProductVariantGroupID).Distinct().ToList();

                    // if number of options is same, e.g. one option per variant group, then display option checkboxes
                    bool willDisplayOptions = true;

                    // The grouped selector is used only if every variant still has at least one
                    // option row after the narrowing above; otherwise the dropdown fallback is
                    // built.
                    foreach (ProductVariant item in variants) {
                        if (!availableProductVariantOptionViews.Exists(pvov => pvov.ProductVariantID == item.ProductVariantID)) {
                            willDisplayOptions = false;
                            break;
                        }
                    }

                    if (willDisplayOptions) {
                        // The list view is bound to this table, so its item template sees these
                        // column names; DisplayOrder is not a column, and the order is carried
                        // only by the order of the rows.
                        DataTable productVariantGroupTable = new DataTable();
                        productVariantGroupTable.Columns.Add("ProductVariantGroupName");
                        productVariantGroupTable.Columns.Add("ProductVariantGroupHelpText");
                        productVariantGroupTable.Columns.Add("ProductVariantGroupID", typeof(int));
                        productVariantGroupTable.Columns.Add("ProductVariantGroupFieldType", typeof(int));

                        // Groups are sorted by DisplayOrder, with ties broken by the localized
                        // group name.
                        List<ProductVariantGroup> pvgList = availableProductVariantOptionViews.Select(g => new ProductVariantGroup {
                            ProductVariantGroupID = g.ProductVariantGroupID,
                            Name = g.ProductVariantGroupName,
                            HelpText = g.ProductVariantGroupHelpText,
                            FieldType = g.ProductVariantGroupFieldType,
                            DisplayOrder = g.ProductVariantGroupDisplayOrder
                        }).Distinct().OrderBy(p => p.DisplayOrder).ThenBy(p => ContentLocale.GetValue(p.Name)).ToList();
                        
                        foreach (ProductVariantGroup pvg in pvgList) {
                            DataRow productVariantGroupRow = productVariantGroupTable.NewRow();

                            productVariantGroupRow["ProductVariantGroupName"] = ContentLocale.GetValue(pvg.Name);
                            productVariantGroupRow["ProductVariantGroupHelpText"] = ContentLocale.GetValue(pvg.HelpText);
                            productVariantGroupRow["ProductVariantGroupID"] = pvg.ProductVariantGroupID;
                            productVariantGroupRow["ProductVariantGroupFieldType"] = pvg.FieldType;

                            productVariantGroupTable.Rows.Add(productVariantGroupRow);
                        }

                        ProductVariantSelectionListView.DataSource = productVariantGroupTable;
                        ProductVariantSelectionListView.DataBind();
                        ProductVariantSelectionListView.Visible = true;

                        // hide variant selection dropdown
                        SelectOptionPanel.Visible = false;
                    } else {
                        // Clearing first keeps rebuilt items from piling up, since this runs on
                        // postbacks too.
                        SelectOptionDropDownList.Items.Clear();

                        foreach (ProductVariant pv in variants) {
                            ListItem li = new ListItem();
                            li.Text = ContentLocale.GetValue(pv.Name);

                            // An empty localized name falls back to a fixed text so the option is
                            // never blank.
                            if (String.IsNullOrEmpty(li.Text)) {
                                li.Text = "no variant name";
                            }

                            List<string> rawParams = new List<string>();

                            // Each option's value is a full page URL that keeps the current query
                            // string but drops tabid and portalid (compared case-insensitively)
                            // and the variant key (compared case-sensitively). AllKeys can hold
                            // null for parameters without a name, and those are left out.
                            foreach (string key in Request.QueryString.AllKeys) {
                                if (key != null) {
                                    string lower = key.ToLower();
                                    if (lower != "tabid" && lower != "portalid" && key != Global.QueryStringKeys.ProductVariantID) {
                                        rawParams.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(Request.QueryString[key]));
                                    }
                                }
                            }

                            // The variant key is appended last, with a value built from the
                            // variant ID and its localized URL name, so each option points at its
                            // own variant.
                            rawParams.Add(Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(
                                                                                                            pv.ProductVariantID.ToString(),
                                                                                                            pv.GetLocalizedUrlNameOrDefault())));

                            // An empty control key gives a URL on the current tab carrying the
                            // assembled parameters.
                            li.Value = DotNetNuke.Common.Globals.NavigateURL("", rawParams.ToArray());

                            // Pre-selects the option of the variant currently shown.
                            if (variant.ProductVariantID == pv.ProductVariantID) {
                                li.Selected = true;
                            }

                            SelectOptionDropDownList.Items.Add(li);
                        }

                        // Choosing an option navigates the browser to that option's URL, so
                        // switching variants is a fresh request rather than a postback.
                        SelectOptionDropDownList.Attributes["onchange"] = "javascript:location.href = this.options[this.selectedIndex].value;";

                        // hide variant group selection list
                        ProductVariantSelectionListView.Visible = false;
                        SelectOptionPanel.Visible = true;
                    }

                    // The name label is hidden because the selector already shows which variant is
                    // chosen.
                    ProductVariantNameLabel.Visible = false;
                } else {
                    ProductVariantNameLabel.Visible = true;
                    ProductVariantNameLabel.Text = ContentLocale.GetValue(variant.Name);
                    // With a single variant there is no selector, so its ID travels in this hidden
                    // field.
                    ProductVariantIDHiddenField.Value = variant.ProductVariantID.ToString();
                    SelectOptionPanel.Visible = false;
                    ProductVariantSelectionListView.Visible = false;
                }

                if (Configuration.GalleryProductsZoomActive) {
                    // The selector is built from ClientID plus a fixed suffix, so it depends on
                    // the hyperlink's client ID following that pattern; configuration values are
                    // placed into the script text as they are.
                    string script = "$(document).ready(function() { $(\"#" + ClientID + "_DisplayGalleryHyperLink\").easyZoom({ effect: \'"
                        + Configuration.GalleryProductsZoomEffect
                        + "\', zoomWidth: " + Configuration.GalleryProductsZoomWidth.ToString()
                        + ", zoomHeight: " + Configuration.GalleryProductsZoomWidth.ToString()
                        + ", position: \'" + Configuration.GalleryProductsZoomPosition.ToString() + "\' }); });";
                    // The script is registered under one key per control type, so it is added to
                    // the page once.
                    Page.ClientScript.RegisterClientScriptBlock(GetType(), "easyzoom", script, true);

                    DotNetNuke.Web.Client.ClientResourceManagement.ClientResourceManager.RegisterScript(Page, ResolveUrl("ClientDependency/easyzoom.min.js"));
                    DotNetNuke.Web.Client.ClientResourceManagement.ClientResourceManager.RegisterStyleSheet(Page, ResolveUrl("ClientDependency/easyzoom.css"));
                }
            }
            
            if (!IsPostBack) {
                // Only URLs without a page action are stored, so action URLs that add items and
                // redirect are never recorded as the last viewed page.
                if (String.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.PageAction])) {
                    SessionStore.SetValue(Global.SessionKeys.LastViewedProductDetailPage, Request.RawUrl);
                }
                // The tab strip must hold a tab whose value equals each ProductPartType name,
                // because the returned tab is used directly.
                DetailsViewDnnTabStrip.FindTabByValue(ProductPartType.Specification.ToString()).Text = DotNetNuke.Services.Localization.Localization.GetString("Specification.Text", LocalResourceFile);
                DetailsViewDnnTabStrip.FindTabByValue(ProductPartType.Description.ToString()).Text = DotNetNuke.Services.Localization.Localization.GetString("Description.Text", LocalResourceFile);
                DetailsViewDnnTabStrip.FindTabByValue(ProductPartType.KeyFeatures.ToString()).Text = DotNetNuke.Services.Localization.Localization.GetString("KeyFeatures.Text", LocalResourceFile);
                DetailsViewDnnTabStrip.FindTabByValue(ProductPartType.HowToUse.ToString()).Text = DotNetNuke.Services.Localization.Localization.GetString("HowToUse.Text", LocalResourceFile);
                DetailsViewDnnTabStrip.FindTabByValue(ProductPartType.Warranty.ToString()).Text = DotNetNuke.Services.Localization.Localization.GetString("Warranty.Text", LocalResourceFile);
                DetailsViewDnnTabStrip.FindTabByValue(ProductPartType.Other.ToString()).Text = DotNetNuke.Services.Localization.Localization.GetString("Other.Text", LocalResourceFile);

                // apply gallery settings
                DisplayGalleryHyperLink.Width = System.Web.UI.WebControls.Unit.Pixel(Configuration.GalleryProductsDisplayWidth);
                DetailedGalleryImage.Width = System.Web.UI.WebControls.Unit.Pixel(Configuration.GalleryProductsDetailedWidth);

                if (product != null && variant != null) {
                    // sets breadcrumb
                    LoadBreadCrumb(product, variant);

                    // PageAction is compared as the enum's integer value written as text, for
                    // example the number for AddToCart rather than its name.
                    if (Request.QueryString[Global.QueryStringKeys.PageAction] == ((int) PageAction.AddToCart).ToString() || Request.QueryString[Global.QueryStringKeys.PageAction] == ((int) PageAction.BuyNow).ToString()) {
                        if (Request.QueryString[Global.QueryStringKeys.ResetCart] == bool.TrueString) {
                            // The cart is reset before the add only when ResetCart is exactly
                            // bool.TrueString, "True".
                            CartController.Instance.ResetCart(PortalId, UserInfo, Request.UserHostAddress);
                        }

                        if (!String.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity])) {
                            // The quantity is copied into the box before validation so that the
                            // value read for the cart add reflects the query string.
                            QuantityDnnNumericTextBox.Text = Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity];
                        }

                        if (!String.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.DynamicFormResult])) {
                            // DynamicFormResult holds a query-string-encoded set of control
                            // values; it is restored into both form containers so that validation
                            // and collection see the supplied values.
                            NameValueCollection result = HttpUtility.ParseQueryString(Request.QueryString[Global.QueryStringKeys.DynamicFormResult]);
                            DynamicForm.RestoreControlValuesFromResult(DynamicFormPlaceHolder, result);
                            DynamicForm.RestoreControlValuesFromResult(DynamicFormListView, result);
                        }

                        // check if input is valid
                        Page.Validate(Configuration.GeneralValidationGroup);

                        // When validation fails nothing is added, and the page renders normally.
                        if (Page.IsValid) {
                            // collect user supplied values
                            XElement dynamicFormXml = new XElement("DynamicForms");
                            // The path is the module folder on disk plus a per-portal folder; for
                            // PortalId 3 it ends in "Portal-3\".
                            string appPath = Request.MapPath(Global.FilePaths.ModuleFolder) + "Portal-" + PortalId + "\\";
                            DynamicForm.CollectDynamicFormResult(DynamicFormListView, dynamicFormXml, true, appPath);
                            DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, dynamicFormXml, true, appPath);

                            // The quantity box's numeric value is cast to int for the cart add.
                            CartController.Instance.AddProductToCart(
                                PortalId, variant, null, (int)QuantityDnnNumericTextBox.Value,
                                null, null, dynamicFormXml, UserInfo, Request.UserHostAddress, null);

                            // redirect to return URL, if there was one
                            if (IsLocalReturnUrl(Request.QueryString[Global.QueryStringKeys.ReturnUrl])) {
                                // Redirect with false does not end the response, so the return is
                                // what stops the rest of Page_Load from running.
                                Response.Redirect(Request.QueryString[Global.QueryStringKeys.ReturnUrl], false);
                                return;
                            } else if (Request.QueryString[Global.QueryStringKeys.PageAction] == ((int) PageAction.AddToCart).ToString()) {
                                // redirect to shopping cart
                                RedirectToCart();
                                return;
                            } else if (Request.QueryString[Global.QueryStringKeys.PageAction] == ((int) PageAction.BuyNow).ToString()) {
                                // redirect to checkout
                                RedirectToCheckout();
                                return;
                            }
                        }
                    } else if (Request.QueryString[Global.QueryStringKeys.PageAction] == ((int) PageAction.AddToWishList).ToString()) {
                        // Anonymous users are sent to log in with the current URL as the return
                        // target, so they come back to this same add-to-wish-list request.
                        if (!Request.IsAuthenticated) {
                            if (String.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl)) {
                                Response.Redirect(DotNetNuke.Common.Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false), false);
                                return;
                            } else {
                                // GeneralNavigationLoginUrl is read as a tab ID here, parsed with
                                // int.Parse and localized for the portal.
                                Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(Fenrotor.Dnn.Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), String.Empty, Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl)), false);
                                return;
                            }
                        } else {
                            if (!String.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity])) {
                                QuantityDnnNumericTextBox.Text = Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity];
                            }

                            int wishListItemID = 0;

                            if (String.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.WishListID])) {
                                // With no WishListID in the query string, null is passed;
                                // otherwise the parsed ID is passed.
                                wishListItemID = AddProductToWishList(null, (int)QuantityDnnNumericTextBox.Value);
                            } else {
                                wishListItemID = AddProductToWishList(int.Parse(Request.QueryString[Global.QueryStringKeys.WishListID]), (int)QuantityDnnNumericTextBox.Value);
                            }

                            if (IsLocalReturnUrl(Request.QueryString[Global.QueryStringKeys.ReturnUrl])) {
                                Response.Redirect(Request.QueryString[Global.QueryStringKeys.ReturnUrl], false);
                                return;
                            } else if (manageWishListTabID > 0) {
                                // The ID returned by AddProductToWishList is passed under the
                                // WishListID key.
                                Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(manageWishListTabID, String.Empty, Global.QueryStringKeys.WishListID + "=" + wishListItemID), false);
                                return;
                            }
                        }
                    }
                }
            } else {
                // On postback the breadcrumb is rebuilt because the product data may have changed.
                if (product != null && variant != null) {
                    // reload breadcrumb after data updates
                    ReloadBreadCrumb(product, variant);
                }
            }
        }

        private bool IsLocalReturnUrl(string url) {
            if (String.IsNullOrEmpty(url)) {
                return false;
            }
            if (url[0] == '/') {
                // "//host" and "/\host" are read by browsers as links to another host, so a
                // leading slash passes only when the next character is not a slash or backslash; a
                // lone "/" passes.
                return url.Length == 1 || (url[1] != '/' && url[1] != '\\');
            }
            if (url.StartsWith("~/")) {
                return true;
            }
            Uri absolute;
            // Only the scheme and host are compared, so a different port on the same host still
            // passes.
            return Uri.TryCreate(url, UriKind.Absolute, out absolute)
                && (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps)
                && String.Equals(absolute.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }
    }
}
