/*
 * Builds three untyped tables for a catalog export: product reviews, related products and required
 * products. Each method takes its source records either for one product or variant, when ProductID
 * or ProductVariantID is set, or for the whole portal, and sorts them by their own ID. It then
 * indexes the portal's active products or variants by ID to look up keys. A row whose referenced
 * item is not in that active set is filled but never added, so each table holds only records
 * linked to active items. Dates are shifted from UTC to the portal time zone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec
{
	public partial class CatalogExportControl : StorefrontPortalModuleBase
	{
		/// <summary>
		/// Returns one row per review of an active product, with an empty Action column first and
		/// dates as text in the portal time zone.
		/// </summary>
		private DataTable GetProductReviewDataTable()
		{
			ProductController objProducts = new ProductController();
			IEnumerable<ProductReview> productReviews;
			if (ProductID != null)
			{
				var product = objProducts.GetProduct((int)ProductID);
				// The single-product path checks that the product is not deleted and belongs to
				// this portal before reading its reviews; the portal-wide path has no such check
				// because it already filters by PortalId.
				if (product.Deleted || product.PortalID != PortalId)
				{
					throw new ArgumentException("ExceptionMessage");
				}
				productReviews = new ProductReviewController().GetProductReviewsByProduct((int)ProductID).OrderBy(pr => pr.ProductReviewID);
			}
			else
			{
				productReviews = new ProductReviewController().GetProductReviewsByPortal(PortalId).OrderBy(pr => pr.ProductReviewID);
			}
			// A lookup accepts repeated IDs without throwing, and the code below always takes the
			// first match, so a duplicate product ID yields that product's first key.
			var products = objProducts.GetActiveProducts(PortalId).ToLookup(p => p.ProductID);
			var tbl = new DataTable();
			// Columns added by name alone hold strings, so every value stored below, such as the
			// Approved flag or the IDs, is kept as its string form.
			tbl.Columns.Add("Column.Action");
			tbl.Columns.Add("Column.ProductReviewID");
			tbl.Columns.Add("Column.Approved");
			tbl.Columns.Add("Column.Comment");
			tbl.Columns.Add("Column.CreateDate");
			tbl.Columns.Add("Column.Email");
			tbl.Columns.Add("Column.FirstName");
			tbl.Columns.Add("Column.LastName");
			tbl.Columns.Add("Column.OverallRating");
			tbl.Columns.Add("Column.ProductID");
			tbl.Columns.Add("Column.ProductKey");
			tbl.Columns.Add("Column.Title");
			tbl.Columns.Add("Column.UpdateDate");
			tbl.Columns.Add("Column.UserHostAddress");
			tbl.Columns.Add("Column.UserID");
			foreach (var productReview in productReviews)
			{
				var tblRow = tbl.NewRow();
				tblRow["Column.Action"] = "";
				tblRow["Column.ProductReviewID"] = productReview.ProductReviewID;
				tblRow["Column.Approved"] = productReview.Approved;
				tblRow["Column.Comment"] = ContentLocale.GetValue(productReview.Comment);
				// ConvertTimeFromUtc treats CreateDate as UTC and returns it as time in the portal
				// zone before formatting.
				tblRow["Column.CreateDate"] = TimeZoneInfo.ConvertTimeFromUtc(productReview.CreateDate, PortalSettings.TimeZone).ToString("DateTimeFormat");
				tblRow["Column.Email"] = productReview.Email;
				tblRow["Column.FirstName"] = productReview.FirstName;
				tblRow["Column.LastName"] = productReview.LastName;
				tblRow["Column.OverallRating"] = productReview.OverallRating;
				tblRow["Column.ProductID"] = productReview.ProductID;
				// A review whose product is inactive or outside the portal is dropped. Title,
				// UpdateDate, UserHostAddress and UserID are only filled here because the row is
				// discarded otherwise.
				if (products.Contains(productReview.ProductID))
				{
					tblRow["Column.ProductKey"] = products[productReview.ProductID].FirstOrDefault().ProductKey;
					tblRow["Column.Title"] = ContentLocale.GetValue(productReview.Title);
					tblRow["Column.UpdateDate"] = TimeZoneInfo.ConvertTimeFromUtc(productReview.UpdateDate, PortalSettings.TimeZone).ToString("DateTimeFormat");
					tblRow["Column.UserHostAddress"] = productReview.UserHostAddress;
					tblRow["Column.UserID"] = productReview.UserID;
					tbl.Rows.Add(tblRow);
				}
			}
			return tbl;
		}

		/// <summary>
		/// Returns one row per product relation whose two products are both active in this portal.
		/// Unlike the review export, the single-product path does not check whether the product is
		/// deleted or in another portal.
		/// </summary>
		private DataTable GetRelatedProductDataTable()
		{
			IEnumerable<RelatedProduct> relatedProducts;
			if (ProductID != null)
			{
				relatedProducts = new RelatedProductController().GetRelatedProductsByProduct((int)ProductID).OrderBy(pr => pr.RelatedProductID);
			}
			else
			{
				relatedProducts = new RelatedProductController().GetRelatedProducts(PortalId).OrderBy(pr => pr.RelatedProductID);
			}
			var products = new ProductController().GetActiveProducts(PortalId).ToLookup(p => p.ProductID);
			var tbl = new DataTable();
			tbl.Columns.Add("Column.Action");
			tbl.Columns.Add("Column.RelatedProductID");
			tbl.Columns.Add("Column.CreateDate");
			tbl.Columns.Add("Column.ProductID");
			tbl.Columns.Add("Column.ProductKey");
			tbl.Columns.Add("Column.RelationProductID");
			tbl.Columns.Add("Column.RelationProductKey");
			foreach (var relatedProduct in relatedProducts)
			{
				var tblRow = tbl.NewRow();
				tblRow["Column.Action"] = "";
				tblRow["Column.RelatedProductID"] = relatedProduct.RelatedProductID;
				tblRow["Column.CreateDate"] = TimeZoneInfo.ConvertTimeFromUtc(relatedProduct.CreateDate, PortalSettings.TimeZone).ToString("DateTimeFormat");
				tblRow["Column.ProductID"] = relatedProduct.ProductID;
				if (products.Contains(relatedProduct.ProductID))
				{
					tblRow["Column.ProductKey"] = products[relatedProduct.ProductID].FirstOrDefault().ProductKey;
					tblRow["Column.RelationProductID"] = relatedProduct.RelationProductID;
					// Both sides must resolve. For example, if product 5 is related to product 9
					// and 9 is inactive, the row gets 5's key but is never added.
					if (products.Contains(relatedProduct.RelationProductID))
					{
						tblRow["Column.RelationProductKey"] = products[relatedProduct.RelationProductID].FirstOrDefault().ProductKey;
						tbl.Rows.Add(tblRow);
					}
				}
			}
			return tbl;
		}

		/// <summary>
		/// Returns required-product links keyed by product variant rather than product. Both the
		/// owning variant and the required variant must be among the portal's active variants for a
		/// row to be added.
		/// </summary>
		private DataTable GetRequiredProductDataTable()
		{
			IEnumerable<RequiredProduct> requiredProducts;
			if (ProductVariantID != null)
			{
				requiredProducts = new RequiredProductController().GetRequiredProductsByProductVariant((int)ProductVariantID).OrderBy(rp => rp.RequiredProductID);
			}
			else
			{
				requiredProducts = new RequiredProductController().GetRequiredProducts(PortalId).OrderBy(rp => rp.RequiredProductID);
			}
			var productVariants = new ProductVariantController().GetActiveProductVariantsByPortal(PortalId).ToLookup(pv => pv.ProductVariantID);
			var tbl = new DataTable();
			tbl.Columns.Add("Column.Action");
			tbl.Columns.Add("Column.RequiredProductID");
			tbl.Columns.Add("Column.CreateDate");
			tbl.Columns.Add("Column.DeferDate");
			tbl.Columns.Add("Column.DeferInterval");
			tbl.Columns.Add("Column.DeferIntervalType");
			tbl.Columns.Add("Column.ProductVariantID");
			tbl.Columns.Add("Column.ProductVariantKey");
			tbl.Columns.Add("Column.Published");
			tbl.Columns.Add("Column.Quantity");
			tbl.Columns.Add("Column.RequiredProductVariantID");
			tbl.Columns.Add("Column.RequiredProductVariantKey");
			tbl.Columns.Add("Column.UpdateDate");
			foreach (var requiredProduct in requiredProducts)
			{
				var tblRow = tbl.NewRow();
				tblRow["Column.Action"] = "";
				tblRow["Column.RequiredProductID"] = requiredProduct.RequiredProductID;
				tblRow["Column.CreateDate"] = TimeZoneInfo.ConvertTimeFromUtc(requiredProduct.CreateDate, PortalSettings.TimeZone).ToString("DateTimeFormat");
				// DeferDate is optional. It is converted and formatted only when present;
				// otherwise the cell gets null.
				tblRow["Column.DeferDate"] = requiredProduct.DeferDate != null ? TimeZoneInfo.ConvertTimeFromUtc((DateTime)requiredProduct.DeferDate, PortalSettings.TimeZone).ToString("DateTimeFormat") : null;
				tblRow["Column.DeferInterval"] = requiredProduct.DeferInterval;
				tblRow["Column.DeferIntervalType"] = requiredProduct.DeferIntervalType;
				tblRow["Column.ProductVariantID"] = requiredProduct.ProductVariantID;
				if (productVariants.Contains(requiredProduct.ProductVariantID))
				{
					tblRow["Column.ProductVariantKey"] = productVariants[requiredProduct.ProductVariantID].FirstOrDefault().ProductVariantKey;
					tblRow["Column.Published"] = requiredProduct.Published;
					tblRow["Column.Quantity"] = requiredProduct.Quantity;
					tblRow["Column.RequiredProductVariantID"] = requiredProduct.RequiredProductVariantID;
					// If the required variant is inactive, the row is dropped even though the
					// owning variant's key and the quantity are already set.
					if (productVariants.Contains(requiredProduct.RequiredProductVariantID))
					{
						tblRow["Column.RequiredProductVariantKey"] = productVariants[requiredProduct.RequiredProductVariantID].FirstOrDefault().ProductVariantKey;
						tblRow["Column.UpdateDate"] = TimeZoneInfo.ConvertTimeFromUtc(requiredProduct.UpdateDate, PortalSettings.TimeZone).ToString("DateTimeFormat");
						tbl.Rows.Add(tblRow);
					}
				}
			}
			return tbl;
		}
	}
}
