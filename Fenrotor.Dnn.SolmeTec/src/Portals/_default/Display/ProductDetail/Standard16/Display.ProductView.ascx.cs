/*
 * Fills the product detail view's server controls for one product and variant. It builds the
 * gallery thumbnail strips as DataTables of image URL, alternate text and a jQuery onclick script,
 * so clicking a thumbnail swaps the large images in the browser without a postback. It then shows
 * or hides the comparison, component, required-product, inventory, purchase and wish-list
 * controls, working out a stock figure from parts when the variant has none of its own. Steps read
 * the visibility left by earlier steps, so their order matters: the stock, required-product and
 * order checks can only hide buttons that were shown earlier, and the closing block ANDs every
 * control with product and configuration flags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn.SolmeTec.Models;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;
using Fenrotor.Data.Dnn;
using Fenrotor.Data.Linq;
using Fenrotor.Web.UI.DynamicControls;
using Telerik.Web.UI;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard16
{
	public partial class Display : StorefrontPortalModuleBase
	{
		/// <summary>
		/// Calls Count on both gallery lists and reads the tab ids without checks, so those fields
		/// must be set before this runs. The component models built here go to
		/// AddControlAttributes, which is called only after every model is complete.
		/// </summary>
		private void PopulateControls(Product product, ProductVariant productVariant)
		{
			// setup galleries
			DisplayGalleryHyperLink.Visible = false;
			// With no display gallery entries the link stays hidden. Otherwise the first entry is
			// the image shown when the page loads.
			if (displayGalleries.Count > 0)
			{
				DisplayGalleryHyperLink.Visible = true;
				// The link's image comes from the DisplayGalleryImage page, keyed by portal and
				// the localized media file name of the first entry.
				DisplayGalleryHyperLink.ImageUrl = Request.ApplicationPath + "/DesktopModules/Fenrotor/Storefront/DisplayGalleryImage.aspx?PortalId=" + PortalId + "&MediaFile=" + ContentLocale.GetValue(displayGalleries[0].MediaFile);
				DisplayGalleryHyperLink.ToolTip = ContentLocale.GetValue(displayGalleries[0].AlternateText);
				// The rel value groups this link with other elements marked gallery, for client
				// scripts that read that attribute.
				DisplayGalleryHyperLink.Attributes["rel"] = "gallery";

				// The link's target is the first enabled detailed gallery, whether or not it
				// corresponds to the first display entry. With no enabled detailed gallery,
				// NavigateUrl is left unset.
				Gallery gallery = detailedGalleries.Where(g => g.Enabled).FirstOrDefault();
				if (gallery != null)
				{
					DisplayGalleryHyperLink.NavigateUrl = Request.ApplicationPath + "/DesktopModules/Fenrotor/Storefront/DetailedGalleryImage.aspx?PortalId=" + PortalId + "&MediaFile=" + ContentLocale.GetValue(gallery.MediaFile);
				}

				// A single display image needs no thumbnail strip, so the list view is bound only
				// for two or more entries.
				if (displayGalleries.Count > 1)
				{
					var displayTable = new DataTable();

					displayTable.Columns.Add("AlternateText");
					displayTable.Columns.Add("ImageUrl");
					displayTable.Columns.Add("OnClick");

					for (int i = 0; i < displayGalleries.Count; i++)
					{
						var gal = displayGalleries[i];

						var row = displayTable.NewRow();

						var dnUrl = ResolveUrl("~/DesktopModules/Fenrotor/Storefront/DisplayGalleryImage.aspx?PortalId=" + PortalId + "&" + "MediaFile=" + ContentLocale.GetValue(gal.MediaFile));
						// The thumbnail is served through Default.aspx at the configured tile
						// width with cache level 1. Here the media file name is URL-encoded.
						row["ImageUrl"] = "~/DesktopModules/Fenrotor/Storefront/Default.aspx?" +
										 Global.QueryStringKeys.Width + "=" + Configuration.GalleryProductsTileWidth + "&" +
										 Global.QueryStringKeys.CacheLevel + "=" + 1 + "&" +
										 Global.QueryStringKeys.PortalID + "=" + PortalId + "&" +
										 Global.QueryStringKeys.MediaFile + "=" + HttpUtility.UrlEncode(ContentLocale.GetValue(gal.MediaFile));
						// The script points both the link's href and its inner img at the chosen
						// display image and unbinds the link's click handlers. The alt text passes
						// through JavaScriptStringEncode so that quotes in it stay inside the
						// JavaScript string literal.
						row["OnClick"] = "javascript:$('#" + DisplayGalleryHyperLink.ClientID + "').attr('href', '" + dnUrl + "');" +
												"$('#" + DisplayGalleryHyperLink.ClientID + " img').attr('src', '" + dnUrl + "');" +
												"$('#" + DisplayGalleryHyperLink.ClientID + " img').attr('alt', '" + HttpUtility.JavaScriptStringEncode(ContentLocale.GetValue(gal.AlternateText)) + "');" +
												"$('#" + DisplayGalleryHyperLink.ClientID + "').unbind('click');";

						// try to find a matching, corresponding, detailed gallery
						var match = detailedGalleries.Where(g => g.Enabled).FirstOrDefault(g => g.Zoomable == gal.Zoomable && g.Family == gal.Family && g.DisplayOrder == gal.DisplayOrder);
						// A match needs the same Zoomable, Family and DisplayOrder among enabled
						// detailed galleries. The appended script then overrides the href set
						// above with the detailed image, fades the detailed image out, swaps its
						// src and fades it back in, and binds fancybox to the link. Without a
						// match, the href stays on the display image.
						if (match != null)
						{
							row["OnClick"] = row["OnClick"] + "$('#" + DisplayGalleryHyperLink.ClientID + "').attr('href', '" + ResolveUrl("~/DesktopModules/Fenrotor/Storefront/DetailedGalleryImage.aspx?PortalId=" + PortalId + "&MediaFile=" + ContentLocale.GetValue(match.MediaFile)) + "');" +
												"$('#" + DetailedGalleryImage.ClientID + "').fadeOut(function() { $(this).attr('src', '" + ResolveUrl("~/DesktopModules/Fenrotor/Storefront/DetailedGalleryImage.aspx?PortalId=" + PortalId + "&MediaFile=" + ContentLocale.GetValue(match.MediaFile)) + "').fadeIn(); });" +
												"$('#" + DisplayGalleryHyperLink.ClientID + "').unbind('click');$('#" + DisplayGalleryHyperLink.ClientID + "').fancybox();";
						}

						row["AlternateText"] = ContentLocale.GetValue(gal.AlternateText);

						displayTable.Rows.Add(row);
					}

					this.DisplayTileGalleryListView.DataSource = displayTable;
					this.DisplayTileGalleryListView.DataBind();
				}
			}

			// setup detailed galleries
			DetailedGalleryImage.ImageUrl = "~/DesktopModules/Fenrotor/Storefront/Images/NoImageAvailable.jpg";
			// This method sets ImageUrl only to the placeholder. Real detailed images reach the
			// element through the src swaps in the client scripts.
			if (detailedGalleries.Count > 0)
			{
				// As with the display strip, the detailed thumbnail strip is bound only for two or
				// more entries.
				if (detailedGalleries.Count > 1)
				{
					var detailedTable = new DataTable();

					detailedTable.Columns.Add("AlternateText");
					detailedTable.Columns.Add("ImageUrl");
					detailedTable.Columns.Add("OnClick");

					for (int i = 0; i < detailedGalleries.Count; i++)
					{
						var gal = detailedGalleries[i];

						var row = detailedTable.NewRow();
						var imgpath = ResolveUrl("~/DesktopModules/Fenrotor/Storefront/DetailedGalleryImage.aspx?PortalId=" + PortalId + "&MediaFile=" + ContentLocale.GetValue(gal.MediaFile));
						row["ImageUrl"] = "~/DesktopModules/Fenrotor/Storefront/Default.aspx?" +
										 Global.QueryStringKeys.Width + "=" + Configuration.GalleryProductsTileWidth + "&" +
										 Global.QueryStringKeys.CacheLevel + "=" + 1 + "&" +
										 Global.QueryStringKeys.PortalID + "=" + PortalId + "&" +
										 Global.QueryStringKeys.MediaFile + "=" + HttpUtility.UrlEncode(ContentLocale.GetValue(gal.MediaFile));
						// A detailed tile click changes only the src, alt and title of the
						// detailed image. It leaves the display link untouched.
						row["OnClick"] = "javascript:$('#" + DetailedGalleryImage.ClientID + "').attr('src', '" + imgpath + "');$('#" + DetailedGalleryImage.ClientID + "').attr('alt', '" + HttpUtility.JavaScriptStringEncode(ContentLocale.GetValue(gal.AlternateText)) + "');$('#" + DetailedGalleryImage.ClientID + "').attr('title', '" + HttpUtility.JavaScriptStringEncode(ContentLocale.GetValue(gal.AlternateText)) + "');";
						row["AlternateText"] = ContentLocale.GetValue(gal.AlternateText);

						detailedTable.Rows.Add(row);
					}

					this.DetailedTileGalleryListView.DataSource = detailedTable;
					this.DetailedTileGalleryListView.DataBind();
				}

				// Clicking the display link loads the first detailed image into the detailed image
				// element and unbinds the link's click handlers. Returning false keeps the browser
				// from following the href.
				DisplayGalleryHyperLink.Attributes["onclick"] = "$('#" + DetailedGalleryImage.ClientID + "').attr('src', '" + ResolveUrl("~/DesktopModules/Fenrotor/Storefront/DetailedGalleryImage.aspx?PortalId=" + PortalId + "&MediaFile=" + ContentLocale.GetValue(detailedGalleries[0].MediaFile)) + "');" +
					"$('#" + DisplayGalleryHyperLink.ClientID + "').unbind('click');return false;";

				// The checks run in order. An agent containing both Apple and MSIE 10.0 gets the
				// 100% width, and a null agent falls through to max-width.
				if (this.Request.UserAgent != null && this.Request.UserAgent.Contains("Apple"))
				{
					DisplayGalleryHyperLink.Style["width"] = "100%"; // needed for iPhone
				}
				else if (this.Request.UserAgent != null && this.Request.UserAgent.Contains("MSIE 10.0"))
				{
					DisplayGalleryHyperLink.Style["width"] = "312px"; // needed for IE10
				}
				else
				{
					DisplayGalleryHyperLink.Style["max-width"] = "100%"; // prevents overly large gallery images from messing up product detail layout
				}

				DetailedGalleryImage.AlternateText = ContentLocale.GetValue(detailedGalleries[0].AlternateText);
				DetailedGalleryImage.ToolTip = DetailedGalleryImage.AlternateText;
				// If the detailed image fails to load, it hides itself.
				DetailedGalleryImage.Attributes["onerror"] = "this.style.display='none';";
			}

			// setup product comparison
			if (Configuration.ProductComparisonActive && productComparisonTabID != 0 && productVariant.AllowProductComparison)
			{
				// Reached only when comparison is active, the comparison tab id is non-zero and
				// the variant allows comparison.
				this.ProductComparisonPanel.Visible = true;

				// The selection list is stored in session under the comparison key plus PortalId,
				// so each portal keeps its own list. With no list the box starts unchecked.
				List<int> productComparisonList = (List<int>) SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + PortalId);
				this.ProductComparisonCheckBox.Checked = productComparisonList != null ? productComparisonList.Contains(productVariant.ProductVariantID) : false;
				this.ProductComparisonCheckBox.Attributes["onclick"] = "ProductComparisonCheckBox_Click(this, " + productVariant.ProductVariantID.ToString() + ");";
				this.ProductComparisonHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(productComparisonTabID);
			}
			else
			{
				this.ProductComparisonPanel.Visible = false;
			}

			List<ProductComponent> productComponents;
			this.ProductComponentPanel.Visible = false;
			var productComponentModels = new List<ProductComponentModel>();
			// Sorted by DisplayOrder. The same list is used again below to derive inventory from
			// parts, and that pass includes Cumulative components.
			productComponents = productComponentController.GetActiveProductComponentsByProductVariant(productVariant.ProductVariantID).OrderBy(pc => pc.DisplayOrder).ToList();
			if (productComponents.Count > 0)
			{
				this.ProductComponentPanel.Visible = true;

				// Fill in all our models that we will push to the javascript
				foreach (var pc in productComponents)
				{
					// Cumulative components get no model, so they are left out of what
					// AddControlAttributes receives.
					if (pc.ComponentType == Global.ProductComponentTypes.Cumulative)
					{
						continue;
					}

					var productComponentModel = new ProductComponentModel(pc);
					var productParts = productPartController.GetActiveProductPartsByProductComponent(pc.ProductComponentID).OrderBy(pp => pp.DisplayOrder);

					foreach (var productPart in productParts)
					{
						var productPartModel = new ProductPartModel(productPart);
						// In AmountIncludesTax mode FormatCurrency gets both the net and the
						// tax-inclusive price. Otherwise it gets only the net selling price.
						productPartModel.SellingPriceLabel = (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax) ? Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, productPart.ProductVariant.SellingPrice, productPart.ProductVariant.SellingPriceWithTax) : Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, productPart.ProductVariant.SellingPrice);
						productPartModel.Selected = productPart.Selected;
						// Selection and quantity are preset from the part's own defaults, which
						// gives the models their starting state.
						productPartModel.ProductPart.Quantity = productPart.DefaultQuantity;
						productComponentModel.ProductPartModels.Add(productPartModel);
					}

					productComponentModels.Add(productComponentModel);
				}
			}

			AddControlAttributes(product, productVariant, productComponentModels);

			this.RequiredProductPanel.Visible = false;
			// Loaded once and used twice: for the displayed table and for the stock check further
			// down that can hide the buy buttons.
			var requiredProductVariants = productVariantController.GetActivePublishedRequiredProductVariantsByProductVariant(productVariant.ProductVariantID).ToList();
			if (requiredProductVariants.Count > 0)
			{
				this.RequiredProductPanel.Visible = true;
				var requiredTable = new DataTable();

				requiredTable.Columns.Add("ProductVariant");
				requiredTable.Columns.Add("SellingPrice");

				foreach (var requiredVariant in requiredProductVariants)
				{
					// Pricing is calculated for the required variant at its default quantity, and
					// only then are its price fields read below.
					CartController.Instance.CalculateProduct(requiredVariant, null, requiredVariant.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId);
					var requiredProduct = productController.GetProduct(requiredVariant.ProductID);

					if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
					{
						// Tax is estimated only in tax-inclusive mode, using the portal's default
						// country.
						new TaxClassController().EstimateProductTax(requiredProduct, requiredVariant, null, null, null, PortalId, Global.GetDefaultCountry(PortalId).IsoAlpha2Code, UserInfo, SalesOrderOriginType.Storefront);
					}

					var row = requiredTable.NewRow();
					// Product name, plus " - " and the variant name when that is non-empty. For
					// example, Lamp with variant Red gives "Lamp - Red", and with an empty variant
					// name just "Lamp".
					row["ProductVariant"] = ContentLocale.GetValue(requiredProduct.Name) + (string.IsNullOrEmpty(ContentLocale.GetValue(requiredVariant.Name)) ? "" : " - " + ContentLocale.GetValue(requiredVariant.Name));

					// A promotion price takes precedence over the regular price. In tax-inclusive
					// mode PromotionPriceWithTax.Value is read as well, so it must also be set.
					if (requiredVariant.PromotionPrice.HasValue)
					{
						row["SellingPrice"] = (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax) ? Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, requiredVariant.PromotionPrice.Value, requiredVariant.PromotionPriceWithTax.Value) : Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, requiredVariant.PromotionPrice.Value);
					}
					else
					{
						row["SellingPrice"] = (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax) ? Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, requiredVariant.Price, requiredVariant.PriceWithTax) : Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, requiredVariant.Price);
					}

					// A non-empty localized PriceText replaces whichever price was formatted
					// above.
					if (!string.IsNullOrEmpty(ContentLocale.GetValue(requiredVariant.PriceText)))
					{
						row["SellingPrice"] = ContentLocale.GetValue(requiredVariant.PriceText);
					}

					requiredTable.Rows.Add(row);
				}

				this.RequiredProductListView.DataSource = requiredTable;
				this.RequiredProductListView.DataBind();
			}

			var inventory = productVariant.Inventory;
			if (!inventory.HasValue)
			{
				// With no stock of its own, the variant's stock comes from its parts. It is the
				// smallest bundle count among parts that track inventory and don't have empty
				// behavior ContinueSelling. If no part qualifies, inventory stays null and the
				// item is treated as unlimited.
				foreach (var productComponent in productComponents)
				{
					foreach (var productPart in productPartController.GetActiveProductPartsByProductComponent(productComponent.ProductComponentID))
					{
						if (productPart.ProductVariant.Inventory.HasValue && productPart.ProductVariant.InventoryEmptyBehavior != ProductInventoryEmptyBehaviorType.ContinueSelling)
						{	
							// A part with no MinOrderQuantity counts one unit per bundle.
							var partMinOrderQty = productPart.MinOrderQuantity.HasValue ? productPart.MinOrderQuantity.Value : 1;
	
							// For example, a part stock of 10 with a minimum order of 3 gives
							// floor(10/3) = 3 bundles. If another part gives 5, inventory becomes
							// 3.
							var inventQty = (int)System.Math.Floor((double) productPart.ProductVariant.Inventory.Value / partMinOrderQty); 
							
							if (inventory.HasValue)
							{
								if (inventQty < inventory.Value)
								{
									inventory = inventQty;
								}
							}
							else
							{
								inventory = inventQty;
							}
						}
					}
				}
			}

			// A null inventory hides the panel, so unlimited stock shows no count.
			if (inventory.HasValue)
			{
				this.InventoryPanel.Visible = true;
				this.InventoryLabel.Text = inventory.Value.ToString();
				this.InventoryLabel.ToolTip = this.InventoryLabel.Text;
			}
			else
			{
				this.InventoryPanel.Visible = false;
			}

			// The variant's default quantity is the amount the stock must cover.
			var quantity = productVariant.DefaultQuantity;
			// Unlimited stock, or empty behavior ContinueSelling, always leaves the buttons
			// enabled. The quantity validator's maximum is left untouched, so any quantity passes.
			if (!inventory.HasValue || productVariant.InventoryEmptyBehavior == ProductInventoryEmptyBehaviorType.ContinueSelling)
			{
				this.AddToCartLinkButton.Visible = true;
				this.BuyNowLinkButton.Visible = true;
				this.SoldOutLabel.Visible = false;
			}
			else if (inventory.HasValue && inventory.Value >= quantity)
			{
				// There is enough stock for the default quantity. The validator's maximum becomes
				// the stock, so with stock 4 an entered quantity of 5 fails.
				this.AddToCartLinkButton.Visible = true;
				this.BuyNowLinkButton.Visible = true;
				this.SoldOutLabel.Visible = false;
				this.QuantityRangeValidator.MaximumValue = inventory.Value.ToString();
			}
			else
			{
				// Stock is below the default quantity, for example 1 left with a default of 2, so
				// Sold Out shows in place of the buttons.
				this.AddToCartLinkButton.Visible = false;
				this.BuyNowLinkButton.Visible = false;
				this.SoldOutLabel.Visible = true;
			}

			// Look through requires products and validate they have the inventory
			foreach (ProductVariant requiredVariant in requiredProductVariants)
			{
				// quantity is reused for each required variant's default quantity. Variants
				// without tracked inventory never block. The first variant short of stock hides
				// the buttons, makes the validator accept only its minimum, and ends the loop.
				quantity = requiredVariant.DefaultQuantity;
				if (requiredVariant.Inventory.HasValue) 
				{
					if (requiredVariant.Inventory.Value < quantity)
					{
						this.AddToCartLinkButton.Visible = false;
						this.BuyNowLinkButton.Visible = false;
						this.SoldOutLabel.Visible = true;
						this.QuantityRangeValidator.MaximumValue = this.QuantityRangeValidator.MinimumValue;
						break;
					
					}
				}
			}

			// Check the product's allow internet order flag
			if (!product.AllowInternetOrder)
			{
				// Applies even when stock would allow ordering, and overrides the earlier button
				// visibility.
				this.QuantityPanel.Visible = false;
				this.AddToCartLinkButton.Visible = false;
				this.BuyNowLinkButton.Visible = false;
			}

			// if quantity is not visible (probably set by the control method) and this is a addon product dynamic form, don't show "update" (only has the purpose to update the quantity)
			if (!this.QuantityDnnNumericTextBox.Visible && new Code(productVariant.DynamicFormCode).Type == CodeType.Addon)
			{
				this.UpdateLinkButton.Visible = false;
			}

			//rewards points
			SetRewardPointsInformation();


			//Wish List 
			this.AddToWishListLinkButton.Visible = manageWishListTabID > 0;

			// We setup the link button part and the dropdown part

			this.AddToWishListLinkButton.Text = DotNetNuke.Services.Localization.Localization.GetString("AddToList.Text", this.LocalResourceFile);
			// Signed-in users with a wish-list tab get targets for their own lists. Otherwise the
			// button posts a URL without a list id.
			if (manageWishListTabID > 0 && Request.IsAuthenticated)
			{
				int i = 0;
				//clear old items
				this.AddToWishListDnnContextMenu.Items.Clear();
				// Sorted by name, so the alphabetically first list becomes the button's target and
				// the rest go into the context menu.
				var userWishLists = new WishListController().GetWishListsByUser(UserId).OrderBy(w => w.Name).ToList();

				// Used as is when the user has no lists. In the browser it reads the quantity box,
				// substitutes the value for the QUANTITY placeholder in the URL and navigates.
				// Returning false cancels the link button's postback.
				AddToWishListLinkButton.OnClientClick = "var quantity=$('#" + this.QuantityDnnNumericTextBox.ClientID + "').val();window.location.href='" + DotNetNuke.Common.Globals.NavigateURL("", new string[] { 
							Global.QueryStringKeys.ProductID + "=" + 
							Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), (string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName)))),

							Global.QueryStringKeys.ProductVariantID + 
							"=" +
							Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())), 

							Global.QueryStringKeys.PageAction + "=" + (int)Global.QueryStringValues.AddToList,

							Global.QueryStringKeys.ProductVariantQuantity + "=QUANTITY"}) + "'.replace('QUANTITY', quantity);return false;";

				foreach (var wishList in userWishLists)
				{
					// The pre-increment makes the first pass count as 1.
					if ((++i) == 1)
					{
						// Add default link button suffix as first wish list in alphabetical order, default
						if (!string.IsNullOrEmpty(wishList.Name))
						{
							// Names longer than 10 characters are cut to 7 plus "...", so
							// "Christmas Gifts" shows as "Christm...".
							AddToWishListLinkButton.Text += " to " + ((wishList.Name.Length > 10) ? (wishList.Name.Substring(0, 7) + "...") : wishList.Name) + " list";
						}

						AddToWishListLinkButton.OnClientClick = "var quantity=$('#" + this.QuantityDnnNumericTextBox.ClientID + "').val();window.location.href='" + DotNetNuke.Common.Globals.NavigateURL("", new string[] { 
							Global.QueryStringKeys.ProductID + "=" + 
							Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), (string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName)))),

							Global.QueryStringKeys.ProductVariantID + 
							"=" +
							Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())), 

							Global.QueryStringKeys.PageAction + "=" + (int)Global.QueryStringValues.AddToList,
							Global.QueryStringKeys.WishListID + "=" + wishList.WishListID,
							Global.QueryStringKeys.ProductVariantQuantity + "=QUANTITY"}) + "'.replace('QUANTITY', quantity);return false;";
					}
					else
					{
						var wishListMenuItem = new RadMenuItem(DotNetNuke.Services.Localization.Localization.GetString("AddToText", this.LocalResourceFile) + " " + (wishList.Name.Length > 10 ? (wishList.Name.Substring(0, 7) + "...") : wishList.Name) + " list");
						// The script ends with void(0) so that the javascript: URL evaluates to
						// undefined and the page is not replaced by a result value.
						wishListMenuItem.NavigateUrl = "javascript:var quantity=$('#" + this.QuantityDnnNumericTextBox.ClientID + "').val();window.location.href='" + DotNetNuke.Common.Globals.NavigateURL("", new string[] { 
						Global.QueryStringKeys.ProductID + "=" + 
							Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), (string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName)))),

							Global.QueryStringKeys.ProductVariantID + 
							"=" +
							Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())), 

							Global.QueryStringKeys.PageAction + "=" + (int)Global.QueryStringValues.AddToList,
							Global.QueryStringKeys.WishListID + "=" + wishList.WishListID,
							Global.QueryStringKeys.ProductVariantQuantity + "=QUANTITY" }) + "'.replace('QUANTITY', quantity);void(0);";
						this.AddToWishListDnnContextMenu.Items.Add(wishListMenuItem);
					}
				}

				// The last menu item opens the wish-list tab with WishListID -1.
				this.AddToWishListDnnContextMenu.Items.Add(new RadMenuItem(DotNetNuke.Services.Localization.Localization.GetString("CreateNewList.Text", this.LocalResourceFile), DotNetNuke.Common.Globals.NavigateURL(manageWishListTabID, "", new string[] { Global.QueryStringKeys.WishListID + "=-1" })));


			}
			else
			{
				// Here either the user is anonymous or there is no wish-list tab. In the second
				// case the button was already hidden above, because the tab id is not positive.
				this.AddToWishListLinkButton.OnClientClick = "var quantity=$('#" + this.QuantityDnnNumericTextBox.ClientID + "').val();window.location.href='" + DotNetNuke.Common.Globals.NavigateURL("", new string[] { 
							Global.QueryStringKeys.ProductID + "=" + 
							Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), (string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName)))),

							Global.QueryStringKeys.ProductVariantID + 
							"=" +
							Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())), 

							Global.QueryStringKeys.PageAction + "=" + (int)Global.QueryStringValues.AddToList,

							Global.QueryStringKeys.ProductVariantQuantity + "=QUANTITY"}) + "'.replace('QUANTITY', quantity);return false;";

			}
			
			// Now globally flip on or off the view of the product detail items based on their configuration setting (global and then tile)
			
			this.InventoryPanel.Visible = this.InventoryPanel.Visible && product.ShowInventory && Configuration.ProductDetailInventoryShow;
			// Like the inventory line above, each control stays visible only if earlier logic left
			// it visible and both the product flag and the configuration flag allow it, so these
			// flags can hide a control but never reveal one. SalePricePanel has no flag of its own
			// and follows the price flags.
			this.SKUPanel.Visible = this.SKUPanel.Visible && product.ShowSKU && Configuration.ProductDetailSKUShow;
			this.MSRPPricePanel.Visible = this.MSRPPricePanel.Visible && product.ShowMSRP && Configuration.ProductDetailMSRPShow;
			this.PricePanel.Visible = this.PricePanel.Visible && product.ShowPrice && Configuration.ProductDetailPriceShow;
			this.SalePricePanel.Visible = this.SalePricePanel.Visible && product.ShowPrice && Configuration.ProductDetailPriceShow;
			this.SavingsPanel.Visible = this.SavingsPanel.Visible && product.ShowSavings && Configuration.ProductDetailSavingsShow;
			this.RewardsPointRewardPanel.Visible = this.RewardsPointRewardPanel.Visible && product.ShowRewardPoints && Configuration.ProductDetailRewardPointsShow;
			this.QuantityPanel.Visible = this.QuantityPanel.Visible && product.ShowQuantity && Configuration.ProductDetailQuantityShow;
			this.AddToCartLinkButton.Visible = this.AddToCartLinkButton.Visible && product.ShowAddToCart && Configuration.ProductDetailAddToCartShow;
			this.BuyNowLinkButton.Visible = this.BuyNowLinkButton.Visible && product.ShowBuyNow && Configuration.ProductDetailBuyNowShow;
			this.AddToWishListLinkButton.Visible = this.AddToWishListLinkButton.Visible && product.ShowAddToWishList && Configuration.ProductDetailAddToWishListShow;
			this.UpdateLinkButton.Visible = this.UpdateLinkButton.Visible && product.ShowUpdate && Configuration.ProductDetailUpdateShow;
			this.SocialSharePanel.Visible = this.SocialSharePanel.Visible && product.ShowSocialShare && Configuration.ProductDetailSocialShareShow;


		}
	}
}
