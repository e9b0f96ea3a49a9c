/*
 * Builds two flat DataTables for a catalog export from the portal's store data: one row per
 * product-to-category link, and one row per category with its details. Each column is added by
 * name only, so it holds strings. Dates are converted from UTC to the portal's time zone and
 * formatted with the invariant culture. Localized text fields are passed through
 * ContentLocale.GetValue before being stored.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;

using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Web;
using Fenrotor.Web.UI.WebUserControls;
using Fenrotor.Xml.Linq;
using Fenrotor.Drawing;

using PortalSettings = DotNetNuke.Entities.Portals.PortalSettings;

namespace Fenrotor.Dnn.SolmeTec
{
	public partial class CatalogExportControl : StorefrontPortalModuleBase
	{
		private DataTable GetProductCategories()
		{
			// ProductID is checked first, so a set ProductID wins over a set CategoryID; with
			// neither set, every link in the portal is exported, ordered by ProductCategoryID.
			var productCategories =
				(ProductID != null)
					? new ProductCategoryController().GetProductCategoriesByProduct((int)ProductID).OrderBy(pc => pc.ProductCategoryID)
				: (CategoryID != null)
					? new ProductCategoryController().GetProductCategoriesByCategory((int)CategoryID).OrderBy(pc => pc.ProductCategoryID)
				: new ProductCategoryController().GetProductCategoriesByPortal(PortalId).OrderBy(pc => pc.ProductCategoryID);

			// Lookups keyed by ID let each link find its category and product without a query per
			// row; if an ID repeats, First takes the first match.
			var categories = new CategoryController().GetAll(PortalId).ToLookup(c => c.CategoryID);

			// Only active products are loaded, so links to inactive products find no match below
			// and are dropped.
			var products =
				new ProductController()
					.GetActiveProducts(PortalId)
					.ToLookup(p => p.ProductID);

			var dt = new DataTable();
			dt.Columns.Add("categoryID");
			dt.Columns.Add("productCategoryID");
			dt.Columns.Add("storeCategoryID");
			dt.Columns.Add("storeProductID");
			dt.Columns.Add("storeName");
			dt.Columns.Add("productName");
			dt.Columns.Add("createDate");
			dt.Columns.Add("defaultCategory");

			foreach (var productCategory in productCategories)
			{
				var dr = dt.NewRow();

				// categoryID is always written empty here and in GetCategories.
				dr["categoryID"] = "";
				dr["productCategoryID"] = productCategory.ProductCategoryID;
				dr["storeCategoryID"] = productCategory.CategoryID;

				// A row is added only when both its category and an active product are found;
				// otherwise the row from NewRow is never added and the link is left out.
				if (categories.Contains(productCategory.CategoryID))
				{
					dr["storeName"] = categories[productCategory.CategoryID].First().CategoryKey;
					dr["createDate"] = TimeZoneInfo.ConvertTimeFromUtc(productCategory.CreateDate, PortalSettings.TimeZone).ToString(Config.INVARIANT_CULTURE_INFO);
					dr["defaultCategory"] = productCategory.DefaultCategory;

					dr["storeProductID"] = productCategory.ProductID;
					if (products.Contains(productCategory.ProductID))
					{
						dr["productName"] = products[productCategory.ProductID].First().ProductKey;

						dt.Rows.Add(dr);
					}
				}
			}

			return dt;
		}

		private DataTable GetCategories()
		{
			var categories = new CategoryController().GetAll(PortalId).OrderBy(c => c.CategoryID);

			var dt = new DataTable();
			dt.Columns.Add("categoryID");
			dt.Columns.Add("storeCategoryID");
			dt.Columns.Add("name");
			dt.Columns.Add("description");
			dt.Columns.Add("createDate");
			dt.Columns.Add("displayOrder");
			dt.Columns.Add("displayTemplate");
			dt.Columns.Add("extension");
			dt.Columns.Add("metaDescription");
			dt.Columns.Add("metaKeywords");
			dt.Columns.Add("pageTitle");
			dt.Columns.Add("parentCategoryKey");
			dt.Columns.Add("parentCategoryStoreCategoryCode");
			dt.Columns.Add("categoryKey");
			dt.Columns.Add("availabilityRule");
			dt.Columns.Add("published");
			dt.Columns.Add("updateDate");
			dt.Columns.Add("urlName");

			foreach (var category in categories)
			{
				var dr = dt.NewRow();

				dr["categoryID"] = "";
				dr["storeCategoryID"] = category.CategoryID;
				dr["categoryKey"] = category.CategoryKey;

				// A missing extension becomes an empty string.
				dr["availabilityRule"] = category.AvailabilityRule == null ? null : category.AvailabilityRule.ToString();
				dr["createDate"] = TimeZoneInfo.ConvertTimeFromUtc(category.CreateDate, PortalSettings.TimeZone).ToString(Config.INVARIANT_CULTURE_INFO);
				dr["description"] = ContentLocale.GetValue(category.Description);
				dr["displayOrder"] = category.DisplayOrder;
				dr["displayTemplate"] = category.DisplayTemplate;
				dr["extension"] = category.Extension == null ? "" : category.Extension.ToString();
				dr["metaDescription"] = ContentLocale.GetValue(category.MetaDescription);
				dr["metaKeywords"] = ContentLocale.GetValue(category.MetaKeywords);
				dr["name"] = ContentLocale.GetValue(category.Name);
				dr["pageTitle"] = ContentLocale.GetValue(category.PageTitle);
				// parentCategoryKey receives the parent's numeric ID, while the parent's key goes
				// to parentCategoryStoreCategoryCode, which is only set when a parent exists.
				dr["parentCategoryKey"] = category.ParentCategoryID;
				if (category.ParentCategoryID != null)
					dr["parentCategoryStoreCategoryCode"] = category.ParentCategory.CategoryKey;
				dr["published"] = category.Published.ToString();
				dr["updateDate"] = TimeZoneInfo.ConvertTimeFromUtc(category.UpdateDate, PortalSettings.TimeZone).ToString(Config.INVARIANT_CULTURE_INFO);
				dr["urlName"] = ContentLocale.GetValue(category.UrlName);

				dt.Rows.Add(dr);
			}

			return dt;
		}
	}
}
