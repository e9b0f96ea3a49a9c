/*
 * Sets up a storefront product detail view during page init. It resolves the product from a hidden
 * field or the query string, then keeps only the variants that can be purchased and picks the
 * variant to show. It rebuilds the breadcrumb trail from a manufacturer, distributor or category
 * path and ends it with a crumb for the product itself. It also renders the product's or variant's
 * dynamic form into the page. Other members of the partial class read the fields filled here, so
 * they depend on Page_Init having run first; when no product ID is present, every one of these
 * fields stays null.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;
using System.Transactions;
using DotNetNuke;
using DotNetNuke.Application;
using DotNetNuke.Entities.Content;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Urls;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.UI.Utilities;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Util = Fenrotor.Dnn.Util;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard8
{
	[DotNetNuke.UI.Utilities.ControlMethodClassAttribute("Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard.Display")]
	public partial class Display : StorefrontPortalModuleBase
	{
		/// <summary>
		/// Public, so it can be read or set from outside the class; it starts at 75.
		/// </summary>
		public int RelatedProductGalleryImageWidth = 75;

		/// <summary>
		/// Set only when a product ID is found; later steps dereference it without a null check.
		/// </summary>
		private Business.Fenrotor.SolmeTec.Product product;
		/// <summary>
		/// Holds only the active, published variants that also pass IsAvailableForPurchase for the
		/// current user, address and portal.
		/// </summary>
		private List<ProductVariant> variants;
		/// <summary>
		/// The query-string variant when it is among the purchasable ones, otherwise the first
		/// purchasable variant; null when none is purchasable.
		/// </summary>
		private ProductVariant variant;
		private int productListTabID;
		private int productDetailTabID;
		private int productComparisonTabID;
		private int manageWishListTabID;
		/// <summary>
		/// Starts from the variant's form code and is swapped for the product's when that code's
		/// Type is Default.
		/// </summary>
		private Code dynamicFormCode;
		private Control dynamicFormControl;

		/// <summary>
		/// Runs in the Init stage so the dynamic form controls are in the tree before view state
		/// and postback data are loaded into them.
		/// </summary>
		private void Page_Init(object sender, EventArgs e)
		{
			// Registers this control with the DNN ClientAPI so methods of the class named in its
			// ControlMethodClass attribute can be called from client script.
			ClientAPI.RegisterControlMethods(this);

			var settingsModuleController = new ModuleController();

			// The detail and list lookups pass true and the comparison and wish-list lookups pass
			// false; what the flag does is decided inside GetLocalizedDefaultModuleTabID.
			this.productComparisonTabID = Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductComparison, false);
			this.productDetailTabID = Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductDetail, true);
			this.productListTabID = Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductList, true);
			this.manageWishListTabID = Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ManageWishList, false);

			// The query string is checked after the hidden field, so a ProductID in the query
			// string wins when both are set.
			int? productID = null;
			this.SummaryLabel.Text = "";

			if (!string.IsNullOrEmpty(this.OverrideProductIDHiddenField.Value))
			{
				// int.Parse throws FormatException when the value is not numeric.
				productID = int.Parse(this.OverrideProductIDHiddenField.Value);
			}

			if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID])))
			{
				productID = int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID]));
			}

			if (productID != null)
			{
				this.product = new Business.Fenrotor.SolmeTec.ProductController().GetActivePublishedProduct(productID.Value);
				ProductVariantController productVariantController = new ProductVariantController();
				this.variants = productVariantController.GetActivePublishedProductVariants(this.product.ProductID);

				// Walks backwards so RemoveAt never shifts an index still to be visited: with 4
				// variants, removing index 2 leaves 0 and 1 in place.
				for (int i = this.variants.Count - 1; i >= 0; i--)
				{
					if (!productVariantController.IsAvailableForPurchase(this.variants[i], null, this.UserInfo, this.Request.UserHostAddress, this.PortalId))
					{
						this.variants.RemoveAt(i);
					}
				}

				if (this.variants.Count > 0)
				{
					// When the query-string variant ID matches no purchasable variant, the ??
					// keeps this first variant.
					this.variant = this.variants[0];

					if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID])))
					{
						this.variant = this.variants.Find(delegate(ProductVariant productVariant)
						{
							// The query value is parsed again for each variant the predicate
							// tests.
							return productVariant.ProductVariantID == int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID]));
						}) ?? this.variant;
					}
				}

				// Reset breadcrumb trail.

				Business.Fenrotor.SolmeTec.Category category = null;
				Business.Fenrotor.SolmeTec.Manufacturer manufacturer = null;
				Business.Fenrotor.SolmeTec.Distributor distributor = null;

				// Drops the trail's last crumb so the catalog crumbs can take its place; with an
				// empty trail, RemoveAt(-1) throws ArgumentOutOfRangeException.
				this.PortalSettings.ActiveTab.BreadCrumbs.RemoveAt(this.PortalSettings.ActiveTab.BreadCrumbs.Count - 1);

				// Only one source builds the trail, in this order: manufacturer, distributor,
				// category from the query string, then the product's primary category.
				if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ManufacturerID])))
				{
					ManufacturerController manufacturerController = new ManufacturerController();
					manufacturer = manufacturerController.GetManufacturer(int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ManufacturerID])));
					var tab = new DotNetNuke.Entities.Tabs.TabInfo();
					tab.TabID = 1000000;
					tab.TabName = ContentLocale.GetValue(manufacturer.Name);
					tab.Title = ContentLocale.GetValue(manufacturer.PageTitle);
					// The link points at the product list tab and uses UrlName, falling back to
					// Name when UrlName is empty.
					tab.Url = DotNetNuke.Common.Globals.NavigateURL(this.productListTabID, "",
						"" + Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ManufacturerID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(manufacturer.UrlName))
																? ContentLocale.GetValue(manufacturer.Name)
																: ContentLocale.GetValue(manufacturer.UrlName))));
					this.PortalSettings.ActiveTab.BreadCrumbs.Add(tab);
				}
				else if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DistributorID])))
				{
					DistributorController distributorController = new DistributorController();
					distributor = distributorController.GetDistributor(int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DistributorID])));
					var tab = new DotNetNuke.Entities.Tabs.TabInfo();
					tab.TabID = 1000000;
					tab.TabName = ContentLocale.GetValue(distributor.Name);
					tab.Title = ContentLocale.GetValue(distributor.PageTitle);
					tab.Url = DotNetNuke.Common.Globals.NavigateURL(this.productListTabID, "",
						"" + Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DistributorID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(distributor.DistributorID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(distributor.UrlName))
																? ContentLocale.GetValue(distributor.Name)
																: ContentLocale.GetValue(distributor.UrlName))));
					this.PortalSettings.ActiveTab.BreadCrumbs.Add(tab);
				}
				else if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID])))
				{
					CategoryController categoryController = new CategoryController();
					category = categoryController.GetCategory(int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID])));

					// The category is inserted at index 0 and the loop runs from the end, so the
					// ancestors are added in reverse of the returned order and the category itself
					// is added last.
					List<Business.Fenrotor.SolmeTec.Category> categories = categoryController.GetAncestorCategories(category.CategoryID);
					categories.Insert(0, category);

					for (int i = categories.Count - 1; i >= 0; i--)
					{
						var cat = categories[i];
						var tab = new DotNetNuke.Entities.Tabs.TabInfo();
						// IDs count down as crumbs are added: with two ancestors the crumbs get
						// 1000002, 1000001 and then 1000000 for the category.
						tab.TabID = 1000000 + i;
						tab.TabName = ContentLocale.GetValue(cat.Name);
						tab.Title = ContentLocale.GetValue(cat.PageTitle);
						tab.Url = DotNetNuke.Common.Globals.NavigateURL(this.productListTabID, "",
							"" + Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(cat.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(cat.UrlName))
																			? ContentLocale.GetValue(cat.Name)
																			: ContentLocale.GetValue(cat.UrlName))));
						this.PortalSettings.ActiveTab.BreadCrumbs.Add(tab);
					}
				}
				else
				{
					// Used only when the query string names no manufacturer, distributor or
					// category; without a Primary entry no category crumbs are added and category
					// stays null.
					List<Business.Fenrotor.SolmeTec.ProductCategory> productCategories = new Business.Fenrotor.SolmeTec.ProductCategoryController().GetCachedProductCategoriesByProduct(this.PortalId, productID.Value);
					Business.Fenrotor.SolmeTec.ProductCategory productCategory = productCategories.Where(delegate(Business.Fenrotor.SolmeTec.ProductCategory x) { return x.Primary; }).FirstOrDefault();

					if (productCategory != null)
					{
						CategoryController categoryController = new CategoryController();
						category = categoryController.GetCategory(productCategory.CategoryID);

						List<Business.Fenrotor.SolmeTec.Category> categories = categoryController.GetAncestorCategories(category.CategoryID);
						categories.Insert(0, category);

						for (int i = categories.Count - 1; i >= 0; i--)
						{
							var cat = categories[i];
							var tab = new DotNetNuke.Entities.Tabs.TabInfo();
							tab.TabID = 1000000 + i;
							tab.TabName = ContentLocale.GetValue(cat.Name);
							tab.Title = ContentLocale.GetValue(cat.PageTitle);
							tab.Url = DotNetNuke.Common.Globals.NavigateURL(this.productListTabID, "",
								"" + Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(cat.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(cat.UrlName))
																				? ContentLocale.GetValue(cat.Name)
																				: ContentLocale.GetValue(cat.UrlName))));
							this.PortalSettings.ActiveTab.BreadCrumbs.Add(tab);
						}
					}
				}

				var tab2 = new DotNetNuke.Entities.Tabs.TabInfo();

				// Title fallback: the variant's PageTitle, then the product's PageTitle, and
				// finally (below) the product's Name.
				string pageTitle = (this.variant == null || string.IsNullOrEmpty(ContentLocale.GetValue(this.variant.PageTitle))) ? ContentLocale.GetValue(this.product.PageTitle) : ContentLocale.GetValue(this.variant.PageTitle);
				if (!string.IsNullOrEmpty(pageTitle))
				{
					tab2.TabName = pageTitle;
				}
				else
				{
					tab2.TabName = ContentLocale.GetValue(product.Name);
				}

				tab2.TabID = 9999999;

				// The product crumb always carries ProductID and adds CategoryID only when a
				// category was resolved, which never happens on the manufacturer or distributor
				// paths.
				List<string> queryValue = new List<string>();
				queryValue.Add("" + Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(this.product.UrlName)) ? ContentLocale.GetValue(this.product.Name) : ContentLocale.GetValue(this.product.UrlName))));

				if (category != null)
				{
					queryValue.Add("" + Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(category.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(category.UrlName)) ? ContentLocale.GetValue(category.Name) : ContentLocale.GetValue(category.UrlName))));
				}

				// NavigateURL with an empty control key links back to the current tab with these
				// query values.
				tab2.Url = DotNetNuke.Common.Globals.NavigateURL("", queryValue.ToArray());

				this.PortalSettings.ActiveTab.BreadCrumbs.Add(tab2);

				// Process dynamic form.

				this.dynamicFormCode = new Code(this.variant == null ? this.product.DynamicFormCode : this.variant.DynamicFormCode);

				if (this.dynamicFormCode.Type == CodeType.Default)
				{
					this.dynamicFormCode = new Code(this.product.DynamicFormCode);
				}

				// Rendered with the Add to Cart button's validation group, so validators inside
				// the form run when that button posts back.
				this.dynamicFormControl = this.dynamicFormCode.RenderWebControl(this.Page, this.AddToCartDnnRadButton.ValidationGroup);

				if (this.dynamicFormControl != null)
				{
					if (this.dynamicFormCode.Type == CodeType.ASPNET)
					{
						// An ASP.NET form is added to the placeholder as a whole.
						this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl);
					}
					else if (this.dynamicFormCode.Type == CodeType.HTML)
					{
						// Build one list view row per form table row
						if ((this.dynamicFormControl.Controls.Count > 0) && (this.dynamicFormControl.Controls[0].GetType() == typeof(HtmlTable)))
						{
							// The table has no columns; only its row count matters, giving the
							// list view one item per row of the form's HtmlTable (3 rows produce 3
							// items).
							DataTable listviewData = new DataTable();

							HtmlTable htmlTable = (HtmlTable)this.dynamicFormControl.Controls[0];
							for (int i = 0; i < htmlTable.Rows.Count; i++)
							{
								listviewData.Rows.Add(listviewData.NewRow());
							}

							// Bind record to list view
							this.DynamicFormListView.DataSource = listviewData;
							this.DynamicFormListView.DataBind();

							// A literal that follows the table is moved into the placeholder;
							// adding it there removes it from the rendered form's own control
							// collection.
							if ((this.dynamicFormControl.Controls.Count > 1) &&
								this.dynamicFormControl.Controls[1].GetType() == typeof(LiteralControl))
							{
								DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl.Controls[1]);
							}
						}
					}
				}

				// Update the local resource location.

				this.LocalResourceFile = this.ID == null ? this.LocalResourceFile + Path.GetFileName(this.AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, Path.GetFileName(this.AppRelativeVirtualPath));
			}
		}
	}
}
