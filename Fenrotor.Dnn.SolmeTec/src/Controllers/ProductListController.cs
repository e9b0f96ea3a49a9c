/*
 * Builds the list of product view models for a catalog list page. It first picks the source
 * products by search query, category, manufacturer or distributor, in that order of precedence,
 * and falls back to the uncategorised call when none is given. It then loads galleries, sellers,
 * ratings, variants, components, parts and attribute selections once into lookups keyed by ID.
 * Each purchasable product and each of its purchasable variants is mapped into models, priced
 * through CartController with its parts, and given attributes. The result is sorted by the
 * requested order and flagged by the optional filter model, not shrunk by it. Each load chooses
 * its cached or uncached call from Host.PerformanceSetting.
 */
namespace Fenrotor.Dnn.SolmeTec.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Xml.Linq;
    using Business.Fenrotor.SolmeTec;
    using DotNetNuke.Common;
    using DotNetNuke.Entities.Host;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Entities.Modules.Definitions;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Framework;
    using DotNetNuke.Services.Search.Controllers;
    using DotNetNuke.Services.Search.Entities;
    using Models;
    using PerformanceSettings = DotNetNuke.Common.Globals.PerformanceSettings;

    /// <summary>
    /// Holds no fields; everything the listing needs is created or loaded inside GetProducts, so
    /// instances can be created per request.
    /// </summary>
    public class ProductListModelController
    {
        /// <summary>
        /// The first non-empty selector wins: a search query overrides categoryID, which overrides
        /// manufacturerID, which overrides distributorID. Products or variants that fail their
        /// availability checks are dropped, and products left with no variants are removed. Models
        /// hit by the filter model stay in the returned list with IsFiltered set to true, so
        /// callers must check that flag.
        /// </summary>
        public List<ProductModel> GetProducts(int portalID, UserInfo user, string userHostAddress, int? categoryID, int? manufacturerID, int? distributorID, string searchQuery, ProductListPageViewDisplayOrderType pageViewDisplayOrder, ProductFilterModel productFilterModel, NameValueCollection queryString)
        {
	        // variantLookup groups the loaded variants by ProductID, and productPartLookup groups
	        // parts by ProductComponentID; both are filled only after the product set is known,
	        // because the variant load needs productIDs.
	        ILookup<int, ProductVariant> variantLookup;
	        ILookup<int, ProductPart> productPartLookup;
	        TaxClassController taxClassController;
	        string defaultCountryCode;
			// Every controller is created fresh for this call and none is kept on the class, so
			// nothing is shared between calls except what the controllers cache themselves.
			var productController = new ProductController();
            var galleryController = new GalleryController();
            var categoryController = new CategoryController();
            var productAttributeController = new ProductAttributeController();
            var productCategoryController = new ProductCategoryController();
            var salesPromotionController = new SalesPromotionController();
            var productVariantController = new ProductVariantController();
            var productComponentController = new ProductComponentController();
            var productPartController = new ProductPartController();
            var sellerController = new SellerController();
            taxClassController = new TaxClassController();
            var configurationController = new ConfigurationController();
            // The portal configuration drives the search operator, the search result cap, the
            // price display mode, the per-button visibility flags and the natural sort switch used
            // further down.
            var configuration = configurationController.GetCachedConfigurationByPortal(portalID);
            var productViewModels = new List<ProductModel>();
            var products = new List<Product>();
            // Search branch; a null or empty query falls through to the ID-based branches.
            if (!string.IsNullOrEmpty(searchQuery))
            {
                // Despite its name, this collects the ProductID numeric keys read from search
                // hits; it is the ID list handed to the product load.
                var productListModuleDefinitionIDs = new List<int>();
                // The product detail module definition restricts the search to documents indexed
                // under that module, so only product detail entries are returned.
                var productDetailModuleDefinition = ModuleDefinitionController.GetModuleDefinitionByDefinitionName(
                    Global.ModuleDefinitionNames.ProductDetail, DesktopModuleController.GetDesktopModuleByModuleName(Global.DesktopModuleNames.ProductDetail, portalID).DesktopModuleID);

                var searchQueryDto = new SearchQuery();
                // Searches only documents for the current thread's culture name, for example
                // "en-US".
                searchQueryDto.CultureCode = Thread.CurrentThread.CurrentCulture.Name;
                // In Phrase mode the query is tokenised and every plain term that follows another
                // plain term is prefixed with "+", while AND, OR and bare double quotes are left
                // untouched.
                if (configuration.ProductSearchPhraseOperator == SearchPhraseOperatorType.Phrase)
                {
                    // The alternatives are tried left to right at each position. The first matches
                    // a run that starts and ends with a double quote, single quote or comma, the
                    // second matches any run of non-space characters, and the third matches a lone
                    // quote or comma. For example, red "big box" yields the tokens red and "big
                    // box".
                    var matchCollection = Regex.Matches(searchQuery, "([\",'][^\",']+[\",'])|([^ ]+)|([\",'])", RegexOptions.Compiled);
                    var newSearchQuery = "";
                    // Trace for "red shoe OR blue", which gives the tokens red, shoe, OR and blue.
                    // Pass 0 gives "red +", pass 1 gives "red +shoe " with no plus because OR
                    // follows, pass 2 gives "red +shoe OR ", and pass 3 gives "red +shoe OR blue".
                    for (int i = 0; i < matchCollection.Count; i++)
                    {
                        var value = matchCollection[i].Groups[0].Value;

                        newSearchQuery += value;
                        // Tokens are re-joined with single spaces, and no trailing space is added
                        // after the last token.
                        if (i < matchCollection.Count - 1)
                        {
                            newSearchQuery += " ";
                        }
                        // The "+" is added only between two plain tokens. Operators are compared
                        // case-insensitively through ToUpper, so "and" and "Or" also count, and
                        // only a bare double-quote token is exempt, not a lone single quote or
                        // comma.
                        if (value.ToUpper() != "AND" && value.ToUpper() != "OR" && value != "\"" && i < matchCollection.Count - 1)
                        {
                            var nextValue = matchCollection[i + 1].Groups[0].Value;
                            if (nextValue.ToUpper() != "AND" && nextValue.ToUpper() != "OR" && nextValue != "\"")
                            {
                                newSearchQuery += "+";
                            }
                        }
                    }
                    searchQueryDto.KeyWords = newSearchQuery;
                }
                else
                {
                    // Outside Phrase mode the raw query is passed unchanged.
                    searchQueryDto.KeyWords = searchQuery;
                }
                searchQueryDto.ModuleDefIds = new List<int>(new[] { productDetailModuleDefinition.ModuleDefID });
                // ProductSearchResultsMax caps the number of hits, and so the number of products a
                // search can list.
                searchQueryDto.PageSize = configuration.ProductSearchResultsMax;
                searchQueryDto.PortalIds = new List<int>(new[] { portalID });
                // Search type 1 selects module content, matching the module definition filter
                // above.
                searchQueryDto.SearchTypeIds = new List<int>(new[] { 1 }); // Module
                searchQueryDto.WildCardSearch = true;
                var searchResultCollection = ServiceLocator<ISearchController, SearchController>.Instance.ModuleSearch(searchQueryDto);
                // With no hits, products stays empty, so nothing is mapped and the method returns
                // an empty list.
                if (searchResultCollection.Results.Count > 0)
                {
                    foreach (var searchResult in searchResultCollection.Results)
                    {
                        // Any exception while reading a hit's numeric keys is swallowed, so that
                        // hit simply contributes no ProductID and the rest still load.
                        try
                        {
                            if (searchResult.NumericKeys.ContainsKey(Global.QueryStringKeys.ProductID))
                            {
                                productListModuleDefinitionIDs.Add(searchResult.NumericKeys[Global.QueryStringKeys.ProductID]);
                            }
                        }
                        catch { }
                    }

                    // The same choice repeats for every load below: the cached call unless the
                    // host runs with NoCaching.
                    if (Host.PerformanceSetting != PerformanceSettings.NoCaching)
                    {
                        products = productController.GetCachedActivePublishedProducts(portalID, productListModuleDefinitionIDs);
                    }
                    else
                    {
                        products = productController.GetActivePublishedProducts(portalID, productListModuleDefinitionIDs).ToList();
                    }

                    // The highest score among all hits serves as the reference for turning
                    // relevance into DisplayOrder.
                    var maxRelevance = searchResultCollection.Results.Max(r => r.Score);
                    foreach (var product in products)
                    {
                        var searchResult = searchResultCollection.Results.Where(r => r.NumericKeys.ContainsKey(Global.QueryStringKeys.ProductID) 
                            && r.NumericKeys[Global.QueryStringKeys.ProductID] == product.ProductID).FirstOrDefault();
                        // 10000 is the default when the top score is zero or negative. Every
                        // product then ties and the display-order sort falls back to name.
                        product.DisplayOrder = 10000;
                        if (maxRelevance > 0) // Avoid division by 0
                        {
                            // Lower DisplayOrder means more relevant, so ByDisplayOrderThenByName
                            // lists the best matches first. Example: a top score of 4.0 and a
                            // product score of 1.0 give (1 - 0.25) * 10000 = 7500, and the top hit
                            // itself gets 0.
                            product.DisplayOrder = (int)Math.Round((1 - searchResult.Score / maxRelevance) * 10000);
                        }
                    }    
                }
            }
            else if (categoryID != null)
            {
                var category = categoryController.GetCategory((int)categoryID);
                if (Host.PerformanceSetting != PerformanceSettings.NoCaching)
                {
                    // Loads the active published products of the given category for this portal.
                    products = productController.GetCachedActivePublishedProductsByCategory(categoryID, portalID);
                }
                else
                {
                    products = productController.GetActivePublishedProductsByCategory(categoryID, portalID).ToList();
                }
            }
            else if (manufacturerID != null)
            {
                var manufacturerController = new ManufacturerController();
                var manufacturer = manufacturerController.GetManufacturer((int)manufacturerID);
                if (Host.PerformanceSetting != PerformanceSettings.NoCaching)
                {
                    // Loads the active published products of the given manufacturer for this
                    // portal.
                    products = productController.GetCachedActivePublishedProductsByManufacturer((int)manufacturerID, portalID);
                }
                else
                {
                    products = productController.GetActivePublishedProductsByManufacturer((int)manufacturerID, portalID).ToList();
                }
            }
            else if (distributorID != null)
            {
                var distributorController = new DistributorController();
                var distributor = distributorController.GetDistributor((int)distributorID);
                if (Host.PerformanceSetting != PerformanceSettings.NoCaching)
                {
                    // Loads the active published products of the given distributor for this
                    // portal.
                    products = productController.GetCachedActivePublishedProductsByDistributor((int)distributorID, portalID);
                }
                else
                {
                    products = productController.GetActivePublishedProductsByDistributor((int)distributorID, portalID).ToList();
                }
            }
            else
            {
                if (Host.PerformanceSetting != PerformanceSettings.NoCaching)
                {
                    // With no selector, this is the same category call with a null category.
                    products = productController.GetCachedActivePublishedProductsByCategory(null, portalID);
                }
                else
                {
                    products = productController.GetActivePublishedProductsByCategory(null, portalID).ToList();
                }
            }

            // Get galleries
            List<Gallery> galleries = null;

            if (Host.PerformanceSetting != PerformanceSettings.NoCaching)
            {
                galleries = galleryController.GetCachedGalleries(portalID).ToList();
            }
            else
            {
                galleries = galleryController.GetGalleries(portalID).ToList();
            }
            // Galleries are loaded for the whole portal and indexed twice: by ProductID for
            // product models and by ProductVariantID for variant and part models. A missing key in
            // an ILookup yields an empty sequence, so mapping never fails on a product without
            // galleries.
            var galleriesLookup = galleries.ToLookup(g => g.ProductID);
            var variantGalleriesLookup = galleries.ToLookup(g => g.ProductVariantID);

            // Sellers come from the cached call regardless of the performance setting.
            var sellers = sellerController.GetCachedSellers(portalID);

            var productIDs = products.Select(p => p.ProductID).ToList();
            var productReviewController = new ProductReviewController();

            // Ratings are read later as Key/Value pairs, where Key is the ProductID; products
            // without reviews are simply absent.
            var averageOverallRatingsByProducts = productReviewController.GetProductAverageOverallRatings(productIDs);

	        // The default country's ISO alpha-2 code, such as "DE", is the tax location for the
	        // exclusive-VAT price estimates below.
	        defaultCountryCode = Global.GetDefaultCountry(portalID).IsoAlpha2Code;
	        
			// Load all product variants for products
			if (Host.PerformanceSetting != PerformanceSettings.NoCaching)
            {
                // Only variants of the products selected above are loaded, grouped so each
                // product's variants are one lookup away.
                variantLookup = productVariantController.GetCachedActivePublishedProductVariants(productIDs, portalID).ToLookup(v => v.ProductID);
            }
            else
            {
                variantLookup = productVariantController.GetActivePublishedProductVariants(productIDs, portalID).ToLookup(v => v.ProductID);
            }

            // Load all product components for products
            ILookup<int, ProductComponent> productComponentLookup;
            if (Host.PerformanceSetting != PerformanceSettings.NoCaching)
            {
                // Components for the whole portal are narrowed to those whose ProductVariantID
                // belongs to a loaded variant, then grouped by ProductVariantID.
                productComponentLookup = productComponentController.GetCachedActiveProductComponents(portalID).Where(pc => variantLookup.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(pc.ProductVariantID)).ToLookup(pc => pc.ProductVariantID);
            }
            else
            {
                productComponentLookup = productComponentController.GetActiveProductComponents(portalID).Where(pc => variantLookup.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(pc.ProductVariantID)).ToLookup(pc => pc.ProductVariantID);
            }
            
            // Load all product parts for products
            if (Host.PerformanceSetting != PerformanceSettings.NoCaching)
            {
                // Parts are not narrowed; they are only ever reached through component IDs, so
                // parts of unrelated components are never read.
                productPartLookup = productPartController.GetCachedActiveProductParts(portalID).ToLookup(pp => pp.ProductComponentID);
            }
            else
            {
                productPartLookup = productPartController.GetActiveProductParts(portalID).ToLookup(pp => pp.ProductComponentID);
            }

            // Get products in comparison
            var productComparisonProductVariantIDs = (List<int>)SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + portalID);

            // The full set of attribute definition selections for the portal, shared by the
            // product and variant attribute mapping to resolve selection IDs.
            var productAttributeDefinitionSelections = new ProductAttributeDefinitionSelectionController().GetCachedProductAttributeDefinitionSelections(portalID);

            // Tab of the localized product detail module, used by every MapProductDetail call to
            // build detail links.
            var defaultProductDetailModuleTabID = Global.GetLocalizedDefaultModuleTabID(portalID, Global.ModuleDefinitionNames.ProductDetail, true);

			foreach (var product in products)
            {
				// A product failing this check is skipped entirely; none of its variants are
				// considered.
				if (productController.IsAvailableForPurchase(product, null, user, userHostAddress, portalID))
				{
	                // Base mapping first, then the product's galleries, then detail link data from
	                // the tab and query string.
	                var productModel = new ProductModel().MapProduct(product, configuration, portalID).MapGalleries(galleriesLookup[product.ProductID]).MapProductDetail(defaultProductDetailModuleTabID, product, queryString);
	                // Map seller
	                if (product.SellerID != null)
	                {
	                    // The product's seller is taken from the cached seller list by SellerID;
	                    // products without a SellerID get no seller model.
	                    productModel.Seller = new SellerModel().MapSeller(sellers.Where(s => s.SellerID == (int)product.SellerID).FirstOrDefault());
	                }

	                // Reviews show only when they are enabled portal-wide and allowed for this
	                // product.
	                productModel.ShowProductReviews = configuration.ProductReviewsActive && product.AllowProductReview;
	                // A product with no rating entry gets 0; otherwise the average is rounded to
	                // two decimals, for example 4.666 becomes 4.67.
	                productModel.AverageOverallRating = !averageOverallRatingsByProducts.Where(pr => pr.Key == product.ProductID).Any() ? 0 : Math.Round(averageOverallRatingsByProducts.Where(pr => pr.Key == product.ProductID).FirstOrDefault().Value, 2);
	                // The model is added before its variants are mapped; if no variant survives,
	                // the model is removed after this loop.
	                productViewModels.Add(productModel);

	                // Attributes attached to the product itself; variant-level attributes are
	                // mapped the same way further down.
	                var productAttributeViews = productAttributeController.GetCachedProductAttributeViewsByProduct(portalID, productModel.ProductID);

	                foreach (var pav in productAttributeViews)
	                {
						var productAttribute = new ProductAttributeModel();
						productAttribute.MapProductAttribute(pav.ProductAttribute);
						productAttribute.ProductAttributeDefinition = new ProductAttributeDefinitionModel().MapProductAttributeDefinition(pav.ProductAttributeDefinition);
						if (pav.ProductAttributeDefinition.ProductAttributeGroup != null)
						{
							productAttribute.ProductAttributeDefinition.MapProductAttributeGroup(pav.ProductAttributeDefinition.ProductAttributeGroup);
						}

						// Only select-list attributes carry selections; other types keep just the
						// values mapped by MapProductAttribute.
						if (pav.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.SelectList)
						{
							// Selection values
							if (!string.IsNullOrEmpty(pav.ProductAttribute.SelectionValue))
							{
								// The chosen selections are stored as selection IDs separated by
								// "|". Empty tokens are skipped, so "|12|15|" resolves IDs 12 and
								// 15. A non-numeric token makes int.Parse throw a FormatException,
								// which ends the whole call.
								var selections = pav.ProductAttribute.SelectionValue.Split('|');
								for (var j = 0; j < selections.Length; j++)
								{
									var token = selections[j];
									if (token != "")
									{
										// IDs with no matching selection in the portal set are
										// silently ignored.
										var definitionSelection = productAttributeDefinitionSelections.Where(p => p.ProductAttributeDefinitionSelectionID == int.Parse(token)).FirstOrDefault();
										if (definitionSelection != null)
										{
											productAttribute.SelectionValue.Add(new ProductAttributeDefinitionSelectionModel().MapProductAttributionDefinitionSelection(definitionSelection));
										}
									}
								}
							}
							
							// All selections
							foreach (var a in productAttributeDefinitionSelections.Where(pads => pads.ProductAttributeDefinitionID == pav.ProductAttributeDefinition.ProductAttributeDefinitionID).OrderBy(pads => pads.DisplayOrder))
							{
								// Every selection of this definition, ordered by DisplayOrder, is
								// added so the model carries the full option list alongside the
								// chosen values.
								productAttribute.ProductAttributeDefinition.ProductAttributeDefinitionSelections.Add(new ProductAttributeDefinitionSelectionModel().MapProductAttributionDefinitionSelection(a));
							}
						}
						productModel.ProductAttributes.Add(productAttribute);
	                }

	                // Iterates the variants loaded for this product; a product with none leaves
	                // ProductVariants empty.
	                foreach (var productVariant in variantLookup[product.ProductID])
	                {
						// Variants failing their own availability check are skipped.
						if (productVariantController.IsAvailableForPurchase(productVariant, null, user, userHostAddress, portalID))
						{
			                var productComponents = productComponentLookup[productVariant.ProductVariantID].ToList();
			                var productParts = new List<ProductPart>();
			                // Flattens the parts of all the variant's components into one list,
			                // used for pricing, tax and Combine.
			                productComponents.ForEach(productComponent => productParts.AddRange(productPartLookup[productComponent.ProductComponentID]));
			                
			                // Get initial dynamic form data to run calculations with
			                var dynamicFormCode = new DynamicFormCode(productVariant.DynamicFormCode);
			                // A variant whose form code is Inherit uses the product's form code
			                // instead.
			                if (dynamicFormCode.Type == CodeType.Inherit)
			                {
			                    dynamicFormCode = new DynamicFormCode(product.DynamicFormCode);
			                }
			                XElement dynamicFormData = null;
			                if (dynamicFormCode.DynamicForm != null)
			                {
			                    // The form's initial result feeds the price calculation; without a
			                    // form, null is passed.
			                    dynamicFormData = dynamicFormCode.DynamicForm.InitialDynamicFormResult();
			                }
			                
			                // Prices the variant at its DefaultQuantity with the initial form
			                // data.
			                CartController.Instance.CalculateProduct(productVariant, null, productVariant.DefaultQuantity, null, null, dynamicFormData, user, userHostAddress, portalID);
			                // Each part is priced at its own quantity times the variant's default
			                // quantity, for example 2 per unit with a default quantity of 3 gives
			                // 6.
			                productParts.ForEach(productPart => CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, (productPart.Quantity * productVariant.DefaultQuantity), null, null, null, user, userHostAddress, portalID));
			                // Estimate taxes for configurator display
			                if (configuration.GeneralPriceDisplayMode == (int)PriceDisplayModeType.ExclusiveVAT)
			                {
			                    // Taxes are estimated only in exclusive-VAT display mode, for the
			                    // variant and for every part's own product and variant, at the
			                    // default country with a shopping-cart origin.
			                    taxClassController.EstimateProductTax(product, productVariant, null, null, null, portalID, defaultCountryCode, user, SalesOrderOriginType.ShoppingCart);
			                    productParts.ForEach(pp => taxClassController.EstimateProductTax(pp.ProductVariant.Product, pp.ProductVariant, null, null, null, portalID, defaultCountryCode, user, SalesOrderOriginType.ShoppingCart));
			                }
			                // Combine runs after pricing and tax estimation, so it receives parts
			                // whose calculations are already done. Only selected parts with a
			                // positive quantity are passed.
			                productVariant.Combine(productParts.Where(pp => pp.Selected && pp.Quantity > 0).ToList());
			                var productVariantModel = new ProductVariantModel().MapProductVariant(portalID, configuration, productVariant).MapGalleries(variantGalleriesLookup[productVariant.ProductVariantID]).MapProductDetail(defaultProductDetailModuleTabID, product, productVariant, queryString);
			                // Back-reference from the variant model to its owning product model.
			                productVariantModel.Product = productModel;
			                if (productVariant.Distributor != null)
			                {
			                    productVariantModel.Distributor = new DistributorModel().MapDistributor(productVariant.Distributor, configuration, portalID);
			                }
			                if (productVariant.Manufacturer != null)
			                {
			                    productVariantModel.Manufacturer = new ManufacturerModel().MapManufacturer(productVariant.Manufacturer, configuration, portalID);
			                }
			                // Components are mapped before the loop below, which attaches to each
			                // component model every part of that component, not only the selected
			                // ones passed to Combine.
			                productVariantModel.MapProductComponents(productComponents);
			                // Map product parts to product components
			                foreach (var productComponentModel in productVariantModel.ProductComponents)
			                {
			                    foreach (var productPart in productPartLookup[productComponentModel.ProductComponentID])
			                    {
			                        var productPartModel = new ProductPartModel();
			                        productPartModel.MapProductPart(productPart).MapProductVariant(portalID, configuration, productPart.ProductVariant);
			                        // Each part's variant model gets its galleries, detail links
			                        // and the mapped product of that part.
			                        productPartModel.ProductVariant.MapGalleries(variantGalleriesLookup[productPart.ProductVariantID]).MapProductDetail(defaultProductDetailModuleTabID, productPart.ProductVariant.Product, productPart.ProductVariant, queryString).MapProduct(productPart.ProductVariant.Product, configuration, portalID);
			                        // The part's product is mapped with product-level galleries
			                        // and its own detail link.
			                        productPartModel.ProductVariant.Product.MapGalleries(galleriesLookup[productPart.ProductVariant.ProductID]).MapProductDetail(defaultProductDetailModuleTabID, productPart.ProductVariant.Product, queryString);
			                        productComponentModel.ProductParts.Add(productPartModel);
			                    }
			                }

			                // A variant whose combined inventory is known and below its default
			                // quantity is left out when its empty behaviour is HideFromCatalog.
			                // For example, stock 2 against a default quantity of 5 hides it. A
			                // null inventory never hides.
			                if (productVariantModel.CombinedInventory != null && productVariantModel.CombinedInventory < productVariantModel.DefaultQuantity && productVariantModel.InventoryEmptyBehavior == ProductInventoryEmptyBehaviorType.HideFromCatalog)
			                {
			                    continue; // Not available even for backorder
			                }

			                // Marks variants already in this portal's comparison list; a null list
			                // means none are compared.
			                productVariantModel.IsCompared = productComparisonProductVariantIDs != null && productComparisonProductVariantIDs.Contains(productVariant.ProductVariantID);
							productModel.ProductVariants.Add(productVariantModel);

							// Variant attributes follow the same mapping rules as the product
							// attributes above, including the "|" selection parsing and its
							// FormatException on bad tokens.
							var productAttributeViewsForProductVariant = productAttributeController.GetCachedProductAttributeViewsByProductVariant(portalID, productVariant.ProductVariantID);

			                foreach (var pav in productAttributeViewsForProductVariant)
							{
								var productAttribute = new ProductAttributeModel();
								productAttribute.MapProductAttribute(pav.ProductAttribute);
								productAttribute.ProductAttributeDefinition = new ProductAttributeDefinitionModel().MapProductAttributeDefinition(pav.ProductAttributeDefinition);
								if (pav.ProductAttributeDefinition.ProductAttributeGroup != null)
								{
									productAttribute.ProductAttributeDefinition.MapProductAttributeGroup(pav.ProductAttributeDefinition.ProductAttributeGroup);
								}

								if (pav.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.SelectList)
								{
									// Selection values
									if (!string.IsNullOrEmpty(pav.ProductAttribute.SelectionValue))
									{
										var selections = pav.ProductAttribute.SelectionValue.Split('|');
										for (var j = 0; j < selections.Length; j++)
										{
											var token = selections[j];
											if (token != "")
											{
												var definitionSelection = productAttributeDefinitionSelections.Where(p => p.ProductAttributeDefinitionSelectionID == int.Parse(token)).FirstOrDefault();
												if (definitionSelection != null)
												{
													productAttribute.SelectionValue.Add(new ProductAttributeDefinitionSelectionModel().MapProductAttributionDefinitionSelection(definitionSelection));
												}
											}
										}
									}
									
									// All selections
									foreach (var a in productAttributeDefinitionSelections.Where(pads => pads.ProductAttributeDefinitionID == pav.ProductAttributeDefinition.ProductAttributeDefinitionID).OrderBy(pads => pads.DisplayOrder))
									{
										productAttribute.ProductAttributeDefinition.ProductAttributeDefinitionSelections.Add(new ProductAttributeDefinitionSelectionModel().MapProductAttributionDefinitionSelection(a));
									}
								}
								productVariantModel.ProductAttributes.Add(productAttribute);
							}
						}
					}

	                // Multi Product Detail Add-to-Cart button display
	                productModel.ShowAddToCart = productModel.ShowAddToCart && configuration.ProductListAddToCartShow;
	                // Multi Product Detail Buy Now button display
	                productModel.ShowBuyNow = productModel.ShowBuyNow && configuration.ProductListBuyNowShow; 
	                // Multi Product Detail Details button display
	                productModel.ShowSeeDetails = productModel.ShowSeeDetails && configuration.ProductListSeeDetailsShow; 
	                // Multi Product Detail Price display
	                productModel.ShowPrice = productModel.ShowPrice && configuration.ProductListPriceShow; 
	                // Multi Product Detail Quantity display
	                productModel.ShowQuantity = productModel.ShowQuantity && configuration.ProductListQuantityShow; 
				}
			}

            // Remove products without available variants
            productViewModels = productViewModels.Where(p => p.ProductVariants.Count > 0).ToList();

            // Any order not matched below keeps the load order, which for search results is the
            // order of the product load, not relevance.
            if (pageViewDisplayOrder == ProductListPageViewDisplayOrderType.ByDisplayOrderThenByName)
            {
                // For search results DisplayOrder holds the relevance rank computed above, so this
                // order lists the best matches first; ties are broken by name.
                productViewModels = productViewModels.OrderBy(p => p.DisplayOrder).ThenBy(p => p.Name).ToList();
            }
            else if (pageViewDisplayOrder == ProductListPageViewDisplayOrderType.ByNameAscending)
            {
                if (configuration.ProductListSortNaturalActive)
                {
                    // When natural sort is active, names are compared with AlphanumericComparer
                    // instead of the default string ordering.
                    productViewModels = productViewModels.OrderBy(p => p.Name, new Collections.Generic.AlphanumericComparer()).ToList();
                }
                else
                {
                    productViewModels = productViewModels.OrderBy(p => p.Name).ToList();
                }
            }
            else if (pageViewDisplayOrder == ProductListPageViewDisplayOrderType.ByNameDescending)
            {
                if (configuration.ProductListSortNaturalActive)
                {
                    productViewModels = productViewModels.OrderByDescending(p => p.Name, new Collections.Generic.AlphanumericComparer()).ToList();
                }
                else
                {
                    productViewModels = productViewModels.OrderByDescending(p => p.Name).ToList();
                }
            }
            else if (pageViewDisplayOrder == ProductListPageViewDisplayOrderType.ByPriceAscending)
            {
                // Ascending price sorts by each product's cheapest combined price, while
                // descending sorts by its most expensive one.
                productViewModels = productViewModels.OrderBy(p => p.MinCombinedSellingPrice).ToList();
            }
            else if (pageViewDisplayOrder == ProductListPageViewDisplayOrderType.ByPriceDescending)
            {
                productViewModels = productViewModels.OrderByDescending(p => p.MaxCombinedSellingPrice).ToList();
            }
            else if (pageViewDisplayOrder == ProductListPageViewDisplayOrderType.ByRatingAscending)
            {
                productViewModels = productViewModels.OrderBy(p => p.AverageOverallRating).ToList();
            }
            else if (pageViewDisplayOrder == ProductListPageViewDisplayOrderType.ByRatingDescending)
            {
                productViewModels = productViewModels.OrderByDescending(p => p.AverageOverallRating).ToList();
            }
            else if (pageViewDisplayOrder == ProductListPageViewDisplayOrderType.RecentlyCreatedFirst)
            {
                productViewModels = productViewModels.OrderByDescending(p => p.CreateDate).ToList();
            }
            else if (pageViewDisplayOrder == ProductListPageViewDisplayOrderType.RecentlyCreatedLast)
            {
                productViewModels = productViewModels.OrderBy(p => p.CreateDate).ToList();
            }

            // Filters only set IsFiltered. Each one scans only models not yet flagged, so a
            // flagged model stays flagged and the filters combine as AND; the false branches
            // merely confirm unflagged models.
            if (productFilterModel != null)
            {
                // Filter by attribute
                if (productFilterModel.PriceFilter != null)
                {
                    foreach (var productModel in productViewModels.Where(p => !p.IsFiltered))
                    {
                        // Products with any rental variant are skipped by the price filter and
                        // keep their current flag.
                        if (!productModel.ProductVariants.Exists(pv => pv.SalesType == SalesType.Rent)) // Price filter not supported for rental products
                        {
                            // A product is flagged when its price range does not overlap the
                            // filter range. For example, a 20–40 product against a 50–100 filter
                            // is flagged because 40 < 50, while a 20–60 product is kept.
                            if (productModel.MaxCombinedSellingPrice < productFilterModel.PriceFilter.MinPrice || productModel.MinCombinedSellingPrice > productFilterModel.PriceFilter.MaxPrice)
                            {
                                productModel.IsFiltered = true;
                            }
                            else
                            {
                                productModel.IsFiltered = false;
                            }
                        }
                    }
                }
                if (productFilterModel.DistributorFilter != null)
                {
                    foreach (var productModel in productViewModels.Where(p => !p.IsFiltered))
					{
                        // Kept when at least one variant has a distributor in the filter list;
                        // variants without a distributor never match.
                        if (!productModel.ProductVariants.Exists(pv => pv.DistributorID != null && productFilterModel.DistributorFilter.DistributorIDs.Contains((int)pv.DistributorID)))
                        {
                            productModel.IsFiltered = true;
                        }
                        else
                        {
                            productModel.IsFiltered = false;
                        }
					}
                }
                if (productFilterModel.ManufacturerFilter != null)
                {
					foreach (var productModel in productViewModels.Where(p => !p.IsFiltered))
					{
                        // Kept when at least one variant's manufacturer is in the filter list.
                        if (!productModel.ProductVariants.Exists(pv => pv.ManufacturerID != null && productFilterModel.ManufacturerFilter.ManufacturerIDs.Contains((int)pv.ManufacturerID)))
                        {
                            productModel.IsFiltered = true;
                        }
                        else
                        {
                            productModel.IsFiltered = false;
                        }
					}
                }
                if (productFilterModel.SellerFilter != null)
                {
					foreach (var productModel in productViewModels.Where(p => !p.IsFiltered))
					{
                        // The seller filter uses the product's own SellerID; products without a
                        // seller are flagged.
                        if (productModel.SellerID == null || !productFilterModel.SellerFilter.SellerIDs.Contains((int)productModel.SellerID))
                        {
                            productModel.IsFiltered = true;
                        }
                        else
                        {
                            productModel.IsFiltered = false;
                        }
					}
                }
                // ProductAttributeFilters is read whenever a filter model is given. Each attribute
                // filter narrows the remaining unflagged models in turn.
                if (productFilterModel.ProductAttributeFilters.Count > 0)
                {
                    foreach (var productAttributeFilter in productFilterModel.ProductAttributeFilters)
					{
						foreach (var productModel in productViewModels.Where(p => !p.IsFiltered))
						{
                            // Gathers the main attributes for this definition from all variants; a
                            // product with none of them is flagged.
                            var allProductAttributes = productModel.ProductVariants.SelectMany(pv => pv.MainProductAttributes).Where(pa => pa.ProductAttributeDefinitionID == productAttributeFilter.ProductAttributeDefinitionID).ToList();
                            if (allProductAttributes.Count == 0)
                            {
                                productModel.IsFiltered = true;
                            }
                            else
                            {
                                // The attribute type comes from the first match, because all
                                // matches share the same definition ID.
                                var productAttributeDefinition = allProductAttributes.FirstOrDefault().ProductAttributeDefinition;

                                if (productAttributeDefinition.ProductAttributeType == ProductAttributeType.Switch) // Must match one of multiple options
                                {
                                    // Boolean values are compared as invariant lowercase text, so
                                    // filter values must be "true" or "false". Any variant
                                    // matching any filter value keeps the product.
                                    if (!allProductAttributes.Exists(pa => pa.BooleanValue != null && productAttributeFilter.Values.Contains(((bool)pa.BooleanValue).ToString(CultureInfo.InvariantCulture).ToLower())))
                                    {
                                        productModel.IsFiltered = true;
                                    }
                                }
                                else if (productAttributeDefinition.ProductAttributeType == ProductAttributeType.DateRange) // Must exceed minimum and maximum values
                                {
                                    // Date ranges are compared through DecimalValue; a null
                                    // DecimalValue makes the cast throw InvalidOperationException.
                                    // The list is non-empty here, so DefaultIfEmpty never supplies
                                    // 0.
                                    var minValue = allProductAttributes.Select(pa => (decimal)pa.DecimalValue).DefaultIfEmpty().Min();
                                    var maxValue = allProductAttributes.Select(pa => (decimal)pa.DecimalValue).DefaultIfEmpty().Max();
                                    // Values[0] is the lower bound and Values[1] the upper bound,
                                    // both parsed with the invariant culture, so "1.5" works
                                    // whatever the current culture is.
                                    var minFilterValue = decimal.Parse(productAttributeFilter.Values[0], CultureInfo.InvariantCulture);
                                    var maxFilterValue = decimal.Parse(productAttributeFilter.Values[1], CultureInfo.InvariantCulture);
                                    if (maxValue < minFilterValue || minValue > maxFilterValue)
                                    {
                                        productModel.IsFiltered = true;
                                    }
                                }
                                else if (productAttributeDefinition.ProductAttributeType == ProductAttributeType.NumericRange) // Must exceed minimum and maximum values
                                {
                                    // Same overlap test on IntegerValue. Example: values 3 to 8
                                    // against the filter "5" to "10" are kept, because 8 ≥ 5 and 3
                                    // ≤ 10.
                                    var minValue = allProductAttributes.Select(pa => (int)pa.IntegerValue).DefaultIfEmpty().Min();
                                    var maxValue = allProductAttributes.Select(pa => (int)pa.IntegerValue).DefaultIfEmpty().Max();
                                    var minFilterValue = int.Parse(productAttributeFilter.Values[0], CultureInfo.InvariantCulture);
                                    var maxFilterValue = int.Parse(productAttributeFilter.Values[1], CultureInfo.InvariantCulture);
                                    if (maxValue < minFilterValue || minValue > maxFilterValue)
                                    {
                                        productModel.IsFiltered = true;
                                    }
                                }
                                else if (productAttributeDefinition.ProductAttributeType == ProductAttributeType.SelectList) // Must contain one of multiple options
                                {
                                    var exists = false;
                                    foreach (var productAttributeDefinitionSelectionID in productAttributeFilter.Values)
                                    {
                                        // Selection IDs are compared as strings against the filter
                                        // values. For example, filter values "12" and "15" keep a
                                        // product whose variants have selection 15.
                                        if (allProductAttributes.SelectMany(pa => pa.SelectionValue).Any(val => val.ProductAttributeDefinitionSelectionID.ToString() == productAttributeDefinitionSelectionID))
                                        {
                                            exists = true;
                                            break;
                                        }
                                    }
                                    if (!exists)
                                    {
                                        productModel.IsFiltered = true;
                                    }
                                }
                            }
						}
                    }
                }
            }

            // The sorted list still contains flagged models; IsFiltered tells callers which ones
            // to hide.
            return productViewModels;
        }
    }
}
