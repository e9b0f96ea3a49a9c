/*
 * Sets up a product detail page and its variant choices. Before rendering, it builds the page
 * title from the breadcrumb trail. When a product is loaded, it also merges the product's or
 * variant's keywords and description into the header meta tags, puts the product name in a
 * container label and adds a canonical link. While the variant group list binds, each group's
 * options are written into a radio, checkbox or bulleted list, and every option carries the URL of
 * the variant it leads to. A session list of variant IDs to compare is kept per portal, capped at
 * a configured size. These methods share the class fields product, variant, variants,
 * productDetailTabID and the available and selected option views.
 */
using System;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard17
{
    using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System;
using System.Text;
using System.Xml.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Telerik.Web.UI;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Entities.Tabs;
using Fenrotor.Data.Dnn;
using Fenrotor.Text;

    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Page_PreRender event.
        /// </summary>
        private void Page_PreRender(object sender, EventArgs e)
        {
            // Set the Page Title
            Page.Header.Title = PortalSettings.PortalName;

            // The localized format gets the running title as its first argument and the crumb name
            // as its second. With crumbs Home and Products, the title becomes format(format(portal
            // name, Home), Products). A crumb with an empty Title uses its localized tab name.
            var buildPageTitle = DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_PageTitle, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);
            foreach (TabInfo breadCrumb in PortalSettings.ActiveTab.BreadCrumbs)
                Page.Header.Title = string.Format(buildPageTitle, Page.Header.Title, string.IsNullOrEmpty(breadCrumb.Title) ? breadCrumb.LocalizedTabName : breadCrumb.Title);

            // Without a product only the title is set. The meta tags, header label and canonical
            // link are all skipped.
            if (product != null)
            {
                // Set the meta keywords.
                var metaKeywords = variant != null && !string.IsNullOrEmpty(ContentLocale.GetValue(variant.MetaKeywords)) ? ContentLocale.GetValue(variant.MetaKeywords) : ContentLocale.GetValue(product.MetaKeywords);
                // The variant's keywords are used only when they are non-empty in the current
                // locale; otherwise the product's keywords are used. If both are empty, the
                // keywords tag is left as it is.
                if (!string.IsNullOrEmpty(metaKeywords))
                {
                    var format = Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_PageMetaKeywords, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);
                    
                    // A keywords meta control already on the page is reused, so these keywords are
                    // merged into its content rather than written as a second tag. A new one
                    // starts with empty content.
                    var meta = (HtmlMeta)Page.FindControl("metaKeywords");
                    if (meta == null)
                    {
                        meta = new HtmlMeta
                                   {
                                       ID = "metaKeywords",
                                       Name = "keywords",
                                       Content = string.Empty
                                   };
                        Page.Header.Controls.Add(meta);
                    }

                    // Existing content is made to end with a comma before the format joins it with
                    // this product's keywords. For example, "shoes" becomes "shoes," and is passed
                    // as the first format argument. Empty content gets no comma.
                    if (!string.IsNullOrEmpty(meta.Content) && meta.Content[meta.Content.Length - 1] != ',')
                        meta.Content += ",";

                    meta.Content = string.Format(format, meta.Content, metaKeywords);
                    meta.Visible = true;
                }

                // Set the meta description.
                var metaDescription = variant != null && !string.IsNullOrEmpty(ContentLocale.GetValue(variant.MetaDescription)) ? ContentLocale.GetValue(variant.MetaDescription) : ContentLocale.GetValue(product.MetaDescription);
                // If neither the variant nor the product has a description, the product summary is
                // used with its HTML stripped.
                if (string.IsNullOrEmpty(metaDescription))
                    metaDescription = StringConvert.StripHtml(ContentLocale.GetValue(product.Summary));
                if (!string.IsNullOrEmpty(metaDescription))
                {
                    var format = Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_PageMetaDescription, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);

                    // As with keywords, an existing description meta control is reused so the
                    // product text is merged into it.
                    var meta = (HtmlMeta)Page.FindControl("metaDescription");
                    if (meta == null)
                    {
                        meta = new HtmlMeta
                        {
                            ID = "metaDescription",
                            Name = "description",
                            Content = string.Empty
                        };
                        Page.Header.Controls.Add(meta);
                    }

                    // A period is added to existing description text so the joined text reads as
                    // separate sentences. Empty content is left alone.
                    if (!string.IsNullOrEmpty(meta.Content) && meta.Content[meta.Content.Length - 1] != '.')
                        meta.Content += ".";

                    meta.Content = string.Format(format, meta.Content, metaDescription);
                    meta.Visible = true;
                }

                // Find the label control for header.
                var productNameLabel = Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)Parent.Parent).ContainerControl, "lblProductNameHeader") ??
                                       Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)Parent.Parent).ContainerControl,
                                                                                      "lblProductTitle");
                // The label is searched in the container of the grandparent module, which must be
                // a StorefrontPortalModuleBase. lblProductNameHeader is tried first, then
                // lblProductTitle. If neither exists, no label is changed.
                if (productNameLabel != null && productNameLabel is Label)
                    ((Label)productNameLabel).Text = ContentLocale.GetValue(product.Name);

                // These parts form the canonical URL. The product ID is combined with its URL
                // name, or with its name when the URL name is empty, and the result is
                // URL-encoded.
                var query = new List<string>();

                // Add the product ID.
                query.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(),
                    string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))));

                // Add the product <b>variant</b> ID.
                if (!string.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID]) && variant != null)
                    query.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID + "=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(variant.ProductVariantID.ToString(),
                        string.IsNullOrEmpty(ContentLocale.GetValue(variant.UrlName)) ? ContentLocale.GetValue(variant.Name) : ContentLocale.GetValue(variant.UrlName))));

                // Set the URL to the appropriate tab.
                var link = new HtmlLink();
                // The variant ID goes into the canonical URL only when the request named a variant
                // and that variant was resolved. Otherwise the canonical link points at the
                // product alone.
                link.Attributes.Add("rel", "canonical");
                // The link targets the product detail tab, with an empty control key and the parts
                // built above.
                link.Href = DotNetNuke.Common.Globals.NavigateURL(productDetailTabID, string.Empty, query.ToArray());
                Page.Header.Controls.Add(link);
            }
        }

        /// <summary>
        /// ProductVariantSelectionListView_ItemDataBound event.
        /// </summary>
        protected void ProductVariantSelectionListView_ItemDataBound(object sender, ListViewItemEventArgs e)
        {
            // Header, separator and empty-data rows are ignored. Only data rows describe a variant
            // group.
            if (e.Item.ItemType == ListViewItemType.DataItem)
            {
                // The data keys must include ProductVariantGroupID and FieldType, read by this
                // item's DataItemIndex.
                DataKey dataKey = ProductVariantSelectionListView.DataKeys[((ListViewDataItem)e.Item).DataItemIndex];

                // Set the product variant group ID (the collection of options).
                var productVariantGroupID = (int)dataKey["ProductVariantGroupID"];

                // Determine the view that will be used to display the options.
                var productVariantGroupFieldType = (ProductVariantGroupFieldType)Enum.ToObject(typeof(ProductVariantGroupFieldType), (int)dataKey["FieldType"]);
                Control productVariantOptionGroupView = null;
                // Each field type has its own template control in the item, and only the matching
                // one is made visible.
                switch (productVariantGroupFieldType)
                {
                    case ProductVariantGroupFieldType.RadioButtonList:
                        productVariantOptionGroupView = e.Item.FindControl("ProductVariantOptionGroupListView_RadioButtonList");
                        break;
                    case ProductVariantGroupFieldType.CheckboxList:
                        productVariantOptionGroupView = e.Item.FindControl("ProductVariantOptionGroupListView_CheckboxList");
                        break;
                    case ProductVariantGroupFieldType.BulletedList:
                        productVariantOptionGroupView = e.Item.FindControl("ProductVariantOptionGroupListView_BulletedList");
                        break;
                }
                productVariantOptionGroupView.Visible = true;

                // Build a distinct list of the options belonging to the options matching the product variant group ID (available options for display).
                IEnumerable<ProductVariantGroupOption> productVariantGroupOptions = (from pvov in availableProductVariantOptionViews
                    where pvov.ProductVariantGroupID == productVariantGroupID
                    select pvov.ProductVariantGroupOption)
                    .Distinct()
                    .OrderBy(pvgo => pvgo.ProductVariantGroupID)
                    .ThenBy(pvgo => ContentLocale.GetValue(pvgo.Name));

                // The options are the distinct options of this group across all available
                // variants, sorted by their localized name. Every option belongs to the same
                // group, so ordering by group ID does not change the order.
                foreach (ProductVariantGroupOption productVariantGroupOption in productVariantGroupOptions)
                {
                    // Determine the options that will be used to find a matching product variant with.
                    var specificationOptions = selectedProductVariantOptionViews.Select(pvov => new { ProductVariantGroupID = pvov.ProductVariantGroupID, ProductVariantGroupOptionID = pvov.ProductVariantGroupOptionID }).ToDictionary(pvov => pvov.ProductVariantGroupID, pvov => pvov.ProductVariantGroupOptionID);
                    // This is the current selection with this group's option swapped in. For
                    // example, selection {1:10, 2:20} with group 2 and option 21 gives {1:10,
                    // 2:21}. The selected views may hold only one option per group, because
                    // ToDictionary throws on a repeated group ID.
                    specificationOptions[productVariantGroupID] = productVariantGroupOption.ProductVariantGroupOptionID;

                    // Attempt to locate a matching product variant.
                    ProductVariant targetProductVariant = null;
                    foreach (ProductVariant productVariant in variants)
                    {
                        var variantOptions = availableProductVariantOptionViews.Where(pvov => pvov.ProductVariantID == productVariant.ProductVariantID).Select(pvov => new { ProductVariantGroupID = pvov.ProductVariantGroupID, ProductVariantGroupOptionID = pvov.ProductVariantGroupOptionID }).ToDictionary(pvov => pvov.ProductVariantGroupID, pvov => pvov.ProductVariantGroupOptionID);
                        // A variant matches only when its group-to-option pairs equal the
                        // specification exactly: the same count and no pair present on one side
                        // only. {1:10, 2:21} does not match a variant that also has a group 3
                        // option.
                        if ((specificationOptions.Count == variantOptions.Count) && !specificationOptions.Except(variantOptions).Any() && !variantOptions.Except(specificationOptions).Any())
                        {
                            targetProductVariant = productVariant;
                            break;
                        }
                    }

                    // With no exact match, the first available variant that carries this option is
                    // used. If that variant is not in the variants list, the first variant is used
                    // instead. First cannot come up empty here, because the option was taken from
                    // these same views.
                    if (targetProductVariant == null)
                    {
                        // Determine the product variant ID to redirect to.
                        var targetProductVariantID = (from pvov in availableProductVariantOptionViews where pvov.ProductVariantGroupID == productVariantGroupID && pvov.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID select pvov.ProductVariantID).First();

                        // Attempt to locate the target product varaint for URL determination.
                        targetProductVariant = variants.Where(pv => pv.ProductVariantID == targetProductVariantID).FirstOrDefault();
                        if (targetProductVariant == null)
                        {
                            // Go for the "parent" variant, which is just first available variant.
                            targetProductVariant = variants.FirstOrDefault();
                        }
                    }

                    // Determine the URL of the <b>Store Front Product Detail</b> tab and relay the user to it.
                    var query = new List<string>();
                    // The current query string is kept. The returnurl and error keys
                    // (case-insensitive) and the variant ID key (case-sensitive) are dropped, so
                    // the new variant ID below is the only one in the URL.
                    foreach (var key in Request.QueryString.AllKeys)
                        if (key != null && key.ToLower() != "returnurl" && key.ToLower() != "error" && key != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID)
                            query.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(Request.QueryString[key]));
                    query.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(targetProductVariant.ProductVariantID.ToString(), targetProductVariant.GetLocalizedUrlNameOrDefault())));
                    // The empty tab argument makes the URL target the current tab, not the product
                    // detail tab.
                    var productVariantOptionGroupOptionViewUrl = DotNetNuke.Common.Globals.NavigateURL("", query.ToArray());

                    // Depending on the group field type, render the option as designated.
                    switch (productVariantGroupFieldType)
                    {
                        // The option already selected is marked Selected and keeps its option ID
                        // as its value. Every other option stores the target URL as its value,
                        // which the client handlers set below navigate to.
                        case ProductVariantGroupFieldType.RadioButtonList:
                        case ProductVariantGroupFieldType.CheckboxList:
                            var productVariantGroupOptionListItem = new ListItem(ContentLocale.GetValue(productVariantGroupOption.Name), productVariantGroupOption.ProductVariantGroupOptionID.ToString());
                            if (selectedProductVariantOptionViews.Exists(pvov => pvov.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID))
                                productVariantGroupOptionListItem.Selected = true;
                            else
                                productVariantGroupOptionListItem.Value = productVariantOptionGroupOptionViewUrl;
                            ((ListControl)productVariantOptionGroupView).Items.Add(productVariantGroupOptionListItem);
                            break;
                        // In a bulleted list every item's value is its URL. The current option
                        // gets the class currentlyViewing, which the onClick script checks so that
                        // clicking it does nothing.
                        case ProductVariantGroupFieldType.BulletedList:
                            var productVariantGroupOptionHyperLink = new ListItem(ContentLocale.GetValue(productVariantGroupOption.Name), productVariantOptionGroupOptionViewUrl);
                            if (selectedProductVariantOptionViews.Exists(pvov => pvov.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID))
                                productVariantGroupOptionHyperLink.Attributes["class"] = "currentlyViewing";
                            // On mouse over, the client-side Tip function is called with the
                            // option's localized name.
                            productVariantGroupOptionHyperLink.Attributes["onMouseOver"] = "Tip('" + ContentLocale.GetValue(productVariantGroupOption.Name) + "')";
                            productVariantGroupOptionHyperLink.Attributes["onMouseOut"] = ContentLocale.GetValue(productVariantGroupOption.Name);
                            productVariantGroupOptionHyperLink.Attributes["onClick"] = "if(this.className=='currentlyViewing') return false; else window.location='" + productVariantOptionGroupOptionViewUrl + "';";
                            ((BulletedList)productVariantOptionGroupView).Items.Add(productVariantGroupOptionHyperLink);
                            break;
                    }
                }

                // These handlers are attached after all items exist, because the checkbox case
                // walks the finished item list.
                switch (productVariantGroupFieldType)
                {
                    // A radio list navigates on click to the clicked item's value. That value is
                    // the URL for any unselected option.
                    case ProductVariantGroupFieldType.RadioButtonList:
                        ((ListControl)productVariantOptionGroupView).Attributes["onClick"] = "document.location=this.value";
                        break;
                    // Only unselected checkboxes get a handler. Checking one unchecks it again and
                    // navigates to its URL. The selected option has no handler.
                    case ProductVariantGroupFieldType.CheckboxList:
                        foreach (ListItem item in ((ListControl)productVariantOptionGroupView).Items)
                            if (!item.Selected)
                                item.Attributes["onClick"] = "if(this.checked) { this.checked=false; document.location=this.value; }";
                        break;
                }
            }
        }

        /// <summary>
        /// Update the session with a particular variant as was being compared.
        /// </summary>
        /// <param name="productVariantID"></param>
        /// <param name="include"></param>
        [ControlMethod]
        public void SetProductComparison(int productVariantID, bool include)
        {
            // The session key is suffixed with PortalId, so each portal keeps its own comparison
            // list. A missing entry starts as an empty list.
            var productComparisonList = (List<int>)SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.ProductComparisonList + PortalId);
            if (productComparisonList == null)
                productComparisonList = new List<int>();

            // When include is false, the ID is removed; if it is not in the list, nothing changes.
            if (include)
            {
                // An ID already in the list is not added again. When an addition pushes the count
                // over the configured maximum, the oldest entries are removed from the front. With
                // a maximum of 3, adding 8 to [5,6,7] gives [6,7,8].
                if (!productComparisonList.Contains(productVariantID))
                {
                    productComparisonList.Add(productVariantID);

                    while (productComparisonList.Count > Configuration.ProductComparisonMaxProducts)
                        productComparisonList.RemoveAt(0);
                }
            }
            else
                productComparisonList.Remove(productVariantID);

            // The list is always written back to the session, including a newly created or
            // unchanged list.
            SessionStore.SetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.ProductComparisonList + PortalId, productComparisonList);
        }
    }
}
