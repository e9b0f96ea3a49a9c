/*
 * Builds the head and option controls of a product detail page and keeps a per-portal comparison
 * list in session. Page_PreRender sets the page title from the portal name and breadcrumb chain.
 * When the class field product is set, it also fills the keywords and description meta tags
 * (variant values first, then product), renames the product breadcrumb label and adds a canonical
 * link. ProductVariantSelectionListView_ItemDataBound runs once per variant group and uses the
 * fields variants, availableProductVariantOptionViews and selectedProductVariantOptionViews to
 * turn each option into a link that selects a matching variant. SetProductComparison reads, edits
 * and writes back a capped list of variant IDs in the session store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Storefront = Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Web.UI.WebControls;
using StorefrontCommon = Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard18
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Runs late in the page cycle, so it writes to Page.Header after the ListView items and
        /// the class fields have been set up.
        /// </summary>
        private void Page_PreRender(object sender, EventArgs e)
        {
            // The title is reset to the portal name, so any title set earlier is replaced.
            Page.Header.Title = PortalSettings.PortalName;
            string titleFormat = DotNetNuke.Services.Localization.Localization.GetString(StorefrontCommon.Global.LocalizedStrings.Format_PageTitle, StorefrontCommon.Global.FilePaths.LocalSharedResourceFile);
            foreach (DotNetNuke.Entities.Tabs.TabInfo breadCrumb in this.PortalSettings.ActiveTab.BreadCrumbs)
            {
                // Each breadcrumb nests the title built so far as format argument 0 and adds the
                // crumb as argument 1. With two crumbs the format is applied twice, the second
                // call wrapping the first result. The crumb's Title is used unless it is empty, in
                // which case its localized tab name is used.
                Page.Header.Title = string.Format(titleFormat, Page.Header.Title, string.IsNullOrEmpty(breadCrumb.Title) ? breadCrumb.LocalizedTabName : breadCrumb.Title);
            }

            // Without a product, only the title is set: no meta tags, breadcrumb rename or
            // canonical link are added.
            if (product != null)
            {
                // The variant's keywords win only when a variant exists and its value for the
                // current locale is non-empty; otherwise the product's keywords are used.
                string metaKeywords = variant != null && !string.IsNullOrEmpty(ContentLocale.GetValue(variant.MetaKeywords)) ? ContentLocale.GetValue(variant.MetaKeywords) : ContentLocale.GetValue(product.MetaKeywords);
                if (!string.IsNullOrEmpty(metaKeywords))
                {
                    string metaKeywordsFormat = DotNetNuke.Services.Localization.Localization.GetString(StorefrontCommon.Global.LocalizedStrings.Format_PageMetaKeywords, StorefrontCommon.Global.FilePaths.LocalSharedResourceFile);
                    // An existing tag with this ID is reused, so the product keywords are appended
                    // to what is already there instead of adding a second keywords tag.
                    HtmlMeta metaKeywordsMetaTag = (HtmlMeta)this.Page.FindControl("metaKeywords");
                    if (metaKeywordsMetaTag == null)
                    {
                        metaKeywordsMetaTag = new HtmlMeta() { ID = "metaKeywords", Name = "keywords", Content = "" };
                        Page.Header.Controls.Add(metaKeywordsMetaTag);
                    }
                    // A non-empty existing value gets a trailing comma before formatting, e.g.
                    // "a,b" becomes "a,b," while "a,b," and an empty value stay as they are.
                    if (!string.IsNullOrEmpty(metaKeywordsMetaTag.Content) && metaKeywordsMetaTag.Content[metaKeywordsMetaTag.Content.Length - 1] != ',')
                    {
                        metaKeywordsMetaTag.Content += ",";
                    }
                    metaKeywordsMetaTag.Content = string.Format(metaKeywordsFormat, metaKeywordsMetaTag.Content, metaKeywords);
                    // Made visible because a reused tag may have been hidden.
                    metaKeywordsMetaTag.Visible = true;
                }

                // Same variant-then-product rule as the keywords.
                string metaDescription = variant != null && !string.IsNullOrEmpty(ContentLocale.GetValue(variant.MetaDescription)) ? ContentLocale.GetValue(variant.MetaDescription) : ContentLocale.GetValue(product.MetaDescription);
                if (string.IsNullOrEmpty(metaDescription))
                {
                    // If both descriptions are empty, the product summary with its HTML stripped
                    // is used instead. If that is empty too, the tag is left untouched.
                    metaDescription = Fenrotor.Text.StringConvert.StripHtml(ContentLocale.GetValue(product.Summary));
                }
                if (!string.IsNullOrEmpty(metaDescription))
                {
                    string metaDescriptionFormat = DotNetNuke.Services.Localization.Localization.GetString(StorefrontCommon.Global.LocalizedStrings.Format_PageMetaDescription, StorefrontCommon.Global.FilePaths.LocalSharedResourceFile);
                    HtmlMeta metaDescriptionMetaTag = (HtmlMeta)this.Page.FindControl("metaDescription");
                    if (metaDescriptionMetaTag == null)
                    {
                        metaDescriptionMetaTag = new HtmlMeta() { ID = "metaDescription", Name = "description", Content = "" };
                        Page.Header.Controls.Add(metaDescriptionMetaTag);
                    }
                    // As with keywords, but the existing text is closed with a period instead of a
                    // comma.
                    if (!string.IsNullOrEmpty(metaDescriptionMetaTag.Content) && metaDescriptionMetaTag.Content[metaDescriptionMetaTag.Content.Length - 1] != '.')
                    {
                        metaDescriptionMetaTag.Content += ".";
                    }
                    metaDescriptionMetaTag.Content = string.Format(metaDescriptionFormat, metaDescriptionMetaTag.Content, metaDescription);
                    metaDescriptionMetaTag.Visible = true;
                }

                // Update "Product" Breadcrumb (if present) to show Product Name
                var productBreadcrumb = Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, "lProductBreadcrumb") ??
                                        Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, "ProductBreadcrumb"); // for backward compatibility
                // The label is looked up under the grandparent module's container, first by its
                // current ID and then by the older ID. Parent.Parent must be a
                // StorefrontPortalModuleBase or the cast throws.
                if (productBreadcrumb != null && productBreadcrumb is Label)
                {
                    ((Label)productBreadcrumb).Text = ContentLocale.GetValue(product.Name);
                }

                List<string> queryStringParamsCollection = new List<string>();
                // The product parameter combines the product ID with its localized UrlName, or
                // with its Name when UrlName is empty, and is then URL-encoded.
                queryStringParamsCollection.Add(Storefront.Global.QueryStringKeys.ProductID + "=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))));

                HtmlLink canonicalLinkElm = new HtmlLink();
                canonicalLinkElm.Attributes.Add("rel", "canonical");
                // Points at the product detail tab with only the product parameter, so every
                // variant of one product shares the same canonical URL.
                canonicalLinkElm.Href = DotNetNuke.Common.Globals.NavigateURL(productDetailTabID, null, queryStringParamsCollection.ToArray());
                Page.Header.Controls.Add(canonicalLinkElm);
            }
        }

        /// <summary>
        /// Called for each row of the variant group list. It shows the field control for the
        /// group's type and fills it with one entry per option available in that group.
        /// </summary>
        protected void ProductVariantSelectionListView_ItemDataBound(object sender, ListViewItemEventArgs e)
        {
            if (e.Item.ItemType == ListViewItemType.DataItem)
            {
                // DataItemIndex picks this row's key, which must carry ProductVariantGroupID and
                // FieldType.
                DataKey dataKey = ProductVariantSelectionListView.DataKeys[((ListViewDataItem)e.Item).DataItemIndex];
                int productVariantGroupID = (int)dataKey["ProductVariantGroupID"];
                // FieldType is stored as an int and converted to the enum here.
                Storefront.ProductVariantGroupFieldType productVariantGroupFieldType = (Storefront.ProductVariantGroupFieldType)Enum.ToObject(typeof(Storefront.ProductVariantGroupFieldType), (int)dataKey["FieldType"]);
                Control displayControl = null;

                if (productVariantGroupFieldType == Storefront.ProductVariantGroupFieldType.DropDownList)
                {
                    displayControl = e.Item.FindControl("vsDropDownList");
                }
                else if (productVariantGroupFieldType == Storefront.ProductVariantGroupFieldType.RadioSelection)
                {
                    displayControl = e.Item.FindControl("vsRadioSelection");
                }
                else if (productVariantGroupFieldType == Storefront.ProductVariantGroupFieldType.Swatch)
                {
                    displayControl = e.Item.FindControl("vsSwatchSelection");
                }
                // Only the control that matches the field type is shown. The loop below takes the
                // distinct options of this group, ordered by DisplayOrder and then by localized
                // name.
                displayControl.Visible = true;

                // Populate Control
                foreach (Storefront.ProductVariantGroupOption productVariantGroupOption in availableProductVariantOptionViews
                                                                                            .Where(apvov => apvov.ProductVariantGroupOption.ProductVariantGroupID == productVariantGroupID)
                                                                                            .Select(apvov => apvov.ProductVariantGroupOption)
                                                                                            .Distinct()
                                                                                            .OrderBy(pvgo => pvgo.DisplayOrder)
                                                                                            .ThenBy(pvgo => Fenrotor.Data.Dnn.ContentLocale.GetValue(pvgo.Name)))
                {
                    // Copies the current selection as group ID to option ID and replaces this
                    // group's entry with the candidate option. E.g. selection {Color:Red, Size:M}
                    // with candidate Blue gives {Color:Blue, Size:M}. ToDictionary throws if the
                    // selection holds two options for one group.
                    Dictionary<int, int> currentSelection = selectedProductVariantOptionViews.Select(spvov => new { ProductVariantGroupID = spvov.ProductVariantGroupOption.ProductVariantGroupID, ProductVariantGroupOptionID = spvov.ProductVariantGroupOption.ProductVariantGroupOptionID }).ToDictionary(kvp => kvp.ProductVariantGroupID, kvp => kvp.ProductVariantGroupOptionID);
                    currentSelection[productVariantGroupID] = productVariantGroupOption.ProductVariantGroupOptionID;
                    Storefront.ProductVariant matchingProductVariant = null;
                    foreach (Storefront.ProductVariant productVariant in variants)
                    {
                        // Builds the same group-to-option map from each variant's own options.
                        Dictionary<int, int> availableSelection = availableProductVariantOptionViews.Where(apvov => apvov.ProductVariantOption.ProductVariantID == productVariant.ProductVariantID).Select(spvov => new { ProductVariantGroupID = spvov.ProductVariantGroupOption.ProductVariantGroupID, ProductVariantGroupOptionID = spvov.ProductVariantGroupOption.ProductVariantGroupOptionID }).ToDictionary(kvp => kvp.ProductVariantGroupID, kvp => kvp.ProductVariantGroupOptionID);
                        // A variant matches only when both maps hold exactly the same pairs: equal
                        // counts and nothing left over in either direction.
                        if ((currentSelection.Count == availableSelection.Count) && (!currentSelection.Except(availableSelection).Any()) && (!availableSelection.Except(currentSelection).Any()))
                        {
                            matchingProductVariant = productVariant;
                            break;
                        }
                    }
                    // If no variant has this exact combination, the first variant that carries the
                    // candidate option is taken instead. First cannot come up empty here, because
                    // the option itself came from these views.
                    if (matchingProductVariant == null)
                    {
                        // fall back to the first point of changes
                        int targetProductVariantID = availableProductVariantOptionViews
                                                        .Where(apvov => apvov.ProductVariantGroupOption.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID)
                                                        .Select(apvov => apvov.ProductVariantOption.ProductVariantID)
                                                        .First();
                        // If that variant ID is not in variants, the first variant is used, which
                        // changes the whole selection.
                        matchingProductVariant = variants.Where(pv => pv.ProductVariantID == targetProductVariantID).FirstOrDefault();
                        if (matchingProductVariant == null)
                        {
                            // fall back to the first variant
                            matchingProductVariant = variants.FirstOrDefault();
                        }
                    }

                    // Generate preservation links
                    List<string> navigateUrlParameters = new List<string>();
                    // Rebuilds the current query string without ctl and mid (checked
                    // case-insensitively), the variant key (case-sensitive) and keyless values.
                    // The chosen variant is then appended, so every other parameter is carried
                    // over.
                    foreach (string key in Request.QueryString.AllKeys)
                    {
                        if (key != null && key.ToLower() != "ctl" && key.ToLower() != "mid" && key != Storefront.Global.QueryStringKeys.ProductVariantID)
                        {
                            navigateUrlParameters.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(Request.QueryString[key]));
                        }
                    }
                    navigateUrlParameters.Add(Storefront.Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(matchingProductVariant.ProductVariantID.ToString(), matchingProductVariant.GetLocalizedUrlNameOrDefault())));

                    // An empty control key makes NavigateURL target the current tab.
                    string navigateUrl = DotNetNuke.Common.Globals.NavigateURL("", navigateUrlParameters.ToArray());
                    // For dropdown and radio lists, the selected option keeps its option ID as
                    // value and is marked selected. Every other option gets the target URL as its
                    // value, so picking it yields a link.
                    if (productVariantGroupFieldType == Storefront.ProductVariantGroupFieldType.DropDownList || productVariantGroupFieldType == Storefront.ProductVariantGroupFieldType.RadioSelection)
                    {
                        ListItem listItem = new ListItem(Fenrotor.Data.Dnn.ContentLocale.GetValue(productVariantGroupOption.Name), productVariantGroupOption.ProductVariantGroupOptionID.ToString());
                        if (selectedProductVariantOptionViews.Exists(delegate(Storefront.ProductVariantOptionView spvov) { return spvov.ProductVariantGroupOption.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID; }))
                        {
                            listItem.Selected = true;
                        }
                        else
                        {
                            listItem.Value = navigateUrl;
                        }
                        ((ListControl)displayControl).Items.Add(listItem);
                    }
                    else if (productVariantGroupFieldType == Storefront.ProductVariantGroupFieldType.Swatch)
                    {
                        // Swatches always carry the URL as value. The selected one is marked with
                        // the "inactive" class, and its colour comes from ColorCode.
                        ListItem listItem = new ListItem(Fenrotor.Data.Dnn.ContentLocale.GetValue(productVariantGroupOption.Name), navigateUrl);
                        if (selectedProductVariantOptionViews.Exists(delegate(Storefront.ProductVariantOptionView spvov) { return spvov.ProductVariantGroupOption.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID; }))
                        {
                            listItem.Attributes["class"] = "inactive";
                        }
                        listItem.Attributes["style"] = "background-color: " + productVariantGroupOption.ColorCode;
                        listItem.Attributes["title"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(productVariantGroupOption.Name);
                        // The rel attribute repeats the URL with an extra flag for the page's own
                        // script to read.
                        listItem.Attributes["rel"] = "href=" + navigateUrl + " fbeNonAtomic=1";
                        ((BulletedList)displayControl).Items.Add(listItem);
                    }
                }
                // Gives the dropdown an accessible name.
                if (productVariantGroupFieldType == Storefront.ProductVariantGroupFieldType.DropDownList)
                {
                    ((ListControl)displayControl).Attributes["aria-label"] = " Options";
                }
                // Only unselected radio items get the hover handler, so hovering the current
                // choice does nothing.
                if (productVariantGroupFieldType == Storefront.ProductVariantGroupFieldType.RadioSelection)
                {
                    foreach (ListItem listItem in ((ListControl)displayControl).Items)
                    {
                        if (!listItem.Selected)
                        {
                            listItem.Attributes["onmouseover"] = "hoverOptionImage(this)";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Callable by name from the client. The list is stored per portal by appending PortalId to
        /// the session key.
        /// </summary>
        [DotNetNuke.UI.Utilities.ControlMethod]
        public void SetProductComparison(int productVariantID, bool include)
        {
            // Starts from an empty list when the session has none.
            List<int> productComparisonList = (List<int>)SessionStore.GetValue(StorefrontCommon.Global.SessionKeys.ProductComparisonList + this.PortalId.ToString());
            if (productComparisonList == null)
            {
                productComparisonList = new List<int>();
            }

            // Adding an ID already in the list changes nothing. A new ID goes at the end and the
            // oldest entries are dropped from the front until the cap holds, e.g. cap 4 with
            // [1,2,3,4] plus 5 gives [2,3,4,5].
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
                // Removing an ID that is not present is a no-op.
                productComparisonList.Remove(productVariantID);
            }

            // Always written back, so a newly created empty list is stored as well.
            SessionStore.SetValue(StorefrontCommon.Global.SessionKeys.ProductComparisonList + this.PortalId.ToString(), productComparisonList);
        }
    }
}
