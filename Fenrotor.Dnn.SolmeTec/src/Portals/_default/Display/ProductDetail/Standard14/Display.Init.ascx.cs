/*
 * Builds a product detail view during page initialisation. The product ID comes from a hidden
 * override field or the query string, and the product and its purchasable variants are loaded. It
 * then rebuilds the DNN breadcrumb trail from a manufacturer, distributor or category named in the
 * query string, or from the product's primary category. Finally it loads image galleries and a
 * dynamic form for the chosen variant. Each failure path adds a yellow warning, hides
 * ProductDetailPanel and stops early. The tab ID fields, product, variant list, selected variant,
 * galleries and form fields set here are instance state for later use by the control.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard14
{
	public partial class Display : global::Fenrotor.Dnn.SolmeTec.StorefrontPortalModuleBase
	{
		private void Page_Init(object sender, global::System.EventArgs e)
		{
			// Registers this control's methods with the DNN ClientAPI before any content is built.
			global::DotNetNuke.UI.Utilities.ClientAPI.RegisterControlMethods(this);
			global::DotNetNuke.Entities.Modules.ModuleController moduleController = new global::DotNetNuke.Entities.Modules.ModuleController();
			// Resolves the tab IDs used later as link targets. productListTabID is the target for
			// every manufacturer, distributor and category crumb built below. The comparison and
			// wish list tab IDs are only stored here.
			this.productComparisonTabID = global::Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductComparison, false);
			this.productDetailTabID = global::Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductDetail, true);
			this.productListTabID = global::Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductList, true);
			this.manageWishListTabID = global::Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ManageWishList, false);
			// Stays null unless one of the two sources below supplies a value. A null value skips
			// straight to the not-available message at the end of the method.
			int? productID = null;
			// The hidden field is read first, so a ProductID in the query string, checked next,
			// overwrites it when both are present. A non-numeric value in either source makes
			// int.Parse throw instead of reaching the warning path.
			if (!string.IsNullOrEmpty(this.OverrideProductIDHiddenField.Value))
			{
				productID = new int?(int.Parse(this.OverrideProductIDHiddenField.Value));
			}
			if (!string.IsNullOrEmpty(global::Fenrotor.Dnn.Util.ParseOptimizedQueryValue(this.Request.QueryString[global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID])))
			{
				productID = new int?(int.Parse(global::Fenrotor.Dnn.Util.ParseOptimizedQueryValue(this.Request.QueryString[global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID])));
			}
			if (productID.HasValue)
			{
				global::Fenrotor.Business.Fenrotor.SolmeTec.ProductController productController = new global::Fenrotor.Business.Fenrotor.SolmeTec.ProductController();
				// A product that is missing or fails the purchase check gets the same warning and
				// hidden panel as an absent ID. The check is passed the current user, client IP
				// address and portal.
				this.product = productController.GetActivePublishedProduct(productID.Value);
				if (this.product == null || !productController.IsAvailableForPurchase(this.product, null, this.UserInfo, this.Request.UserHostAddress, this.PortalId))
				{
					this.MessagePlaceHolder.Controls.Add(global::DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, global::DotNetNuke.Services.Localization.Localization.GetString(global::Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_ProductNotAvailable, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), global::DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
					this.ProductDetailPanel.Visible = false;
					return;
				}
				global::Fenrotor.Business.Fenrotor.SolmeTec.GalleryController galleryController = new global::Fenrotor.Business.Fenrotor.SolmeTec.GalleryController();
				global::Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantController productVariantController = new global::Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantController();
				// Drops variants that fail their own purchase check. The loop runs from the last
				// index down, so RemoveAt never shifts an element that has not yet been tested.
				// With three variants where only index 1 fails, the loop tests 2, removes 1, then
				// tests 0.
				this.variants = productVariantController.GetActivePublishedProductVariants(this.product.ProductID);
				for (int i = this.variants.Count - 1; i >= 0; i--)
				{
					if (!productVariantController.IsAvailableForPurchase(this.variants[i], null, this.UserInfo, this.Request.UserHostAddress, this.PortalId))
					{
						this.variants.RemoveAt(i);
					}
				}
				// If no purchasable variant remains, the product is treated as unavailable even
				// though the product itself passed its check.
				if (this.variants.Count > 0)
				{
					int? productVariantID = null;
					// The first remaining variant is the default. A ProductVariantID from the
					// query string replaces it only when that ID is in the filtered list. An
					// unknown or filtered-out ID silently keeps variants[0].
					this.variant = this.variants[0];
					if (!string.IsNullOrEmpty(global::Fenrotor.Dnn.Util.ParseOptimizedQueryValue(this.Request.QueryString[global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID])))
					{
						productVariantID = new int?(int.Parse(global::Fenrotor.Dnn.Util.ParseOptimizedQueryValue(this.Request.QueryString[global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID])));
					}
					else
					{
						productVariantID = null;
					}
					if (productVariantID.HasValue && this.variants.Exists((global::Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant productVariant) => productVariant.ProductVariantID == productVariantID.Value))
					{
						this.variant = this.variants.Find((global::Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant productVariant) => productVariant.ProductVariantID == productVariantID.Value);
					}
				}
				else
				{
					this.MessagePlaceHolder.Controls.Add(global::DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, global::DotNetNuke.Services.Localization.Localization.GetString(global::Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_ProductNotAvailable, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), global::DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
					this.ProductDetailPanel.Visible = false;
					return;
				}
				// category stays null unless a category or primary-category crumb path runs. Its
				// value later decides whether the product crumb URL carries a category key.
				// manufacturer and distributor are only used inside their own branches.
				global::Fenrotor.Business.Fenrotor.SolmeTec.Category category = null;
				global::Fenrotor.Business.Fenrotor.SolmeTec.Manufacturer manufacturer = null;
				global::Fenrotor.Business.Fenrotor.SolmeTec.Distributor distributor = null;
				// Removes the last existing breadcrumb so the product crumb added below takes its
				// place. Crumbs for the listing context are appended in between. This assumes the
				// trail has at least one entry.
				this.PortalSettings.ActiveTab.BreadCrumbs.RemoveAt(this.PortalSettings.ActiveTab.BreadCrumbs.Count - 1);
				global::DotNetNuke.Entities.Tabs.TabInfo tabInfo;
				// The query keys are checked in a fixed order: manufacturer, then distributor,
				// then category, then the product's primary category. Only the first key present
				// builds crumbs. An ID that resolves to nothing stops the page with the warning.
				if (!string.IsNullOrEmpty(global::Fenrotor.Dnn.Util.ParseOptimizedQueryValue(this.Request.QueryString[global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ManufacturerID])))
				{
					global::Fenrotor.Business.Fenrotor.SolmeTec.ManufacturerController manufacturerController = new global::Fenrotor.Business.Fenrotor.SolmeTec.ManufacturerController();
					manufacturer = manufacturerController.GetManufacturer(int.Parse(global::Fenrotor.Dnn.Util.ParseOptimizedQueryValue(this.Request.QueryString[global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ManufacturerID])));
					if (manufacturer == null)
					{
						this.MessagePlaceHolder.Controls.Add(global::DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, global::DotNetNuke.Services.Localization.Localization.GetString(global::Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_ProductNotAvailable, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), global::DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
						this.ProductDetailPanel.Visible = false;
						return;
					}
					// The synthetic crumb gets a fixed TabID and the localized manufacturer name
					// and page title. Its URL leads to the product list tab filtered by this
					// manufacturer.
					tabInfo = new global::DotNetNuke.Entities.Tabs.TabInfo();
					tabInfo.TabID = 1000000;
					tabInfo.TabName = global::Fenrotor.Data.Dnn.ContentLocale.GetValue(manufacturer.Name);
					tabInfo.Title = global::Fenrotor.Data.Dnn.ContentLocale.GetValue(manufacturer.PageTitle);
					// The query value is built from the ID and a readable name. UrlName is used
					// when its localized value is non-empty, otherwise Name is used. The result is
					// URL-encoded before being passed to NavigateURL.
					string[] additionalParameters = new string[]
					{
						global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ManufacturerID + "emYpxP33xAq8jO8oJ1"
						+ this.Server.UrlEncode(global::Fenrotor.Dnn.Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(global::Fenrotor.Data.Dnn.ContentLocale.GetValue(manufacturer.UrlName)) ? global::Fenrotor.Data.Dnn.ContentLocale.GetValue(manufacturer.Name) : global::Fenrotor.Data.Dnn.ContentLocale.GetValue(manufacturer.UrlName)))
					};
					tabInfo.Url = global::DotNetNuke.Common.Globals.NavigateURL(this.productListTabID, null, additionalParameters);
					this.PortalSettings.ActiveTab.BreadCrumbs.Add(tabInfo);
				}
				else if (!string.IsNullOrEmpty(global::Fenrotor.Dnn.Util.ParseOptimizedQueryValue(this.Request.QueryString[global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DistributorID])))
				{
					global::Fenrotor.Business.Fenrotor.SolmeTec.DistributorController distributorController = new global::Fenrotor.Business.Fenrotor.SolmeTec.DistributorController();
					distributor = distributorController.GetDistributor(int.Parse(global::Fenrotor.Dnn.Util.ParseOptimizedQueryValue(this.Request.QueryString[global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DistributorID])));
					if (distributor == null)
					{
						this.MessagePlaceHolder.Controls.Add(global::DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, global::DotNetNuke.Services.Localization.Localization.GetString(global::Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_ProductNotAvailable, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), global::DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
						this.ProductDetailPanel.Visible = false;
						return;
					}
					// Built the same way as the manufacturer crumb, using the distributor's name,
					// page title and URL name.
					tabInfo = new global::DotNetNuke.Entities.Tabs.TabInfo();
					tabInfo.TabID = 1000000;
					tabInfo.TabName = global::Fenrotor.Data.Dnn.ContentLocale.GetValue(distributor.Name);
					tabInfo.Title = global::Fenrotor.Data.Dnn.ContentLocale.GetValue(distributor.PageTitle);
					string[] additionalParameters = new string[]
					{
						global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DistributorID + "emYpxP33xAq8jO8oJ1"
						+ this.Server.UrlEncode(global::Fenrotor.Dnn.Util.OptimizeQueryValue(distributor.DistributorID.ToString(), string.IsNullOrEmpty(global::Fenrotor.Data.Dnn.ContentLocale.GetValue(distributor.UrlName)) ? global::Fenrotor.Data.Dnn.ContentLocale.GetValue(distributor.Name) : global::Fenrotor.Data.Dnn.ContentLocale.GetValue(distributor.UrlName)))
					};
					tabInfo.Url = global::DotNetNuke.Common.Globals.NavigateURL(this.productListTabID, null, additionalParameters);
					this.PortalSettings.ActiveTab.BreadCrumbs.Add(tabInfo);
				}
				else if (!string.IsNullOrEmpty(global::Fenrotor.Dnn.Util.ParseOptimizedQueryValue(this.Request.QueryString[global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID])))
				{
					global::Fenrotor.Business.Fenrotor.SolmeTec.CategoryController categoryController = new global::Fenrotor.Business.Fenrotor.SolmeTec.CategoryController();
					category = categoryController.GetCategory(int.Parse(global::Fenrotor.Dnn.Util.ParseOptimizedQueryValue(this.Request.QueryString[global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID])));
					if (category == null)
					{
						this.MessagePlaceHolder.Controls.Add(global::DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, global::DotNetNuke.Services.Localization.Localization.GetString(global::Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_ProductNotAvailable, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), global::DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
						this.ProductDetailPanel.Visible = false;
						return;
					}
					// The requested category is placed at index 0 ahead of its ancestors. The loop
					// then runs from the highest index down, so the requested category's crumb is
					// appended last, just before the product crumb. With ancestors [A, B] the list
					// becomes [C, A, B], and crumbs are added as B (TabID 1000002), A (1000001),
					// then C (1000000).
					global::System.Collections.Generic.List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> ancestorCategories = categoryController.GetAncestorCategories(category.CategoryID);
					ancestorCategories.Insert(0, category);
					for (int j = ancestorCategories.Count - 1; j >= 0; j--)
					{
						global::Fenrotor.Business.Fenrotor.SolmeTec.Category category2 = ancestorCategories[j];
						global::DotNetNuke.Entities.Tabs.TabInfo tabInfo2 = new global::DotNetNuke.Entities.Tabs.TabInfo();
						tabInfo2.TabID = 1000000 + j;
						tabInfo2.TabName = global::Fenrotor.Data.Dnn.ContentLocale.GetValue(category2.Name);
						tabInfo2.Title = global::Fenrotor.Data.Dnn.ContentLocale.GetValue(category2.PageTitle);
						string[] additionalParameters2 = new string[]
						{
							global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID + "emYpxP33xAq8jO8oJ1"
							+ this.Server.UrlEncode(global::Fenrotor.Dnn.Util.OptimizeQueryValue(category2.CategoryID.ToString(), string.IsNullOrEmpty(global::Fenrotor.Data.Dnn.ContentLocale.GetValue(category2.UrlName)) ? global::Fenrotor.Data.Dnn.ContentLocale.GetValue(category2.Name) : global::Fenrotor.Data.Dnn.ContentLocale.GetValue(category2.UrlName)))
						};
						tabInfo2.Url = global::DotNetNuke.Common.Globals.NavigateURL(this.productListTabID, null, additionalParameters2);
						this.PortalSettings.ActiveTab.BreadCrumbs.Add(tabInfo2);
					}
				}
				else
				{
					// The fallback uses the product ID that was parsed earlier, not
					// this.product.ProductID. Both come from the same lookup, because the product
					// was fetched by that ID.
					global::System.Collections.Generic.List<global::Fenrotor.Business.Fenrotor.SolmeTec.ProductCategory> cachedProductCategoriesByProduct = new global::Fenrotor.Business.Fenrotor.SolmeTec.ProductCategoryController().GetCachedProductCategoriesByProduct(this.PortalId, productID.Value);
					// Only the primary category is used for the trail. If the product has
					// none, no category crumbs are added and the product crumb follows directly
					// after the remaining trail.
					global::Fenrotor.Business.Fenrotor.SolmeTec.ProductCategory productCategory = global::System.Linq.Enumerable.FirstOrDefault<global::Fenrotor.Business.Fenrotor.SolmeTec.ProductCategory>(global::System.Linq.Enumerable.Where<global::Fenrotor.Business.Fenrotor.SolmeTec.ProductCategory>(cachedProductCategoriesByProduct, (global::Fenrotor.Business.Fenrotor.SolmeTec.ProductCategory productCategoryRelationship) => productCategoryRelationship.Primary));
					if (productCategory != null)
					{
						global::Fenrotor.Business.Fenrotor.SolmeTec.CategoryController categoryController2 = new global::Fenrotor.Business.Fenrotor.SolmeTec.CategoryController();
						// Setting category here also makes the product crumb URL carry this
						// primary category's key, as in the explicit category branch.
						category = categoryController2.GetCategory(productCategory.CategoryID);
						global::System.Collections.Generic.List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> ancestorCategories2 = categoryController2.GetAncestorCategories(category.CategoryID);
						ancestorCategories2.Insert(0, category);
						// Uses the same reverse walk and TabID numbering as the explicit category
						// branch. The primary category's own crumb is added last.
						for (int k = ancestorCategories2.Count - 1; k >= 0; k--)
						{
							global::Fenrotor.Business.Fenrotor.SolmeTec.Category category3 = ancestorCategories2[k];
							global::DotNetNuke.Entities.Tabs.TabInfo tabInfo3 = new global::DotNetNuke.Entities.Tabs.TabInfo();
							tabInfo3.TabID = 1000000 + k;
							tabInfo3.TabName = global::Fenrotor.Data.Dnn.ContentLocale.GetValue(category3.Name);
							tabInfo3.Title = global::Fenrotor.Data.Dnn.ContentLocale.GetValue(category3.PageTitle);
							string[] additionalParameters3 = new string[]
							{
								global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID + "emYpxP33xAq8jO8oJ1"
								+ this.Server.UrlEncode(global::Fenrotor.Dnn.Util.OptimizeQueryValue(category3.CategoryID.ToString(), string.IsNullOrEmpty(global::Fenrotor.Data.Dnn.ContentLocale.GetValue(category3.UrlName)) ? global::Fenrotor.Data.Dnn.ContentLocale.GetValue(category3.Name) : global::Fenrotor.Data.Dnn.ContentLocale.GetValue(category3.UrlName)))
							};
							tabInfo3.Url = global::DotNetNuke.Common.Globals.NavigateURL(this.productListTabID, null, additionalParameters3);
							this.PortalSettings.ActiveTab.BreadCrumbs.Add(tabInfo3);
						}
					}
				}
				// The product crumb's name falls back in three steps: the variant's localized page
				// title, then the product's page title, then the product name. A variant with no
				// title but a product with one shows the product title.
				tabInfo = new global::DotNetNuke.Entities.Tabs.TabInfo();
				string text = string.IsNullOrEmpty(global::Fenrotor.Data.Dnn.ContentLocale.GetValue(this.variant.PageTitle)) ? global::Fenrotor.Data.Dnn.ContentLocale.GetValue(this.product.PageTitle) : global::Fenrotor.Data.Dnn.ContentLocale.GetValue(this.variant.PageTitle);
				if (!string.IsNullOrEmpty(text))
				{
					tabInfo.TabName = text;
				}
				else
				{
					tabInfo.TabName = global::Fenrotor.Data.Dnn.ContentLocale.GetValue(this.product.Name);
				}
				// Gets a fixed TabID of its own. Its URL always carries the product key built from
				// ID plus UrlName or Name. The category key is added only when a category branch
				// ran. Manufacturer and distributor context is not carried into this URL.
				tabInfo.TabID = 9999999;
				System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
				list.Add(
					global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "emYpxP33xAq8jO8oJ1"
					+ this.Server.UrlEncode(global::Fenrotor.Dnn.Util.OptimizeQueryValue(this.product.ProductID.ToString(), string.IsNullOrEmpty(global::Fenrotor.Data.Dnn.ContentLocale.GetValue(this.product.UrlName)) ? global::Fenrotor.Data.Dnn.ContentLocale.GetValue(this.product.Name) : global::Fenrotor.Data.Dnn.ContentLocale.GetValue(this.product.UrlName)))
				);
				if (category != null)
				{
					list.Add(
						global::Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID + "emYpxP33xAq8jO8oJ1"
						+ this.Server.UrlEncode(global::Fenrotor.Dnn.Util.OptimizeQueryValue(category.CategoryID.ToString(), string.IsNullOrEmpty(global::Fenrotor.Data.Dnn.ContentLocale.GetValue(category.UrlName)) ? global::Fenrotor.Data.Dnn.ContentLocale.GetValue(category.Name) : global::Fenrotor.Data.Dnn.ContentLocale.GetValue(category.UrlName)))
					);
				}
				// NavigateURL with an empty control key points at the active tab, so the product
				// crumb links back to this same page with the listed parameters.
				tabInfo.Url = global::DotNetNuke.Common.Globals.NavigateURL("", list.ToArray());
				this.PortalSettings.ActiveTab.BreadCrumbs.Add(tabInfo);
				// Both image and advanced image galleries are fetched for the selected variant.
				// Product-level galleries replace them only when both variant lists are empty. A
				// variant with only advanced images keeps an empty display list rather than
				// inheriting the product's images.
				this.displayGalleries = global::System.Linq.Enumerable.ToList<global::Fenrotor.Business.Fenrotor.SolmeTec.Gallery>(galleryController.GetGalleriesByProductVariant(this.variant.ProductVariantID, global::Fenrotor.Business.Fenrotor.SolmeTec.GalleryFormatType.Image));
				this.detailedGalleries = global::System.Linq.Enumerable.ToList<global::Fenrotor.Business.Fenrotor.SolmeTec.Gallery>(galleryController.GetGalleriesByProductVariant(this.variant.ProductVariantID, global::Fenrotor.Business.Fenrotor.SolmeTec.GalleryFormatType.ImageAdvanced));
				if (this.displayGalleries.Count == 0 && this.detailedGalleries.Count == 0)
				{
					this.displayGalleries = global::System.Linq.Enumerable.ToList<global::Fenrotor.Business.Fenrotor.SolmeTec.Gallery>(galleryController.GetGalleriesByProduct(this.product.ProductID, global::Fenrotor.Business.Fenrotor.SolmeTec.GalleryFormatType.Image));
					this.detailedGalleries = global::System.Linq.Enumerable.ToList<global::Fenrotor.Business.Fenrotor.SolmeTec.Gallery>(galleryController.GetGalleriesByProduct(this.product.ProductID, global::Fenrotor.Business.Fenrotor.SolmeTec.GalleryFormatType.ImageAdvanced));
				}
				// The variant's form code is preferred. The product's code is used only when the
				// variant's code has type Hidden, so any other variant type, including one that
				// renders nothing, wins.
				this.dynamicFormCode = new global::Fenrotor.Business.Fenrotor.SolmeTec.Code(this.variant.DynamicFormCode);
				if (this.dynamicFormCode.Type == global::Fenrotor.Business.Fenrotor.SolmeTec.CodeType.Hidden)
				{
					this.dynamicFormCode = new global::Fenrotor.Business.Fenrotor.SolmeTec.Code(this.product.DynamicFormCode);
				}
				// The form is rendered with the add-to-cart button's validation group, so its
				// validators fire with that button. A null result leaves both the placeholder and
				// the list view untouched.
				this.dynamicFormControl = this.dynamicFormCode.RenderWebControl(base.Page, this.AddToCartLinkButton.ValidationGroup);
				if (this.dynamicFormControl != null)
				{
					// A server-control form is inserted whole into the placeholder. A
					// single-dimension form is handled only when its first child is an HtmlTable.
					// Other shapes are rendered but never added to the page.
					if (this.dynamicFormCode.Type == global::Fenrotor.Business.Fenrotor.SolmeTec.CodeType.ServerControl)
					{
						this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl);
					}
					else if (this.dynamicFormCode.Type == global::Fenrotor.Business.Fenrotor.SolmeTec.CodeType.SingleDimension && this.dynamicFormControl.Controls.Count > 0 && this.dynamicFormControl.Controls[0].GetType() == typeof(global::System.Web.UI.HtmlControls.HtmlTable))
					{
						// The DataTable has no columns and one empty row per HTML table row. It
						// serves only to make DynamicFormListView create one item per row. A
						// three-row table binds three items.
						global::System.Data.DataTable dataTable = new global::System.Data.DataTable();
						global::System.Web.UI.HtmlControls.HtmlTable htmlTable = (global::System.Web.UI.HtmlControls.HtmlTable)this.dynamicFormControl.Controls[0];
						for (int l = 0; l < htmlTable.Rows.Count; l++)
						{
							dataTable.Rows.Add(dataTable.NewRow());
						}
						this.DynamicFormListView.DataSource = dataTable;
						this.DynamicFormListView.DataBind();
						// A LiteralControl in the second position is moved into the placeholder on
						// its own. The table itself is not added; only its row count is used.
						if (this.dynamicFormControl.Controls.Count > 1 && this.dynamicFormControl.Controls[1].GetType() == typeof(global::System.Web.UI.LiteralControl))
						{
							this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl.Controls[1]);
						}
					}
				}
				// Points the local resource file at this control's own file name. When the control
				// has an ID, that ID is replaced in the path by the file name of
				// AppRelativeVirtualPath. When it has none, the file name is appended instead.
				base.LocalResourceFile = (this.ID == null) ? (base.LocalResourceFile + global::System.IO.Path.GetFileName(base.AppRelativeVirtualPath)) : base.LocalResourceFile.Replace(this.ID, global::System.IO.Path.GetFileName(base.AppRelativeVirtualPath));
				// The return keeps a successful render from falling through to the not-available
				// message below.
				return;
			}
			// Reached only when neither the hidden field nor the query string supplied a product
			// ID. The same warning and hidden panel are used as for every other failure path
			// above.
			this.MessagePlaceHolder.Controls.Add(global::DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, global::DotNetNuke.Services.Localization.Localization.GetString(global::Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_ProductNotAvailable, global::Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), global::DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
			this.ProductDetailPanel.Visible = false;
		}
	}
}
