/*
 * Builds a product filter panel from the product list's current rows and narrows those rows to the
 * filter carried in the query string. Display subscribes during Init to its parent's routed module
 * messages. When the product list sends its DataTable, OnRoutedModuleCommunication loads the
 * products' available variants and builds attribute views, including synthetic distributor,
 * manufacturer and price attributes with negative definition IDs. It then binds one slider or
 * checkbox group per filterable definition to FilterListView, and finally deletes from the
 * sender's table every row that fails an active filter. ClientProductFilter parses the query
 * string into ClientProductFilterItem entries, each a definition ID with string values; these both
 * pre-select the rendered controls and drive the row removal.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using DotNetNuke.Entities.Users;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Modules.Communications;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductFilter.Standard2
{
    /// <summary>
    /// Page_Load only sets the reset button's visibility; the filter controls and the narrowing of
    /// the product table both happen in OnRoutedModuleCommunication.
    /// </summary>
    public class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Attribute views for the current products. The synthetic distributor, manufacturer and
        /// price views are added first, then the stored views by product and by variant. The
        /// handler then replaces the list with a copy sorted by definition display order and name.
        /// </summary>
        List<ProductAttributeView> productAttributeViews;
        /// <summary>
        /// Distinct filterable definitions taken from productAttributeViews. Each one becomes at
        /// most one row of FilterListView, and the same list supplies the attribute type of an
        /// active filter item.
        /// </summary>
        List<ProductAttributeDefinition> productAttributeDefinitions;

        protected DotNetNuke.Web.UI.WebControls.DnnRadButton ResetProductFilterDnnRadButton;
        protected System.Web.UI.WebControls.ListView FilterListView;
        protected DotNetNuke.Web.UI.WebControls.DnnSlider HiddenDnnSlider;

        /// <summary>
        /// Both lists start empty so the handler can append to productAttributeViews straight away.
        /// </summary>
        public Display()
        {
            this.productAttributeViews = new List<ProductAttributeView>();
            this.productAttributeDefinitions = new List<ProductAttributeDefinition>();
        }

        /// <summary>
        /// The cast assumes the control sits two levels below a ViewSolmeTecProductFilter.
        /// Subscribing here in Init means the handler is attached before the product list raises
        /// its message later in the page cycle.
        /// </summary>
        protected void Page_Init(System.Object sender, System.EventArgs e)
        {
            ((ViewSolmeTecProductFilter)this.Parent.Parent).OnRoutedModuleCommunication += new DotNetNuke.Entities.Modules.Communications.ModuleCommunicationEventHandler(this.OnRoutedModuleCommunication);
            // Points the resource file at this control's own file name. With no ID, the file name
            // of the control's virtual path is appended. Otherwise every occurrence of the ID in
            // the inherited path is replaced by that file name. The "Distributor.Text",
            // "Manufacturer.Text" and "Price.Text" lookups below read from this file.
            this.LocalResourceFile = this.ID == null ? this.LocalResourceFile + Path.GetFileName(AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, Path.GetFileName(AppRelativeVirtualPath));
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Evaluated on the first request only; postbacks leave the property untouched here.
            if (!IsPostBack)
            {
                // The reset button appears only when the query string carries a non-empty product
                // filter value, so there is something to reset.
                this.ResetProductFilterDnnRadButton.Visible = string.IsNullOrEmpty(this.Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductFilter]) == false;
            }
        }
        
        /// <summary>
        /// Reacts only to the product list's message to the filter. ev.Value must be a
        /// DataTable with an int "ProductID" column and a decimal "Price" column. Rows are removed
        /// from that table in place, so the sender sees the filtered result.
        /// </summary>
        public void OnRoutedModuleCommunication(object s, DotNetNuke.Entities.Modules.Communications.ModuleCommunicationEventArgs ev)
        {
            // Messages with any other sender or target are ignored, so the sender's table is left
            // unchanged and no filter controls are bound.
            if ((ev.Sender == Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductList) && (ev.Target == Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductFilter))
            {
                // Parses the query-string filter once. Its items pre-select the controls built
                // below and decide which rows are removed at the end. A missing or empty value
                // leaves Items empty, so no rows are removed.
                ClientProductFilter clientProductFilter = new ClientProductFilter();
                clientProductFilter.ModifyClientProductFilter(this.Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductFilter]);

                List<int> productIDs = new List<int>();
                DataTable productFilterData = (DataTable)ev.Value;
                // With no products, the handler returns before registering scripts or binding
                // FilterListView, so no filter controls are produced.
                if (productFilterData.Rows.Count == 0)
                {
                    return;
                }

                // Populate productIDs from the product filter data

                foreach (DataRow productAttributeRow in productFilterData.Rows)
                {
                    // The unboxing cast requires the column to hold ints; any other type, or
                    // DBNull, throws InvalidCastException.
                    productIDs.Add((int)productAttributeRow["ProductID"]);
                }

                ProductVariantController productVariantController = new ProductVariantController();

                // Cached variants are used unless the host setting disables caching. Both branches
                // ask for the listed products' active, published variants.
                List<ProductVariant> productVariants = DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching ? productVariantController.GetCachedActivePublishedProductVariants(productIDs, this.PortalId) : productVariantController.GetActivePublishedProductVariants(productIDs).ToList();

                // Iterates backwards so a removal does not shift the entries still to be visited.
                // Only variants with an availability rule are tested; variants without one are
                // kept. The remaining list feeds the distributor and manufacturer options, the
                // variant attribute lookup and the per-product variant matching below.
                for (int i = productVariants.Count - 1; i >= 0; i--)
                {
                    ProductVariant productVariant = productVariants[i];
                    if ((productVariant.AvailabilityRule != null) && !productVariantController.IsAvailableForPurchase(productVariant, null, this.UserInfo, this.Request.UserHostAddress, this.PortalId))
                    {
                        productVariants.Remove(productVariant);
                    }
                }

                // Distributor
                if (Configuration.ProductFilterDistributorFilterable)
                {
                    // Synthetic Selection-type definition with ID -1, so distributors get a
                    // checkbox group like any stored selection attribute. Manufacturer and price
                    // use -2 and -3.
                    ProductAttributeDefinition productAttributeDefinition = new ProductAttributeDefinition();
                    productAttributeDefinition = new ProductAttributeDefinition();
                    productAttributeDefinition.ProductAttributeDefinitionID = -1;
                    productAttributeDefinition.DisplayOrder = Configuration.ProductFilterDistributorDisplayOrder;
                    productAttributeDefinition.Filterable = true;
                    productAttributeDefinition.HelpText = ContentLocale.SetValue(Localization.GetString("ProductFilterDistributorHelpText.Text", this.LocalResourceFile));
                    productAttributeDefinition.Name = ContentLocale.SetValue(Localization.GetString("Distributor.Text", this.LocalResourceFile));
                    productAttributeDefinition.PortalID = this.PortalId;
                    productAttributeDefinition.ProductAttributeType = (int)Fenrotor.Business.Fenrotor.SolmeTec.Global.ProductAttributeType.Selection;
                    productAttributeDefinition.Published = true;

                    List<ProductAttributeDefinitionSelection> productAttributeDefinitionSelections = new List<ProductAttributeDefinitionSelection>();
                    // Distributor names are looked up in this list by ID when the option texts are
                    // set.
                    List<global::Fenrotor.Business.Fenrotor.SolmeTec.Distributor> distributors = DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching ? new DistributorController().GetCachedDistributors(this.PortalId) : new DistributorController().GetDistributors(this.PortalId).ToList();
                    // Creates one option per distinct distributor among the remaining variants.
                    // The option ID is offset, so distributor 7 becomes -1000007. The same number,
                    // as a string, becomes the SelectionValue of each variant view below. That
                    // string match is how rendering and filtering link variants to options.
                    foreach (int distributorID in productVariants.Where(c => c.DistributorID.HasValue).Select(c => c.DistributorID).Distinct())
                    {
                        ProductAttributeDefinitionSelection productAttributeDefinitionSelection = new ProductAttributeDefinitionSelection();
                        productAttributeDefinitionSelection.ProductAttributeDefinitionSelectionID = -1000000 - distributorID;
                        productAttributeDefinitionSelection.ProductAttributeDefinitionID = productAttributeDefinition.ProductAttributeDefinitionID;
                        productAttributeDefinitionSelection.Text = distributors.Where(m => m.DistributorID == distributorID).FirstOrDefault().Name?.ToString();
                        productAttributeDefinitionSelections.Add(productAttributeDefinitionSelection);
                    }

                    // Adds one view per variant that has a distributor, keyed by ProductVariantID,
                    // so distributor filtering works at variant level. All these views share the
                    // single option list built above.
                    foreach (ProductVariant productVariant in productVariants)
                    {
                        if (productVariant.DistributorID != null)
                        {
                            ProductAttributeView productAttributeView = new ProductAttributeView();
                            productAttributeView.ProductAttributeDefinition = productAttributeDefinition;
                            productAttributeView.ProductAttribute = new ProductAttribute();
                            productAttributeView.ProductAttribute.ProductAttributeDefinitionID = productAttributeDefinition.ProductAttributeDefinitionID;
                            productAttributeView.ProductAttribute.ProductVariantID = productVariant.ProductVariantID;
                            // Has to produce the same number as the option ID above, e.g.
                            // "-1000007", because the two are compared as strings when rendering
                            // and filtering.
                            productAttributeView.ProductAttribute.SelectionValue = ((-1000000 - (int)productVariant.DistributorID)).ToString();
                            productAttributeView.ProductAttributeDefinitionSelections = productAttributeDefinitionSelections;
                            productAttributeViews.Add(productAttributeView);
                        }
                    }
                }

                // Manufacturer
                if (Configuration.ProductFilterManufacturerFilterable)
                {
                    ProductAttributeDefinition productAttributeDefinition = new ProductAttributeDefinition();
                    productAttributeDefinition = new ProductAttributeDefinition();
                    // Manufacturer counterpart of the distributor block, with definition ID -2 and
                    // option IDs offset by -2000000 (manufacturer 15 becomes -2000015). The two
                    // offsets keep distributor and manufacturer option IDs in separate ranges as
                    // long as distributor IDs stay below 1,000,000.
                    productAttributeDefinition.ProductAttributeDefinitionID = -2;
                    productAttributeDefinition.DisplayOrder = Configuration.ProductFilterManufacturerDisplayOrder;
                    productAttributeDefinition.Filterable = true;
                    productAttributeDefinition.HelpText = ContentLocale.SetValue(Localization.GetString("ProductFilterManufacturerHelpText.Text", this.LocalResourceFile));
                    productAttributeDefinition.Name = ContentLocale.SetValue(Localization.GetString("Manufacturer.Text", this.LocalResourceFile));
                    productAttributeDefinition.PortalID = this.PortalId;
                    productAttributeDefinition.ProductAttributeType = (int)Fenrotor.Business.Fenrotor.SolmeTec.Global.ProductAttributeType.Selection;
                    productAttributeDefinition.Published = true;

                    List<ProductAttributeDefinitionSelection> productAttributeDefinitionSelections = new List<ProductAttributeDefinitionSelection>();
                    List<global::Fenrotor.Business.Fenrotor.SolmeTec.Manufacturer> manufacturers = DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching ? new ManufacturerController().GetCachedManufacturers(this.PortalId) : new ManufacturerController().GetManufacturers(this.PortalId).ToList();
                    // One option per distinct manufacturer among the remaining variants, with its
                    // text taken from the matching manufacturer's Name.
                    foreach (int manufacturerID in productVariants.Where(c => c.ManufacturerID.HasValue).Select(c => c.ManufacturerID).Distinct())
                    {
                        ProductAttributeDefinitionSelection productAttributeDefinitionSelection = new ProductAttributeDefinitionSelection();
                        productAttributeDefinitionSelection.ProductAttributeDefinitionSelectionID = -2000000 - manufacturerID;
                        productAttributeDefinitionSelection.ProductAttributeDefinitionID = productAttributeDefinition.ProductAttributeDefinitionID;
                        productAttributeDefinitionSelection.Text = manufacturers.Where(m => m.ManufacturerID == manufacturerID).FirstOrDefault().Name?.ToString();
                        productAttributeDefinitionSelections.Add(productAttributeDefinitionSelection);
                    }

                    // One view per variant with a manufacturer. Its SelectionValue repeats the
                    // offset option ID so later string comparisons find it.
                    foreach (ProductVariant productVariant in productVariants)
                    {
                        if (productVariant.ManufacturerID != null)
                        {
                            ProductAttributeView productAttributeView = new ProductAttributeView();
                            productAttributeView.ProductAttributeDefinition = productAttributeDefinition;
                            productAttributeView.ProductAttribute = new ProductAttribute();
                            productAttributeView.ProductAttribute.ProductAttributeDefinitionID = productAttributeDefinition.ProductAttributeDefinitionID;
                            productAttributeView.ProductAttribute.ProductVariantID = productVariant.ProductVariantID;
                            productAttributeView.ProductAttribute.SelectionValue = ((-2000000 - (int)productVariant.ManufacturerID)).ToString();
                            productAttributeView.ProductAttributeDefinitionSelections = productAttributeDefinitionSelections;
                            productAttributeViews.Add(productAttributeView);
                        }
                    }
                }

                // Price
                if (Configuration.ProductFilterPriceFilterable)
                {
                    ProductAttributeDefinition productAttributeDefinition = new ProductAttributeDefinition();
                    productAttributeDefinition = new ProductAttributeDefinition();
                    // Price is a Decimal definition with ID -3, so it renders as a range slider.
                    // StepSize is written into the slider markup as its step.
                    productAttributeDefinition.ProductAttributeDefinitionID = -3;
                    productAttributeDefinition.DisplayOrder = Configuration.ProductFilterPriceDisplayOrder;
                    productAttributeDefinition.Filterable = true;
                    productAttributeDefinition.HelpText = ContentLocale.SetValue(Localization.GetString("ProductFilterPriceHelpText.Text", this.LocalResourceFile));
                    productAttributeDefinition.Name = ContentLocale.SetValue(Localization.GetString("Price.Text", this.LocalResourceFile));
                    productAttributeDefinition.PortalID = this.PortalId;
                    productAttributeDefinition.ProductAttributeType = (int)Fenrotor.Business.Fenrotor.SolmeTec.Global.ProductAttributeType.Decimal;
                    productAttributeDefinition.Published = true;
                    productAttributeDefinition.StepSize = Configuration.ProductFilterPriceStepSize;

                    // Price views come straight from the sender's table, one per row and keyed by
                    // ProductID rather than variant. As a result, every listed product has a price
                    // value, and the slider bounds for -3 span the listed prices.
                    foreach (DataRow priceViewRow in productFilterData.Rows)
                    {
                        ProductAttributeView productAttributeView = new ProductAttributeView();
                        productAttributeView.ProductAttributeDefinition = productAttributeDefinition;
                        productAttributeView.ProductAttribute = new ProductAttribute();
                        productAttributeView.ProductAttribute.ProductAttributeDefinitionID = productAttributeDefinition.ProductAttributeDefinitionID;
                        productAttributeView.ProductAttribute.ProductID = (int)priceViewRow["ProductID"];
                        // Requires the Price column to hold decimals; DBNull or another type
                        // throws InvalidCastException.
                        productAttributeView.ProductAttribute.DecimalValue = (decimal)priceViewRow["Price"];
                        productAttributeViews.Add(productAttributeView);
                    }
                }

                ProductAttributeController productAttributeController = new ProductAttributeController();

                // Adds stored attribute views for the products and for the variants that survived
                // the availability check. Caching again follows the host performance setting.
                if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
                {
                    productAttributeViews.AddRange(productAttributeController.GetCachedProductAttributeViewsByProducts(this.PortalId, productIDs));
                    productAttributeViews.AddRange(productAttributeController.GetCachedProductAttributeViewsByProductVariants(this.PortalId, productVariants.Select(c => c.ProductVariantID).ToList()));
                }

                else
                {
                    productAttributeViews.AddRange(productAttributeController.GetProductAttributeViewsByProducts(productIDs).ToList());
                    productAttributeViews.AddRange(productAttributeController.GetProductAttributeViewsByProductVariants(productVariants.Select(c => c.ProductVariantID).ToList()));
                }

                // Sorting by display order, then by localized name, fixes the order in which
                // definitions are taken from this list on the next line. That in turn orders the
                // rendered filter rows.
                this.productAttributeViews = productAttributeViews.OrderBy(c => c.ProductAttributeDefinition.DisplayOrder).ThenBy(c => c.ProductAttributeDefinition.Name.GetValue()).ToList();
                // Non-filterable definitions are dropped here and get no control. Distinct depends
                // on the definition type's equality; each synthetic definition is a single
                // instance shared by all of its views.
                this.productAttributeDefinitions = productAttributeViews.Where(c => c.ProductAttributeDefinition.Filterable == true).Select(c => c.ProductAttributeDefinition).Distinct().ToList();

                // ClientScriptManager keys each include and block by type and name, so a second
                // registration with the same key adds nothing. The slider initializer is fetched
                // separately with jQuery.getScript.
                this.Page.ClientScript.RegisterClientScriptInclude("dnnslider", this.ResolveUrl(Fenrotor.Business.Fenrotor.SolmeTec.Global.Paths.DnnSlider));
                this.Page.ClientScript.RegisterClientScriptBlock(this.Page.GetType(), "FenrotorDnnSliderInitialize", "jQuery.getScript('" + this.ResolveUrl(Fenrotor.Business.Fenrotor.SolmeTec.Global.Paths.JScriptDnnSliderInitialize) + "');", true);

                this.Page.ClientScript.RegisterClientScriptInclude("jquery.cookie", this.ResolveUrl(Fenrotor.Business.Fenrotor.SolmeTec.Global.Paths.jQueryCookie));
                // The inline block copies the filter and page number from the URL into cookies of
                // the same names, and clears each cookie when the URL lacks that key. The cookies
                // therefore mirror the current URL on every load.
                this.Page.ClientScript.RegisterClientScriptBlock(this.Page.GetType(), "ProductFilter.Standard2.Initialize", @"
                        // Keep the product filter and page number of the query string as cookies.
                        $clientApi.addOnLoad(function () {
                            var productFilterKey = '" + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductFilter + @"';
                            var pageKey = '" + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewNumber + @"';
                            var readQueryString = function (key) {
                                var match = new RegExp('[?&]' + key + '=([^&#]*)').exec(location.search);
                                return match ? match[1] : '';
                            };
                            var productFilter = readQueryString(productFilterKey);
                            var page = readQueryString(pageKey);
                            if (productFilter && productFilter.length > 0) $.cookie(productFilterKey, productFilter);
                            if (page && page.length > 0) $.cookie(pageKey, page);
                            if (!productFilter) $.cookie('" + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductFilter + @"', null);
                            if (!page) $.cookie('" + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewNumber + @"', null);
                        });
                    ", true);

                // One row per rendered definition. "Control" holds ready-made HTML that
                // FilterListView shows as-is.
                DataTable productFilterViewDataTable = new DataTable();
                productFilterViewDataTable.Columns.Add("ProductAttributeDefinitionID", typeof(int));
                productFilterViewDataTable.Columns.Add("Name");
                productFilterViewDataTable.Columns.Add("HelpText");
                productFilterViewDataTable.Columns.Add("Control");

                foreach (ProductAttributeDefinition pad in productAttributeDefinitions)
                {
                    DataRow productFilterViewDataRow = productFilterViewDataTable.NewRow();
                    productFilterViewDataRow["ProductAttributeDefinitionID"] = pad.ProductAttributeDefinitionID;
                    productFilterViewDataRow["Name"] = pad.Name.GetValue();
                    productFilterViewDataRow["HelpText"] = pad.HelpText.GetValue();

                    // Decimal and Integer definitions get a range slider, Boolean and Selection
                    // definitions get checkbox groups, and any other type is skipped without a
                    // row.
                    if ((pad.ProductAttributeType == (int)Fenrotor.Business.Fenrotor.SolmeTec.Global.ProductAttributeType.Decimal) || (pad.ProductAttributeType == (int)Fenrotor.Business.Fenrotor.SolmeTec.Global.ProductAttributeType.Integer))
                    {
                        int minValue, maxValue;

                        if (pad.ProductAttributeType == (int)Fenrotor.Business.Fenrotor.SolmeTec.Global.ProductAttributeType.Decimal)
                        {
                            // Decimal bounds widen outward to whole numbers. For example, prices
                            // 12.40 and 99.95 give a scale from 12 to 100.
                            minValue = (int)System.Math.Floor(productAttributeViews.Where(c => c.ProductAttributeDefinition.ProductAttributeDefinitionID == pad.ProductAttributeDefinitionID && c.ProductAttribute.DecimalValue.HasValue).Select(c => c.ProductAttribute.DecimalValue.Value).Min());
                            maxValue = (int)System.Math.Ceiling(productAttributeViews.Where(c => c.ProductAttributeDefinition.ProductAttributeDefinitionID == pad.ProductAttributeDefinitionID && c.ProductAttribute.DecimalValue.HasValue).Select(c => c.ProductAttribute.DecimalValue.Value).Max());
                        }

                        else
                        {
                            minValue = productAttributeViews.Where(c => c.ProductAttributeDefinition.ProductAttributeDefinitionID == pad.ProductAttributeDefinitionID && c.ProductAttribute.IntegerValue.HasValue).Select(c => c.ProductAttribute.IntegerValue.Value).Min();
                            maxValue = productAttributeViews.Where(c => c.ProductAttributeDefinition.ProductAttributeDefinitionID == pad.ProductAttributeDefinitionID && c.ProductAttribute.IntegerValue.HasValue).Select(c => c.ProductAttribute.IntegerValue.Value).Max();
                        }

                        // A definition whose bounds coincide offers no range and gets no row. For
                        // example, if every product is priced 20.00, both bounds are 20.
                        if (minValue == maxValue) continue;

                        decimal dMinimum = (decimal)minValue;
                        decimal dMaximum = (decimal)maxValue;

                        // An active filter for this definition overrides the selected range with
                        // the smallest and largest of its values, parsed with the invariant
                        // culture. For example, "20|80" selects 20 to 80 while the scale still
                        // shows the full bounds. Values are parsed as decimal even for Integer
                        // definitions.
                        ClientProductFilterItem clientProductFilterItem = clientProductFilter.Items.Where(f => f.ProductAttributeDefinitionID == pad.ProductAttributeDefinitionID).FirstOrDefault();
                        if (clientProductFilterItem != null)
                        {
                            dMinimum = clientProductFilterItem.Values.Select(c => decimal.Parse(c, CultureInfo.InvariantCulture)).Min();
                            dMaximum = clientProductFilterItem.Values.Select(c => decimal.Parse(c, CultureInfo.InvariantCulture)).Max();
                        }

                        // Every id ends in the definition ID so several sliders can share a page.
                        // The slider div carries the scale bounds and the selected range as
                        // attributes, and the hidden inputs hold the selected minimum and maximum.
                        // The inline script makes the × clearer reset those inputs to the full
                        // scale and blank the label, then writes the initial "minimum - maximum"
                        // label.
                        productFilterViewDataRow["Control"] = @"<div class=""ProductFilterViewValue"" id=""ProductFilterViewValue" + pad.ProductAttributeDefinitionID + @"""><div class=""ProductFilterItemToValueClearer"" id=""ProductFilterItemToValueClearer" + pad.ProductAttributeDefinitionID + @""">&times;</div><div class=""ProductFilterItemValue"" id=""ProductFilterItemValue" + pad.ProductAttributeDefinitionID + @"""></div>"
                            + @"<div class=""ProductFilterItemScale"" id=""ProductFilterItemScale" + pad.ProductAttributeDefinitionID + @"""><span class=""ProductFilterItemScaleMinimum"" id=""ProductFilterItemScaleMinimum" + pad.ProductAttributeDefinitionID + @""">" + minValue + @"</span><span class=""ProductFilterItemScaleMaximum"" id=""ProductFilterItemScaleMaximum" + pad.ProductAttributeDefinitionID + @""">" + maxValue + @"</span></div>"
                            + @"<div class=""ProductFilterItemToValue"" min=""" + minValue + @""" max=""" + maxValue + @""" minSelected=""" + dMinimum.ToString(CultureInfo.InvariantCulture) + @""" maxSelected=""" + dMaximum.ToString(CultureInfo.InvariantCulture) + @""" stepSize=""" + pad.StepSize + @""" precision=""0"" jRange=""true"" jDivisions=""10"" jLabels=""true"" jDraggable=""false"" jWidthCompress=""1,0,0"" showScale=""false"" pada=""" + pad.ProductAttributeDefinitionID + @""" id=""ProductFilterItemToValue" + pad.ProductAttributeDefinitionID + @"""></div>"
                            + @"<input type=""hidden"" value=""" + dMinimum.ToString(CultureInfo.InvariantCulture) + @""" id=""ProductFilterItemMinimum" + pad.ProductAttributeDefinitionID + @""" /><input type=""hidden"" value=""" + dMaximum.ToString(CultureInfo.InvariantCulture) + @""" id=""ProductFilterItemMaximum" + pad.ProductAttributeDefinitionID + @""" /></div>"
                            + @"<script type=""text/javascript"">jQuery(function ($) { $('#ProductFilterItemToValueClearer" + pad.ProductAttributeDefinitionID + @"').click(function () { $('#ProductFilterItemMinimum" + pad.ProductAttributeDefinitionID + @"').val($('#ProductFilterItemToValue" + pad.ProductAttributeDefinitionID + @"').attr('min')); $('#ProductFilterItemMaximum" + pad.ProductAttributeDefinitionID + @"').val($('#ProductFilterItemToValue" + pad.ProductAttributeDefinitionID + @"').attr('max')); $('#ProductFilterItemValue" + pad.ProductAttributeDefinitionID + @"').text(''); }); "
                            + @"$('#ProductFilterItemValue" + pad.ProductAttributeDefinitionID + @"').text('" + dMinimum + @"'); $('#ProductFilterItemValue" + pad.ProductAttributeDefinitionID + @"').append(' - " + dMaximum + @"'); });</script>";
                    }

                    else if (pad.ProductAttributeType == (int)Fenrotor.Business.Fenrotor.SolmeTec.Global.ProductAttributeType.Boolean)
                    {
                        // Distinct values are sorted false before true, so "No" comes before
                        // "Yes".
                        bool[] boolValues = productAttributeViews.Where(c => c.ProductAttributeDefinition.ProductAttributeDefinitionID == pad.ProductAttributeDefinitionID && c.ProductAttribute.BooleanValue.HasValue).Select(c => c.ProductAttribute.BooleanValue.Value).Distinct().OrderBy(c => c).ToArray();

                        for (int m = 0; m < boolValues.Length; m++)
                        {
                            string name = Localization.GetString(boolValues[m] ? "Yes.Text" : "No.Text");

                            ClientProductFilterItem clientProductFilterItem = clientProductFilter.Items.Where(f => f.ProductAttributeDefinitionID == pad.ProductAttributeDefinitionID).FirstOrDefault();
                            bool isChecked = false;
                            // The filter stores booleans as "True" or "False", the invariant bool
                            // text, so only values in exactly that form tick the box.
                            if (clientProductFilterItem != null) isChecked = clientProductFilterItem.Values.Exists(v => v == boolValues[m].ToString(CultureInfo.InvariantCulture));
                            // Every checkbox of a definition shares a name and class built from
                            // the definition ID. Its value is the string that filter values are
                            // compared against.
                            productFilterViewDataRow["Control"] += @"<input type=""checkbox"" name=""" + pad.ProductAttributeDefinitionID + @""" value=""" + boolValues[m].ToString(CultureInfo.InvariantCulture) + @""" " + (isChecked ? @"checked=""checked""" : "") + @" pada=""" + pad.ProductAttributeDefinitionID + @""" class=""ProductFilterItemCheckBox" + pad.ProductAttributeDefinitionID + @"""> " + name + @"<div class=""clear""></div>";
                        }
                    }

                    else if (pad.ProductAttributeType == (int)Fenrotor.Business.Fenrotor.SolmeTec.Global.ProductAttributeType.Selection)
                    {
                        // A SelectionValue can hold several option IDs separated by '|'. The
                        // pieces are trimmed, blanks dropped and duplicates skipped, leaving the
                        // option IDs actually used by these products and variants. For example,
                        // "12| 15" and "15" give 12 and 15.
                        IEnumerable<string> selections = productAttributeViews.Where(c => c.ProductAttributeDefinition.ProductAttributeDefinitionID == pad.ProductAttributeDefinitionID && string.IsNullOrEmpty(c.ProductAttribute.SelectionValue) == false).Select(c => c.ProductAttribute.SelectionValue).Distinct();

                        List<string> processedSelections = new List<string>();

                        foreach (string selection in selections)
                        {
                            string[] selArray = selection.Split('|');

                            for (int m = 0; m < selArray.Length; m++)
                            {
                                if (!string.IsNullOrEmpty(selArray[m]) && !processedSelections.Exists(v => v == selArray[m].Trim()))
                                {
                                    processedSelections.Add(selArray[m].Trim());
                                }
                            }
                        }

                        // The option list comes from the first view of this definition; all
                        // synthetic views share one list. Options are ordered by display order,
                        // then by localized text.
                        List<ProductAttributeDefinitionSelection> productAttributeDefinitionSelections = productAttributeViews.Where(c => c.ProductAttributeDefinition.ProductAttributeDefinitionID == pad.ProductAttributeDefinitionID).FirstOrDefault().ProductAttributeDefinitionSelections.OrderBy(c => c.DisplayOrder).ThenBy(c => ContentLocale.GetValue(c.Text)).ToList();

                        for (int m = 0; m < productAttributeDefinitionSelections.Count; m++)
                        {
                            // Only options used by at least one current product or variant are
                            // rendered, matched through the option ID's string form.
                            if (processedSelections.Exists(v => v == productAttributeDefinitionSelections[m].ProductAttributeDefinitionSelectionID.ToString()))
                            {
                                string name = ContentLocale.GetValue(productAttributeDefinitionSelections[m].Text);

                                ClientProductFilterItem clientProductFilterItem = clientProductFilter.Items.Where(f => f.ProductAttributeDefinitionID == pad.ProductAttributeDefinitionID).FirstOrDefault();
                                bool isChecked = false;
                                // An option is ticked when the active filter for this definition
                                // lists its ID string.
                                if (clientProductFilterItem != null) isChecked = clientProductFilterItem.Values.Exists(v => v == productAttributeDefinitionSelections[m].ProductAttributeDefinitionSelectionID.ToString());
                                productFilterViewDataRow["Control"] += @"<input type=""checkbox"" name=""" + pad.ProductAttributeDefinitionID + @""" value=""" + productAttributeDefinitionSelections[m].ProductAttributeDefinitionSelectionID + @""" " + (isChecked ? @"checked=""checked""" : "") + @" pada=""" + pad.ProductAttributeDefinitionID + @""" class=""ProductFilterItemCheckBox" + pad.ProductAttributeDefinitionID + @"""> " + name + @"<div class=""clear""></div>";
                            }
                        }
                    }

                    else
                    {
                        // Unsupported types add no row to the table.
                        continue;
                    }

                    productFilterViewDataTable.Rows.Add(productFilterViewDataRow);
                }

                // Binding happens before the rows are narrowed, so the controls are built from the
                // products the sender supplied, not the filtered result.
                this.FilterListView.DataSource = productFilterViewDataTable;
                this.FilterListView.DataBind();

                // Each active filter item narrows the sender's table in place, and a product
                // removed by one item stays removed. Items for different definitions therefore
                // combine with AND, while several values within one item combine with OR.
                foreach (ClientProductFilterItem cpfi in clientProductFilter.Items)
                {
                    // Products and variants that carry any view for the filtered definition. Price
                    // views are per product, so every listed product counts for -3.
                    var productIDsWithAnyAttributeInDefinition = productAttributeViews.Where(pav => pav.ProductAttributeDefinition.ProductAttributeDefinitionID == cpfi.ProductAttributeDefinitionID).Where(pav => pav.ProductAttribute.ProductID.HasValue).Select(pav => pav.ProductAttribute.ProductID.Value).Distinct().ToList();
                    var productVariantIDsWithAnyAttributeInDefinition = productAttributeViews.Where(pav => pav.ProductAttributeDefinition.ProductAttributeDefinitionID == cpfi.ProductAttributeDefinitionID).Where(pav => pav.ProductAttribute.ProductVariantID.HasValue).Select(pav => pav.ProductAttribute.ProductVariantID.Value).Distinct().ToList();

                    foreach (int productID in productIDs)
                    {
                        var productVariantIDs = productVariants.Where(pv => pv.ProductID == productID).Select(pv => pv.ProductVariantID).ToList();

                        // A product with neither a product-level view nor an available variant
                        // with a view for this definition cannot match and is removed. Otherwise
                        // its relevant views are gathered; because && binds tighter than ||, a
                        // view qualifies when it belongs to this product or to one of its
                        // variants.
                        if (productIDsWithAnyAttributeInDefinition.Contains(productID) == false && productVariantIDs.Intersect(productVariantIDsWithAnyAttributeInDefinition).Count() == 0)
                        {
                            // There is no Product or ProductVariant selection for this ProductAttributeDefinition
                            DataRow row = productFilterData.Select("ProductID = " + productID).FirstOrDefault();
                            if (row != null) productFilterData.Rows.Remove(row);
                        }

                        else
                        {
                            // Some Product or ProductVariant has a selection for this ProductAttributeDefinition
                            List<ProductAttributeView> productAttributeViewsForProduct = productAttributeViews.Where(pav => pav.ProductAttribute.ProductAttributeDefinitionID == cpfi.ProductAttributeDefinitionID).Where(pav => pav.ProductAttribute.ProductID.HasValue && pav.ProductAttribute.ProductID.Value == productID || pav.ProductAttribute.ProductVariantID.HasValue && productVariantIDs.Contains(pav.ProductAttribute.ProductVariantID.Value)).ToList();
                            // The definition's attribute type decides which comparison below
                            // applies.
                            ProductAttributeDefinition productAttributeDefinition = productAttributeDefinitions.Where(pad => pad.ProductAttributeDefinitionID == cpfi.ProductAttributeDefinitionID).FirstOrDefault();

                            if (productAttributeDefinition.ProductAttributeType == (int)Fenrotor.Business.Fenrotor.SolmeTec.Global.ProductAttributeType.Decimal)
                            {
                                // The product is kept when any of its own or its variants' values
                                // lies in the inclusive range. With filter "20|80", a variant
                                // priced 80 keeps the product, while one priced only 95 does not.
                                decimal minValue = cpfi.Values.Select(c => decimal.Parse(c, CultureInfo.InvariantCulture)).ToList().Min();
                                decimal maxValue = cpfi.Values.Select(c => decimal.Parse(c, CultureInfo.InvariantCulture)).ToList().Max();

                                if (productAttributeViewsForProduct.Where(pav => pav.ProductAttribute.DecimalValue.HasValue && pav.ProductAttribute.DecimalValue.Value >= minValue && pav.ProductAttribute.DecimalValue.Value <= maxValue).Count() == 0)
                                {
                                    DataRow row = productFilterData.Select("ProductID = " + productID).FirstOrDefault();
                                    if (row != null) productFilterData.Rows.Remove(row);
                                }
                            }

                            else if (productAttributeDefinition.ProductAttributeType == (int)Fenrotor.Business.Fenrotor.SolmeTec.Global.ProductAttributeType.Integer)
                            {

                                // Same inclusive range test as for decimals, applied to integer
                                // values.
                                int minValue = cpfi.Values.Select(c => int.Parse(c)).ToList().Min();
                                int maxValue = cpfi.Values.Select(c => int.Parse(c)).ToList().Max();

                                if (productAttributeViewsForProduct.Where(pav => pav.ProductAttribute.IntegerValue.HasValue && pav.ProductAttribute.IntegerValue.Value >= minValue && pav.ProductAttribute.IntegerValue.Value <= maxValue).Count() == 0)
                                {
                                    DataRow row = productFilterData.Select("ProductID = " + productID).FirstOrDefault();
                                    if (row != null) productFilterData.Rows.Remove(row);
                                }
                            }

                            else if (productAttributeDefinition.ProductAttributeType == (int)Fenrotor.Business.Fenrotor.SolmeTec.Global.ProductAttributeType.Boolean)
                            {
                                // The product is kept when the "True"/"False" text of any of its
                                // values is selected. Ticking both boxes keeps every product that
                                // has a boolean value here.
                                if (productAttributeViewsForProduct.Count(pav => pav.ProductAttribute.BooleanValue.HasValue && cpfi.Values.Contains(pav.ProductAttribute.BooleanValue.Value.ToString(CultureInfo.InvariantCulture))) == 0)
                                {
                                    DataRow row = productFilterData.Select("ProductID = " + productID).FirstOrDefault();
                                    if (row != null) productFilterData.Rows.Remove(row);
                                }
                            }

                            else if (productAttributeDefinition.ProductAttributeType == (int)Fenrotor.Business.Fenrotor.SolmeTec.Global.ProductAttributeType.Selection)
                            {
                                // Collects every option ID used by the product and its variants,
                                // splitting '|' lists as in rendering. The product stays if any of
                                // them is a selected value; for example, selecting -2000015 keeps
                                // products with a variant from manufacturer 15.
                                List<string> paSelectionIDs = new List<string>();
                                IEnumerable<string> pavs = productAttributeViewsForProduct.Where(pav => !string.IsNullOrEmpty(pav.ProductAttribute.SelectionValue)).Select(pav => pav.ProductAttribute.SelectionValue);

                                foreach (string selection in pavs)
                                {
                                    string[] selArray = selection.Split('|');

                                    for (int m = 0; m < selArray.Length; m++)
                                    {
                                        if (!string.IsNullOrEmpty(selArray[m]) && !paSelectionIDs.Contains(selArray[m].Trim()))
                                        {
                                            paSelectionIDs.Add(selArray[m].Trim());
                                        }
                                    }
                                }

                                if (cpfi.Values.Intersect(paSelectionIDs).Count() == 0)
                                {
                                    // DataTable.Select finds the row by ProductID. The null check
                                    // covers a row already removed by an earlier filter item.
                                    DataRow row = productFilterData.Select("ProductID = " + productID).FirstOrDefault();
                                    if (row != null) productFilterData.Rows.Remove(row);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parsed form of the query-string filter, one item per key, where each key is a definition
        /// ID.
        /// </summary>
        private class ClientProductFilter
        {
            private List<ClientProductFilterItem> items;

            public ClientProductFilter()
            {
                this.items = new List<ClientProductFilterItem>();
            }

            /// <summary>
            /// The string is read as URL-encoded form data: each key is a definition ID and its
            /// value a '|'-separated list. For example, "-3=20|80&amp;-2=-2000015" yields two
            /// items, with values 20, 80 and -2000015. HttpUtility.ParseQueryString decodes the
            /// string once, and each piece is URL-decoded again.
            /// </summary>
            public void ModifyClientProductFilter(string clientProductFilterXmlString)
			{
                if (string.IsNullOrEmpty(clientProductFilterXmlString)) return;

                var q = HttpUtility.ParseQueryString(clientProductFilterXmlString);
                ClientProductFilterItem cpfi;

                foreach (var key in q.Keys)
                {
                    // Entries without a key are skipped. A non-numeric key makes int.Parse throw
                    // FormatException, which ends the whole handler.
                    if (string.IsNullOrEmpty((string)key) == false)
                    {
                        cpfi = new ClientProductFilterItem();
                        cpfi.ProductAttributeDefinitionID = int.Parse((string)key);
                        string[] spl = ((string)q[(string)key]).Split('|');
                        foreach(string t in spl)
                        {
                            // Empty pieces are dropped, so "20||80" gives two values.
                            if (!string.IsNullOrEmpty(t))
                            {
                                cpfi.Values.Add(HttpUtility.UrlDecode(t));
                            }
                        }
                        this.items.Add(cpfi);
                    }
                }
			}

			/// <summary>
			/// The setter replaces the list wholesale; the handler only reads it.
			/// </summary>
			public List<ClientProductFilterItem> Items
			{
				get { return this.items; }
				set { this.items = value; }
			}
		}

        /// <summary>
        /// One filter entry. Its values stay strings and are compared as decimals, integers,
        /// "True"/"False" or option-ID strings, depending on the definition's type.
        /// </summary>
        private class ClientProductFilterItem
        {
            private List<string> values;

            public ClientProductFilterItem()
            {
				this.values = new List<string>();
            }

			public int ProductAttributeDefinitionID { get; set; }

			public List<string> Values
			{
				get { return this.values; }
                set { this.values = value; }
			}
		}
    }
}
