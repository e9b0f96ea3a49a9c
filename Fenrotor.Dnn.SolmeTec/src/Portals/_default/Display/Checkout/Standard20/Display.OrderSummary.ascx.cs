/*
 * Builds the checkout order summary and keeps the billing and shipping address forms in step.
 * SalesOrderDetailGridViewDataBind turns each top-level line of salesOrder into a DataTable row
 * with a link, thumbnail, name, options, parts and prices, binds it to the grid, and then fills
 * the order-level totals from salesOrder and salesPayments. When the billing country changes, the
 * billing subdivision list is rebuilt for that country. If the same-as-billing box is checked,
 * every billing field is then copied to shipping and ShippingAddressChanged runs, in that order,
 * so it sees the copied values.
 */
using System.Linq;
using Fenrotor.Xml.Linq;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard20 {

	public partial class Display : StorefrontPortalModuleBase {

	#region Control Methods

		/// <summary>
		/// Only lines without a parent become grid rows. Child lines are listed as parts inside
		/// their parent's row. Columns hold strings unless typed otherwise, and a column left unset
		/// stays DBNull.
		/// </summary>
		private void SalesOrderDetailGridViewDataBind() {
			var salesOrderDetailDataTable = new global::System.Data.DataTable();

			salesOrderDetailDataTable.Columns.Add("SalesOrderDetailID");
			salesOrderDetailDataTable.Columns.Add("SalesOrderDetailImageWidth", typeof(global::System.Web.UI.WebControls.Unit));
			salesOrderDetailDataTable.Columns.Add("SalesOrderDetailImageSourceUrl");
			salesOrderDetailDataTable.Columns.Add("SalesOrderDetailImageAlternateText");
			salesOrderDetailDataTable.Columns.Add("SalesOrderDetailImageVisible", typeof(int));
			salesOrderDetailDataTable.Columns.Add("SalesOrderDetailNavigateUrl");
			salesOrderDetailDataTable.Columns.Add("SalesOrderDetailName");
			salesOrderDetailDataTable.Columns.Add("SalesOrderDetailDescription");
			salesOrderDetailDataTable.Columns.Add("SalesOrderDetailOptions");
			salesOrderDetailDataTable.Columns.Add("SalesOrderDetailPartQuantity");
			salesOrderDetailDataTable.Columns.Add("SalesOrderDetailItemPrice");
			salesOrderDetailDataTable.Columns.Add("SalesOrderDetailMultipleQuantity");
			salesOrderDetailDataTable.Columns.Add("SalesOrderDetailPrice");

			// One ProductController serves the whole loop, while the variant and gallery
			// controllers are created each time they are used.
			var productController = new global::Fenrotor.Business.Fenrotor.SolmeTec.ProductController();

			foreach (var salesOrderDetail in salesOrder.SalesOrderDetails.Where(e => !e.ParentSalesOrderDetailID.HasValue)) {
				var productVariant = new global::Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);

				var salesOrderDetailDataRow = salesOrderDetailDataTable.NewRow();

				salesOrderDetailDataRow["SalesOrderDetailID"] = salesOrderDetail.SalesOrderDetailID;

				var product = productController.GetProduct(productVariant.ProductID);

				// Only published products get a link, so rows for unpublished products leave
				// NavigateUrl empty.
				if (product.Published) {
					// Each value pairs an ID with a readable name through OptimizeQueryValue
					// before URL encoding. The product uses its localized UrlName, or its
					// localized Name when UrlName is empty.
					var queryStrings = new string[] {
						global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(global::Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) ? global::Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name) : global::Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName))),
						global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault()))
					};

					// An empty ProductDetailUrl sends the link to the portal's default product
					// detail tab. Otherwise it is parsed as a tab ID, and a non-numeric value
					// throws FormatException.
					salesOrderDetailDataRow["SalesOrderDetailNavigateUrl"] = global::System.Convert.ToString(global::DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? global::Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalId, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), null, queryStrings));
				}

				// Looks for the variant's tiny-format default gallery first and falls back to the
				// product's default gallery.
				var gallery = new global::Fenrotor.Business.Fenrotor.SolmeTec.GalleryController().GetDefaultGalleryByProductVariant(salesOrderDetail.ProductVariantID, global::Fenrotor.Business.Fenrotor.SolmeTec.GalleryFormatType.Tiny);

				if (gallery == null) {
					gallery = new global::Fenrotor.Business.Fenrotor.SolmeTec.GalleryController().GetDefaultGalleryByProduct(product.ProductID, global::Fenrotor.Business.Fenrotor.SolmeTec.GalleryFormatType.Tiny);
				}

				// The width is set even when there is no image, so every row gets the configured
				// thumbnail width.
				salesOrderDetailDataRow["SalesOrderDetailImageWidth"] = global::System.Web.UI.WebControls.Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

				if (gallery != null) {
					// For example, portal 3 and a MediaFile of "a.jpg" give
					// "~/Portals/3/Products/a.jpg".
					salesOrderDetailDataRow["SalesOrderDetailImageSourceUrl"] = "~/Portals/" + PortalId + "/Products/" + global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile);
					salesOrderDetailDataRow["SalesOrderDetailImageAlternateText"] = global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText);
					salesOrderDetailDataRow["SalesOrderDetailImageVisible"] = true;
				} else {
					salesOrderDetailDataRow["SalesOrderDetailImageVisible"] = false;
				}

				// The variant name is added on a new line only when its localized value is
				// non-empty.
				salesOrderDetailDataRow["SalesOrderDetailName"] = global::Fenrotor.Data.Dnn.ContentLocale.GetValue(productVariant.Product.Name) + (string.IsNullOrEmpty(global::Fenrotor.Data.Dnn.ContentLocale.GetValue(productVariant.Name)) ? "" : "<br />" + global::Fenrotor.Data.Dnn.ContentLocale.GetValue(productVariant.Name));

				// Renders each Result element as its encoded name, a colon, and each of its values
				// on its own line.
				if (salesOrderDetail.DynamicFormResult != null) {
					var content = "";

					foreach (var node in salesOrderDetail.DynamicFormResult.Descendants("Result")) {
						// Replace is case-sensitive, so only these lowercase escapes are removed,
						// and '+' becomes a space. For example, "Gift+note%3a" becomes "Gift
						// note". A Result without a name attribute throws NullReferenceException
						// here.
						var name = node.Attribute("name").Value.Replace("+", " ").Replace("%3d", "").Replace("%2b", "").Replace("%3a", "").Replace("%3f", "").Replace("%26", "").Replace("%3c", "").Replace("%3e", "");

						content += global::System.Web.HttpUtility.HtmlEncode(name) + ": ";

						foreach (var resultValue in node.GetValues()) {
							content += "<br />" + global::System.Web.HttpUtility.HtmlEncode(resultValue);
						}
					}

					salesOrderDetailDataRow["SalesOrderDetailOptions"] = content;
				}

				// Child lines are listed in collection order, each indented and followed by its
				// part quantity.
				if (salesOrderDetail.SalesOrderDetails.Count > 0) {
					var partsContent = "";

					foreach (var partSalesOrderDetail in salesOrderDetail.SalesOrderDetails) {
						// The encoding wraps the whole name, including the "<br />&bull;"
						// separator. That separator therefore appears as literal text, while the
						// leading break and the times sign outside the encoding render as markup.
						partsContent += "<br />&nbsp;&nbsp;" + global::System.Web.HttpUtility.HtmlEncode(global::Fenrotor.Data.Dnn.ContentLocale.GetValue(partSalesOrderDetail.ProductName) + (string.IsNullOrEmpty(global::Fenrotor.Data.Dnn.ContentLocale.GetValue(partSalesOrderDetail.ProductVariantName)) ? "" : "<br />&bull; " + global::Fenrotor.Data.Dnn.ContentLocale.GetValue(partSalesOrderDetail.ProductVariantName))) + " &times; ";
						partsContent += global::System.Web.HttpUtility.HtmlEncode(partSalesOrderDetail.PartQuantity);
					}

					salesOrderDetailDataRow["SalesOrderDetailDescription"] = partsContent;
				}

				// Starts from the formatted CombinedPrice. A recurring suffix may be appended
				// below.
				salesOrderDetailDataRow["SalesOrderDetailItemPrice"] = global::Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedPrice);

				// The indexer returns object, so += concatenates the suffix onto the stored price
				// string. The interval count is passed as an empty string when it is 1 and as the
				// number otherwise, for example 3. The localized interval type name is also
				// passed, so the format resource decides the final wording.
				if (productVariant.RecurringInterval > 0) {
					salesOrderDetailDataRow["SalesOrderDetailItemPrice"] += string.Format(global::DotNetNuke.Services.Localization.Localization.GetString(global::Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_RecurringInterval, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), (productVariant.RecurringInterval == 1) ? "" : (object)productVariant.RecurringInterval, global::DotNetNuke.Services.Localization.Localization.GetString(productVariant.RecurringIntervalType.ToString(), global::Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
				}

				salesOrderDetailDataRow["SalesOrderDetailMultipleQuantity"] = salesOrderDetail.Quantity;
				// Mode 2 passes both the net and the tax-inclusive amount to FormatCurrency. Any
				// other mode formats the net amount only. The same rule is used for the subtotal,
				// shipping and handling labels below.
				salesOrderDetailDataRow["SalesOrderDetailPrice"] = Configuration.GeneralPriceDisplayMode == 2 ? global::Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedTotalAmount, salesOrderDetail.CombinedTotalAmountWithTax) : global::Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedTotalAmount);

				salesOrderDetailDataTable.Rows.Add(salesOrderDetailDataRow);
			}

			// Binding happens once, after every row has been added.
			SalesOrderDetailGridView.DataSource = salesOrderDetailDataTable;
			SalesOrderDetailGridView.DataBind();

			// Cleared first so that, when the order has no form result, no earlier text is left on
			// the page.
			CheckoutDynamicFormResultLiteral.Text = "";

			// Order-level form answers are decoded the same way as the per-line options above.
			if (salesOrder.DynamicFormResult != null) {
				var content = "";

				foreach (var node in salesOrder.DynamicFormResult.Descendants("Result")) {
					var name = node.Attribute("name").Value.Replace("+", " ").Replace("%3d", "").Replace("%2b", "").Replace("%3a", "").Replace("%3f", "").Replace("%26", "").Replace("%3c", "").Replace("%3e", "");

					content += global::System.Web.HttpUtility.HtmlEncode(name) + ": ";

					foreach (var resultValue in node.GetValues()) {
						content += "<br />" + global::System.Web.HttpUtility.HtmlEncode(resultValue);
					}
				}

				CheckoutDynamicFormResultLiteral.Text = content;
			}

			TotalSalesOrderDetailDiscountLabel.Text = global::Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalSalesOrderDetailDiscountAmount);
			SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == 2 ? global::Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount, salesOrder.SubTotalAmountWithTax) : global::Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount);
			ShippingLabel.Text = Configuration.GeneralPriceDisplayMode == 2 ? global::Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalShippingAmount, salesOrder.TotalShippingAmountWithTax) : global::Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalShippingAmount);
			HandlingLabel.Text = Configuration.GeneralPriceDisplayMode == 2 ? global::Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalHandlingAmount, salesOrder.TotalHandlingAmountWithTax) : global::Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalHandlingAmount);
			TaxesLabel.Text = global::Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalTaxAmount);
			TotalDiscountLabel.Text = global::Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalSavingsAmount);
			// Savings are shown only when the amount is below zero, so discounts are expected to
			// be stored as negative amounts.
			TotalDiscountPanel.Visible = (salesOrder.TotalSavingsAmount < 0);
			TotalLabel.Text = global::Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalAmount);

			// Recorded payments plus the amounts in salesPayments are shown as a negative figure.
			// For example, 30 received plus 20 in salesPayments shows -50.
			TotalPaymentLabel.Text = global::Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, (-1) * (salesOrder.TotalPaymentReceived + salesPayments.Sum(e => e.Amount)));

			// Balance due is the total plus that negative payment figure. For example, a total of
			// 100 with 50 paid gives 50.
			BalanceDueLabel.Text = global::Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalAmount + ((-1) * (salesOrder.TotalPaymentReceived + salesPayments.Sum(e => e.Amount))));

			// The panel needs both the rewards program and order rewards switched on.
			RewardsPointQualifiedPanel.Visible = Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive;
			RewardsPointQualifiedLabel.Text = salesOrder.RewardsPointsQualified.ToString();
		}

		/// <summary>
		/// The shipping subdivision list is rebuilt from the billing country before any selection
		/// is copied. Setting SelectedValue on a DropDownList to a value it does not contain throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private void CopyBillingAddressToShippingAddress() {
			ShippingFirstNameTextBox.Text = BillingFirstNameTextBox.Text;
			ShippingLastNameTextBox.Text = BillingLastNameTextBox.Text;
			ShippingCompanyTextBox.Text = BillingCompanyTextBox.Text;
			ShippingStreetTextBox.Text = BillingStreetTextBox.Text;
			ShippingCityTextBox.Text = BillingCityTextBox.Text;

			var subdivisions = global::Fenrotor.Globalization.Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
			var regionList = listController.GetListEntryInfoItems(global::Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Region, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country + "=" + BillingCountryDropDownList.SelectedValue);
			subdivisions.ForEach(subdivision => {
				// A Region list entry overrides the built-in name when its value matches country
				// code plus upper-case subdivision code, ignoring case. For example, US and ca
				// give "USCA". If no entry matches, the name is kept. If more than one matches,
				// SingleOrDefault throws.
				subdivision.Name = regionList.Where(e => string.Compare(e.Value, subdivision.CountryCode + subdivision.Code.ToUpperInvariant(), true) == 0).Select(e => e.Text).SingleOrDefault() ?? subdivision.Name;
			});

			// Sorting happens after renaming, so the list follows the names users actually see.
			subdivisions = subdivisions.OrderBy(e => e.Name).ToList();

			ShippingSubdivisionDropDownList.Items.Clear();

			// When a subdivision is optional, an empty-valued "not applicable" item comes first,
			// so an empty billing selection can still be copied.
			if (!Configuration.GeneralProfileSubdivisionRequired) {
				ShippingSubdivisionDropDownList.Items.Add(new global::System.Web.UI.WebControls.ListItem(global::DotNetNuke.Services.Localization.Localization.GetString(global::Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_NotApplicable, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ""));
			}

			subdivisions.ForEach(subdivision => {
				ShippingSubdivisionDropDownList.Items.Add(new global::System.Web.UI.WebControls.ListItem(subdivision.Name, subdivision.Code));
			});

			ShippingSubdivisionDropDownList.SelectedValue = BillingSubdivisionDropDownList.SelectedValue;
			ShippingPostalCodeTextBox.Text = BillingPostalCodeTextBox.Text;
			// Mirrors whether a postal code is required, so shipping validation follows the
			// billing country.
			ShippingPostalCodeRequiredFieldValidator.Enabled = BillingPostalCodeRequiredFieldValidator.Enabled;
			// Set after the subdivision list has been rebuilt for this same country.
			ShippingCountryDropDownList.SelectedValue = BillingCountryDropDownList.SelectedValue;
			ShippingPhoneTextBox.Text = BillingPhoneTextBox.Text;
			ShippingEmailTextBox.Text = BillingEmailTextBox.Text;
		}

	#endregion

	#region Event Methods

		/// <summary>
		/// Handles a new billing country. It toggles the postal code requirement, rebuilds the
		/// billing subdivisions with the same naming, sorting and placeholder rules as the shipping
		/// copy, and then updates shipping when requested.
		/// </summary>
		protected void BillingCountryDropDownList_SelectedIndexChanged(object sender, global::System.EventArgs e) {
			var country = global::Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(BillingCountryDropDownList.SelectedValue);

			// Countries without a postal code system turn off the required-field check.
			BillingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;

			var subdivisions = global::Fenrotor.Globalization.Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
			var regionList = listController.GetListEntryInfoItems(global::Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Region, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country + "=" + BillingCountryDropDownList.SelectedValue);
			subdivisions.ForEach(subdivision => {
				subdivision.Name = regionList.Where(listEntry => string.Compare(listEntry.Value, subdivision.CountryCode + subdivision.Code.ToUpperInvariant(), true) == 0).Select(listEntry => listEntry.Text).SingleOrDefault() ?? subdivision.Name;
			});

			subdivisions = subdivisions.OrderBy(item => item.Name).ToList();

			BillingSubdivisionDropDownList.Items.Clear();

			if (!Configuration.GeneralProfileSubdivisionRequired) {
				BillingSubdivisionDropDownList.Items.Add(new global::System.Web.UI.WebControls.ListItem(global::DotNetNuke.Services.Localization.Localization.GetString(global::Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_NotApplicable, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ""));
			}

			subdivisions.ForEach(subdivision => {
				BillingSubdivisionDropDownList.Items.Add(new global::System.Web.UI.WebControls.ListItem(subdivision.Name, subdivision.Code));
			});

			// Shipping follows billing only while the box is checked. The copy comes first so that
			// ShippingAddressChanged works on the new shipping values.
			if (SameAsBillingCheckBox.Checked) {
				CopyBillingAddressToShippingAddress();
				ShippingAddressChanged();
			}
		}

	#endregion

	}

}
