/*
 * Renders the product detail view of a storefront module and handles the add-to-cart and
 * add-to-wishlist actions that arrive as query-string requests. Page_Load first builds a variant
 * chooser: it keeps only variants whose options can be matched to every variant group. If all
 * variants survive, it binds an option-group list; otherwise it falls back to a drop-down of
 * per-variant page URLs. On the first load it sets the tab captions, records the product as
 * recently viewed and dispatches on the page-action query value. IsLocalUrl limits the ReturnUrl
 * redirects that follow a cart or wishlist action to same-host or relative targets.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard15
{
    #region Using Directives
    using DotNetNuke.Framework;
    using DotNetNuke.Framework.JavaScriptLibraries;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.UI.Utilities;
    using DotNetNuke.Web.Client.ClientResourceManagement;
    using DotNetNuke.Common;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Entities.Users.Social;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web;
    using Telerik.Web.UI;
    using System.Xml.Linq;
    using Fenrotor.Data.Dnn;
    using Fenrotor.Web.UI.DynamicControls;
    using Global = Fenrotor.Business.Fenrotor.SolmeTec.Global;
    using System.Web.UI.WebControls;
    using System.Collections.Specialized;
    #endregion

    public partial class Display : StorefrontPortalModuleBase
    {
        #region Page Events
        /// <summary>
        /// All variant and action handling below reads this.product, this.variant and
        /// this.variants, so they must already be set before this handler runs; a null variant
        /// skips the selector and the action switch alike.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            // The AJAX script manager is registered before any controls are bound, so the
            // partial-rendering pieces of the page have it available.
            if (AJAX.IsInstalled())
            {
                AJAX.RegisterScriptManager();
            }

            #region Product Variant
            if (this.variant != null)
            {
                // Only products with two or more variants need a chooser; a single variant is
                // handled in the else branch at the end of this region.
                if (this.variants.Count > 1)
                {
                    // Available Product Variant Options Selection
                    this.availableProductVariantOptionViews = new ProductVariantOptionController().GetProductVariantOptionViewsByProduct(this.product.ProductID).ToList();
                    // The number of variant groups the product uses, counted after mapping each
                    // option view to a group and removing duplicates by ProductVariantGroup
                    // equality; for example, Color and Size give 2.
                    int productVariantGroupCount = this.availableProductVariantOptionViews.Select(p => new ProductVariantGroup() { ProductVariantGroupID = p.ProductVariantGroupID, Name = p.ProductVariantGroupName, HelpText = p.ProductVariantGroupHelpText, FieldType = p.ProductVariantGroupFieldType, DisplayOrder = p.ProductVariantGroupDisplayOrder }).Distinct().Count();

                    // Each variant with an incomplete set of options has its views removed from
                    // availableProductVariantOptionViews, so the selector cannot offer it.
                    foreach (ProductVariant productVariant in this.variants)
                    {
                        // If the variant has one option per group, count the available views whose
                        // option ID is one of its options; otherwise count the views it owns.
                        // Example with 2 groups: a variant with only a Color option owns 1 view, 1
                        // != 2, so it is dropped.
                        if (this.availableProductVariantOptionViews.Where(
                            p =>
                                (
                                    (
                                        productVariantGroupCount != productVariant.ProductVariantOptionViews.Count() && p.ProductVariantID == productVariant.ProductVariantID
                                    )
                                    ||
                                    (
                                        productVariantGroupCount == productVariant.ProductVariantOptionViews.Count() && productVariant.ProductVariantOptionViews.Where(q => q.ProductVariantOptionID == p.ProductVariantOptionID).Count() > 0
                                    )
                                )
                            ).Count() != productVariantGroupCount)
                        {
                            // Filtering reassigns the list instead of removing items in place, so
                            // later variants in this loop are tested against the already reduced
                            // list.
                            this.availableProductVariantOptionViews = this.availableProductVariantOptionViews.Where(p => p.ProductVariantID != productVariant.ProductVariantID).ToList();
                        }
                    }
                    // These are the options of the variant currently shown, used to mark which
                    // choice is preselected.
                    this.selectedProductVariantOptionViews = this.availableProductVariantOptionViews.Where(p => p.ProductVariantID == this.variant.ProductVariantID).ToList();

                    // Selected Product Variat Options Selection
                    List<int> selectedOptionOrders = this.availableProductVariantOptionViews.Select(p => p.DisplayOrder).Distinct().ToList();

                    // A combination is complete only while every variant still has at least one
                    // option view after the filtering above; a single dropped variant switches the
                    // page to the drop-down.
                    bool combinationsComplete = true;
                    foreach (ProductVariant productVariant in this.variants)
                    {
                        if (!this.availableProductVariantOptionViews.Exists(p => p.ProductVariantID == productVariant.ProductVariantID))
                        {
                            combinationsComplete = false;
                            break;
                        }
                    }

                    if (combinationsComplete)
                    {
                        // Use a DataTable to preserve the order.
                        DataTable dataTable = new DataTable();
                        // Name and HelpText are untyped string columns, while the group ID and
                        // field type are stored as int for the item template.
                        dataTable.Columns.Add(ProductVariantGroup.ColumnNames.Name);
                        dataTable.Columns.Add(ProductVariantGroup.ColumnNames.HelpText);
                        dataTable.Columns.Add(ProductVariantGroup.ColumnNames.ProductVariantGroupID, typeof(int));
                        dataTable.Columns.Add(ProductVariantGroup.ColumnNames.FieldType, typeof(int));
                        // The groups are rebuilt from the surviving views, de-duplicated and
                        // sorted by group DisplayOrder, then by Name, so each group gets exactly
                        // one row in display order.
                        foreach (
                            ProductVariantGroup productVariantGroup in
                                this.availableProductVariantOptionViews.Select(p => new ProductVariantGroup()
                                {
                                    ProductVariantGroupID = p.ProductVariantGroupID,Name = p.ProductVariantGroupName,
                                    HelpText = p.ProductVariantGroupHelpText,FieldType = p.ProductVariantGroupFieldType,
                                    DisplayOrder = p.ProductVariantGroupDisplayOrder
                                }).Distinct().OrderBy(p => p.DisplayOrder).ThenBy(p => p.Name?.ToString())
                            )
                        {
                            DataRow dataRow = dataTable.NewRow();
                            // Name and help text are passed through ContentLocale so the row holds
                            // the text for the current content language, not the stored key.
                            dataRow["Name"] = ContentLocale.GetValue(
                                productVariantGroup.Name);
                            dataRow["HelpText"] = ContentLocale.GetValue(
                                productVariantGroup.HelpText);
                            dataRow["ProductVariantGroupID"] = productVariantGroup.ProductVariantGroupID;
                            dataRow["FieldType"] = productVariantGroup.FieldType;

                            dataTable.Rows.Add(dataRow);
                        }

                        // Pass the data table to the databound list view.
                        this.ProductVariantSelectionListView.DataSource = dataTable;
                        this.ProductVariantSelectionListView.DataBind();
                        this.ProductVariantSelectionListView.Visible = true;
                        // The option-group list and the drop-down panel are mutually exclusive;
                        // exactly one of them is visible after this branch.
                        this.SelectOptionPanel.Visible = false;
                    }
                    else
                    {
                        // Items are cleared first because Page_Load runs again on postbacks, and
                        // this branch would otherwise append duplicate entries each time.
                        this.SelectOptionDropDownList.Items.Clear();
                        foreach (ProductVariant productVariant in this.variants)
                        {
                            ListItem productVariantListItem = new ListItem();

                            productVariantListItem.Text = ContentLocale.GetValue(productVariant.Name);
                            // A variant whose localized name is empty is still listed, captioned
                            // with the not-available text so the entry is never blank.
                            if (string.IsNullOrEmpty(productVariantListItem.Text))
                            {
                                productVariantListItem.Text = Resources.Locale.ProductNotAvailableText;
                            }
                            List<string> queryVariables = new List<string>();
                            // Every current query parameter is carried into the variant's URL
                            // except the module keys mid and ctl (compared case-insensitively) and
                            // the existing variant ID key, which is replaced below.
                            foreach (string queryStringKey in this.Request.QueryString.AllKeys)
                            {
                                if (queryStringKey != null && queryStringKey.ToLower() != "mid" && queryStringKey.ToLower() != "ctl" && queryStringKey != Global.QueryStringKeys.ProductVariantID)
                                {
                                    queryVariables.Add(HttpUtility.UrlEncode(queryStringKey) + "=" + HttpUtility.UrlEncode(this.Request.QueryString[queryStringKey]));
                                }
                            }

                            // The variant ID is appended last, combined with the localized URL
                            // name by Util.OptimizeQueryValue, so each item links to the same page
                            // showing that variant.
                            queryVariables.Add(Global.QueryStringKeys.ProductVariantID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())));

                            // The item's value is a full navigation URL, not an ID; the onchange
                            // script below depends on this to jump straight to it.
                            productVariantListItem.Value = Globals.NavigateURL(string.Empty, queryVariables.ToArray());
                            // The currently displayed variant is preselected so the drop-down
                            // reflects the page it sits on.
                            if (this.variant.ProductVariantID == productVariant.ProductVariantID)
                            {
                                productVariantListItem.Selected = true;
                            }

                            this.SelectOptionDropDownList.Items.Add(productVariantListItem);
                        }
                        // Changing the selection navigates the browser to the chosen variant's URL
                        // in place of a postback.
                        this.SelectOptionDropDownList.Attributes["onchange"] = "window.location.href=this.value;";

                        this.ProductVariantSelectionListView.Visible = false;
                        this.SelectOptionPanel.Visible = true;
                    }
                }
                else
                {
                    // With one variant there is nothing to choose, so its ID is stored in the
                    // hidden field and both selectors are hidden.
                    this.ProductVariantIDHiddenField.Value = this.variant.ProductVariantID.ToString();
                    this.SelectOptionPanel.Visible = false;
                    this.ProductVariantSelectionListView.Visible = false;
                }

                // The zoom script and its resources are registered only when gallery zoom is
                // enabled in the configuration, and only inside the non-null variant block.
                if (Configuration.GalleryProductsZoomActive)
                {
                    // Zoom settings from Configuration are spliced into the script text; the
                    // CloudZoom plugin is attached when the element with ID ImageZoom is clicked,
                    // not on page ready.
                    string script = @"
                    // <![CDATA[
                        $(function () {
                            $(""#ImageZoom"").click(function () {
                                $('.cloud-zoom, .cloud-zoom-gallery').CloudZoom({ zoomEffect : '" + Configuration.GalleryProductsZoomEffect + @"', zoomWidth : '" + Configuration.GalleryProductsZoomWidth + @"', zoomHeight : '" + Configuration.GalleryProductsZoomWidth + @"', zoomPosition : '" + Configuration.GalleryProductsZoomPosition + @"' });
                            });
                        });
                    // ]]>";
                    // The key CloudZoomScript lets the page register the block once per request,
                    // and the last argument makes ASP.NET wrap it in script tags.
                    Page.ClientScript.RegisterClientScriptBlock(GetType(), "CloudZoomScript", script, true);
                    ClientResourceManager.RegisterScript(Page, ResolveUrl("~/Portals/_default/Modules/Storefront/cloud-zoom/cloud-zoom.1.0.2.min.js"));
                    ClientResourceManager.RegisterStyleSheet(Page, ResolveUrl("~/Portals/_default/Modules/Storefront/cloud-zoom/cloud-zoom.1.0.2.css"));
                }
            }
            #endregion

            // Query-string actions and tab captions are handled only on the first request;
            // postbacks only refresh the recently viewed entry.
            if (!this.IsPostBack)
            {
                // The URL is saved as the last viewed detail page only when no page action is
                // present, so an add-to-cart or wishlist link is never stored and replayed.
                if (string.IsNullOrEmpty(this.Request.QueryString[Global.QueryStringKeys.PageAction]))
                {
                    this.SessionStore.SetValue(Global.SessionKeys.LastViewedProductDetailPage, this.Request.RawUrl);
                }

                // Overview Tab Title
                OverviewDetailsViewTabLabel.Text = Localization.GetString("OverviewDetailsViewTabText", LocalResourceFile);
                
                // Specifications Tab Title
                SpecificationsDetailsViewTabLabel.Text = Localization.GetString("SpecificationsDetailsViewTabText", LocalResourceFile);

                // Terms Tab Title
                TermsDetailsViewTabLabel.Text = Localization.GetString("TermsDetailsViewTabText", LocalResourceFile);

                // FAQ Tab Title
                FAQDetailsViewTabLabel.Text = Localization.GetString("FAQDetailsViewTabText", LocalResourceFile);

                // Buying Guide Tab Title
                BuyingGuideDetailsViewTabLabel.Text = Localization.GetString("BuyingGuideDetailsViewTabText", LocalResourceFile);

                // Reviews Tab Title
                this.ReviewsDetailsViewTabLabel.Text = Localization.GetString("ReviewsDetailsViewTabText", LocalResourceFile);


                // Both product and variant must be resolved, since the recently viewed record and
                // every action below use them.
                if (this.product != null && this.variant != null)
                {

                    LoadRecentlyViewedProduct(product, variant);

                    // Action 1 adds to cart then checks out, action 2 adds to cart then checks out
                    // as a guest, action 3 adds to a wishlist; any other value does nothing.
                    switch (this.Request.QueryString[Global.QueryStringKeys.PageAction])
                    {
                        // Reset Shopping Cart
                        case "1":
                        case "2":

                            // The cart is reset only when the ResetCart value is exactly the
                            // lowercase string true.
                            if (this.Request.QueryString[Global.QueryStringKeys.ResetCart] == "true")
                            {
                                CartController.Instance.ResetCart(base.PortalId, base.UserInfo, Request.UserHostAddress);
                            }

                            // A quantity in the query string is copied into the numeric box
                            // because the add-to-cart call later reads the box's Value, not the
                            // query.
                            if (!string.IsNullOrEmpty(this.Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity]))
                            {
                                this.QuantityDnnNumericTextBox.Text = this.Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity];
                            }

                            // The DynamicFormResult value is itself a query-string-encoded
                            // collection; it is parsed and written back into both dynamic form
                            // containers so validation sees those values.
                            if (!string.IsNullOrEmpty(this.Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DynamicFormResult]))
                            {
                                NameValueCollection dynamicFormResult = HttpUtility.ParseQueryString(this.Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DynamicFormResult]);
                                DynamicForm.RestoreControlValuesFromResult(this.DynamicFormPlaceHolder, dynamicFormResult);
                                DynamicForm.RestoreControlValuesFromResult(this.DynamicFormListView, dynamicFormResult);
                            }

                            // Validation runs against the default validation group; if it fails,
                            // nothing is added and no redirect happens, leaving the page to show
                            // the errors.
                            this.Page.Validate(Fenrotor.Business.Fenrotor.SolmeTec.Global.DefaultValidationGroup);
                            if (this.Page.IsValid)
                            {
                                XElement dynamicFormResultXml = new XElement("dynamicFormResult");

                                // Uploaded form files are placed under the module's Account folder
                                // in a subfolder named by portal ID.
                                string rootFolder = this.Request.MapPath(Global.FilePaths.ModuleFolder) + "Account/" + PortalId + "/";
                                DynamicForm.CollectDynamicFormResult(this.DynamicFormListView, dynamicFormResultXml, true, rootFolder);
                                DynamicForm.CollectDynamicFormResult(this.DynamicFormPlaceHolder, dynamicFormResultXml, true, rootFolder);

                                // The collected form values travel with the cart line as XML,
                                // together with the quantity taken from the numeric box.
                                CartController.Instance.AddProductToCart(PortalId, this.variant, null, (int)(QuantityDnnNumericTextBox.Value), null, null, dynamicFormResultXml, UserInfo, this.Request.UserHostAddress, null);

                                // A ReturnUrl wins over checkout; it is followed only when
                                // IsLocalUrl accepts it, otherwise the action number decides the
                                // next step.
                                if (this.IsLocalUrl(this.Request.QueryString[Global.QueryStringKeys.ReturnUrl]))
                                {
                                    // Passing false does not end the response, so the rest of the
                                    // page lifecycle still runs after the redirect is queued.
                                    this.Response.Redirect(this.Request.QueryString[Global.QueryStringKeys.ReturnUrl], false);
                                }
                                else
                                {
                                    if (this.Request.QueryString[Global.QueryStringKeys.PageAction] == "1")
                                    {
                                        this.ProceedToCheckout();
                                    }
                                    else
                                    {
                                        if (this.Request.QueryString[Global.QueryStringKeys.PageAction] == "2")
                                        {
                                            this.ProceedToCheckoutAsGuest();
                                        }
                                    }
                                }
                            }
                            // When none of the branches redirects (for example, failed
                            // validation), the detail page renders normally.
                            break;

                        // Add variant/product to wishlist
                        case "3":

                            // Wishlists need a signed-in user; anonymous visitors are sent to log
                            // in with the current URL as the return target, so the action repeats
                            // after login.
                            if (!this.Request.IsAuthenticated)
                            {
                                // With no configured login page the default login URL is used;
                                // otherwise the setting is parsed with int.Parse as a tab ID and
                                // localized for the portal.
                                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                                {
                                    this.Response.Redirect(Globals.LoginURL(HttpUtility.UrlEncode(this.Request.RawUrl), false), false);
                                }
                                else
                                {
                                    this.Response.Redirect(Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), base.PortalId), string.Empty, Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(this.Request.RawUrl)), false);
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(this.Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity]))
                                {
                                    this.QuantityDnnNumericTextBox.Text = this.Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity];
                                }

                                int wishListID = 0;
                                // Without a WishListID in the query the helper gets null;
                                // otherwise it gets the parsed ID. In both cases the box quantity
                                // is passed and the resulting wishlist ID is returned.
                                if (string.IsNullOrEmpty(this.Request.QueryString[Global.QueryStringKeys.WishListID]))
                                {
                                    wishListID = CreateWishListForCurrentUser(null, (int)(QuantityDnnNumericTextBox.Value));
                                }
                                else
                                {
                                    wishListID = CreateWishListForCurrentUser(int.Parse(this.Request.QueryString[Global.QueryStringKeys.WishListID]), (int)(QuantityDnnNumericTextBox.Value));
                                }

                                // After the wishlist update, a local ReturnUrl wins; otherwise,
                                // when a wishlist management tab is known, the user lands there
                                // with the new wishlist ID in the query.
                                if (this.IsLocalUrl(this.Request.QueryString[Global.QueryStringKeys.ReturnUrl]))
                                {
                                    this.Response.Redirect(this.Request.QueryString[Global.QueryStringKeys.ReturnUrl], false);
                                }
                                else if (manageWishListTabID > 0)
                                {
                                    this.Response.Redirect(Globals.NavigateURL(manageWishListTabID, string.Empty, Global.QueryStringKeys.WishListID + "=" + wishListID), false);
                                }
                            }
                            break;
                    }
                }
            }
            else if (this.product != null && this.variant != null)
            {
                // On postbacks the recently viewed entry is refreshed instead of loaded again.
                UpdateRecentlyView(product, variant);
            }
        }

        #endregion

        /// <summary>
        /// Returns true only for URLs that stay on this site: an absolute http or https URL with
        /// the request's host, or a string that does not parse as absolute and does not start like
        /// a protocol-relative or backslash path.
        /// </summary>
        private bool IsLocalUrl(string url)
        {
            // Null or empty means there is no return target, so callers fall back to their default
            // navigation.
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            Uri absoluteUri;
            if (Uri.TryCreate(url, UriKind.Absolute, out absoluteUri))
            {
                return (absoluteUri.Scheme == Uri.UriSchemeHttp || absoluteUri.Scheme == Uri.UriSchemeHttps)
                    && string.Equals(absoluteUri.Host, this.Request.Url.Host, StringComparison.OrdinalIgnoreCase);
            }

            // Leading // and /\ are rejected because browsers can read them as a link to another
            // host; a leading backslash is rejected too, while a plain path such as /cart passes.
            return !url.StartsWith("//") && !url.StartsWith("/\\") && !url.StartsWith("\\");
        }
    }
}
