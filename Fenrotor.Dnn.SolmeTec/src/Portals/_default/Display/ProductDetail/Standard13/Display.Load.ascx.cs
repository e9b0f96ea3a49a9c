/*
 * Runs on each load of the product detail page. When a variant is known, it builds the variant
 * chooser and, when zoom is enabled, registers the zoom script and stylesheet. The chooser is
 * either a list view of option groups or a drop-down whose items are links to each variant. On
 * first load it sets the tab labels and binds the detail tabs, then acts on the PageAction query
 * value: 1 or 2 adds the variant to the cart and redirects, and 3 adds it to a wish list after
 * requiring login. Postbacks only rebind the tabs. IsLocalUrl decides whether a ReturnUrl from the
 * query string may be followed, and it is checked before every ReturnUrl redirect.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Common;
using AJAX = DotNetNuke.Framework.AJAX;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Web.Client.ClientResourceManagement;
using DotNetNuke.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Web.UI.DynamicControls;
using SalesOrderDetail = Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderDetail;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard13
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region "Protected Event Handlers"

        private void Page_Load(object sender, EventArgs e)
        {
            // ScriptManager registration is skipped entirely when the AJAX framework is absent.
            if (AJAX.IsInstalled())
            {
                AJAX.RegisterScriptManager();
            }
            // All chooser and zoom setup depends on the inherited variant, product and variants
            // fields; with no variant, only the first-load and postback branches below run.
            if (variant != null)
            {
                if (variants.Count > 1)
                {
                    availableProductVariantOptionViews =
                        new ProductVariantOptionController().GetProductVariantOptionViewsByProduct(
                            product.ProductID).ToList();

                    // Counts the distinct option groups across the product; for example, Color and
                    // Size give 2, and a fully described variant should then have 2 option rows.
                    int variantGroupCount =
                        availableProductVariantOptionViews.Select(p => p.ProductVariantGroupID).Distinct().Count();
                    foreach (ProductVariant pv in variants)
                    {
                        // If any variant has fewer or more rows than there are groups, the rows
                        // marked unavailable are dropped; a null Available counts as available.
                        // Repeating the filter for further mismatched variants changes nothing
                        // more.
                        if (
                            availableProductVariantOptionViews.Where(
                                p => p.ProductVariantID == pv.ProductVariantID).Count() != variantGroupCount)
                        {
                            availableProductVariantOptionViews =
                                availableProductVariantOptionViews.Where(p => p.Available ?? true).ToList();
                        }
                    }

                    // Keeps only the option rows of the currently chosen variant.
                    selectedProductVariantOptionViews =
                        availableProductVariantOptionViews.Where(p => p.ProductVariantID == variant.ProductVariantID).
                            ToList();
                    availableProductVariantOptionViews.Select(p => p.ProductVariantID).Distinct().ToList();

                    bool displayAsSelectionTable = true;
                    // The group table is used only when every variant still has at least one
                    // option row after the filtering above; one variant left with none switches to
                    // the drop-down.
                    foreach (ProductVariant pv in variants)
                    {
                        if (!availableProductVariantOptionViews.Exists(p => p.ProductVariantID == pv.ProductVariantID))
                        {
                            displayAsSelectionTable = false;
                            break;
                        }
                    }
                    if (displayAsSelectionTable)
                    {
                        // The table gets one row per distinct option group, carrying its localized
                        // name, help text, ID and field type for the list view's item templates.
                        DataTable dt = new DataTable();
                        dt.Columns.Add("Name");
                        dt.Columns.Add("HelpText");
                        dt.Columns.Add("ProductVariantGroupID", typeof (int));
                        dt.Columns.Add("FieldType", typeof (int));

                        // Groups are ordered by ID, then by localized name, so the rows keep a
                        // stable order between requests.
                        foreach (
                            ProductVariantGroup pvOptionGroup in (from p in availableProductVariantOptionViews
                                                                  select p.ProductVariantGroup).Distinct().OrderBy(
                                                                      p => p.ProductVariantGroupID).ThenBy(p => p.Name.GetValue()))
                        {
                            DataRow dr = dt.NewRow();
                            dr["Name"] = pvOptionGroup.Name.GetValue();
                            dr["HelpText"] = pvOptionGroup.HelpText.GetValue();
                            dr["ProductVariantGroupID"] = pvOptionGroup.ProductVariantGroupID;
                            dr["FieldType"] = pvOptionGroup.FieldType;
                            dt.Rows.Add(dr);
                        }

                        ProductVariantSelectionListView.DataSource = dt;
                        ProductVariantSelectionListView.DataBind();
                        ProductVariantSelectionListView.Visible = true;
                        // The list view and the drop-down panel are made mutually exclusive here
                        // and in the else branch.
                        SelectOptionPanel.Visible = false;
                    }
                    else
                    {
                        // Clearing first stops items from being appended to those already present
                        // when Page_Load runs again on a postback.
                        SelectOptionDropDownList.Items.Clear();
                        foreach (ProductVariant pv in variants)
                        {
                            ListItem li = new ListItem();
                            li.Text = pv.Name.GetValue();
                            // Variants with an empty localized name fall back to the
                            // DefaultProductVariantText resource.
                            if (string.IsNullOrEmpty(li.Text))
                            {
                                li.Text = GetLocalResourceObject("DefaultProductVariantText.Text") as string;
                            }
                            List<string> queryString = new List<string>();
                            // Copies the current query string except null keys, the page action,
                            // the return URL and the variant ID. This way a link never repeats an
                            // add-to-cart action or carries the old variant; PageAction and
                            // ReturnUrl are compared after lower-casing the key, while the variant
                            // ID key is compared as it is.
                            foreach (string key in Request.QueryString.AllKeys)
                            {
                                if (key != null && key.ToLower() != Global.QueryStringKeys.PageAction &&
                                    key.ToLower() != Global.QueryStringKeys.ReturnUrl &&
                                    key != Global.QueryStringKeys.ProductVariantID)
                                {
                                    queryString.Add(HttpUtility.UrlEncode(key) + '=' +
                                                    HttpUtility.UrlEncode(Request.QueryString[key]));
                                }
                            }
                            // Appends this variant's ID, combined with its localized URL name by
                            // Util.OptimizeQueryValue and URL-encoded.
                            queryString.Add(Global.QueryStringKeys.ProductVariantID + '=' +
                                            Server.UrlEncode(Util.OptimizeQueryValue(pv.ProductVariantID.ToString(),
                                                                                     pv.GetLocalizedUrlNameOrDefault
                                                                                         ())));
                            // Each item's value is a full page URL for that variant rather than a
                            // bare ID.
                            li.Value = Globals.NavigateURL("", queryString.ToArray());

                            // Pre-selects the item for the variant currently shown.
                            if (variant.ProductVariantID == pv.ProductVariantID)
                            {
                                li.Selected = true;
                            }

                            SelectOptionDropDownList.Items.Add(li);
                        }
                        SelectOptionDropDownList.Attributes["Navigate"] = "True";
                        ProductVariantSelectionListView.Visible = false;
                        SelectOptionPanel.Visible = true;
                    }

                }
                else
                {
                    // With a single variant there is nothing to choose, so its ID goes into the
                    // hidden field and both choosers are hidden.
                    ProductVariantIDHiddenField.Value = variant.ProductVariantID.ToString();
                    SelectOptionPanel.Visible = false;
                    ProductVariantSelectionListView.Visible = false;
                }
                if (Configuration.GalleryProductsZoomActive)
                {
                    // Builds a document-ready call to InitializechangeProductview with the
                    // configured zoom effect, width and position values as quoted string
                    // arguments.
                    string javaScript =
                        "$(document).ready(function(){InitializechangeProductview('" +
                        Configuration.GalleryProductsZoomEffect + "','" + Configuration.GalleryProductsZoomWidth + "','" +
                        Configuration.GalleryProductsZoomWidth + "','" + Configuration.GalleryProductsZoomPosition +
                        "');});";
                    // The fixed key "zoomViewsScript" means the block is emitted at most once per
                    // page.
                    Page.ClientScript.RegisterClientScriptBlock(GetType(), "zoomViewsScript", javaScript, true);
                    ClientResourceManager.RegisterScript(Page,
                                                         ResolveUrl(Global.FilePaths.ModuleFolder + "ZoomMagic/zoomifyVews.js"));
                    ClientResourceManager.RegisterStyleSheet(Page,
                                                             ResolveUrl(Global.FilePaths.ModuleFolder +
                                                                        "ZoomMagic/zoomStyle.css"));
                }
            }
            if (!IsPostBack)
            {
                // Only plain product views are remembered, so a stored URL never carries a
                // PageAction that would repeat a cart or wish-list step when revisited.
                if (string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.PageAction]))
                {
                    SessionStore.SetValue(Global.SessionKeys.LastViewedProductDetailPage, Request.RawUrl);
                }

                OverviewDetailsViewTabLabel.Text = Localization.GetString("OverviewDetailsViewTabLabel.Text", LocalResourceFile);
                SpecificationsDetailsViewTabLabel.Text =
                    Localization.GetString("SpecificationsDetailsViewTabLabel.Text", LocalResourceFile);
                TermsDetailsViewTabLabel.Text = Localization.GetString("TermsDetailsViewTabLabel.Text", LocalResourceFile);
                FAQDetailsViewTabLabel.Text = Localization.GetString("FAQDetailsViewTabLabel.Text", LocalResourceFile);
                BuyingGuideDetailsViewTabLabel.Text =
                    Localization.GetString("BuyingGuideDetailsViewTabLabel.Text", LocalResourceFile);
                ReviewsDetailsViewTabLabel.Text = Localization.GetString("ReviewsDetailsViewTabLabel.Text", LocalResourceFile);


                if (product != null && variant != null)
                {
                    BindProductDetailTabs(product, variant);
                    // PageAction is compared as text, so only exactly "1" or "2" triggers the
                    // add-to-cart path.
                    if ((Request.QueryString[Global.QueryStringKeys.PageAction] == 1.ToString()) ||
                        (Request.QueryString[Global.QueryStringKeys.PageAction] == 2.ToString()))
                    {
                        // The cart is reset before adding only when ResetCart is exactly "True",
                        // compared case-sensitively.
                        if (Request.QueryString[Global.QueryStringKeys.ResetCart] == "True")
                        {
                            CartController.Instance.ResetCart(PortalId, UserInfo, Request.UserHostAddress);
                        }

                        // A quantity in the query string overrides the text box, so the value cast
                        // below comes from the link when one is given.
                        if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity]))
                        {
                            QuantityDnnNumericTextBox.Text = Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity];
                        }

                        // Dynamic form answers travel as one query-encoded value; they are
                        // restored into both containers before validation so the validators see
                        // them.
                        if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.DynamicFormResult]))
                        {
                            NameValueCollection dynamicFormResult =
                                HttpUtility.ParseQueryString(Request.QueryString[Global.QueryStringKeys.DynamicFormResult]);
                            DynamicForm.RestoreControlValuesFromResult(DynamicFormPlaceHolder, dynamicFormResult);
                            DynamicForm.RestoreControlValuesFromResult(DynamicFormListView, dynamicFormResult);
                        }

                        // If the ProductVariant validation group fails, nothing is added and no
                        // redirect happens, so the page renders with its validation messages.
                        Page.Validate(Fenrotor.Business.Fenrotor.SolmeTec.Global.ValidateGroup.ProductVariant);
                        if (Page.IsValid)
                        {
                            XElement xml = new XElement("DynamicFormResults");
                            // Uploaded data is placed under the module folder's
                            // Sites\{PortalId}\Data\ path; for portal 0 that is …\Sites\0\Data\.
                            string mapPath = Request.MapPath(Global.FilePaths.ModuleFolder) + "Sites\\" + PortalId + "\\Data\\";
                            // Both containers write into the same DynamicFormResults element,
                            // which is stored with the cart line.
                            DynamicForm.CollectDynamicFormResult(DynamicFormListView, xml, true, mapPath);
                            DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, xml, true, mapPath);

                            CartController.Instance.AddProductToCart(PortalId, variant, null,
                                                                     (int) QuantityDnnNumericTextBox.Value.Value, null,
                                                                     null, xml, UserInfo, Request.UserHostAddress, null);
                            // A local ReturnUrl wins over the cart and checkout pages. Redirect is
                            // called with false, so it does not end the request, and each return
                            // stops the rest of Page_Load from running.
                            if (IsLocalUrl(Request.QueryString[Global.QueryStringKeys.ReturnUrl]))
                            {
                                Response.Redirect(Request.QueryString[Global.QueryStringKeys.ReturnUrl], false);
                                return;
                            }
                            if (Request.QueryString[Global.QueryStringKeys.PageAction] == 1.ToString())
                            {
                                RedirectToShoppingCartPage();
                                return;
                            }
                            if (Request.QueryString[Global.QueryStringKeys.PageAction] == 2.ToString())
                            {
                                RedirectToCheckoutPage();
                                return;
                            }
                        }
                    }
                    else if (Request.QueryString[Global.QueryStringKeys.PageAction] == 3.ToString())
                    {
                        // Adding to a wish list needs a signed-in user. Anonymous users are sent
                        // to a login page with the current raw URL encoded as the return target,
                        // so the action resumes after login.
                        if (!Request.IsAuthenticated)
                        {
                            // An empty login setting falls back to the portal's default login URL.
                            if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                            {
                                Response.Redirect(
                                    Globals.LoginURL(
                                        HttpUtility.UrlEncode(Request.RawUrl), false), false);
                                return;
                            }
                            // Otherwise the setting is parsed as a tab ID, mapped to its localized
                            // tab, and given the current URL as ReturnUrl.
                            Response.Redirect(
                                Globals.NavigateURL(
                                    Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId),
                                    null, Global.QueryStringKeys.ReturnUrl + '=' +
                                          HttpUtility.UrlEncode(Request.RawUrl)), false);
                            return;
                        }

                        if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity]))
                        {
                            QuantityDnnNumericTextBox.Text = Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity];
                        }

                        // Overwritten by both branches below; UpdateWishList returns the ID of the
                        // wish list that received the item.
                        int wishListID = 0;

                        // Without a WishListID in the query string, UpdateWishList is called with
                        // null; otherwise the given ID is parsed as an integer and passed on.
                        if (string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.WishListID]))
                        {

                            wishListID = UpdateWishList(null,
                                                        (int)
                                                        QuantityDnnNumericTextBox.Value.
                                                            Value);
                        }
                        else
                        {
                            wishListID = UpdateWishList(int.Parse(Request.QueryString[Global.QueryStringKeys.WishListID]), (int)QuantityDnnNumericTextBox.Value.Value);
                        }

                        // The same ReturnUrl check as the cart path; if no local return URL exists
                        // and manageWishListTabID is not positive, the page renders normally.
                        if (IsLocalUrl(Request.QueryString[Global.QueryStringKeys.ReturnUrl]))
                        {
                            Response.Redirect(Request.QueryString[Global.QueryStringKeys.ReturnUrl], false);
                            return;
                        }
                        if (manageWishListTabID > 0)
                        {
                            Response.Redirect(Globals.NavigateURL(manageWishListTabID, null,
                                                                  Global.QueryStringKeys.WishListID + '=' + wishListID), false);
                            return;
                        }
                    }
                }
            }
            else if (product != null && variant != null)
            {
                // Postbacks rebind the detail tabs so they are present when events are handled. On
                // first load BindProductDetailTabs sets them up instead.
                RebindProductDetailTabs(product, variant);
            }
        }

        /// <summary>
        /// Accepts only targets that stay on this site: relative paths, or absolute http and https
        /// URLs whose host equals the request host, compared case-insensitively.
        /// </summary>
        private bool IsLocalUrl(string url)
        {
            // A missing or empty URL never counts as local, so callers fall through to their
            // default redirect.
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            string trimmed = url.Trim();
            // Rejects strings starting with two slashes in any mix of / and \, such as
            // //example.org, which browsers treat as a link to another host.
            if (trimmed.Length > 1 && (trimmed[0] == '/' || trimmed[0] == '\\') &&
                (trimmed[1] == '/' || trimmed[1] == '\\'))
            {
                return false;
            }
            Uri uri;
            // Text that Uri cannot parse in either form is rejected.
            if (!Uri.TryCreate(trimmed, UriKind.RelativeOrAbsolute, out uri))
            {
                return false;
            }
            if (!uri.IsAbsoluteUri)
            {
                // A relative string without a colon passes. One with a colon passes only if a '/',
                // '?' or '#' appears before its first colon; for example, "/cart?x=a:b" has '/' at
                // index 0 and ':' at index 9, so it is accepted.
                return trimmed.IndexOf(':') < 0 || trimmed.IndexOf(':') > trimmed.IndexOfAny(new[] { '/', '?', '#' }) && trimmed.IndexOfAny(new[] { '/', '?', '#' }) >= 0;
            }
            // Absolute URLs must use http or https and name the host the request arrived on; any
            // other scheme or host returns false.
            return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) &&
                   string.Equals(uri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
