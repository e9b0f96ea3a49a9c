/*
 * Builds the product filter's options from the products that the product list is about to show,
 * and removes from that same table the products that fail the filter given in the query string.
 * Page_Init subscribes to the routed communication event of the ViewSolmeTecProductFilter
 * container two levels up and adjusts the local resource file. Page_Load shows the reset button on
 * first load only when a filter is present. OnRoutedModuleCommunication loads available variants
 * and attribute views, registers client scripts, and renders one ListView row per filterable
 * definition as a slider or as checkboxes. It then prunes the shared table, using
 * ClientProductFilter and ClientProductFilterItem to turn the filter text into definition IDs with
 * value lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Modules.Communications;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Framework;
using DotNetNuke.Framework.JavaScriptLibraries;
using DotNetNuke.Security;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Security.Cryptography;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductFilter.Standard1
{
    /// <summary>
    /// Module control whose work is driven by the product list's routed message rather than by its
    /// own page events.
    /// </summary>
    public class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Replaced on each handled message with the sorted attribute views of the listed products
        /// and their available variants. The rendering step and the pruning step both read it.
        /// </summary>
        private List<ProductAttributeView> productAttributeViews = new List<ProductAttributeView>();
        /// <summary>
        /// Filterable definitions taken from the sorted views. Only these get filter rows, and the
        /// pruning step looks up each filter item's type here.
        /// </summary>
        private List<ProductAttributeDefinition> productAttributeDefinitions = new List<ProductAttributeDefinition>();

        /// <summary>
        /// Shown in Page_Load when a filter is active. Its click is handled on the client by the
        /// script registered in OnRoutedModuleCommunication, which cancels the postback.
        /// </summary>
        protected DnnRadButton ResetProductFilterDnnRadButton;
        /// <summary>
        /// Bound to the table of definition rows, whose markup column carries the slider or
        /// checkbox HTML.
        /// </summary>
        protected ListView FilterListView;
        protected DnnSlider HiddenDnnSlider;

        #region Event-handling
        /// <summary>
        /// The control must sit exactly two levels below a ViewSolmeTecProductFilter, because the
        /// cast through as yields null for any other parent and the subscription would then fail.
        /// </summary>
        private void Page_Init(object sender, EventArgs e)
        {
            (Parent.Parent as ViewSolmeTecProductFilter).OnRoutedModuleCommunication += OnRoutedModuleCommunication;
            // With no ID, this control's file name, for example Display.ascx, is appended to the
            // resource path. Otherwise each occurrence of the ID in the path is replaced by that
            // file name, so resource lookups use this control's own file name.
            this.LocalResourceFile = this.ID == null ? this.LocalResourceFile + Path.GetFileName(this.AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, Path.GetFileName(this.AppRelativeVirtualPath));
        }

        private void Page_Load(object sender, EventArgs e)
        {
            // On postback the button keeps the visibility stored in view state from the first
            // load.
            if (!IsPostBack)
            {
                // Visible only when the filter key is present and non-empty in the query string.
                ResetProductFilterDnnRadButton.Visible = !string.IsNullOrEmpty(Request.QueryString.Get(Global.QueryStringKeys.ProductFilter));
            }
        }
        #endregion

        /// <summary>
        /// Reacts only to the product list's message to the filter. The table arrives by reference,
        /// and rows removed here disappear from the list that raised the event.
        /// </summary>
        public void OnRoutedModuleCommunication(object s, ModuleCommunicationEventArgs ev)
        {
            // Both the sender and the target must match, so messages between other modules are
            // ignored.
            if ((ev.Sender == Global.ModuleDefinitionNames.ProductList) && (ev.Target == Global.ModuleDefinitionNames.ProductFilter))
            {
                var clientProductFilter = new ClientProductFilter();
                // A missing or empty filter leaves Items empty, so no option is preselected and
                // the pruning loop at the end does nothing.
                clientProductFilter.FromQueryString(Request.QueryString.Get(Global.QueryStringKeys.ProductFilter));

                var productIDs = new List<int>();
                // The list must pass a DataTable with an int ProductID column; the casts here and
                // below depend on it.
                var dataTable = (DataTable)ev.Value;

                // With no products, no scripts are registered and the ListView is not bound during
                // this message.
                if (dataTable.Rows.Count == 0) return;

                // IDs are copied out first, so the pruning loop walks this list and can remove
                // rows from the table without disturbing the enumeration.
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    productIDs.Add((int)dataRow[Global.DataTableColumnNames.ProductID]);
                }

                var productVariantController = new ProductVariantController();

                // The host performance setting chooses between a direct query and a per-portal
                // cached query, and the same choice is repeated for attribute views below.
                var productVariants = Host.PerformanceSetting == Globals.PerformanceSettings.NoCaching ? productVariantController.GetActivePublishedProductVariants(productIDs).ToList() : productVariantController.GetCachedActivePublishedProductVariants(productIDs, this.PortalId);

                // Walking backwards keeps the indexes of the elements still to be visited valid
                // while unavailable variants are removed. Variants with no availability rule are
                // always kept.
                for (var i = (productVariants.Count - 1); i >= 0; i--)
                {
                    var productVariant = productVariants[i];

                    if (productVariant.AvailabilityRule != null)
                    {
                        if (!productVariantController.IsAvailableForPurchase(productVariant, null, this.UserInfo, Request.UserHostAddress, this.PortalId))
                        {
                            productVariants.Remove(productVariant);
                        }
                    }
                }

                var productAttributeController = new ProductAttributeController();

                // Attributes can be attached to a product or to a variant, so both sets are
                // merged. Because the variant list was already filtered, attributes of unavailable
                // variants are left out.
                if (Host.PerformanceSetting == Globals.PerformanceSettings.NoCaching)
                {
                    productAttributeViews = productAttributeController.GetProductAttributeViewsByProducts(productIDs).ToList();
                    productAttributeViews.AddRange(productAttributeController.GetProductAttributeViewsByProductVariants(productVariants.Select(c => c.ProductVariantID).ToList()));
                }
                else
                {
                    productAttributeViews = productAttributeController.GetCachedProductAttributeViewsByProducts(this.PortalId, productIDs);
                    productAttributeViews.AddRange(productAttributeController.GetCachedProductAttributeViewsByProductVariants(this.PortalId, productVariants.Select(c => c.ProductVariantID).ToList()));
                }

                // Views without a group sort first because of int.MinValue. The group ID follows
                // the localized name so that two groups with the same name stay apart, and
                // definitions are then ordered by display order and localized name. For example,
                // an ungrouped definition precedes one in a group with DisplayOrder 1.
                productAttributeViews = productAttributeViews.OrderBy(c => c.ProductAttributeGroup != null ? c.ProductAttributeGroup.DisplayOrder : int.MinValue)
                    .ThenBy(c => c.ProductAttributeGroup != null ? ContentLocale.GetValue(c.ProductAttributeGroup.Name) : string.Empty)
                    .ThenBy(c => c.ProductAttributeGroup != null ? c.ProductAttributeGroup.ProductAttributeGroupID : int.MinValue)
                    .ThenBy(c => c.ProductAttributeDefinition.DisplayOrder)
                    .ThenBy(c => ContentLocale.GetValue(c.ProductAttributeDefinition.Name)).ToList();

                // Distinct keeps first occurrences, so the definitions stay in the order set by
                // the sort above and filter rows appear in that order.
                productAttributeDefinitions = productAttributeViews.Where(c => c.ProductAttributeDefinition.Filterable).Select(c => c.ProductAttributeDefinition).Distinct().ToList();

                Page.ClientScript.RegisterClientScriptInclude("ProductFilter.Standard1.Display.ascx.cs.min.js", ResolveUrl(Global.ResourcePaths.DNNJSON));

                // Exposes the application root to the client script as rvxApplicationPath.
                Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "RVX.ApplicationPath", "var rvxApplicationPath = '" + ResolveUrl("~/") + "';", true);

                Page.ClientScript.RegisterClientScriptInclude("ProductFilter.Standard1.Display.ascx.js", ResolveUrl("~/Portals/_default/Display/ProductFilter/Standard1/Display.ascx.js"));

                // The reset click strips the filter parameter and the page view number parameter
                // from the current URL and navigates there. For a filter key K, "?K=x&p=1" becomes
                // "?p=1" through the first replace, and a trailing "&K=x" is cut by the third
                // replace.
                Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "RVX.StandardProductFilter", @"
"+
@"$(document).ready(function ()
{
    $('[id$=ResetProductFilterDnnRadButton]').click(function () {
        location.href = location.href.replace(/(" + Global.QueryStringKeys.ProductFilter + @"=)[^\&]+\&/g, '').replace(/(" + Global.QueryStringKeys.PageViewNumber + @"=)[^\&]+\&/g, '').replace(/(\&" + Global.QueryStringKeys.ProductFilter + @"=)(.*)$/g, '').replace(/(" + Global.QueryStringKeys.ProductFilter + @"=)(.*)$/g, '');
        return false;
    });
});", true);
                
                // The table has one row per rendered definition. Its AttributesCount column holds
                // raw HTML for the row's controls, not a count.
                var capascDataTable = new DataTable();

                capascDataTable.Columns.Add(Global.DataTableColumnNames.ProductAttributeDefinitionID, typeof(int));
                capascDataTable.Columns.Add(Global.DataTableColumnNames.Label);
                capascDataTable.Columns.Add(Global.DataTableColumnNames.HelpText);
                capascDataTable.Columns.Add(Global.DataTableColumnNames.AttributesCount);

                foreach (var productAttributeDefinitionLoop in productAttributeDefinitions)
                {
                    var capascDataRow = capascDataTable.NewRow();

                    // Gives the lambdas below a variable bound to this iteration's definition.
                    var productAttributeDefinition = productAttributeDefinitionLoop;

                    capascDataRow[Global.DataTableColumnNames.ProductAttributeDefinitionID] = productAttributeDefinition.ProductAttributeDefinitionID;
                    capascDataRow[Global.DataTableColumnNames.Label] = ContentLocale.GetValue(productAttributeDefinition.Name);
                    capascDataRow[Global.DataTableColumnNames.HelpText] = ContentLocale.GetValue(productAttributeDefinition.HelpText);

                    // Numeric types are rendered as a range slider; Boolean and Selection types
                    // are rendered as checkboxes.
                    if ((productAttributeDefinition.ProductAttributeType == Global.ProductAttributeType.Decimal) || (productAttributeDefinition.ProductAttributeType == Global.ProductAttributeType.Integer))
                    {
                        var minValue = 0;
                        var maxValue = 0;

                        if (productAttributeDefinition.ProductAttributeType == Global.ProductAttributeType.Decimal)
                        {
                            // Decimal bounds widen to whole numbers. Values 2.4 and 7.6 give a
                            // slider from 2 to 8.
                            minValue = (int)System.Math.Floor(productAttributeViews.Where(c => (c.ProductAttributeDefinition.ProductAttributeDefinitionID == productAttributeDefinition.ProductAttributeDefinitionID) && (c.ProductAttribute.DecimalValue != null)).Select(c => (decimal)c.ProductAttribute.DecimalValue).Min());
                            maxValue = (int)System.Math.Ceiling(productAttributeViews.Where(c => (c.ProductAttributeDefinition.ProductAttributeDefinitionID == productAttributeDefinition.ProductAttributeDefinitionID) && (c.ProductAttribute.DecimalValue != null)).Select(c => (decimal)c.ProductAttribute.DecimalValue).Max());
                        }
                        else
                        {
                            minValue = productAttributeViews.Where(c => (c.ProductAttributeDefinition.ProductAttributeDefinitionID == productAttributeDefinition.ProductAttributeDefinitionID) && (c.ProductAttribute.IntegerValue != null)).Select(c => (int)c.ProductAttribute.IntegerValue).Min();
                            maxValue = productAttributeViews.Where(c => (c.ProductAttributeDefinition.ProductAttributeDefinitionID == productAttributeDefinition.ProductAttributeDefinitionID) && (c.ProductAttribute.IntegerValue != null)).Select(c => (int)c.ProductAttribute.IntegerValue).Max();
                        }

                        // When the data spans a single whole value, such as 3 and 3, no row is
                        // added because a slider could not narrow anything. Values 3.2 and 3.7
                        // still give 3 to 4.
                        if (minValue == maxValue) continue;

                        var minRange = (decimal)minValue;
                        var maxRange = (decimal)maxValue;

                        // The preselected range defaults to the full data range. If the query
                        // string holds values for this definition, their minimum and maximum are
                        // used, parsed with the invariant culture.
                        var clientProductFilterItem = clientProductFilter.Items.Where(f => f.ProductAttributeDefinitionID == productAttributeDefinition.ProductAttributeDefinitionID).FirstOrDefault();

                        if (clientProductFilterItem != null)
                        {
                            minRange = clientProductFilterItem.Values.Select(c => decimal.Parse(c, CultureInfo.InvariantCulture)).Min();
                            maxRange = clientProductFilterItem.Values.Select(c => decimal.Parse(c, CultureInfo.InvariantCulture)).Max();
                        }

                        // The data-userminvalue and data-usermaxvalue attributes carry the data
                        // bounds, while data-minvalue and data-maxvalue carry the current
                        // selection. The text and hidden inputs share the definition-based IDs
                        // named in data-textfieldid and data-hiddenfieldid, so the script can find
                        // them; they show "min - max" and store "min,max".
                        capascDataRow[Global.DataTableColumnNames.AttributesCount] = @"<div id=""Capasc-Product-Attribute-Definition-" + productAttributeDefinition.ProductAttributeDefinitionID + @"-Slider"" class=""rvx-acat-apdf-slider"" data-userminvalue=""" + minValue + @""" data-usermaxvalue=""" + maxValue + @""" data-minvalue=""" + minRange.ToString(CultureInfo.InvariantCulture) + @""" data-maxvalue=""" + maxRange.ToString(CultureInfo.InvariantCulture) + @""" data-stepsize=""" + productAttributeDefinition.StepSize + @""" data-textfieldid=""Capasc-Product-Attribute-Definition-" + productAttributeDefinition.ProductAttributeDefinitionID + @"-Slider-Text"" data-hiddenfieldid=""Capasc-Product-Attribute-Definition-" + productAttributeDefinition.ProductAttributeDefinitionID + @"-Slider-Values""></div>" +
@"<input id=""Capasc-Product-Attribute-Definition-" + productAttributeDefinition.ProductAttributeDefinitionID + @"-Slider-Text"" value=""" + minRange.ToString(CultureInfo.InvariantCulture) + @" - " + maxRange.ToString(CultureInfo.InvariantCulture) + @""" type=""text"" style=""border: 0px none; font-weight: normal;"" />" +
@"<input id=""Capasc-Product-Attribute-Definition-" + productAttributeDefinition.ProductAttributeDefinitionID + @"-Slider-Values"" value=""" + minRange + @"," + maxRange + @""" type=""hidden"" />";
                    }
                    else if (productAttributeDefinition.ProductAttributeType == Global.ProductAttributeType.Boolean)
                    {
                        // One checkbox is added per Boolean value that the listed items actually
                        // carry, ordered with false before true, and labelled from the True.Text
                        // and False.Text resources.
                        foreach (var value in productAttributeViews.Where(c => c.ProductAttributeDefinition.ProductAttributeDefinitionID == productAttributeDefinition.ProductAttributeDefinitionID && c.ProductAttribute.BooleanValue != null).Select(a => (bool)a.ProductAttribute.BooleanValue).Distinct().OrderBy(b => b))
                        {
                            var label = Localization.GetString(value ? "True.Text" : "False.Text");

                            var clientProductFilterItem = clientProductFilter.Items.Where(f => f.ProductAttributeDefinitionID == productAttributeDefinition.ProductAttributeDefinitionID).FirstOrDefault();

                            bool selected = false;

                            if (clientProductFilterItem != null)
                            {
                                // bool.ToString yields "True" or "False", and filter values must
                                // match that text exactly to be checked.
                                selected = clientProductFilterItem.Values.Exists(v => v == value.ToString(CultureInfo.InvariantCulture));
                            }

                            capascDataRow[Global.DataTableColumnNames.AttributesCount] = capascDataRow[Global.DataTableColumnNames.AttributesCount] + @"<div class=""DnnTextBox rvx-pf-s1-cb""><input id=""Capasc-Product-Attribute-Definition-" + productAttributeDefinition.ProductAttributeDefinitionID + @"-Selection-Checkbox" + @""" class=""rvx-pf-s1-cb"" value=""" + value.ToString(CultureInfo.InvariantCulture) + @""" type=""checkbox""" + (selected ? @" checked=""checked""" : @"") + @" /> " + @"<label for=""Capasc-Product-Attribute-Definition-" + productAttributeDefinition.ProductAttributeDefinitionID + @"-Selection-Checkbox" + @""">" + label + @"</label></div>";
                        }
                    }
                    else if (productAttributeDefinition.ProductAttributeType == Global.ProductAttributeType.Selection)
                    {
                        // SelectionValue holds pipe-separated selection IDs. For "3|5" and "5| 7",
                        // the loop below collects the unique trimmed tokens 3, 5 and 7.
                        var values = productAttributeViews.Where(c => c.ProductAttributeDefinition.ProductAttributeDefinitionID == productAttributeDefinition.ProductAttributeDefinitionID && !string.IsNullOrEmpty(c.ProductAttribute.SelectionValue)).Select(c => c.ProductAttribute.SelectionValue).Distinct();

                        var allowableValuesArray = new List<string>();

                        foreach (var value in values)
                        {
                            var values1 = value.Split(new char[] { '|' });

                            foreach (var value1 in values1)
                            {
                                if (!string.IsNullOrEmpty(value1))
                                {
                                    if (!allowableValuesArray.Exists(v => v == value1.Trim()))
                                    {
                                        allowableValuesArray.Add(value1.Trim());
                                    }
                                }
                            }
                        }

                        // The selection list comes from the first matching view's definition,
                        // ordered by display order and then localized text. Only selections whose
                        // ID occurs among the tokens get a checkbox, so options that no listed
                        // item uses stay hidden.
                        var productAttributeDefinitionSelections = productAttributeViews.Where(c => c.ProductAttributeDefinition.ProductAttributeDefinitionID == productAttributeDefinition.ProductAttributeDefinitionID).FirstOrDefault().ProductAttributeDefinitionSelections.OrderBy(c => c.DisplayOrder).ThenBy(c => ContentLocale.GetValue(c.Text)).ToList();

                        foreach (var productAttributeDefinitionSelection in productAttributeDefinitionSelections)
                        {
                            if (allowableValuesArray.Exists(v => v == productAttributeDefinitionSelection.ProductAttributeDefinitionSelectionID.ToString()))
                            {
                                var label = ContentLocale.GetValue(productAttributeDefinitionSelection.Text);

                                var clientProductFilterItem = clientProductFilter.Items.Where(f => f.ProductAttributeDefinitionID == productAttributeDefinition.ProductAttributeDefinitionID).FirstOrDefault();

                                bool selected = false;

                                if (clientProductFilterItem != null)
                                {
                                    // Selections are matched as ID strings, the same form the
                                    // client writes into the filter.
                                    selected = clientProductFilterItem.Values.Exists(v => v == productAttributeDefinitionSelection.ProductAttributeDefinitionSelectionID.ToString());
                                }

                                capascDataRow[Global.DataTableColumnNames.AttributesCount] = capascDataRow[Global.DataTableColumnNames.AttributesCount] + @"<div class=""DnnTextBox rvx-pf-s1-cb""><input id=""Capasc-Product-Attribute-Definition-" + productAttributeDefinition.ProductAttributeDefinitionID + @"-Selection-Checkbox"" class=""rvx-pf-s1-cb"" value=""" + productAttributeDefinitionSelection.ProductAttributeDefinitionSelectionID.ToString() + @""" type=""checkbox""" + (selected ? @" checked=""checked""" : @"") + @" /> " +
@"<label for=""Capasc-Product-Attribute-Definition-" + productAttributeDefinition.ProductAttributeDefinitionID + @"-Selection-Checkbox"">" + label + @"</label></div>";
                            }
                        }
                    }
                    else
                    {
                        // Other attribute types get no row.
                        continue;
                    }

                    capascDataTable.Rows.Add(capascDataRow);
                }

                // Binding happens before pruning, so the options reflect every product passed in,
                // not only those that survive the filter.
                FilterListView.DataSource = capascDataTable;
                FilterListView.DataBind();

                // Filter items are applied one after another, and a product removed by any item
                // stays removed, so all definitions must match. Within one item, any matching
                // value or any value in range keeps the product.
                foreach (var clientProductFilterItem in clientProductFilter.Items)
                {
                    // These are the products and variants that carry this definition at all.
                    var productAttributeViewsIsProducts = productAttributeViews.Where(c => c.ProductAttributeDefinition.ProductAttributeDefinitionID == clientProductFilterItem.ProductAttributeDefinitionID).Where(c => c.ProductAttribute.ProductID != null).Select(c => (int)c.ProductAttribute.ProductID).Distinct().ToList();
                    var productAttributeViewsIsProductVariants = productAttributeViews.Where(c => c.ProductAttributeDefinition.ProductAttributeDefinitionID == clientProductFilterItem.ProductAttributeDefinitionID).Where(c => c.ProductAttribute.ProductVariantID != null).Select(c => (int)c.ProductAttribute.ProductVariantID).Distinct().ToList();

                    foreach (var productID in productIDs)
                    {
                        var productVariantIDs = productVariants.Where(pv => pv.ProductID == productID).Select(v => v.ProductVariantID).ToList();

                        // A product with neither a product-level nor an available-variant-level
                        // attribute for the filtered definition cannot match, and it is removed.
                        if (!productAttributeViewsIsProducts.Contains(productID) && productAttributeViewsIsProductVariants.Intersect(productVariantIDs).Count() == 0)
                        {
                            // The row may already be gone because of an earlier filter item, in
                            // which case the lookup returns null and nothing is removed.
                            var dataRow = dataTable.Select("ProductID=" + productID).FirstOrDefault();

                            if (dataRow != null)
                            {
                                dataTable.Rows.Remove(dataRow);
                            }
                        }
                        else
                        {
                            // Gathers this definition's attributes set on the product itself or on
                            // any of its available variants.
                            var productAttributeViewsCurrent = productAttributeViews.Where(c => c.ProductAttribute.ProductAttributeDefinitionID == clientProductFilterItem.ProductAttributeDefinitionID).Where(c => (c.ProductAttribute.ProductID != null && c.ProductAttribute.ProductID == productID) || (c.ProductAttribute.ProductVariantID != null && productVariantIDs.Contains((int)c.ProductAttribute.ProductVariantID))).ToList();

                            var productAttributeDefinition = productAttributeDefinitions.Where(pad => pad.ProductAttributeDefinitionID == clientProductFilterItem.ProductAttributeDefinitionID).FirstOrDefault();

                            if (productAttributeDefinition.ProductAttributeType == Global.ProductAttributeType.Decimal)
                            {
                                // Filter values "10" and "25" keep the product only if some
                                // attribute value lies between 10 and 25 inclusive. A null
                                // DecimalValue compares false, so it never matches.
                                var minValue = clientProductFilterItem.Values.Select(c => decimal.Parse(c, CultureInfo.InvariantCulture)).Min();
                                var maxValue = clientProductFilterItem.Values.Select(c => decimal.Parse(c, CultureInfo.InvariantCulture)).Max();

                                var productAttributeDefinitionsCurrent = productAttributeViewsCurrent.Where(c => c.ProductAttribute.DecimalValue >= minValue && c.ProductAttribute.DecimalValue <= maxValue);

                                if (productAttributeDefinitionsCurrent.Count() == 0)
                                {
                                    var dataRow = dataTable.Select("ProductID=" + productID).FirstOrDefault();

                                    if (dataRow != null)
                                    {
                                        dataTable.Rows.Remove(dataRow);
                                    }
                                }
                            }
                            else if (productAttributeDefinition.ProductAttributeType == Global.ProductAttributeType.Integer)
                            {
                                // Integer bounds are taken from the minimum and maximum of the
                                // filter values, as with the decimal case.
                                var minValue = clientProductFilterItem.Values.Select(c => int.Parse(c)).Min();
                                var maxValue = clientProductFilterItem.Values.Select(c => int.Parse(c)).Max();

                                var productAttributeDefinitionsCurrent = productAttributeViewsCurrent.Where(c => c.ProductAttribute.IntegerValue >= minValue && c.ProductAttribute.IntegerValue <= maxValue);

                                if (productAttributeDefinitionsCurrent.Count() == 0)
                                {
                                    var dataRow = dataTable.Select("ProductID=" + productID).FirstOrDefault();

                                    if (dataRow != null)
                                    {
                                        dataTable.Rows.Remove(dataRow);
                                    }
                                }
                            }
                            else if (productAttributeDefinition.ProductAttributeType == Global.ProductAttributeType.Boolean)
                            {
                                // The product is kept if any of its Boolean values, written as
                                // "True" or "False", is among the selected values.
                                var productAttributeDefinitionsCurrent = productAttributeViewsCurrent.Where(c => c.ProductAttribute.BooleanValue != null && clientProductFilterItem.Values.Contains(((bool)c.ProductAttribute.BooleanValue).ToString(CultureInfo.InvariantCulture)));

                                if (productAttributeDefinitionsCurrent.Count() == 0)
                                {
                                    var dataRow = dataTable.Select("ProductID=" + productID).FirstOrDefault();

                                    if (dataRow != null)
                                    {
                                        dataTable.Rows.Remove(dataRow);
                                    }
                                }
                            }
                            else if (productAttributeDefinition.ProductAttributeType == Global.ProductAttributeType.Selection)
                            {
                                // The product's pipe-separated selection tokens are collected and
                                // compared with the selected IDs. A selection of "5" against a
                                // product with "3|7" removes the product.
                                var selectionValues = new List<string>();

                                var values = productAttributeViewsCurrent.Where(c => !string.IsNullOrEmpty(c.ProductAttribute.SelectionValue)).Select(c => c.ProductAttribute.SelectionValue);

                                foreach (var value in values)
                                {
                                    var values1 = value.Split(new char[] { '|' });

                                    foreach (var value1 in values1)
                                    {
                                        if (!string.IsNullOrEmpty(value1) && !selectionValues.Contains(value1.Trim()))
                                        {
                                            selectionValues.Add(value1.Trim());
                                        }
                                    }
                                }

                                if (clientProductFilterItem.Values.Intersect(selectionValues).Count() == 0)
                                {
                                    var dataRow = dataTable.Select("ProductID=" + productID).FirstOrDefault();

                                    if (dataRow != null)
                                    {
                                        dataTable.Rows.Remove(dataRow);
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds the parsed filter. The filter value is itself query-string text, with definition
        /// IDs as keys and pipe-separated values.
        /// </summary>
        private class ClientProductFilter
        {
            private List<ClientProductFilterItem> items;

            public void FromQueryString(string value)
            {
                // A null or empty filter leaves the list empty.
                if (string.IsNullOrEmpty(value)) return;

                // The text "12=3|5&14=10|25" yields item 12 with "3" and "5" and item 14 with "10"
                // and "25".
                var nameValueCollection = HttpUtility.ParseQueryString(value);

                foreach (var key in nameValueCollection.Keys)
                {
                    // Parts without a name are skipped. Any other key must parse as an integer, or
                    // Int32.Parse throws.
                    if (!string.IsNullOrEmpty((string)key))
                    {
                        var clientAttributeSelectionItem = new ClientProductFilterItem();

                        clientAttributeSelectionItem.ProductAttributeDefinitionID = Int32.Parse((string)key);

                        var value1 = nameValueCollection[(string)key];

                        foreach (var entry in value1.Split(new char[] { '|' }))
                        {
                            if (!string.IsNullOrEmpty(entry))
                            {
                                // Empty entries from doubled or trailing pipes are dropped, and
                                // each remaining entry is URL-decoded before it is stored.
                                clientAttributeSelectionItem.Values.Add(HttpUtility.UrlDecode(entry));
                            }
                        }

                        items.Add(clientAttributeSelectionItem);
                    }
                }
            }

            /// <summary>
            /// The list starts empty, is filled by FromQueryString, and is read by the rendering
            /// and pruning steps.
            /// </summary>
            public List<ClientProductFilterItem> Items
            {
                get { return items; }
                set { items = value; }
            }

            public ClientProductFilter()
            {
                items = new List<ClientProductFilterItem>();
            }
        }

        /// <summary>
        /// Pairs one definition ID with the selected values as strings, whether they are numbers,
        /// Boolean text or selection IDs.
        /// </summary>
        private class ClientProductFilterItem
        {
            private List<string> values;

            public int ProductAttributeDefinitionID
            {
                get;
                set;
            }

            public List<string> Values
            {
                get { return values; }
                set { Values = value; }
            }

            /// <summary>
            /// The list starts empty, so FromQueryString can add values to it directly.
            /// </summary>
            public ClientProductFilterItem()
            {
                values = new List<string>();
            }
        }
    }
}
