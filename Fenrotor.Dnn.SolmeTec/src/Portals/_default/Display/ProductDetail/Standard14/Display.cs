/*
 * Builds a product detail page: before render it builds the title from the breadcrumb trail,
 * merges product or variant meta keywords and description into head meta tags, sets the
 * container's name label and adds a canonical link. While the variant selection list binds, each
 * variant group row shows a drop-down, radio or bulleted list whose options point to the variant
 * that matches the current selection with that option swapped in. A control method keeps a
 * per-portal session list of variant IDs for comparison, capped at a configured size. Both
 * handlers read class fields such as product, variant, variants and the two option view lists,
 * which must be filled before they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Text;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard14
{
    public partial class Display : StorefrontPortalModuleBase
    {
        private void Page_PreRender(object sender, EventArgs e)
        {
            // The title starts as the portal name, and each breadcrumb wraps the title so far
            // through the localized format. For example, with a format of "{0} > {1}", portal
            // "Shop" and breadcrumbs Home and Tools, the result is "Shop > Home > Tools".
            this.Page.Header.Title = PortalSettings.PortalName;

            string format = Localization.GetString(global::Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_PageTitle, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);

            foreach (TabInfo item in PortalSettings.ActiveTab.BreadCrumbs)
            {
                // A tab's Title is used when set; otherwise its localized tab name is used.
                this.Page.Header.Title = string.Format(format, this.Page.Header.Title, string.IsNullOrEmpty(item.Title) ? item.LocalizedTabName : item.Title);
            }

            if (product != null)
            {
                string keywords;
                // Variant keywords win only when their localized value is non-empty; otherwise the
                // product's keywords are used, and these may be empty too, which skips the tag.
                if (variant != null && !string.IsNullOrEmpty(ContentLocale.GetValue(variant.MetaKeywords)))
                    keywords = ContentLocale.GetValue(variant.MetaKeywords);
                else keywords = ContentLocale.GetValue(product.MetaKeywords);
                if (!string.IsNullOrEmpty(keywords))
                {
                    string format2 = Localization.GetString(global::Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_PageMetaKeywords, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);
                    // An existing keywords tag is reused by ID, so content already placed there is
                    // kept and appended to. The cast throws if a control with this ID is not an
                    // HtmlMeta.
                    HtmlMeta htmlMeta = (HtmlMeta)Page.FindControl("metaKeywords");
                    if (htmlMeta == null)
                    {
                        htmlMeta = new HtmlMeta { ID = "metaKeywords", Name = "keywords", Content = "" };
                        Page.Header.Controls.Add(htmlMeta);
                    }
                    // Adds a separator before appending, so existing content "shop" becomes
                    // "shop," before the format joins it with the new keywords. Empty content gets
                    // no comma.
                    if (!string.IsNullOrEmpty(htmlMeta.Content) && htmlMeta.Content[htmlMeta.Content.Length - 1] != ',')
                    {
                        htmlMeta.Content += ",";
                    }
                    htmlMeta.Content = string.Format(format2, htmlMeta.Content, keywords);

                    // Set explicitly because a reused tag may have been hidden.
                    htmlMeta.Visible = true;
                }
                string description;
				if (variant != null && !string.IsNullOrEmpty(ContentLocale.GetValue(variant.MetaDescription)))
                    description = ContentLocale.GetValue(variant.MetaDescription);
				else description = ContentLocale.GetValue(product.MetaDescription);
				// When neither the variant nor the product has a meta description, the product
				// summary with HTML stripped is used instead.
				if (string.IsNullOrEmpty(description))
				{
					description = StringConvert.StripHtml(ContentLocale.GetValue(product.Summary));
				}
                if (!string.IsNullOrEmpty(description))
                {                                 
				    string format2 = Localization.GetString(global::Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_PageMetaDescription, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);
					HtmlMeta htmlMeta = (HtmlMeta)Page.FindControl("metaDescription");
					if (htmlMeta == null)
					{
						htmlMeta = new HtmlMeta { ID = "metaDescription", Name = "description", Content = "" };
						Page.Header.Controls.Add(htmlMeta);
					}
				// Existing description text is closed with a period so the appended description
				// reads as a new sentence.
				if (!string.IsNullOrEmpty(htmlMeta.Content) && htmlMeta.Content[htmlMeta.Content.Length - 1] != '.')
					{
						htmlMeta.Content += ".";
					}
					htmlMeta.Content = string.Format(format2, htmlMeta.Content, description);

                    htmlMeta.Visible = true;
                }

                // The name label is searched for in the container of the grandparent module,
                // trying "NameLabel" first and then "NameDisplayLabel". The cast of Parent.Parent
                // throws if that control is not a StorefrontPortalModuleBase.
                Control control = (global::Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)Parent.Parent).ContainerControl, "NameLabel") ?? global::Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)Parent.Parent).ContainerControl, "NameDisplayLabel"));

                if (control != null && control is Label)
                    ((Label)control).Text = ContentLocale.GetValue(product.Name);

                // The canonical product parameter combines the product ID with its localized URL
                // name, or with its name when the URL name is empty, and is URL-encoded.
                List<string> parameters = new List<string>
                {
                    Global.QueryStringKeys.ProductID + "=" + HttpUtility.UrlEncode((Util.OptimizeQueryValue((product.ProductID.ToString()), (string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))))),
                };
                // The variant parameter is added only when the request named a variant and one was
                // resolved, so a page reached without a variant ID gets a canonical link to the
                // product alone.
                if (!string.IsNullOrEmpty(Request.QueryString[global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID]) && variant != null)
                    parameters.Add(Global.QueryStringKeys.ProductVariantID + "=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(variant.ProductVariantID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(variant.UrlName)) ? ContentLocale.GetValue(variant.Name) : ContentLocale.GetValue(variant.UrlName))));

                var link = new HtmlLink();
                link.Attributes.Add("rel", "canonical");
                // The canonical link targets the product detail tab, not necessarily the current
                // tab.
                link.Href = DotNetNuke.Common.Globals.NavigateURL(productDetailTabID, null, parameters.ToArray());
                Page.Header.Controls.Add(link);
            }
        }

        /// <summary>
        /// Fills one variant group row. It builds an option list for the group and gives each
        /// option a URL to the best-matching variant.
        /// </summary>
        protected void ProductVariantSelectionListView_ItemDataBound(object sender, ListViewItemEventArgs e)
        {
            if (e.Item.ItemType == ListViewItemType.DataItem)
            {
                // Both data keys are read by the item's data index, so the list view's
                // DataKeyNames must include the group ID and field type ID columns.
                int productVariantGroupID = (int)(ProductVariantSelectionListView.DataKeys[((ListViewDataItem)e.Item).DataItemIndex][ProductVariantGroupColumnNames.ProductVariantGroupID]);

                ProductVariantGroupFieldType productVariantGroupFieldType = (ProductVariantGroupFieldType)Enum.ToObject(typeof(ProductVariantGroupFieldType), (int)(ProductVariantSelectionListView.DataKeys[((ListViewDataItem)e.Item).DataItemIndex][ProductVariantGroupColumnNames.ProductVariantGroupFieldTypeID]));
                // The item is searched for three named controls, and only the one matching the
                // group's field type is made visible and filled.
                Control control = null;

                if (productVariantGroupFieldType == ProductVariantGroupFieldType.DropDownList)
                {
                    control = e.Item.FindControl("DropDownListControl");
                }
                else if (productVariantGroupFieldType == ProductVariantGroupFieldType.RadioButtonList)
                {
                    control = e.Item.FindControl("RadioButtonListControl");
                }
                else if (productVariantGroupFieldType == ProductVariantGroupFieldType.BulletedList)
                {
                    control = e.Item.FindControl("BulletedListControl");
                }
                control.Visible = true;

                // Takes the distinct options of this group used by any available variant, sorted
                // by display order and then by localized name.
                var productVariantGroupOptions = (from pvo in availableProductVariantOptionViews where pvo.ProductVariantGroupID == productVariantGroupID select pvo.ProductVariantGroupOption).Distinct().OrderBy(pvgo => pvgo.DisplayOrder).ThenBy(pvgo => pvgo.Name.GetValue());

                foreach (var productVariantGroupOption in productVariantGroupOptions)
                {
                    // Copies the current selection and swaps in this option for this group. For
                    // example, selection {Color: Red, Size: M} with option Blue for Color gives
                    // {Color: Blue, Size: M}. ToDictionary throws if the selection holds two
                    // options for one group.
                    Dictionary<int, int> keys = (from pvo in selectedProductVariantOptionViews select new { pvo.ProductVariantGroupID, pvo.ProductVariantGroupOptionID }).ToDictionary(x => x.ProductVariantGroupID, x => x.ProductVariantGroupOptionID);
                    keys[productVariantGroupID] = productVariantGroupOption.ProductVariantGroupOptionID;

                    ProductVariant productVariant = null;

                    foreach (ProductVariant thisProductVariant in variants)
                    {
                        Dictionary<int, int> comparisonProductVariantOptionsDictionary = (from pvo in availableProductVariantOptionViews where pvo.ProductVariantID == thisProductVariant.ProductVariantID select new { pvo.ProductVariantGroupID, pvo.ProductVariantGroupOptionID }).ToDictionary(x => x.ProductVariantGroupID, x => x.ProductVariantGroupOptionID);

                        // A variant matches only when its group-to-option pairs equal the keys
                        // exactly, with the same count and no differing pair in either direction.
                        if (keys.Count == comparisonProductVariantOptionsDictionary.Count && !(keys.Except(comparisonProductVariantOptionsDictionary).Any()) && !(comparisonProductVariantOptionsDictionary.Except(keys).Any()))
                        {
                            productVariant = thisProductVariant;
                            break;
                        }
                    }

                    // When no variant has that exact combination, the option falls back to the
                    // first variant that uses it, or else to the first variant overall. First
                    // cannot fail here because the option was taken from the same list.
                    if (productVariant == null)
                    {
                        int targetProductVariantID = (from pvo in availableProductVariantOptionViews where pvo.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID select pvo.ProductVariantID).First();

                        productVariant = variants.Where(pv => pv.ProductVariantID == targetProductVariantID).FirstOrDefault() ?? variants.FirstOrDefault();
                    }

                    var queryStringKeyValues = new List<string>();

                    // Keeps every other query parameter but drops product ID and page number,
                    // compared case-insensitively, and variant ID, compared exactly. The new
                    // variant ID is then added on its own.
                    foreach (var key in Request.QueryString.AllKeys)
                    {
                        if (key != null && key.ToLower() != global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID.ToLower() && key.ToLower() != DotNetNuke.UI.Utilities.ClientAPI.PageNumberKey.ToLower() && key != global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID)
                        {
                            queryStringKeyValues.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(Request.QueryString[key]));
                        }
                    }

                    queryStringKeyValues.Add(global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())));

                    // An empty tab argument builds the URL on the current tab with the rebuilt
                    // parameters.
                    string url = DotNetNuke.Common.Globals.NavigateURL("", queryStringKeyValues.ToArray());

                    // In drop-downs and radio lists, the selected option keeps its option ID as
                    // its value, while every other option carries its target URL as its value.
                    if (productVariantGroupFieldType == ProductVariantGroupFieldType.DropDownList || productVariantGroupFieldType == ProductVariantGroupFieldType.RadioButtonList)
                    {
                        var option = new ListItem(ContentLocale.GetValue(productVariantGroupOption.Name), productVariantGroupOption.ProductVariantGroupOptionID.ToString());
                        if (selectedProductVariantOptionViews.Exists(x => x.ProductVariantGroupOption.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID))
                        {
                            option.Selected = true;
                        }
                        else
                        {
                            option.Value = url;
                        }
                        ((ListControl)control).Items.Add(option);
                    }
                    else if (productVariantGroupFieldType == ProductVariantGroupFieldType.BulletedList)
                    {
                        var option = new ListItem(ContentLocale.GetValue(productVariantGroupOption.Name), url);
                        if (selectedProductVariantOptionViews.Exists(x => x.ProductVariantGroupOption.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID))
                        {
                            option.Attributes["class"] = "selected";
                        }
                        option.Attributes["title"] = string.Empty + ContentLocale.GetValue(productVariantGroupOption.Name);
                        option.Attributes["data-name"] = ContentLocale.GetValue(productVariantGroupOption.Name);
                        // The URL is wrapped with a leading space and a trailing "
                        // price-harness-variant" marker in this attribute, while the item value
                        // holds the plain URL.
                        option.Attributes["data-url"] = " " + url + " price-harness-variant";
                        ((BulletedList)control).Items.Add(option);
                    }
                }

                // A drop-down gets rel="nofollow" on the whole control. Radio lists get it only on
                // unselected items, and bulleted lists get none.
                if (productVariantGroupFieldType == ProductVariantGroupFieldType.DropDownList)
                {
                    ((ListControl)control).Attributes["rel"] = "nofollow";
                    return;
                }

                if (productVariantGroupFieldType == ProductVariantGroupFieldType.RadioButtonList)
                {
                    foreach (ListItem item in ((ListControl)control).Items)
                    {
                        if (!item.Selected)
                        {
                            item.Attributes["rel"] = "nofollow";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The set product comparison.
        /// </summary>
        /// <param name="productVariantID">
        /// The product variant id.
        /// </param>
        /// <param name="include">
        /// The include.
        /// </param>
        [ControlMethod]
        public void SetProductComparison(int productVariantID, bool include)
        {
            // The list is kept per portal by appending PortalId to the session key. A missing
            // entry starts a new empty list.
            var productComparisonList = (List<int>)SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + PortalId);

            if (productComparisonList == null)
                productComparisonList = new List<int>();

            // Adding an ID that is already in the list changes nothing, so it does not move to the
            // end.
            if (include && !productComparisonList.Contains(productVariantID))
            {
                productComparisonList.Add(productVariantID);

                // The oldest entries are trimmed from the front. For example, with a maximum of 4,
                // adding 5 to [1,2,3,4] gives [2,3,4,5].
                while (productComparisonList.Count > Configuration.ProductComparisonMaxProducts)
                    productComparisonList.RemoveAt(0);
            }
			else if (!include)
				productComparisonList.Remove(productVariantID);
            // The list is always written back, so a newly created list is stored in the session.
            SessionStore.SetValue(Global.SessionKeys.ProductComparisonList + PortalId, productComparisonList);
        }

    }
}
