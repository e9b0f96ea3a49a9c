/*
 * Code-behind for a checkout order-summary control with three jobs: recalculating the cart,
 * rendering the order, and keeping the billing and shipping address forms in step. PrimeData
 * passes the shared salesOrder and salesPayments fields to CartController.CalculateAll, saves the
 * order and refreshes the cart cookie. BindData then reads that order to build a DataTable for
 * SalesOrderDetailGridView and to fill the summary labels with formatted amounts. The country
 * handlers rebuild subdivision lists, relabelling each subdivision from the localized region list.
 * While SameAsBillingCheckBox is checked, billing changes are copied to shipping through
 * BindAddressFields, and shipping methods are rebound.
 */
#region Using Directives

using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Data.Linq;
using Fenrotor.Globalization;
using Fenrotor.Xml.Linq;
using Configuration = Fenrotor.Business.Fenrotor.SolmeTec.Configuration;
using Country = Fenrotor.Globalization.Country;
using Subdivision = Fenrotor.Globalization.Subdivision;
using CurrencyController = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController;
using ProductController = Fenrotor.Business.Fenrotor.SolmeTec.ProductController;
using ProductVariantController = Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantController;
using CartController = Fenrotor.Business.Fenrotor.SolmeTec.CartController;

#endregion

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard13
{
	public partial class Display : StorefrontPortalModuleBase
	{
        private void PrimeData()
		{
			// CalculateAll gets the order, the payments, the user, the client IP and the portal.
			// The order is saved after the calculation so the stored order carries whatever
			// CalculateAll changed, and the cart cookie is refreshed last.
			CartController.Instance.CalculateAll(salesOrder, salesPayments, UserInfo, this.Request.UserHostAddress, PortalId);
			salesOrderController.Update(salesOrder);
			CartController.Instance.UpdateCartCookie(PortalId);
		}

		private void BindData()
		{
			// Order Items:

			var dataTable = new DataTable();
			// Only SalesOrderDetailID is typed; every other column holds strings (HTML fragments
			// or formatted amounts) bound by name in the grid.
			dataTable.Columns.Add("SalesOrderDetailID", typeof(Int32));
			dataTable.Columns.Add("ProductDetailUrl");
			dataTable.Columns.Add("ProductName");
			dataTable.Columns.Add("ProductOptions");
			dataTable.Columns.Add("ProductKits");
			dataTable.Columns.Add("UnitPrice");
			dataTable.Columns.Add("Quantity");
			dataTable.Columns.Add("ExtendedPrice");

			ProductController productController = new ProductController();

			// Only top-level lines become rows; a detail whose ParentSalesOrderDetailID is set is
			// shown only as a kit line under its parent.
			foreach (var salesOrderDetail in salesOrder.SalesOrderDetails.Where(x => x.ParentSalesOrderDetailID == null))
			{

				// The variant and its product are looked up again by ID, so the URL and names come
				// from current catalog data rather than from the order line.
				var productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);

				var dataRow = dataTable.NewRow();
				dataRow["SalesOrderDetailID"] = salesOrderDetail.SalesOrderDetailID;

				// ProductDetailUrl:
				var product = productController.GetProduct(productVariant.ProductID);
				// For an unpublished product, ProductDetailUrl stays DBNull, so the row gets no
				// detail link.
				if (product.Published)
				{
					// Each query value pairs an ID with a URL-friendly name. The product's
					// localized UrlName is used when it is non-empty, otherwise its localized
					// Name.
					var queryStringCollection = new string[]
					{
						(Global.QueryStringKeys.ProductID + '=' + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName)))),
						(Global.QueryStringKeys.ProductVariantID + '=' + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())))
					};

					// When ProductDetailUrl is empty, the default localized ProductDetail tab is
					// used. Otherwise the value is parsed as a tab ID, so a non-numeric value
					// makes int.Parse throw.
					dataRow["ProductDetailUrl"] = DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), string.Empty, queryStringCollection);
				}

				// ProductName:
				dataRow["ProductName"] = ContentLocale.GetValue(productVariant.Product.Name) + (string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Name))? string.Empty : ("<br/>" + ContentLocale.GetValue(productVariant.Name)));

				// ProductOptions:
				if (salesOrderDetail.DynamicFormResult != null)
				{
					string html = string.Empty;

					// Each DynamicFormResult element becomes a bold "Label:" span followed by one
					// div per value. Labels and values are HTML-encoded.
					foreach (var element in salesOrderDetail.DynamicFormResult.Descendants("DynamicFormResult"))
					{
						// Paragraph wrappers are stripped from the label before encoding;
						// otherwise they would show as literal tags once encoded.
						var label = element.Attribute("Label").Value.Replace("<p>", "").Replace("</p>", "").Replace("<P>", "").Replace("</P>", "").Replace("<p dir=\"ltr\">", "").Replace("<P dir=\"ltr\">", "").Replace("<p dir=\"ltr\">", "").Replace("<P dir=\"ltr\">", "");
						html += "<span style=\"font-weight: bold;\">" + HttpUtility.HtmlEncode(label) + ":</span>";

						foreach (string value in XUtil.GetValues(element))
						{
							html += "<div>" + HttpUtility.HtmlEncode(value) + "</div>";
						}
					}

					dataRow["ProductOptions"] = html;
				}

				// ProductKits:
				if (salesOrderDetail.SalesOrderDetails.Count > 0)
				{
					string html = string.Empty;

					foreach (var compositeSalesOrderDetail in salesOrderDetail.SalesOrderDetails)
					{
						// Each child line becomes a list item holding its localized product name,
						// plus " - " and the variant name when that is non-empty.
						html += "<li class='normal-text' style='padding: 0px; margin: 0px 0px 5px 15px;'>" + HttpUtility.HtmlEncode(ContentLocale.GetValue(compositeSalesOrderDetail.ProductName) + (string.IsNullOrEmpty(ContentLocale.GetValue(compositeSalesOrderDetail.ProductVariantName)) ? string.Empty : (" - " + ContentLocale.GetValue(compositeSalesOrderDetail.ProductVariantName)))) + "</li>";
						// The encoded PartQuantity is appended after the closing li tag rather
						// than inside it.
						html += HttpUtility.HtmlEncode(compositeSalesOrderDetail.PartQuantity);
					}

					dataRow["ProductKits"] = html;
				}

				// UnitPrice:
				dataRow["UnitPrice"] = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedPrice);

				// Recurring:
				if (productVariant.RecurringInterval > 0)
				{
					// The recurring suffix is formatted from the interval count and the localized
					// interval type. An interval of 1 passes an empty string in place of the
					// count, while an interval of 3 passes "3".
					dataRow["UnitPrice"] += string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1 ? string.Empty : productVariant.RecurringInterval.ToString(), Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
				}

				dataRow["Quantity"] = salesOrderDetail.Quantity;

				// When GeneralPriceDisplayMode is 2, the amount with tax is passed as well as the
				// amount without tax; any other mode formats only the amount without tax.
				dataRow["ExtendedPrice"] = Configuration.GeneralPriceDisplayMode == 2 ?
				CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedTotalAmount, salesOrderDetail.CombinedTotalAmountWithTax) :
				CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedTotalAmount);

				dataTable.Rows.Add(dataRow);
			}

			// Binding the table to the grid renders one row per top-level order line.
			SalesOrderDetailGridView.DataSource = dataTable;
			SalesOrderDetailGridView.DataBind();

			// Dynamic Form Result:

			CheckoutDynamicFormResultLiteral.Text = string.Empty;

			// Order-level form answers are rendered the same way as per-item options.
			if (salesOrder.DynamicFormResult != null)
			{
				string html = string.Empty;

				foreach (var element in salesOrder.DynamicFormResult.Descendants("DynamicFormResult"))
				{
					var label = element.Attribute("Label").Value.Replace("<p>", "").Replace("</p>", "").Replace("<P>", "").Replace("</P>", "").Replace("<p dir=\"ltr\">", "").Replace("<P dir=\"ltr\">", "").Replace("<p dir=\"ltr\">", "").Replace("<P dir=\"ltr\">", "");
					html += "<span style=\"font-weight: bold;\">" + HttpUtility.HtmlEncode(label) + ":</span>";

					foreach (string value in XUtil.GetValues(element))
					{
						html += "<div>" + HttpUtility.HtmlEncode(value) + "</div>";
					}
				}

				CheckoutDynamicFormResultLiteral.Text = html;
			}

			// Total Sales Order Detail Discount

			TotalSalesOrderDetailDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalSalesOrderDetailDiscountAmount);

			// Subtotal, shipping and handling follow the same mode-2 rule as ExtendedPrice. Taxes,
			// savings and total are always formatted as a single amount.
			SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == 2 ?
				CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount, salesOrder.SubTotalAmountWithTax) :
				CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount);

			ShippingLabel.Text = Configuration.GeneralPriceDisplayMode == 2 ?
				CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalShippingAmount, salesOrder.TotalShippingAmountWithTax) :
				CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalShippingAmount);

			HandlingLabel.Text = Configuration.GeneralPriceDisplayMode == 2 ?
				CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalHandlingAmount, salesOrder.TotalHandlingAmountWithTax) :
				CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalHandlingAmount);

			TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalTaxAmount);

			TotalDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalSavingsAmount);

			TotalLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalAmount);
		}

		#region Event Handlers

		/// <summary>
		/// Copies every billing field into its shipping counterpart. The shipping subdivision list
		/// is rebuilt for the billing country before the billing subdivision is selected, so the
		/// value being selected is among the list items.
		/// </summary>
		private void BindAddressFields()
		{
			// Shipping Address:

			ShippingFirstNameTextBox.Text = BillingFirstNameTextBox.Text;
			ShippingLastNameTextBox.Text = BillingLastNameTextBox.Text;
			ShippingCompanyTextBox.Text = BillingCompanyTextBox.Text;
			ShippingStreetTextBox.Text = BillingStreetTextBox.Text;
			ShippingCityTextBox.Text = BillingCityTextBox.Text;

			var subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);

			// Region entries are looked up under the parent key "Country:" followed by the
			// selected country code.
			var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ':' + BillingCountryDropDownList.SelectedValue);
			subdivisions.ForEach(s =>
			{
				// A subdivision matches a region entry when the entry value equals its AlphaCode,
				// ignoring case. A match with non-empty localized text overwrites AlphaCode, which
				// is then used as both the display text and the sort key.
				var listEntryInfo = regionList.FirstOrDefault(l => l.Value.ToLower() == s.AlphaCode.ToLower());
				if (listEntryInfo != null && !string.IsNullOrEmpty(ContentLocale.GetValue(listEntryInfo.Text)))
				{
					s.AlphaCode = ContentLocale.GetValue(listEntryInfo.Text);
				}
			});

			// Sorting happens after relabelling, so the list is ordered by the text the user sees.
			subdivisions = subdivisions.OrderBy(s => s.AlphaCode).ToList();

			ShippingSubdivisionDropDownList.Items.Clear();
			// A "not applicable" item with an empty value is offered only when a subdivision is
			// not required.
			if (!Configuration.GeneralProfileSubdivisionRequired)
			{
				ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), string.Empty));
			}
			subdivisions.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.AlphaCode, s.Code)));
			ShippingSubdivisionDropDownList.SelectedValue = BillingSubdivisionDropDownList.SelectedValue;

			ShippingPostalCodeTextBox.Text = BillingPostalCodeTextBox.Text;
			// The postal code requirement follows the billing side, which its own country handler
			// sets.
			ShippingPostalCodeRequiredFieldValidator.Enabled = BillingPostalCodeRequiredFieldValidator.Enabled;

			ShippingCountryDropDownList.SelectedValue = BillingCountryDropDownList.SelectedValue;

			ShippingPhoneTextBox.Text = BillingPhoneTextBox.Text;
			ShippingEmailTextBox.Text = BillingEmailTextBox.Text;
		}

		/// <summary>
		/// The postal code validator is enabled only for countries with a postal code system; a
		/// code that finds no country makes the HasPostalCodeSystem read throw.
		/// </summary>
		protected void BillingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
		{
			var country = Country.GetCountryByIsoAlpha2Code(BillingCountryDropDownList.SelectedValue);

			BillingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;

			var subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);

			// The relabel-and-sort steps match BindAddressFields, but here they target the billing
			// list and select no item.
			var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ':' + BillingCountryDropDownList.SelectedValue);
			subdivisions.ForEach(s =>
			{
				var listEntryInfo = regionList.FirstOrDefault(l => l.Value.ToLower() == s.AlphaCode.ToLower());
				if (listEntryInfo != null && !string.IsNullOrEmpty(ContentLocale.GetValue(listEntryInfo.Text)))
				{
					s.AlphaCode = ContentLocale.GetValue(listEntryInfo.Text);
				}
			});

			subdivisions = subdivisions.OrderBy(s => s.AlphaCode).ToList();
			
			BillingSubdivisionDropDownList.Items.Clear();
			if (!Configuration.GeneralProfileSubdivisionRequired)
			{
				BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), string.Empty));
			}
			subdivisions.ForEach(s => BillingSubdivisionDropDownList.Items.Add(new ListItem(s.AlphaCode, s.Code)));

			// While shipping mirrors billing, the shipping address must follow the new billing
			// country, and shipping methods are rebound because the destination has changed.
			if (SameAsBillingCheckBox.Checked)
			{
				BindAddressFields();
				BindShippingMethods();
			}
		}

		/// <summary>
		/// Same list rebuild as the billing handler, but shipping methods are always rebound, since
		/// the destination has changed whether or not billing is mirrored.
		/// </summary>
		protected void ShippingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
		{
			var country = Country.GetCountryByIsoAlpha2Code(ShippingCountryDropDownList.SelectedValue);
			ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;

			var subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);

			var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ':' + ShippingCountryDropDownList.SelectedValue);
			subdivisions.ForEach(s =>
			{
				var listEntryInfo = regionList.FirstOrDefault(l => l.Value.ToLower() == s.AlphaCode.ToLower());
				if (listEntryInfo != null && !string.IsNullOrEmpty(ContentLocale.GetValue(listEntryInfo.Text)))
				{
					s.AlphaCode = ContentLocale.GetValue(listEntryInfo.Text);
				}
			});

			subdivisions = subdivisions.OrderBy(s => s.AlphaCode).ToList();
			
			ShippingSubdivisionDropDownList.Items.Clear();
			if (!Configuration.GeneralProfileSubdivisionRequired)
			{
				ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), string.Empty));
			}
			subdivisions.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.AlphaCode, s.Code)));

			BindShippingMethods();
		}

		protected void SameAsBillingCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// The shipping form is hidden while checked, yet BindAddressFields runs in both cases,
			// so unchecking leaves the shipping form prefilled with the billing values.
			ShippingAddressDetailsViewPanel.Visible = !SameAsBillingCheckBox.Checked;

			BindAddressFields();
		}

        /// <summary>
        /// Hides both the address entry and order placement panels.
        /// </summary>
        private void UpdateContent()
        {
            BillingAndShippingPanel.Visible = false;

            PlaceOrderPanel.Visible = false;
        }

        #endregion
    }
}
