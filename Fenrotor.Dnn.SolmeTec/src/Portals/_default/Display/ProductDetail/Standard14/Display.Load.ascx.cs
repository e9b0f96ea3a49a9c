/*
 * Loads a storefront product detail view: it builds the variant picker, optionally turns on the
 * image zoom, and on a first load acts on a requested page action. The picker shows grouped option
 * selectors when every variant can be reached through a full set of options. Otherwise it shows a
 * drop-down whose entries reload the page with another variant ID. Page actions add the current
 * variant to the cart or to a wish list and then redirect. Every branch reads the page's shared
 * product, variant and variants fields, and any post back only refreshes the display.
 * IsLocalReturnUrl decides whether a ReturnUrl query value may be followed.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Common;
using DotNetNuke.Framework;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Web.Client.ClientResourceManagement;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Dnn.SolmeTec;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Xml.Linq;
using Global = Fenrotor.Business.Fenrotor.SolmeTec.Global;

using Telerik.Web.UI;
#endregion

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard14
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Event Handlers

        private void Page_Load(object sender, EventArgs e)
        {
            // The AJAX script manager is registered only when DotNetNuke reports AJAX as
            // installed.
            if (DotNetNuke.Framework.AJAX.IsInstalled())
            {
                AJAX.RegisterScriptManager();
            }

            // All variant selection and zoom setup is skipped when no variant was resolved for the
            // request.
            if (variant != null)
            {
                // Setup product variant selection filter depending on the options that are available
                if (variants.Count > 1)
                {
               	 // Starts from every option view of the product; the loop below narrows this list
               	 // to the options of variants that carry a complete option set.
               	 availableProductVariantOptionViews = new ProductVariantOptionController().GetProductVariantOptionViewsByProduct(product.ProductID).ToList();
               	 // The number of distinct option groups among the product's option views is the
               	 // count of options a complete variant must match. For example, a product with
               	 // Color and Size gives 2.
               	 int numberOfOptionGroups = availableProductVariantOptionViews.Select(c => new { ProductVariantGroup = ProductController.Instance.GetProductVariantGroup(c.ProductVariantGroupID) }).Distinct().Count();
               	 foreach (var pv in variants)
               	 {
               		 // A variant matching fewer views than there are groups has its options
               		 // removed from the list. With 2 groups, a variant matched only by Red (count
               		 // 1) has Red removed. The list shrinks across iterations, so later variants
               		 // are counted against the reduced list.
               		 if (availableProductVariantOptionViews.Where(povv => pv.ProductVariantOptions.Any(pvo => pvo.ProductVariantOptionID == povv.ProductVariantOptionID)).Count() != numberOfOptionGroups)
               		 {
               			 availableProductVariantOptionViews = availableProductVariantOptionViews.Where(povv => !pv.ProductVariantOptions.Any(pvo => pvo.ProductVariantOptionID == povv.ProductVariantOptionID)).ToList();
               		 }
               	 }
               	 // The current variant's options that survived filtering become the preselected
               	 // choices.
               	 selectedProductVariantOptionViews = availableProductVariantOptionViews.Where(c => variant.ProductVariantOptions.Any(pvo => pvo.ProductVariantOptionID == c.ProductVariantOptionID)).ToList();
               	 var allProductVariantGroup = availableProductVariantOptionViews.Select(c => c.ProductVariantGroupID).Distinct().ToList();

               	 // Check whether every variant is still represented by at least one available option
               	 var hasAccessToAllProductVariantGroupsInList = true;
               	 foreach (var pv in variants)
               	 {
               		 // If some variant has no option left in the filtered list, the option
               		 // selectors could not reach it, so the drop-down fallback is used instead.
               		 if (!availableProductVariantOptionViews.Exists(povv => pv.ProductVariantOptions.Any(pvo => pvo.ProductVariantOptionID == povv.ProductVariantOptionID)))
               		 {
               			 hasAccessToAllProductVariantGroupsInList = false;
               			 break;
               		 }
               	 }
               	 if (hasAccessToAllProductVariantGroupsInList)
               	 {
               		 // Setup datatable to bind to product variant selection repeater
               		 var productVariantSelectionDataTable = new DataTable();
               		 productVariantSelectionDataTable.Columns.Add("Name");
               		 productVariantSelectionDataTable.Columns.Add("DescriptionHtml");
               		 productVariantSelectionDataTable.Columns.Add("ProductVariantGroupID", typeof(int));
               		 productVariantSelectionDataTable.Columns.Add("FieldType", typeof(int));

               		 // Groups are taken from the surviving options and ordered by DisplayOrder,
               		 // with ties broken by the localized group name.
               		 foreach (var productVariantGroup in availableProductVariantOptionViews.Select(c => new { ProductVariantGroup = ProductController.Instance.GetProductVariantGroup(c.ProductVariantGroupID) }).Distinct().OrderBy(c => c.ProductVariantGroup.DisplayOrder).ThenBy(c => c.ProductVariantGroup.Name.GetValue()))
               		 {
               			 var productVariantSelectionDataRow = productVariantSelectionDataTable.NewRow();
               			 productVariantSelectionDataRow["Name"] = productVariantGroup.ProductVariantGroup.Name.GetValue();
               			 productVariantSelectionDataRow["DescriptionHtml"] = productVariantGroup.ProductVariantGroup.HelpText.GetValue();
               			 productVariantSelectionDataRow["ProductVariantGroupID"] = productVariantGroup.ProductVariantGroup.ProductVariantGroupID;
               			 productVariantSelectionDataRow["FieldType"] = productVariantGroup.ProductVariantGroup.FieldType;
               			 productVariantSelectionDataTable.Rows.Add(productVariantSelectionDataRow);
               		 }
               		 ProductVariantSelectionListView.DataSource = productVariantSelectionDataTable;
               		 ProductVariantSelectionListView.DataBind();
               		 ProductVariantSelectionListView.Visible = true;
               		 // Exactly one of the two selectors is visible: the option list here, the
               		 // drop-down in the else branch.
               		 SelectOptionPanel.Visible = false;
               	 }
               	 else
               	 {
               		 // Setup select option drop down list
               		 SelectOptionDropDownList.Items.Clear();

               		 // Every variant gets a drop-down entry whose value is a full URL to this page
               		 // with that variant selected.
               		 foreach (var productVariant in variants)
               		 {
               			 var listItem = new ListItem();
               			 listItem.Text = productVariant.Name.GetValue();
               			 // A variant without a localized name still gets a visible placeholder
               			 // label.
               			 if (string.IsNullOrEmpty(listItem.Text))
               			 {
               				 listItem.Text = "[Click to Select Product Options]";
               			 }
               			 var parameters = new List<string>();
               			 // Current query parameters are carried over except ctl and mctl (matched
               			 // case-insensitively) and the existing variant ID, which is replaced
               			 // below so it appears only once. Keys and values are URL-encoded.
               			 foreach (var pageParameter in Request.QueryString.AllKeys)
               			 {
               				 if (pageParameter != null && pageParameter.ToLower() != "ctl" && pageParameter.ToLower() != "mctl" && pageParameter != Global.QueryStringKeys.ProductVariantID)
               				 {
               					 parameters.Add(HttpUtility.UrlEncode(pageParameter) + "=" + HttpUtility.UrlEncode(Request.QueryString[pageParameter]));
               				 }
               			 }
               			 parameters.Add(Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())));

               			 // An empty control key passed to NavigateURL builds a URL for the current
               			 // tab.
               			 listItem.Value = Globals.NavigateURL("", parameters.ToArray());
               			 // The entry for the variant being displayed starts selected, so the
               			 // drop-down reflects the current page.
               			 if (variant.ProductVariantID == productVariant.ProductVariantID)
               			 {
               				 listItem.Selected = true;
               			 }
               			 SelectOptionDropDownList.Items.Add(listItem);
               		 }
               		 // Choosing an entry navigates the browser straight to its stored URL without
               		 // a post back.
               		 SelectOptionDropDownList.Attributes["onchange"] = "window.location.href=this.options[this.selectedIndex].value;";
               		 ProductVariantSelectionListView.Visible = false;
               		 SelectOptionPanel.Visible = true;
               	 }
                }
                else
                {
                    // With a single variant no selector is shown; its ID is stored in the hidden
                    // field instead.
                    ProductVariantIDHiddenField.Value = variant.ProductVariantID.ToString();
                    SelectOptionPanel.Visible = false;
                    ProductVariantSelectionListView.Visible = false;
                }

                if (Configuration.GalleryProductsZoomActive)
                {
                    string script;
                    // The zoom settings are exposed to the client as global JavaScript variables,
                    // which are registered before the zoom script and stylesheet.
                    script = "var galleryProductsZoomEffect = '" + Configuration.GalleryProductsZoomEffect + "';" +
                        " var galleryProductsZoomWidth = " + Configuration.GalleryProductsZoomWidth.ToString() + ";" +
                        " var galleryProductsZoomHeight = " + Configuration.GalleryProductsZoomWidth.ToString() + ";" +
                        " var galleryProductsZoomPosition = '" + Configuration.GalleryProductsZoomPosition.ToString() + "';";
                    Page.ClientScript.RegisterClientScriptBlock(GetType(), "zoom", script, true);
                    ClientResourceManager.RegisterScript(Page, ResolveUrl("Resources/ZoomFX.js"));
                    ClientResourceManager.RegisterStyleSheet(Page, ResolveUrl("Resources/zoomfx.css"));
                }
            }

            // Page actions and session bookkeeping run only on the initial GET, so a post back
            // does not repeat a cart or wish list addition.
            if (!IsPostBack)
            {
                // Only a plain view without a PageAction is stored as the last viewed detail page,
                // so action URLs are not replayed from session.
                if (string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.PageAction]))
                {
                    SessionStore.SetValue(Global.SessionKeys.LastViewedProductDetailPage, Request.RawUrl);
                }

	            // The tab captions come from this control's local resource file.
	            OverviewDetailsViewTabLabel.Text = Localization.GetString("OverviewDetailsViewTitle.Text", LocalResourceFile);
	            SpecificationsDetailsViewTabLabel.Text = Localization.GetString("SpecificationsDetailsViewTitle.Text", LocalResourceFile);
	            TermsDetailsViewTabLabel.Text = Localization.GetString("TermsDetailsViewTitle.Text", LocalResourceFile);
	            FAQDetailsViewTabLabel.Text = Localization.GetString("FAQDetailsViewTitle.Text", LocalResourceFile);
	            BuyingGuideDetailsViewTabLabel.Text = Localization.GetString("BuyingGuideDetailsViewTitle.Text", LocalResourceFile);
	            ReviewsDetailsViewTabLabel.Text = Localization.GetString("ReviewsDetailsViewTitle.Text", LocalResourceFile);

                if (product != null && variant != null)
                {
                   	 SaveRecentlyViewedProduct(product, variant);
                   	 
                   	 // PageAction 1 and 2 both add the variant to the cart; they differ only in
                   	 // the fallback redirect, cart for 1 and checkout for 2.
                   	 if (Request.QueryString[Global.QueryStringKeys.PageAction] == (1).ToString() || Request.QueryString[Global.QueryStringKeys.PageAction] == (2).ToString())
                   	 {
                   		 // The cart is reset only when ResetCart equals "True", the exact text of
                   		 // bool.TrueString.
                   		 if (Request.QueryString[Global.QueryStringKeys.ResetCart] == bool.TrueString)
                   		 {
                   			 CartController.Instance.ResetCart(PortalId, UserInfo, Request.UserHostAddress);
                   		 }

                   		 if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity]))
                   		 {
                   			 // A quantity in the query string prefills the quantity box that is
                   			 // read when adding to the cart.
                   			 QuantityDnnNumericTextBox.Text = Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity];
                   		 }

                   		 if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.DynamicFormResult]))
                   		 {
                   			 // DynamicFormResult is itself an encoded name/value string. Its
                   			 // values are restored into both form containers before validation, so
                   			 // validators check the passed-in answers.
                   			 var dynamicFormResultNameValueCollection = HttpUtility.ParseQueryString(Request.QueryString[Global.QueryStringKeys.DynamicFormResult]);
                   			 DynamicForm.RestoreControlValuesFromResult(DynamicFormPlaceHolder, dynamicFormResultNameValueCollection);
                   			 DynamicForm.RestoreControlValuesFromResult(DynamicFormListView, dynamicFormResultNameValueCollection);
                   		 }

                   		 // Only validators in the AddToCart group run; if any fail, nothing is
                   		 // added and no redirect happens.
                   		 Page.Validate("AddToCart");
                   		 if (Page.IsValid)
                   		 {
                   			 var productDynamicFormResultXml = new XElement("xml");
                   			 string publicUploadsFolder = Request.MapPath(Global.FilePaths.ModuleFolder) + @"\uploads\" + PortalId + @"\file\";
                   			 // Answers from both form containers are gathered into one xml element
                   			 // stored with the cart line.
                   			 DynamicForm.CollectDynamicFormResult(DynamicFormListView, productDynamicFormResultXml, true, publicUploadsFolder);
                   			 DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, productDynamicFormResultXml, true, publicUploadsFolder);
                   			 CartController.Instance.AddProductToCart(PortalId, variant, null, (int)QuantityDnnNumericTextBox.Value.Value, null, null, productDynamicFormResultXml, UserInfo, Request.UserHostAddress, null);

                   			 // A ReturnUrl takes priority over the action's default target, but
                   			 // only if IsLocalReturnUrl accepts it.
                   			 if (IsLocalReturnUrl(Request.QueryString[Global.QueryStringKeys.ReturnUrl]))
                   			 {
                   				 // Passing false to Redirect leaves the response running, so the
                   				 // rest of the page lifecycle still executes.
                   				 Response.Redirect(Request.QueryString[Global.QueryStringKeys.ReturnUrl], false);
                   			 }
                   			 else if (Request.QueryString[Global.QueryStringKeys.PageAction] == (1).ToString())
                   			 {
                   				 RedirectToCartPage();
                   			 }
                   			 else if (Request.QueryString[Global.QueryStringKeys.PageAction] == (2).ToString())
                   			 {
                   				 RedirectToCheckoutPage();
                   			 }
                   		 }
                   	 }
                   	 else if (Request.QueryString[Global.QueryStringKeys.PageAction] == (3).ToString())
                   	 {
                   		 // PageAction 3 adds to a wish list, which needs a signed-in user;
                   		 // anonymous visitors are sent to log in with this URL as the way back.
                   		 if (!Request.IsAuthenticated)
                   		 {
                   			 if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                   			 {
                   				 Response.Redirect(Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false), false);
                   			 }
                   			 else
                   			 {
                   				 // The configured login setting is parsed as a tab ID, localized
                   				 // for the portal, and given the current URL as ReturnUrl.
                   				 Response.Redirect(Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), null, Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl)), false);
                   			 }
                   		 }
                   		 else
                   		 {
                   			 if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity]))
                   			 {
                   				 QuantityDnnNumericTextBox.Text = Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity];
                   			 }

                   			 int wishListID = 0;
                   			 // Without a WishListID in the query, null is passed, and the ID
                   			 // returned by AddProductToWishList is used for the redirect below.
                   			 if (string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.WishListID]))
                   			 {
                   				 wishListID = AddProductToWishList(null, (int)QuantityDnnNumericTextBox.Value.Value);
                   			 }
                   			 else
                   			 {
                   				 wishListID = AddProductToWishList(int.Parse(Request.QueryString[Global.QueryStringKeys.WishListID]), (int)QuantityDnnNumericTextBox.Value.Value);
                   			 }

                   			 if (IsLocalReturnUrl(Request.QueryString[Global.QueryStringKeys.ReturnUrl]))
                   			 {
                   				 Response.Redirect(Request.QueryString[Global.QueryStringKeys.ReturnUrl], false);
                   			 }
                   			 else if (manageWishListTabID > 0)
                   			 {
                   				 Response.Redirect(Globals.NavigateURL(manageWishListTabID, null, Global.QueryStringKeys.WishListID + "=" + wishListID), false);
                   			 }
                   		 }
                   	 }
                }
            }
            else
            {
                if (product != null && variant != null)
                {
                    // On a post back, the display is refreshed for the current product and variant
                    // instead of running page actions.
                    RefreshProductDisplay(product, variant);
                }
            }
        }

        /// <summary>
        /// Accepts http or https URLs on the request's own host, or relative URLs that cannot be
        /// read as carrying a scheme.
        /// </summary>
        private bool IsLocalReturnUrl(string url)
        {
            // Control characters and leading or trailing whitespace are rejected outright rather
            // than trimmed.
            if (string.IsNullOrEmpty(url) || url.Any(char.IsControl) || url.Trim() != url)
            {
                return false;
            }
            // Values starting with "//", "\" or "/\" are rejected, so they are never treated as
            // relative.
            if (url.StartsWith("//") || url.StartsWith("\\") || url.StartsWith("/\\"))
            {
                return false;
            }
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                // Absolute URLs pass only with the http or https scheme and a host equal to the
                // request host, ignoring case.
                return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && string.Equals(uri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
            }
            // A relative value passes if it has no colon, or if its first colon comes after the
            // first '/', '?' or '#'. For "shop/item?t=10:30", the colon at index 14 follows '/' at
            // index 4, so it passes. A colon with none of those characters present fails.
            return !url.Contains(":") || url.IndexOf(':') > url.IndexOfAny(new[] { '/', '?', '#' }) && url.IndexOfAny(new[] { '/', '?', '#' }) >= 0;
        }

        #endregion
    }
}
