using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Product = Fenrotor.Business.Fenrotor.SolmeTec.Product;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard8
{
    public partial class Display
    {
        /// <summary>
        /// On postback the pictures keep their view state; the texts and prices of the variant are
        /// shown again.
        /// </summary>
        private void Render(Product product, ProductVariant productVariant)
        {
            Meta(product, productVariant);
            UpdatePriceControl();
        }

        /// <summary>
        /// Shows the name, summary and SKU: the variant's where it has them, else the product's.
        /// </summary>
        private void Meta(Product product, ProductVariant productVariant)
        {
            string name = ContentLocale.GetValue(productVariant.Name);
            ProductNameLabel.Text = string.IsNullOrEmpty(name) ? ContentLocale.GetValue(product.Name) : name;
            string summary = ContentLocale.GetValue(productVariant.Summary);
            ProductSummaryLiteral.Text = Server.HtmlDecode(string.IsNullOrEmpty(summary) ? ContentLocale.GetValue(product.Summary) : summary);
            SKULabel.Text = productVariant.SKU;
        }

        /// <summary>
        /// Prices the shown variant for the quantity entered and shows its price, sale price, MSRP
        /// and savings (with tax in price display mode 2).
        /// </summary>
        private void UpdatePriceControl()
        {
            int quantity = QuantityDnnNumericTextBox.Value.HasValue && QuantityDnnNumericTextBox.Value.Value > 0 ? (int)QuantityDnnNumericTextBox.Value.Value : variant.DefaultQuantity;
            CartController.Instance.CalculateProduct(variant, quantity, UserInfo, Request.UserHostAddress, PortalId);
            bool withTax = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax;
            PriceValueLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, withTax ? variant.CombinedPriceWithTax : variant.CombinedPrice);
            SalePriceValueLabel.Visible = variant.CombinedPromotionPrice.HasValue;
            if (variant.CombinedPromotionPrice.HasValue)
                SalePriceValueLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, withTax ? variant.CombinedPromotionPriceWithTax.Value : variant.CombinedPromotionPrice.Value);
            MSRPValueLabel.Visible = variant.CombinedMSRP.HasValue;
            if (variant.CombinedMSRP.HasValue)
                MSRPValueLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, withTax ? variant.CombinedMSRPWithTax.Value : variant.CombinedMSRP.Value);
            SavingsValueLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, withTax ? variant.CombinedSavingsWithTax : variant.CombinedSavings);
        }

        private void RedirectAddToCart() => ProductDetailTemplate.RedirectTo(this, Global.ModuleDefinitionNames.Cart);

        /// <summary>
        /// After an add with "continue shopping": back to the product list last viewed, else this
        /// product's page.
        /// </summary>
        private void RedirectAddToCartContinueShopping()
        {
            string lastListPage = (string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductListPage);
            Response.Redirect(string.IsNullOrEmpty(lastListPage) ? Request.RawUrl : lastListPage, false);
        }

        /// <summary>
        /// Puts the shown variant on the given wish list, or on the user's first list; returns the
        /// list's ID.
        /// </summary>
        private int AddToWishList(int? wishListID, int quantity) => ProductDetailTemplate.AddToWishList(this, wishListID, variant, quantity);
    }
}
