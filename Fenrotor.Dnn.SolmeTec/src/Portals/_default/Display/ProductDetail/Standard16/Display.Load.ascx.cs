/*
 * Page_Load builds the variant picker for a product detail page and handles actions that arrive in
 * the query string. The picker is either a grouped option list or a dropdown whose items navigate
 * to each variant's URL. On the first request it also sets localized tab captions. It then carries
 * out an add-to-cart or buy-now request, including selected parts and dynamic form data, or an
 * add-to-wish-list request, and redirects afterwards. IsLocalReturnUrl decides whether a ReturnUrl
 * from the query string may be used as a redirect target. The code reads the fields product,
 * variant and variants, and needs variants to be non-null whenever variant is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Linq;
using System.Web;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework;
using DotNetNuke.UI.ControlPanels;
using DotNetNuke.UI.Skins;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn.SolmeTec.Models;
using Fenrotor.Globalization.Validation;
using Fenrotor.Shipping.USPS;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Xml.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Fenrotor.Data.Dnn;
using Fenrotor.Math.Units;
using Fenrotor.Net;
using DNNLocalization = DotNetNuke.Services.Localization.Localization;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard16
{
    public partial class Display : StorefrontPortalModuleBase
    {

        /// <summary>
        /// Runs on every request. The variant picker and zoom script are rebuilt each time, the
        /// action handling runs only when the request is not a postback, and on a postback only the
        /// manufacturer data is repopulated.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            // The ScriptManager is registered only when DNN reports AJAX support as installed;
            // otherwise the call is skipped.
            if (DotNetNuke.Framework.AJAX.IsInstalled())
            {
                DotNetNuke.Framework.AJAX.RegisterScriptManager();
            }

            if (variant != null)
            {
                // A product with several variants needs a picker. With a single variant, the else
                // branch below only records its ID in the hidden field.
                if (variants.Count > 1)
                {
                    availableProductVariantOptionViews = new ProductVariantOptionController().GetProductVariantOptionViewsByProduct(product.ProductID).ToList();

                    // The number of distinct option groups is the count every complete variant
                    // must match. Distinct compares new ProductVariantGroup objects, so the result
                    // depends on how that type defines equality.
                    int variantGroupCount = availableProductVariantOptionViews.Select(o => new ProductVariantGroup { ProductVariantGroupID = o.ProductVariantGroupID }).Distinct().Count();

                    // Drops every variant whose option rows do not cover each group. For example,
                    // with groups Color and Size the count is 2, so a variant with only a Color
                    // row loses that row here.
                    foreach (var pv in variants)
                    {
                        if (availableProductVariantOptionViews.Where(o => o.ProductVariantID == pv.ProductVariantID).Count() != variantGroupCount)
                        {
                            availableProductVariantOptionViews = availableProductVariantOptionViews.Where(o => o.ProductVariantID != pv.ProductVariantID).ToList();
                        }
                    }
                    // Keeps the option rows of the current variant for use as the preselected
                    // values in the list view.
                    selectedProductVariantOptionViews = availableProductVariantOptionViews.Where(o => o.ProductVariantID == variant.ProductVariantID).ToList();
                    bool isProductVariantSelectionList = true;
                    // The grouped list is used only if every variant kept its option rows. One
                    // variant without rows forces the dropdown fallback.
                    foreach (ProductVariant productVariant in variants)
                    {
                        if (!availableProductVariantOptionViews.Exists(o => o.ProductVariantID == productVariant.ProductVariantID))
                        {
                            isProductVariantSelectionList = false;
                            break;
                        }
                    }

                    if (isProductVariantSelectionList)
                    {
                        // Builds an untyped table whose four column names come from SR.Property,
                        // so the list view template binds against those same names.
                        DataTable dataSource = new DataTable();

                        dataSource.Columns.Add(SR.Property.ProductVariantGroup_Name);
                        dataSource.Columns.Add(SR.Property.ProductVariantGroup_HelpText);
                        dataSource.Columns.Add(SR.Property.ProductVariantGroup_ProductVariantGroupID, typeof(int));
                        dataSource.Columns.Add(SR.Property.ProductVariantGroup_FieldType, typeof(int));

                        // Each option group becomes one row, ordered by group ID and then by name,
                        // so the groups render in a stable order.
                        foreach (ProductVariantGroup productVariantGroup in availableProductVariantOptionViews.Select(o => new ProductVariantGroup { Name = o.LocalizedProductVariantGroupName, ProductVariantGroupID = o.ProductVariantGroupID, FieldType = o.ProductVariantGroupFieldType, HelpText = o.ProductVariantGroupHelpText }).Distinct().OrderBy(o => o.ProductVariantGroupID).ThenBy(o => o.Name))
                        {
                            DataRow dataRow = dataSource.NewRow();

                            // Name and help text go through ContentLocale.GetValue before binding,
                            // the same call used for variant names in the dropdown.
                            dataRow[SR.Property.ProductVariantGroup_Name] = ContentLocale.GetValue(productVariantGroup.Name);
                            dataRow[SR.Property.ProductVariantGroup_HelpText] = ContentLocale.GetValue(productVariantGroup.HelpText);
                            dataRow[SR.Property.ProductVariantGroup_ProductVariantGroupID] = productVariantGroup.ProductVariantGroupID;
                            dataRow[SR.Property.ProductVariantGroup_FieldType] = productVariantGroup.FieldType;

                            dataSource.Rows.Add(dataRow);
                        }

                        ProductVariantSelectionListView.DataSource = dataSource;
                        ProductVariantSelectionListView.DataBind();

                        ProductVariantSelectionListView.Visible = true;
                        SelectOptionPanel.Visible = false;
                    }
                    else
                    {
                        // Items are cleared first because this block runs on postbacks too, and
                        // without it the list could be appended twice.
                        SelectOptionDropDownList.Items.Clear();

                        foreach (ProductVariant productVariant in variants)
                        {
                            ListItem listItem = new ListItem();

                            listItem.Text = ContentLocale.GetValue(productVariant.Name);

                            // A variant with no text for the current locale still gets a visible
                            // entry instead of an empty item.
                            if (string.IsNullOrEmpty(listItem.Text))
                            {
                                listItem.Text = "-";
                            }

                            List<string> keys = new List<string>();

                            // Copies the current query string into key=value pairs for the variant
                            // link. Null keys are skipped, and so are the action key, the page key
                            // and the existing variant ID key. The first two are compared in lower
                            // case, the variant ID key exactly.
                            foreach (string key in Request.QueryString.AllKeys)
                            {
                                if (key != null && key.ToLower() != SR.UrlKey.ProductVariant.Action && key.ToLower() != SR.UrlKey.Page && key != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID)
                                {
                                    keys.Add(HttpUtility.UrlEncode(key) + SR.Punctuation.Equal + HttpUtility.UrlEncode(Request.QueryString[key]));
                                }
                            }

                            // Adds the target variant's ID last. The value comes from
                            // Util.OptimizeQueryValue, given the ID and the variant's localized
                            // URL name, and is URL-encoded.
                            keys.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID + SR.Punctuation.Equal + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())));

                            // With an empty control key, NavigateURL builds a link to the current
                            // tab that carries the collected parameters.
                            listItem.Value = DotNetNuke.Common.Globals.NavigateURL("", keys.ToArray());

                            if (variant.ProductVariantID == productVariant.ProductVariantID)
                            {
                                listItem.Selected = true;
                            }

                            SelectOptionDropDownList.Items.Add(listItem);
                        }

                        // Choosing an item loads its URL in the browser, so switching variants is
                        // a full page request, not a postback.
                        SelectOptionDropDownList.Attributes["onchange"] = "javascript:document.location=this.value;";

                        ProductVariantSelectionListView.Visible = false;
                        SelectOptionPanel.Visible = true;
                    }
                }
                else
                {
                    // With only one variant there is no picker, and the hidden field carries that
                    // variant's ID.
                    ProductVariantIDHiddenField.Value = variant.ProductVariantID.ToString();

                    SelectOptionPanel.Visible = false;
                    ProductVariantSelectionListView.Visible = false;
                }


                // The zoom settings are concatenated directly into the script text, so each
                // configured value must already be a valid JavaScript literal.
                if (Configuration.GalleryProductsZoomActive)
                {
                    string script =
    @"
jQuery(document).ready(function($) {
$(""#zoom-container > img"").eleZoom({
                                zoomEffect: " + Configuration.GalleryProductsZoomEffect + @",
                                width: " + Configuration.GalleryProductsZoomWidth + @",
                                height: " + Configuration.GalleryProductsZoomWidth + @",
                                position: " + Configuration.GalleryProductsZoomPosition + @"
                            });
});
        
";

                    // The key ProductZoomScript registers the block once per control type, even if
                    // several registrations happen in one request.
                    this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ProductZoomScript", script, true);
                    DotNetNuke.Web.Client.ClientResourceManagement.ClientResourceManager.RegisterScript(Page, ResolveUrl("eleZoom.js"));
                    DotNetNuke.Web.Client.ClientResourceManagement.ClientResourceManager.RegisterStyleSheet(Page, ResolveUrl("eleZoom.css"));
                }
            }

            if (!IsPostBack)
            {
                // The URL is saved as the last viewed product page only when no PageAction is
                // present, so cart or wish-list action URLs are never stored as a place to come
                // back to.
                if (string.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction]))
                {
                    SessionStore.SetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.LastViewedProductDetailPage, Request.RawUrl);
                }

                // Captions come from this control's local resource file and are set only on the
                // first request; view state keeps them on postbacks.
                OverviewDetailsViewTabLabel.Text = DNNLocalization.GetString("OverviewDetailsViewTabLabel.Text", LocalResourceFile);
                SpecificationsDetailsViewTabLabel.Text = DNNLocalization.GetString("SpecificationsDetailsViewTabLabel.Text", LocalResourceFile);
                TermsDetailsViewTabLabel.Text = DNNLocalization.GetString("TermsDetailsViewTabLabel.Text", LocalResourceFile);
                FAQDetailsViewTabLabel.Text = DNNLocalization.GetString("FAQDetailsViewTabLabel.Text", LocalResourceFile);
                BuyingGuideDetailsViewTabLabel.Text = DNNLocalization.GetString("BuyingGuideDetailsViewTabLabel.Text", LocalResourceFile);
                ReviewsDetailsViewTabLabel.Text = DNNLocalization.GetString("ReviewsDetailsViewTabLabel.Text", LocalResourceFile);

                if (product != null && variant != null)
                {
                    PopulateProductManufacturers(product, variant);

                    // PageAction holds the enum's integer value as text, so it is compared against
                    // the integer's string form, not the enum name.
                    if (Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction] == ((int)Fenrotor.Business.Fenrotor.SolmeTec.PageAction.AddToCart).ToString() || Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction] == ((int)Fenrotor.Business.Fenrotor.SolmeTec.PageAction.BuyNow).ToString())
                    {
                        // The value must equal "True" exactly, which is what true.ToString()
                        // produces, so "true" in lower case does not reset the cart.
                        if (Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ResetCart] == true.ToString())
                        {
                            CartController.Instance.ResetCart(PortalId, UserInfo, Request.UserHostAddress);
                        }

                        if (!string.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity]))
                        {
                            QuantityDnnNumericTextBox.Text = Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity];
                        }


                        // DynamicFormResult carries a URL-encoded form string. Its values are
                        // restored into both the placeholder and the list view, so either
                        // container's controls can be filled before validation.
                        if (!string.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DynamicFormResult]))
                        {
                            var data = HttpUtility.ParseQueryString(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DynamicFormResult]);

                            DynamicForm.RestoreControlValuesFromResult(DynamicFormPlaceHolder, data);
                            DynamicForm.RestoreControlValuesFromResult(DynamicFormListView, data);
                        }


                        // ProductPartIDs, ProductPartSelections and ProductPartQuantities are read
                        // as parallel lists by index. The last two may be shorter or hold nulls,
                        // in which case the part keeps its default selection or quantity.
                        if (ProductPartIDs.Count > 0)
                        {
                            var productComponentModels = CreateProductComponentModelCollection(ProductComponentListView, variant);

                            for (int i = 0; i < ProductPartIDs.Count; i++)
                            {
                                foreach (var productComponentModel in productComponentModels)
                                {
                                    foreach (var productPartModel in productComponentModel.ProductPartModels)
                                    {
                                        // The break ends the search inside one component once its
                                        // matching part is found; the remaining components are
                                        // still searched for the same ID.
                                        if (productPartModel.ProductPartID == ProductPartIDs[i])
                                        {
                                            if (ProductPartSelections.Count > i  && ProductPartSelections[i].HasValue)
                                            {
                                                productPartModel.Selected = ProductPartSelections[i].Value;
                                            }

                                            if (ProductPartQuantities.Count > i && ProductPartQuantities[i].HasValue)
                                            {
                                                productPartModel.ProductPart.Quantity = ProductPartQuantities[i].Value;
                                            }

                                            break;
                                        }
                                    }
                                }
                            }

                            // Rebinding here makes the part choices from the query string the
                            // state that is read again when the parts are added.
                            ProductComponentListView.DataSource = productComponentModels;
                            ProductComponentListView.DataBind();
                        }

                        // If the add-to-cart validation group fails, nothing is added and the page
                        // renders with its validation messages.
                        Page.Validate(Fenrotor.Business.Fenrotor.SolmeTec.Global.ValidationGroupKeys.ProductVariantAddToCart);

                        if (Page.IsValid)
                        {
                            XElement payload = new XElement(SR.Element.WebForm);

                            // Dynamic form uploads are stored under a folder per portal inside the
                            // module's AppData directory.
                            string appDataPath = Request.MapPath(Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.ModuleFolder) + "AppData/Portals/" + PortalId + "/DynamicFormSessions/";

                            DynamicForm.CollectDynamicFormResult(DynamicFormListView, payload, true, appDataPath);
                            DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, payload, true, appDataPath);

                            // The main quantity also multiplies each part quantity below.
                            int ppQuantityFactor = (int)QuantityDnnNumericTextBox.Value.Value;

                            List<SalesOrderDetail> salesOrderDetails = CartController.Instance.AddProductToCart(PortalId, variant, null, ppQuantityFactor, null, null, payload, UserInfo, Request.UserHostAddress, null);

                            // The detail line of the main variant is looked up so that each part
                            // can be added as a child of it.
                            SalesOrderDetail salesOrderDetail = salesOrderDetails.Where(o => o.ProductVariantID == variant.ProductVariantID).FirstOrDefault();

                            // The component models are built again from the list view and only
                            // selected parts are added. A part with quantity 2 under a main
                            // quantity of 3 adds 6.
                            foreach (ProductPart productPart in CreateProductComponentModelCollection(ProductComponentListView, variant).SelectMany(o => o.ProductPartModels.Where(p => p.Selected)).Select(o => o.ProductPart))
                            {
                                CartController.Instance.AddProductToCart(PortalId, productPart.ProductVariant, productPart, productPart.Quantity * ppQuantityFactor, null, null, null, UserInfo, Request.UserHostAddress, salesOrderDetail);
                            }

                            // Order of precedence: a local ReturnUrl wins, then the cart page for
                            // AddToCart, then the buy-now page. Redirect with false does not end
                            // the response, so the rest of the page lifecycle still runs.
                            if (IsLocalReturnUrl(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl]))
                            {
                                Response.Redirect(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl], false);
                            }
                            else if (Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction] == ((int)Fenrotor.Business.Fenrotor.SolmeTec.PageAction.AddToCart).ToString())
                            {
                                RedirectToCart();
                            }
                            else if (Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction] == ((int)Fenrotor.Business.Fenrotor.SolmeTec.PageAction.BuyNow).ToString())
                            {
                                RedirectToBuyNow();
                            }
                        }
                    }
                    else if (Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction] == ((int)Fenrotor.Business.Fenrotor.SolmeTec.PageAction.AddToWishList).ToString())
                    {
                        // Anonymous users are sent to log in, with this URL as the return target
                        // so the wish-list action repeats after login.
                        if (!Request.IsAuthenticated)
                        {
                            if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                            {
                                Response.Redirect(DotNetNuke.Common.Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false), false);
                            }
                            else
                            {
                                // A non-empty GeneralNavigationLoginUrl is parsed with int.Parse
                                // as a tab ID, so it must hold an integer.
                                Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), "", Global.QueryStringKeys.ReturnUrl + SR.Punctuation.Equal + HttpUtility.UrlEncode(Request.RawUrl)), false);
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity]))
                            {
                                QuantityDnnNumericTextBox.Text = Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity];
                            }

                            int wishListId = 0;

                            // Without a WishListID in the query, null is passed to
                            // AddProductToWishList, and the ID it returns is used for the
                            // redirect.
                            if (string.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.WishListID]))
                            {
                                wishListId = AddProductToWishList(null, (int)QuantityDnnNumericTextBox.Value.Value);
                            }
                            else
                            {
                                wishListId = AddProductToWishList(int.Parse(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.WishListID]), (int)QuantityDnnNumericTextBox.Value.Value);
                            }

                            if (IsLocalReturnUrl(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl]))
                            {
                                Response.Redirect(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl], false);
                            }
                            else if (manageWishListTabID > 0)
                            {
                                Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(manageWishListTabID, "", Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.WishListID + SR.Punctuation.Equal + wishListId), false);
                            }
                        }
                    }
                }
            }
            else if (product != null && variant != null)
            {
                // On a postback the manufacturer data is rebuilt with the component models read
                // back from the list view.
                PopulateProductManufacturers(product, variant, CreateProductComponentModelCollection(ProductComponentListView, variant));
            }
        }

        private bool IsLocalReturnUrl(string url)
        {
            // Control characters are refused outright, so a character such as a tab cannot hide a
            // second slash from the checks below.
            if (string.IsNullOrEmpty(url) || url.Any(c => char.IsControl(c)))
            {
                return false;
            }

            if (url[0] == '/')
            {
                // A lone "/" is accepted. Otherwise the second character may not be another slash
                // or a backslash, since either would start a host name.
                return url.Length == 1 || (url[1] != '/' && url[1] != '\\');
            }

            if (url.StartsWith("~/", StringComparison.Ordinal))
            {
                return true;
            }

            Uri absoluteUri;
            // Absolute URLs must use http or https and match the current request's host, compared
            // without regard to case.
            if (Uri.TryCreate(url, UriKind.Absolute, out absoluteUri))
            {
                return (absoluteUri.Scheme == Uri.UriSchemeHttp || absoluteUri.Scheme == Uri.UriSchemeHttps)
                    && string.Equals(absoluteUri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
            }

            // The remaining relative forms pass only if they contain no colon anywhere and do not
            // start with a backslash, which rules out scheme prefixes such as "mailto:".
            return url.IndexOf(':') < 0 && url[0] != '\\';
        }
    }
}
