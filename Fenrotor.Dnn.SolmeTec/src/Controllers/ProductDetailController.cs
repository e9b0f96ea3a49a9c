/*
 * Builds the view model for a store product detail page, and separately turns recently changed
 * published products into search documents for DNN's index. GetViewModel first fills portal-wide
 * parts of the model: the cart, checkout, login, continue-shopping, wish list and comparison
 * links. If a product and at least one variant are given, it then prices every variant together
 * with its parts, estimates tax and reward points according to the portal configuration, and maps
 * galleries, attributes, components, required products and booking exclusions. It finally builds
 * the variant group drop-downs, linking each option to the variant it leads to. The caller's
 * quantity, booking dates and part choices are applied only to the variant equal to
 * productVariant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn.SolmeTec.Models;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Controllers
{
	/// <summary>
	/// Deriving from DNN's ModuleSearchBase lets the platform request search documents through the
	/// GetModifiedSearchDocuments override at the end of the class.
	/// </summary>
	public class ProductDetailController : DotNetNuke.Entities.Modules.ModuleSearchBase
	{
		/// <summary>
		/// The model returned is never null. Only the portal-wide fields are filled when product is
		/// null or variants is empty. The productVariant argument is matched against the entries of
		/// variants with ==, so it must be one of them to receive the quantity, booking dates and
		/// part selections.
		/// </summary>
		public ProductDetailViewModel GetViewModel(DotNetNuke.Entities.Portals.PortalSettings portal, DotNetNuke.Entities.Users.UserInfo user, string userHostAddress, Product product, List<ProductVariant> variants, ProductVariant productVariant, int? quantity, DateTime? bookingStartDate, DateTime? bookingStopDate, List<ProductPartModel> selectedProductPartModels, System.Xml.Linq.XElement dynamicFormResult)
		{
			var model = new ProductDetailViewModel();

			// The per-portal configuration read here controls navigation targets, the price
			// display mode, reward points and every Show flag set further down.
			var configuration = new ConfigurationController().GetCachedConfigurationByPortal(portal.PortalId);
			model.PortalID = portal.PortalId;
			model.User = new UserModel().MapUser(user, true);
			// The currency is chosen by the name of the current thread's culture, so the same
			// portal can render different currencies per request culture.
			model.Currency = new CurrencyModel().MapCurrency(CurrencyController.Instance.GetCachedCurrency(System.Threading.Thread.CurrentThread.CurrentCulture.Name, portal.PortalId, true));
			model.Cart = new CartModel().MapCartModel(Global.GetLocalizedDefaultModuleTabID(portal.PortalId, Global.ModuleDefinitionNames.Cart, true));
			model.Checkout = new CheckoutModel().MapCheckoutModel(Global.GetLocalizedDefaultModuleTabID(portal.PortalId, Global.ModuleDefinitionNames.Checkout, true));
			model.Login = new LoginModel();
			// An empty setting falls back to DNN's standard login URL. Any other value must be a
			// numeric tab ID, because Int32.Parse throws on anything else; the tab is localized
			// for the portal before a URL is built.
			if (string.IsNullOrEmpty(configuration.GeneralNavigationLoginUrl))
			{
				model.Login.TabUrl = DotNetNuke.Common.Globals.LoginURL("", false);
			}
			else
			{
				model.Login.TabUrl = DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(Int32.Parse(configuration.GeneralNavigationLoginUrl), portal.PortalId), null);
			}
			model.ManageWishList = new ManageWishListModel().MapManageWishListModel(Global.GetLocalizedDefaultModuleTabID(portal.PortalId, Global.ModuleDefinitionNames.ManageWishList, false));
			model.ProductComparison = new ProductComparisonModel().MapProductComparisonModel(Global.GetLocalizedDefaultModuleTabID(portal.PortalId, Global.ModuleDefinitionNames.ProductComparison, false));

			// The "1" case is tested first, so "1" means the last product list page stored in
			// session. If the session value is empty, "1" falls through, matches the digits
			// pattern and is treated as tab ID 1. A value such as "57" maps to localized tab 57.
			// An empty or non-numeric value uses the portal's default product list tab.
			if (configuration.ProductDetailContinueShoppingNavigateUrl == "1" && !string.IsNullOrEmpty((string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductListPage)))
			{
				model.Shopping.TabUrl = (string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductListPage);
			}
			else if (!string.IsNullOrEmpty(configuration.ProductDetailContinueShoppingNavigateUrl) && System.Text.RegularExpressions.Regex.Match(configuration.ProductDetailContinueShoppingNavigateUrl, @"^\d+$").Success)
			{
				model.Shopping = new ShoppingModel().MapShoppingModel(Util.GetLocalizedTabID(Int32.Parse(configuration.ProductDetailContinueShoppingNavigateUrl), portal.PortalId));
			}
			else
			{
				model.Shopping = new ShoppingModel().MapShoppingModel(Global.GetLocalizedDefaultModuleTabID(portal.PortalId, Global.ModuleDefinitionNames.ProductList, true));
			}

			var productController = new ProductController();
			var galleryController = new GalleryController();
			var categoryController = new CategoryController();
			var productCategoryController = new ProductCategoryController();
			var salesPromotionController = new SalesPromotionController();
			var productAttributeController = new ProductAttributeController();
			var productAttributeDefinitionController = new ProductAttributeDefinitionSelectionController();
			var productVariantController = new ProductVariantController();
			var productComponentController = new ProductComponentController();
			var productPartController = new ProductPartController();
			var rewardsPointController = new RewardsPointController();
			var taxClassController = new TaxClassController();
			var wishListController = new WishListController();
			
			// The user's wish lists are added in name order, so the model's list is alphabetical
			// regardless of how they are stored.
			var wishlists = wishListController.GetWishListsByUser(user.UserID);
			foreach (var wishlist in wishlists.OrderBy(wl => wl.Name))
			{
				model.WishLists.Add(new WishListModel().MapWishList(wishlist));
			}

			List<Gallery> galleries = null;
			// When host caching is not switched off, the cached gallery list is used; otherwise
			// the galleries are read afresh. The same choice is repeated below for components,
			// parts and required products.
			if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
			{
				galleries = galleryController.GetCachedGalleries(portal.PortalId).ToList();
			}
			else
			{
				galleries = galleryController.GetGalleries(portal.PortalId).ToList();
			}
			// Both lookups group the portal's galleries once, so each product or variant can fetch
			// its own galleries by key. Indexing a lookup with a missing key yields an empty
			// sequence, so items without galleries simply map none.
			var galleriesByProduct = galleries.ToLookup(g => g.ProductID);
			var galleriesByProductVariant = galleries.ToLookup(g => g.ProductVariantID);
			
			string defaultCountryCode = Global.GetDefaultCountry(portal.PortalId).IsoAlpha2Code; //use the default country code for estimation of tax
			
			if (product != null && variants.Count > 0)
			{
				// This detail tab ID is reused for every product, variant, part and required
				// product link built in this block.
				var productDetailTab = Global.GetLocalizedDefaultModuleTabID(portal.PortalId, Global.ModuleDefinitionNames.ProductDetail, true);

				model.Product = new ProductModel().MapProduct(product, configuration, portal.PortalId).MapGalleries(galleriesByProduct[product.ProductID]).MapProductDetail(productDetailTab, product);
				if (product.Seller != null)
				{
					model.Product.Seller = new SellerModel().MapSeller(product.Seller);
				}
				// Both flags get the same value: reviews must be switched on for the portal and
				// allowed on the product.
				model.Product.ShowProductReviews = configuration.ProductReviewsActive && product.AllowProductReview;
				model.Product.AllowProductReview = configuration.ProductReviewsActive && product.AllowProductReview;
				// The average rating is rounded to two decimals, for example 4.3333 becomes 4.33.
				model.Product.AverageOverallRating = System.Math.Round(new ProductReviewController().GetProductAverageOverallRating(product.ProductID), 2);

				// Product-level attributes are mapped here; the same mapping is repeated per
				// variant further down.
				foreach (var productAttributeView in productAttributeController.GetCachedProductAttributeViewsByProduct(product.PortalID, product.ProductID))
				{
					var productAttributeModel = new ProductAttributeModel();
					productAttributeModel.MapProductAttribute(productAttributeView.ProductAttribute);
					productAttributeModel.ProductAttributeDefinition = new ProductAttributeDefinitionModel().MapProductAttributeDefinition(productAttributeView.ProductAttributeDefinition);
					if (productAttributeView.ProductAttributeDefinition.ProductAttributeGroup != null)
					{
						productAttributeModel.ProductAttributeDefinition.MapProductAttributeGroup(productAttributeView.ProductAttributeDefinition.ProductAttributeGroup);
					}

					// For attribute type 5, SelectionValue holds selection IDs separated by '|'.
					// For example "4|9|" splits into "4", "9" and "". The empty token is skipped,
					// and 4 and 9 are each looked up among the definition's selections. An ID not
					// found there is silently dropped, and a non-numeric token makes Int32.Parse
					// throw.
					if (productAttributeView.ProductAttributeDefinition.ProductAttributeType == 5 && !string.IsNullOrEmpty(productAttributeView.ProductAttribute.SelectionValue))
					{
						string[] tokens = productAttributeView.ProductAttribute.SelectionValue.Split('|');
						for (int i = 0; i < tokens.Length; i++)
						{
							var token = tokens[i];
							if (token != "")
							{
								var selection = productAttributeView.ProductAttributeDefinitionSelections.Where(p => p.ProductAttributeDefinitionSelectionID == Int32.Parse(token)).FirstOrDefault();
								if (selection != null)
								{
									productAttributeModel.SelectionValue.Add(new ProductAttributeDefinitionSelectionModel().MapProductAttributionDefinitionSelection(selection));
								}
							}
						}
					}

					model.Product.ProductAttributes.Add(productAttributeModel);
				}

				// Components are limited to the given variants and keyed by variant ID, so each
				// variant below reads only its own components.
				ILookup<int, ProductComponent> productComponentsLookup;
				if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
				{
					productComponentsLookup = productComponentController.GetCachedActiveProductComponents(product.PortalID).Where(pc => variants.Select(pv => pv.ProductVariantID).Contains(pc.ProductVariantID)).ToLookup(pc => pc.ProductVariantID);
				}
				else
				{
					productComponentsLookup = productComponentController.GetActiveProductComponents(product.PortalID).Where(pc => variants.Select(pv => pv.ProductVariantID).Contains(pc.ProductVariantID)).ToLookup(pc => pc.ProductVariantID);
				}

				ILookup<int, ProductPart> productPartLookup;
				if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
				{
					// Parts are keyed by component ID across the whole portal, not only for these
					// variants. The part objects taken from this lookup are the ones adjusted and
					// later mapped into the component models.
					productPartLookup = productPartController.GetCachedActiveProductParts(product.PortalID).ToLookup(pp => pp.ProductComponentID);
				}
				else
				{
					productPartLookup = productPartController.GetActiveProductParts(product.PortalID).ToLookup(pp => pp.ProductComponentID);
				}

				ILookup<int, RequiredProduct> requiredProductLookup;
				if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
				{
					requiredProductLookup = new RequiredProductController().GetCachedActiveRequiredProducts(product.PortalID).Where(rp => variants.Select(pv => pv.ProductVariantID).Contains(rp.ProductVariantID)).ToLookup(rp => rp.ProductVariantID);
				}
				else
				{
					requiredProductLookup = new RequiredProductController().GetActiveRequiredProducts(product.PortalID).ToLookup(rp => rp.ProductVariantID);
				}

				// Each variant is priced and mapped separately, but all of them share the lookups
				// built above.
				foreach(var variant in variants)
				{
					var productComponents = productComponentsLookup[variant.ProductVariantID].ToList();

					var productParts = new List<ProductPart>();
					// Every part of a cumulative component is included as stored; the user's
					// selections below apply only to parts of non-cumulative components.
					productComponents.Where(pc => pc.ComponentType == Global.ProductComponentTypes.Cumulative).ToList().ForEach(pc => productParts.AddRange(productPartLookup[pc.ProductComponentID]));
					foreach (var productComponent in productComponents.Where(pc => pc.ComponentType != Global.ProductComponentTypes.Cumulative))
					{
						foreach (var productPart in productPartLookup[productComponent.ProductComponentID])
						{
							productParts.Add(productPart);

							// Only for the selected variant, a matching posted part overrides the
							// stored values. Selected is left unchanged when the component type is
							// 2, but a posted quantity is still applied.
							if (variant == productVariant)
							{
								var selectedProductPartModel = selectedProductPartModels.Where(sppm => sppm.ProductPartID == productPart.ProductPartID).FirstOrDefault();
								if (selectedProductPartModel != null)
								{
									if (productComponent.ComponentType != 2)
									{
										productPart.Selected = selectedProductPartModel.Selected;
									}
									if (selectedProductPartModel.Quantity.HasValue)
									{
										productPart.Quantity = selectedProductPartModel.Quantity.Value;
									}
								}
							}
						}
					}

					// Variants other than the selected one are priced at their DefaultQuantity
					// with no booking dates.
					var quan = variant.DefaultQuantity;
					System.DateTime? mi = null;
					System.DateTime? od = null;

					if (variant == productVariant)
					{
						if (quantity.HasValue)
						{
							quan = quantity.Value;
						}
						mi = bookingStartDate;
						od = bookingStopDate;
					}

					// The call's result is not assigned, so the later steps rely on what it leaves
					// on the variant. Each part is then priced at its quantity, truncated by the
					// int cast, times the variant's DefaultQuantity rather than quan. For example,
					// a part quantity of 2 with a default of 3 gives 6.
					CartController.Instance.CalculateProduct(variant, null, quan, mi, od, dynamicFormResult, user, userHostAddress, portal.PortalId);

					//Calculate for parts first and get adjustments
					productParts.ForEach(productPart => CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, (int)productPart.Quantity * variant.DefaultQuantity, null, null, null, user, userHostAddress, portal.PortalId));
					// When displayed amounts include tax, tax is estimated for the portal's
					// default country, for the variant and for each of its parts.
					if (configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
					{
						taxClassController.EstimateProductTax(product, variant, null, null, null, portal.PortalId, defaultCountryCode, user);
						productParts.ForEach
						(
							delegate(ProductPart pp)
							{
								taxClassController.EstimateProductTax(pp.ProductVariant.Product, pp.ProductVariant, null, null, null, portal.PortalId, defaultCountryCode, user);
							}
						);
					}
					// Points are calculated only when reward points, order rewards and the
					// variant's CombinedAllowRewardsPoint flag are all true; the parts are then
					// handled the same way.
					if (configuration.RewardsPointActive && configuration.RewardsPointRewardOrderActive && variant.CombinedAllowRewardsPoint)
					{
						rewardsPointController.CalculatePointEarnings(variant, portal.PortalId);
						productParts.ForEach
						(
							delegate(ProductPart pp)
							{
								rewardsPointController.CalculatePointEarnings(pp.ProductVariant, portal.PortalId);
							}
						);
					}

					// Only parts that are selected and have a positive quantity are combined into
					// the variant. For example, a selected part with quantity 0 is left out.
					variant.Combine(productParts.Where(pp => pp.Selected && pp.Quantity > 0).ToList());

					// Mapping happens after Combine, so the variant model is built from the
					// variant as Combine left it.
					var productVariantModel = new ProductVariantModel().MapProductVariant(portal.PortalId, configuration, variant).MapGalleries(galleriesByProductVariant[variant.ProductVariantID]).MapProductDetail(productDetailTab, product, variant);
					// Every variant model points to the same product model object rather than a
					// copy.
					productVariantModel.Product = model.Product;
					//populate blackout days for product variant
					if (productVariantModel.InventoryUnitType != InventoryUnitType.Unlimited)
					{
						// Without a MinBookingDate the window starts now in UTC, and without a
						// MaxBookingDate it ends two years after its start.
						var checkInDate = variant.MinBookingDate ?? DateTime.UtcNow;
						var checkOutDate = variant.MaxBookingDate ?? checkInDate.AddYears(2);
						productVariantModel.ExcludeBookingDates = productVariantController.GetBookingExclusionDates(variant, checkInDate, checkOutDate);
						productVariantModel.ExcludeBookingDates.AddRange(productVariantController.GetBookingUnavailableDates(variant, checkInDate, checkOutDate));
						if (variant.InventoryUnitType == 4) //only Sundays can be chosen
						{
							// The loop steps one day at a time and includes both ends of the
							// window. Every day that is not a Sunday is added, so a 14-day window
							// leaves only its two Sundays selectable.
							for (var date = checkInDate; date <= checkOutDate; date = date.AddDays(1))
							{
								if (date.DayOfWeek != DayOfWeek.Sunday)
								{
									productVariantModel.ExcludeBookingDates.Add(date);
								}
							}
						}
						else if (variant.InventoryUnitType == 3) //only the 1st day of a month can be chosen
						{
							// As an example, a window that starts mid-month and spans two months
							// leaves only the two first-of-month days selectable.
							for (var date = checkInDate; date <= checkOutDate; date = date.AddDays(1))
							{
								if (date.Day != 1)
								{
									productVariantModel.ExcludeBookingDates.Add(date);
								}
							}
						}
						else if (variant.InventoryUnitType == 2) //only the 1st day of a year can be chosen
						{
							// Every day except the first of January is excluded, so the default
							// two-year window leaves at most two selectable days.
							for (var date = checkInDate; date <= checkOutDate; date = date.AddDays(1))
							{
								if (!(date.Month == 1 && date.Day == 1))
								{
									productVariantModel.ExcludeBookingDates.Add(date);
								}
							}
						}
					}
					//populate distributor for product variant if there is one
					if (variant.Distributor != null)
					{
						productVariantModel.Distributor = new DistributorModel().MapDistributor(variant.Distributor, configuration, portal.PortalId);
					}
					//populate manufacturer for product variant if there is one
					if (variant.Manufacturer != null)
					{
						productVariantModel.Manufacturer = new ManufacturerModel().MapManufacturer(variant.Manufacturer, configuration, portal.PortalId);
					}
					//build product components
					productVariantModel.MapProductComponents(productComponents);
					foreach (var productComponentModel in productVariantModel.ProductComponents)
					{
						foreach (var productPart in productPartLookup[productComponentModel.ProductComponentID])
						{
							var productPartModel = new ProductPartModel();
							productPartModel.MapProductPart(productPart).MapProductVariant(portal.PortalId, configuration, productPart.ProductVariant);
							// A part's variant model is given its galleries and detail link, and
							// its product is mapped onto it. The next line then gives that product
							// its own galleries and detail link.
							productPartModel.ProductVariant.MapGalleries(galleriesByProductVariant[productPart.ProductVariantID]).MapProductDetail(productDetailTab, productPart.ProductVariant.Product, productPart.ProductVariant).MapProduct(productPart.ProductVariant.Product, configuration, portal.PortalId);
							productPartModel.ProductVariant.Product.MapGalleries(galleriesByProduct[productPart.ProductVariant.ProductID]).MapProductDetail(productDetailTab, productPart.ProductVariant.Product);

							productComponentModel.ProductParts.Add(productPartModel);
						}
					}
					//handle hide if out of stock
					if (productVariantModel.CombinedInventory.HasValue && productVariantModel.CombinedInventory < productVariantModel.DefaultQuantity && productVariantModel.InventoryEmptyBehavior == ProductInventoryEmptyBehaviorType.Hidden)
					{
						// As an example, a variant with CombinedInventory 1, DefaultQuantity 2 and
						// the Hidden behavior is skipped. It is then neither added to
						// ProductVariants nor assigned to model.ProductVariant.
						continue;
					}
					// load comparison lists and then set if the product is compared
					var comparelist = (List<int>)SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + portal.PortalId);
					productVariantModel.IsCompared = comparelist != null && comparelist.Contains(variant.ProductVariantID);

					// Variant-level attributes use the same pipe-separated selection handling as
					// the product-level attributes above.
					foreach (var productAttributeView in productAttributeController.GetCachedProductAttributeViewsByProductVariant(variant.PortalID, variant.ProductVariantID))
					{
						var productAttributeModel = new ProductAttributeModel();
						productAttributeModel.MapProductAttribute(productAttributeView.ProductAttribute);
						productAttributeModel.ProductAttributeDefinition = new ProductAttributeDefinitionModel().MapProductAttributeDefinition(productAttributeView.ProductAttributeDefinition);
						if (productAttributeView.ProductAttributeDefinition.ProductAttributeGroup != null)
						{
							productAttributeModel.ProductAttributeDefinition.MapProductAttributeGroup(productAttributeView.ProductAttributeDefinition.ProductAttributeGroup);
						}

						if (productAttributeView.ProductAttributeDefinition.ProductAttributeType == 5 && !string.IsNullOrEmpty(productAttributeView.ProductAttribute.SelectionValue))
						{
							string[] tokens = productAttributeView.ProductAttribute.SelectionValue.Split('|');
							for (int i = 0; i < tokens.Length; i++)
							{
								var token = tokens[i];
								if (token != "")
								{
									var selection = productAttributeView.ProductAttributeDefinitionSelections.Where(p => p.ProductAttributeDefinitionSelectionID == Int32.Parse(token)).FirstOrDefault();
									if (selection != null)
									{
										productAttributeModel.SelectionValue.Add(new ProductAttributeDefinitionSelectionModel().MapProductAttributionDefinitionSelection(selection));
									}
								}
							}
						}

						productVariantModel.ProductAttributes.Add(productAttributeModel);
					}

					// Only published required products are shown. Each one's variant is loaded by
					// ID on its own, outside the lookups built above.
					foreach( var requiredProduct in requiredProductLookup[variant.ProductVariantID].Where(rp => rp.Published))
					{
						var requiredProductVariant = productVariantController.GetProductVariant(requiredProduct.RequiredProductVariantID);

						var requiredProductModel = new RequiredProductModel();
						requiredProductModel.Published = true;

						// A required product is priced at its own DefaultQuantity, with no part,
						// booking dates or form data, and gets the same tax estimate rule as the
						// main variant.
						CartController.Instance.CalculateProduct(requiredProductVariant, null, requiredProductVariant.DefaultQuantity, null, null, null, user, userHostAddress, portal.PortalId);
						if (configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
						{
							taxClassController.EstimateProductTax(requiredProductVariant.Product, requiredProductVariant, null, null, null, portal.PortalId, defaultCountryCode, user);
						}
						
						requiredProductModel.ProductVariant = new ProductVariantModel().MapProductVariant(portal.PortalId, configuration, requiredProductVariant).MapGalleries(galleriesByProductVariant[requiredProductVariant.ProductVariantID]).MapProductDetail(productDetailTab, requiredProductVariant.Product, requiredProductVariant);
						// The mapped product, with its own galleries and detail link, replaces the
						// Product on the required variant's model.
						requiredProductModel.ProductVariant.Product = new ProductModel().MapProduct(requiredProductVariant.Product, configuration, portal.PortalId).MapGalleries(galleriesByProduct[requiredProductVariant.Product.ProductID]).MapProductDetail(productDetailTab, requiredProductVariant.Product);

						productVariantModel.RequiredProducts.Add(requiredProductModel);
					}

					model.Product.ProductVariants.Add(productVariantModel);
					// The selected variant's model is also exposed on its own, so the view can
					// show it apart from the full list.
					if (variant == productVariant)
					{
						model.ProductVariant = productVariantModel;
					}
				}

				var productVariantOptionViews =  new ProductVariantOptionController().GetProductVariantOptionViewsByProduct(product.ProductID).ToList();
				// The distinct groups across all option rows set the count each variant must
				// match. For example, with Color and Size groups the count is 2.
				int numberOfProductVariantGroups = productVariantOptionViews.Select(apvov => apvov.ProductVariantGroup).Distinct().Count();

				//drop the options of variants that are not associated with every group
				foreach (var pv in variants)
				{
					// A variant whose number of option rows differs from the group count loses all
					// its rows. For example, a variant with only a Color row has 1 row instead of
					// 2, so it is removed.
					if (productVariantOptionViews.Where(apvov => apvov.ProductVariantOption.ProductVariantID == pv.ProductVariantID).Count() != numberOfProductVariantGroups)
					{
						productVariantOptionViews = productVariantOptionViews.Where(apvov => apvov.ProductVariantOption.ProductVariantID != pv.ProductVariantID).ToList();
					}
				}

				//options of the selected variant
				var productVariantOptionViewsOfSelectedProductVariant = productVariantOptionViews.Where(apvov => apvov.ProductVariantOption.ProductVariantID == productVariant.ProductVariantID).ToList();

				// If any variant has no option rows left after pruning, no drop-down groups are
				// built for the product.
				model.Product.HasVariantGroupAssociation = true;
				foreach (var pv in variants)
				{
					if (!productVariantOptionViews.Exists(apvov => apvov.ProductVariantOption.ProductVariantID == pv.ProductVariantID))
					{
						model.Product.HasVariantGroupAssociation = false;
						break;
					}
				}

				//now generate the product variant groups for the drop down views.
				if (model.Product.HasVariantGroupAssociation)
				{
					// Groups are ordered by DisplayOrder, with ties broken by the localized name;
					// options within each group are ordered the same way.
					foreach (var pvg in productVariantOptionViews.Select(apvov => apvov.ProductVariantGroup).Distinct().OrderBy(pvg => pvg.DisplayOrder).ThenBy(pvg => ContentLocale.GetValue(pvg.Name)))
					{
						var productVariantGroup = new ProductVariantGroupModel().MapProductVariantGroup(pvg);

						foreach (var pvgo in productVariantOptionViews.Where(apvov => apvov.ProductVariantGroup.ProductVariantGroupID == pvg.ProductVariantGroupID).Select(apvov => apvov.ProductVariantGroupOption).Distinct().OrderBy(pvgo => pvgo.DisplayOrder).ThenBy(pvgo => ContentLocale.GetValue(pvgo.Name)))
						{
							var productVariantGroupOption = new ProductVariantGroupOptionModel().MapProductVariantGroupOption(pvgo, portal.PortalId);
							productVariantGroup.ProductVariantGroupOptions.Add(productVariantGroupOption);

							// An option is marked selected when the selected variant has an option
							// row for it.
							if (productVariantOptionViewsOfSelectedProductVariant.Exists(spvov => spvov.ProductVariantGroupOption.ProductVariantGroupOptionID == pvgo.ProductVariantGroupOptionID))
							{
								productVariantGroupOption.Selected = true;
							}
							else
							{
								productVariantGroupOption.Selected = false;
							}

							//create a dictionary object of what this product variant attribute group looks like
							Dictionary<int, int> targetVariantGroupAssociations = new Dictionary<int, int>();
							// The map starts as the selected variant's group-to-option choices.
							// The unnumbered line after the loop then swaps in this option for its
							// own group.
							foreach (var spvov in productVariantOptionViewsOfSelectedProductVariant)
							{
								targetVariantGroupAssociations.Add(spvov.ProductVariantGroupOption.ProductVariantGroupID, spvov.ProductVariantGroupOption.ProductVariantGroupOptionID);
							}

							//set the value of the option in the dictionary object
							targetVariantGroupAssociations[pvg.ProductVariantGroupID] = pvgo.ProductVariantGroupOptionID;

							// For example, if the selected variant is Color Red with Size M, the
							// Blue option builds the target Color Blue with Size M. The loop below
							// then looks for a variant with exactly that combination.
							ProductVariant targetProductVariant = null;

							//check to see what product variant matches the target dictionary object
							foreach (var variant in variants)
							{
								Dictionary<int, int> variantGroupAssociations = productVariantOptionViews.Where(apvov => apvov.ProductVariantOption.ProductVariantID == variant.ProductVariantID).Select(spvov => new { spvov.ProductVariantGroupOption.ProductVariantGroupID, spvov.ProductVariantGroupOption.ProductVariantGroupOptionID }).ToDictionary(kvp => kvp.ProductVariantGroupID, kvp => kvp.ProductVariantGroupOptionID);
								// Two maps match only when their counts are equal and neither has
								// a group-to-option pair the other lacks, so extra or differing
								// groups rule a variant out.
								if (targetVariantGroupAssociations.Count == variantGroupAssociations.Count && !targetVariantGroupAssociations.Except(variantGroupAssociations).Any() && !variantGroupAssociations.Except(targetVariantGroupAssociations).Any())
								{
									//when all options match in the product variant, we've found a matching product variant
									targetProductVariant = variant;
									break;
								}
							}

							//this product variant option association does not exist in the system
							if (targetProductVariant == null)
							{
								//load the first product variant from this options productvariantoption association
								var targetProductVariantID = productVariantOptionViews.Where(apvov => apvov.ProductVariantGroupOption.ProductVariantGroupOptionID == pvgo.ProductVariantGroupOptionID).Select(apvov => apvov.ProductVariantOption.ProductVariantID).First();
								// First() cannot fail, because pvgo was taken from these same
								// rows. The fallback is the first variant that carries this
								// option; if that variant is not in variants, the first variant of
								// the set is used instead.
								targetProductVariant = variants.Where(pv => pv.ProductVariantID == targetProductVariantID).FirstOrDefault();
								//if that product variant doesn't exist in our returned set for some reason, we'll just populate the first variant in the set
								if (targetProductVariant == null)
								{
									//set the target variant to the first item in the returned variant set.
									targetProductVariant = variants.FirstOrDefault();
								}
							}

							// Option links are built on the tab currently being viewed, not on
							// productDetailTab, pointing at the matching or fallback variant.
							productVariantGroupOption.ProductDetail = new ProductDetailModel().MapProductDetail(portal.ActiveTab.TabID, product, targetProductVariant);
						}
						model.Product.ProductVariantGroups.Add(productVariantGroup);
					}
				}

				// Each Show flag stays true only if the mapped product allows it and the portal
				// configuration enables it for the detail page.
				model.Product.ShowAddToCart = model.Product.ShowAddToCart && configuration.ProductDetailAddToCartShow;
				model.Product.ShowBuyNow = model.Product.ShowBuyNow && configuration.ProductDetailBuyNowShow;
				model.Product.ShowInventory = model.Product.ShowInventory && configuration.ProductDetailInventoryShow;
				model.Product.ShowMSRP = model.Product.ShowMSRP && configuration.ProductDetailMSRPShow;
				model.Product.ShowSKU = model.Product.ShowSKU && configuration.ProductDetailSKUShow;
				model.Product.ShowPrice = model.Product.ShowPrice && configuration.ProductDetailPriceShow;
				model.Product.ShowQuantity = model.Product.ShowQuantity && configuration.ProductDetailQuantityShow;
				model.Product.ShowRewardPoints = model.Product.ShowRewardPoints && configuration.ProductDetailRewardPointsShow;
				model.Product.ShowUpdate = model.Product.ShowUpdate && configuration.ProductDetailUpdateShow;
				
				// Wish list and social share buttons need both the product flag and the
				// configuration flag, while continue shopping and view cart depend only on the
				// configuration.
				model.ShowAddToWishList = product.ShowAddToWishList && configuration.ProductDetailAddToWishListShow;
				model.ShowContinueShopping = configuration.ProductDetailContinueShoppingShow;
				model.ShowViewCart = configuration.ProductDetailViewCartShow;
				model.ShowSocialShare = product.ShowSocialShare && configuration.ProductDetailSocialShareShow;

			}

			// Without a product or variants, the model still carries the user, currency and
			// navigation data set above.
			return model;
		}

		/// <summary>
		/// The product detail module's documents for DNN's search index: one a published product
		/// changed since the last crawl, keyed by its ProductID, which the product search reads back.
		/// </summary>
		public override IList<DotNetNuke.Services.Search.Entities.SearchDocument> GetModifiedSearchDocuments(DotNetNuke.Entities.Modules.ModuleInfo moduleInfo, DateTime beginDateUtc)
		{
			// All active published products of the portal are loaded, and only those whose
			// UpdateDate in UTC is at or after beginDateUtc are kept. The unique key joins the
			// ProductID query string key with the ID, and the same ID is stored as a numeric key.
			// A null Summary adds nothing to the Body beyond the name and a space.
			return new ProductController().GetActivePublishedProducts(moduleInfo.PortalID).ToList()
				.Where(p => p.UpdateDate.ToUniversalTime() >= beginDateUtc)
				.Select(p => new DotNetNuke.Services.Search.Entities.SearchDocument
				{
					UniqueKey = Global.QueryStringKeys.ProductID + p.ProductID,
					PortalId = moduleInfo.PortalID,
					TabId = moduleInfo.TabID,
					ModuleId = moduleInfo.ModuleID,
					ModuleDefId = moduleInfo.ModuleDefID,
					Title = p.Name.GetValue(),
					Body = p.Name.GetValue() + " " + (p.Summary == null ? "" : p.Summary.GetValue()),
					ModifiedTimeUtc = p.UpdateDate.ToUniversalTime(),
					NumericKeys = new Dictionary<string, int> { { Global.QueryStringKeys.ProductID, p.ProductID } }
				}).ToList();
		}
	}
}
