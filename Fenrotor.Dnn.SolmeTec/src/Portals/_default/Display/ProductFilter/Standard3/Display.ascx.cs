/*
 * Builds the faceted product filter panel for a product list and trims that list to match the
 * filter in the query string. The parent view raises a routed module message, and
 * OnRoutedModuleCommunication handles the one the product list sends; its value is a DataTable of
 * ProductID and Price rows. It loads the products' purchasable variants, adds built-in
 * distributor, manufacturer and price facets when configured, merges stored filterable attributes,
 * and renders one HTML block per facet into FilterListView. When the query string carries a
 * filter, it then deletes rows of that same DataTable that fail any filter item and caps the
 * survivors at the configured result count. ClientProductFilter parses the query value into one
 * item per attribute definition, and both the rendering and the row filtering read those items.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using DotNetNuke.Entities.Modules.Communications;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductFilter.Standard3
{
    public class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Holds the parsed query-string filter: one ClientProductFilterItem per integer key, in
        /// the order the keys appear.
        /// </summary>
        private class ClientProductFilter
        {
            #region Properties

            private List<ClientProductFilterItem> items;
            public List<ClientProductFilterItem> Items
            {
                get { return this.items; }
                set { this.items = value; }
            }

            #endregion

            #region Constructors

            public ClientProductFilter()
            {
                this.items = new List<ClientProductFilterItem>();
            }

            #endregion

            #region Methods

            /// <summary>
            /// Reads a query-string shaped value such as "5=a|b&amp;-3=10|50" into two items:
            /// definition 5 with values a and b, and definition -3 with 10 and 50. Null or empty
            /// input leaves Items empty. Each key must be an integer or int.Parse throws. A
            /// repeated key comes back from NameValueCollection as one comma-joined string, so it
            /// yields one item whose pieces keep the comma.
            /// </summary>
            public void Parse(string s)
            {
                if (string.IsNullOrEmpty(s))
                {
                    return;
                }

                System.Collections.Specialized.NameValueCollection nvp = HttpUtility.ParseQueryString(s);
                ClientProductFilterItem cpfi;
                foreach (string k in nvp.Keys)
                {
                    if (!string.IsNullOrEmpty(k))
                    {
                        cpfi = new ClientProductFilterItem();
                        cpfi.ProductAttributeDefinitionID = int.Parse(k);

                        // Values are split on '|' and empty pieces are dropped, so "10||50" gives
                        // two values. Each piece is URL-decoded once more after ParseQueryString's
                        // own decoding.
                        string[] vals = nvp[k].Split('|');
                        foreach (string v in vals)
                        {
                            if (!string.IsNullOrEmpty(v))
                            {
                                cpfi.Values.Add(HttpUtility.UrlDecode(v));
                            }
                        }

                        this.Items.Add(cpfi);
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// One filter criterion: the chosen values for a definition, plus the sets and the
        /// definition that OnRoutedModuleCommunication fills in just before row filtering.
        /// </summary>
        private class ClientProductFilterItem
        {
            #region Properties

            public int ProductAttributeDefinitionID { get; set; }

            private List<string> values;
            public List<string> Values
            {
                get { return this.values; }
                set { this.values = value; }
            }

            /// <summary>
            /// Products that carry any product-level attribute of this definition, whatever its
            /// value; it serves as a quick pre-check before values are compared.
            /// </summary>
            public HashSet<int> MatchingProductIDs { get; set; }

            /// <summary>
            /// Variants that carry any variant-level attribute of this definition. It is used the
            /// same way for products whose match comes from a variant.
            /// </summary>
            public HashSet<int> MatchingProductVariantIDs { get; set; }

            public ProductAttributeDefinition ProductAttributeDefinition { get; set; }

            #endregion

            #region Constructors

            public ClientProductFilterItem()
            {
                this.values = new List<string>();
            }

            #endregion
        }

        /// <summary>
        /// Accumulators filled by OnRoutedModuleCommunication: synthetic and stored attributes, the
        /// definitions to render, and the option selections. They start empty in the constructor
        /// and are not cleared between messages.
        /// </summary>
        private List<ProductAttribute> productAttributes;
        private List<ProductAttributeDefinition> productAttributeDefinitions;
        private List<ProductAttributeDefinitionSelection> productAttributeDefinitionSelections;

        protected System.Web.UI.WebControls.LinkButton ResetProductFilterLinkButton;
        protected System.Web.UI.WebControls.ListView FilterListView;
        protected DotNetNuke.Web.UI.WebControls.DnnSlider HiddenDnnSlider;

        public Display()
        {
            this.productAttributes = new List<ProductAttribute>();
            this.productAttributeDefinitions = new List<ProductAttributeDefinition>();
            this.productAttributeDefinitionSelections = new List<ProductAttributeDefinitionSelection>();
        }

        /// <summary>
        /// Subscribes to the routed message raised by the grandparent control, which must be a
        /// ViewSolmeTecProductFilter or the cast throws. It then points LocalResourceFile at this
        /// control's own file name. The name is appended when the control has no ID and replaces
        /// the ID text otherwise, so the Localization.GetString calls below look up this file's
        /// resources.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            ((ViewSolmeTecProductFilter)this.Parent.Parent).OnRoutedModuleCommunication += OnRoutedModuleCommunication;

            this.LocalResourceFile = this.ID == null ? this.LocalResourceFile + System.IO.Path.GetFileName(this.AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, System.IO.Path.GetFileName(this.AppRelativeVirtualPath));
        }

        /// <summary>
        /// On first load only, shows the reset link when the query string carries a filter value;
        /// postbacks skip this step.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.IsPostBack)
            {
                this.ResetProductFilterLinkButton.Visible = !string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ProductFilter]);
            }
        }

        public void OnRoutedModuleCommunication(object s, DotNetNuke.Entities.Modules.Communications.ModuleCommunicationEventArgs ev)
        {
            // Only the product list's message to this filter is handled. Its value must be a
            // DataTable with ProductID and Price columns.
            if (ev.Sender == Global.ModuleDefinitionNames.ProductList && ev.Target == ModuleDefinitionNames.ProductFilter)
            {
                // Parsed once here and reused for checkbox highlighting, slider start and end
                // values, and the row filtering at the end.
                ClientProductFilter cpff = new ClientProductFilter();
                cpff.Parse(Request.QueryString[Global.QueryStringKeys.ProductFilter]);

                List<int> productIDs = new List<int>();

                DataTable dt = (DataTable)ev.Value;
                // With no products, nothing is rendered and FilterListView is not bound.
                if (dt.Rows.Count == 0)
                {
                    return;
                }

                // The ProductID column must hold int values for the unboxing cast to succeed.
                foreach (DataRow dr in dt.Rows)
                {
                    productIDs.Add((int)dr["ProductID"]);
                }

                ProductVariantController pvc = new ProductVariantController();

                List<ProductVariant> productVariants;
                // The cached lookup is used unless the host turns caching off. The same switch
                // picks cached or direct calls for distributors, manufacturers and attributes
                // below.
                if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
                {
                    productVariants = pvc.GetCachedActivePublishedProductVariants(productIDs, PortalId);
                }
                else
                {
                    productVariants = pvc.GetActivePublishedProductVariants(productIDs).ToList();
                }

                // Variants that have an availability rule and that the current user, address and
                // portal cannot purchase are dropped. They then neither supply facet values nor
                // rescue a product during filtering. The loop runs backwards so a removal does not
                // skip the next element.
                for (int pi = productVariants.Count - 1; pi >= 0; pi--)
                {
                    ProductVariant p = productVariants[pi];

                    if (p.AvailabilityRule != null && !pvc.IsAvailableForPurchase(p, null, UserInfo, Request.UserHostAddress, PortalId))
                    {
                        productVariants.Remove(p);
                    }
                }

                // Distributors become a synthetic option facet with definition ID -1. Each
                // selection ID and attribute value is -1000000 minus the distributor ID, so
                // distributor 42 gives -1000042 in both places. That shared string is what the
                // option rendering and filtering match on.
                if (Configuration.ProductFilterDistributorFilterable)
                {
                    ProductAttributeDefinition pad = new ProductAttributeDefinition();
                    pad = new ProductAttributeDefinition();
                    pad.ProductAttributeDefinitionID = -1;
                    pad.DisplayOrder = Configuration.ProductFilterDistributorDisplayOrder;
                    pad.Filterable = true;
                    pad.HelpText = ContentLocale.SetValue(Localization.GetString("ProductFilterDistributorFilterable.HelpText", LocalResourceFile));
                    pad.Name = ContentLocale.SetValue(Localization.GetString("ProductFilterDistributorFilterable.Text", LocalResourceFile));
                    pad.PortalID = PortalId;
                    pad.ProductAttributeType = (int)ProductAttributeType.Option;
                    pad.Published = true;

                    this.productAttributeDefinitions.Add(pad);

                    List<global::Fenrotor.Business.Fenrotor.SolmeTec.Distributor> distributors;
                    if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
                    {
                        distributors = new DistributorController().GetCachedDistributors(PortalId);
                    }
                    else
                    {
                        distributors = new DistributorController().GetDistributors(PortalId).ToList();
                    }

                    // Creates one selection per distinct distributor among the remaining variants,
                    // named from the portal's distributor list.
                    foreach (int? distributorID in productVariants.Where(c => c.DistributorID.HasValue).Select(c => c.DistributorID).Distinct())
                    {
                        ProductAttributeDefinitionSelection pads = new ProductAttributeDefinitionSelection();
                        pads.ProductAttributeDefinitionSelectionID = -1000000 - distributorID.Value;
                        pads.ProductAttributeDefinitionID = pad.ProductAttributeDefinitionID;
                        pads.Text = distributors.Where(m => m.DistributorID == distributorID.Value).FirstOrDefault().Name?.ToString();

                        this.productAttributeDefinitionSelections.Add(pads);
                    }

                    // Each variant with a distributor gets a variant-level attribute, which lets
                    // the filter keep a product through any one of its variants.
                    foreach (ProductVariant p in productVariants)
                    {
                        if (p.DistributorID.HasValue)
                        {
                            ProductAttribute pa = new ProductAttribute();
                            pa.ProductAttributeDefinitionID = pad.ProductAttributeDefinitionID;
                            pa.ProductVariantID = p.ProductVariantID;
                            pa.SelectionValue = (-1000000 - p.DistributorID.Value).ToString();
                            this.productAttributes.Add(pa);
                        }
                    }
                }

                // Manufacturers follow the distributor pattern with definition ID -2 and an offset
                // of -2000000, so manufacturer 42 becomes -2000042. The different offsets keep the
                // two facets' selection IDs apart.
                if (Configuration.ProductFilterManufacturerFilterable)
                {
                    ProductAttributeDefinition pad = new ProductAttributeDefinition();
                    pad = new ProductAttributeDefinition();
                    pad.ProductAttributeDefinitionID = -2;
                    pad.DisplayOrder = Configuration.ProductFilterManufacturerDisplayOrder;
                    pad.Filterable = true;
                    pad.HelpText = ContentLocale.SetValue(Localization.GetString("ProductFilterManufacturerFilterable.HelpText", LocalResourceFile));
                    pad.Name = ContentLocale.SetValue(Localization.GetString("ProductFilterManufacturerFilterable.Text", LocalResourceFile));
                    pad.PortalID = PortalId;
                    pad.ProductAttributeType = (int)ProductAttributeType.Option;
                    pad.Published = true;

                    this.productAttributeDefinitions.Add(pad);

                    List<global::Fenrotor.Business.Fenrotor.SolmeTec.Manufacturer> manufacturers;
                    if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
                    {
                        manufacturers = new ManufacturerController().GetCachedManufacturers(PortalId);
                    }
                    else
                    {
                        manufacturers = new ManufacturerController().GetManufacturers(PortalId).ToList();
                    }

                    foreach (int? manufacturerID in productVariants.Where(c => c.ManufacturerID.HasValue).Select(c => c.ManufacturerID).Distinct())
                    {
                        ProductAttributeDefinitionSelection pads = new ProductAttributeDefinitionSelection();
                        pads.ProductAttributeDefinitionSelectionID = -2000000 - manufacturerID.Value;
                        pads.ProductAttributeDefinitionID = pad.ProductAttributeDefinitionID;
                        pads.Text = manufacturers.Where(m => m.ManufacturerID == manufacturerID.Value).FirstOrDefault().Name?.ToString();

                        this.productAttributeDefinitionSelections.Add(pads);
                    }

                    foreach (ProductVariant p in productVariants)
                    {
                        if (p.ManufacturerID.HasValue)
                        {
                            ProductAttribute pa = new ProductAttribute();
                            pa.ProductAttributeDefinitionID = pad.ProductAttributeDefinitionID;
                            pa.ProductVariantID = p.ProductVariantID;
                            pa.SelectionValue = (-2000000 - p.ManufacturerID.Value).ToString();
                            this.productAttributes.Add(pa);
                        }
                    }
                }

                // Price is a synthetic decimal facet with definition ID -3, rendered as a slider
                // whose step size comes from configuration.
                if (Configuration.ProductFilterPriceFilterable)
                {
                    ProductAttributeDefinition pad = new ProductAttributeDefinition();
                    pad = new ProductAttributeDefinition();
                    pad.ProductAttributeDefinitionID = -3;
                    pad.DisplayOrder = Configuration.ProductFilterPriceDisplayOrder;
                    pad.Filterable = true;
                    pad.HelpText = ContentLocale.SetValue(Localization.GetString("ProductFilterPriceFilterable.HelpText", LocalResourceFile));
                    pad.Name = ContentLocale.SetValue(Localization.GetString("ProductFilterPriceFilterable.Text", LocalResourceFile));
                    pad.PortalID = PortalId;
                    pad.ProductAttributeType = (int)ProductAttributeType.Decimal;
                    pad.Published = true;
                    pad.StepSize = Configuration.ProductFilterPriceStepSize;

                    this.productAttributeDefinitions.Add(pad);

                    // Price attributes are product-level and read straight from the incoming rows,
                    // so the Price column must hold decimal values.
                    foreach (DataRow pvr in dt.Rows)
                    {
                        ProductAttribute pa = new ProductAttribute();
                        pa.ProductAttributeDefinitionID = pad.ProductAttributeDefinitionID;
                        pa.ProductID = (int)pvr["ProductID"];
                        pa.DecimalValue = (decimal)pvr["Price"];

                        this.productAttributes.Add(pa);
                    }
                }

                // Stored filterable attributes are appended for both the products and the
                // remaining variants, so a product's facets include values set at either level.
                ProductAttributeController pac = new ProductAttributeController();
                if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
                {
                    this.productAttributes.AddRange(pac.GetCachedFilterableProductAttributesByProducts(PortalId, productIDs).Select(v => v.ProductAttribute));
                    this.productAttributes.AddRange(pac.GetCachedFilterableProductAttributesByProductVariants(PortalId, productVariants.Select(c => c.ProductVariantID).ToList()).Select(v => v.ProductAttribute));
                }
                else
                {
                    this.productAttributes.AddRange(pac.GetFilterableProductAttributesByProducts(productIDs).ToList().Select(v => v.ProductAttribute));
                    this.productAttributes.AddRange(pac.GetFilterableProductAttributesByProductVariants(productVariants.Select(c => c.ProductVariantID).ToList()).Select(v => v.ProductAttribute));
                }

                List<ProductAttributeDefinition> pads2 = productAttributeDefinitions;
                ProductAttributeDefinitionController padc = new ProductAttributeDefinitionController();
                int pi2 = PortalId;
                List<ProductAttribute> pa2 = productAttributes;
                // Grouping by definition ID after every attribute has been added lets each facet
                // below read its own attributes in one lookup.
                ILookup<int, ProductAttribute> pas = pa2.ToLookup(c => c.ProductAttributeDefinitionID);

                // Appends the definitions for every attribute definition ID present, including the
                // synthetic negative ones, to the list that already holds the synthetic
                // definitions.
                pads2.AddRange(padc.GetCachedProductAttributeDefinitions(pi2, productAttributes.Select(c => c.ProductAttributeDefinitionID).Distinct().ToList()));

                List<ProductAttributeDefinitionSelection> padss = productAttributeDefinitionSelections;
                ProductAttributeDefinitionSelectionController padssc = new ProductAttributeDefinitionSelectionController();
                int pi3 = PortalId;
                List<ProductAttributeDefinition> pads3 = productAttributeDefinitions;
                // Selections are loaded for all collected definition IDs and appended after the
                // synthetic distributor and manufacturer selections.
                padss.AddRange(padssc.GetCachedProductAttributeDefinitionSelections(pi3, pads3.Select(c => c.ProductAttributeDefinitionID).ToList()));

                // Registers the client scripts and the global variables they read: the product
                // list control key and the query-string keys for the filter, the search value and
                // the page number.
                Page.ClientScript.RegisterClientScriptInclude("jquery-unparam", ResolveUrl("~/Resources/Shared/Scripts/jquery/jquery.unparam.min.js"));
                Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "ProductResultsControlID", "var ProductResultsControlID = \"" + ResolveUrl(Global.SeoControlKeys.ProductList) + "\";", true);
                Page.ClientScript.RegisterClientScriptInclude("Filter", ResolveUrl("~/DesktopModules/Fenrotor/SolmeTec/Portals/_default/Display/ProductFilter/Standard3/Display.js"));
                Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "QueryStringFilterKey", "var QueryStringFilterKey = \"" + Global.QueryStringKeys.ProductFilter + "\"; var QueryStringSearchCpnKey = \"" + Global.QueryStringKeys.SearchCpn + "\"; var QueryStringPageNumberKey = \"" + Global.QueryStringKeys.PageViewNumber + "\";", true);

                // Holds one row per facet to render, with its localized name, help text and
                // prepared HTML.
                DataTable dt2 = new DataTable();
                dt2.Columns.Add("ProductAttributeDefinitionID", typeof(int));
                dt2.Columns.Add("ProductAttributeDefinitionName");
                dt2.Columns.Add("ProductAttributeDefinitionHelpText");
                dt2.Columns.Add("HtmlContent");

                // Facets appear by DisplayOrder, then by localized name when orders tie. Facets of
                // other types, and numeric facets with a single value, get no row.
                foreach (ProductAttributeDefinition pad in productAttributeDefinitions.OrderBy(c => c.DisplayOrder).ThenBy(c => ContentLocale.GetValue(c.Name)))
                {
                    DataRow dr = dt2.NewRow();
                    dr["ProductAttributeDefinitionID"] = pad.ProductAttributeDefinitionID;
                    dr["ProductAttributeDefinitionName"] = ContentLocale.GetValue(pad.Name);
                    dr["ProductAttributeDefinitionHelpText"] = ContentLocale.GetValue(pad.HelpText);

                    IEnumerable<ProductAttribute> pas2;
                    pas2 = pas[pad.ProductAttributeDefinitionID];

                    // Numeric facets become a range slider. Decimal bounds are widened to whole
                    // numbers, so prices 9.5 and 120.2 give min 9 and max 121.
                    if (pad.ProductAttributeType == (int)ProductAttributeType.Decimal || pad.ProductAttributeType == (int)ProductAttributeType.Integer)
                    {
                        int min, max;
                        if (pad.ProductAttributeType == (int)ProductAttributeType.Decimal)
                        {
                            IEnumerable<ProductAttribute> pass = pas2.Where(c => c.DecimalValue.HasValue);

                            min = (int)System.Math.Floor(pass.Min(c => c.DecimalValue.Value));

                            IEnumerable<ProductAttribute> pass2 = pas2.Where(c => c.DecimalValue.HasValue);

                            max = (int)System.Math.Ceiling(pass2.Max(c => c.DecimalValue.Value));
                        }
                        else
                        {
                            IEnumerable<ProductAttribute> pass = pas2.Where(c => c.IntegerValue.HasValue);

                            min = pass.Min(c => c.IntegerValue.Value);

                            IEnumerable<ProductAttribute> pass2 = pas2.Where(c => c.IntegerValue.HasValue);

                            max = pass2.Max(c => c.IntegerValue.Value);
                        }

                        // A range with only one value has nothing to slide, so the facet is left
                        // out.
                        if (min == max)
                        {
                            continue;
                        }

                        decimal startVal = min;
                        decimal endVal = max;

                        // Without a query value the slider spans the full range. With one, start
                        // and end are the smallest and largest of the given values, parsed with
                        // the invariant culture, so "-3=10|50" starts at 10 and ends at 50.
                        var item = cpff.Items.Where(f => f.ProductAttributeDefinitionID == pad.ProductAttributeDefinitionID).FirstOrDefault();
                        if (item != null)
                        {
                            startVal = item.Values.Select(v => decimal.Parse(v, CultureInfo.InvariantCulture)).Min();
                            endVal = item.Values.Select(v => decimal.Parse(v, CultureInfo.InvariantCulture)).Max();
                        }

                        // All numbers are written with the invariant culture, so the client script
                        // sees a dot decimal separator whatever the page culture.
                        dr["HtmlContent"] = @"<div class=""ProductFilterControlField"">
	<div class=""ProductFilterControlFieldWrapper"">
		<span id=""ProductAttributeDefinitionValueSpan_" + pad.ProductAttributeDefinitionID + @""" data-productattributedefinitionid=""" + pad.ProductAttributeDefinitionID + @""" data-productattributedefinitionvaluemin=""" + min.ToString(CultureInfo.InvariantCulture) + @""" data-productattributedefinitionvaluemax=""" + max.ToString(CultureInfo.InvariantCulture) + @""" data-productattributedefinitionvaluestart=""" + startVal.ToString(CultureInfo.InvariantCulture) + @""" data-productattributedefinitionvalueend=""" + endVal.ToString(CultureInfo.InvariantCulture) + @""" data-productattributedefinitionvaluestepsize=""" + pad.StepSize.ToString(CultureInfo.InvariantCulture) + @"""></span>
		<input type=""hidden"" id=""DnnSilderHiddenField_" + pad.ProductAttributeDefinitionID + @"_ClientState"" name=""DnnSilderHiddenField_" + pad.ProductAttributeDefinitionID + @"_ClientState"" />
		<div id=""DnnSilderHiddenField_" + pad.ProductAttributeDefinitionID + @""" class=""SliderControl"" data-sliderproductattributedefinitionid=""" + pad.ProductAttributeDefinitionID + @""" data-sliderstart=""" + startVal.ToString(CultureInfo.InvariantCulture) + @""" data-sliderend=""" + endVal.ToString(CultureInfo.InvariantCulture) + @""" data-slidermin=""" + min.ToString(CultureInfo.InvariantCulture) + @""" data-slidermax=""" + max.ToString(CultureInfo.InvariantCulture) + @"""></div>
	</div>
</div>";
                    }
                    else if (pad.ProductAttributeType == (int)ProductAttributeType.Boolean)
                    {
                        // Boolean facets list each distinct value present, false before true, as a
                        // checkbox labelled from the shared True/False resources.
                        var attr = pas2.Where(c => c.BooleanValue.HasValue).Select(c => c.BooleanValue.Value).Distinct().OrderBy(c => c);

                        var item = cpff.Items.Where(f => f.ProductAttributeDefinitionID == pad.ProductAttributeDefinitionID).FirstOrDefault();
                        bool hlshow = false;

                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        foreach (bool val in attr)
                        {
                            var local = Localization.GetString(val ? "True.Text" : "False.Text");

                            // A value is highlighted when the query holds its invariant text,
                            // "True" or "False", for this definition.
                            hlshow = item != null && item.Values.Exists(v => v == val.ToString(CultureInfo.InvariantCulture));
                            sb.Append(@"<div class=""ProductFilterControlField"">
	<div class=""ProductFilterControlFieldWrapper""><input type=""checkbox"" value=""" + val.ToString(CultureInfo.InvariantCulture) + @""" data-productattributedefinitionid=""" + pad.ProductAttributeDefinitionID + @""" id=""ProductAttributeDefinitionValueCheckBox_" + pad.ProductAttributeDefinitionID + @""" name=""ProductAttributeDefinitionValueCheckBox_" + pad.ProductAttributeDefinitionID + @""" class=""ProductAttributeDefinitionValueCheckBox " + (hlshow ? "HighlightProductFilterControlField" : "") + @"""/><label for=""ProductAttributeDefinitionValueCheckBox_" + pad.ProductAttributeDefinitionID + @""">" + local + @"</label></div>
</div>");
                        }

                        sb.Append("");
                        dr["HtmlContent"] = sb.ToString();
                    }
                    else if (pad.ProductAttributeType == (int)ProductAttributeType.Option)
                    {
                        // Stored selection values can hold several IDs separated by '|'. They are
                        // split, trimmed and de-duplicated, so "12| 15" and "15" give 12 and 15.
                        var attr = pas2.Where(c => !string.IsNullOrEmpty(c.SelectionValue)).Select(c => c.SelectionValue).Distinct();

                        var vals = new List<string>();
                        foreach (var val in attr)
                        {
                            foreach (string v in val.Split('|'))
                            {
                                if (!string.IsNullOrEmpty(v) && !vals.Exists(v2 => v2 == v.Trim()))
                                {
                                    vals.Add(v.Trim());
                                }
                            }
                        }

                        // Only selections whose ID text appears among the collected values get a
                        // checkbox, ordered by DisplayOrder then localized text. Defined but
                        // unused selections stay hidden.
                        var padsss = productAttributeDefinitionSelections.Where(pads => pads.ProductAttributeDefinitionID == pad.ProductAttributeDefinitionID).OrderBy(c => c.DisplayOrder).ThenBy(c => ContentLocale.GetValue(c.Text)).ToList();

                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        foreach (ProductAttributeDefinitionSelection pads in padsss.Where(c => vals.Exists(v => v == c.ProductAttributeDefinitionSelectionID.ToString())))
                        {
                            var psvl = ContentLocale.GetValue(pads.Text);

                            // A checkbox is highlighted when the query lists its selection ID
                            // under this definition.
                            var item = cpff.Items.Where(f => f.ProductAttributeDefinitionID == pad.ProductAttributeDefinitionID).FirstOrDefault();
                            bool hlshow = false;
                            if (item != null)
                            {
                                hlshow = item.Values.Exists(v => v == pads.ProductAttributeDefinitionSelectionID.ToString());
                            }

                            sb.Append(@"<div class=""ProductFilterControlField"">
	<div class=""ProductFilterControlFieldWrapper""><input type=""checkbox"" value=""" + pads.ProductAttributeDefinitionSelectionID + @""" data-productattributedefinitionid=""" + pad.ProductAttributeDefinitionID + @""" id=""ProductAttributeDefinitionValueCheckBox_" + pad.ProductAttributeDefinitionID + @""" name=""ProductAttributeDefinitionValueCheckBox_" + pad.ProductAttributeDefinitionID + @""" class=""ProductAttributeDefinitionValueCheckBox " + (hlshow ? "HighlightProductFilterControlField" : "") + @"""/><label for=""ProductAttributeDefinitionValueCheckBox_" + pad.ProductAttributeDefinitionID + @""">" + psvl + @"</label></div>
</div>");
                        }

                        sb.Append("");
                        dr["HtmlContent"] = sb.ToString();
                    }
                    else
                    {
                        // Other attribute types have no control and get no row.
                        continue;
                    }

                    dt2.Rows.Add(dr);
                }

                // Binding happens before filtering, so the facets show every value of the
                // unfiltered product set.
                this.FilterListView.DataSource = dt2;
                this.FilterListView.DataBind();

                // Row filtering runs only when the query carries at least one filter item. Rows
                // are deleted from the DataTable that arrived in the message, so the sender sees
                // the reduced set through the same object.
                if (cpff.Items.Count > 0)
                {
                    // Maps each product to its purchasable variant IDs. A product whose variants
                    // were all dropped gets an empty set.
                    var mpvs = productVariants.ToLookup(c => c.ProductID, c => c.ProductVariantID);

                    #region Filter

                    foreach (ClientProductFilterItem cpffi in cpff.Items)
                    {
                        cpffi.MatchingProductIDs = new HashSet<int>(productAttributes.Where(pa => pa.ProductAttributeDefinitionID == cpffi.ProductAttributeDefinitionID && pa.ProductID.HasValue).Select(pa => pa.ProductID.Value).Distinct().ToList());

                        cpffi.MatchingProductVariantIDs = new HashSet<int>(productAttributes.Where(pa => pa.ProductAttributeDefinitionID == cpffi.ProductAttributeDefinitionID && pa.ProductVariantID.HasValue).Select(pa => pa.ProductVariantID.Value).Distinct().ToList());

                        // The definition's type decides which value comparison below applies to
                        // this item.
                        cpffi.ProductAttributeDefinition = productAttributeDefinitions.Where(pad => pad.ProductAttributeDefinitionID == cpffi.ProductAttributeDefinitionID).FirstOrDefault();
                    }

                    // Indexes attributes by product and by variant, so each row's attributes are
                    // fetched without rescanning the whole list.
                    var hsrc = productAttributes.Where(pa => pa.ProductID.HasValue).ToLookup(pa => pa.ProductID.Value);

                    var half = productAttributes.Where(pa => pa.ProductVariantID.HasValue).ToLookup(pa => pa.ProductVariantID.Value);

                    // Counts the rows that passed every filter item, for the result cap below.
                    int maxc = 0;

                    // Committing first leaves every row Unchanged, so Delete only marks a row
                    // Deleted and it stays at its index while the loop runs. A row still in the
                    // Added state would be removed at once and shift the later indices.
                    dt.AcceptChanges();

                    for (int v1 = 0; v1 < dt.Rows.Count; v1++)
                    {
                        DataRow dr = dt.Rows[v1];

                        int pid = (int)dr["ProductID"];

                        HashSet<int> pvs = new HashSet<int>(mpvs[pid]);

                        // A row survives only if it passes every item. The first failing item
                        // deletes the row and stops the inner loop.
                        for (int v2 = 0; v2 < cpff.Items.Count; v2++)
                        {
                            var ci = cpff.Items[v2];

                            // The first check fails when neither the product nor any of its
                            // purchasable variants has any attribute of this definition.
                            if (!ci.MatchingProductIDs.Contains(pid) && ci.MatchingProductVariantIDs.Intersect(pvs).Count() == 0)
                            {
                                dr.Delete();

                                break;
                            }

                            // Collects this definition's attributes from the product itself and
                            // from each purchasable variant. A lookup returns an empty sequence
                            // for a missing key.
                            List<ProductAttribute> atts = hsrc[pid].ToList();
                            atts = atts.Where(c => c.ProductAttributeDefinitionID == ci.ProductAttributeDefinitionID).ToList();

                            foreach (int pvid in pvs)
                            {
                                var aa = half[pvid];
                                if (aa != null)
                                {
                                    atts.AddRange(aa.Where(c => c.ProductAttributeDefinitionID == ci.ProductAttributeDefinitionID));
                                }
                            }

                            // Decimal items keep the row when any attribute lies between the
                            // smallest and largest query value, inclusive. With "-3=10|50", a
                            // price of 25 keeps the row and 60 deletes it. A null value compares
                            // false and never matches.
                            if (ci.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Decimal)
                            {
                                decimal minValue = ci.Values.Select(c => decimal.Parse(c, CultureInfo.InvariantCulture)).ToList().Min();
                                decimal maxValue = ci.Values.Select(c => decimal.Parse(c, CultureInfo.InvariantCulture)).ToList().Max();

                                if (atts.Where(c => c.DecimalValue >= minValue && c.DecimalValue <= maxValue).Count() == 0)
                                {
                                    dr.Delete();

                                    break;
                                }
                            }
                            else if (ci.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Integer)
                            {
                                // Integer values are parsed with the current culture, unlike the
                                // decimal branch.
                                int minValue = ci.Values.Select(c => int.Parse(c)).ToList().Min();
                                int maxValue = ci.Values.Select(c => int.Parse(c)).ToList().Max();

                                if (atts.Where(c => c.IntegerValue >= minValue && c.IntegerValue <= maxValue).Count() == 0)
                                {
                                    dr.Delete();

                                    break;
                                }
                            }
                            else if (ci.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Boolean)
                            {
                                // Boolean items match on the invariant "True" or "False" text of
                                // any attribute value.
                                if (atts.Where(c => c.BooleanValue != null && ci.Values.Contains(c.BooleanValue.Value.ToString(CultureInfo.InvariantCulture))).Count() == 0)
                                {
                                    dr.Delete();

                                    break;
                                }
                            }
                            else if (ci.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Option)
                            {
                                // Option items split each selection value on '|' and keep the row
                                // when any trimmed piece equals a query value, so a stored "12|
                                // 15" matches a query "15".
                                List<string> vals = new List<string>();
                                foreach (string selectionValue in atts.Where(c => !string.IsNullOrEmpty(c.SelectionValue)).Select(c => c.SelectionValue))
                                {
                                    foreach (string v in selectionValue.Split('|'))
                                    {
                                        if (!string.IsNullOrEmpty(v) && !vals.Contains(v.Trim()))
                                        {
                                            vals.Add(v.Trim());
                                        }
                                    }
                                }

                                if (!ci.Values.Intersect(vals).Any())
                                {
                                    dr.Delete();

                                    break;
                                }
                            }

                            // Reaching the last item without a break means the row passed all
                            // items.
                            if (v2 == cpff.Items.Count - 1)
                            {
                                maxc += 1;
                            }
                        }

                        // Once the count reaches ProductListResultsMax, every later row is deleted
                        // without being checked. With a cap of 2, if rows one and three pass, rows
                        // four onward are dropped. The check runs after each row, whether it was
                        // deleted or not.
                        if (maxc >= Configuration.ProductListResultsMax)
                        {
                            for (v1++; v1 < dt.Rows.Count; v1++)
                            {
                                dt.Rows[v1].Delete();
                            }

                            break;
                        }
                    }

                    // Removes the rows marked Deleted, leaving only the matching products up to
                    // the cap.
                    dt.AcceptChanges();

                    #endregion
                }
            }
        }
    }
}
