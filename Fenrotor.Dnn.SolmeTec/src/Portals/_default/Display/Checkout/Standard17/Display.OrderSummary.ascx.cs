/*
 * Builds the checkout order summary and keeps the billing and shipping address controls in step.
 * LoadSalesOrderDetailGridView reads the salesOrder and salesPayments fields. It turns each
 * top-level order line into a row of an in-memory DataTable, binds that table to the grid, and
 * then fills the total, payment, balance and rewards labels. When the billing country changes, the
 * handler rebuilds the billing subdivision list. If the same-as-billing box is checked, it then
 * calls CopyVisitorToShipping, which mirrors every billing field into the shipping controls,
 * followed by CopyShippingToShippingMethod.
 */
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Data.Dnn;
using Fenrotor.Globalization;
using Fenrotor.Gateway;
using Fenrotor.Xml.Linq;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard17
{
	public partial class Display : StorefrontPortalModuleBase
	{

		#region Private Methods

		private void LoadSalesOrderDetailGridView()
		{
			// Columns added by name alone default to string, so only the image width (Unit) and
			// quantity (int) are typed; the published flag and the image-visible flag are stored
			// as their string forms.
			var dataTable = new DataTable();
			dataTable.Columns.Add(SalesOrderDetailIDColumnName);
			dataTable.Columns.Add(ImageWidthColumnName, typeof(Unit));
			dataTable.Columns.Add(ImageUrlColumnName);
			dataTable.Columns.Add(ImageAlternateTextColumnName);
			dataTable.Columns.Add(QuantityColumnName, typeof(int));
			dataTable.Columns.Add(ImageVisibleColumnName);
			dataTable.Columns.Add(ProductLinkableColumnName);
			dataTable.Columns.Add(ProductLinkUrlColumnName);
			dataTable.Columns.Add(ProductNameColumnName);
			dataTable.Columns.Add(ProductVariantPartDescriptionColumnName);
			dataTable.Columns.Add(PriceColumnName);
			dataTable.Columns.Add(TotalAmountColumnName);
			// Only lines without a parent become rows; child lines are shown inside their parent's
			// row as a parts description.
			foreach (var salesOrderDetail in salesOrder.SalesOrderDetails.Where(salesOrderDetail => salesOrderDetail.ParentSalesOrderDetailID == null))
			{
				var productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);
				var dataRow = dataTable.NewRow();
				dataRow[SalesOrderDetailIDColumnName] = salesOrderDetail.SalesOrderDetailID;

				// The product is looked up through the variant, so a row needs both the variant
				// and its product to resolve.
				var product = new ProductController().GetProduct(productVariant.ProductID);
				dataRow[ProductLinkableColumnName] = product.Published;
				// Unpublished products get no link URL, so that column stays DBNull for their
				// rows.
				if (product.Published)
				{
					// Each query value is built from the ID plus a URL name, falling back to the
					// product name when UrlName is empty, and is then URL-encoded.
					var queryStringCollection = new string[] { Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(),
						string.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue())), Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(),
						productVariant.GetLocalizedUrlNameOrDefault())) };
					// An empty ProductDetailUrl uses the portal's default localized ProductDetail
					// tab; otherwise the field is parsed as a tab ID, and int.Parse throws on
					// non-numeric text.
					dataRow[ProductLinkUrlColumnName] = Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl),
						PortalId), null, queryStringCollection);
				}

				// Determine which Gallery to use for the Product Image
				var galleryController = new GalleryController();
				var productVariantGallery = galleryController.GetDefaultGalleryByProductVariant(salesOrderDetail.ProductVariantID, GalleryFormatType.ProductThumbnailImage);
				// A thumbnail gallery on the variant takes precedence; the product's default
				// thumbnail gallery is used only when the variant has none.
				var gallery = productVariantGallery ?? galleryController.GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.ProductThumbnailImage);
				// The width is set even when no image is shown.
				dataRow[ImageWidthColumnName] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);
				if (gallery != null)
				{
					// The image path is the upload folder, then the portal ID, then the folder
					// fragment, then the media file name.
					dataRow[ImageUrlColumnName] = Global.FilePaths.UploadedGalleryFilesFolderView + PortalId + Global.FilePaths.UploadedGalleryFilesFolderView_ConcatFragment + gallery.MediaFile.GetValue();
					dataRow[ImageAlternateTextColumnName] = gallery.AlternateText.GetValue();
					dataRow[ImageVisibleColumnName] = true;
				}
				else
				{
					// URL and alternate text stay DBNull here; only the visible flag is set.
					dataRow[ImageVisibleColumnName] = false;
				}

				// For example, product "Shirt" with variant "Red" gives "Shirt: Red", and an empty
				// variant name gives just "Shirt".
				dataRow[ProductNameColumnName] = product.Name.GetValue() + (string.IsNullOrEmpty(productVariant.Name.GetValue()) ? "" : ": " + productVariant.Name.GetValue());
				if (salesOrderDetail.DynamicFormResult != null)
				{
					var description = "";
					foreach (var formElement in salesOrderDetail.DynamicFormResult.Descendants("field"))
					{
						// Field names are tidied by plain substring removal, so
						// "Gift_Message_Field" becomes "Gift Message Field" and then "Gift
						// Message"; the listed words are removed anywhere they occur, even inside
						// longer words.
						var name = formElement.Attribute("name").Value.Replace("_", " ").Replace(" Field", "").Replace("Sales", "").Replace("Order", "").Replace("Detail", "").Replace("Product", "").Replace("Variant", "");
						// Names and values are HTML-encoded, while the paragraph and break tags
						// are appended as literal markup.
						description += "<p>" + HttpUtility.HtmlEncode(name) + ":";
						foreach (var part in formElement.GetValues())
							description += "<br />" + HttpUtility.HtmlEncode(part) + "</p>";
					}
					dataRow[ProductVariantPartDescriptionColumnName] = description;
				}

				// When a line has child parts, this assignment replaces any form description
				// written above, so such a row shows only the parts list.
				if (salesOrderDetail.SalesOrderDetails.Count > 0)
				{
					var description = "";
					foreach (var salesOrderDetailPart in salesOrderDetail.SalesOrderDetails)
					{
						// Each part reads like "Bolt: M6 - x4", using the part's own product and
						// variant names and its PartQuantity.
						description += "<p>" + HttpUtility.HtmlEncode(salesOrderDetailPart.ProductName.GetValue() + (string.IsNullOrEmpty(salesOrderDetailPart.ProductVariantName.GetValue()) ? "" :
							": " + salesOrderDetailPart.ProductVariantName.GetValue())) + " - ";
						description += "x" + HttpUtility.HtmlEncode(salesOrderDetailPart.PartQuantity) + "</p>";
					}
					dataRow[ProductVariantPartDescriptionColumnName] = description;
				}

				dataRow[PriceColumnName] = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedPrice);
				// An interval of 1 passes an empty count, so the suffix names only the interval
				// type; an interval of 3 passes "3". The type text is localized by its enum name.
				if (productVariant.RecurringInterval > 0)
					dataRow[PriceColumnName] += string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile),
						productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString(), Localization.GetString(productVariant.RecurringIntervalType.ToString(),
						Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
				dataRow[QuantityColumnName] = salesOrderDetail.Quantity;
				// In the tax-inclusive display mode, both the net and the with-tax totals go to
				// FormatCurrency; otherwise only the net total is formatted.
				dataRow[TotalAmountColumnName] = Configuration.GeneralPriceDisplayMode == (int)Global.PriceDisplayModes.AllPricesIncludeTax ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedTotalAmount, salesOrderDetail.CombinedTotalAmountWithTax) :
					CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedTotalAmount);
				dataTable.Rows.Add(dataRow);
			}

			// Binding happens once, after every row has been added.
			SalesOrderDetailGridView.DataSource = dataTable;
			SalesOrderDetailGridView.DataBind();

			// The literal is cleared first so an order with no checkout form result shows nothing.
			CheckoutDynamicFormResultLiteral.Text = "";
			if (salesOrder.DynamicFormResult != null)
			{
				var description = "";
				foreach (var formElement in salesOrder.DynamicFormResult.Descendants("field"))
				{
					var name = formElement.Attribute("name").Value.Replace("_", " ").Replace(" Field", "").Replace("Sales", "").Replace("Order", "").Replace("Detail", "").Replace("Product", "").Replace("Variant", "");
					description += "<p>" + HttpUtility.HtmlEncode(name) + ":";
					foreach (var part in formElement.GetValues())
						description += "<br />" + HttpUtility.HtmlEncode(part) + "</p>";
				}
				CheckoutDynamicFormResultLiteral.Text = description;
			}

			TotalSalesOrderDetailDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalSalesOrderDetailDiscountAmount);
			SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == (int)Global.PriceDisplayModes.AllPricesIncludeTax ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount, salesOrder.SubTotalAmountWithTax) :
				CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount);
			ShippingLabel.Text = Configuration.GeneralPriceDisplayMode == (int)Global.PriceDisplayModes.AllPricesIncludeTax ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalShippingAmount,
				salesOrder.TotalShippingAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalShippingAmount);
			HandlingLabel.Text = Configuration.GeneralPriceDisplayMode == (int)Global.PriceDisplayModes.AllPricesIncludeTax ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalHandlingAmount,
				salesOrder.TotalHandlingAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalHandlingAmount);

			TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalTaxAmount);
			TotalDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalSavingsAmount);
			// Savings are held as a negative amount, so the panel appears only when there is some
			// discount.
			TotalDiscountPanel.Visible = (salesOrder.TotalSavingsAmount < 0);
			TotalLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalAmount);
			// Received payments and the current salesPayments are summed and negated. For example,
			// a total of 100 with 30 received and 20 pending gives -50, and the balance due is 100
			// + (-50) = 50.
			var totalPayment = (-1) * (salesOrder.TotalPaymentReceived + salesPayments.Sum(salesPayment => salesPayment.PaymentAmount));
			TotalPaymentLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, totalPayment);
			BalanceDueLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalAmount + totalPayment);

			// The rewards panel needs both the rewards program and order rewards switched on.
			RewardsPointQualifiedPanel.Visible = (Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive);
			RewardsPointQualifiedLabel.Text = salesOrder.RewardsPointsQualified.ToString();
		}

		/// <summary>
		/// Copies every billing field into the matching shipping control, rebuilding the shipping
		/// subdivision list from the billing country so the billing subdivision code can be
		/// selected.
		/// </summary>
		private void CopyVisitorToShipping()
		{
			ShippingFirstNameTextBox.Text = BillingFirstNameTextBox.Text;
			ShippingLastNameTextBox.Text = BillingLastNameTextBox.Text;
			ShippingCompanyTextBox.Text = BillingCompanyTextBox.Text;
			ShippingStreetTextBox.Text = BillingStreetTextBox.Text;
			ShippingCityTextBox.Text = BillingCityTextBox.Text;

			var subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
			var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "\\" + BillingCountryDropDownList.SelectedValue);
			// A subdivision name is swapped for the value of the region list entry whose text
			// matches it; SingleOrDefault throws if two entries share that text.
			subdivisionList.ForEach(delegate(Subdivision subdivision)
			{
				var listEntryInfo = regionList.SingleOrDefault(listEntry => listEntry.Text == subdivision.Name);
				if (listEntryInfo != null)
					subdivision.Name = listEntryInfo.Value;
			});

			// Sorting uses the localized name, which is also the text each item displays.
			subdivisionList = subdivisionList.OrderBy(subdivision => ContentLocale.GetValue(subdivision.Name)).ToList();

			ShippingSubdivisionDropDownList.Items.Clear();
			// When a subdivision is not required, an empty-valued "not applicable" item goes
			// first, so an empty selection stays valid.
			if (!Configuration.GeneralProfileSubdivisionRequired)
				ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));

			subdivisionList.ForEach(delegate(Subdivision subdivision)
			{
				ShippingSubdivisionDropDownList.Items.Add(new ListItem(ContentLocale.GetValue(subdivision.Name), subdivision.SubdivisionCode));
			});
			// The list must be filled before this assignment, since DropDownList rejects a value
			// that is not among its items.
			ShippingSubdivisionDropDownList.SelectedValue = BillingSubdivisionDropDownList.SelectedValue;

			ShippingPostalCodeTextBox.Text = BillingPostalCodeTextBox.Text;
			// The shipping postal code requirement follows the billing one, which the country
			// handler sets.
			ShippingPostalCodeRequiredFieldValidator.Enabled = BillingPostalCodeRequiredFieldValidator.Enabled;
			ShippingCountryDropDownList.SelectedValue = BillingCountryDropDownList.SelectedValue;
			ShippingPhoneTextBox.Text = BillingPhoneTextBox.Text;
			ShippingEmailTextBox.Text = BillingEmailTextBox.Text;
		}

		#endregion

		#region Event Handlers

		protected void BillingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
		{
			var country = Country.GetCountryByIsoAlpha2Code(BillingCountryDropDownList.SelectedValue);
			// The postal code becomes required only for countries that have a postal code system.
			BillingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
			// Fill the ddl with the subdivision info of this country
			var subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
			// Region list entries for this country supply replacement names for matching
			// subdivisions, as in CopyVisitorToShipping.
			var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "\\" + BillingCountryDropDownList.SelectedValue);
			subdivisionList.ForEach(delegate(Subdivision subdivision)
			{
				var listEntryInfo = regionList.SingleOrDefault(listEntry => listEntry.Text == subdivision.Name);
				if (listEntryInfo != null)
					subdivision.Name = listEntryInfo.Value;
			});

			subdivisionList = subdivisionList.OrderBy(subdivision => ContentLocale.GetValue(subdivision.Name)).ToList();

			BillingSubdivisionDropDownList.Items.Clear();
			// The empty "not applicable" item is offered only when a subdivision is not required.
			if (!Configuration.GeneralProfileSubdivisionRequired)
				BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));

			subdivisionList.ForEach(delegate(Subdivision subdivision)
			{
				BillingSubdivisionDropDownList.Items.Add(new ListItem(ContentLocale.GetValue(subdivision.Name), subdivision.SubdivisionCode));
			});

			// Shipping is refreshed only when it mirrors billing. The copy runs first, so the
			// shipping controls already hold the billing values when CopyShippingToShippingMethod
			// is called.
			if (SameAsBillingCheckBox.Checked)
			{
				CopyVisitorToShipping();
				CopyShippingToShippingMethod();
			}
		}

		#endregion
	}
}
