/*
 * GalleryController answers gallery lookups by portal, category, product or variant, and it picks
 * the default image for one or many products. The uncached methods return deferred LINQ to SQL
 * queries on CurrentDataContext, sorted by DisplayOrder, while the cached ones filter in memory
 * the per-portal list that CatalogCache keeps under CacheName. Every default pick goes through
 * Default, which runs in memory on rows already loaded. RemoveCache clears the portal's entry in
 * CatalogCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Fenrotor.Data.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Media of categories, products and variants, in display order. The default gallery of a
    /// product or variant is its first enabled still image, featured ones first.
    /// </summary>
    public class GalleryController : ControllerBase<Gallery, DataContextManager>
    {
        /// <summary>
        /// Key under which the per-portal gallery list is kept in CatalogCache; GetCachedGalleries
        /// and RemoveCache must use the same key.
        /// </summary>
        private const string CacheName = "Galleries";

        public GalleryController() { }

        /// <summary>
        /// Passes an existing DataContext to the base, so the queries below run against that
        /// context.
        /// </summary>
        public GalleryController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public IQueryable<Gallery> GetGalleries(int portalID)
        {
            // Nothing runs here; the query executes when the caller enumerates it.
            return this.CurrentDataContext.GetTable<Gallery>().Where(g => g.PortalID == portalID).OrderBy(g => g.DisplayOrder);
        }

        public IQueryable<Gallery> GetGalleriesByCategory(int categoryID)
        {
            // The comparison is lifted over the nullable key, so rows with a NULL CategoryID never
            // match.
            return this.CurrentDataContext.GetTable<Gallery>().Where(g => g.CategoryID == categoryID).OrderBy(g => g.DisplayOrder);
        }

        public IQueryable<Gallery> GetGalleriesByCategories(List<int> categoryIDs)
        {
            // The null guard allows .Value to be read, and Contains becomes an IN list over
            // categoryIDs; an empty list matches no rows.
            return this.CurrentDataContext.GetTable<Gallery>().Where(g => g.CategoryID != null && categoryIDs.Contains(g.CategoryID.Value)).OrderBy(g => g.DisplayOrder);
        }

        /// <summary>
        /// The product's own galleries (not its variants'). The format type names a display size;
        /// every entry serves each size.
        /// </summary>
        public IQueryable<Gallery> GetGalleriesByProduct(int productID)
        {
            // ProductVariantID == null keeps variant-level rows out, so only entries attached to
            // the product itself come back.
            return this.CurrentDataContext.GetTable<Gallery>().Where(g => g.ProductID == productID && g.ProductVariantID == null).OrderBy(g => g.DisplayOrder);
        }

        public IQueryable<Gallery> GetGalleriesByProductVariant(int productVariantID)
        {
            return this.CurrentDataContext.GetTable<Gallery>().Where(g => g.ProductVariantID == productVariantID).OrderBy(g => g.DisplayOrder);
        }

        public IQueryable<Gallery> GetGalleriesByProduct(int productID, GalleryFormatType formatType)
        {
            return this.CurrentDataContext.GetTable<Gallery>().Where(g => g.ProductID == productID && g.ProductVariantID == null).OrderBy(g => g.DisplayOrder);
        }

        public IQueryable<Gallery> GetGalleriesByProductVariant(int productVariantID, GalleryFormatType formatType)
        {
            return this.CurrentDataContext.GetTable<Gallery>().Where(g => g.ProductVariantID == productVariantID).OrderBy(g => g.DisplayOrder);
        }

        /// <summary>
        /// Keeps enabled still images, puts featured ones first (true sorts above false when
        /// descending), then takes the lowest DisplayOrder; for example, unfeatured order 1 and
        /// featured order 5 give the featured one, and with no qualifying row the result is null.
        /// </summary>
        private static Gallery Default(IEnumerable<Gallery> galleries)
        {
            return galleries.Where(g => g.Enabled && g.Format == (int)Gallery.MediaFormat.StillImage).OrderByDescending(g => g.Featured).ThenBy(g => g.DisplayOrder).FirstOrDefault();
        }

        public Gallery GetDefaultGalleryByProduct(int productID, GalleryFormatType formatType)
        {
            // ToList loads the product's rows first, so the selection in Default runs in memory
            // rather than in SQL.
            return Default(this.GetGalleriesByProduct(productID, formatType).ToList());
        }

        public Gallery GetDefaultGalleryByProductVariant(int productVariantID, GalleryFormatType formatType)
        {
            return Default(this.GetGalleriesByProductVariant(productVariantID, formatType).ToList());
        }

        public List<Gallery> GetDefaultGalleriesByProducts(List<int> productIDs, GalleryFormatType formatType)
        {
            // One query loads the product-level rows of every requested product at once, instead
            // of one query per product.
            var galleries = this.CurrentDataContext.GetTable<Gallery>().Where(g => g.ProductID != null && productIDs.Contains(g.ProductID.Value) && g.ProductVariantID == null).ToList();
            // Grouping per product yields at most one default each, and products with no enabled
            // still image are dropped, so the list can be shorter than productIDs.
            return galleries.GroupBy(g => g.ProductID).Select(Default).Where(g => g != null).ToList();
        }

        public List<Gallery> GetCachedGalleries(int portalID)
        {
            // The lambda supplies the query that builds the list from a data context; the list
            // returned is whatever CatalogCache.GetList gives for this portal under CacheName.
            return CatalogCache.GetList<Gallery>(CacheName, portalID, dc => dc.GetTable<Gallery>().Where(g => g.PortalID == portalID).OrderBy(g => g.DisplayOrder));
        }

        public List<Gallery> GetCachedGalleriesByProduct(int portalID, int productID)
        {
            // Filtering runs over the cached list in memory and returns a new list, with the
            // cached DisplayOrder order kept.
            return this.GetCachedGalleries(portalID).Where(g => g.ProductID == productID && g.ProductVariantID == null).ToList();
        }

        public List<Gallery> GetCachedGalleriesByProductVariant(int portalID, int productVariantID)
        {
            return this.GetCachedGalleries(portalID).Where(g => g.ProductVariantID == productVariantID).ToList();
        }

        public List<Gallery> GetCachedGalleriesByCategories(int portalID, List<int> categoryIDs)
        {
            return this.GetCachedGalleries(portalID).Where(g => g.CategoryID != null && categoryIDs.Contains(g.CategoryID.Value)).ToList();
        }

        public List<Gallery> GetCachedDefaultGalleriesByProducts(int portalID, List<int> productIDs, GalleryFormatType formatType)
        {
            // The HashSet gives constant-time lookups while scanning every cached row, and
            // duplicate IDs in productIDs collapse into one entry.
            var ids = new HashSet<int>(productIDs);
            // Same selection as GetDefaultGalleriesByProducts, but over the cached rows: at most
            // one default per product, and products without a qualifying image are left out.
            return this.GetCachedGalleries(portalID).Where(g => g.ProductID != null && ids.Contains(g.ProductID.Value) && g.ProductVariantID == null)
                .GroupBy(g => g.ProductID).Select(Default).Where(g => g != null).ToList();
        }

        public void RemoveCache(int portalID)
        {
            // Clears this portal's CacheName entry, the one GetCachedGalleries reads.
            CatalogCache.Remove(portalID, CacheName);
        }
    }
}
