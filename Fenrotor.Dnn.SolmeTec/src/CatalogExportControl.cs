/*
 * Builds two in-memory export tables for a storefront portal: one of gallery media and one of
 * warehouses. Gallery rows come from a query narrowed by category, product variant or product, or
 * else covering the whole portal. Each linked ID is mapped to its key through lookups built from
 * portal data, and a row is dropped when its linked record is not found. The gallery export also
 * copies each media file from the module's content folder into the portal's Media folder. Dates in
 * both tables are converted from UTC to the portal's time zone and written as 12-hour
 * invariant-culture strings.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec
{
	public partial class CatalogExportControl : StorefrontPortalModuleBase
	{
		/// <summary>
		/// Only one filter applies, in this order: CategoryID, then ProductVariantID, then
		/// ProductID. With none set, all galleries of the portal are used, and results are always
		/// ordered by GalleryID.
		/// </summary>
		private DataTable GetGalleryDataTable()
		{
			IOrderedQueryable<Gallery> orderedQueryable;
			if (this.CategoryID.HasValue)
			{
				orderedQueryable = new GalleryController().GetGalleriesByCategory(this.CategoryID.Value).OrderBy((Gallery gallery) => gallery.GalleryID);
			}
			else if (this.ProductVariantID.HasValue)
			{
				orderedQueryable = new GalleryController().GetGalleriesByProductVariant(this.ProductVariantID.Value).OrderBy((Gallery gallery) => gallery.GalleryID);
			}
			else if (this.ProductID.HasValue)
			{
				orderedQueryable = new GalleryController().GetGalleriesByProduct(this.ProductID.Value).OrderBy((Gallery gallery) => gallery.GalleryID);
			}
			else
			{
				orderedQueryable = new GalleryController().GetGalleries(base.PortalId).OrderBy((Gallery gallery) => gallery.GalleryID);
			}
			// ToLookup accepts duplicate IDs, and the key reads below take the first match. A
			// gallery whose category, product or variant is absent from these query results is
			// skipped entirely.
			ILookup<int, Category> categoryLookup = new CategoryController().GetAll(base.PortalId).ToLookup((Category category) => category.CategoryID);
			ILookup<int, Product> productLookup = new ProductController().GetActiveProducts(base.PortalId).ToLookup((Product product) => product.ProductID);
			ILookup<int, ProductVariant> variantLookup = new ProductVariantController().GetActiveProductVariantsByPortal(base.PortalId).ToLookup((ProductVariant productVariant) => productVariant.ProductVariantID);
			// Source folder for media files, per portal. For example, with PortalId 3 it maps
			// ControlPath + "Files/3/Content/".
			string path = base.Server.MapPath(base.ControlPath + "Files/" + base.PortalId + "/Content/");
			string mediaFolder = "Media/";
			string mediaFolderPath = base.PortalSettings.HomeDirectoryMapPath + mediaFolder;
			// The destination folder is created before the loop so that File.Copy never fails on a
			// missing folder, including on the first export.
			if (!Directory.Exists(mediaFolderPath))
			{
				Directory.CreateDirectory(mediaFolderPath);
			}
			DataTable dataTable = new DataTable();
			dataTable.Columns.Add("ExportKey");
			dataTable.Columns.Add("GalleryID");
			dataTable.Columns.Add("AlternateText");
			dataTable.Columns.Add("CategoryKey");
			dataTable.Columns.Add("CategoryID");
			dataTable.Columns.Add("CreateDate");
			dataTable.Columns.Add("DisplayOrder");
			dataTable.Columns.Add("Format");
			dataTable.Columns.Add("ProductKey");
			dataTable.Columns.Add("ProductID");
			dataTable.Columns.Add("ProductVariantKey");
			dataTable.Columns.Add("ProductVariantID");
			dataTable.Columns.Add("MediaFile");
			dataTable.Columns.Add("UpdateDate");
			foreach (Gallery current in orderedQueryable)
			{
				DataRow dataRow = dataTable.NewRow();
				// ExportKey is always written as an empty string.
				dataRow["ExportKey"] = "";
				dataRow["GalleryID"] = current.GalleryID;
				dataRow["AlternateText"] = current.AlternateText.GetValue();
				dataRow["CategoryID"] = current.CategoryID;
				if (current.CategoryID.HasValue)
				{
					// The continue comes before Rows.Add, so it discards the whole row, not just
					// the key. When CategoryID is null, the check is skipped and CategoryKey stays
					// DBNull.
					if (!categoryLookup.Contains(current.CategoryID.Value))
					{
						continue;
					}
					dataRow["CategoryKey"] = categoryLookup[current.CategoryID.Value].FirstOrDefault<Category>().CategoryKey;
				}
				// The "hh ... tt" format gives a 12-hour clock with the invariant culture's AM/PM
				// mark. For example, 14:05:09 local time is written as "02:05:09 PM".
				// ConvertTimeFromUtc throws if the value's Kind is Local.
				dataRow["CreateDate"] = TimeZoneInfo.ConvertTimeFromUtc(current.CreateDate, base.PortalSettings.TimeZone).ToString("yyyy-MM-dd hh:mm:ss tt", CultureInfo.InvariantCulture);
				dataRow["DisplayOrder"] = current.DisplayOrder;
				dataRow["Format"] = current.Format;
				dataRow["ProductID"] = current.ProductID;
				// Same rule as for categories: an unknown product drops the row, and a null
				// ProductID leaves ProductKey unset.
				if (current.ProductID.HasValue)
				{
					if (!productLookup.Contains(current.ProductID.Value))
					{
						continue;
					}
					dataRow["ProductKey"] = productLookup[current.ProductID.Value].FirstOrDefault<Product>().ProductKey;
				}
				dataRow["ProductVariantID"] = current.ProductVariantID;
				// Same rule again for variants. A row is only added after all three checks pass.
				if (current.ProductVariantID.HasValue)
				{
					if (!variantLookup.Contains(current.ProductVariantID.Value))
					{
						continue;
					}
					dataRow["ProductVariantKey"] = variantLookup[current.ProductVariantID.Value].FirstOrDefault<ProductVariant>().ProductVariantKey;
				}
				// Stored as a path relative to the home directory, such as "Media/" plus the file
				// name. It matches where the copy below places the file.
				dataRow["MediaFile"] = mediaFolder + current.MediaFile.GetValue();
				dataRow["UpdateDate"] = TimeZoneInfo.ConvertTimeFromUtc(current.UpdateDate, base.PortalSettings.TimeZone).ToString("yyyy-MM-dd hh:mm:ss tt", CultureInfo.InvariantCulture);
				dataTable.Rows.Add(dataRow);
				// The row is kept even when the source file does not exist, and in that case
				// nothing is copied. Overwrite is true, so a repeated export replaces earlier
				// copies. Any IO failure from File.Copy propagates out of the method.
				if (File.Exists(path + current.MediaFile.GetValue()))
				{
					File.Copy(path + current.MediaFile.GetValue(), mediaFolderPath + current.MediaFile.GetValue(), true);
				}
			}
			return dataTable;
		}

		/// <summary>
		/// Exports warehouses from GetActiveWarehouses, ordered by WarehouseID. It uses no lookups,
		/// skips no rows and copies no files.
		/// </summary>
		private DataTable GetWarehouseDataTable()
		{
			WarehouseController warehouseController = new WarehouseController();
			IQueryable<Warehouse> warehouses = warehouseController.GetActiveWarehouses(base.PortalId);
			IOrderedQueryable<Warehouse> orderedQueryable = warehouses.OrderBy((Warehouse warehouse) => warehouse.WarehouseID);
			DataTable dataTable = new DataTable();
			dataTable.Columns.Add("Crude");
			dataTable.Columns.Add("WarehouseID");
			dataTable.Columns.Add("WarehouseKey");
			dataTable.Columns.Add("City");
			dataTable.Columns.Add("CountryCode");
			dataTable.Columns.Add("CreateDate");
			dataTable.Columns.Add("Description");
			dataTable.Columns.Add("Email");
			dataTable.Columns.Add("Name");
			dataTable.Columns.Add("Phone");
			dataTable.Columns.Add("PostalCode");
			dataTable.Columns.Add("SellerID");
			dataTable.Columns.Add("Street");
			dataTable.Columns.Add("SubdivisionCode");
			dataTable.Columns.Add("UpdateDate");
			foreach (Warehouse current in orderedQueryable)
			{
				DataRow dataRow = dataTable.NewRow();
				// The first column, Crude, is always written as an empty string.
				dataRow["Crude"] = "";
				dataRow["WarehouseID"] = current.WarehouseID;
				dataRow["WarehouseKey"] = current.WarehouseKey;
				dataRow["City"] = current.City;
				dataRow["CountryCode"] = current.CountryCode;
				// Uses the same UTC-to-portal-time conversion and 12-hour format as the gallery
				// dates. A value whose Kind is Local makes ConvertTimeFromUtc throw.
				dataRow["CreateDate"] = TimeZoneInfo.ConvertTimeFromUtc(current.CreateDate, base.PortalSettings.TimeZone).ToString("yyyy-MM-dd hh:mm:ss tt", CultureInfo.InvariantCulture);
				dataRow["Description"] = current.Description.GetValue();
				dataRow["Email"] = current.Email;
				dataRow["Name"] = current.Name.GetValue();
				dataRow["Phone"] = current.Phone;
				dataRow["PostalCode"] = current.PostalCode;
				dataRow["SellerID"] = current.SellerID;
				dataRow["Street"] = current.Street;
				dataRow["SubdivisionCode"] = current.SubdivisionCode;
				dataRow["UpdateDate"] = TimeZoneInfo.ConvertTimeFromUtc(current.UpdateDate, base.PortalSettings.TimeZone).ToString("yyyy-MM-dd hh:mm:ss tt", CultureInfo.InvariantCulture);
				dataTable.Rows.Add(dataRow);
			}
			return dataTable;
		}
	}
}
