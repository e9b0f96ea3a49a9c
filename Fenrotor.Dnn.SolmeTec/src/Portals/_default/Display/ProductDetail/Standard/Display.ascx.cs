/*
 * Code-behind for a product detail display that fills in page metadata and builds the links for
 * choosing a product variant. During PreRender it composes the page title from the breadcrumbs. It
 * then adds to or creates the keyword and description meta tags, puts the product name into the
 * container's title label, and appends a canonical link. When the variant selection list binds,
 * each group's option list gets one entry per option, pointing at the variant that matches the
 * current selection with that option swapped in. Both handlers read the protected fields but never
 * assign them, so the product, its variants and the option views must be in place before binding
 * and PreRender. SetProductComparison keeps a per-portal, session-held list of variant IDs, capped
 * at a configured maximum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Web.UI.WebControls;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Data.Dnn;
using Fenrotor.Text;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// When null, PreRender only sets the title and skips all meta, label and canonical work.
        /// </summary>
        protected Fenrotor.Business.Fenrotor.SolmeTec.Product product;
        /// <summary>
        /// When set, its non-empty meta values take precedence over the product's, and its ID can
        /// enter the canonical link.
        /// </summary>
        protected Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant variant;
        /// <summary>
        /// Candidate variants searched for one whose option set matches exactly.
        /// </summary>
        protected System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant> variants;
        /// <summary>
        /// Rows linking variants to group options; they supply each group's option list and each
        /// variant's full option set.
        /// </summary>
        protected System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionView> availableProductVariantOptionViews;
        /// <summary>
        /// The current selection; ToDictionary requires at most one view per variant group, or it
        /// throws on the duplicate key.
        /// </summary>
        protected System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionView> selectedProductVariantOptionViews;
        /// <summary>
        /// Tab that the canonical link navigates to.
        /// </summary>
        protected int productDetailTabID;

        #region Protected Methods

        /// <summary>
        /// Runs late in the page cycle, so the fields set earlier can feed the header tags.
        /// </summary>
        private void Page_PreRender(object sender, EventArgs e)
        {
            // Seed value; each breadcrumb is folded onto it in turn.
            Page.Header.Title = PortalSettings.PortalName;

            var locPageTitle = Localization.GetString
                (LocalizedStrings.Format_PageTitle, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);
            // With a format such as "{0} - {1}", portal "Shop" and crumbs Home and Tools give
            // "Shop - Home - Tools".
            foreach (var breadcrumb in PortalSettings.ActiveTab.BreadCrumbs)
            {
                // An empty tab title falls back to the localized tab name.
                var tab = breadcrumb as TabInfo;
                Page.Header.Title = string.Format(locPageTitle, Page.Header.Title,
                    string.IsNullOrEmpty(tab.Title) ? tab.LocalizedTabName : tab.Title);
            }

            if (product != null)
            {
                // Variant keywords win only when non-empty; otherwise the product's keywords are
                // used, even if those are empty.
                string metaKeyword = variant != null && !string.IsNullOrEmpty(variant.MetaKeywords.GetValue()) ? variant.MetaKeywords.GetValue() : product.MetaKeywords.GetValue();
                if (!string.IsNullOrEmpty(metaKeyword))
                {
                    var locKeyword = Localization.GetString
                        (LocalizedStrings.Format_PageMetaKeywords, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);
                    // An existing tag is reused, so keywords already set by other controls are
                    // extended instead of duplicated.
                    var productKeyword = (HtmlMeta)Page.FindControl("productKeyword");
                    if (productKeyword == null)
                    {
                        productKeyword = new HtmlMeta() { ID = "productKeyword", Name = "keywords", Content = "" };
                        Page.Header.Controls.Add(productKeyword);
                    }

                    // Adds a comma separator only when content exists and does not already end in
                    // one, e.g. "a,b" becomes "a,b," before formatting.
                    if (!string.IsNullOrEmpty(productKeyword.Content) && productKeyword.Content[productKeyword.Content.Length - 1] != ',')
                    {
                        productKeyword.Content += ",";
                    }
                    productKeyword.Content = string.Format(locKeyword, productKeyword.Content, metaKeyword);
                    productKeyword.Visible = true;
                }

                // Same precedence as keywords; if both are empty, the HTML-stripped product
                // summary is the last fallback.
                string metaDescription = variant != null && !string.IsNullOrEmpty(variant.MetaDescription.GetValue()) ? variant.MetaDescription.GetValue() : product.MetaDescription.GetValue();
                if (string.IsNullOrEmpty(metaDescription))
                {
                    metaDescription = StringConvert.StripHtml(product.Summary.GetValue());
                }
                if (!string.IsNullOrEmpty(metaDescription))
                {
                    var locDescription = Localization.GetString
                        (LocalizedStrings.Format_PageMetaDescription, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);
                    var productDescription = (HtmlMeta)Page.FindControl("productDescription");
                    if (productDescription == null)
                    {
                        productDescription = new HtmlMeta() { ID = "productDescription", Name = "description", Content = "" };
                        Page.Header.Controls.Add(productDescription);
                    }
                    // Ensures earlier description text ends with a period before the new text is
                    // joined.
                    if (!string.IsNullOrEmpty(productDescription.Content) && productDescription.Content[productDescription.Content.Length - 1] != '.')
                    {
                        productDescription.Content += ".";
                    }
                    productDescription.Content = string.Format(locDescription, productDescription.Content, metaDescription);
                    productDescription.Visible = true;

                }

                // Find label outside namespace
                Control c = Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)Parent.Parent).ContainerControl, "lblTitle") ?? Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)Parent.Parent).ContainerControl, "lblPortletTitle");
                // The lookup casts Parent.Parent to StorefrontPortalModuleBase, so the grandparent
                // must be that type or the cast throws; lblTitle is tried before lblPortletTitle.
                if (c != null && c is Label)
                {
                    ((Label)c).Text = product.Name.GetValue();
                }


                // Create canonical link and place it in the header.
                var queries = new List<string>();
                // Product ID combined with the URL name, or with the product name when the URL
                // name is empty, then URL-encoded.
                queries.Add(QueryStringKeys.ProductID + "=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(product.UrlName.GetValue())? product.Name.GetValue() : product.UrlName.GetValue())));
                // The variant joins the canonical link only when the request itself named a
                // variant and one is loaded.
                if (!string.IsNullOrEmpty(Request.QueryString[QueryStringKeys.ProductVariantID]) && variant != null)
                {
                    queries.Add(QueryStringKeys.ProductVariantID + "=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(variant.ProductVariantID.ToString(), string.IsNullOrEmpty(variant.UrlName.GetValue()) ? variant.Name.GetValue() : variant.UrlName.GetValue())));
                }
                var canonical = new HtmlLink();
                canonical.Attributes.Add("rel", "canonical");
                // Built against productDetailTabID rather than the current tab.
                canonical.Href = Globals.NavigateURL(productDetailTabID, null, queries.ToArray());
                Page.Header.Controls.Add(canonical);

            }
        }

        /// <summary>
        /// Fills one variant group's option control. Each option's link targets the variant whose
        /// options equal the current selection with this group's choice replaced by that option.
        /// </summary>
        protected void ProductVariantSelectionListView_ItemDataBound(
            object sender, ListViewItemEventArgs e)
        {
            // Header, separator and empty items have no data key, so they are skipped.
            if (e.Item.ItemType == ListViewItemType.DataItem)
            {
                // DataItemIndex selects the row's keys, which hold the group ID and the field type
                // as an integer.
                var dataKey = ProductVariantSelectionListView.DataKeys[((ListViewDataItem)e.Item).DataItemIndex];
                var productVariantGroupID = (int)dataKey["ProductVariantGroupID"];
                var productVariantGroupFieldType = (ProductVariantGroupFieldType)Enum.ToObject
                    (typeof(ProductVariantGroupFieldType), (int)dataKey["ProductVariantGroupFieldType"]);

                // Only the control matching the group's field type is shown; the other two keep
                // their markup default.
                Control productVariantGroupOptionListControl = null;
                if (productVariantGroupFieldType == ProductVariantGroupFieldType.DropDownList)
                {
                    productVariantGroupOptionListControl = e.Item.FindControl("ddlProductVariantGroupOptionList");
                }
                else if (productVariantGroupFieldType == ProductVariantGroupFieldType.RadioButtonList)
                {
                    productVariantGroupOptionListControl = e.Item.FindControl("rblProductVariantGroupOptionList");
                }
                else if (productVariantGroupFieldType == ProductVariantGroupFieldType.BulletedList)
                {
                    productVariantGroupOptionListControl = e.Item.FindControl("blProductVariantGroupOptionList");
                }

                // Make the control visible.
                productVariantGroupOptionListControl.Visible = true;

                //Get all available option view distinct by product variant option.
                var availableVariantGroupOptions = availableProductVariantOptionViews
                    .Where(PVOView => PVOView.ProductVariantGroupID == productVariantGroupID)
                    .Select(PVOView => new ProductVariantGroupOption()
                    {
                        ProductVariantGroupID = PVOView.ProductVariantGroupID,
                        ProductVariantGroupOptionID = PVOView.ProductVariantGroupOptionID,
                        Name = PVOView.ProductVariantGroupOptionName,
                        DisplayOrder = PVOView.ProductVariantGroupOptionDisplayOrder
                    })
                    .GroupBy(PVGO => PVGO.ProductVariantGroupOptionID).Select(g => g.First())
                    .OrderBy(PVGO => PVGO.ProductVariantGroupOptionID)
                    .ThenBy(PVGO => PVGO.Name.GetValue());

                //For each pvgo, modify the currently selected option views to "see" potential new targets.
                //Modification will be made into a dictionary version of query-ready option views.
                foreach (var pvgo in availableVariantGroupOptions)
                {
                    // Rebuilt for each option so one option's swap does not carry into the next;
                    // {Color:Red, Size:M} with option Blue becomes {Color:Blue, Size:M}.
                    var selectedOptionPairs = selectedProductVariantOptionViews.
                                        Select(PVOV => new { productVariantGroupID = PVOV.ProductVariantGroupID, productVariantGroupOptionID = PVOV.ProductVariantGroupOptionID }).
                                        ToDictionary(v => v.productVariantGroupID, v => v.productVariantGroupOptionID);
                    // The indexer adds the group when nothing in it is selected yet, so the pair
                    // count can grow by one.
                    selectedOptionPairs[productVariantGroupID] = pvgo.ProductVariantGroupOptionID;

                    //Find all variants that match the selectedOptionPairs.
                    ProductVariant productVariant = null;
                    // Stops at the first variant whose full option set equals the target pairs.
                    foreach (var nextProductVariant in variants)
                    {
                        // A variant's option set is every view row for this product and that
                        // variant ID.
                        var canditateVariantOptionViews = availableProductVariantOptionViews;
                        canditateVariantOptionViews = canditateVariantOptionViews.Where(PVOView =>

                                PVOView.ProductID == product.ProductID &&
                                PVOView.ProductVariantID == nextProductVariant.ProductVariantID).ToList();

                        // ToDictionary expects one row per group for each variant.
                        var stagingOptionPairs = canditateVariantOptionViews.
                                            Select(PVOV => new { productVariantGroupID = PVOV.ProductVariantGroupID, productVariantGroupOptionID = PVOV.ProductVariantGroupOptionID }).
                                            ToDictionary(v => v.productVariantGroupID, v => v.productVariantGroupOptionID);


                        // Equal counts plus empty differences both ways mean the same group-option
                        // pairs. {Color:Blue, Size:M} matches a variant with exactly those two
                        // pairs, but not one that also has Material.
                        if (selectedOptionPairs.Count == stagingOptionPairs.Count &&
                            !selectedOptionPairs.Except(stagingOptionPairs).Any() &&
                            !stagingOptionPairs.Except(selectedOptionPairs).Any())
                        {
                            productVariant = nextProductVariant;
                            break;
                        }
                    }

                    // No exact match: take the variant of the first view carrying this option,
                    // then fall back to the first variant.
                    if (productVariant == null)
                    {
                        // If we don't have a variant, it is because the current selection would lead to a vairant that doesn't exist.
                        // Because of that, we select the first one that still have available selections.
                        var targetProductVariantID =
                             (from PVOView in availableProductVariantOptionViews
                              where PVOView.ProductVariantGroupOptionID == pvgo.ProductVariantGroupOptionID
                              select PVOView.ProductVariantID).First();

                        productVariant = variants.Where(V => V.ProductVariantID == targetProductVariantID).FirstOrDefault();

                        // We still could have a null variant. Possibly because the target variant ID is also invalid
                        // so we just resort to the first variant.
                        if (productVariant == null)
                            productVariant = variants.FirstOrDefault();
                    }

                    //Create the query based on the target variant.
                    var stagingQueries = new List<string>();

                    // Carries over the current query parameters, except the product ID, product
                    // URL name and variant ID, which are replaced.
                    foreach (string nextKey in Request.QueryString.AllKeys)
                    {
                        // Keyless values give null keys and are dropped. Product keys compare
                        // case-insensitively with any "=" removed, while the variant key must
                        // match exactly.
                        if (nextKey != null && (
                            nextKey.ToLower() != QueryStringKeys.ProductID.Replace("=", "").ToLower()) &&
                            (nextKey.ToLower() != QueryStringKeys.ProductUrlName.Replace("=", "").ToLower()) &&
                            nextKey != QueryStringKeys.ProductVariantID)
                        {
                            stagingQueries.Add(HttpUtility.UrlEncode(nextKey) + "=" + HttpUtility.UrlEncode(Request.QueryString[nextKey]));
                        }
                    }
                    // The target variant's ID and localized URL name form the new variant
                    // parameter.
                    stagingQueries.Add(QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode
                        (Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())));

                    // An empty control key keeps the link on the current tab and page.
                    var navigateUrl = Globals.NavigateURL("", stagingQueries.ToArray());
                    if (productVariantGroupFieldType == ProductVariantGroupFieldType.DropDownList ||
                        productVariantGroupFieldType == ProductVariantGroupFieldType.RadioButtonList)
                    {
                        // Now we can create a new list item and value pair.
                        ListItem productVariantGroupOptionItem = new ListItem(pvgo.Name.GetValue(), pvgo.ProductVariantGroupOptionID.ToString());
                        // The selected option keeps its option ID as its value. Every other option
                        // carries its navigation URL, which the client scripts use to move the
                        // page.
                        if (selectedProductVariantOptionViews.Exists(V => V.ProductVariantGroupID == pvgo.ProductVariantGroupID && V.ProductVariantGroupOptionID == pvgo.ProductVariantGroupOptionID))
                        {
                            productVariantGroupOptionItem.Selected = true;
                        }
                        else
                        {
                            productVariantGroupOptionItem.Value = navigateUrl;
                        }
                        ((ListControl)productVariantGroupOptionListControl).Items.Add(productVariantGroupOptionItem);
                    }
                    else if (productVariantGroupFieldType == ProductVariantGroupFieldType.BulletedList)
                    {
                        // Now we can create a new list item and value pair.
                        ListItem productVariantGroupOptionItem = new ListItem(pvgo.Name.GetValue(), navigateUrl);
                        if (selectedProductVariantOptionViews.Exists(V => V.ProductVariantGroupID == pvgo.ProductVariantGroupID && V.ProductVariantGroupOptionID == pvgo.ProductVariantGroupOptionID))
                        {
                            // Marks the current option for client code, since bulleted items have
                            // no selected state here.
                            productVariantGroupOptionItem.Attributes["data-piggybackPVG"] = "True";
                        }
                        productVariantGroupOptionItem.Attributes["data-PiggybackProductVariantID"] = pvgo.Name.GetValue();
                        productVariantGroupOptionItem.Attributes["data-productVariantGroupOptionID"] = pvgo.Name.GetValue();
                        productVariantGroupOptionItem.Attributes["data-optionLabel"] = string.Format
                            ("<li class=\"horizontal\"><a>{0}</a></li>", navigateUrl);
                        ((BulletedList)productVariantGroupOptionListControl).Items.Add(productVariantGroupOptionItem);
                    }

                }
                // The dropdown passes itself to a client script on change; the selected item's
                // value is an ID, not a URL.
                if (productVariantGroupFieldType == ProductVariantGroupFieldType.DropDownList)
                {
                    ((DropDownList)productVariantGroupOptionListControl).Attributes["onchange"] = "javascript: Fenrotor_FenrotorSetProductVariantGroupOptionListValue(this)";

                }
                else if (productVariantGroupFieldType == ProductVariantGroupFieldType.RadioButtonList)
                {
                    // Only unselected radio items navigate on click, since their values hold URLs;
                    // the selected one keeps its option ID.
                    foreach (ListItem item in ((ListControl)productVariantGroupOptionListControl).Items)
                    {
                        if (!item.Selected)
                        {
                            item.Attributes["onclick"] = "javascript: Fenrotor_FenrotorNavigate(this.value)";
                        }
                    }

                }

            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Adds or removes a variant ID in the comparison list stored in session.
        /// </summary>
        [ControlMethod]
        public void SetProductComparison
            (int productVariantID, bool include)
        {
            // The key includes the portal ID, so each portal keeps its own list; a missing entry
            // starts an empty list.
            var productComparisonProductVariantIDs =
                 (List<int>)SessionStore.GetValue(SessionKeys.ProductComparisonList + this.PortalId);
            if (productComparisonProductVariantIDs == null)
            {
                productComparisonProductVariantIDs = new List<int>();
            }

            // A duplicate include changes nothing, so order and capacity stay as they were.
            if (include && !productComparisonProductVariantIDs.Contains(productVariantID))
            {
                productComparisonProductVariantIDs.Add(productVariantID);
                // The oldest entries are trimmed first: with a maximum of 3, [1,2,3] plus 4 gives
                // [2,3,4]. A maximum of zero or less leaves the list empty.
                while (productComparisonProductVariantIDs.Count > Configuration.ProductComparisonMaxProducts)
                {
                    productComparisonProductVariantIDs.RemoveAt(0);
                }
            }
            else if (!include)
            {
                // Removing an absent ID is a no-op.
                productComparisonProductVariantIDs.Remove(productVariantID);
            }

            // Always written back, so a first call stores the new list even when nothing was
            // added.
            SessionStore.SetValue(SessionKeys.ProductComparisonList +
                this.PortalId, productComparisonProductVariantIDs);
        }

        #endregion
    }
}
