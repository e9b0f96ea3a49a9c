using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard13
{
    public partial class Display
    {
        /// <summary>
        /// Fills the detail tabs: each text tab shows the variant's text, else the product's, and is
        /// hidden with its header when both are empty; the specifications tab also lists the
        /// variant's attributes (else the product's).
        /// </summary>
        private void BindProductDetailTabs(Product product, ProductVariant variant)
        {
            ProductDetailTemplate.ShowDetailTabs(this, product, variant,
                new[] { OverviewDetailsViewPanel, SpecificationsDetailsViewPanel, TermsDetailsViewPanel, FAQDetailsViewPanel, BuyingGuideDetailsViewPanel },
                new[] { OverviewTabListItem, SpecificationsTabListItem, TermsTabListItem, FAQTabListItem, BuyingGuideTabListItem },
                new[] { OverviewLiteral, SpecificationsLiteral, TermsLiteral, FAQLiteral, BuyingGuideLiteral }, ProductAttributeListView);
        }

        /// <summary>
        /// The tabs are not kept in view state: a postback fills them again.
        /// </summary>
        private void RebindProductDetailTabs(Product product, ProductVariant variant)
        {
            BindProductDetailTabs(product, variant);
        }

        private void RedirectToShoppingCartPage() => ProductDetailTemplate.RedirectTo(this, Global.ModuleDefinitionNames.Cart);

        private void RedirectToCheckoutPage() => ProductDetailTemplate.RedirectTo(this, Global.ModuleDefinitionNames.Checkout);

        /// <summary>
        /// Puts the shown variant on the given wish list, or on the user's first list; returns the
        /// list's ID.
        /// </summary>
        private int UpdateWishList(int? wishListID, int quantity) => ProductDetailTemplate.AddToWishList(this, wishListID, variant, quantity);
    }
}
