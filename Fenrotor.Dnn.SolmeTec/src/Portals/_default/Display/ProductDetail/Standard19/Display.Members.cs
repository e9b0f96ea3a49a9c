using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn.SolmeTec.Models.WebForms;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard19
{
    public partial class Display : StorefrontPortalModuleBase
    {
        // Columns of the attribute table the specifications tab lists; it is sorted by the group's
        // and then the attribute's display order.
        private const string AttributeGroupNameColumnName = "AttributeGroupName";
        private const string FirstInGroupColumnName = "FirstInGroup";
        private const string AttributeGroupDisplayOrderColumnName = "AttributeGroupDisplayOrder";
        private const string AttributeNameColumnName = "AttributeName";
        private const string AttributeHelpColumnName = "AttributeHelp";
        private const string AttributeDisplayOrderColumnName = "AttributeDisplayOrder";
        private const string AttributeValueColumnName = "AttributeValue";
        private const string AttributeGroupSortColumnName = AttributeGroupDisplayOrderColumnName;
        private const string AttributeDisplaySortColumnName = AttributeDisplayOrderColumnName;

        // The colon after an attribute name (this template's resources); yes and no of a boolean attribute.
        private const string TitleColonResourceKey = "TitleColon.Text";
        private const string TrueLabelResourceKey = Global.LocalizedStrings.True;
        private const string FalseLabelResourceKey = Global.LocalizedStrings.False;

        // A selection attribute's value is HTML: each chosen text in its own span.
        private const string ProductAttributeDisplaySeparator = " ";
        private const string AttributeValueSeparator = "<span class=\"AttributeValue\">";
        private const string AttributeValueClosingSeparator = "</span>";

        /// <summary>
        /// The PageAction query-string values the page acts on, numbered as the store's product links
        /// send them: 1 adds to the cart, 2 adds and goes on to checkout, 3 puts the item on a wish list.
        /// </summary>
        protected enum ProductPageActions
        {
            AddToCart = 1,
            AddToCartRecurring = 2,
            AddToWishList = 3
        }

        /// <summary>
        /// Records the view in the session's recently viewed list of this portal (newest first, each
        /// variant once, at most ProductShowcaseMaxItems entries), then shows the product: galleries,
        /// booking, parts and prices, stock and actions, and the related products.
        /// </summary>
        private void InsertProductView(Product product, ProductVariant productVariant)
        {
            ProductDetailTemplate.AddRecentlyViewed(this, productVariant);

            BindProductDetail(product, productVariant);
            LoadRelatedProducts();
        }

        /// <summary>
        /// Lists the parts of the variant's components (each at its default choice and quantity) and
        /// prices the variant with them.
        /// </summary>
        private void GetProductParts(Product product, ProductVariant productVariant, List<ProductComponentModel> productComponentModels)
        {
            Recalculate(product, productVariant, productComponentModels);
        }

        /// <summary>
        /// On a postback (the update button posts for this) the variant is priced again with the
        /// parts, quantity, booking dates and form answers as posted; the figures the product or the
        /// store hides stay hidden.
        /// </summary>
        private void BindPostBack(Product product, ProductVariant productVariant, List<ProductComponentModel> productComponentModels)
        {
            Recalculate(product, productVariant, productComponentModels);
            SKUPanel.Visible = SKUPanel.Visible && product.ShowSKU && Configuration.ProductDetailSKUShow;
            MSRPPricePanel.Visible = MSRPPricePanel.Visible && product.ShowMSRP && Configuration.ProductDetailMSRPShow;
            SalePricePanel.Visible = SalePricePanel.Visible && product.ShowPrice && Configuration.ProductDetailPriceShow;
            SavingsPanel.Visible = SavingsPanel.Visible && product.ShowSavings && Configuration.ProductDetailSavingsShow;
            RewardsPointRewardPanel.Visible = RewardsPointRewardPanel.Visible && product.ShowRewardPoints && Configuration.ProductDetailRewardPointsShow;
        }

        /// <summary>
        /// Lists the approved reviews with their mean rating. On the first view the write-a-review
        /// form starts closed and empty; on a postback it keeps what was typed for the save button.
        /// </summary>
        private void ResetReviews()
        {
            if (!IsPostBack)
            {
                AddProductReviewPanel.Visible = false;
                AddProductReviewLinkButton.Visible = true;
                ResetAddProductReviewControls();
            }
            LoadProductReviews();
        }

        /// <summary>
        /// With no order button left (out of stock, a required product short, not sold online) there
        /// is nothing to re-price or change the quantity of.
        /// </summary>
        private void SetAvailability()
        {
            bool orderable = AddToCartLinkButton.Visible || BuyNowLinkButton.Visible || AddToQuoteLinkButton.Visible || QuoteNowLinkButton.Visible;
            UpdateLinkButton.Visible = UpdateLinkButton.Visible && orderable;
            QuantityDnnNumericTextBox.Enabled = QuantityDnnNumericTextBox.Enabled && orderable;
        }

        /// <summary>
        /// Page action 2 of the store's product links adds the item and goes on to checkout.
        /// </summary>
        private void RedirectToCartRecurring()
        {
            RedirectToCheckoutPage();
        }

        /// <summary>
        /// A part's check box is found by the ID "{ProductComponentID}_{ProductPartID}". The key is
        /// taken from the part when the list is bound and kept in view state by the item's place, so
        /// the box gets the same ID when a postback rebuilds the list (before its posted value is read).
        /// The boxes are found by type: a lookup by name before the renaming would stay cached.
        /// </summary>
        protected void ProductPartRepeater_ItemCreated(object sender, RepeaterItemEventArgs e)
        {
            var productPartModel = e.Item.DataItem as ProductPartModel;
            string slot = ((ListViewDataItem)((Control)sender).NamingContainer).DisplayIndex + ":" + e.Item.ItemIndex;
            var keys = (Hashtable)ViewState["ProductPartKeys"] ?? new Hashtable();
            if (productPartModel != null)
            {
                keys[slot] = productPartModel.ProductPart.ProductComponentID + "_" + productPartModel.ProductPartID;
                ViewState["ProductPartKeys"] = keys;
            }
            var checkBox = e.Item.Controls.OfType<CheckBox>().FirstOrDefault();
            if (checkBox != null && keys[slot] != null)
            {
                checkBox.ID = (string)keys[slot];
            }
        }

        /// <summary>
        /// The part's quantity box (in its own one-item list beside the check box) takes the check
        /// box's ID.
        /// </summary>
        protected void ProductPartQuantityRepeater_ItemCreated(object sender, RepeaterItemEventArgs e)
        {
            var checkBox = ((Control)sender).NamingContainer.Controls.OfType<CheckBox>().FirstOrDefault();
            var quantityBox = e.Item.Controls.OfType<DotNetNuke.Web.UI.WebControls.DnnNumericTextBox>().FirstOrDefault();
            if (checkBox != null && quantityBox != null)
            {
                quantityBox.ID = checkBox.ID;
            }
        }
    }
}
