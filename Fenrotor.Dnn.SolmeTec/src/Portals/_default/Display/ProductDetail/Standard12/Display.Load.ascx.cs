/*
 * Runs the product detail page's load step for a storefront module. When a current variant exists,
 * it builds the variant picker. If every variant has a full set of option rows, a per-group option
 * list is bound. Otherwise a drop-down is shown, with one link per variant that reloads the page.
 * It also registers a zoom script when that is configured. On first load it remembers the page,
 * sets localized tab labels, carries out any cart or wish-list action named in the query string,
 * and then redirects. On postback it only refreshes the recently viewed entry, and
 * IsLocalReturnUrl gates every redirect to a caller-supplied return URL.
 */
#region Import

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using DotNetNuke.Framework.JavaScriptLibraries;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Mail;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Web.Client;
using DotNetNuke.Web.Client.ClientResourceManagement;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Web.UI.DynamicControls;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using System.Web;
using System.Web.UI;
using Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard;

#endregion

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard12
{
    public partial class Display : StorefrontPortalModuleBase
    {

        #region EventHandlers

        /// <summary>
        /// The variant picker is rebuilt on every request, postbacks included. Only the block under
        /// !IsPostBack reads the page action and changes the cart or wish list.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            //Continue only if we have the component
            if (DotNetNuke.Framework.AJAX.IsInstalled())
            {
                // Registers the script manager only when the AJAX component is present.
                DotNetNuke.Framework.AJAX.RegisterScriptManager();
            }

            if (variant != null)
            {                
                // With a single variant there is nothing to choose, so the else branch just stores
                // that variant's id in the hidden field.
                if (variants.Count > 1)
                {
                    availableProductVariantOptionViews = new ProductVariantOptionController().GetProductVariantOptionViewsByProduct(product.ProductID).ToList();
                    // A variant counts as complete only when it has one option row per distinct
                    // group. For example, with groups Color and Size this count is 2, so a variant
                    // that has only a Color row fails the test below.
                    int numberOfOptionGroup = availableProductVariantOptionViews.Select(x => x.ProductVariantGroup).Distinct().Count();

                    foreach (ProductVariant pv in variants)
                    {
                        // Drops every row of an incomplete variant, so later lookups treat that
                        // variant as having no options at all.
                        if (availableProductVariantOptionViews.Where(x => x.ProductVariantID == pv.ProductVariantID).Count() != numberOfOptionGroup)
                        {
                            availableProductVariantOptionViews = availableProductVariantOptionViews.Where(x => x.ProductVariantID != pv.ProductVariantID).ToList();
                        }
                    }

                    // Holds the current variant's rows. The list is empty if the current variant
                    // was incomplete and its rows were removed above.
                    selectedProductVariantOptionViews = availableProductVariantOptionViews.Where(x => x.ProductVariantID == variant.ProductVariantID).ToList();

                    // Any variant with no remaining rows cannot be reached through the per-group
                    // selector. For example, if one of three variants lacks its Size row, this
                    // ends false and the drop-down fallback is used instead.
                    bool fullVariantOptionMatch = true;
                    foreach (ProductVariant pv in variants)
                    {
                        if (!availableProductVariantOptionViews.Exists(new Predicate<ProductVariantOptionView>(delegate(ProductVariantOptionView x) { return x.ProductVariantID == pv.ProductVariantID; })))
                        {
                            fullVariantOptionMatch = false;
                            break;
                        }
                    }

                    if (fullVariantOptionMatch)
                    {
                        // Builds one row per option group for the list view, carrying the group id
                        // and field type that the template needs to render each group's input.
                        DataTable dt = new DataTable();
                        dt.Columns.Add("Name");
                        dt.Columns.Add("HelpText");
                        dt.Columns.Add("ProductVariantGroupID", typeof(int));
                        dt.Columns.Add("FieldType", typeof(int));

                        // Groups are ordered by DisplayOrder; groups with the same DisplayOrder
                        // are then sorted by their localized name.
                        foreach (ProductVariantGroup pvg in availableProductVariantOptionViews
                            .Select(x => x.ProductVariantGroup)
                            .Distinct()
                            .OrderBy(x => x.DisplayOrder)
                            .ThenBy(x => x.Name.GetValue()))
                        {
                            DataRow dr = dt.NewRow();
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
                        // In the fallback, each item's value is a complete page URL for that
                        // variant rather than a variant id.
                        SelectOptionDropDownList.Items.Clear();
                        foreach (ProductVariant pv in variants)
                        {
                            ListItem item = new ListItem();
                            item.Text = pv.Name.GetValue();

                            // Variants whose localized name is empty still get a visible entry.
                            if (string.IsNullOrEmpty(item.Text))
                            {
                                item.Text = "No Label";
                            }

                            List<string> queryStringCollection = new List<string>();

                            // Copies the current query values into the new URL, except language,
                            // tabid and the variant key. Language and tabid are matched
                            // case-insensitively, while the variant key is matched exactly. Null
                            // keys, which come from bare query values without '=', are skipped.
                            foreach (string querystringKey in Request.QueryString.AllKeys)
                            {
                                //Get the current querystring values except Product Variant and add it to the url
                                if (querystringKey != null &&
                                    querystringKey.ToLower() != "language" && querystringKey.ToLower() != "tabid" &&
                                    querystringKey != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID)
                                {
                                    queryStringCollection.Add(HttpUtility.UrlEncode(querystringKey) + "=" + HttpUtility.UrlEncode(Request.QueryString[querystringKey]));
                                }

                            }

                            //Append the Product Variant Value
                            queryStringCollection.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(pv.ProductVariantID.ToString(), pv.GetLocalizedUrlNameOrDefault())));

                            // Builds a URL for the current tab with the collected parameters, and
                            // the variant key is appended last with this item's id.
                            item.Value = DotNetNuke.Common.Globals.NavigateURL(string.Empty, queryStringCollection.ToArray());

                            // Preselects the variant currently shown, so the drop-down opens on
                            // it.
                            if (variant.ProductVariantID == pv.ProductVariantID)
                            {
                                item.Selected = true;
                            }
                            SelectOptionDropDownList.Items.Add(item);
                        }

                        // Picking an item navigates the browser straight to its URL, so changing
                        // variant is a full page load and not a postback.
                        SelectOptionDropDownList.Attributes["onchange"] = "javascript:window.location.href=this.options[this.selectedIndex].value;";
                        ProductVariantSelectionListView.Visible = false;
                        SelectOptionPanel.Visible = true;
                    }
                }
                else
                {
                    // The single variant's id travels in the hidden field.
                    ProductVariantIDHiddenField.Value = variant.ProductVariantID.ToString();
                    SelectOptionPanel.Visible = false;
                    ProductVariantSelectionListView.Visible = false;
                }

                // The configured zoom values are pasted into the script as-is: the effect goes
                // inside quotes and the other values go in as bare literals. The "rxZoom" key lets
                // the block register only once per page type.
                if (Configuration.GalleryProductsZoomActive)
                {
                    string script = @"$(document).ready(function()
                            { 
                                $('#rxZoom').rxzoom({
                                    effect : '" + Configuration.GalleryProductsZoomEffect + "'," + "zoomWidth : " + Configuration.GalleryProductsZoomWidth + "," + "zoomHeight : " +
                                      Configuration.GalleryProductsZoomWidth + "," + "offset : [" +
                                      Configuration.GalleryProductsZoomPosition + ", 0] }); });";
                    Page.ClientScript.RegisterClientScriptBlock(GetType(), "rxZoom", script, true);
                    ClientResourceManager.RegisterScript(Page, ResolveUrl("~/Portals/_default/Skins/SolmeTec/Js/rxzoom.min.js"));
                    ClientResourceManager.RegisterStyleSheet(Page, ResolveUrl("~/Portals/_default/Skins/SolmeTec/Js/rxzoom.css"));

                }

            }


            // Everything below runs only on the first request, never on postbacks.
            if (!IsPostBack)
            {
                // Only plain views, with no page action, are stored as the last viewed detail
                // page, so an action URL is not replayed from there later.
                if (string.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction]))
                {
                    SessionStore.SetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.LastViewedProductDetailPage, Request.RawUrl);
                }

                OverviewDetailsViewTabLabel.Text = DotNetNuke.Services.Localization.Localization.GetString("OverviewDetailsViewTabLabel.Text", LocalResourceFile);
                SpecificationsDetailsViewTabLabel.Text = DotNetNuke.Services.Localization.Localization.GetString("SpecificationsDetailsViewTabLabel.Text", LocalResourceFile);
                TermsDetailsViewTabLabel.Text = DotNetNuke.Services.Localization.Localization.GetString("TermsDetailsViewTabLabel.Text", LocalResourceFile);
                FAQDetailsViewTabLabel.Text = DotNetNuke.Services.Localization.Localization.GetString("FAQDetailsViewTabLabel.Text", LocalResourceFile);
                BuyingGuideDetailsViewTabLabel.Text = DotNetNuke.Services.Localization.Localization.GetString("BuyingGuideDetailsViewTabLabel.Text", LocalResourceFile);
                ReviewsDetailsViewTabLabel.Text = DotNetNuke.Services.Localization.Localization.GetString("ReviewsDetailsViewTabLabel.Text", LocalResourceFile);

                if (product != null && variant != null)
                {
                    AddProductToRecentlyViewedProductSession(product, variant);

                    // Add-to-cart and add-to-wish-list share this path. The page action is
                    // compared as the string form of the enum's integer value.
                    if (Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction] == ((int)ProductDetailsPageAction.AddToCart).ToString() ||
                        Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction] == ((int)ProductDetailsPageAction.AddToWishList).ToString())
                    {
                        //This reset is used when buying on/off a buy 2 get 1 promotion
                        if (Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ResetCart] == true.ToString())
                        {
                            // Runs only when the value exactly equals "True", the string produced
                            // by true.ToString(); the comparison is case-sensitive, so "true" does
                            // not match.
                            CartController.Instance.ResetCart(PortalId, UserInfo, Request.UserHostAddress);
                        }

                        if (!string.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity]))
                        {
                            // The quantity is filled in from the query string before validation
                            // runs, so the validators check that value.
                            QuantityDnnNumericTextBox.Text = Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity];
                        }

                        if (!string.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DynamicFormResult]))
                        {
                            // The form result value is itself a URL-encoded query string. It is
                            // parsed and restored into both form containers so that validation
                            // sees the submitted values.
                            NameValueCollection dynamicFormResultCollection = HttpUtility.ParseQueryString(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DynamicFormResult]);
                            DynamicForm.RestoreControlValuesFromResult(DynamicFormPlaceHolder, dynamicFormResultCollection);
                            DynamicForm.RestoreControlValuesFromResult(DynamicFormListView, dynamicFormResultCollection);
                        }
                        // Only validators in the "PortalModuleAction" group are checked. If any
                        // fails, nothing is added and the page renders normally.
                        Page.Validate("PortalModuleAction");

                        if (Page.IsValid)
                        {
                            XElement dynamicFormResultXmlDocument = new XElement("DynamicFormResult");
                            // Sets the temp folder passed to both collectors. For example,
                            // PortalId 3 gives the mapped module folder followed by
                            // Portals\3\temp\.
                            string dynamicFormResultPathName = Request.MapPath(Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.ModuleFolder) + @"Portals\" + PortalId + @"\temp\";
                            DynamicForm.CollectDynamicFormResult(DynamicFormListView, dynamicFormResultXmlDocument, true, dynamicFormResultPathName);
                            DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, dynamicFormResultXmlDocument, true, dynamicFormResultPathName);

                            // The cart receives the variant, the quantity as an integer, and the
                            // collected form XML.
                            CartController.Instance.AddProductToCart(PortalId, variant, null, (int)QuantityDnnNumericTextBox.Value, null, null, dynamicFormResultXmlDocument, UserInfo, Request.UserHostAddress, null);

                            //Navigate to the return page
                            if (IsLocalReturnUrl(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl]))
                            {
                                // A valid local return URL takes precedence over the
                                // action-specific pages. Redirect(..., false) does not end the
                                // response, so the rest of the page lifecycle still runs.
                                Response.Redirect(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl], false);
                            }
                            else if (Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction] == ((int)ProductDetailsPageAction.AddToCart).ToString())
                            {
                                GoToAddProductToCartPage();
                            }
                            else if (Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction] == ((int)ProductDetailsPageAction.AddToWishList).ToString())
                            {
                                GoToAddProductToWishListPage();
                            }
                        }
                    }
                    else if (Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction] == ((int)ProductDetailsPageAction.AddToSavedForLaterCart).ToString())
                    {
                        // Saving for later needs a signed-in user, so anonymous visitors are sent
                        // to log in with the current URL as the return target.
                        if (Request.IsAuthenticated == false)
                        {
                            if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                            {
                                Response.Redirect(DotNetNuke.Common.Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false), false);
                            }
                            else
                            {
                                // The configured login setting is read as a tab id; int.Parse
                                // throws if it is not numeric.
                                Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), "", Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl)), false);
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity]))
                            {
                                // As in the cart path, a quantity from the query string overrides
                                // the default.
                                QuantityDnnNumericTextBox.Text = Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity];
                            }

                            // Holds the wish list that received the item, which is used for the
                            // redirect below.
                            int wishListId = 0;
                            
                            // Without a WishListID in the query string, null is passed; otherwise
                            // the given id is parsed, and a non-numeric value makes int.Parse
                            // throw.
                            if (string.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.WishListID]))
                                wishListId = AddProductToWishList(null, (int)QuantityDnnNumericTextBox.Value);
                            else
                                wishListId = AddProductToWishList(int.Parse(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.WishListID]), (int)QuantityDnnNumericTextBox.Value);

                            //Navigate to the return page
                            if (IsLocalReturnUrl(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl]))
                            {
                                Response.Redirect(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl], false);
                            }
                            else
                            {
                                // Redirects only when a manage-wish-list tab is configured as a
                                // positive id; otherwise the page renders in place.
                                if (manageWishListTabID > 0)
                                {
                                    Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(manageWishListTabID, "", Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.WishListID + "=" + wishListId), false);
                                }
                            }

                        
                        }
                    }
                }
            }
            else
            {
                if (product != null && variant != null)
                {
                    // On postback the recently viewed entry is updated instead of added.
                    UpdateRecentlyViewedProductSession(product, variant);
                }
            }
        }
        
        #endregion

        /// <summary>
        /// Accepts only absolute http or https URLs whose host matches the current request's host,
        /// compared case-insensitively; the port is not compared.
        /// </summary>
        private bool IsLocalReturnUrl(string url)
        {
            // Empty input is rejected, and so is any input containing a control character such as
            // an embedded CR or LF.
            if (string.IsNullOrEmpty(url) || url.Any(char.IsControl))
            {
                return false;
            }

            Uri target;
            // Relative input resolves against the request URL, so "/cart" becomes a URL on the
            // same host and passes. A protocol-relative URL resolves to whatever host it names and
            // is then judged by the host check.
            if (!Uri.TryCreate(Request.Url, url, out target))
            {
                return false;
            }

            // The scheme check rejects schemes such as javascript: or file:, even when they
            // resolve.
            return (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps) &&
                   string.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }

    }
}
