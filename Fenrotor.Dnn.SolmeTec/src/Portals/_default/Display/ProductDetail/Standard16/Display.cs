/*
 * Fills the product detail page for one product variant: content tabs, an attribute table, seller
 * and SKU, reviews, quantity limits, component part prices and the price, sale, MSRP, savings and
 * rewards-point panels. BindProductDetail does this in a fixed order, with variant-level values
 * winning over product-level ones wherever both exist. The nested PartPriceCalculator instance is
 * shared state: it holds the page, the collected dynamic-form XML and the parsed quantity, and it
 * is handed to the selection matchers and the tax estimator. Pricing runs only after the dynamic
 * form answers and the quantity are in place, so every later price read sees the result of
 * CalculateProduct.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard16 {
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using Fenrotor.Data.Dnn;
    using Fenrotor.Dnn.SolmeTec.Models;
    using Fenrotor.Web.UI.DynamicControls;
    using Fenrotor.Xml.Linq;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Xml.Linq;
    using Telerik.Web.UI;
    using DotNetNuke.Common;
    using DotNetNuke.Entities.Tabs;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.UI.Utilities;
    using DotNetNuke.Web.UI.WebControls;
    
    public partial class Display : StorefrontPortalModuleBase {
        
        /// <summary>
        /// Binds every display control from the product, its selected variant and the component
        /// models. productComponentModels is read for extra parts and is also changed: its part
        /// models get their SellingPriceLabel set before the list is bound. The method must run
        /// after the quantity box and dynamic form controls hold their posted values, since both
        /// feed the price calculation.
        /// </summary>
        private void BindProductDetail(Product product, ProductVariant productVariant, List<ProductComponentModel> productComponentModels) {
            // One shared context object: its owner, xDoc and quantity fields are filled further
            // down and read by the per-part callbacks, so its fields must be set before those
            // callbacks run.
            Display.PartPriceCalculator context = new Display.PartPriceCalculator();
            context.owner = this;
            this.ProductNameLabel.Text = ContentLocale.GetValue(product.Name);
            // Variant summary wins when it is non-empty after localisation, else the product
            // summary is used. HtmlDecode turns stored encoded markup back into HTML so the
            // literal renders it.
            this.ProductSummaryLiteral.Text = (((string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Summary)) == false)) ? Server.HtmlDecode(ContentLocale.GetValue(productVariant.Summary)) : Server.HtmlDecode(ContentLocale.GetValue(product.Summary)));
            // Each tab caption uses the variant's name, then the product's; if both are empty the
            // label keeps whatever text it already had.
            if ((string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.OverviewName)) == false)) {
                this.OverviewDetailsViewTabLabel.Text = ContentLocale.GetValue(productVariant.OverviewName);
            }
            else {
                if ((string.IsNullOrEmpty(ContentLocale.GetValue(product.OverviewName)) == false)) {
                    this.OverviewDetailsViewTabLabel.Text = ContentLocale.GetValue(product.OverviewName);
                }
            }
            if ((string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.SpecificationsName)) == false)) {
                this.SpecificationsDetailsViewTabLabel.Text = ContentLocale.GetValue(productVariant.SpecificationsName);
            }
            else {
                if ((string.IsNullOrEmpty(ContentLocale.GetValue(product.SpecificationsName)) == false)) {
                    this.SpecificationsDetailsViewTabLabel.Text = ContentLocale.GetValue(product.SpecificationsName);
                }
            }
            if ((string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.TermsName)) == false)) {
                this.TermsDetailsViewTabLabel.Text = ContentLocale.GetValue(productVariant.TermsName);
            }
            else {
                if ((string.IsNullOrEmpty(ContentLocale.GetValue(product.TermsName)) == false)) {
                    this.TermsDetailsViewTabLabel.Text = ContentLocale.GetValue(product.TermsName);
                }
            }
            if ((string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.FAQName)) == false)) {
                this.FAQDetailsViewTabLabel.Text = ContentLocale.GetValue(productVariant.FAQName);
            }
            else {
                if ((string.IsNullOrEmpty(ContentLocale.GetValue(product.FAQName)) == false)) {
                    this.FAQDetailsViewTabLabel.Text = ContentLocale.GetValue(product.FAQName);
                }
            }
            if ((string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.BuyingGuideName)) == false)) {
                this.BuyingGuideDetailsViewTabLabel.Text = ContentLocale.GetValue(productVariant.BuyingGuideName);
            }
            else {
                if ((string.IsNullOrEmpty(ContentLocale.GetValue(product.BuyingGuideName)) == false)) {
                    this.BuyingGuideDetailsViewTabLabel.Text = ContentLocale.GetValue(product.BuyingGuideName);
                }
            }
            // A content tab is shown when either the variant or the product has text for it, and
            // its tab list item mirrors the panel. The literal then takes the variant text first,
            // using the product text as fallback, in the same order as the summary above.
            this.OverviewDetailsViewPanel.Visible = ((string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Overview)) == false) 
                        || (string.IsNullOrEmpty(ContentLocale.GetValue(product.Overview)) == false));
            this.OverviewTabListItem.Visible = this.OverviewDetailsViewPanel.Visible;
            this.OverviewLiteral.Text = (((string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Overview)) == false)) ? Server.HtmlDecode(ContentLocale.GetValue(productVariant.Overview)) : Server.HtmlDecode(ContentLocale.GetValue(product.Overview)));
            this.SpecificationsDetailsViewPanel.Visible = ((string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Specifications)) == false) 
                        || (string.IsNullOrEmpty(ContentLocale.GetValue(product.Specifications)) == false));
            this.SpecificationsTabListItem.Visible = this.SpecificationsDetailsViewPanel.Visible;
            this.SpecificationsLiteral.Text = (((string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Specifications)) == false)) ? Server.HtmlDecode(ContentLocale.GetValue(productVariant.Specifications)) : Server.HtmlDecode(ContentLocale.GetValue(product.Specifications)));
            this.TermsDetailsViewPanel.Visible = ((string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Terms)) == false) 
                        || (string.IsNullOrEmpty(ContentLocale.GetValue(product.Terms)) == false));
            this.TermsTabListItem.Visible = this.TermsDetailsViewPanel.Visible;
            this.TermsLiteral.Text = (((string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Terms)) == false)) ? Server.HtmlDecode(ContentLocale.GetValue(productVariant.Terms)) : Server.HtmlDecode(ContentLocale.GetValue(product.Terms)));
            this.FAQDetailsViewPanel.Visible = ((string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.FAQ)) == false) 
                        || (string.IsNullOrEmpty(ContentLocale.GetValue(product.FAQ)) == false));
            this.FAQTabListItem.Visible = this.FAQDetailsViewPanel.Visible;
            this.FAQLiteral.Text = (((string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.FAQ)) == false)) ? Server.HtmlDecode(ContentLocale.GetValue(productVariant.FAQ)) : Server.HtmlDecode(ContentLocale.GetValue(product.FAQ)));
            this.BuyingGuideDetailsViewPanel.Visible = ((string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.BuyingGuide)) == false) 
                        || (string.IsNullOrEmpty(ContentLocale.GetValue(product.BuyingGuide)) == false));
            this.BuyingGuideTabListItem.Visible = this.BuyingGuideDetailsViewPanel.Visible;
            this.BuyingGuideLiteral.Text = (((string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.BuyingGuide)) == false)) ? Server.HtmlDecode(ContentLocale.GetValue(productVariant.BuyingGuide)) : Server.HtmlDecode(ContentLocale.GetValue(product.BuyingGuide)));
            // Builds an in-memory table of seven columns for the attribute list. Only the third
            // and sixth columns are typed as int; the rest hold strings.
            DataTable attributeTable = new DataTable();
            attributeTable.Columns.Add(HiddenStrings.StringTable.GetString(601652));
            attributeTable.Columns.Add(HiddenStrings.StringTable.GetString(601718));
            attributeTable.Columns.Add(HiddenStrings.StringTable.GetString(601790), typeof(int));
            attributeTable.Columns.Add(HiddenStrings.StringTable.GetString(601872));
            attributeTable.Columns.Add(HiddenStrings.StringTable.GetString(601970));
            attributeTable.Columns.Add(HiddenStrings.StringTable.GetString(602076), typeof(int));
            attributeTable.Columns.Add(HiddenStrings.StringTable.GetString(602190));
            ProductAttributeController productAttributeController;
            productAttributeController = new ProductAttributeController();
            // Variant attributes are used on their own when any exist. Product-level attributes
            // are loaded only when the variant has none, so the two sets are never merged.
            List<ProductAttributeView> productAttributeViews = productAttributeController.GetProductAttributeViewsByProductVariant(productVariant.ProductVariantID).ToList();
            if ((productAttributeViews.Count == 0)) {
                productAttributeViews = productAttributeController.GetProductAttributeViewsByProduct(product.ProductID).ToList();
            }
            ProductAttributeDefinitionSelectionController selectionController = new ProductAttributeDefinitionSelectionController();
            // All selection definitions for the attributes are fetched in one batch call, with
            // duplicate definition IDs removed by Distinct, instead of one query per attribute.
            IEnumerable<ProductAttributeView> selectionAttributeViews = productAttributeViews.Where(IsSelectionAttributeView);
            List<ProductAttributeDefinitionSelection> selections = selectionController.GetProductAttributeDefinitionSelections(selectionAttributeViews.Select(GetProductAttributeDefinitionID).Distinct().ToList()).ToList();
            ProductAttributeDefinitionSelection selection;
            string lastGroupName;
            foreach (ProductAttributeView productAttributeView in productAttributeViews) {
                DataRow row = attributeTable.NewRow();
                // Attributes without a group get an empty group name and an order value of -1000.
                // If the sort below includes that column, this puts ungrouped rows ahead of any
                // group whose display order is greater.
                if ((productAttributeView.ProductAttributeGroup != null)) {
                    row[HiddenStrings.StringTable.GetString(602260)] = ContentLocale.GetValue(productAttributeView.ProductAttributeGroup.Name);
                    row[HiddenStrings.StringTable.GetString(602326)] = productAttributeView.ProductAttributeGroup.DisplayOrder;
                }
                else {
                    row[HiddenStrings.StringTable.GetString(602408)] = "";
                    row[HiddenStrings.StringTable.GetString(602474)] = -1000;
                }
                // The definition name is followed by a localised suffix read from this module's
                // resource file.
                row[HiddenStrings.StringTable.GetString(602556)] = (ContentLocale.GetValue(productAttributeView.ProductAttributeDefinition.Name) + Localization.GetString(HiddenStrings.StringTable.GetString(602654), this.LocalResourceFile));
                row[HiddenStrings.StringTable.GetString(602714)] = ContentLocale.GetValue(productAttributeView.ProductAttributeDefinition.HelpText);
                row[HiddenStrings.StringTable.GetString(602820)] = productAttributeView.ProductAttributeDefinition.DisplayOrder;
                // The value column starts as an empty string. Types with no value, or with a null
                // value, therefore still carry text in the bound row.
                row[HiddenStrings.StringTable.GetString(602934)] = "";
                // The value format depends on the attribute type code. Code 1 gives a localised
                // yes/no-style string, 3 a formatted decimal, 2 an integer, 5 a list of selection
                // texts and 4 a localised string. Any other code leaves the value empty.
                if ((productAttributeView.ProductAttributeDefinition.ProductAttributeType == 1)) {
                    if (productAttributeView.ProductAttribute.BooleanValue.HasValue) {
                        if (productAttributeView.ProductAttribute.BooleanValue.Value) {
                            row[HiddenStrings.StringTable.GetString(603004)] = Localization.GetString(HiddenStrings.StringTable.GetString(603074));
                        }
                        else {
                            row[HiddenStrings.StringTable.GetString(603084)] = Localization.GetString(HiddenStrings.StringTable.GetString(603154));
                        }
                    }
                }
                else {
                    if ((productAttributeView.ProductAttributeDefinition.ProductAttributeType == 3)) {
                        if (productAttributeView.ProductAttribute.DecimalValue.HasValue) {
                            row[HiddenStrings.StringTable.GetString(603162)] = productAttributeView.ProductAttribute.DecimalValue.Value.ToString(HiddenStrings.StringTable.GetString(603232));
                        }
                    }
                    else {
                        if ((productAttributeView.ProductAttributeDefinition.ProductAttributeType == 2)) {
                            if (productAttributeView.ProductAttribute.IntegerValue.HasValue) {
                                row[HiddenStrings.StringTable.GetString(603244)] = productAttributeView.ProductAttribute.IntegerValue.Value.ToString();
                            }
                        }
                        else {
                            if ((productAttributeView.ProductAttributeDefinition.ProductAttributeType == 5)) {
                                if (!string.IsNullOrEmpty(productAttributeView.ProductAttribute.SelectionValue)) {
                                    // Selection values are pipe-separated tokens. For example
                                    // "|a||b|" splits into five tokens, the three empty ones are
                                    // skipped, and only "a" and "b" are looked up.
                                    string[] tokens = productAttributeView.ProductAttribute.SelectionValue.Split('|');
                                    // The row value is built up in three steps: it starts with a
                                    // prefix here, each matched selection adds an HTML-encoded,
                                    // wrapped text, and a closing suffix is added after the loop.
                                    row[HiddenStrings.StringTable.GetString(603314)] = HiddenStrings.StringTable.GetString(603384);
                                    for (int index = 0; (index < tokens.Length); index = (index + 1)) {
                                        // A fresh matcher is made for each token so that the
                                        // predicate tests that token alone. Each matcher shares
                                        // the same calculator context.
                                        Display.AttributeSelectionMatcher match = new Display.AttributeSelectionMatcher();
                                        match.calculator = context;
                                        match.token = tokens[index];
                                        if ((match.token != "")) {
                                            // Only the first matching selection is used. A token
                                            // that matches nothing adds nothing to the output.
                                            selection = selections.Where(match.IsTokenSelection).FirstOrDefault();
                                            if ((selection != null)) {
                                                row[HiddenStrings.StringTable.GetString(603396)] = string.Concat(row[HiddenStrings.StringTable.GetString(603466)], HiddenStrings.StringTable.GetString(603536), HttpUtility.HtmlEncode(ContentLocale.GetValue(selection.Text)), HiddenStrings.StringTable.GetString(603548));
                                            }
                                        }
                                    }
                                    row[HiddenStrings.StringTable.GetString(603562)] = (row[HiddenStrings.StringTable.GetString(603632)] + HiddenStrings.StringTable.GetString(603702));
                                }
                            }
                            else {
                                if (((productAttributeView.ProductAttributeDefinition.ProductAttributeType == 4) 
                                            && (productAttributeView.ProductAttribute.StringValue != null))) {
                                    row[HiddenStrings.StringTable.GetString(603716)] = ContentLocale.GetValue(productAttributeView.ProductAttribute.StringValue);
                                }
                            }
                        }
                    }
                }
                attributeTable.Rows.Add(row);
            }
            // Sorts through the default view and copies the result into a new table, so the rows
            // are read below in sorted order.
            attributeTable.DefaultView.Sort = HiddenStrings.StringTable.GetString(603786);
            attributeTable = attributeTable.DefaultView.ToTable();
            // Flags the first row of each run of equal values. For example, values "A", "A", "B"
            // give true, false, true. Because the tracker starts empty, leading rows with an empty
            // value are flagged false.
            lastGroupName = "";
            foreach (DataRow attributeRow in attributeTable.Rows) {
                if ((lastGroupName != attributeRow[HiddenStrings.StringTable.GetString(604154)].ToString())) {
                    lastGroupName = attributeRow[HiddenStrings.StringTable.GetString(604220)].ToString();
                    attributeRow[HiddenStrings.StringTable.GetString(604286)] = true;
                }
                else {
                    attributeRow[HiddenStrings.StringTable.GetString(604358)] = false;
                }
            }
            // The specifications tab is also shown when attributes exist, even if neither the
            // variant nor the product has specifications text. The tab item is synced again
            // afterwards.
            if (((this.SpecificationsDetailsViewPanel.Visible == false) 
                        && (attributeTable.Rows.Count > 0))) {
                this.SpecificationsDetailsViewPanel.Visible = true;
            }
            this.SpecificationsTabListItem.Visible = this.SpecificationsDetailsViewPanel.Visible;
            this.ProductAttributeListView.DataSource = attributeTable;
            this.ProductAttributeListView.DataBind();
            // The seller panel depends on SellerID having a value, and the seller name is then
            // read through product.Seller.
            if ((product.SellerID.HasValue == true)) {
                this.SellerPanel.Visible = true;
                this.SellerHyperLink.Text = ContentLocale.GetValue(product.Seller.Name);
            }
            else {
                this.SellerPanel.Visible = false;
            }
            if ((string.IsNullOrEmpty(productVariant.SKU) == false)) {
                this.SKUPanel.Visible = true;
                this.SKULabel.Text = productVariant.SKU;
            }
            else {
                this.SKUPanel.Visible = false;
            }
            // Reviews appear only when reviews are turned on globally and the product allows them.
            // Only in that case is BindProductReviews called.
            if (((Configuration.ProductReviewsActive 
                        && product.AllowProductReview) 
                        == true)) {
                this.ProductReviewAverageOverallRatingDnnRating.Visible = true;
                this.ReviewsDetailsViewPanel.Visible = true;
                this.ReviewsTabListItem.Visible = true;
                this.BindProductReviews();
            }
            else {
                this.ProductReviewAverageOverallRatingDnnRating.Visible = false;
                this.ReviewsDetailsViewPanel.Visible = false;
                this.ReviewsTabListItem.Visible = false;
            }
            // The whole detail area is hidden only when every tab panel, reviews included, is
            // hidden.
            this.ProductDisplayDetailPanel.Visible = ((((this.OverviewDetailsViewPanel.Visible 
                        || this.SpecificationsDetailsViewPanel.Visible) 
                        || this.TermsDetailsViewPanel.Visible) 
                        || this.FAQDetailsViewPanel.Visible) 
                        || ((this.FAQDetailsViewPanel.Visible 
                        || (this.BuyingGuideDetailsViewPanel.Visible || this.ReviewsDetailsViewPanel.Visible)) 
                        == true));
            // An empty quantity box gets a default from the string table, so the int.Parse further
            // down has text to read.
            if ((string.IsNullOrEmpty(this.QuantityDnnNumericTextBox.Text) == true)) {
                this.QuantityDnnNumericTextBox.Text = HiddenStrings.StringTable.GetString(604430);
            }
            // The validator starts from string-table bounds, and the variant's min and max replace
            // them when set. A current quantity below the minimum is raised to it; for example,
            // with a minimum of 5, a value of 2 becomes 5.
            this.QuantityRangeValidator.MinimumValue = HiddenStrings.StringTable.GetString(604436);
            if (productVariant.MinOrderQuantity.HasValue) {
                this.QuantityRangeValidator.MinimumValue = productVariant.MinOrderQuantity.Value.ToString();
                if (((this.QuantityDnnNumericTextBox.Value.GetValueOrDefault() < productVariant.MinOrderQuantity.Value) 
                            && this.QuantityDnnNumericTextBox.Value.HasValue)) {
                    this.QuantityDnnNumericTextBox.Text = productVariant.MinOrderQuantity.Value.ToString();
                }
            }
            this.QuantityRangeValidator.MaximumValue = HiddenStrings.StringTable.GetString(604442);
            if (productVariant.MaxOrderQuantity.HasValue) {
                this.QuantityRangeValidator.MaximumValue = productVariant.MaxOrderQuantity.Value.ToString();
            }
            // The quantity box is locked when min and max are both set and equal. For example, min
            // 3 and max 3 lock it, while min 3 with no max leaves it editable.
            if ((productVariant.MinOrderQuantity.HasValue 
                        && ((productVariant.MaxOrderQuantity.GetValueOrDefault() == productVariant.MinOrderQuantity.GetValueOrDefault()) 
                        && (productVariant.MaxOrderQuantity.HasValue == productVariant.MinOrderQuantity.HasValue)))) {
                this.QuantityDnnNumericTextBox.Enabled = false;
            }
            else {
                this.QuantityDnnNumericTextBox.Enabled = true;
            }
            // Answers from both dynamic form containers are collected into one root element. That
            // element is passed to CalculateProduct and EstimateProductTax.
            context.xDoc = new XElement(HiddenStrings.StringTable.GetString(604466));
            DynamicForm.CollectDynamicFormResult(this.DynamicFormListView, context.xDoc);
            DynamicForm.CollectDynamicFormResult(this.DynamicFormPlaceHolder, context.xDoc);
            // Priced parts come from two sources: the variant's active components (filtered by
            // component and by part) and the parts built from the component models.
            List<ProductPart> parts = productVariant.ActiveProductComponents.Where(IsPricedComponent).SelectMany(GetComponentParts).Where(IsPricedPart).ToList();
            parts.AddRange(productComponentModels.SelectMany(GetComponentPartModels).Select(GetProductPart));
            // Parts to combine are gathered the same way from both sources and given to Combine
            // before pricing. The Combined* values read further down are therefore taken after
            // both calls.
            List<ProductPart> combinedParts = productVariant.ActiveProductComponents.Where(IsCombinedComponent).SelectMany(GetCombinedComponentParts).Where(IsCombinedPart).ToList();
            combinedParts.AddRange(productComponentModels.SelectMany(GetCombinedPartModels).Where(IsCombinedPartModel).Select(GetCombinedProductPart).Where(IsCombinableProductPart));
            productVariant.Combine(combinedParts.ToList());
            // The quantity box text must parse as a whole number here; int.Parse throws otherwise.
            // The parsed value is kept on the context for the per-part calculations.
            context.quantity = int.Parse(this.QuantityDnnNumericTextBox.Text);
            // Prices the variant for this quantity, the form answers, the current user, the
            // request IP address and the portal.
            CartController.Instance.CalculateProduct(productVariant, null, context.quantity, null, null, context.xDoc, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
            // Each part is priced through the shared context, after its xDoc and quantity were
            // assigned above.
            parts.ForEach(context.CalculatePartPrice);
            // Tax is estimated only when prices are shown with tax included, using the portal's
            // default country code. Each part then gets its own estimate through the same context.
            if ((Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)) {
                Display.PartTaxEstimator taxEstimate = new Display.PartTaxEstimator();
                taxEstimate.calculator = context;
                taxEstimate.taxClassController = new TaxClassController();
                taxEstimate.taxClassController.EstimateProductTax(product, productVariant, null, null, context.xDoc, this.PortalId, Global.GetDefaultCountry(this.PortalId).IsoAlpha2Code, this.UserInfo, SalesOrderOriginType.StandardOrder);
                parts.ForEach(taxEstimate.EstimatePartTax);
            }
            // Copies each part's formatted price onto the part model with the same ProductPartID.
            // The break leaves only the innermost loop, so models under the other components are
            // still checked.
            foreach (ProductPart part in parts) {
                foreach (ProductComponentModel componentModel in productComponentModels) {
                    foreach (ProductPartModel partModel in componentModel.ProductPartModels) {
                        if ((partModel.ProductPartID == part.ProductPartID)) {
                            // In tax-inclusive mode the currency call receives both the plain
                            // price and the price with tax; otherwise it receives only the plain
                            // price.
                            partModel.SellingPriceLabel = ((Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(this.PortalId, part.ProductVariant.SellingPrice, part.ProductVariant.SellingPriceWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, part.ProductVariant.SellingPrice));
                            break;
                        }
                    }
                }
            }
            this.ProductComponentListView.DataSource = productComponentModels;
            this.ProductComponentListView.DataBind();
            // A promotion price shows the sale panel and appends a CSS class to the price panel.
            // Without one, that class text is removed again, so repeated binds do not keep adding
            // it.
            if (productVariant.CombinedPromotionPrice.HasValue) {
                this.SalePricePanel.Visible = true;
                this.SalePriceValueLabel.Text = ((Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedPromotionPrice.Value, productVariant.CombinedPromotionPriceWithTax.Value) : CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedPromotionPrice.Value));
                this.PricePanel.CssClass = (this.PricePanel.CssClass + HiddenStrings.StringTable.GetString(604482));
            }
            else {
                this.SalePricePanel.Visible = false;
                this.SalePriceValueLabel.Text = "";
                this.PricePanel.CssClass = this.PricePanel.CssClass.Replace(HiddenStrings.StringTable.GetString(604534), "");
            }
            // The MSRP panel is shown only when a combined MSRP exists, and in tax-inclusive mode
            // it uses the with-tax figure.
            if (productVariant.CombinedMSRP.HasValue) {
                this.MSRPPricePanel.Visible = true;
                this.MSRPValueLabel.Text = ((Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedMSRP.Value, productVariant.CombinedMSRPWithTax.Value) : CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedMSRP.Value));
            }
            else {
                this.MSRPPricePanel.Visible = false;
                this.MSRPValueLabel.Text = "";
            }
            this.PriceValueLabel.Text = ((Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedPrice, productVariant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedPrice));
            // An interval of 0 means not recurring, so the label is cleared. An interval of 1
            // passes an empty string in place of the count, while 3 passes 3, next to the
            // localised interval type name.
            if ((productVariant.RecurringInterval == 0)) {
                this.RecurringLabel.Text = "";
            }
            else {
                this.RecurringLabel.Text = string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), ((productVariant.RecurringInterval == 1) ? (object)"" : productVariant.RecurringInterval), Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
            }
            // The sale and MSRP panels reuse the same recurring text.
            this.SaleRecurringLabel.Text = this.RecurringLabel.Text;
            this.MSRPRecurringLabel.Text = this.RecurringLabel.Text;
            // Savings text is the amount followed by a percentage rounded up. For example, a
            // fraction of 0.123 times 100 is 12.3, which Ceiling turns into 13.
            if ((productVariant.CombinedSavings > new decimal(0))) {
                if ((Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)) {
                    this.SavingsValueLabel.Text = string.Concat(CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedSavingsWithTax), HiddenStrings.StringTable.GetString(604586), System.Math.Ceiling((productVariant.CombinedPercentSavingsWithTax * new decimal(100))), HiddenStrings.StringTable.GetString(604594));
                }
                else {
                    this.SavingsValueLabel.Text = string.Concat(CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedSavings), HiddenStrings.StringTable.GetString(604602), System.Math.Ceiling((productVariant.CombinedPercentSavings * new decimal(100))), HiddenStrings.StringTable.GetString(604610));
                }
                this.SavingsPanel.Visible = true;
            }
            else {
                this.SavingsValueLabel.Text = "";
                this.SavingsPanel.Visible = false;
            }
            // Custom price text replaces the formatted price, swaps the CSS class and hides the
            // sale and savings panels. It clears only RecurringLabel; the sale and MSRP recurring
            // labels copied earlier keep their text, and the MSRP panel keeps its state.
            if ((string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.PriceText)) == false)) {
                this.PriceValueLabel.Text = ContentLocale.GetValue(productVariant.PriceText);
                this.PricePanel.CssClass = (this.PricePanel.CssClass.Replace(HiddenStrings.StringTable.GetString(604618), "") + HiddenStrings.StringTable.GetString(604670));
                this.SalePricePanel.Visible = false;
                this.SavingsPanel.Visible = false;
                this.RecurringLabel.Text = "";
            }
            // Reward points need the global switch, the order-reward switch and the variant's
            // combined flag all set. Earnings are calculated for the variant and for each priced
            // part, and the label shows the variant's combined qualified points.
            if ((Configuration.RewardsPointActive 
                        && Configuration.RewardsPointRewardOrderActive 
                        && productVariant.CombinedAllowRewardsPoint)) {
                this.RewardsPointRewardPanel.Visible = true;
                RewardsPointController rewardsPointController = new RewardsPointController();
                rewardsPointController.CalculatePointEarnings(productVariant, this.PortalId);
                foreach (ProductPart part in parts) {
                    rewardsPointController.CalculatePointEarnings(part.ProductVariant, this.PortalId);
                }
                this.RewardsPointRewardLabel.Text = productVariant.CombinedRewardsPointsQualified.ToString();
            }
            else {
                this.RewardsPointRewardPanel.Visible = false;
            }
        }
    }
}
