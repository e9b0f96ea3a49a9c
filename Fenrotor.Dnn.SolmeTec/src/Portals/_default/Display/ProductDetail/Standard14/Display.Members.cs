using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard14
{
    public partial class Display
    {
        /// <summary>
        /// Fills the detail tabs on every request (they are not kept in view state): each text tab shows the variant's text, else the product's, and is
        /// hidden with its header when both are empty; the specifications tab also lists the
        /// variant's attributes (else the product's).
        /// </summary>
        private void RefreshProductDisplay(Product product, ProductVariant variant)
        {
            ProductDetailTemplate.ShowDetailTabs(this, product, variant,
                new[] { OverviewDetailsViewPanel, SpecificationsDetailsViewPanel, TermsDetailsViewPanel, FAQDetailsViewPanel, BuyingGuideDetailsViewPanel },
                new[] { OverviewTabListItem, SpecificationsTabListItem, TermsTabListItem, FAQTabListItem, BuyingGuideTabListItem },
                new[] { OverviewLiteral, SpecificationsLiteral, TermsLiteral, FAQLiteral, BuyingGuideLiteral }, ProductAttributeListView);
        }

        /// <summary>
        /// Puts the shown variant first in the session's recently viewed list of this portal (each
        /// variant once, at most ProductShowcaseMaxItems entries).
        /// </summary>
        private void SaveRecentlyViewedProduct(Product product, ProductVariant variant) => ProductDetailTemplate.AddRecentlyViewed(this, variant);

        /// <summary>
        /// The data keys of ProductVariantSelectionListView (the columns of its table).
        /// </summary>
        private static class ProductVariantGroupColumnNames
        {
            public const string ProductVariantGroupID = "ProductVariantGroupID";
            public const string ProductVariantGroupFieldTypeID = "FieldType";
        }

        private void RedirectToCartPage() => ProductDetailTemplate.RedirectTo(this, Global.ModuleDefinitionNames.Cart);

        private void RedirectToCheckoutPage() => ProductDetailTemplate.RedirectTo(this, Global.ModuleDefinitionNames.Checkout);

        /// <summary>
        /// Puts the shown variant on the given wish list, or on the user's first list; returns the
        /// list's ID.
        /// </summary>
        private int AddProductToWishList(int? wishListID, int quantity) => ProductDetailTemplate.AddToWishList(this, wishListID, variant, quantity);
    }
}
