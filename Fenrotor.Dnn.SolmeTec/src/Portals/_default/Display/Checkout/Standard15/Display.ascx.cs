/*
 * Code-behind for a checkout page. When the billing country changes, it refills the billing region
 * list and, if the same-as-billing box is checked, copies the billing fields into shipping. It can
 * recalculate and save the current order, and it binds the order's lines and totals for display.
 * These methods share the control values and the class's fields salesOrder, salesPayments,
 * salesOrderController and listController, so the order must be loaded before CalculateOrder or
 * BindDetails runs.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard15
{
	#region Using Directives

	using System;
	using System.Data;
	using System.Linq;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Xml.Linq;
	using DotNetNuke.Common;
	using DotNetNuke.Common.Lists;
	using DotNetNuke.Framework.JavaScriptLibraries;
	using DotNetNuke.Services.Localization;
	using Fenrotor.Data.Dnn;
	using Fenrotor.Business.Fenrotor.SolmeTec;
	using Fenrotor.Globalization;
	using Fenrotor.Xml.Linq;

	#endregion

	public partial class Display : StorefrontPortalModuleBase
	{
		#region Event Handlers

		protected void BillingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The selected value is an ISO alpha-2 code, and the postal code is required only when
			// that country has a postal code system.
			var country = Country.GetCountryByIsoAlpha2Code(this.BillingCountryDropDownList.SelectedValue);
			this.BillingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;

			// Load the billing subdivision for the selected country
			var subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(this.BillingCountryDropDownList.SelectedValue);

			// Region list entries are keyed by a parent of the form Country plus "." plus the
			// code, for example "Country.DE", and their values are matched against each
			// subdivision's SubdivisionCode.
			var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + this.BillingCountryDropDownList.SelectedValue);
			// Each subdivision's name comes from the country's region list entry for its code.
			// When no entry exists, the subdivision's own name is shown.
			subdivisionList.ForEach(s => { var region = regionList.FirstOrDefault(li => li.Value == s.SubdivisionCode); if (region != null) s.Name = region.Text; });

			// Sorting comes after the names are set, so the dropdown lists regions
			// alphabetically by name.
			subdivisionList = subdivisionList.OrderBy(sd => sd.Name).ToList();

			// Clearing first stops regions of the previously selected country from staying in the
			// list.
			this.BillingSubdivisionDropDownList.Items.Clear();
			// When a region is not required, an empty-valued not-applicable entry comes first, so
			// it is selected by default. When a region is required there is no blank entry, and a
			// country with no active subdivisions leaves the list empty.
			if (!Configuration.GeneralProfileSubdivisionRequired)
			{
				this.BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
			}

			subdivisionList.ForEach(sd =>
			{
				var itemText = sd.Name;
				// The text is the name, e.g. "Bavaria". The value is the subdivision's ISO code.
				this.BillingSubdivisionDropDownList.Items.Add(new ListItem(itemText, sd.IsoCode));
			});

			// With same-as-billing checked, the billing fields are copied into shipping after the
			// billing region list is rebuilt, so the shipping side gets the new regions too.
			if (this.SameAsBillingCheckBox.Checked)
			{
				this.CopyBillingToShipping();
				this.CopyBillingCountryToShippingMethod();
			}
		}

		#endregion

		#region Event Methods

		/// <summary>
		/// Order of steps: totals are computed first, then the order is saved so the stored amounts
		/// include the computed tax and shipping, and only then is the cart cookie updated.
		/// </summary>
		private void CalculateOrder()
		{
			// Calculate the tax and shipping service amounts
			CartController.Instance.CalculateAll(this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
			this.salesOrderController.Update(this.salesOrder);
			CartController.Instance.UpdateCartCookie(this.PortalId);
		}

		private void CopyBillingToShipping()
		{
			this.ShippingFirstNameTextBox.Text = this.BillingFirstNameTextBox.Text;
			this.ShippingLastNameTextBox.Text = this.BillingLastNameTextBox.Text;
			this.ShippingCompanyTextBox.Text = this.BillingCompanyTextBox.Text;
			this.ShippingStreetTextBox.Text = this.BillingStreetTextBox.Text;
			this.ShippingCityTextBox.Text = this.BillingCityTextBox.Text;

			// The shipping region list is rebuilt from the billing country, not the shipping
			// country, because the shipping country is about to be set to the billing one. It uses
			// the same naming, sorting and not-applicable rules as the billing list.
			var subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(this.BillingCountryDropDownList.SelectedValue);
			var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + this.BillingCountryDropDownList.SelectedValue);
			subdivisionList.ForEach(s => { var region = regionList.FirstOrDefault(li => li.Value == s.SubdivisionCode); if (region != null) s.Name = region.Text; });
			subdivisionList = subdivisionList.OrderBy(sd => sd.Name).ToList();

			this.ShippingSubdivisionDropDownList.Items.Clear();
			if (!Configuration.GeneralProfileSubdivisionRequired)
			{
				this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
			}

			subdivisionList.ForEach(sd =>
			{
				var itemText = sd.Name;
				this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(itemText, sd.IsoCode));
			});

			// This must follow filling the list, so that the billing region's ISO code has a
			// matching shipping item to select.
			this.ShippingSubdivisionDropDownList.SelectedValue = this.BillingSubdivisionDropDownList.SelectedValue;

			this.ShippingPostalCodeTextBox.Text = this.BillingPostalCodeTextBox.Text;
			// The postal code requirement follows the billing country's setting, because both
			// sides now use the same country.
			this.ShippingPostalCodeRequiredFieldValidator.Enabled = this.BillingPostalCodeRequiredFieldValidator.Enabled;

			this.ShippingCountryDropDownList.SelectedValue = this.BillingCountryDropDownList.SelectedValue;
			this.ShippingPhoneTextBox.Text = this.BillingPhoneTextBox.Text;
			this.ShippingEmailTextBox.Text = this.BillingEmailTextBox.Text;
		}

		#endregion

		/// <summary>
		/// Builds one DataTable row per top-level order line, with columns named by the token
		/// names, and binds it to the grid. It then renders the order-level form answers and fills
		/// the total labels.
		/// </summary>
		private void BindDetails()
		{
			var dt = new DataTable();
			dt.Columns.Add(Global.TokenNames.productVariantName);
			dt.Columns.Add(Global.TokenNames.thumbnailWidth, typeof(Unit));
			dt.Columns.Add(Global.TokenNames.thumbnailURL);
			dt.Columns.Add(Global.TokenNames.thumbnailAlternateText);
			dt.Columns.Add(Global.TokenNames.quantity, typeof(int));
			dt.Columns.Add(Global.TokenNames.salesPrice);
			dt.Columns.Add(Global.TokenNames.recurringText);
			dt.Columns.Add(Global.TokenNames.productDetailURL);
			dt.Columns.Add(Global.TokenNames.salesOrderDetailID);
			dt.Columns.Add(Global.TokenNames.productReplacements);
			dt.Columns.Add(Global.TokenNames.total);
			dt.Columns.Add(Global.TokenNames.thumbnailVisible);
			dt.Columns.Add(Global.TokenNames.productVariantOptions);

			var productController = new ProductController();

			var productVariantController = new ProductVariantController();
			// Replacement lines are skipped here and are shown inside their parent line's
			// replacements column.
			foreach (var salesOrderDetail in this.salesOrder.SalesOrderDetails.Where(x => x.IsReplacement == false))
			{
				var productVariant = productVariantController.GetProductVariant(salesOrderDetail.ProductVariantID);

				var dr = dt.NewRow();

				dr[Global.TokenNames.salesOrderDetailID] = salesOrderDetail.SalesOrderDetailID;

				// A detail link is produced only for published products. For unpublished products
				// the URL column stays empty.
				var product = productController.GetProduct(productVariant.ProductID);
				if (product.Published)
				{
					// Each query value combines the ID with a URL name. The product's URL name is
					// used when set, otherwise its name; the variant uses its localized URL name
					// or a default.
					var queryString = new string[] { Global.QueryStringKeys.ProductID + "=" + base.Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))), Global.QueryStringKeys.ProductVariantID + "=" + base.Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())) };
					// An empty ProductDetailUrl sends the link to the portal's default product
					// detail tab. Otherwise the value is parsed as a tab ID number and localized.
					dr[Global.TokenNames.productDetailURL] = Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), this.PortalId), null, queryString);
				}

				// The thumbnail is looked up for the variant first and falls back to the product's
				// default thumbnail gallery.
				var gallery = new GalleryController().GetDefaultGalleryByProductVariant(salesOrderDetail.ProductVariantID, GalleryFormatType.Thumbnail);
				if (gallery == null)
				{
					gallery = new GalleryController().GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.Thumbnail);
				}

				// The width is set from configuration even when no thumbnail is found;
				// thumbnailVisible controls whether it is shown.
				dr[Global.TokenNames.thumbnailWidth] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

				if (gallery != null)
				{
					dr[Global.TokenNames.thumbnailURL] = Global.FilePaths.PortalsRootFolder + this.PortalId + Global.FilePaths.RootFolder + Global.FolderNames.Gallery + @"/" + ContentLocale.GetValue(gallery.MediaFile);
					dr[Global.TokenNames.thumbnailAlternateText] = ContentLocale.GetValue(gallery.AlternateText);
					dr[Global.TokenNames.thumbnailVisible] = true;
				}
				else
				{
					dr[Global.TokenNames.thumbnailVisible] = false;
				}

				// The name joins product and variant with " - " only when the variant name is not
				// empty, for example "Shirt - Blue"; otherwise it is just "Shirt".
				dr[Global.TokenNames.productVariantName] = (ContentLocale.GetValue(productVariant.Product.Name) + (string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Name)) ? "" : " - " + ContentLocale.GetValue(productVariant.Name)));


				if (salesOrderDetail.DynamicFormResult != null)
				{
					var formHtmlContent = "";

					foreach (var field in salesOrderDetail.DynamicFormResult.Descendants(Global.DynamicFormsEntry.NodeNames.F))
					{
						// Line breaks in the label become spaces and the listed simple tags and
						// non-breaking spaces are removed, so the label is plain text before it is
						// HTML-encoded below.
						var label = field.Attribute(Global.DynamicFormsEntry.AttributeNames.x).Value.Replace("\r\n", " ").Replace("<div>", "").Replace("</div>", "").Replace("<br>", "").Replace("<b>", "").Replace("</b>", "").Replace("&nbsp;", "").Replace("<span>", "").Replace("</span>", "");

						formHtmlContent += @"<div class='Rx_line'>" + HttpUtility.HtmlEncode(label) + @"<span>";

						// A field can have several answers, and each is encoded into its own
						// answer span.
						var values = field.GetValues();
						foreach (var value in values)
						{
							formHtmlContent += @"<span class='Rx_answer'>" + HttpUtility.HtmlEncode(value) + @"</span>";
						}
					}

					dr[Global.TokenNames.productVariantOptions] = formHtmlContent;
				}

				// Replacement parts are nested lines, each rendered as an encoded name line
				// followed by its part quantity.
				if (salesOrderDetail.SalesOrderDetails.Count > 0)
				{
					var replacementsHtmlContent = "";

					foreach (var detail in salesOrderDetail.SalesOrderDetails)
					{
						replacementsHtmlContent += @"<div class='Rx_line'>" + HttpUtility.HtmlEncode(ContentLocale.GetValue(detail.ProductName) + (string.IsNullOrEmpty(ContentLocale.GetValue(detail.ProductVariantName)) ? "" : " - " + ContentLocale.GetValue(detail.ProductVariantName))) + @"</div>";
						replacementsHtmlContent += @"<div class='Rx_quantity'>" + HttpUtility.HtmlEncode(detail.PartQuantity) + @"</div>";
					}

					dr[Global.TokenNames.productReplacements] = replacementsHtmlContent;
				}

				dr[Global.TokenNames.salesPrice] = CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrderDetail.CombinedPrice);

				if (productVariant.RecurringInterval > 0)
				{
					// An interval of 1 passes an empty number into the localized format, while
					// larger intervals pass the number, for example "3". The localized name of the
					// interval type is passed as well.
					dr[Global.TokenNames.recurringText] += string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString(), Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
				}

				dr[Global.TokenNames.quantity] = salesOrderDetail.Quantity;
				// In excluding-tax mode, the total is formatted from both the net amount and the
				// amount with tax. In other modes only the net amount is passed.
				dr[Global.TokenNames.total] = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.ExcludingTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrderDetail.CombinedTotalAmount, salesOrderDetail.CombinedTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrderDetail.CombinedTotalAmount);

				dt.Rows.Add(dr);
			}

			this.SalesOrderDetailGridView.DataSource = dt;
			this.SalesOrderDetailGridView.DataBind();

			// Reset first, so text from an earlier binding does not stay when the order has no
			// form result.
			this.CheckoutDynamicFormResultLiteral.Text = "";
			{
				if (this.salesOrder.DynamicFormResult != null)
				{
					var formHtmlContent = "";

					// Unlike the per-line form output, each field here closes its span and line
					// div after its answers.
					foreach (var field in salesOrder.DynamicFormResult.Descendants(Global.DynamicFormsEntry.NodeNames.F))
					{
						var label = field.Attribute(Global.DynamicFormsEntry.AttributeNames.x).Value.Replace("\r\n", " ").Replace("<div>", "").Replace("</div>", "").Replace("<br>", "").Replace("<b>", "").Replace("</b>", "").Replace("&nbsp;", "").Replace("<span>", "").Replace("</span>", "");

						formHtmlContent += @"<div class='Rx_line'>" + HttpUtility.HtmlEncode(label) + @"<span>";

						var values = field.GetValues();
						foreach (var value in values)
						{
							formHtmlContent += @"<span class='Rx_answer'>" + HttpUtility.HtmlEncode(value) + @"</span>";
						}

						formHtmlContent += @"</span></div>";
					}

					this.CheckoutDynamicFormResultLiteral.Text = formHtmlContent;
				}
				this.TotalSalesOrderDetailDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalSalesOrderDetailDiscountAmount);
				// Subtotal, shipping and handling follow the same price display mode rule as the
				// line totals.
				this.SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.ExcludingTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.SubTotalAmount, this.salesOrder.SubTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.SubTotalAmount);
				this.ShippingLabel.Text = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.ExcludingTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalShippingAmount, this.salesOrder.TotalShippingAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalShippingAmount);
				this.HandlingLabel.Text = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.ExcludingTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalHandlingAmount, this.salesOrder.TotalHandlingAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalHandlingAmount);
				// Taxes, savings and the grand total are always formatted from a single amount,
				// whatever the price display mode.
				this.TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalTaxAmount);
				this.TotalDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalSavingsAmount);
				this.TotalLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalAmount);
			}
		}
	}
}
