/*
 * Recalculate fills the product detail view for one product and variant from the page's own
 * controls. It sets summary and tab texts, preferring the variant's value and falling back to the
 * product's, and builds a sorted attribute table for the specifications tab. It then shows or
 * hides the seller, SKU and review areas and sets the quantity limits. Next it reads the quantity,
 * booking dates and dynamic form input as they stand, merges the chosen parts into the variant,
 * and has the cart and tax controllers price the variant and its required parts. The resulting
 * combined figures are formatted into the price, sale, MSRP, savings, recurring and reward labels,
 * and each part model's price label is set before the component list is bound.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Security.Membership;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using System.Xml.Linq;
using DotNetNuke.Security.Roles;
using Fenrotor.Data.Dnn;
using Fenrotor.Business;
using Fenrotor.Business.Fenrotor;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Dnn.SolmeTec.Models.WebForms;
using BaseLocalization = System.Globalization.CultureInfo;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard19
{
	public partial class Display : StorefrontPortalModuleBase
	{
		private void Recalculate(Product product,
			ProductVariant productVariant,
			List<ProductComponentModel> productComponentModels)
		{
			ProductNameLabel.Text = product.Name.GetValue();
            // The variant summary wins when it is non-empty; otherwise the product summary is
            // used. Either text is token-replaced only when the tokenizer setting is on, then
            // HTML-decoded before it goes into the literal.
            ProductSummaryLiteral.Text = String.IsNullOrEmpty(productVariant.Summary.GetValue()) ? Server.HtmlDecode((Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(product.Summary.GetValue(), null, null, PortalId) : product.Summary.GetValue())) : Server.HtmlDecode((Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(productVariant.Summary.GetValue(), null, null, PortalId) : productVariant.Summary.GetValue()));

			// The tab label takes the variant's name, else the product's. When both are empty the
			// label is left as it was, so the markup or an earlier value stays in place. The same
			// rule holds for the four tab labels below.
			if (!String.IsNullOrEmpty(productVariant.OverviewName.GetValue()))
			{
				OverviewDetailsViewTabLabel.Text = productVariant.OverviewName.GetValue();
			}
			else if (!String.IsNullOrEmpty(product.OverviewName.GetValue()))
			{
				OverviewDetailsViewTabLabel.Text = product.OverviewName.GetValue();
			}

			if (!String.IsNullOrEmpty(productVariant.SpecificationsName.GetValue()))
			{
				SpecificationsDetailsViewTabLabel.Text = productVariant.SpecificationsName.GetValue();
			}
			else if (!String.IsNullOrEmpty(product.SpecificationsName.GetValue()))
			{
				SpecificationsDetailsViewTabLabel.Text = product.SpecificationsName.GetValue();
			}

			if (!String.IsNullOrEmpty(productVariant.TermsName.GetValue()))
			{
				TermsDetailsViewTabLabel.Text = productVariant.TermsName.GetValue();
			}
			else if (!String.IsNullOrEmpty(product.TermsName.GetValue()))
			{
				TermsDetailsViewTabLabel.Text = product.TermsName.GetValue();
			}

			if (!String.IsNullOrEmpty(productVariant.FAQName.GetValue()))
			{
				FAQDetailsViewTabLabel.Text = productVariant.FAQName.GetValue();
			}
			else if (!String.IsNullOrEmpty(product.FAQName.GetValue()))
			{
				FAQDetailsViewTabLabel.Text = product.FAQName.GetValue();
			}

			if (!String.IsNullOrEmpty(productVariant.BuyingGuideName.GetValue()))
			{
				BuyingGuideDetailsViewTabLabel.Text = productVariant.BuyingGuideName.GetValue();
			}
			else if (!String.IsNullOrEmpty(product.BuyingGuideName.GetValue()))
			{
				BuyingGuideDetailsViewTabLabel.Text = product.BuyingGuideName.GetValue();
			}

			// The panel shows when either the variant or the product has content, and the tab item
			// follows the panel. The literal uses the same variant-first fallback as the summary.
			OverviewDetailsViewPanel.Visible = !(String.IsNullOrEmpty(productVariant.Overview.GetValue())
				&& String.IsNullOrEmpty(product.Overview.GetValue()));
			OverviewTabListItem.Visible = OverviewDetailsViewPanel.Visible;
			OverviewLiteral.Text = String.IsNullOrEmpty(productVariant.Overview.GetValue()) ? Server.HtmlDecode((Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(product.Overview.GetValue(), null, null, PortalId) : product.Overview.GetValue())) : Server.HtmlDecode((Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(productVariant.Overview.GetValue(), null, null, PortalId) : productVariant.Overview.GetValue()));

			SpecificationsDetailsViewPanel.Visible = !(String.IsNullOrEmpty(productVariant.Specifications.GetValue())
				&& String.IsNullOrEmpty(product.Specifications.GetValue()));
			SpecificationsTabListItem.Visible = SpecificationsDetailsViewPanel.Visible;
			SpecificationsLiteral.Text = String.IsNullOrEmpty(productVariant.Specifications.GetValue()) ? Server.HtmlDecode((Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(product.Specifications.GetValue(), null, null, PortalId) : product.Specifications.GetValue())) : Server.HtmlDecode((Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(productVariant.Specifications.GetValue(), null, null, PortalId) : productVariant.Specifications.GetValue()));

			TermsDetailsViewPanel.Visible = !(String.IsNullOrEmpty(productVariant.Terms.GetValue())
				&& String.IsNullOrEmpty(product.Terms.GetValue()));
			TermsTabListItem.Visible = TermsDetailsViewPanel.Visible;
			TermsLiteral.Text = String.IsNullOrEmpty(productVariant.Terms.GetValue()) ? Server.HtmlDecode((Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(product.Terms.GetValue(), null, null, PortalId) : product.Terms.GetValue())) : Server.HtmlDecode((Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(productVariant.Terms.GetValue(), null, null, PortalId) : productVariant.Terms.GetValue()));

			FAQDetailsViewPanel.Visible = !(String.IsNullOrEmpty(productVariant.FAQ.GetValue())
				&& String.IsNullOrEmpty(product.FAQ.GetValue()));
			FAQTabListItem.Visible = FAQDetailsViewPanel.Visible;
			FAQLiteral.Text = String.IsNullOrEmpty(productVariant.FAQ.GetValue()) ? Server.HtmlDecode((Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(product.FAQ.GetValue(), null, null, PortalId) : product.FAQ.GetValue())) : Server.HtmlDecode((Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(productVariant.FAQ.GetValue(), null, null, PortalId) : productVariant.FAQ.GetValue()));

			BuyingGuideDetailsViewPanel.Visible = !(String.IsNullOrEmpty(productVariant.BuyingGuide.GetValue())
				&& String.IsNullOrEmpty(product.BuyingGuide.GetValue()));
			BuyingGuideTabListItem.Visible = BuyingGuideDetailsViewPanel.Visible;
			BuyingGuideLiteral.Text = String.IsNullOrEmpty(productVariant.BuyingGuide.GetValue()) ? Server.HtmlDecode((Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(product.BuyingGuide.GetValue(), null, null, PortalId) : product.BuyingGuide.GetValue())) : Server.HtmlDecode((Configuration.GeneralStringTokenizerActive ? StringTokenizer.ReplaceTokens(productVariant.BuyingGuide.GetValue(), null, null, PortalId) : productVariant.BuyingGuide.GetValue()));


			// Both display-order columns are typed int, so sorting on them is numeric rather than
			// textual (for example 10 sorts after 9, not before it).
			DataTable productAttributes = new DataTable();
			productAttributes.Columns.Add(AttributeGroupNameColumnName);
			productAttributes.Columns.Add(FirstInGroupColumnName);
			productAttributes.Columns.Add(AttributeGroupDisplayOrderColumnName, typeof(int));
			productAttributes.Columns.Add(AttributeNameColumnName);
			productAttributes.Columns.Add(AttributeHelpColumnName);
			productAttributes.Columns.Add(AttributeDisplayOrderColumnName, typeof(int));
			productAttributes.Columns.Add(AttributeValueColumnName);

			ProductAttributeController productAttributeController = new ProductAttributeController();

			// Attributes are not merged. If the variant has any attribute views at all, the
			// product-level ones are ignored; product attributes are used only when the variant
			// has none.
			var productAttributeViews = productAttributeController.GetProductAttributeViewsByProductVariant(productVariant.ProductVariantID).ToList();
			if (productAttributeViews.Count == 0)
			{
				productAttributeViews = productAttributeController.GetProductAttributeViewsByProduct(product.ProductID).ToList();
			}

			// Selection options for every selection-type attribute are fetched in one call using
			// the distinct definition IDs. The rows built below search this list in memory.
			var productAttributeDefinitionSelections = new ProductAttributeDefinitionSelectionController().GetProductAttributeDefinitionSelections(productAttributeViews.Where(p => p.ProductAttributeDefinition.ProductAttributeType == (int) AttributeType.Selection).Select(p => p.ProductAttributeDefinition.ProductAttributeDefinitionID).Distinct().ToList()).ToList();

			foreach (var pav in productAttributeViews)
			{
				DataRow dr = productAttributes.NewRow();

				// Ungrouped attributes get an empty group name and a group order of -1000.
				if (pav.ProductAttributeGroup != null)
				{
					dr[AttributeGroupNameColumnName] = pav.ProductAttributeGroup.Name.GetValue();
					dr[AttributeGroupDisplayOrderColumnName] = pav.ProductAttributeGroup.DisplayOrder;
				}
				else
				{
					dr[AttributeGroupNameColumnName] = "";
					dr[AttributeGroupDisplayOrderColumnName] = -1000;
				}

				// A localized suffix from the resource key is appended to each attribute name.
				dr[AttributeNameColumnName] = pav.ProductAttributeDefinition.Name.GetValue()
					+ LocalizeString(TitleColonResourceKey);
				dr[AttributeHelpColumnName] = pav.ProductAttributeDefinition.HelpText.GetValue();
				dr[AttributeDisplayOrderColumnName] = pav.ProductAttributeDefinition.DisplayOrder;
				// The value starts empty, so an attribute whose typed value is null still produces
				// a row with a blank value.
				dr[AttributeValueColumnName] = "";

				// Booleans show the localized true or false text. A null boolean keeps the blank
				// value.
				if (pav.ProductAttributeDefinition.ProductAttributeType == (int) AttributeType.Boolean)
				{
				    if (pav.ProductAttribute.BooleanValue != null)
				    {
				        if (pav.ProductAttribute.BooleanValue.Value)
				        {
				            dr[AttributeValueColumnName] = Localization.GetString(TrueLabelResourceKey);
				        }
				        else
				        {
				            dr[AttributeValueColumnName] = Localization.GetString(FalseLabelResourceKey);
				        }
				    }
				}
				else if (pav.ProductAttributeDefinition.ProductAttributeType == (int) AttributeType.Decimal)
				{
                    if (pav.ProductAttribute.DecimalValue != null)
                    {
                        // Decimals use the current culture, so 2.5 renders as "2,5" under a
                        // culture with a comma decimal separator.
                        dr[AttributeValueColumnName] = (pav.ProductAttribute.DecimalValue.Value).ToString(BaseLocalization.CurrentCulture);
				    }
				}
				else if (pav.ProductAttributeDefinition.ProductAttributeType == (int) AttributeType.Number)
				{
                    if (pav.ProductAttribute.IntegerValue != null)
                    {
                        dr[AttributeValueColumnName] = (pav.ProductAttribute.IntegerValue.Value).ToString();
				    }
				}
				else if (pav.ProductAttributeDefinition.ProductAttributeType == (int) AttributeType.Selection)
				{
					if (!String.IsNullOrEmpty(pav.ProductAttribute.SelectionValue))
					{
						// The value holds option IDs joined by '|'. For example, "|4|7|" splits
						// into "", "4", "7" and "". The empty tokens are skipped, and each
						// remaining ID is matched against the string form of the selection IDs.
						// Matched texts are HTML-encoded and wrapped in the value separators, and
						// IDs with no match add nothing. The whole list is wrapped in the display
						// separator at both ends, even when no ID matched.
						var tokens = pav.ProductAttribute.SelectionValue.Split('|');
						dr[AttributeValueColumnName] = ProductAttributeDisplaySeparator;
						foreach (var token in tokens)
						{
							if (token == "")
							{
								continue;
							}

							var att = productAttributeDefinitionSelections.Where(pads => pads.ProductAttributeDefinitionSelectionID.ToString() == token).FirstOrDefault();

							if (att != null)
                            {
								dr[AttributeValueColumnName] = dr[AttributeValueColumnName]?.ToString() + AttributeValueSeparator + HttpUtility.HtmlEncode(ContentLocale.GetValue(att.Text)) + AttributeValueClosingSeparator;
							}
						}

						dr[AttributeValueColumnName] = dr[AttributeValueColumnName]?.ToString() + ProductAttributeDisplaySeparator;
					}
				}
				else if (pav.ProductAttributeDefinition.ProductAttributeType == (int) AttributeType.String)
				{
                    if (pav.ProductAttribute.StringValue != null)
                    {
					    dr[AttributeValueColumnName] = pav.ProductAttribute.StringValue.GetValue();
                    }
                }

				productAttributes.Rows.Add(dr);
			}

			// The sort expression is built from the sort column name constants. The first-in-group
			// pass below relies on rows with the same group name being next to each other after
			// this sort.
			productAttributes.DefaultView.Sort = AttributeGroupSortColumnName + ", " + AttributeGroupNameColumnName + ", " + AttributeDisplaySortColumnName + ", " + AttributeNameColumnName;
			// ToTable copies the rows in view order, so the loop that follows walks them sorted.
			productAttributes = productAttributes.DefaultView.ToTable();

			// The tracker starts as the empty string. At the start of the table, rows whose group
			// name is also empty are therefore marked false, and no ungrouped row there is flagged
			// as first in its group.
			String firstInGroupTest = "";

			foreach (DataRow dr in productAttributes.Rows)
			{
				if (firstInGroupTest != dr[AttributeGroupNameColumnName].ToString())
				{
					firstInGroupTest = dr[AttributeGroupNameColumnName].ToString();
					dr[FirstInGroupColumnName] = true;
				}
				else
				{
					dr[FirstInGroupColumnName] = false;
				}
			}


			// Attributes alone are enough to show the specifications panel, even when neither the
			// product nor the variant has specifications text. The tab is re-synced afterwards
			// because the panel may have just changed.
			if (!SpecificationsDetailsViewPanel.Visible && productAttributes.Rows.Count > 0)
			{
				SpecificationsDetailsViewPanel.Visible = true;
			}

			SpecificationsTabListItem.Visible = SpecificationsDetailsViewPanel.Visible;

			ProductAttributeListView.DataSource = productAttributes;
			ProductAttributeListView.DataBind();

			if (product.SellerID != null)
			{
				SellerController sellerController = new SellerController();
				// The seller is looked up from the cache by portal and the product's seller ID,
				// and its name is HTML-encoded for the link text.
				Seller seller = sellerController.GetCachedSeller(PortalId, (Int32)product.SellerID);
				SellerPanel.Visible = true;
				SellerHyperLink.Text = (HttpUtility.HtmlEncode(seller.Name.GetValue()));
			}
			else
			{
				SellerPanel.Visible = false;
			}

			if (!String.IsNullOrEmpty(productVariant.SKU))
			{
				SKUPanel.Visible = true;
				SKULabel.Text = productVariant.SKU;
			}
			else
			{
				SKUPanel.Visible = false;
			}

            // Reviews need both the site-wide setting and the product's own flag. ResetReviews
            // runs only in that case.
            if (Configuration.ProductReviewsActive && product.AllowProductReview)
			{
				ProductReviewAverageOverallRatingDnnRating.Visible = true;
				ReviewsDetailsViewPanel.Visible = true;
				ReviewsTabListItem.Visible = true;

				this.ResetReviews();
			}
			else
			{
				ProductReviewAverageOverallRatingDnnRating.Visible = false;
				ReviewsDetailsViewPanel.Visible = false;
				ReviewsTabListItem.Visible = false;
			}

			// The detail area is shown only if at least one tab panel is visible.
			ProductDisplayDetailPanel.Visible = OverviewDetailsViewPanel.Visible || SpecificationsDetailsViewPanel.Visible || TermsDetailsViewPanel.Visible || FAQDetailsViewPanel.Visible || FAQDetailsViewPanel.Visible || BuyingGuideDetailsViewPanel.Visible || ReviewsDetailsViewPanel.Visible;

			// An empty quantity box defaults to 1 before the limits are applied.
			if (QuantityDnnNumericTextBox.Text == "")
			{
				QuantityDnnNumericTextBox.Text = "1";
			}

			// The validator's minimum is 1 unless the variant sets a minimum. A current quantity
			// below that minimum is raised to it, so a minimum of 5 turns an entered 2 into 5.
			QuantityRangeValidator.MinimumValue = "1";
			if (productVariant.MinOrderQuantity != null)
			{
				QuantityRangeValidator.MinimumValue = productVariant.MinOrderQuantity.Value.ToString();

				if (QuantityDnnNumericTextBox.Value < (Int32)productVariant.MinOrderQuantity)
				{
					QuantityDnnNumericTextBox.Text = productVariant.MinOrderQuantity.Value.ToString();
				}
			}

			// Without a variant maximum the upper bound is Int32.MaxValue.
			QuantityRangeValidator.MaximumValue = Int32.MaxValue.ToString();
			if (productVariant.MaxOrderQuantity != null)
				QuantityRangeValidator.MaximumValue = productVariant.MaxOrderQuantity.Value.ToString();

			// When the minimum equals the maximum there is only one valid quantity, so the box is
			// disabled.
			if ((productVariant.MinOrderQuantity != null)
				&& (productVariant.MaxOrderQuantity != null)
				&& (productVariant.MaxOrderQuantity == productVariant.MinOrderQuantity))
			{
				QuantityDnnNumericTextBox.Enabled = false;
			}
			else
			{
				QuantityDnnNumericTextBox.Enabled = true;
			}

			// Picked booking dates are treated as portal-local time and converted to UTC. An
			// unpicked date stays null.
			DateTime? bookingStartDate = BookingStartDateDnnDateTimePicker.SelectedDate == null
											 ? null
											 : (DateTime?)TimeZoneInfo.ConvertTimeToUtc((DateTime)BookingStartDateDnnDateTimePicker.SelectedDate, PortalSettings.TimeZone);
			DateTime? bookingStopDate = BookingStopDateDnnDateTimePicker.SelectedDate == null
											 ? null
											 : (DateTime?)TimeZoneInfo.ConvertTimeToUtc((DateTime)BookingStopDateDnnDateTimePicker.SelectedDate, PortalSettings.TimeZone);
			int quantity;
			XElement xDoc;

			// Form
			xDoc = new XElement("dynamicFormOptions");

			DynamicForm.CollectDynamicFormResult(DynamicFormListView, xDoc);
			DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, xDoc);

			// Required parts are the undeleted, selected modifier-group parts with a positive
			// default quantity, plus every part behind the component models, whether or not the
			// customer selected it.
			List<ProductPart> requiredProductParts = productVariant.ActiveProductComponents.Where(pc => pc.ComponentType == (Int32)ProductComponentType.ModifierGroup).SelectMany(pc => pc.ProductParts).Where(pp => pp.Deleted == false && pp.Selected == true && pp.DefaultQuantity > 0).ToList();
			requiredProductParts.AddRange(productComponentModels.SelectMany(pcm => pcm.ProductPartModels).Select(ppm => ppm.ProductPart));

			// The parts combined into the variant use the same modifier-group rule, but from the
			// component models they take only selected parts with a quantity above zero.
			List<ProductPart> productParts = productVariant.ActiveProductComponents.Where(pc => pc.ComponentType == (Int32)ProductComponentType.ModifierGroup).SelectMany(pc => pc.ProductParts).Where(pp => pp.Deleted == false && pp.Selected == true && pp.DefaultQuantity > 0).ToList();
			productParts.AddRange(productComponentModels.SelectMany(pcm => pcm.ProductPartModels).Where(ppm => ppm.Selected == true).Select(ppm => ppm.ProductPart).Where(pp => pp.Quantity > 0));

			// Combine runs before CalculateProduct. The combined price, MSRP, savings and reward
			// values are read only after both have run.
			productVariant.Combine(productParts.ToList());

			// Int32.Parse expects the box text to be an integer string. Other text makes it throw
			// a FormatException.
			quantity = Int32.Parse(QuantityDnnNumericTextBox.Text);

			// The variant is priced for the entered quantity, booking dates, form options, current
			// user, client IP and portal.
			CartController.Instance.CalculateProduct(productVariant, null, quantity, bookingStartDate, bookingStopDate, xDoc, UserInfo, Request.UserHostAddress, PortalId);

			// Required Product Parts are required for pricing display
			requiredProductParts.ForEach(pp => CartController.Instance.CalculateProduct(pp.ProductVariant, pp, quantity, bookingStartDate, bookingStopDate, xDoc, UserInfo, Request.UserHostAddress, PortalId));

			// Tax is estimated only in tax-inclusive display mode, using the portal's default
			// country code. Each required part's product and variant are estimated the same way.
			if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
			{
				TaxClassController taxClassController = new TaxClassController();
				taxClassController.EstimateProductTax(product, productVariant, bookingStartDate, bookingStopDate, xDoc, PortalId, Global.GetDefaultCountry(PortalId).IsoAlpha2Code, Request.UserHostAddress, UserInfo, SalesOrderOriginType.DotNetNuke);

				requiredProductParts.ForEach(pp => taxClassController.EstimateProductTax(pp.ProductVariant.Product, pp.ProductVariant, bookingStartDate, bookingStopDate, xDoc, PortalId, Global.GetDefaultCountry(PortalId).IsoAlpha2Code, Request.UserHostAddress, UserInfo, SalesOrderOriginType.DotNetNuke));
			}

			// Each required part's formatted selling price is written to every component model's
			// part model with the same part ID. The break leaves only the innermost loop, so the
			// remaining components are still searched.
			foreach (ProductPart pp in requiredProductParts)
			{
				foreach (ProductComponentModel pcm in productComponentModels)
				{
					foreach (ProductPartModel ppm in pcm.ProductPartModels)
					{
						if (ppm.ProductPartID == pp.ProductPartID)
						{
							ppm.SellingPriceLabel =
								(Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
									? CurrencyController.Instance.FormatCurrency(PortalId, pp.ProductVariant.SellingPrice, pp.ProductVariant.SellingPriceWithTax)
									: CurrencyController.Instance.FormatCurrency(PortalId, pp.ProductVariant.SellingPrice);
							break;
						}
					}
				}
			}

			// The component list is bound only after the part price labels have been set, so the
			// bound rows carry the new prices.
			ProductComponentListView.DataSource = productComponentModels;
			ProductComponentListView.DataBind();

			// When there is a promotion price, the sale panel shows and the strikethrough class is
			// appended to the regular price panel. When there is none, every occurrence of the
			// class is removed.
			if (productVariant.CombinedPromotionPrice != null)
			{
				SalePricePanel.Visible = true;
				SalePriceValueLabel.Text = (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
											   ? CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPromotionPrice.Value, productVariant.CombinedPromotionPriceWithTax.Value)
											   : CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPromotionPrice.Value);
				PricePanel.CssClass += " StrikethroughHTMLDivElement";
			}
			else
			{
				SalePricePanel.Visible = false;
				SalePriceValueLabel.Text = "";
				PricePanel.CssClass = PricePanel.CssClass.Replace(" StrikethroughHTMLDivElement", "");
			}

			if (productVariant.CombinedMSRP != null)
			{
				MSRPPricePanel.Visible = true;
				MSRPValueLabel.Text = (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
										  ? CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedMSRP.Value, productVariant.CombinedMSRPWithTax.Value)
										  : CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedMSRP.Value);
			}
			else
			{
				MSRPPricePanel.Visible = false;
				MSRPValueLabel.Text = "";
			}

			PriceValueLabel.Text = (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
									   ? CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPrice, productVariant.CombinedPriceWithTax)
									   : CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPrice);

			// An interval of 0 means the price is not recurring. An interval of 1 passes an empty
			// count to the format string, so only the localized interval type appears; an interval
			// of 3 passes "3" together with that type.
			if (productVariant.RecurringInterval == 0)
			{
				RecurringLabel.Text = "";
			}
			else
			{
				RecurringLabel.Text = string.Format(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_RecurringInterval, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile),
													(productVariant.RecurringInterval == 1) ? "" : productVariant.RecurringInterval.ToString(),
													Localization.GetString(productVariant.RecurringIntervalType.ToString(), Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
			}

			// The sale and MSRP recurring labels copy the main label as it stands here. The
			// price-text override below clears only the main label.
			SaleRecurringLabel.Text = RecurringLabel.Text;
			MSRPRecurringLabel.Text = RecurringLabel.Text;

			// The percentage is the savings fraction times 100, rounded by Math.Round's default
			// to-even midpoint rule. For example, 0.256 gives "26% off", and 0.125 gives 12.5,
			// which rounds to "12% off".
			if (productVariant.CombinedSavings > 0)
			{
				SavingsValueLabel.Text = (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
											 ? CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedSavingsWithTax) + " (" + System.Math.Round(productVariant.CombinedPercentSavingsWithTax * 100).ToString() + "% off)"
											 : CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedSavings) + " (" + System.Math.Round(productVariant.CombinedPercentSavings * 100).ToString() + "% off)";
				SavingsPanel.Visible = true;
			}
			else
			{
				SavingsValueLabel.Text = "";
				SavingsPanel.Visible = false;
			}


			// Non-empty price text replaces the formatted price and hides the sale and savings
			// panels. The MSRP panel is left as set above.
			if (!String.IsNullOrEmpty(productVariant.PriceText.GetValue()))
			{
				PriceValueLabel.Text = productVariant.PriceText.GetValue();
				// The strikethrough class is removed, because no sale price is shown beside the
				// price text.
				PricePanel.CssClass = PricePanel.CssClass.Replace(" StrikethroughHTMLDivElement", "");
				SalePricePanel.Visible = false;
				SavingsPanel.Visible = false;
				RecurringLabel.Text = "";
			}

			// Reward points need the global rewards setting, the order-reward setting and the
			// variant's combined flag. Earnings are calculated for the variant and for each
			// required part before the qualified total is shown.
			if (Configuration.RewardsPointActive
				&& Configuration.RewardsPointRewardOrderActive
				&& productVariant.CombinedAllowRewardsPoint)
			{
				RewardsPointRewardPanel.Visible = true;

				RewardsPointController rewardsPointController = new RewardsPointController();
				rewardsPointController.CalculatePointEarnings(productVariant, PortalId);

				// Required Product Parts are required for point earnings
				foreach (ProductPart pp in requiredProductParts)
				{
					rewardsPointController.CalculatePointEarnings(pp.ProductVariant, PortalId);
				}

				RewardsPointRewardLabel.Text = productVariant.CombinedRewardsPointsQualified.ToString();
			}
			else
			{
				RewardsPointRewardPanel.Visible = false;
			}
		}
	}
}
