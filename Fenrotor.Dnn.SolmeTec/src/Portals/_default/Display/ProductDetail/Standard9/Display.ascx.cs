/*
 * Renders a storefront product detail page and runs the cart or wish list action named in the
 * query string. On first load, Page_Load records the URL, localizes the tab captions and builds a
 * variant selector or a single-variant label. It then calls LoadProductInformation and, depending
 * on PageAction, adds the variant to the cart or to a wish list and redirects. Page_PreRender
 * builds the page title, merges the meta keywords and description, sets the container title and
 * adds a canonical link. Both read the product, variant and tab ID fields, which must be set
 * before Page_Load runs. SetProductComparison keeps a capped, per-portal list of variant IDs in
 * session.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using DotNetNuke.Common;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Framework;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Text;
using Fenrotor.Web.UI.DynamicControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard9
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// When this or variant is null, Page_Load skips all variant rendering and actions, and
        /// Page_PreRender skips the meta, container title and canonical link work.
        /// </summary>
        protected Fenrotor.Business.Fenrotor.SolmeTec.Product product;
        /// <summary>
        /// The variant being shown: its ID picks the preselected dropdown item, and its non-empty
        /// meta keywords or description override the product's.
        /// </summary>
        protected Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant variant;
        /// <summary>
        /// More than one entry switches the page from a plain name label to a navigating dropdown.
        /// </summary>
        protected System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant> variants;
        protected System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.Gallery> displayGalleries;
        protected System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.Gallery> detailedGalleries;
        protected Fenrotor.Business.Fenrotor.SolmeTec.Code dynamicFormCode;
        protected System.Web.UI.Control dynamicFormControl;
        /// <summary>
        /// Tab the canonical link points at, whichever tab the request arrived on.
        /// </summary>
        protected int productDetailTabID;
        protected int productComparisonTabID;
        /// <summary>
        /// Only a positive value makes a finished wish list action redirect to this tab.
        /// </summary>
        protected int manageWishListTabID;

        /// <summary>
        /// First loads do all the rendering and any PageAction work; postbacks only record the
        /// product as recently viewed.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            if (AJAX.IsInstalled())
            {
                AJAX.RegisterScriptManager();
            }

            if (!IsPostBack)
            {
                // The URL is stored only when no PageAction is present, so links that add to the
                // cart or wish list are never saved as the last viewed page.
                if (string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.PageAction]))
                {
                    SessionStore.SetValue(Global.SessionKeys.LastViewedProductDetailPage, Request.RawUrl);
                }
                DetailsViewDnnTabStrip.FindTabByValue("ProductSummary").Text = Localization.GetString("ProductSummary.Text", LocalResourceFile);
                DetailsViewDnnTabStrip.FindTabByValue("ProductDescription").Text = Localization.GetString("ProductDescription.Text", LocalResourceFile);
                DetailsViewDnnTabStrip.FindTabByValue("ProductSpecifications").Text = Localization.GetString("ProductSpecifications.Text", LocalResourceFile);
                DetailsViewDnnTabStrip.FindTabByValue("ProductImages").Text = Localization.GetString("ProductImages.Text", LocalResourceFile);
                DetailsViewDnnTabStrip.FindTabByValue("ProductRatings").Text = Localization.GetString("ProductRatings.Text", LocalResourceFile);
                // This second images tab reuses the ProductImages.Text resource key, so both image
                // tabs show the same caption.
                DetailsViewDnnTabStrip.FindTabByValue("ProductImages2").Text = Localization.GetString("ProductImages.Text", LocalResourceFile);
                DisplayGalleryImage.Width = Unit.Pixel(Configuration.GalleryProductsDisplayWidth);
                DetailedGalleryImage.Width = Unit.Pixel(Configuration.GalleryProductsDetailedWidth);

                if (product != null && variant != null)
                {
                    if (variants.Count() > 1)
                    {
                        ProductVariantDropDownList.Items.Clear();
                        // The loop variable hides the field of the same name, which is why the
                        // selection check below uses this.variant.
                        foreach (ProductVariant variant in variants)
                        {
                            var item = new ListItem();
                            item.Text = ContentLocale.GetValue(variant.Name);
                            // A variant with no localized name gets this literal as its item text.
                            if (string.IsNullOrEmpty(item.Text))
                            {
                                item.Text = "UnavailableText";
                            }
                            var queryString = new List<string>();
                            // Copies the current query string, dropping the ctl and error keys
                            // (case-insensitive) and the variant ID key (exact match), so each
                            // item keeps the other parameters and gets only its own variant ID.
                            foreach (var key in Request.QueryString.AllKeys)
                            {
                                if (key != null && key.ToLower() != "ctl" &&
                                    key.ToLower() != "error" &&
                                    key != Global.QueryStringKeys.ProductVariantID)
                                {
                                    queryString.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(Request.QueryString[key]));
                                }
                            }
                            // The variant ID goes through OptimizeQueryValue together with its
                            // localized URL name before encoding, as the canonical link does
                            // later.
                            queryString.Add(Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(variant.ProductVariantID.ToString(), variant.GetLocalizedUrlNameOrDefault())));
                            // Each item's value is a full page URL, not an ID, because the
                            // onchange script navigates straight to it.
                            item.Value = Globals.NavigateURL("", queryString.ToArray());
                            if (this.variant.ProductVariantID == variant.ProductVariantID)
                            {
                                item.Selected = true;
                            }
                            ProductVariantDropDownList.Items.Add(item);
                        }
                        // Choosing a variant is a plain GET to that item's URL, not a postback, so
                        // the page loads again as a first load for the new variant.
                        ProductVariantDropDownList.Attributes["onchange"] = "window.location=this.options[selectedIndex].value;";
                        ProductVariantNameLabel.Visible = false;
                        ProductVariantDropDownList.Visible = true;
                        SelectOptionLabelControl.Visible = true;
                    }
                    else
                    {
                        // With one variant there is nothing to choose, so the name is shown as
                        // text and the hidden field carries the ID the add actions need.
                        ProductVariantNameLabel.Visible = true;
                        ProductVariantNameLabel.Text = ContentLocale.GetValue(variant.Name);
                        ProductVariantIDHiddenField.Value = variant.ProductVariantID.ToString();
                        ProductVariantDropDownList.Visible = false;
                        SelectOptionLabelControl.Visible = false;
                    }

                    LoadProductInformation(product, variant);

                    // Values 1 and 2 add to the cart and then continue or check out; 3 adds to a
                    // wish list; any other value, or none, stops here.
                    switch (Request.QueryString[Global.QueryStringKeys.PageAction])
                    {
                        case "1":
                        case "2":
                            #region "Reset the cart"

                            // Matches only the exact text "True" that bool.ToString produces, so
                            // "true" or "1" does not reset the cart.
                            if (Request.QueryString[Global.QueryStringKeys.ResetCart] == true.ToString())
                            {
                                CartController.Instance.ResetCart(PortalId, UserInfo, Request.UserHostAddress);
                            }

                            #endregion
                            #region "Prefill quantity and dynamic form data"

                            if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity]))
                            {
                                QuantityDnnNumericTextBox.Text = Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity];
                            }

                            // The DynamicFormResult value is itself a query string; it is parsed
                            // into name/value pairs and restored into both the placeholder and the
                            // list view that hold form fields.
                            if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.DynamicFormResult]))
                            {
                                var formValues = HttpUtility.ParseQueryString(Request.QueryString[Global.QueryStringKeys.DynamicFormResult]);
                                DynamicForm.RestoreControlValuesFromResult(DynamicFormPlaceHolder, formValues);
                                DynamicForm.RestoreControlValuesFromResult(DynamicFormListView, formValues);
                            }

                            #endregion

                            // Validation runs against the prefilled quantity and form values; if
                            // the AddToCart group fails, nothing is added and no redirect happens.
                            Page.Validate("AddToCart");
                            if (Page.IsValid)
                            {
                                #region "Collect dynamic form data as XML"

                                // Answers from the list view and then the placeholder go under one
                                // root element, and the per-portal FormBuilder template path is
                                // passed with them.
                                var dynamicFormProductData = new XElement("DynamicFormProductData");
                                var formBuilderEmailTemplateFilePath = Request.MapPath(Global.FilePaths.ModuleFolder)
                                                                       + "/Portals/" + PortalId + "/Templates/FormBuilder.Template.htm";
                                DynamicForm.CollectDynamicFormResult(DynamicFormListView, dynamicFormProductData,
                                                                     true, formBuilderEmailTemplateFilePath);
                                DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, dynamicFormProductData,
                                                                     true, formBuilderEmailTemplateFilePath);

                                #endregion
                                CartController.Instance.AddProductToCart(PortalId, variant, null, (int)QuantityDnnNumericTextBox.Value, null, null, dynamicFormProductData, UserInfo, Request.UserHostAddress, null);
                                #region "Continue or proceed to checkout"

                                // A ReturnUrl wins over continue or checkout, but only when
                                // IsLocalUrl accepts it; otherwise the PageAction value picks the
                                // next step.
                                if (IsLocalUrl(Request.QueryString[Global.QueryStringKeys.ReturnUrl]))
                                {
                                    // Passing false does not end the response, so the page
                                    // lifecycle, including Page_PreRender, still runs after the
                                    // redirect is set.
                                    Response.Redirect(
                                        Request.QueryString[
                                            Global.QueryStringKeys.ReturnUrl],
                                        false);
                                }
                                else if (Request.QueryString[Global.QueryStringKeys.PageAction] ==
                                         "1")
                                {
                                    ContinueQueryPageAction();
                                }
                                else if (Request.QueryString[Global.QueryStringKeys.PageAction] ==
                                         "2")
                                {
                                    CheckoutQueryPageAction();
                                }

                                #endregion
                            }
                            break;

                        case "3":
                            #region "Redirect to login if not authenticated"

                            // Wish list actions need a signed-in user: with no configured login
                            // tab, the DNN login URL is used; otherwise the setting is parsed as a
                            // tab ID and localized, with the current raw URL passed as ReturnUrl.
                            if (!Request.IsAuthenticated)
                            {
                                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                                {
                                    Response.Redirect(
                                        Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl),
                                                         false), false);
                                    // Because the redirect does not end the response, this return
                                    // stops the wish list work from running for an anonymous user.
                                    return;
                                }
                                else
                                {
                                    Response.Redirect(
                                        Globals.NavigateURL(
                                            Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl),
                                                                   PortalId), null,
                                            Global.QueryStringKeys.ReturnUrl + "=" +
                                            HttpUtility.UrlEncode(Request.RawUrl)), false);
                                    return;
                                }
                            }

                            #endregion
                            #region "Prefill quantity data"

                            if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity]))
                            {
                                QuantityDnnNumericTextBox.Text = Request.QueryString[Global.QueryStringKeys.ProductVariantQuantity];
                            }

                            #endregion
                            #region "Add wish list item and redirect"

                            // With no WishListID in the query, null is passed; otherwise the
                            // parsed ID is. The returned ID is what the manage-wish-list redirect
                            // carries.
                            int wishListID = 0;
                            if (string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.WishListID]))
                            {
                                wishListID =
                                    AddWishListQueryPageAction(null, (int)QuantityDnnNumericTextBox.Value);
                            }
                            else
                            {
                                wishListID =
                                    AddWishListQueryPageAction(
                                        int.Parse(Request.QueryString[Global.QueryStringKeys.WishListID]),
                                        (int)QuantityDnnNumericTextBox.Value);
                            }

                            // A local ReturnUrl comes first, then the manage wish list tab if one
                            // is set; with neither, the user stays on this page.
                            if (IsLocalUrl(Request.QueryString[Global.QueryStringKeys.ReturnUrl]))
                            {
                                Response.Redirect(
                                    Request.QueryString[
                                        Global.QueryStringKeys.ReturnUrl],
                                    false);
                            }
                            else if (manageWishListTabID > 0)
                            {
                                Response.Redirect(
                                    Globals.NavigateURL(manageWishListTabID, null,
                                                        Global.QueryStringKeys.WishListID + "=" +
                                                        wishListID), false);
                            }

                            #endregion
                            break;
                    }
                }
            }
            else
            {
                if (product != null && variant != null)
                {
                    // Recently viewed products are recorded only on postbacks.
                    AddProductToRecentlyViewed(product, variant);
                }
            }
        }

        /// <summary>
        /// Resolves the URL against the current request, so a relative path such as "/cart" becomes
        /// an address on this host and passes. An absolute or protocol-relative URL passes only
        /// when it is http or https and its host matches the request host, ignoring case.
        /// </summary>
        private bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            Uri target;
            if (!Uri.TryCreate(Request.Url, url, out target))
            {
                return false;
            }

            return (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps) &&
                   string.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sets the title, meta tags, container title and canonical link late in the lifecycle,
        /// after Page_Load has finished any redirect work.
        /// </summary>
        private void Page_PreRender(object sender, EventArgs e)
        {
            Page.Header.Title = PortalSettings.PortalName;
            string format = Localization.GetString(Global.LocalizedStrings.Format_PageTitle, Global.FilePaths.LocalSharedResourceFile);
            foreach (TabInfo tab in PortalSettings.ActiveTab.BreadCrumbs)
            {
                // Each breadcrumb wraps the title built so far: with format "{0} > {1}", portal
                // "Shop" and crumbs Home then Products, the title becomes "Shop > Home >
                // Products". A tab's Title is used when set, otherwise its localized name.
                Page.Header.Title = string.Format(format, Page.Header.Title, (string.IsNullOrEmpty(tab.Title) ? tab.LocalizedTabName : tab.Title));
            }

            if (product != null)
            {
                #region "Meta tag: keywords"

                // Uses the variant's keywords when they are not empty, otherwise the product's.
                string productMetaKeywords = variant != null && !string.IsNullOrEmpty(ContentLocale.GetValue(variant.MetaKeywords)) ? ContentLocale.GetValue(variant.MetaKeywords) : ContentLocale.GetValue(product.MetaKeywords);
                if (!string.IsNullOrEmpty(productMetaKeywords))
                {
                    string formatMetaKeywords = Localization.GetString(Global.LocalizedStrings.Format_PageMetaKeywords, Global.FilePaths.LocalSharedResourceFile);

                    // Find & configure keyword meta tag for this page
                    var keywordMetaControl = (HtmlMeta)Page.FindControl("metaKeywords");
                    // A skin may already have a metaKeywords tag; only when none is found is a new
                    // one added to the header.
                    if (keywordMetaControl == null)
                    {
                        // add the meta atribute to the header
                        keywordMetaControl = new HtmlMeta { ID = "metaKeywords", Name = "keyword", Content = "" };
                        Page.Header.Controls.Add(keywordMetaControl);
                    }

                    // Adds a comma when existing content does not end with one, so "a,b" becomes
                    // "a,b," before the format joins it ({0}) with the product keywords ({1}).
                    if (!string.IsNullOrEmpty(keywordMetaControl.Content) &&
                        keywordMetaControl.Content[keywordMetaControl.Content.Length - 1] != ',')
                    {
                        keywordMetaControl.Content += ",";
                    }

                    keywordMetaControl.Content = string.Format(formatMetaKeywords, keywordMetaControl.Content, productMetaKeywords);

                    keywordMetaControl.Visible = true;
                }

                #endregion
                #region "Meta tag: description"

                var productMetaDescription = variant != null && !string.IsNullOrEmpty(ContentLocale.GetValue(variant.MetaDescription)) ? ContentLocale.GetValue(variant.MetaDescription) : ContentLocale.GetValue(product.MetaDescription);
                // The fallback chain is variant description, then product description, then the
                // product summary with HTML stripped.
                if (string.IsNullOrEmpty(productMetaDescription))
                {
                    productMetaDescription = StringConvert.StripHtml(ContentLocale.GetValue(product.Summary));
                }

                if (!string.IsNullOrEmpty(productMetaDescription))
                {
                    string formatMetaDescription = Localization.GetString(Global.LocalizedStrings.Format_PageMetaDescription, Global.FilePaths.LocalSharedResourceFile);

                    // find & configure description meta tag for this page
                    var descriptionMetaControl = (HtmlMeta)Page.FindControl("metaDescription");
                    if (descriptionMetaControl == null)
                    {
                        // add the meta atribute to the header
                        descriptionMetaControl = new HtmlMeta { ID = "metaDescription", Name = "description", Content = "" };
                        Page.Header.Controls.Add(descriptionMetaControl);
                    }

                    // Existing content that does not end in a period gets ". " so the merged
                    // description reads as separate sentences.
                    if (!string.IsNullOrEmpty(descriptionMetaControl.Content) &&
                        descriptionMetaControl.Content[descriptionMetaControl.Content.Length - 1] != '.')
                    {
                        descriptionMetaControl.Content += ". ";
                    }

                    descriptionMetaControl.Content = string.Format(formatMetaDescription, descriptionMetaControl.Content, productMetaDescription);

                    descriptionMetaControl.Visible = true;
                }

                #endregion
                #region "Update title for WorkSpaceModule container"

                // The container belongs to the grandparent module, which is cast to
                // StorefrontPortalModuleBase to reach it. A label named LegacyTitle is preferred,
                // then one named Title, and its text becomes the product name.
                var containerControl = (((StorefrontPortalModuleBase)(Parent.Parent)).ContainerControl);
                var containerTitleControl = Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(containerControl, "LegacyTitle") ??
                                            Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(containerControl, "Title");
                if (containerTitleControl != null && (containerTitleControl is Label))
                {
                    var containerTitleLabel = (Label)containerTitleControl;
                    containerTitleLabel.Text = ContentLocale.GetValue(product.Name);
                }

                #endregion
                #region "Dynamic page URL"

                var queryString = new List<string>();
                // The product part always appears, built from the ID and the URL name, or from the
                // product name when the URL name is empty.
                queryString.Add(Global.QueryStringKeys.ProductID + "=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(
                                                                                                    product.ProductID.ToString(),
                                                                                                    !string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.UrlName) : ContentLocale.GetValue(product.Name))));
                // A variant ID is added only when the request itself carried one, so a URL without
                // a variant keeps a canonical link without one.
                if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductVariantID]) &&
                    variant != null)
                {
                    queryString.Add(Global.QueryStringKeys.ProductVariantID + "=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(
                                                                                                              variant.ProductVariantID.ToString(),
                                                                                                              !string.IsNullOrEmpty(ContentLocale.GetValue(variant.UrlName)) ? ContentLocale.GetValue(variant.UrlName) : ContentLocale.GetValue(variant.Name))));
                }

                var dynamicPage = new HtmlLink();
                dynamicPage.Attributes.Add("rel", "canonical");
                // The link points at the product detail tab, so the same product reached from
                // other tabs shares one canonical URL.
                dynamicPage.Href = Globals.NavigateURL(this.productDetailTabID, null, queryString.ToArray());
                Page.Header.Controls.Add(dynamicPage);

                #endregion
            }
        }

        [ControlMethod]
        public void SetProductComparison(int productVariantID, bool include)
        {
            // The session key ends with the portal ID, so each portal keeps its own comparison
            // list.
            var productComparisonList = (List<int>)SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + PortalId);
            if (productComparisonList == null)
            {
                productComparisonList = new List<int>();
            }

            // An ID already in the list is not added twice. After adding, the oldest entries are
            // removed from the front until the cap is met: with a maximum of 3, [1,2,3] plus 4
            // becomes [2,3,4], and a maximum of 0 empties the list.
            if (include && !productComparisonList.Contains(productVariantID))
            {
                productComparisonList.Add(productVariantID);

                while (productComparisonList.Count > Configuration.ProductComparisonMaxProducts)
                {
                    productComparisonList.RemoveAt(0);
                }
            }
            else if (!include)
            {
                // Removing an ID that is not in the list leaves the list unchanged.
                productComparisonList.Remove(productVariantID);
            }

            // The list is written back on every call, even when nothing changed, so a first call
            // always creates the session entry.
            SessionStore.SetValue(Global.SessionKeys.ProductComparisonList + PortalId, productComparisonList);
        }
    }
}
