/*
 * Finishes the product detail page before rendering and builds its variant pickers. At PreRender
 * it rebuilds the page title from the portal name and the breadcrumb trail. When a product is
 * loaded it also merges product or variant meta keywords and a description into the head, puts the
 * product name in the container's breadcrumb label, and adds a canonical link. During list
 * binding, each variant group row gets a drop-down, radio list or swatch row, and each option
 * links to the variant that matches the current selections with that one option swapped in. A
 * control method keeps a per-portal session list of variant IDs for comparison, trimmed to a
 * configured maximum.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard11
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Business.Fenrotor.SolmeTec;
    using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
    using Fenrotor.Data.Dnn;
    using DotNetNuke.Common;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Services;
    using DotNetNuke.UI.Utilities;
    using Text;
    using Web.UI.WebControls;
    using Util = Fenrotor.Dnn.Util;
    using Localization = DotNetNuke.Services.Localization;

    /// <summary>
    /// Displays the Product.
    /// </summary>
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Handles the PreRender event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Page_PreRender(object sender, EventArgs e)
        {
            // The title starts as the portal name and is then rewrapped once per breadcrumb tab,
            // so the format's first argument is the title built so far; with a format such as "{0}
            // > {1}" and crumbs Shop and Shoes, the result is "Portal > Shop > Shoes".
            Page.Header.Title = this.PortalSettings.PortalName;
            
            string pageTitleFormat = Localization.Localization.GetString(LocalizedStrings.Format_PageTitle, FilePaths.LocalSharedResourceFile);
            
            foreach (DotNetNuke.Entities.Tabs.TabInfo tab in this.PortalSettings.ActiveTab.BreadCrumbs)
            {
                // A tab's own Title is preferred, and its localized tab name is used only when
                // that title is null or empty.
                Page.Header.Title = string.Format(pageTitleFormat, Page.Header.Title, !string.IsNullOrEmpty(tab.Title) ? tab.Title : tab.LocalizedTabName);
            }

            // With no product loaded, the page keeps only the rebuilt title: no meta, breadcrumb
            // label or canonical link changes are made.
            if (this.product != null)
            {
                // Override page meta keywords with those from product, if any.
                string metaKeywords = this.variant != null && !string.IsNullOrEmpty(ContentLocale.GetValue(this.variant.MetaKeywords)) ? ContentLocale.GetValue(this.variant.MetaKeywords) : ContentLocale.GetValue(this.product.MetaKeywords);
                // Variant keywords win only when a variant is set and its localized keywords are
                // non-empty; otherwise the product's keywords are used, and an empty result skips
                // the whole keywords step.
                if (!string.IsNullOrEmpty(metaKeywords))
                {
                    var metaKeywordsFormat = Localization.Localization.GetString(LocalizedStrings.Format_PageMetaKeywords, FilePaths.LocalSharedResourceFile);
                    // Reusing the control found by ID means the product keywords are appended to
                    // any page-level keywords instead of emitting a second keywords tag.
                    var metaKeywordsHtmlMeta = (HtmlMeta)Page.FindControl(ControlIDs.MetaKeywords);
                    if (metaKeywordsHtmlMeta == null)
                    {
                        metaKeywordsHtmlMeta = new HtmlMeta() { ID = ControlIDs.MetaKeywords, Name = "keywords", Content = string.Empty };

                        Page.Header.Controls.Add(metaKeywordsHtmlMeta);
                    }

                    // A comma separator is added unless the existing content is empty or already
                    // ends in one, so "shoes" becomes "shoes," before the product keywords are
                    // formatted in.
                    if (!string.IsNullOrEmpty(metaKeywordsHtmlMeta.Content) && metaKeywordsHtmlMeta.Content[metaKeywordsHtmlMeta.Content.Length - 1] != ',')
                    {
                        metaKeywordsHtmlMeta.Content += ",";
                    }

                    // The localized format receives the existing content as its first argument and
                    // the product or variant keywords as its second.
                    metaKeywordsHtmlMeta.Content = string.Format(metaKeywordsFormat, metaKeywordsHtmlMeta.Content, metaKeywords);

                    // Forced visible so the tag renders even if the reused control had been
                    // hidden.
                    metaKeywordsHtmlMeta.Visible = true;
                }

                // Override page meta description with that from product, if any.
                string metaDescription = this.variant != null && !string.IsNullOrEmpty(ContentLocale.GetValue(this.variant.MetaDescription)) ? ContentLocale.GetValue(this.variant.MetaDescription) : ContentLocale.GetValue(this.product.MetaDescription);
                // With no variant or product description, the product summary is used with its
                // HTML stripped; an empty summary leaves the description step skipped.
                if (string.IsNullOrEmpty(metaDescription))
                {
                    metaDescription = StringConvert.StripHtml(ContentLocale.GetValue(this.product.Summary));
                }

                if (!string.IsNullOrEmpty(metaDescription))
                {
                    var metaDescriptionFormat = Localization.Localization.GetString(LocalizedStrings.Format_PageMetaDescription, FilePaths.LocalSharedResourceFile);
                    var metaDescriptionHtmlMeta = (HtmlMeta)Page.FindControl(ControlIDs.MetaDescription);
                    if (metaDescriptionHtmlMeta == null)
                    {
                        metaDescriptionHtmlMeta = new HtmlMeta() { ID = ControlIDs.MetaDescription, Name = "description", Content = string.Empty };

                        Page.Header.Controls.Add(metaDescriptionHtmlMeta);
                    }

                    // Same joining rule as for keywords, but with a period as the separator, so
                    // description sentences stay apart.
                    if (!string.IsNullOrEmpty(metaDescriptionHtmlMeta.Content) && metaDescriptionHtmlMeta.Content[metaDescriptionHtmlMeta.Content.Length - 1] != '.')
                    {
                        metaDescriptionHtmlMeta.Content += ".";
                    }

                    metaDescriptionHtmlMeta.Content = string.Format(metaDescriptionFormat, metaDescriptionHtmlMeta.Content, metaDescription);

                    metaDescriptionHtmlMeta.Visible = true;
                }

                // If the container has a breadcrumb label then update it.
                var lblDNNBreadcrumb = Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)Parent.Parent).ContainerControl, "BreadCrumbLabel") ??
                              Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)Parent.Parent).ContainerControl, "lblBreadcrumb");

                // The container of the grandparent module is searched for a label named
                // BreadCrumbLabel first and lblBreadcrumb second; the cast to
                // StorefrontPortalModuleBase throws if that grandparent is another type.
                if (lblDNNBreadcrumb != null && lblDNNBreadcrumb is Label)
                {
                    ((Label)lblDNNBreadcrumb).Text = ContentLocale.GetValue(this.product.Name);
                }

                // Set link rel=Canonical element
                var canonicalUrl = new List<string>();
                // The product ID is joined with its localized URL name, or with its name when the
                // URL name is empty, then URL-encoded as one query value.
                canonicalUrl.Add(QueryStringKeys.ProductID + QueryStringValueDelimiter + HttpUtility.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(this.product.UrlName)) ? ContentLocale.GetValue(this.product.Name) : ContentLocale.GetValue(this.product.UrlName))));
                // The variant goes into the canonical URL only when the request named a variant
                // explicitly and one is loaded, so the plain product URL stays canonical for the
                // default variant.
                if (!string.IsNullOrEmpty(this.Request.QueryString[QueryStringKeys.ProductVariantID]) && this.variant != null)
                {
                        canonicalUrl.Add(QueryStringKeys.ProductVariantID + QueryStringValueDelimiter + HttpUtility.UrlEncode(Util.OptimizeQueryValue(this.variant.ProductVariantID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(this.variant.UrlName)) ? ContentLocale.GetValue(this.variant.Name) : ContentLocale.GetValue(this.variant.UrlName))));
                }

                var htmlLink = new HtmlLink();
                htmlLink.Attributes.Add("rel", "canonical");
                // The link targets the product detail tab with no control key and only the product
                // and optional variant parameters.
                htmlLink.Href = Globals.NavigateURL(productDetailTabID, null, canonicalUrl.ToArray());

                Page.Header.Controls.Add(htmlLink);
            }
        }

        /// <summary>
        /// Handles the ItemDataBound event of the ProductVariantSelectionListView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ListViewItemEventArgs"/> instance containing the event data.</param>
        protected void ProductVariantSelectionListView_ItemDataBound(object sender, ListViewItemEventArgs e)
        {
            // Header, footer and separator items carry no data key and are skipped.
            if (e.Item.ItemType == ListViewItemType.DataItem)
            {
                // The list's data keys, indexed by this item's DataItemIndex, give the group ID
                // and the numeric field type that is converted to the enum.
                var dataKey = ProductVariantSelectionListView.DataKeys[((ListViewDataItem)e.Item).DataItemIndex];
                var currentProductVariantGroupID = (int)dataKey[DatabaseColumns.ProductVariantGroup.ProductVariantGroupID];
                var productVariantGroupFieldType = (ProductVariantGroupFieldType)Enum.ToObject(typeof(ProductVariantGroupFieldType), dataKey[DatabaseColumns.ProductVariantGroup.FieldType]);
                Control selectionControl = null;
                
                // The field type decides which of the item template's controls is shown and
                // filled; the other two stay as they were.
                if (productVariantGroupFieldType == ProductVariantGroupFieldType.DropDown)
                {
                    selectionControl = e.Item.FindControl("ddlSelectionControl");
                }
                else if (productVariantGroupFieldType == ProductVariantGroupFieldType.RadioButtonList)
                {
                    selectionControl = e.Item.FindControl("rblSelectionControl");
                }
                else if (productVariantGroupFieldType == ProductVariantGroupFieldType.Swatch)
                {
                    selectionControl = e.Item.FindControl("tblSelectionControl");
                }

                selectionControl.Visible = true;

                // Only options offered by at least one available variant in this group are listed.
                var filteredProductVariantOptionViews = availableProductVariantOptionViews.Where(x => x.ProductVariantGroupID == currentProductVariantGroupID);
                // An option shared by several variants is the same loaded entity in every view,
                // so Distinct keeps it once; the result is ordered by group and then by name.
                var productVariantGroupOptions = filteredProductVariantOptionViews.Select(x => x.ProductVariantGroupOption).Distinct().OrderBy(y => y.ProductVariantGroupID).ThenBy(z => ContentLocale.GetValue(z.Name));

                foreach (var productVariantGroupOption in productVariantGroupOptions)
                {
                    // A copy of the current selections with this group switched to the candidate
                    // option, e.g. {Size:M, Color:Red} and candidate Blue gives {Size:M,
                    // Color:Blue}; ToDictionary throws if two selected views share a group.
                    var comparisonSelections = this.selectedProductVariantOptionViews.Select(x => new { x.ProductVariantGroupID, x.ProductVariantGroupOptionID }).ToDictionary(y => y.ProductVariantGroupID, z => z.ProductVariantGroupOptionID);
                    comparisonSelections[currentProductVariantGroupID] = productVariantGroupOption.ProductVariantGroupOptionID;

                    ProductVariant matchedProductVariant = null;
                    // The first variant whose full group-to-option map equals the candidate map
                    // wins: same count and no differing pair in either direction.
                    foreach (var productVariant in this.variants)
                    {
                        var matchedProductVariantOptionViews = this.availableProductVariantOptionViews.Where(x => x.ProductVariantID == productVariant.ProductVariantID);
                        var comparativeSelections = matchedProductVariantOptionViews.Select(x => new { x.ProductVariantGroupID, x.ProductVariantGroupOptionID }).ToDictionary(y => y.ProductVariantGroupID, z => z.ProductVariantGroupOptionID);

                        if (comparisonSelections.Count == comparativeSelections.Count && !comparisonSelections.Except(comparativeSelections).Any() && !comparativeSelections.Except(comparisonSelections).Any())
                        {
                            matchedProductVariant = productVariant;
                            break;
                        }
                    }

                    int targetProductVariantID;
                    // With no exact match, the first variant offering the candidate option is
                    // taken; if it isn't in the variants list, the first variant is used, and an
                    // empty list leaves this null.
                    if (matchedProductVariant == null)
                    {
                        targetProductVariantID = this.availableProductVariantOptionViews.Where(x => x.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID).Select(y => y.ProductVariantID).First();

                        matchedProductVariant = this.variants.Where(x => x.ProductVariantID == targetProductVariantID).FirstOrDefault();
                        if (matchedProductVariant == null)
                        {
                            matchedProductVariant = this.variants.FirstOrDefault();
                        }
                    }

                    var productVariantQueryString = new List<string>();
                    // The current query string is carried over without the additional-category and
                    // selection-modifier keys (compared lowercased) and the variant ID key
                    // (compared as is), so the new variant ID below replaces the old one.
                    foreach (string key in this.Request.QueryString.AllKeys)
                    {
                        if (key != null && key.ToLower() != QueryStringKeys.AdditionalCategoryQueryKey && key.ToLower() != QueryStringKeys.SelectionModifierQueryKey && key != QueryStringKeys.ProductVariantID)
                        {
                            productVariantQueryString.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(this.Request.QueryString[key]));
                        }
                    }

                    // The chosen variant's ID is joined with its localized URL name or default, so
                    // each option links to a full variant page.
                    productVariantQueryString.Add(QueryStringKeys.ProductVariantID + QueryStringValueDelimiter + this.Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(matchedProductVariant.ProductVariantID.ToString(), matchedProductVariant.GetLocalizedUrlNameOrDefault())));

                    // An empty control key keeps the link on the current tab.
                    string productVariantUrl = Globals.NavigateURL("", productVariantQueryString.ToArray());

                    if (productVariantGroupFieldType == ProductVariantGroupFieldType.DropDown || productVariantGroupFieldType == ProductVariantGroupFieldType.RadioButtonList)
                    {
                        var selectionListItem = new System.Web.UI.WebControls.ListItem(ContentLocale.GetValue(productVariantGroupOption.Name), productVariantGroupOption.ProductVariantGroupOptionID.ToString());
                        // The selected option keeps its numeric ID as its value; every other
                        // option carries its variant URL as its value, which the client-side
                        // handlers navigate to.
                        if (this.selectedProductVariantOptionViews.Exists(x => x.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID))
                        {
                            selectionListItem.Selected = true;
                        }
                        else
                        {
                            selectionListItem.Value = productVariantUrl;
                        }

                        ((System.Web.UI.WebControls.ListControl)selectionControl).Items.Add(selectionListItem);
                    }
                    else if (productVariantGroupFieldType == ProductVariantGroupFieldType.Swatch)
                    {
                        var selectionTableCell = new System.Web.UI.WebControls.TableCell();
                        // A swatch's color comes from parsing the option's localized name as an
                        // HTML color, and the same name serves as its tooltip.
                        selectionTableCell.BackColor = System.Drawing.ColorTranslator.FromHtml(ContentLocale.GetValue(productVariantGroupOption.Name));
                        selectionTableCell.ToolTip = ContentLocale.GetValue(productVariantGroupOption.Name);
                        selectionTableCell.Height = System.Web.UI.WebControls.Unit.Pixel(16);
                        selectionTableCell.Width = System.Web.UI.WebControls.Unit.Pixel(16);
                        selectionTableCell.BorderColor = System.Drawing.ColorTranslator.FromHtml("#CCCCCC");
                        selectionTableCell.BorderWidth = System.Web.UI.WebControls.Unit.Pixel(3);

                        // The selected swatch's border takes its own color so it appears as a
                        // solid block; others keep the grey border and navigate on click.
                        if (this.selectedProductVariantOptionViews.Exists(x => x.ProductVariantGroupOptionID == productVariantGroupOption.ProductVariantGroupOptionID))
                        {
                            selectionTableCell.BorderColor = ColorTranslator.FromHtml(ContentLocale.GetValue(productVariantGroupOption.Name));
                        }
                        else
                        {
                            // The URL is escaped for the single-quoted script literal before being
                            // placed in the click handler.
                            selectionTableCell.Attributes["onclick"] = "window.location.href='" + HttpUtility.JavaScriptStringEncode(productVariantUrl) + "';";
                            selectionTableCell.Attributes["title"] = "Select ";
                        }

                        ((System.Web.UI.WebControls.TableRow)selectionControl).Cells.Add(selectionTableCell);
                    }
                }

                // Changing the drop-down navigates to the chosen option's value, which for
                // unselected options is its variant URL.
                if (productVariantGroupFieldType == ProductVariantGroupFieldType.DropDown)
                {
                    ((System.Web.UI.WebControls.ListControl)selectionControl).Attributes["onchange"] = "window.location.href=this.options[this.selectedIndex].value;";
                }
                else if (productVariantGroupFieldType == ProductVariantGroupFieldType.RadioButtonList)
                {
                    // Only unselected radio items get a click handler, so clicking the current
                    // choice does not reload the page.
                    foreach (System.Web.UI.WebControls.ListItem listItem in ((System.Web.UI.WebControls.ListControl)selectionControl).Items)
                    {
                        if (!listItem.Selected)
                        {
                            listItem.Attributes.Add("onclick", "window.location.href=this.value");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the product comparison.
        /// </summary>
        /// <param name="productVariantID">The product variant ID.</param>
        /// <param name="include">if set to <c>true</c> [include].</param>
        [ControlMethod]
        public void SetProductComparison(int productVariantID, bool include)
        {
            // The comparison list is stored per portal, since the portal ID is part of the session
            // key; a missing entry starts a new empty list.
            var productComparisonList = (List<int>)Fenrotor.Dnn.SessionStore.GetValue(SessionKeys.ProductComparisonList + this.PortalId);
            if (productComparisonList == null)
            {
                productComparisonList = new List<int>();
            }

            // An ID already in the list is not added twice; adding trims the oldest entries from
            // the front, e.g. with a maximum of 4, [1,2,3,4] plus 5 becomes [2,3,4,5].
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
                // Excluding an ID that is not in the list leaves the list unchanged.
                productComparisonList.Remove(productVariantID);
            }

            // Written back on every call, which also stores a newly created list.
            Fenrotor.Dnn.SessionStore.SetValue(SessionKeys.ProductComparisonList + this.PortalId, productComparisonList);
        }
    }
}
