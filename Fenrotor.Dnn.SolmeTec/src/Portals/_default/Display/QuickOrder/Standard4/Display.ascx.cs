/*
 * Runs a quick-order widget: a shopper types part of a product name, picks a product and one of
 * its variants, sees its price, quantity limits and reward points, and adds it to the cart shown
 * in a grid below, where lines can be changed, removed or sent to checkout. Page_Load sets up
 * localization and, on the first request only, resets the search controls and binds the cart;
 * after that, the combo box, drop-down, button and grid events drive the page. A selection passes
 * from the combo box through InitializeProductVariantDropDownList into InitializeProduct, which
 * sets button visibility, validator bounds and price labels. Every cart change is followed by
 * GetSalesOrder, which rebuilds the grid's DataTable from the cart, and where needed by
 * ValidateSalesOrderDetail, which adds errors to MessagePlaceHolder.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Common;
using DotNetNuke.Framework;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Xml.Linq;
using Telerik.Web.UI;
using LabelControl = DotNetNuke.UI.UserControls.LabelControl;
using System.Diagnostics.CodeAnalysis;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.QuickOrder.Standard4
{
	/// <summary>
	///		Summary description for QuickOrder.
	/// </summary>
	public class Display : StorefrontPortalModuleBase
	{
		#region Controls

		protected System.Web.UI.UpdateProgress UpdateProgress;
		protected System.Web.UI.UpdatePanel UpdatePanel1;
		protected System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
		protected System.Web.UI.WebControls.Panel SearchPanel;
		protected LabelControl ProductSearchLabelControl;
		protected DotNetNuke.Web.UI.WebControls.DnnComboBox ProductSearchDnnComboBox;
		protected LabelControl ProductVariantSearchLabelControl;
		protected System.Web.UI.WebControls.DropDownList ProductVariantSearchDropDownList;
		protected LabelControl QuantitySearchLabelControl;
		/// <summary>
		/// InitializeProduct sets the quantity box and the range validator below for each variant,
		/// and AddToCartLinkButton_Click reads the box's Value.
		/// </summary>
		protected DotNetNuke.Web.UI.WebControls.DnnNumericTextBox QuantitySearchDnnNumericTextBox;
		protected System.Web.UI.WebControls.RequiredFieldValidator QuantitySearchRequiredFieldValidator;
		protected System.Web.UI.WebControls.RangeValidator QuantitySearchRangeValidator;
		/// <summary>
		/// Sale and regular price panels work as a pair: when a promotion price exists, the sale
		/// panel is shown and the regular panel gets the "Strike" CSS class.
		/// </summary>
		protected System.Web.UI.WebControls.Panel SalePricePanel;
		protected LabelControl SalePriceLabelControl;
		protected System.Web.UI.WebControls.Label SalePriceValueLabel;
		protected System.Web.UI.WebControls.Label SaleRecurringLabel;
		protected System.Web.UI.WebControls.Panel PricePanel;
		protected LabelControl PriceLabelControl;
		protected System.Web.UI.WebControls.Label PriceValueLabel;
		protected System.Web.UI.WebControls.Label RecurringLabel;
		protected System.Web.UI.WebControls.Panel RewardsPointRewardPanel;
		protected LabelControl RewardsPointRewardLabelControl;
		protected System.Web.UI.WebControls.Label RewardsPointRewardLabel;
		protected System.Web.UI.WebControls.LinkButton AddToCartLinkButton;
		protected System.Web.UI.WebControls.LinkButton AddToQuoteLinkButton;
		protected System.Web.UI.WebControls.HyperLink SeeDetailsHyperLink;
		protected System.Web.UI.WebControls.Panel CartPanel;
		protected System.Web.UI.WebControls.GridView SalesOrderDetailGridView;
		protected System.Web.UI.WebControls.Panel TotalAmountPanel;
		protected LabelControl SubTotalLabelControl;
		protected System.Web.UI.WebControls.Label SubTotalLabel;
		protected LabelControl TaxesLabelControl;
		protected System.Web.UI.WebControls.Label TaxesLabel;
		protected LabelControl TotalLabelControl;
		protected System.Web.UI.WebControls.Label TotalLabel;
		protected System.Web.UI.WebControls.Panel RewardsPointQualifiedPanel;
		protected LabelControl RewardsPointQualifiedLabelControl;
		protected System.Web.UI.WebControls.Label RewardsPointQualifiedLabel;
		protected System.Web.UI.WebControls.LinkButton CheckoutLinkButton;

		#endregion

		#region Page_Load

		protected void Page_Load(object sender, EventArgs e)
		{
			// The script manager is registered only when AJAX is available, because UpdatePanel1
			// and UpdateProgress need one for partial postbacks.
			if (AJAX.IsInstalled())
			{
				AJAX.RegisterScriptManager();
			}

			// The resource file path is made to point at this control's .ascx file name: when
			// there is no ID the file name is appended, otherwise the ID segment is replaced with
			// it.
			LocalResourceFile = ID == null
				? LocalResourceFile + Path.GetFileName(AppRelativeVirtualPath)
				: LocalResourceFile.Replace(ID, Path.GetFileName(AppRelativeVirtualPath));

			// The grid's headers are localized on every request, postbacks included, before any
			// binding takes place.
			Localization.LocalizeGridView(ref SalesOrderDetailGridView, LocalResourceFile);

			// On postbacks the controls keep their state from view state, so only the first
			// request resets the search area and binds the cart.
			if (!IsPostBack)
			{
				InitializeControls();
				GetSalesOrder();
			}
		}

		#endregion

		#region ProductSearchDnnComboBox_ItemsRequested

		protected void ProductSearchDnnComboBox_ItemsRequested(object sender, RadComboBoxItemsRequestedEventArgs e)
		{
			// The old list and any variant and price state are cleared first, so a new search
			// never shows items from an earlier one.
			ProductSearchDnnComboBox.ClearSelection();
			ProductSearchDnnComboBox.Items.Clear();
			InitializeControls();
			// Searching starts only from two characters; a one-character entry leaves the list
			// empty.
			if (e.Text.Length > 1)
			{
				var productController = new ProductController();
				// The search text is kept in session for only ten seconds.
				SessionStore.SetValue(Global.SessionValueKeys.ProductSearch, e.Text, TimeSpan.FromSeconds(10));

				var count = 0;
				foreach (Product product in productController.GetActivePublishedProductsBySearch(PortalId, e.Text))
				{
					// Avoid generates more than 50 items
					if (count++ > 50)
					{
						break;
					}
					// Products the current user, IP address and portal may not buy are left out of
					// the list.
					if (productController.IsAvailableForPurchase(product, null, UserInfo, Request.UserHostAddress, PortalId))
					{
						// Item text is the localized name and the item value is the product ID,
						// which the selection handler parses back with Int32.Parse.
						ProductSearchDnnComboBox.Items.Add(new RadComboBoxItem(product.Name.GetValue(), product.ProductID.ToString()));
					}
				}

				// Sorting runs after filtering, so the items appear alphabetically whatever order
				// the search returned.
				ProductSearchDnnComboBox.Sort = RadComboBoxSort.Ascending;
				ProductSearchDnnComboBox.SortItems();
			}
		}

		#endregion

		#region ProductSearchDnnComboBox_SelectedIndexChanged

		protected void ProductSearchDnnComboBox_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
		{
			InitializeControls();
			// SelectedValue is empty when text was typed but no item was picked; in that case the
			// variant list stays empty from InitializeControls.
			if (ProductSearchDnnComboBox.SelectedValue != "")
			{
				var productController = new ProductController();
				var product = productController.GetProduct(Int32.Parse(ProductSearchDnnComboBox.SelectedValue));
				InitializeProductVariantDropDownList(product);
			}
		}

		#endregion

		#region ProductVariantSearchDropDownList_SelectedIndexChanged

		protected void ProductVariantSearchDropDownList_SelectedIndexChanged(object o, EventArgs e)
		{
			// Only the price and button controls are reset here; the variant list is kept so the
			// new choice stays selected.
			ResetProductControls();
			if (ProductVariantSearchDropDownList.SelectedValue != "")
			{
				var productVariantController = new ProductVariantController();
				var productVariant = productVariantController.GetProductVariant(Int32.Parse(ProductVariantSearchDropDownList.SelectedValue));
				var productController = new ProductController();
				var product = productController.GetProduct(productVariant.ProductID);
				// The product is loaded by the variant's ProductID rather than from the combo box,
				// so the two always match.
				InitializeProduct(product, productVariant);
			}
		}

		#endregion

		#region InitializeControls

		/// <summary>
		/// Clears the variant list and the product display together; runs on first load, on each
		/// search and selection, and after an item is added to the cart.
		/// </summary>
		private void InitializeControls()
		{
			ProductVariantSearchDropDownList.Items.Clear();
			ResetProductControls();
		}

		#endregion

		#region InitializeProductVariantDropDownList

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Does not require refactor")]
		private void InitializeProductVariantDropDownList(Product product)
		{
			ProductVariantSearchDropDownList.Items.Clear();

			var productVariantController = new ProductVariantController();
			var productVariants = productVariantController.GetActivePublishedProductVariants(product.ProductID);

			// Remove combined variants if not available for purchase
			for (var i = productVariants.Count - 1; i >= 0; i--)
			{
				if (!productVariantController.IsAvailableForPurchase(productVariants[i], null, UserInfo, Request.UserHostAddress, PortalId))
				{
					productVariants.RemoveAt(i);
				}
			}

			foreach (ProductVariant productVariant in productVariants)
			{
				var listItem = new ListItem();
				listItem.Value = productVariant.ProductVariantID.ToString();
				listItem.Text = productVariant.Name.GetValue();
				if (!string.IsNullOrEmpty(productVariant.SKU))
				{
					// The list text becomes "name | SKU" only when the variant has a SKU.
					listItem.Text = listItem.Text + " | " + productVariant.SKU;
					// Select the product variant by SKU
					var sku = (string)SessionStore.GetValue(Global.SessionValueKeys.ProductVariantSKU);
					if (!string.IsNullOrEmpty(sku))
					{
						// A SKU stored in session preselects the matching variant; the match
						// ignores case, so "ab-1" selects "AB-1".
						if (productVariant.SKU.ToLower() == sku.ToLower())
						{
							listItem.Selected = true;
						}
					}
				}
				ProductVariantSearchDropDownList.Items.Add(listItem);
			}

			// Reset controls
			ResetProductControls();

			// Check if any product variant available else zero variants will be available
			if (productVariants.Count > 0)
			{
				// List items were added in the same order as productVariants, so with nothing
				// preselected the first item is the first available variant; otherwise the
				// preselected SKU's variant is displayed.
				var productVariant = string.IsNullOrEmpty(ProductVariantSearchDropDownList.SelectedValue)
					? productVariants.Where(c => c.ProductVariantID == Int32.Parse(ProductVariantSearchDropDownList.Items[0].Value)).FirstOrDefault()
					: productVariants.Where(c => c.ProductVariantID == Int32.Parse(ProductVariantSearchDropDownList.SelectedValue)).FirstOrDefault();

				InitializeProduct(product, productVariant);
			}
		}

		#endregion

		#region ResetProductControls

		/// <summary>
		/// The quantity goes back to 1 and both cart buttons are hidden, so nothing can be added
		/// until a variant is displayed again.
		/// </summary>
		private void ResetProductControls()
		{
			SalePriceValueLabel.Text = "";
			SaleRecurringLabel.Text = "";
			PriceValueLabel.Text = "";
			RecurringLabel.Text = "";
			RewardsPointRewardLabel.Text = "";
			AddToCartLinkButton.Visible = false;
			AddToQuoteLinkButton.Visible = false;
			QuantitySearchDnnNumericTextBox.Value = 1;
			SeeDetailsHyperLink.Visible = false;
		}

		#endregion

		#region InitializeProduct

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Does not require refactor")]
		private void InitializeProduct(Product product, ProductVariant productVariant)
		{
			var taxClassController = new TaxClassController();

			// Order-or-quote variants get the cart button and every other sales type gets the
			// quote button; both run the same add-to-cart code.
			if (productVariant.SalesType == (int)SalesType.OrderOrQuote)
			{
				AddToCartLinkButton.Visible = true;
				AddToQuoteLinkButton.Visible = false;
			}
			else
			{
				AddToCartLinkButton.Visible = false;
				AddToQuoteLinkButton.Visible = true;
			}
			SeeDetailsHyperLink.Visible = true;
			// The details link goes to the product's own ProductDetailUrl tab when one is set, or
			// to the portal's default product detail tab.
			var productDetailTabId = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);
			var queryString = new List<string>
			{
				Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue())),
				Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault()))
			};
			SeeDetailsHyperLink.NavigateUrl = Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabId : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), null, queryString.ToArray());

			var productVariantForm = new Fenrotor.Business.Fenrotor.SolmeTec.Code(productVariant.DynamicFormCode);
			// A variant whose form code is Inherit takes its form from the product.
			if (productVariantForm.Type == CodeType.Inherit)
			{
				productVariantForm = new Code(product.DynamicFormCode);
			}
			// Variants with their own form, active components or a non-item inventory unit need
			// options this widget cannot collect, so both buttons are hidden and a warning says to
			// order from the product detail page.
			if (productVariantForm.Type != CodeType.Inherit || productVariant.ActiveProductComponents.Count() > 0 || productVariant.InventoryUnitType != (int)InventoryUnitType.Item)
			{
				AddToCartLinkButton.Visible = false;
				AddToQuoteLinkButton.Visible = false;
				MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_AddToCartFromProductDetailOnly, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
			}

			// Stock is checked against the variant's default quantity: with inventory 10 and
			// default 1 the validator maximum becomes "10"; with inventory 3 and default 5 the
			// buttons are hidden and a sold-out warning is shown.
			var quantity = productVariant.DefaultQuantity;
			QuantitySearchRangeValidator.MaximumValue = "";
			if (productVariant.Inventory != null)
			{
				if (productVariant.Inventory >= quantity)
				{
					QuantitySearchRangeValidator.MaximumValue = productVariant.Inventory.Value.ToString();
				}
				else
				{
					AddToCartLinkButton.Visible = false;
					AddToQuoteLinkButton.Visible = false;
					MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductSoldOut, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
				}
			}

			// Products that do not allow internet orders can still be displayed, but neither
			// button is shown and no message explains why.
			if (!product.AllowInternetOrder)
			{
				AddToCartLinkButton.Visible = false;
				AddToQuoteLinkButton.Visible = false;
			}

			if (QuantitySearchDnnNumericTextBox.Text == "")
			{
				QuantitySearchDnnNumericTextBox.Text = "1";
			}

			// The minimum defaults to "0"; a variant minimum of 5 raises a box showing 1 up to 5,
			// so the first value offered passes validation.
			QuantitySearchRangeValidator.MinimumValue = "0";
			if (productVariant.MinOrderQuantity != null)
			{
				QuantitySearchRangeValidator.MinimumValue = productVariant.MinOrderQuantity.Value.ToString();
				if (QuantitySearchDnnNumericTextBox.Value < productVariant.MinOrderQuantity)
				{
					QuantitySearchDnnNumericTextBox.Text = productVariant.MinOrderQuantity.Value.ToString();
				}
			}
			// When stock sets no maximum, this is Int32.MaxValue, so a variant without a maximum has no practical upper bound.
			if (QuantitySearchRangeValidator.MaximumValue == "")
			{
				QuantitySearchRangeValidator.MaximumValue = "2147483647";
			}
			// The lower of the stock limit and the variant maximum wins: inventory 10 and
			// MaxOrderQuantity 4 gives a maximum of "4". Int32.Parse is safe here because the
			// maximum always holds a number by this point.
			if (productVariant.MaxOrderQuantity != null && productVariant.MaxOrderQuantity.Value < Int32.Parse(QuantitySearchRangeValidator.MaximumValue))
			{
				QuantitySearchRangeValidator.MaximumValue = productVariant.MaxOrderQuantity.Value.ToString();
			}
			// When minimum and maximum are the same, only one quantity is valid, so the box is
			// locked.
			if (productVariant.MinOrderQuantity != null && productVariant.MaxOrderQuantity == productVariant.MinOrderQuantity)
			{
				QuantitySearchDnnNumericTextBox.Enabled = false;
			}
			else
			{
				QuantitySearchDnnNumericTextBox.Enabled = true;
			}

			// Only parts that are not deleted, are selected and have a positive default quantity
			// are combined into the variant, so the displayed price includes them.
			var productParts = productVariant.ActiveProductComponents.SelectMany(c => c.ProductParts).Where(c => !c.Deleted && c.Selected && c.DefaultQuantity > 0).ToList();
			productVariant.Combine(productParts);
			var quantity2 = Int32.Parse(QuantitySearchDnnNumericTextBox.Text);
			CartController.Instance.CalculateProduct(productVariant, null, quantity2, null, null, null, UserInfo, Request.UserHostAddress, PortalId);
			// Each part is priced at its own quantity times the chosen quantity, for example 2 per
			// unit with quantity 3 gives 6.
			productParts.ForEach(productPart => CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * quantity2, null, null, null, UserInfo, Request.UserHostAddress, PortalId));
			// Tax is estimated only in price-and-tax display mode, using the portal's default
			// country, because only that mode shows the WithTax values; Distinct keeps each
			// combined variant from being estimated twice.
			if (Configuration.GeneralPriceDisplayMode == (int)CurrencyController.TaxPriceDisplayMode.PriceAndTax)
			{
				taxClassController.EstimateProductTax(product, productVariant, null, null, null, PortalId, Global.GetDefaultCountry(PortalId).IsoAlpha2Code, UserInfo, SalesOrderOriginType.Order);
				productVariant.CombinedProductVariants.Distinct().ToList().ForEach(combinedVariant => taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, null, null, null, PortalId, Global.GetDefaultCountry(PortalId).IsoAlpha2Code, UserInfo, SalesOrderOriginType.Order));
			}

			if (productVariant.CombinedPromotionPrice != null)
			{
				SalePricePanel.Visible = true;
				SalePriceValueLabel.Text = Configuration.GeneralPriceDisplayMode == (int)CurrencyController.TaxPriceDisplayMode.PriceAndTax ? CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPromotionPrice.Value, productVariant.CombinedPromotionPriceWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPromotionPrice.Value);
				// The regular price is struck through so that both prices show, with the sale
				// price first.
				PricePanel.CssClass += " Strike";
			}
			else
			{
				SalePricePanel.Visible = false;
				SalePriceValueLabel.Text = "";
				PricePanel.CssClass = PricePanel.CssClass.Replace("Strike", "");
			}

			PriceValueLabel.Text = Configuration.GeneralPriceDisplayMode == (int)CurrencyController.TaxPriceDisplayMode.PriceAndTax ? CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPrice, productVariant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPrice);
			if (productVariant.RecurringInterval == 0)
			{
				RecurringLabel.Text = "";
			}
			else
			{
				// An interval of 1 passes an empty string for the count, while an interval of 3
				// passes "3"; the interval type name is localized from its own resource file.
				RecurringLabel.Text = string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString(), Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
			}
			// The sale panel uses the same recurring text, copied before any price text override
			// below.
			SaleRecurringLabel.Text = RecurringLabel.Text;

			// Price text may override product price value
			if (!string.IsNullOrEmpty(productVariant.PriceText.GetValue()))
			{
				PriceValueLabel.Text = productVariant.PriceText.GetValue();
				PricePanel.CssClass = PricePanel.CssClass.Replace("Strike", "") + " NoPrice";
				SalePricePanel.Visible = false;
				RecurringLabel.Text = "";
			}

			// Reward points use the variant's fixed RewardPoints when set; otherwise they are
			// converted from PromotionPrice, or from Price when there is no promotion.
			if (Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive && productVariant.AllowRewardsPoint)
			{
				RewardsPointRewardPanel.Visible = true;
				if (productVariant.RewardPoints != null)
				{
					RewardsPointRewardLabel.Text = productVariant.RewardPoints.ToString();
				}
				else if (productVariant.PromotionPrice != null)
				{
					RewardsPointRewardLabel.Text = new RewardsPointController().GetEquivalentPointsForReward(productVariant.PromotionPrice.Value, PortalId).ToString();
				}
				else
				{
					RewardsPointRewardLabel.Text = new RewardsPointController().GetEquivalentPointsForReward(productVariant.Price, PortalId).ToString();
				}
			}
			else
			{
				RewardsPointRewardPanel.Visible = false;
			}
		}

		#endregion

		#region AddToQuoteLinkButton_Click

		protected void AddToQuoteLinkButton_Click(object sender, EventArgs e)
		{
			// A quote is added through the same code as a cart item, so both buttons follow the
			// same validation and reset steps.
			AddToCartLinkButton_Click(sender, e);
		}

		#endregion

		#region AddToCartLinkButton_Click

		protected void AddToCartLinkButton_Click(object sender, EventArgs e)
		{
			// The quantity's required-field and range validators, whose bounds were set in
			// InitializeProduct, decide whether anything is added.
			if (Page.IsValid)
			{
				var productVariantController = new ProductVariantController();
				var productVariant = productVariantController.GetProductVariant(Int32.Parse(ProductVariantSearchDropDownList.SelectedValue));
				var productController = new ProductController();
				productController.GetProduct(productVariant.ProductID);
				// The Value double is cast to int, and the item is added with an empty dynamic
				// form result; that matches InitializeProduct hiding these buttons for variants
				// with their own form.
				CartController.Instance.AddProductToCart(PortalId, productVariant, null, (int)QuantitySearchDnnNumericTextBox.Value, null, null, ProductVariant.EmptyDynamicFormResult, UserInfo, Request.UserHostAddress, null);
				// The cart grid is rebound first, then the search box is emptied and the variant
				// and price controls are reset for the next item.
				GetSalesOrder();
				ProductSearchDnnComboBox.Text = "";
				ProductSearchDnnComboBox.ClearSelection();
				ProductSearchDnnComboBox.Items.Clear();
				InitializeControls();
			}
		}

		#endregion

		#region SalesOrderGridView_SelectedIndexChanged

		protected void SalesOrderDetailGridView_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Validation runs explicitly before the grid's quantities are written to the cart.
			Page.Validate();
			if (Page.IsValid)
			{
				UpdateSalesOrderDetail();
				GetSalesOrder();
				ValidateSalesOrderDetail();
			}
		}

		#endregion

		#region SalesOrderDetailGridView_RowDeleting

		protected void SalesOrderDetailGridView_RowDeleting(object sender, GridViewDeleteEventArgs e)
		{
			// Cancelling stops the grid's own delete handling; the cart controller removes the
			// line, keyed by the row's DataKeys value, and GetSalesOrder rebinds the grid.
			e.Cancel = true;
			CartController.Instance.DeleteProductFromCart(PortalId, (int)SalesOrderDetailGridView.DataKeys[e.RowIndex].Value, UserInfo, Request.UserHostAddress);
			GetSalesOrder();
			ValidateSalesOrderDetail();
		}

		#endregion

		#region GetSalesOrder

		/// <summary>
		/// Rebuilds the cart grid from the cart: one DataTable row per top-level line, with links,
		/// images, booking dates, attribute and part summaries, prices and quantity locks, and sets
		/// the total panels. An empty cart hides CartPanel and binds an empty table, so old rows
		/// disappear.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Does not require refactor")]
		private void GetSalesOrder()
		{
			var dataTable = new DataTable();
			dataTable.Columns.Add("ImageUrl");
			dataTable.Columns.Add("ImageHeight", typeof(Unit));
			dataTable.Columns.Add("ProductWidth");
			dataTable.Columns.Add("Report");
			dataTable.Columns.Add("SalesOrderDetailID", typeof(int));
			dataTable.Columns.Add("ProductUrl");
			dataTable.Columns.Add("ReportParameterFormat");
			dataTable.Columns.Add("ProductSKU");
			dataTable.Columns.Add("ProductVariantAttributeSummaryVisible");
			dataTable.Columns.Add("RequiredProductSummaryVisible");
			dataTable.Columns.Add("UnitPrice");
			dataTable.Columns.Add("Quantity", typeof(double));
			dataTable.Columns.Add("DisabledQuantity", typeof(bool));
			dataTable.Columns.Add("TotalPrice");
			dataTable.Columns.Add("ProductBookingServicePeriodVisible", typeof(bool));
			dataTable.Columns.Add("ProductBookingStartDateText");
			dataTable.Columns.Add("ProductBookingStopDateText");

			var salesOrderSet = CartController.Instance.GetSalesOrderSetFromCart(PortalId);
			if (salesOrderSet.IsEmpty())
			{
				CartPanel.Visible = false;
			}
			else
			{
				CartPanel.Visible = true;
				var productController = new ProductController();
				var requiredProductController = new RequiredProductController();
				// Only lines without a parent get rows; their child lines appear inside the
				// parent's RequiredProductSummaryVisible HTML.
				foreach (SalesOrderDetail salesOrderDetail in salesOrderSet.SalesOrderDetails.Where(c => !c.ParentSalesOrderDetailID.HasValue))
				{
					var productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);
					var row = dataTable.NewRow();
					row["SalesOrderDetailID"] = salesOrderDetail.SalesOrderDetailID;

					var product = productController.GetProduct(productVariant.ProductID);
					// Only published products get a ProductUrl; for others the column stays empty.
					if (product.Published)
					{
						var query = new[]
						{
							Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue())),
							Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault()))
						};
						row["ProductUrl"] = Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), null, query);
					}

					// The thumbnail comes from the variant's default gallery, or from the
					// product's when the variant has none; Report records whether an image was
					// found.
					var gallery1 = new GalleryController().GetDefaultGalleryByProductVariant(salesOrderDetail.ProductVariantID, GalleryFormatType.Thumbnail);
					if (gallery1 == null)
					{
						gallery1 = new GalleryController().GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.Thumbnail);
					}
					row["ImageHeight"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);
					if (gallery1 != null)
					{
						row["ImageUrl"] = Path.AltDirectorySeparatorChar + Fenrotor.Business.Fenrotor.SolmeTec.Global.DefaultGalleryFilePath + PortalId + Path.AltDirectorySeparatorChar + gallery1.MediaFile.GetValue();
						row["ProductWidth"] = gallery1.AlternateText.GetValue();
						row["Report"] = true;
					}
					else
					{
						row["Report"] = false;
					}

					row["ReportParameterFormat"] = productVariant.Product.Name.GetValue() + (string.IsNullOrEmpty(productVariant.Name.GetValue()) ? "" : " - " + productVariant.Name.GetValue());
					if (productVariant.InventoryUnitType != (int)InventoryUnitType.Item)
					{
						row["ProductBookingServicePeriodVisible"] = true;
						if (salesOrderDetail.BookingStartDate != null)
						{
							// Booking dates are treated as UTC and converted to the portal's time
							// zone before formatting.
							row["ProductBookingStartDateText"] = string.Format(Localization.GetString(Global.LocalizedStrings.Format_DateTime, Global.FilePaths.LocalSharedResourceFile), TimeZoneInfo.ConvertTime((DateTimeOffset)DateTime.SpecifyKind(salesOrderDetail.BookingStartDate.Value, DateTimeKind.Utc), PortalSettings.TimeZone));
						}
						if (salesOrderDetail.BookingStopDate != null)
						{
							row["ProductBookingStopDateText"] = string.Format(Localization.GetString(Global.LocalizedStrings.Format_DateTime, Global.FilePaths.LocalSharedResourceFile), TimeZoneInfo.ConvertTime((DateTimeOffset)DateTime.SpecifyKind(salesOrderDetail.BookingStopDate.Value, DateTimeKind.Utc), PortalSettings.TimeZone));
						}
					}
					else
					{
						row["ProductBookingServicePeriodVisible"] = false;
					}

					row["ProductSKU"] = productVariant.SKU;

					if (salesOrderDetail.DynamicFormResult != null)
					{
						var summary = "";
						// Each "i" element adds its label, with brackets and punctuation removed
						// (both ASCII and full-width forms), so "Color:" becomes "Color", followed
						// by its values; all of them are HTML-encoded because the result is HTML.
						foreach (XElement attribute in salesOrderDetail.DynamicFormResult.Descendants("i"))
						{
							var header = attribute.Attribute("label").Value.Replace("(", "").Replace(")", "").Replace("?", "").Replace("？", "").Replace("!", "").Replace(":", "").Replace("：", "").Replace("-", "");
							summary = summary + "<b>" + HttpUtility.HtmlEncode(header) + "</b>";
							foreach (string v in attribute.GetValues())
							{
								summary = summary + "<i><li>" + HttpUtility.HtmlEncode(v) + "</li></i>";
							}
						}
						row["ProductVariantAttributeSummaryVisible"] = summary;
					}

					if (salesOrderDetail.SalesOrderDetails.Count > 0)
					{
						var report = "";
						foreach (SalesOrderDetail detail in salesOrderDetail.SalesOrderDetails)
						{
							// Each child line adds its product and variant name and its part
							// quantity, both HTML-encoded.
							report = report + "<b>" + HttpUtility.HtmlEncode(detail.ProductName.GetValue() + (string.IsNullOrEmpty(detail.ProductVariantName.GetValue()) ? "" : " - " + detail.ProductVariantName.GetValue())) + "</b>";
							report = report + "<i>" + HttpUtility.HtmlEncode(detail.PartQuantity) + "</i>";
						}
						row["RequiredProductSummaryVisible"] = report;
					}

					// Gift lines get no unit or total price.
					if (salesOrderDetail.Status != (int)SalesOrderDetailStatus.Gift)
					{
						// Show only for none gift
						row["UnitPrice"] = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedPrice);
						if (productVariant.RecurringInterval > 0)
						{
							row["UnitPrice"] = row["UnitPrice"] + string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString(), Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
						}
						row["TotalPrice"] = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedAmount);
					}

					var hasRequiredProductVariant = false;
					// Every cart line, children included, is checked: if any line's required
					// products list this line's variant, its quantity cannot be changed, because
					// another item depends on it.
					foreach (SalesOrderDetail salesOrderDetail1 in salesOrderSet.SalesOrderDetails)
					{
						var requiredProducts = requiredProductController.GetRequiredProductsByProductVariant(salesOrderDetail1.ProductVariantID);
						if (requiredProducts.Where(rp => rp.RequiredProductVariantID == salesOrderDetail.ProductVariantID).Any())
						{
							hasRequiredProductVariant = true;
							break;
						}
					}
					row["Quantity"] = salesOrderDetail.Quantity;
					// A locked order also locks the quantity.
					row["DisabledQuantity"] = salesOrderDetail.SalesOrder.OrderLocked || hasRequiredProductVariant;

					dataTable.Rows.Add(row);
				}

				// Carts with a quoted product show no subtotal, tax or total.
				if (salesOrderSet.HasQuotedProduct)
				{
					TotalAmountPanel.Visible = false;
				}
				else
				{
					TotalAmountPanel.Visible = true;
					SubTotalLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.SubTotalAmount);
					TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalTaxAmount);
					TotalLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalAmount);
					RewardsPointQualifiedPanel.Visible = Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive;
					if (RewardsPointQualifiedPanel.Visible)
					{
						// Point earnings are calculated before RewardsPointsQualified is read,
						// since the figure depends on that calculation.
						new RewardsPointController().CalculatePointEarnings(salesOrderSet, PortalId);
						RewardsPointQualifiedLabel.Text = salesOrderSet.RewardsPointsQualified.ToString();
					}
				}
			}

			SalesOrderDetailGridView.DataSource = dataTable;
			SalesOrderDetailGridView.DataBind();
		}

		#endregion

		#region CheckoutLinkButton_Click

		protected void CheckoutLinkButton_Click(object sender, EventArgs e)
		{
			// Quantities typed into the grid are saved before validation, so checkout validates
			// what the shopper entered.
			UpdateSalesOrderDetail();
			if (!ValidateSalesOrderDetail())
			{
				return;
			}
			// Passing false ends the response without aborting the thread, so the rest of the page
			// lifecycle still runs.
			Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Checkout, true)), false);
		}

		#endregion

		#region UpdateSalesOrderDetail

		private void UpdateSalesOrderDetail()
		{
			// The session's sales payments are passed along with the new quantities.
			var salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalId);
			var quantityDictionay = new Dictionary<int, int>();
			foreach (GridViewRow row in SalesOrderDetailGridView.Rows)
			{
				if (row.RowType == DataControlRowType.DataRow)
				{
					// Quantities are keyed by sales order detail ID; if an ID occurs twice, the
					// later row wins.
					var salesOrderDetailID = (int)SalesOrderDetailGridView.DataKeys[row.DataItemIndex].Value;
					// Value is a nullable double, so an empty box converts to 0 and a half is
					// rounded to even: 2.5 becomes 2.
					quantityDictionay[salesOrderDetailID] = System.Convert.ToInt32(((RadNumericTextBox)(DnnNumericTextBox)row.FindControl("QuantityDnnNumericTextBox")).Value);
				}
			}
			CartController.Instance.UpdateProductFromCart(PortalId, quantityDictionay, salesPayments, UserInfo, Request.UserHostAddress);
		}

		#endregion

		#region ValidateOrder

		/// <summary>
		/// Returns true when there is no cart or the cart passes validation; otherwise it joins the
		/// messages, one per line, into a red error, hides the checkout button and returns false.
		/// </summary>
		private bool ValidateSalesOrderDetail()
		{
			var salesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);
			if (salesOrder != null)
			{
				var validationResults = new SalesOrderController().Validate(salesOrder, UserInfo, Request.UserHostAddress, PortalId);
				if (validationResults.Count > 0)
				{
					MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Join(Environment.NewLine, validationResults.Select(c => c.GetMessage()).ToArray()), ModuleMessage.ModuleMessageType.RedError));
					CheckoutLinkButton.Visible = false;
					return false;
				}
			}
			return true;
		}

		#endregion
	}
}
