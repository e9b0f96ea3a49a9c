/*
 * Renders a product detail module and acts on links that add the shown variant to a cart or a wish
 * list. On every load it builds a variant selector from the product, variant and variants members:
 * either a grouped option list bound from a DataTable, or a drop-down whose item values are
 * navigation URLs. When zoom is configured it also registers jqzoom. On the first request only, it
 * labels the tabs and sizes the images, then handles PageAction 1 or 2 (validate, add to cart,
 * redirect) or 3 (log in if needed, add to wish list, redirect). IsLocalReturnUrl decides whether
 * the ReturnUrl query value may be used as a redirect target.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Web.UI.WebUserControls.Dnn;
using Telerik.Web.UI;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Web.Client.ClientResourceManagement;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using Fenrotor.Data.Linq;
using Fenrotor.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard11
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// The selector and zoom setup run on every request, postbacks included. The cart,
        /// wish-list and session work afterwards runs only on the first request, and postbacks only
        /// refresh the last-viewed session entry.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            //
            // Load AJAX
            //

            if (AJAX.IsInstalled())
            {
                // The script manager is registered only when AJAX is reported as installed, so a
                // page without AJAX still loads.
                AJAX.RegisterScriptManager();
            }


            //
            // Load
            //

            if (this.variant != null)
            {
                // With more than one variant the customer must choose one. With a single variant
                // the else branch just shows its name and puts its ID in the hidden field.
                if (this.variants.Count > 1)
                {
                    // Starts from every option view of the product and stores them in the field;
                    // the loop below may narrow this list.
                    this.availableProductVariantOptionViews =
                        new ProductVariantOptionController().GetProductVariantOptionViewsByProduct(this.product.ProductID).ToList();

                    // Counts distinct groups, so a product with Color and Size groups gives 2. A
                    // variant that has one option in each group then matches exactly 2 views.
                    int totalProductVariantGroupsCount = this.availableProductVariantOptionViews.Select(pvov => pvov.ProductVariantGroup)
                        .Distinct().Count();

                    //
                    // Reduce product variants displayed to variants on other selected options
                    // only for displayed options and exists
                    // Allow the ability to display available options using combined selected and available.
                    //
                    foreach (ProductVariant pv in variants)
                    {
                        // A variant whose match count differs from the group count narrows the
                        // shared list to views for which both Exists checks pass with that
                        // variant's ID. Each narrowing is applied to the already narrowed list, so
                        // the cuts add up across variants. For example, with 2 groups, a variant
                        // that matches only its Color view triggers a cut.
                        if (availableProductVariantOptionViews
                            .Where(pvov => pv.HasOption(pvov.ProductVariantGroup, pvov.ProductVariantOption))
                            .Count() != totalProductVariantGroupsCount)
                        {
                            this.availableProductVariantOptionViews =
                                this.availableProductVariantOptionViews.Where(
                                    pvov =>
                                    pvov.ExistsByVariantIDAndGroupID(pv.ProductVariantID,
                                                    pvov.ProductVariantGroup.ProductVariantGroupID)
                                    && pvov.ExistsByVariantIDAndOptionID(pv.ProductVariantID,
                                                    pvov.ProductVariantOption.ProductVariantOptionID)
                                    ).ToList();
                        }
                    }
                    //
                    // Keep the handle of relevant options.
                    //
                    this.selectedProductVariantOptionViews =
                        this.availableProductVariantOptionViews.Where(
                            pvov => variant.HasOption(pvov.ProductVariantGroup, pvov.ProductVariantOption)).ToList();

                    // Possible Options
                    var ProductVariantGroupIDsFound = availableProductVariantOptionViews.Select(pvov => pvov.ProductVariantGroup.ProductVariantGroupID).Distinct().ToList();

                    //
                    // Display All Variants
                    //
                    Boolean displayAllVariants = true;
                    // Stays true only if each variant still has at least one of its options in the
                    // remaining views. The first variant with none switches the page to the plain
                    // drop-down.
                    foreach (ProductVariant pv in variants)
                    {
                        if (availableProductVariantOptionViews
                            .Exists(pvov => pv.HasOption(pvov.ProductVariantGroup, pvov.ProductVariantOption)) == false)
                        {
                            // One variant without options is enough, so the break skips checking
                            // the rest.
                            displayAllVariants = false;
                            break;
                        }
                    }

                    // Grouped selector: one row per option group, bound to the list view.
                    if (displayAllVariants)
                    {
                        // These literal column names must equal the Global.DatabaseColumns names
                        // used on the rows below, or the row assignments throw.
                        DataTable productVariantSelectionsDataTable = new DataTable();
                        productVariantSelectionsDataTable.Columns.Add("Name");
                        productVariantSelectionsDataTable.Columns.Add("HelpText");
                        // The group ID is typed int so item templates can read it as a number.
                        productVariantSelectionsDataTable.Columns.Add("ProductVariantGroupID", typeof(int));
                        productVariantSelectionsDataTable.Columns.Add("FieldType", typeof(int));

                        // Groups are de-duplicated, then ordered by DisplayOrder and, on ties, by
                        // their localized name.
                        foreach (ProductVariantGroup pvg in availableProductVariantOptionViews
                            .Select(pvov => pvov.ProductVariantGroup).Distinct().OrderBy(g => g.DisplayOrder).ThenBy(g => ContentLocale.GetValue(g.Name)))
                        {
                            DataRow newRow = productVariantSelectionsDataTable.NewRow();

                            // Name and help text are resolved through ContentLocale, so the rows
                            // hold localized text, not raw stored values.
                            newRow[Global.DatabaseColumns.ProductVariantGroup.Name] = ContentLocale.GetValue(pvg.Name);
                            newRow[Global.DatabaseColumns.ProductVariantGroup.HelpText] = ContentLocale.GetValue(pvg.HelpText);
                            newRow[Global.DatabaseColumns.ProductVariantGroup.ProductVariantGroupID] = pvg.ProductVariantGroupID;
                            newRow[Global.DatabaseColumns.ProductVariantGroup.FieldType] = pvg.FieldType;

                            productVariantSelectionsDataTable.Rows.Add(newRow);
                        }

                        // Binding happens on every load, not only the first, because the narrowed
                        // option lists are rebuilt on each request.
                        ProductVariantSelectionListView.DataSource = productVariantSelectionsDataTable;
                        ProductVariantSelectionListView.DataBind();

                        ProductVariantSelectionListView.Visible = true;
                        // The list view and the drop-down panel are mutually exclusive; each
                        // branch shows one and hides the other.
                        SelectOptionPanel.Visible = false;

                    }
                    else
                    {
                        // Reset
                        SelectOptionDropDownList.Items.Clear();

                        // Populate the variants
                        foreach (ProductVariant pv in variants)
                        {
                            // Each item's value is a full URL to this page for that variant, so
                            // choosing an item navigates instead of posting back.
                            ListItem li = new ListItem();
                            li.Text = ContentLocale.GetValue(pv.Name);
                            if (String.IsNullOrEmpty(li.Text))
                            {
                                // Variants whose localized name is empty still get visible text in
                                // the list.
                                li.Text = @"(Empty)";
                            }

                            List<String> parameters = new List<string>();
                            // Copies the current query string except "id" and "p11_pvoid"
                            // (compared case-insensitively) and the variant ID key (compared
                            // exactly). The variant key is then added once for this item. Keys
                            // that are null, as in a bare "?flag", are skipped.
                            foreach (String key in Request.QueryString.AllKeys)
                            {
                                if (key != null && key.ToLower() != "id" && key.ToLower() != "p11_pvoid" && key != Global.QueryStringKeys.ProductVariantID)
                                {
                                    // Both key and value are URL-encoded, so values holding & or =
                                    // keep their meaning.
                                    parameters.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(Request.QueryString[key]));
                                }
                            }
                            // The variant parameter value comes from Util.OptimizeQueryValue,
                            // given the variant ID and its localized URL name, and is URL-encoded.
                            parameters.Add(Global.QueryStringKeys.ProductVariantID + "=" +
                                           Server.UrlEncode(Util.OptimizeQueryValue(pv.ProductVariantID.ToString(),
                                                                                    pv.GetLocalizedUrlNameOrDefault())));

                            // An empty control key makes NavigateURL point at the current tab with
                            // the given parameters.
                            li.Value = Globals.NavigateURL("", parameters.ToArray());

                            // The item for the variant now on display is preselected, so the list
                            // reflects the page.
                            if (variant.ProductVariantID == pv.ProductVariantID)
                            {
                                li.Selected = true;
                            }

                            // Add the Option
                            SelectOptionDropDownList.Items.Add(li);
                        }

                        // The browser goes to the selected item's URL when the selection changes,
                        // which loads the page for that variant.
                        SelectOptionDropDownList.Attributes["onchange"] = "javascript:location.href = this.options[this.selectedIndex].value";

                        // Whichever selector is shown, the separate variant name label is hidden
                        // in the multi-variant case.
                        ProductVariantSelectionListView.Visible = false;
                        SelectOptionPanel.Visible = true;
                    }

                    //
                    // Hide
                    //
                    ProductVariantNameLabel.Visible = false;

                }
                else
                {
                    //
                    // Single Variant
                    //

                    ProductVariantNameLabel.Visible = true;
                    // Only one variant exists, so its localized name is shown as plain text.
                    ProductVariantNameLabel.Text = ContentLocale.GetValue(this.variant.Name);

                    // The hidden field carries the variant ID only in this single-variant branch.
                    ProductVariantIDHiddenField.Value = this.variant.ProductVariantID.ToString();

                    // Both selectors are hidden because there is nothing to choose.
                    SelectOptionPanel.Visible = false;
                    ProductVariantSelectionListView.Visible = false;
                }

                //
                // Handle Zoom configuration
                //
                if (Configuration.GalleryProductsZoomActive)
                {
                    // Builds the jqzoom setup from configuration. The position value is inserted
                    // as raw script text after "title: false,", so it must be valid object-literal
                    // text or empty.
                    String zoomScript = "$().ready(function() { " +
                        "$('a.productImageStorefront').jqzoom({ zoomType: '" + Configuration.GalleryProductsZoomEffect + "'," +
                            "zoomWidth: " + Configuration.GalleryProductsZoomWidth + "," +
                            "zoomHeight: " + Configuration.GalleryProductsZoomWidth + "," +
                            "title: false," +
                            Configuration.GalleryProductsZoomPosition +
                        "});" +
                    "});";

                    // The key "script-jqzoom" with this type means the block is emitted at most
                    // once per page.
                    Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "script-jqzoom", zoomScript, true);

                    // The plugin script and its stylesheet are registered only when zoom is
                    // active.
                    ClientResourceManager.RegisterScript(Page, ResolveUrl(Global.FilePaths.Jquery.JqZoomScript));
                    ClientResourceManager.RegisterStyleSheet(Page, ResolveUrl(Global.FilePaths.Jquery.JqZoomStyleSheet));

                }

            }





            // Everything below the tabs depends on query-string actions and is done once per
            // visit, not on postbacks.
            if (!IsPostBack)
            {
                // Only URLs without a PageAction are stored as the last viewed detail page, so the
                // stored URL never carries a cart or wish-list action.
                if (string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.PageAction]))
                {
                    SessionStore.SetValue(Global.SessionKeys.LastViewedProductDetailPage, Request.RawUrl);
                }

                //
                // Information Tabs
                //

                DetailsViewDnnTabStrip.FindTabByValue(Global.ViewNamesTab.Details).Text =
                    DotNetNuke.Services.Localization.Localization.GetString("details.Text", LocalResourceFile);
                // Each tab value must exist in the strip, because the found tab is dereferenced
                // directly.
                DetailsViewDnnTabStrip.FindTabByValue(Global.ViewNamesTab.Specification).Text =
                    DotNetNuke.Services.Localization.Localization.GetString("specification.Text", LocalResourceFile);
                DetailsViewDnnTabStrip.FindTabByValue(Global.ViewNamesTab.Accessories).Text =
                    DotNetNuke.Services.Localization.Localization.GetString("accessories.Text", LocalResourceFile);
                DetailsViewDnnTabStrip.FindTabByValue(Global.ViewNamesTab.ProductVariantsList).Text =
                    DotNetNuke.Services.Localization.Localization.GetString("variants.Text", LocalResourceFile);
                DetailsViewDnnTabStrip.FindTabByValue(Global.ViewNamesTab.GalleryImages).Text =
                    DotNetNuke.Services.Localization.Localization.GetString("images.Text", LocalResourceFile);
                // Labels come from this module's local resource file, keyed by the "*.Text" names.
                DetailsViewDnnTabStrip.FindTabByValue(Global.ViewNamesTab.ProductReview).Text =
                    DotNetNuke.Services.Localization.Localization.GetString("reviews.Text", LocalResourceFile);

                //
                // Image Size Management
                //
                DisplayGalleryHyperLink.Width = Unit.Pixel(Configuration.GalleryProductsDisplayWidth);
                // The gallery link and the detailed image get fixed pixel widths from
                // configuration.
                DetailedGalleryImage.Width = Unit.Pixel(Configuration.GalleryProductsDetailedWidth);

                //
                // Manage the Submit Button
                // PageAction = can be used for external links to define the behaviour on the PageLoad
                //
                if (this.product != null && this.variant != null)
                {
                    // Records the product and variant as last viewed before any action runs.
                    UpdateProductToLastProductViewedSession(product, variant);

                    // PageAction is compared as text, so only exactly "1" or "2" starts an add to
                    // cart.
                    if (Request.QueryString[Global.QueryStringKeys.PageAction] == 1.ToString() ||
                        Request.QueryString[Global.QueryStringKeys.PageAction] == 2.ToString())
                    {
                        // With ResetCart=1 the cart is emptied first, so the link leaves only this
                        // variant in it.
                        if (Request.QueryString[Global.QueryStringKeys.ResetCart] == "1")
                        {
                            CartController.Instance.ResetCart(
                                PortalId, UserInfo, Request.UserHostAddress);
                        }

                        if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity]))
                        {
                            // A quantity from the query string overrides the box; it is read back
                            // through the box's Value below.
                            QuantityDnnNumericTextBox.Text = Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity];
                        }

                        if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.DynamicFormResult]))
                        {
                            // The DynamicFormResult value is itself a query string, parsed into
                            // name/value pairs and restored into both form containers.
                            var queryString = HttpUtility.ParseQueryString(
                                Request.QueryString[Global.QueryStringKeys.DynamicFormResult]);
                            DynamicForm.RestoreControlValuesFromResult(DynamicFormPlaceHolder, queryString);
                            DynamicForm.RestoreControlValuesFromResult(DynamicFormListView, queryString);
                        }

                        // Validation of the AddToCart group runs after the values are restored, so
                        // required dynamic fields filled from the link count as filled.
                        Page.Validate(Global.ValidationGroups.AddToCart);

                        if (Page.IsValid)
                        {
                            XElement dynamicFormResult = new XElement(Global.DynamicFormResult.XmlNames.DynamicFormResult);
                            // The backup folder is the mapped module folder, plus the backup
                            // subfolder, plus the portal ID and a backslash, for example ending in
                            // "\0\" for portal 0.
                            string dynamicFormDatabaseBackupFolder = Request.MapPath(Global.FilePaths.ModuleFolder) +
                                                                    Global.FilePaths.ProductPortalDatabaseBackupFolder +
                                                                    PortalId + @"\";

                            // Results from the list view and then the placeholder are collected
                            // into the same XElement.
                            DynamicForm.CollectDynamicFormResult(DynamicFormListView, dynamicFormResult, true,
                                                                 dynamicFormDatabaseBackupFolder);
                            DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, dynamicFormResult, true,
                                                                 dynamicFormDatabaseBackupFolder);

                            // The box's double value is cast to int, which truncates, so 2.7
                            // becomes 2.
                            CartController.Instance.AddProductToCart(PortalId,
                                                                     variant,
                                                                     null,
                                                                     (int) QuantityDnnNumericTextBox.Value.Value,
                                                                     null,
                                                                     null,
                                                                     dynamicFormResult,
                                                                     UserInfo,
                                                                     Request.UserHostAddress,
                                                                     null);

                            // Redirect order: a local ReturnUrl wins, otherwise action 1 goes to
                            // the cart and action 2 to checkout.
                            if (IsLocalReturnUrl(Request.QueryString[Global.QueryStringKeys.ReturnUrl]))
                            {
                                // Redirect with false does not end the response, so each redirect
                                // is followed by a return to stop further processing.
                                Response.Redirect(Request.QueryString[Global.QueryStringKeys.ReturnUrl], false);
                                return;
                            }
                            else if (Request.QueryString[Global.QueryStringKeys.PageAction] == 1.ToString())
                            {
                                ProceedToShoppingCart();
                                return;
                            }
                            else if (Request.QueryString[Global.QueryStringKeys.PageAction] == 2.ToString())
                            {
                                ProceedToCheckout();
                                return;
                            }
                        }

                    }
                    else if (Request.QueryString[Global.QueryStringKeys.PageAction] == 3.ToString())
                    {
                        // A wish list needs a user, so anonymous visitors are sent to log in with
                        // this URL as the return target. Coming back there runs action 3 again.
                        if (!Request.IsAuthenticated)
                        {
                            // With no configured login page the standard DNN login URL is used;
                            // otherwise the setting is treated as a tab ID.
                            if (String.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                            {
                                Response.Redirect(DotNetNuke.Common.Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false), false);
                                return;
                            }
                            else
                            {
                                // int.Parse throws if the configured login value is not numeric.
                                Response.Redirect(
                                    DotNetNuke.Common.Globals.NavigateURL(
                                        Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl),
                                                               PortalId), null,
                                        Global.QueryStringKeys.ReturnUrl +
                                        "="
                                        + HttpUtility.UrlEncode(Request.RawUrl)), false);
                                return;
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity]))
                            {
                                QuantityDnnNumericTextBox.Text = Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity];
                            }

                            // Without a WishListID in the query, null is passed to
                            // AddProductToWishList; otherwise the parsed ID is passed.
                            int wishListId = 0;
                            if (string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.WishListID]))
                            {
                                wishListId = AddProductToWishList(null,
                                                                  (int)QuantityDnnNumericTextBox.Value.Value);
                            }
                            else
                            {
                                // Int32.Parse throws on a non-numeric WishListID.
                                wishListId = AddProductToWishList(Int32.Parse(Request.QueryString[Global.QueryStringKeys.WishListID]),
                                                                  (int) QuantityDnnNumericTextBox.Value.Value);
                            }

                            // A local ReturnUrl wins; otherwise the user goes to the wish-list
                            // management tab with the returned list ID, if that tab is set.
                            if (IsLocalReturnUrl(Request.QueryString[Global.QueryStringKeys.ReturnUrl]))
                            {
                                Response.Redirect(Request.QueryString[Global.QueryStringKeys.ReturnUrl], false);
                                return;
                            }
                            else if (manageWishListTabID > 0)
                            {
                                // When manageWishListTabID is not positive, no redirect happens
                                // and the page renders normally.
                                Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(manageWishListTabID,
                                                                                        null,
                                                                                        Global.QueryStringKeys.WishListID + "=" + wishListId), false);
                                return;
                            }
                        }
                    }
                }
            }
            else
            {
                if (this.product != null && this.variant != null)
                {
                    // On postback only the stored last-viewed entry is refreshed; no query-string
                    // action is replayed.
                    RefreshLastProductViewedSession(product, variant);
                }
            }

        }

        /// <summary>
        /// Returns true for three kinds of URL: absolute http or https URLs on the request's own
        /// host, app-relative "~/" paths, and relative URLs without a scheme. Everything else gives
        /// false.
        /// </summary>
        private bool IsLocalReturnUrl(string url)
        {
            // Empty, whitespace-only, or control-character text (such as a tab or newline) is
            // rejected before any parsing.
            if (string.IsNullOrWhiteSpace(url) || url.Any(char.IsControl))
            {
                return false;
            }

            // Trimming happens after the control-character check, so surrounding spaces are
            // tolerated but embedded control characters are not.
            url = url.Trim();

            Uri absoluteUri;
            // Any absolute URI is decided here: the scheme must be http or https and the host must
            // match the request host, ignoring case.
            if (Uri.TryCreate(url, UriKind.Absolute, out absoluteUri))
            {
                return (absoluteUri.Scheme == Uri.UriSchemeHttp || absoluteUri.Scheme == Uri.UriSchemeHttps) &&
                       string.Equals(absoluteUri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
            }

            // App-relative paths always resolve within this application.
            if (url.StartsWith("~/"))
            {
                return true;
            }

            // Text starting with two slashes or backslashes is read by browsers as a host, so it
            // is rejected.
            if (url.Length > 1 && (url[0] == '/' || url[0] == '\\') && (url[1] == '/' || url[1] == '\\'))
            {
                return false;
            }

            // A colon is allowed only after a slash. "/a:b" passes (slash at 0, colon at 2),
            // "page?x=1" passes (no colon), and "abc:def" fails.
            return url.IndexOf(':') < 0 || (url.IndexOf('/') >= 0 && url.IndexOf('/') < url.IndexOf(':'));
        }
    }
}
