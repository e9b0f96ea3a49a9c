/*
 * Handles commands raised by rows of the product list view and turns each one into a redirect to a
 * product detail page. The row's data key gives a product variant, and that variant gives its
 * product. The cart, wish list, registry and gift registry commands build a query string carrying
 * the product, a page action and the quantity typed in the row. The view details command builds
 * the product part only. Both paths can add one category, manufacturer or distributor value from
 * fields of this class.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Web;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;

#endregion

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductList.Standard10
{
	public partial class Display : StorefrontPortalModuleBase
	{
		#region Controller methods
		/// <summary>
		/// Processes ProductListListView item commands.
		/// </summary>
		/// <param name="sender">An object that references the event sender.</param>
		/// <param name="e">
		/// A <see cref="System.Web.UI.WebControls.ListViewCommandEventArgs"/> object that contains the event data.
		/// </param>
		protected void ProductListListView_ItemCommand(object sender, System.Web.UI.WebControls.ListViewCommandEventArgs e)
		{
			// The first data key value of the clicked row is cast to int as the variant ID. This
			// lookup runs for every command, including names that neither branch below handles.
			ProductVariant productVariant = new ProductVariantController().GetProductVariant((int)ProductListListView.DataKeys[e.Item.DisplayIndex].Values[0]);
			Product product = new ProductController().GetProduct(productVariant.ProductID);

			if (e.CommandName == "AddToCart" || e.CommandName == "AddToWishlist" || e.CommandName == "AddToRegistry" || e.CommandName == "AddToGiftRegistry")
			{
				// The text of this row's ProductQuantity box is read only when the quantity
				// parameter is added further down.
				var productQuantity = (DotNetNuke.Web.UI.WebControls.DnnNumericTextBox)e.Item.FindControl("ProductQuantity");

				var queryStrings = new List<string>();

				// The value passed is the localized UrlName, or the localized Name when UrlName
				// resolves empty. For example, an empty UrlName and a Name of "Widget" give
				// OptimizeQueryValue(product ID, "Widget").
				queryStrings.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(
					Util.OptimizeQueryValue(product.ProductID.ToString(), String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)))
				);

				// Only one context parameter is added, in this order of precedence: category, then
				// manufacturer, then distributor. If none of the three is set, only the product is
				// passed.
				if (this.category != null)
				{
					queryStrings.Add(Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(
						Util.OptimizeQueryValue(this.category.CategoryID.ToString(), String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(this.category.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(this.category.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(this.category.UrlName)))
					);
				}
				else if (this.manufacturer != null)
				{
					queryStrings.Add(Global.QueryStringKeys.ManufacturerID + "=" + Server.UrlEncode(
						Util.OptimizeQueryValue(this.manufacturer.ManufacturerID.ToString(), String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(this.manufacturer.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(this.manufacturer.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(this.manufacturer.UrlName)))
					);
				}
				else if (this.distributor != null)
				{
					queryStrings.Add(Global.QueryStringKeys.DistributorID + "=" + Server.UrlEncode(
						Util.OptimizeQueryValue(this.distributor.DistributorID.ToString(), String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(this.distributor.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(this.distributor.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(this.distributor.UrlName)))
					);
				}

				// Only AddToCart goes through the cart action. AddToWishlist, AddToRegistry and
				// AddToGiftRegistry take the branch below instead.
				if (e.CommandName == "AddToCart")
				{
					queryStrings.Add(Global.QueryStringKeys.PageAction + "=" + Global.PageActions.AddToCart);

					// When the add-to-cart-in-place setting is on, the current raw URL is passed,
					// encoded, as the return URL.
					if (Configuration.ProductListAddToCartInPlace)
					{
						queryStrings.Add(Global.QueryStringKeys.ReturnUrl + "=" + Server.UrlEncode(this.Request.RawUrl));
					}
				}
				else
				{
					// The product page adds the variant to the shopper's wish list.
					queryStrings.Add(Global.QueryStringKeys.PageAction + "=" + Global.PageActions.AddToWishList);
				}

				// The quantity is added for all four commands, as the box's text without encoding.
				queryStrings.Add(Global.QueryStringKeys.ProductVariantQuantity + "=" + productQuantity.Text);

				// An empty ProductDetailUrl sends the shopper to productDetailTabID. Otherwise
				// that value is parsed as a tab ID and localized for this portal. Passing false to
				// Redirect means the response is not ended, so the page lifecycle continues after
				// this call.
				this.Response.Redirect(Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), null, queryStrings.ToArray()), false);
			}

			// This is a separate if rather than an else, but the command names differ, so at most
			// one of the two blocks runs.
			if (e.CommandName == "ViewDetails")
			{
				var queryStrings = new List<string>();

				// Details links carry the same product and context parameters but no page action
				// or quantity.
				queryStrings.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(
					Util.OptimizeQueryValue(product.ProductID.ToString(), String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)))
				);

				if (this.category != null)
				{
					queryStrings.Add(Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(
						Util.OptimizeQueryValue(this.category.CategoryID.ToString(), String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(this.category.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(this.category.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(this.category.UrlName)))
					);
				}
				else if (this.manufacturer != null)
				{
					queryStrings.Add(Global.QueryStringKeys.ManufacturerID + "=" + Server.UrlEncode(
						Util.OptimizeQueryValue(this.manufacturer.ManufacturerID.ToString(), String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(this.manufacturer.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(this.manufacturer.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(this.manufacturer.UrlName)))
					);
				}
				else if (this.distributor != null)
				{
					queryStrings.Add(Global.QueryStringKeys.DistributorID + "=" + Server.UrlEncode(
						Util.OptimizeQueryValue(this.distributor.DistributorID.ToString(), String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(this.distributor.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(this.distributor.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(this.distributor.UrlName)))
					);
				}

				// The target tab is chosen the same way as for the add commands.
				this.Response.Redirect(Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), null, queryStrings.ToArray()), false);
			}
		}
		#endregion
	}
}
