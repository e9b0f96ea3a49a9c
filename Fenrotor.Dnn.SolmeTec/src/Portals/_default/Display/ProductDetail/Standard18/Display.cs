/*
 * Builds the product detail view for one product variant. It fills the name, summary and five
 * content tabs, taking variant text over product text, and builds a sorted attribute table with
 * group header flags. It also shows the seller, SKU and reviews, then sets quantity limits. It
 * merges chosen component parts into the variant and prices the variant and each chosen part
 * through CartController, with an optional tax estimate. The resulting prices, sale, MSRP,
 * recurring, savings and reward point values go into labels. Combine runs on the variant before it
 * is priced, and the Combined values are read only after pricing and tax.
 */
#region Using Directives

using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using System.Web;
using System.Xml.Linq;
using Telerik.Web.UI;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Users;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Dnn.SolmeTec.Models.WebForms;
using Fenrotor.Globalization.Validation;
using Fenrotor.Security.Cryptography;
using Fenrotor.Web.UI.DynamicControls;

#endregion

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard18
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Fills every detail control from product and productVariant. productComponentModels
        /// carries the shopper's part choices in and gets each matched part's formatted
        /// SellingPriceLabel back before it is bound to ProductComponentListView.
        /// </summary>
        private void DisplayProduct(Product product, ProductVariant productVariant, List<ProductComponentModel> productComponentModels)
        {
            // The name comes from the product only; there is no variant override for it.
            ProductNameLabel.Text = ContentLocale.GetValue(product.Name);
            // The variant summary is used when its localized value is non-empty, otherwise the
            // product summary. The text is HTML-decoded before it goes into a literal, so stored
            // encoded markup renders as HTML.
            ProductSummaryLiteral.Text = string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Summary)) ? Server.HtmlDecode(ContentLocale.GetValue(product.Summary)) : Server.HtmlDecode(ContentLocale.GetValue(productVariant.Summary));

            // The tab caption prefers the variant's name, then the product's. When both are empty
            // the label keeps the text it already had. The next four blocks repeat this for the
            // other tabs.
            if (!string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.OverviewName)))
                OverviewDetailsViewTabLabel.Text = ContentLocale.GetValue(productVariant.OverviewName);
            else if (!string.IsNullOrEmpty(ContentLocale.GetValue(product.OverviewName)))
                OverviewDetailsViewTabLabel.Text = ContentLocale.GetValue(product.OverviewName);

            if (!string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.SpecificationsName)))
                SpecificationsDetailsViewTabLabel.Text = ContentLocale.GetValue(productVariant.SpecificationsName);
            else if (!string.IsNullOrEmpty(ContentLocale.GetValue(product.SpecificationsName)))
                SpecificationsDetailsViewTabLabel.Text = ContentLocale.GetValue(product.SpecificationsName);

            if (!string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.TermsName)))
                TermsDetailsViewTabLabel.Text = ContentLocale.GetValue(productVariant.TermsName);
            else if (!string.IsNullOrEmpty(ContentLocale.GetValue(product.TermsName)))
                TermsDetailsViewTabLabel.Text = ContentLocale.GetValue(product.TermsName);

            if (!string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.FAQName)))
                FAQDetailsViewTabLabel.Text = ContentLocale.GetValue(productVariant.FAQName);
            else if (!string.IsNullOrEmpty(ContentLocale.GetValue(product.FAQName)))
                FAQDetailsViewTabLabel.Text = ContentLocale.GetValue(product.FAQName);

            if (!string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.BuyingGuideName)))
                BuyingGuideDetailsViewTabLabel.Text = ContentLocale.GetValue(productVariant.BuyingGuideName);
            else if (!string.IsNullOrEmpty(ContentLocale.GetValue(product.BuyingGuideName)))
                BuyingGuideDetailsViewTabLabel.Text = ContentLocale.GetValue(product.BuyingGuideName);

            // A content tab shows when either the variant or the product has localized text for
            // it, and its tab list item follows the panel.
            OverviewDetailsViewPanel.Visible = ((!string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Overview)) || !string.IsNullOrEmpty(ContentLocale.GetValue(product.Overview))));
            OverviewTabListItem.Visible = OverviewDetailsViewPanel.Visible;
            // The source is chosen as a whole, variant first, with no merging of the two. When
            // GeneralStringTokenizerActive is set, tokens are replaced for this portal before
            // HtmlDecode. The same shape repeats for the other four tabs below.
            OverviewLiteral.Text = string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Overview)) ? Server.HtmlDecode(Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(ContentLocale.GetValue(product.Overview), null, null, PortalId, false) : ContentLocale.GetValue(product.Overview)) : Server.HtmlDecode(Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(ContentLocale.GetValue(productVariant.Overview), null, null, PortalId, false) : ContentLocale.GetValue(productVariant.Overview));
            // This visibility is provisional: attribute rows built below can still turn the
            // Specifications tab on.
            SpecificationsDetailsViewPanel.Visible = ((!string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Specifications)) || !string.IsNullOrEmpty(ContentLocale.GetValue(product.Specifications))));
            SpecificationsTabListItem.Visible = SpecificationsDetailsViewPanel.Visible;
            SpecificationsLiteral.Text = string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Specifications)) ? Server.HtmlDecode(Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(ContentLocale.GetValue(product.Specifications), null, null, PortalId, false) : ContentLocale.GetValue(product.Specifications)) : Server.HtmlDecode(Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(ContentLocale.GetValue(productVariant.Specifications), null, null, PortalId, false) : ContentLocale.GetValue(productVariant.Specifications));
            TermsDetailsViewPanel.Visible = ((!string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Terms)) || !string.IsNullOrEmpty(ContentLocale.GetValue(product.Terms))));
            TermsTabListItem.Visible = TermsDetailsViewPanel.Visible;
            TermsLiteral.Text = string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Terms)) ? Server.HtmlDecode(Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(ContentLocale.GetValue(product.Terms), null, null, PortalId, false) : ContentLocale.GetValue(product.Terms)) : Server.HtmlDecode(Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(ContentLocale.GetValue(productVariant.Terms), null, null, PortalId, false) : ContentLocale.GetValue(productVariant.Terms));
            FAQDetailsViewPanel.Visible = ((!string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.FAQ)) || !string.IsNullOrEmpty(ContentLocale.GetValue(product.FAQ))));
            FAQTabListItem.Visible = FAQDetailsViewPanel.Visible;
            FAQLiteral.Text = string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.FAQ)) ? Server.HtmlDecode(Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(ContentLocale.GetValue(product.FAQ), null, null, PortalId, false) : ContentLocale.GetValue(product.FAQ)) : Server.HtmlDecode(Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(ContentLocale.GetValue(productVariant.FAQ), null, null, PortalId, false) : ContentLocale.GetValue(productVariant.FAQ));
            BuyingGuideDetailsViewPanel.Visible = ((!string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.BuyingGuide)) || !string.IsNullOrEmpty(ContentLocale.GetValue(product.BuyingGuide))));
            BuyingGuideTabListItem.Visible = BuyingGuideDetailsViewPanel.Visible;
            BuyingGuideLiteral.Text = string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.BuyingGuide)) ? Server.HtmlDecode(Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(ContentLocale.GetValue(product.BuyingGuide), null, null, PortalId, false) : ContentLocale.GetValue(product.BuyingGuide)) : Server.HtmlDecode(Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(ContentLocale.GetValue(productVariant.BuyingGuide), null, null, PortalId, false) : ContentLocale.GetValue(productVariant.BuyingGuide));
            // The booking dates (and their required validators) only for a variant booked by time.
            ProductBookingPanel.Visible = productVariant.InventoryUnitType != InventoryUnitType.Unlimited && productVariant.InventoryUnitType != InventoryUnitType.Unit;
            // In-memory source for ProductAttributeListView. PrintHeaderRow is filled only after
            // the rows are sorted, because headers depend on the final order.
            var attributeRows = new DataTable();
            attributeRows.Columns.Add("AttributeGroupName");
            attributeRows.Columns.Add("PrintHeaderRow");
            // The display order columns are typed int so the sort is numeric; as strings, "10"
            // would sort before "2".
            attributeRows.Columns.Add("AttributeGroupDisplayOrder", typeof(int));
            attributeRows.Columns.Add("AttributeDefinitionName");
            attributeRows.Columns.Add("AttributeDefinitionHelpText");
            attributeRows.Columns.Add("AttributeDefinitionDisplayOrder", typeof(int));
            attributeRows.Columns.Add("AttributeDefinitionValue");
            var productAttributeController = new ProductAttributeController();
            // The variant's own attributes are used when it has any. Only when it has none does
            // the product's list replace them; the two lists are never merged.
            var productAttributeViews = productAttributeController.GetProductAttributeViewsByProductVariant(productVariant.ProductVariantID).ToList();
            if (productAttributeViews.Count == 0)
            {
                productAttributeViews = productAttributeController.GetProductAttributeViewsByProduct(product.ProductID).ToList();
            }//end if

            // Selection texts are loaded in one call for the distinct definition IDs of
            // Selection-type attributes. The loop below then looks them up in memory instead of
            // querying per attribute.
            var productAttributeDefinitionSelections = new ProductAttributeDefinitionSelectionController().GetProductAttributeDefinitionSelections(productAttributeViews.Where(p => p.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Selection).Select(p => p.ProductAttributeDefinition.ProductAttributeDefinitionID).Distinct().ToList()).ToList();
            foreach (var productAttributeView in productAttributeViews)
            {
                var attributeRow = attributeRows.NewRow();
                if (productAttributeView.ProductAttributeGroup != null)
                {
                    attributeRow["AttributeGroupName"] = ContentLocale.GetValue(productAttributeView.ProductAttributeGroup.Name);
                    attributeRow["AttributeGroupDisplayOrder"] = productAttributeView.ProductAttributeGroup.DisplayOrder;
                }
                else
                {
                    attributeRow["AttributeGroupName"] = "";
                    // Rows with no group get an empty group name and order -1000, placing them
                    // ahead of groups whose DisplayOrder is greater than -1000.
                    attributeRow["AttributeGroupDisplayOrder"] = -1000; // Sort first
                }
                // A suffix from the module's local resource file is appended to every attribute
                // name.
                attributeRow["AttributeDefinitionName"] = ContentLocale.GetValue(productAttributeView.ProductAttributeDefinition.Name) + Localization.GetString(Global.LocalizedStrings.Format_AttributeNameSuffix, LocalResourceFile);
                attributeRow["AttributeDefinitionHelpText"] = ContentLocale.GetValue(productAttributeView.ProductAttributeDefinition.HelpText);
                attributeRow["AttributeDefinitionDisplayOrder"] = productAttributeView.ProductAttributeDefinition.DisplayOrder;
                // The value starts empty, so a null stored value or an unhandled attribute type
                // renders as a blank cell.
                attributeRow["AttributeDefinitionValue"] = "";
                if (productAttributeView.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Boolean)
                {
                    if (productAttributeView.ProductAttribute.BooleanValue != null)
                    {
                        // Booleans show as localized True/False texts; a null BooleanValue leaves
                        // the cell blank.
                        attributeRow["AttributeDefinitionValue"] = (productAttributeView.ProductAttribute.BooleanValue.Value ? Localization.GetString(Global.LocalizedStrings.True) : Localization.GetString(Global.LocalizedStrings.False));
                    }
                }
                else if (productAttributeView.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Decimal)
                {
                    if (productAttributeView.ProductAttribute.DecimalValue != null)
                    {
                        // The "G29" format drops trailing zeros, so 12.500m shows as "12.5" and
                        // 3.0m as "3".
                        attributeRow["AttributeDefinitionValue"] = productAttributeView.ProductAttribute.DecimalValue.Value.ToString("G29");
                    }
                }
                else if (productAttributeView.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Integer)
                {
                    if (productAttributeView.ProductAttribute.IntegerValue != null)
                    {
                        attributeRow["AttributeDefinitionValue"] = productAttributeView.ProductAttribute.IntegerValue.Value.ToString();
                    }
                }
                else if (productAttributeView.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Selection)
                {
                    if (!string.IsNullOrEmpty(productAttributeView.ProductAttribute.SelectionValue))
                    {
                        // SelectionValue holds selection IDs separated by '|'. For example,
                        // "|4|9|" splits into "", "4", "9", "" and the empty tokens are skipped.
                        // IDs are matched by comparing strings with
                        // ProductAttributeDefinitionSelectionID.ToString(), and tokens with no
                        // match are dropped.
                        var tokens = productAttributeView.ProductAttribute.SelectionValue.Split('|');
                        // The value becomes an HTML list. If a SelectionValue is non-empty but no
                        // token matches, an empty list is still written.
                        attributeRow["AttributeDefinitionValue"] += " <ul class='list'>";
                        foreach (var token in tokens)
                        {
                            if (token != "")
                            {
                                var productAttributeDefinitionSelection = productAttributeDefinitionSelections.Where(r => r.ProductAttributeDefinitionSelectionID.ToString() == token).FirstOrDefault();
                                if (productAttributeDefinitionSelection != null)
                                {
                                    // Only the selection text is HTML-encoded; the surrounding
                                    // list markup is kept as markup.
                                    attributeRow["AttributeDefinitionValue"] += "<li>" + HttpUtility.HtmlEncode(ContentLocale.GetValue(productAttributeDefinitionSelection.Text)) + "</li>";
                                }
                            }//end if
                        }//end foreach
                        attributeRow["AttributeDefinitionValue"] += " </ul>";
                    }
                }
                else if (productAttributeView.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Text)
                {
                    if (productAttributeView.ProductAttribute.StringValue != null)
                    {
                        // Text values are the localized string as stored, with no encoding here.
                        attributeRow["AttributeDefinitionValue"] = ContentLocale.GetValue(productAttributeView.ProductAttribute.StringValue);
                    }
                }
                attributeRows.Rows.Add(attributeRow);
            }//end foreach
            // Setting the view's sort and copying it with ToTable gives a new table in sorted
            // order, so the header pass and the binding both see the rows grouped.
            attributeRows.DefaultView.Sort = "AttributeGroupDisplayOrder, AttributeDefinitionDisplayOrder";
            attributeRows = attributeRows.DefaultView.ToTable();
            // Starting from "" means leading ungrouped rows get no header. For groups "", "",
            // "Size", "Size", "Color" the flags come out false, false, true, false, true. Adjacent
            // groups with the same localized name share one header.
            string currentAttributeGroupName = "";
            foreach (DataRow attributeRow in attributeRows.Rows)
            {
                if (currentAttributeGroupName != attributeRow["AttributeGroupName"].ToString())
                {
                    currentAttributeGroupName = attributeRow["AttributeGroupName"].ToString();
                    attributeRow["PrintHeaderRow"] = true;
                }
                else
                {
                    attributeRow["PrintHeaderRow"] = false;
                }
            }//end foreach
            // Attributes alone are enough to show the Specifications tab even when there is no
            // specifications text.
            if (!SpecificationsDetailsViewPanel.Visible && attributeRows.Rows.Count > 0)
            {
                SpecificationsDetailsViewPanel.Visible = true;
            }
            SpecificationsTabListItem.Visible = SpecificationsDetailsViewPanel.Visible;
            ProductAttributeListView.DataSource = attributeRows;
            ProductAttributeListView.DataBind();

            // The seller is fetched from the portal's cache by SellerID and only its HTML-encoded
            // name is set on the link.
            if (product.SellerID != null)
            {
                var seller = new SellerController().GetCachedSeller(PortalId, (int)product.SellerID);
                SellerPanel.Visible = true;
                SellerHyperLink.Text = HttpUtility.HtmlEncode(ContentLocale.GetValue(seller.Name));
            }
            else
            {
                SellerPanel.Visible = false;
            }

            // SKU
            if (!String.IsNullOrEmpty(productVariant.SKU))
            {
                // The SKU panel shows only when the variant has a non-empty SKU.
                SKUPanel.Visible = true;
                SKULabel.Text = productVariant.SKU;
            }
            else
            {
                SKUPanel.Visible = false;
            }

            // ReviewsTabListItem
            if (Configuration.ProductReviewsActive && product.AllowProductReview)
            {
                // Reviews need both the portal setting and the product's own permission. Only then
                // is the review list bound.
                ProductReviewAverageOverallRatingDnnRating.Visible = true;
                ReviewsDetailsViewPanel.Visible = true;
                ReviewsTabListItem.Visible = true;
                BindProductReviewListView();
            }
            else
            {
                ProductReviewAverageOverallRatingDnnRating.Visible = false;
                ReviewsDetailsViewPanel.Visible = false;
                ReviewsTabListItem.Visible = false;
            }

            // The whole detail tab area is hidden when none of the tab panels is visible.
            ProductDisplayDetailPanel.Visible = (OverviewDetailsViewPanel.Visible || SpecificationsDetailsViewPanel.Visible || TermsDetailsViewPanel.Visible || FAQDetailsViewPanel.Visible || FAQDetailsViewPanel.Visible || BuyingGuideDetailsViewPanel.Visible || ReviewsDetailsViewPanel.Visible);

            // An empty box, as on first render, starts at 1; a value the shopper already entered
            // is kept.
            if (QuantityDnnNumericTextBox.Text == "") QuantityDnnNumericTextBox.Text = "1";
            QuantityRangeValidator.MinimumValue = "1";
            // The variant minimum replaces the lower bound of 1, and a smaller entered value is
            // raised to it. With a minimum of 5 and a box showing 1, the box becomes 5. Values
            // above the maximum are not changed here and are left to the validator.
            if (productVariant.MinOrderQuantity != null)
            {
                QuantityRangeValidator.MinimumValue = productVariant.MinOrderQuantity.Value.ToString();
                if (QuantityDnnNumericTextBox.Value < productVariant.MinOrderQuantity.Value)
                    QuantityDnnNumericTextBox.Text = productVariant.MinOrderQuantity.Value.ToString();
            }
            // Without a variant maximum the upper bound is int.MaxValue.
            QuantityRangeValidator.MaximumValue = "2147483647";
            if (productVariant.MaxOrderQuantity != null)
            {
                QuantityRangeValidator.MaximumValue = productVariant.MaxOrderQuantity.Value.ToString();
            }
            // When minimum and maximum are both set and equal, the quantity is fixed, so the box
            // is disabled.
            if (productVariant.MinOrderQuantity != null && productVariant.MaxOrderQuantity == productVariant.MinOrderQuantity)
            {
                QuantityDnnNumericTextBox.Enabled = false;
            }
            else
            {
                QuantityDnnNumericTextBox.Enabled = true;
            }

            // The quantity used for pricing is read from the box after the defaults and the
            // minimum above have been applied.
            var quantity = int.Parse(QuantityDnnNumericTextBox.Text);
            // Picked dates are taken as portal time zone and converted to UTC for pricing; an
            // unpicked date stays null.
            DateTime? bookingStartDate = BookingStartDateDnnDateTimePicker.SelectedDate == null ? null : (DateTime?)TimeZoneInfo.ConvertTimeToUtc(((DateTime)BookingStartDateDnnDateTimePicker.SelectedDate), PortalSettings.TimeZone);
            DateTime? bookingStopDate = BookingStopDateDnnDateTimePicker.SelectedDate == null ? null : (DateTime?)TimeZoneInfo.ConvertTimeToUtc(((DateTime)BookingStopDateDnnDateTimePicker.SelectedDate), PortalSettings.TimeZone);

            // Answers from both dynamic form containers are gathered under one DynamicForm
            // element. That element is passed to every pricing and tax call below.
            var xDoc = new XElement("DynamicForm");

            DynamicForm.CollectDynamicFormResult(DynamicFormListView, xDoc);
            DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, xDoc);

            // Parts priced one by one: the variant's non-deleted, preselected Custom parts with a
            // default quantity above zero, plus every part in productComponentModels whether or
            // not the shopper selected it.
            var selectedProductParts = productVariant.ActiveProductComponents.Where(pc => pc.ComponentType == (int)ComponentType.Custom).SelectMany(pc => pc.ProductParts).Where(pp => pp.Deleted == false && pp.Selected == true && pp.DefaultQuantity > 0).ToList();
            selectedProductParts.AddRange(productComponentModels.SelectMany(pcm => pcm.ProductPartModels).Select(ppm => ppm.ProductPart));

            // Parts merged into the variant: the same Custom base, but from the models only the
            // parts marked Selected with a quantity above zero. So an unselected model part is
            // priced and labelled but not combined.
            var generatedProductParts = productVariant.ActiveProductComponents.Where(pc => pc.ComponentType == (int)ComponentType.Custom).SelectMany(pc => pc.ProductParts).Where(pp => pp.Deleted == false && pp.Selected == true && pp.DefaultQuantity > 0).ToList();
            generatedProductParts.AddRange(productComponentModels.SelectMany(pcm => pcm.ProductPartModels).Where(ppm => ppm.Selected).Select(ppm => ppm.ProductPart).Where(pp => pp.Quantity > 0));

            // Combine runs before CalculateProduct so that the variant is priced with the
            // generated parts in place.
            productVariant.Combine(generatedProductParts.ToList());

            // The main variant is priced with no part, using the shopper's quantity, booking dates
            // and form answers.
            CartController.Instance.CalculateProduct(productVariant, null, quantity, bookingStartDate, bookingStopDate, xDoc, UserInfo, Request.UserHostAddress, PortalId);

            selectedProductParts.ForEach(
                delegate(ProductPart productPart)
                    {
                        // Each selected part's own variant is priced with the same quantity, dates
                        // and form, passing the part itself.
                        CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, quantity, bookingStartDate, bookingStopDate, xDoc, UserInfo, Request.UserHostAddress, PortalId);
                    });

            // Tax is estimated only when prices are shown excluding tax. The portal's default
            // country is used for every estimate, for the variant and for each selected part.
            if (Configuration.GeneralPriceDisplayMode == (int)GeneralPriceDisplayMode.ExcludesTax)
            {
                var taxClassController = new TaxClassController();
                taxClassController.EstimateProductTax(product, productVariant, bookingStartDate, bookingStopDate, xDoc, PortalId, Global.GetDefaultCountry(PortalId).IsoAlpha2Code, Request.UserHostAddress, UserInfo, SalesOrderOriginType.ECommercePortalOrder);
                selectedProductParts.ForEach(
                    delegate(ProductPart productPart)
                        {
                            taxClassController.EstimateProductTax(productPart.ProductVariant.Product, productPart.ProductVariant, bookingStartDate, bookingStopDate, xDoc, PortalId, Global.GetDefaultCountry(PortalId).IsoAlpha2Code, Request.UserHostAddress, UserInfo, SalesOrderOriginType.ECommercePortalOrder);
                        });
            }

            // Each selected part's price is copied onto the component model part with the same
            // ProductPartID, so the bound list shows it.
            foreach (var productPart in selectedProductParts)
            {
                foreach (var productComponentModel in productComponentModels)
                {
                    foreach (var productPartModel in productComponentModel.ProductPartModels)
                    {
                        if (productPartModel.ProductPartID == productPart.ProductPartID)
                        {
                            // In ExcludesTax mode both the plain and the with-tax price are passed
                            // to FormatCurrency; otherwise only the plain price.
                            productPartModel.SellingPriceLabel = Configuration.GeneralPriceDisplayMode == (int)GeneralPriceDisplayMode.ExcludesTax ? 
                                CurrencyController.Instance.FormatCurrency(PortalId, productPart.ProductVariant.SellingPrice, productPart.ProductVariant.SellingPriceWithTax) : 
                                CurrencyController.Instance.FormatCurrency(PortalId, productPart.ProductVariant.SellingPrice);
                            // The break leaves only the innermost loop, so the remaining component
                            // models are still searched for the same part.
                            break;
                        }
                    }
                }
            }

            // Binding comes after the price labels are set so that the rendered list includes
            // them.
            ProductComponentListView.DataSource = productComponentModels;
            ProductComponentListView.DataBind();

            // A promotion price shows the sale panel and adds OrigPrice to the price panel's
            // class. Without one, OrigPrice is removed again, which undoes it on a repeat call.
            if ( productVariant.CombinedPromotionPrice != null) 
            {
                SalePricePanel.Visible = true;
                SalePriceValueLabel.Text = Configuration.GeneralPriceDisplayMode == (int)GeneralPriceDisplayMode.ExcludesTax ?
                    CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPromotionPrice.Value, productVariant.CombinedPromotionPriceWithTax.Value) :
                    CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPromotionPrice.Value);
                PricePanel.CssClass += "OrigPrice";
            }
            else
            {
                SalePricePanel.Visible = false;
                SalePriceValueLabel.Text = "";
                PricePanel.CssClass = PricePanel.CssClass.Replace("OrigPrice", "");
            }

            // The MSRP panel appears only when the combined MSRP has a value.
            if (productVariant.CombinedMSRP != null)
            {
                MSRPPricePanel.Visible = true;
                MSRPValueLabel.Text = Configuration.GeneralPriceDisplayMode == (int)GeneralPriceDisplayMode.ExcludesTax ?
                    CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedMSRP.Value, productVariant.CombinedMSRPWithTax.Value) :
                    CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedMSRP.Value);
            }
            else
            {
                MSRPPricePanel.Visible = false;
                MSRPValueLabel.Text = "";
            }

            // The main price is always written here; a PriceText further down can still replace
            // it.
            PriceValueLabel.Text = Configuration.GeneralPriceDisplayMode == (int)GeneralPriceDisplayMode.ExcludesTax ?
                CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPrice, productVariant.CombinedPriceWithTax) :
                CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPrice);

            // An interval of 0 means no recurring text. An interval of 1 passes an empty count,
            // and any other interval passes its number, into the shared format together with the
            // localized interval type name.
            if (productVariant.RecurringInterval == 0)
            {
                RecurringLabel.Text = "";
            }
            else
            {
                RecurringLabel.Text = String.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString(), Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
            }
            // The sale and MSRP recurring labels are copied before a PriceText clears
            // RecurringLabel, so those two keep the text.
            SaleRecurringLabel.Text = RecurringLabel.Text;
            MSRPRecurringLabel.Text = RecurringLabel.Text;

            if (productVariant.CombinedSavings > decimal.Zero)
            {
                if (Configuration.GeneralPriceDisplayMode == (int)GeneralPriceDisplayMode.ExcludesTax)
                {
                    // The percentages are fractions. System.Math.Round rounds halves to even by default,
                    // so 0.125 becomes 12.5 and then shows as 12%, while 0.135 becomes 13.5 and
                    // shows as 14%.
                    SavingsValueLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedSavingsWithTax) + " (" + (System.Math.Round(productVariant.CombinedPercentSavingsWithTax * 100m)).ToString() + "%)";
                }
                else
                {
                    // The percent is rounded in the same way, for example 0.2549 becomes 25.49 and
                    // shows as 25%.
                    SavingsValueLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedSavings) + " (" + (System.Math.Round(productVariant.CombinedPercentSavings * 100m)).ToString() + "%)";
                }
                SavingsPanel.Visible = true;
            }
            else
            {
                SavingsValueLabel.Text = "";
                SavingsPanel.Visible = false;
            }

            // A variant PriceText replaces the numeric price. It strips OrigPrice, adds HidePrice,
            // hides the sale and savings panels and clears the recurring text, while the MSRP
            // panel keeps its state.
            if (!String.IsNullOrEmpty(ContentLocale.GetValue(productVariant.PriceText)))
            {
                PriceValueLabel.Text = ContentLocale.GetValue(productVariant.PriceText);
                PricePanel.CssClass = PricePanel.CssClass.Replace("OrigPrice", "") + "HidePrice";
                SalePricePanel.Visible = false;
                SavingsPanel.Visible = false;
                RecurringLabel.Text = "";
            }

            // Reward points need the global switch, the order reward switch and the variant's own
            // permission.
            if (Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive && productVariant.CombinedAllowRewardsPoint)
            {
                RewardsPointRewardPanel.Visible = true;

                var rewardsPointController = new RewardsPointController();
                // Earnings are calculated for the variant and for each selected part's variant.
                rewardsPointController.CalculatePointEarnings(productVariant, PortalId);

                foreach (var productPart in selectedProductParts)
                {
                    rewardsPointController.CalculatePointEarnings(productPart.ProductVariant, PortalId);
                }//end foreach

                // The label shows only the main variant's CombinedRewardsPointsQualified.
                RewardsPointRewardLabel.Text = productVariant.CombinedRewardsPointsQualified.ToString();
            }
            else
            {
                RewardsPointRewardPanel.Visible = false;
            }//end if
        }//end method DisplayProduct
    }
}
