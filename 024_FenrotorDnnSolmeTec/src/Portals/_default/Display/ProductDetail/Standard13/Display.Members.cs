using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Common;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard13
{
    public partial class Display
    {
        /// <summary>
        /// Fills the detail tabs: each text tab shows the variant's text, else the product's, and is
        /// hidden with its header when both are empty; the specifications tab also lists the
        /// variant's attributes (else the product's).
        /// </summary>
        private void ProductDetailTabController(Product product, ProductVariant variant)
        {
            ShowDetailTab(OverviewDetailsViewPanel, OverviewTabListItem, OverviewLiteral, variant.Overview, product.Overview);
            ShowDetailTab(SpecificationsDetailsViewPanel, SpecificationsTabListItem, SpecificationsLiteral, variant.Specifications, product.Specifications);
            ShowDetailTab(TermsDetailsViewPanel, TermsTabListItem, TermsLiteral, variant.Terms, product.Terms);
            ShowDetailTab(FAQDetailsViewPanel, FAQTabListItem, FAQLiteral, variant.FAQ, product.FAQ);
            ShowDetailTab(BuyingGuideDetailsViewPanel, BuyingGuideTabListItem, BuyingGuideLiteral, variant.BuyingGuide, product.BuyingGuide);

            var productAttributeController = new ProductAttributeController();
            var productAttributeViews = productAttributeController.GetProductAttributeViewsByProductVariant(variant.ProductVariantID).ToList();
            if (productAttributeViews.Count == 0)
                productAttributeViews = productAttributeController.GetProductAttributeViewsByProduct(product.ProductID).ToList();

            var attributeRows = new DataTable();
            attributeRows.Columns.Add("AttributeDefinitionName");
            attributeRows.Columns.Add("AttributeDefinitionValue");
            foreach (var view in productAttributeViews.OrderBy(v => v.ProductAttributeDefinition.DisplayOrder))
                attributeRows.Rows.Add(ContentLocale.GetValue(view.ProductAttributeDefinition.Name), HttpUtility.HtmlEncode(view.DisplayValue));
            SpecificationsDetailsViewPanel.Visible |= attributeRows.Rows.Count > 0;
            SpecificationsTabListItem.Visible = SpecificationsDetailsViewPanel.Visible;
            ProductAttributeListView.DataSource = attributeRows;
            ProductAttributeListView.DataBind();
        }

        private void ShowDetailTab(Panel panel, HtmlGenericControl tabListItem, Literal literal, XElement variantText, XElement productText)
        {
            string text = ContentLocale.GetValue(variantText);
            if (string.IsNullOrEmpty(text))
                text = ContentLocale.GetValue(productText);
            if (Configuration.GeneralStringTokenizerActive && !string.IsNullOrEmpty(text))
                text = StringTokenizer.ReplaceTokens(text, null, null, PortalId, false);
            panel.Visible = tabListItem.Visible = !string.IsNullOrEmpty(text);
            literal.Text = Server.HtmlDecode(text);
        }

        /// <summary>
        /// The tabs are not kept in view state: a postback fills them again.
        /// </summary>
        private void RebindProductDetailTabs(Product product, ProductVariant variant)
        {
            ProductDetailTabController(product, variant);
        }

        private void RedirectToShoppingCartPage()
        {
            Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Cart, true)), false);
        }

        private void RedirectToCheckoutPage()
        {
            Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Checkout, true)), false);
        }

        /// <summary>
        /// Puts the shown variant on the given wish list, or on the user's first list; returns the
        /// list's ID.
        /// </summary>
        private int UpdateWishList(int? wishListID, int quantity)
        {
            return new WishListController().AddProductVariantToWishList(PortalId, UserId, wishListID, variant.ProductVariantID, quantity,
                Localization.GetString(Global.LocalizedStrings.Message_Default, Global.FilePaths.LocalSharedResourceFile));
        }
    }
}
