/*
 * Fills in a product detail page's head and its variant pickers. Page_PreRender builds the title
 * from the breadcrumb trail, adds or extends the keyword and description meta tags, puts the
 * product name in the container's breadcrumb label, and adds a canonical link.
 * ProductVariantSelectionListView_ItemDataBound fills one selection control per variant group.
 * Each option carries a URL to the variant that matches the current selection with that one option
 * changed. SetProductComparison keeps a per-portal list of variant IDs in the session for product
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.WebControls;
using DotNetNuke.UI.Utilities;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Data.Dnn;
using Fenrotor.Text;
using Fenrotor.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard12
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region members and properties

        /// <summary>
        /// Tab ID used as the target page of the canonical link in Page_PreRender; it starts at 0.
        /// </summary>
        private int productDetailTabID = 0;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Sets the title, meta tags, breadcrumb label and canonical link late in the page cycle.
        /// Everything except the title is skipped when product is null.
        /// </summary>
        private void Page_PreRender(object sender, EventArgs e)
        {
            // update page title
            Page.Header.Title = PortalSettings.PortalName;
            // The format gets the title built so far as {0} and one crumb as {1}. With portal
            // "Shop", crumbs "Home" and "Bikes" and a format "{0} > {1}", the title becomes "Shop
            // > Home > Bikes".
            string pageTitleFormat = Localization.GetString(global::Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_PageTitle, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);
            foreach (TabInfo breadCrumbInfo in PortalSettings.ActiveTab.BreadCrumbs)
            {
                // A crumb's Title wins over its localized tab name when it is not empty.
                Page.Header.Title = string.Format(pageTitleFormat, Page.Header.Title, (string.IsNullOrEmpty(breadCrumbInfo.Title) ? breadCrumbInfo.LocalizedTabName : breadCrumbInfo.Title));
            }

            // update meta keywords
            if (product != null)
            {
                // The variant's keywords are used only when a variant exists and its localized
                // value is not empty; otherwise the product's keywords are used.
                string metaKeywords = (variant != null && !string.IsNullOrEmpty(ContentLocale.GetValue(variant.MetaKeywords))) ? ContentLocale.GetValue(variant.MetaKeywords) : ContentLocale.GetValue(product.MetaKeywords);
                if (!string.IsNullOrEmpty(metaKeywords))
                {
                    string metaKeywordsFormat = Localization.GetString(global::Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_PageMetaKeywords, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);
                    // An existing tag with this ID is reused, so the keywords are appended to it
                    // rather than emitted as a second keywords tag.
                    HtmlMeta metaKeywordsMeta = (HtmlMeta)Page.FindControl(Constants.CONTENT_META_KEYWORDS);
                    if (metaKeywordsMeta == null)
                    {
                        metaKeywordsMeta = new HtmlMeta()
                        {
                            ID = Constants.CONTENT_META_KEYWORDS,
                            Name = QueryStringKeys.MetaKeywords,
                            Content = ""
                        };
                        Page.Header.Controls.Add(metaKeywordsMeta);
                    }
                    // Existing content that does not already end in a comma gets ", " added first.
                    // "bikes" becomes "bikes, " before the new keywords are formatted in; "bikes,"
                    // is left as is.
                    if (!string.IsNullOrEmpty(metaKeywordsMeta.Content) && (metaKeywordsMeta.Content[metaKeywordsMeta.Content.Length - 1] != ','))
                    {
                        metaKeywordsMeta.Content += ", ";
                    }
                    // The format gets the prior content as {0} and the new keywords as {1}.
                    metaKeywordsMeta.Content = string.Format(metaKeywordsFormat, metaKeywordsMeta.Content, metaKeywords);
                    // Made visible in case the tag was hidden before this point.
                    metaKeywordsMeta.Visible = true;
                }
            }

            // update meta description
            if (product != null)
            {
                // Same preference order as the keywords: the variant's description if it is not
                // empty, else the product's.
                string metaDescription = (variant != null && !string.IsNullOrEmpty(ContentLocale.GetValue(variant.MetaDescription))) ? ContentLocale.GetValue(variant.MetaDescription) : ContentLocale.GetValue(product.MetaDescription);
                if (string.IsNullOrEmpty(metaDescription))
                {
                    // With no description set, the product summary is used with its HTML removed;
                    // if that is empty too, no tag is touched.
                    metaDescription = StringConvert.StripHtml(ContentLocale.GetValue(product.Summary));
                }
                if (!string.IsNullOrEmpty(metaDescription))
                {
                    string metaDescriptionFormat = Localization.GetString(global::Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_PageMetaDescription, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);
                    HtmlMeta metaDescriptionMeta = (HtmlMeta)Page.FindControl(Constants.CONTENT_META_DESCRIPTION);
                    if (metaDescriptionMeta == null)
                    {
                        metaDescriptionMeta = new HtmlMeta()
                        {
                            ID = Constants.CONTENT_META_DESCRIPTION,
                            Name = QueryStringKeys.MetaDescription,
                            Content = ""
                        };
                        Page.Header.Controls.Add(metaDescriptionMeta);
                    }
                    // Mirrors the keyword separator, but with a period. Prior text not ending in
                    // '.' gets ". " appended before formatting.
                    if (!string.IsNullOrEmpty(metaDescriptionMeta.Content) && (metaDescriptionMeta.Content[metaDescriptionMeta.Content.Length - 1] != '.'))
                    {
                        metaDescriptionMeta.Content += ". ";
                    }
                    metaDescriptionMeta.Content = string.Format(metaDescriptionFormat, metaDescriptionMeta.Content, metaDescription);
                    metaDescriptionMeta.Visible = true;
                }

                // update breadcrumb
                Control breadCrumbLabel = (global::Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, Constants.TEMPLATE_BREADCRUMB_LABEL) ?? global::Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, Constants.TEMPLATE_BREADCRUMB_TEXT));
                // The label is looked up under the container of the grandparent control, by one
                // name and then the other. The grandparent must be a StorefrontPortalModuleBase
                // for the cast above to succeed.
                if ((breadCrumbLabel != null) && breadCrumbLabel is Label)
                {
                    ((Label)breadCrumbLabel).Text = ContentLocale.GetValue(product.Name);
                }

                // add canonical link
                List<string> queryStringValues = new List<string>();
                // The product ID query value pairs the ID with the URL name, or with the product
                // name when the URL name is empty. It is run through OptimizeQueryValue and
                // URL-encoded.
                queryStringValues.Add(QueryStringKeys.ProductID + "=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))));
                // The variant is added only when the request itself named a variant. A plain
                // product URL therefore stays canonical to the product alone.
                if (!string.IsNullOrEmpty(Request.QueryString[QueryStringKeys.ProductVariantID]) && variant != null)
                {
                    queryStringValues.Add(QueryStringKeys.ProductVariantID + "=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(variant.ProductVariantID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(variant.UrlName)) ? ContentLocale.GetValue(variant.Name) : ContentLocale.GetValue(variant.UrlName))));
                }
                HtmlLink link = new HtmlLink();
                link.Attributes.Add("rel", "canonical");
                // Uses productDetailTabID as the page and an empty control key.
                link.Href = DotNetNuke.Common.Globals.NavigateURL(productDetailTabID, "", queryStringValues.ToArray());
                Page.Header.Controls.Add(link);
            }
        }

        /// <summary>
        /// Runs for each variant group row. It shows the input that matches the group's field type
        /// and adds one item per option in that group. Each item points at the variant the shopper
        /// would reach by picking that option while keeping their other choices.
        /// </summary>
        protected void ProductVariantSelectionListView_ItemDataBound(object sender, ListViewItemEventArgs e)
        {

            if (e.Item.ItemType == ListViewItemType.DataItem)
            {
                // The row's data keys must hold both the group ID and a "FieldType" integer that
                // maps onto ProductVariantGroupFieldType.
                var dataKey = ProductVariantSelectionListView.DataKeys[((ListViewDataItem)e.Item).DataItemIndex];
                int productVariantGroupID = (int)dataKey[Constants.DataKeys.ProductVariantGroupID];
                var productVariantGroupFieldType = (ProductVariantGroupFieldType)Enum.ToObject(typeof(ProductVariantGroupFieldType), (int)dataKey["FieldType"]);
                Control groupInput = null;
                if (productVariantGroupFieldType == ProductVariantGroupFieldType.RadioButtonList)
                {
                    groupInput = e.Item.FindControl(Constants.ProductVariantSelectionListFields.ProductVariantRadioButtonListName);
                }
                else if (productVariantGroupFieldType == ProductVariantGroupFieldType.DropDownList)
                {
                    groupInput = e.Item.FindControl(Constants.ProductVariantSelectionListFields.ProductVariantDropDownListName);
                }
                else if (productVariantGroupFieldType == ProductVariantGroupFieldType.ImagePicker)
                {
                    groupInput = e.Item.FindControl(Constants.ProductVariantSelectionListFields.ProductVariantBulletedListName);
                }
                // The field type must be one of the three handled values, because groupInput is
                // used without a null check from here on.
                groupInput.Visible = true;
                // The option views repeat an option once per variant that uses it. Grouping by
                // option ID keeps the first occurrence, so each option appears once, ordered by ID
                // and then by name.
                var productVariantGroupOptions = availableProductVariantOptionViews.Where(g => g.ProductVariantGroupID == productVariantGroupID).Select(x => new ProductVariantGroupOption()
                {
                    ProductVariantGroupOptionID = x.ProductVariantGroupOptionID,
                    Name = x.ProductVariantGroupOptionName
                }).GroupBy(x => x.ProductVariantGroupOptionID).Select(g => g.First()).OrderBy(x => x.ProductVariantGroupOptionID).ThenBy(x => x.Name.GetValue());
                foreach (var productVariantGroupOption in productVariantGroupOptions)
                {
                    // Rebuilt for every option so the swap below never leaks into the next option.
                    // ToDictionary requires at most one selected option per group. Example:
                    // {Color: Red, Size: M} becomes {Color: Blue, Size: M} when Blue is the option
                    // in hand.
                    Dictionary<int, int> selectedProductVariantOptionIDs = selectedProductVariantOptionViews.Select(s => new
                    {
                        ProductVariantGroupID = s.ProductVariantGroupID,
                        ProductVariantGroupOptionID = s.ProductVariantGroupOptionID
                    }).ToDictionary(x => x.ProductVariantGroupID, x => x.ProductVariantGroupOptionID);
                    // replace current productVariantGroupID choice with potential
                    selectedProductVariantOptionIDs[productVariantGroupID] = productVariantGroupOption.ProductVariantGroupOptionID;
                    // find product variant matching selectedProductVariantOptionIDs
                    ProductVariant productVariant = null;
                    // first look for exact matching criteria
                    foreach (ProductVariant variant in variants)
                    {
                        // This variant's own group-to-option map, which likewise needs one option
                        // per group.
                        Dictionary<int, int> productVariantOptionIDs = availableProductVariantOptionViews.Where(x => x.ProductVariantID == variant.ProductVariantID).Select(s => new
                        {
                            ProductVariantGroupID = s.ProductVariantGroupID,
                            ProductVariantGroupOptionID = s.ProductVariantGroupOptionID
                        }).ToDictionary(x => x.ProductVariantGroupID, x => x.ProductVariantGroupOptionID);
                        // match options between selected pending new option and product variant
                        if (selectedProductVariantOptionIDs.Count == productVariantOptionIDs.Count && !selectedProductVariantOptionIDs.Except(productVariantOptionIDs).Any() && !productVariantOptionIDs.Except(selectedProductVariantOptionIDs).Any())
                        {
                            // Matches only when both maps have the same count and the same
                            // key/value pairs in both directions.
                            productVariant = variant;
                            break;
                        }
                    }
                    // next look for any variant matching first seen product variant option
                    if (productVariant == null)
                    {
                        // With no exact match, the first variant that has this option in this
                        // group is taken. The option list comes from these same views, so First
                        // finds an entry. If that variant is not in variants, the first variant is
                        // used.
                        int targetProductVariantID = availableProductVariantOptionViews.Where(x => x.ProductVariantGroupID == productVariantGroupID && x.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID).Select(x => x.ProductVariantID).First();
                        productVariant = variants.Where(x => x.ProductVariantID == targetProductVariantID).FirstOrDefault() ?? variants.FirstOrDefault();
                    }

                    // create target url 
                    List<string> queryStringValues = new List<string>();
                    // Carries over the current query string except "mid" and "popup", which are
                    // compared case-insensitively, and the variant ID key, which is compared
                    // exactly and replaced below.
                    foreach (string key in Request.QueryString.AllKeys)
                    {
                        if ((key != null) && (key.ToLower() != "mid") && (key.ToLower() != "popup") && (key != QueryStringKeys.ProductVariantID))
                        {
                            queryStringValues.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(Request.QueryString[key]));
                        }
                    }
                    // The new variant ID uses the variant's localized URL name, or its default,
                    // beside the ID.
                    queryStringValues.Add(QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())));
                    // The empty tab argument keeps the link on the current page.
                    string navigateUrl = DotNetNuke.Common.Globals.NavigateURL("", queryStringValues.ToArray());

                    if (productVariantGroupFieldType == ProductVariantGroupFieldType.RadioButtonList ||
                        productVariantGroupFieldType == ProductVariantGroupFieldType.DropDownList)
                    {
                        ListItem item = new ListItem(ContentLocale.GetValue(productVariantGroupOption.Name), productVariantGroupOption.ProductVariantGroupOptionID.ToString());
                        // The currently chosen option is marked selected and keeps its option ID
                        // as its value. Every other option gets the navigation URL as its value
                        // instead.
                        if (selectedProductVariantOptionViews.Exists(p => ((p.ProductVariantGroupID == productVariantGroupID) && (p.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID))))
                        {
                            item.Selected = true;
                        }
                        else
                        {
                            item.Value = navigateUrl;
                        }
                        ((ListControl)groupInput).Items.Add(item);
                    }
                    else if (productVariantGroupFieldType == ProductVariantGroupFieldType.ImagePicker)
                    {
                        // Image picker items always carry the URL as their value; the selection is
                        // shown through an attribute instead.
                        ListItem item = new ListItem(ContentLocale.GetValue(productVariantGroupOption.Name), navigateUrl);
                        if (selectedProductVariantOptionViews.Exists(p => ((p.ProductVariantGroupID == productVariantGroupID) && (p.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID))))
                        {
                            item.Attributes[Constants.ImagePicker.IsSelected] = Constants.ImagePicker.TrueValue;
                        }
                        item.Attributes[Constants.ImagePicker.Text] = Constants.ImagePicker.TextPrefix + ContentLocale.GetValue(productVariantGroupOption.Name);
                        item.Attributes[Constants.ImagePicker.TextValue] = ContentLocale.GetValue(productVariantGroupOption.Name);
                        // The URL is wrapped in the picker's prefix and suffix constants before
                        // being stored as an attribute.
                        item.Attributes[Constants.ImagePicker.Value] = Constants.ImagePicker.ValuePrefix + navigateUrl + Constants.ImagePicker.ValueSuffix;
                        ((BulletedList)groupInput).Items.Add(item);
                    }
                }
                // Runs after all items are added. Radio lists get one list-level attribute, and
                // drop-downs mark every unselected item with the disabled attribute.
                if (productVariantGroupFieldType == ProductVariantGroupFieldType.RadioButtonList)
                {
                    ((ListControl)groupInput).Attributes[Constants.ProductVariantSelectionListFields.ItemValueName] = Constants.ProductVariantSelectionListFields.ItemValueDefault;
                }
                else if (productVariantGroupFieldType == ProductVariantGroupFieldType.DropDownList)
                {
                    foreach (ListItem li in ((ListControl)groupInput).Items)
                    {
                        if (!li.Selected)
                        {
                            li.Attributes[Constants.ProductVariantSelectionListFields.ItemDisabledName] = Constants.ProductVariantSelectionListFields.ItemDisabledValue;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Adds a variant to, or removes it from, the comparison list of this portal stored in the
        /// session.
        /// </summary>
        [ControlMethod]
        public void SetProductComparison(int productVariantID, bool include)
        {
            // The session key combines the comparison key with PortalId, so each portal keeps its
            // own list. A missing value starts a new empty list.
            var productVariantIDs = (List<int>)SessionStore.GetValue(SessionKeys.ProductComparisonList + this.PortalId);
            if (productVariantIDs == null)
            {
                productVariantIDs = new List<int>();
            }
            // Including an ID that is already present changes nothing but still stores the list
            // again below.
            if (include && !productVariantIDs.Contains(productVariantID))
            {
                productVariantIDs.Add(productVariantID);
                // The oldest entries are dropped from the front until the list fits the maximum.
                // With a maximum of 3, adding 4 to [1, 2, 3] gives [2, 3, 4]. The loop also trims
                // a list that was already over the limit.
                while (productVariantIDs.Count > Configuration.ProductComparisonMaxProducts)
                {
                    productVariantIDs.RemoveAt(0);
                }
            }
            else if (!include)
            {
                // Removing an ID that is not in the list leaves the list unchanged.
                productVariantIDs.Remove(productVariantID);
            }
            // Always written back, so a first call stores a list even when nothing was added.
            SessionStore.SetValue(SessionKeys.ProductComparisonList + this.PortalId, productVariantIDs);
        }

        #endregion
    }
}
