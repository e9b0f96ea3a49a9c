/*
 * Prepares a product detail page before rendering and builds its variant pickers. The PreRender
 * handler sets the page title from the breadcrumbs. When a product is loaded it also fills the
 * keywords and description meta tags, puts the product name in the container's heading label, and
 * adds a canonical link. The ListView data-binding handler fills one option control for each
 * variant group. Each option links to the variant that matches the current selection with that
 * option swapped in. It reads the class's fields product, variant, variants,
 * availableProductVariantOptionViews and selectedProductVariantOptionViews, which it does not set
 * itself. A control method keeps a per-portal session list of variant IDs for comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Text;
using Fenrotor.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;
using ContentLocale = Fenrotor.Data.Dnn.ContentLocale;
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard19
{
    /// <summary>
    /// The standard module for displaying product details.
    /// </summary>
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// The Page.PreRender event handler.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event arguments.</param>
        void Page_PreRender(object sender, EventArgs e)
        {
            // The title starts as the portal name, and each breadcrumb tab wraps it through the
            // localized format. {0} receives the title built so far, and {1} receives the tab's
            // Title, or its localized name when Title is empty.
            Page.Header.Title = PortalSettings.PortalName;
            string format_PageTitle = Localization.GetString(LocalizedStrings.Format_PageTitle, FilePaths.LocalSharedResourceFile);
            foreach (TabInfo t in PortalSettings.ActiveTab.BreadCrumbs)
            {
                Page.Header.Title = string.Format(format_PageTitle, Page.Header.Title, (string.IsNullOrEmpty(t.Title)) ? t.LocalizedTabName : t.Title);
            }
            // The meta tags, heading and canonical link are only touched when a product is loaded;
            // without one, only the title above changes.
            if (product != null)
            {
                // The variant's keywords win only when a variant exists and its localized value is
                // non-empty. Otherwise the product's keywords are used, and if those are empty too
                // the whole block is skipped.
                string metaKeywords = (variant != null && !string.IsNullOrEmpty(ContentLocale.GetValue(variant.MetaKeywords))) ? ContentLocale.GetValue(variant.MetaKeywords) : ContentLocale.GetValue(product.MetaKeywords);
                if (!string.IsNullOrEmpty(metaKeywords))
                {
                    string format_PageMetaKeywords = Localization.GetString(LocalizedStrings.Format_PageMetaKeywords, FilePaths.LocalSharedResourceFile);
                    // An existing MetaKeywords control is reused, so product keywords are appended
                    // to its content rather than emitted as a second tag.
                    HtmlMeta HeadMetaKeywords = (HtmlMeta)Page.FindControl("MetaKeywords");
                    if (HeadMetaKeywords == null)
                    {
                        HeadMetaKeywords = new HtmlMeta { ID = "MetaKeywords", Name = "KEYWORDS", Content = "" };
                        Page.Header.Controls.Add(HeadMetaKeywords);
                    }
                    // A separator is added before appending: existing content "shop" becomes
                    // "shop, ". Content already ending in "," gets no extra space, and empty
                    // content gets nothing.
                    if (!string.IsNullOrEmpty(HeadMetaKeywords.Content) && HeadMetaKeywords.Content[HeadMetaKeywords.Content.Length - 1] != ',')
                    {
                        HeadMetaKeywords.Content += ", ";
                    }
                    HeadMetaKeywords.Content = string.Format(format_PageMetaKeywords, HeadMetaKeywords.Content, metaKeywords);
                    // Set explicitly because a reused tag may have been hidden.
                    HeadMetaKeywords.Visible = true;
                }
                string metaDescription = (variant != null && !string.IsNullOrEmpty(ContentLocale.GetValue(variant.MetaDescription))) ? ContentLocale.GetValue(variant.MetaDescription) : ContentLocale.GetValue(product.MetaDescription);
                // Falls back to the product summary, with tokens replaced (no module or user
                // context) when the tokenizer is active, and HTML stripped so the tag holds plain
                // text.
                if (string.IsNullOrEmpty(metaDescription))
                {
                    metaDescription = StringConvert.StripHtml((Configuration.GeneralStringTokenizerActive) ? StringTokenizer.ReplaceTokens(ContentLocale.GetValue(product.Summary), (ModuleInfo)null, (UserInfo)null, PortalId, false) : ContentLocale.GetValue(product.Summary));
                }
                if (!string.IsNullOrEmpty(metaDescription))
                {
                    string format_PageMetaDescription = Localization.GetString(LocalizedStrings.Format_PageMetaDescription, FilePaths.LocalSharedResourceFile);
                    HtmlMeta HeadMetaDescription = (HtmlMeta)Page.FindControl("MetaDescription");
                    if (HeadMetaDescription == null)
                    {
                        HeadMetaDescription = new HtmlMeta { ID = "MetaDescription", Name = "DESCRIPTION", Content = "" };
                        Page.Header.Controls.Add(HeadMetaDescription);
                    }
                    // Same joining rule as the keywords, using a period: "Welcome" becomes
                    // "Welcome. " before the product text is formatted in.
                    if (!string.IsNullOrEmpty(HeadMetaDescription.Content) && HeadMetaDescription.Content[HeadMetaDescription.Content.Length - 1] != '.')
                    {
                        HeadMetaDescription.Content += ". ";
                    }
                    HeadMetaDescription.Content = string.Format(format_PageMetaDescription, HeadMetaDescription.Content, metaDescription);
                    HeadMetaDescription.Visible = true;
                }

                // The heading label is looked up in the container of the module two levels up,
                // trying "lblTitle" first and then "titleLabel". The cast assumes Parent.Parent is
                // a StorefrontPortalModuleBase.
                Control lblHeadingHolder = Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)Parent.Parent).ContainerControl, "lblTitle") ?? Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)Parent.Parent).ContainerControl, "titleLabel");
                if (lblHeadingHolder != null && lblHeadingHolder is Label)
                {
                    ((Label)lblHeadingHolder).Text = ContentLocale.GetValue(product.Name);
                }

                List<string> qsParams = new List<string>();
                // The ProductID value is built from the ID plus the UrlName, or the Name when
                // UrlName is empty, then URL-encoded. Because it carries no variant key and
                // targets productDetailTabID, every variant URL shares one canonical address.
                qsParams.Add(QueryStringKeys.ProductID + "=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))));
                HtmlLink htmlLink = new HtmlLink();
                htmlLink.Attributes.Add("rel", "canonical");
                htmlLink.Href = Globals.NavigateURL(productDetailTabID, null, qsParams.ToArray());
                Page.Header.Controls.Add(htmlLink);
            }
        }
        /// <summary>
        /// The ProductVariantSelectionListView.ItemDataBound event handler.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event arguments.</param>
        protected void ProductVariantSelectionListView_ItemDataBound(object sender, ListViewItemEventArgs e)
        {
            // Header, separator and empty items carry no data key and are skipped.
            if (e.Item.ItemType == ListViewItemType.DataItem)
            {
                // The keys are read by DataItemIndex and carry the group's ID and its field type.
                DataKey dataKey = ProductVariantSelectionListView.DataKeys[((ListViewDataItem)e.Item).DataItemIndex];
                int productVariantGroupID = (int)dataKey["ProductVariantGroupID"];
                ProductVariantGroupFieldType productVariantGroupFieldType = (ProductVariantGroupFieldType)Enum.ToObject(typeof(ProductVariantGroupFieldType), (int)dataKey["FieldType"]);
                // Only the control matching the group's field type is looked up and made visible;
                // the other option controls in the item are left untouched.
                Control pvvdd = null;
                if (productVariantGroupFieldType == ProductVariantGroupFieldType.DropDownList)
                {
                    pvvdd = e.Item.FindControl("ProductVariantOptionDropDownList");
                }
                else if (productVariantGroupFieldType == ProductVariantGroupFieldType.ListBox)
                {
                    pvvdd = e.Item.FindControl("ProductVariantOptionListBox");
                }
                else if (productVariantGroupFieldType == ProductVariantGroupFieldType.BulletedListColor)
                {
                    pvvdd = e.Item.FindControl("ProductVariantOptionColorBulletedList");
                }
                else if (productVariantGroupFieldType == ProductVariantGroupFieldType.BulletedListImage)
                {
                    pvvdd = e.Item.FindControl("ProductVariantOptionImageBulletedList");
                }
                pvvdd.Visible = true;
                // Lists each distinct option of this group found among the available views,
                // ordered by DisplayOrder and then by localized name.
                foreach (ProductVariantGroupOption pvgo in availableProductVariantOptionViews.Where(apvov => apvov.ProductVariantGroupOption.ProductVariantGroupID == productVariantGroupID).Select(apvov => apvov.ProductVariantGroupOption).Distinct().OrderBy(pvgo => pvgo.DisplayOrder).ThenBy(pvgo => ContentLocale.GetValue(pvgo.Name)))
                {
                    // The target is the current selection with this group's entry replaced by the
                    // listed option. For example, selected {1:10, 2:20} while listing option 21 of
                    // group 2 gives {1:10, 2:21}. ToDictionary requires at most one selected
                    // option per group.
                    Dictionary<int, int> target = selectedProductVariantOptionViews.Select(spvov => new KeyValuePair<int, int>(spvov.ProductVariantGroupOption.ProductVariantGroupID, spvov.ProductVariantGroupOption.ProductVariantGroupOptionID)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                    target[productVariantGroupID] = pvgo.ProductVariantGroupOptionID;
                    ProductVariant productVariant = null;
                    foreach (ProductVariant _productVariant in variants)
                    {
                        // Each variant's own group-to-option map is built from the available
                        // views. A match needs both maps to hold exactly the same pairs.
                        Dictionary<int, int> current = availableProductVariantOptionViews.Where(spvov => spvov.ProductVariant == _productVariant).Select(spvov => new KeyValuePair<int, int>(spvov.ProductVariantGroupOption.ProductVariantGroupID, spvov.ProductVariantGroupOption.ProductVariantGroupOptionID)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                        if (target.Count == current.Count && !target.Except(current).Any() && !current.Except(target).Any())
                        {
                            productVariant = _productVariant;
                            break;
                        }
                    }
                    if (productVariant == null)
                    {
                        // With no exact match, fall back to the first available variant carrying
                        // the option being listed, and then to the first variant. First() has at
                        // least one element here, because the option being listed came from these
                        // views.
                        int targetProductVariantID = availableProductVariantOptionViews.Where(apvov => apvov.ProductVariantGroupOption.ProductVariantGroupOptionID == pvgo.ProductVariantGroupOptionID).Select(apvov => apvov.ProductVariantOption.ProductVariantID).First();
                        // The ID is looked up among the variants; if it is not there, the first
                        // variant is the last resort.
                        productVariant = variants.Where(_productVariant => _productVariant.ProductVariantID == targetProductVariantID).FirstOrDefault();
                        if (productVariant == null)
                        {
                            productVariant = variants.FirstOrDefault();
                        }
                    }
                    /*Need to pass off the query string*/
                    List<string> targetURL = new List<string>();

                    // Keeps every other query parameter so the link preserves the page's state,
                    // but drops tabid, language and the old variant key. Keys without a name come
                    // back as null and are skipped. Only tabid and language are compared
                    // case-insensitively.
                    foreach (string key in Request.QueryString.AllKeys)
                    {                        
                        if (key != null && key.ToLower() != "tabid" && key.ToLower() != "language" && key != QueryStringKeys.ProductVariantID)
                        {
                            targetURL.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(Request.QueryString[key]));
                        }
                    }
                    // The variant key is appended last, holding the chosen variant's ID optimized
                    // with its localized URL name.
                    targetURL.Add(QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())));
                    // An empty control key navigates to the current tab with the rebuilt
                    // parameters.
                    string targetValue = Globals.NavigateURL("", targetURL.ToArray());
                    // In list controls, the selected option keeps its option ID as value. Every
                    // other option's value is the target URL, which the client scripts set below
                    // navigate to.
                    if (productVariantGroupFieldType == ProductVariantGroupFieldType.DropDownList || productVariantGroupFieldType == ProductVariantGroupFieldType.ListBox)
                    {
                        ListItem li = new ListItem(ContentLocale.GetValue(pvgo.Name), pvgo.ProductVariantGroupOptionID.ToString());
                        if (selectedProductVariantOptionViews.Exists(spvov => spvov.ProductVariantGroupOption == pvgo))
                        {
                            li.Selected = true;
                        }
                        else
                        {
                            li.Value = targetValue;
                        }
                        ((ListControl)pvvdd).Items.Add(li);
                    }
                    else if (productVariantGroupFieldType == ProductVariantGroupFieldType.BulletedListColor)
                    {
                        ListItem li = new ListItem(ContentLocale.GetValue(pvgo.Name), targetValue);
                        if (selectedProductVariantOptionViews.Exists(spvov => spvov.ProductVariantGroupOption == pvgo))
                        {
                            li.Attributes["class"] = "selected";
                        }
                        // Colour swatches are painted from the option's ColorCode.
                        li.Attributes["style"] = "background-color:" + pvgo.ColorCode;
                        li.Attributes["title"] = ContentLocale.GetValue(pvgo.Name);
                        // The URL is escaped for the single-quoted JavaScript literal, so quotes
                        // in it cannot end the string.
                        li.Attributes["onclick"] = "window.location.href='" + HttpUtility.JavaScriptStringEncode(targetValue) + "';";
                        ((BulletedList)pvvdd).Items.Add(li);
                    }
                    else if (productVariantGroupFieldType == ProductVariantGroupFieldType.BulletedListImage)
                    {
                        ListItem li = new ListItem(ContentLocale.GetValue(pvgo.Name), targetValue);
                        if (selectedProductVariantOptionViews.Exists(spvov => spvov.ProductVariantGroupOption == pvgo))
                        {
                            li.Attributes["class"] = "selected";
                        }
                        // Image swatches resolve the option's ImageFile under this portal's
                        // folder.
                        li.Attributes["style"] = "background-image:url(" + ResolveUrl("~/Portals/" + PortalId.ToString() + "/" + pvgo.ImageFile) + ")";
                        li.Attributes["title"] = ContentLocale.GetValue(pvgo.Name);
                        li.Attributes["onclick"] = "window.location.href='" + HttpUtility.JavaScriptStringEncode(targetValue) + "';";
                        ((BulletedList)pvvdd).Items.Add(li);
                    }
                }
                // A drop-down navigates on change to the chosen item's value, which for unselected
                // options is their target URL.
                if (productVariantGroupFieldType == ProductVariantGroupFieldType.DropDownList)
                {
                    ((ListControl)pvvdd).Attributes["onchange"] = "window.location.href=this.value;";
                }
                else if (productVariantGroupFieldType == ProductVariantGroupFieldType.ListBox)
                {
                    // In a list box, only unselected items get a click handler. The selected
                    // item's value is an option ID, not a URL.
                    foreach (ListItem li in ((ListControl)pvvdd).Items)
                    {
                        if (!li.Selected)
                        {
                            li.Attributes["onclick"] = "window.location.href=this.value;";
                        }
                    }
                }
            }
        }

        #region Web Methods
        /// <summary>
        /// Sets product comparison on or off.
        /// </summary>
        /// <param name="productVariantID">The Product Variant ID to enable or disable Product Comparison on.</param>
        /// <param name="include">A Boolean value.</param>
        [ControlMethod]
        public void SetProductComparison(int productVariantID, bool include)
        {
            // The list lives in session under the comparison key plus the portal ID, so each
            // portal keeps its own list. A missing entry starts a new empty list.
            List<int> productComparisonList = (List<int>)SessionStore.GetValue(SessionKeys.ProductComparisonList + PortalId.ToString());
            if (productComparisonList == null)
            {
                productComparisonList = new List<int>();
            }
            if (include)
            {
                // Duplicates are ignored, so an ID appears at most once.
                if (!productComparisonList.Contains(productVariantID))
                {
                    productComparisonList.Add(productVariantID);
                    // After an add, the oldest IDs are trimmed from the front until the list fits.
                    // With a maximum of 4, adding 9 to [5,6,7,8] gives [6,7,8,9]. A maximum of 0
                    // or less empties the list, including the new ID.
                    while (productComparisonList.Count > Configuration.ProductComparisonMaxProducts)
                    {
                        productComparisonList.RemoveAt(0);
                    }
                }
            }
            else
            {
                // Removing an ID that is not in the list leaves it unchanged.
                productComparisonList.Remove(productVariantID);
            }
            // The list is always written back, so a newly created list is stored even when nothing
            // changed.
            SessionStore.SetValue(SessionKeys.ProductComparisonList + PortalId.ToString(), productComparisonList);
        }
        #endregion
    }
}
