/*
 * Reads and checks product reviews through one data context, either straight from the
 * ProductReview table or from a per-portal cached list of approved reviews. The direct methods
 * build queries on CurrentDataContext and see every review. The Cached methods filter one list
 * that CatalogCache holds under CacheName and the portal ID. DeleteCachedProductReview and
 * RemoveCache drop that list, and changes made any other way reach cached ratings and counts only
 * after RemoveCache. ValidateEntity checks a review before it is saved and uses the uncached
 * counts for the per-reviewer limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Fenrotor.Data.Dnn;
using Fenrotor.Data.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Reviews of products. Ratings and counts take approved reviews only.
    /// </summary>
    public class ProductReviewController : ControllerBase<ProductReview, DataContextManager>
    {
        /// <summary>
        /// The cache key shared by the cached read and both Remove calls, so all three must use
        /// this same name.
        /// </summary>
        private const string CacheName = "ApprovedProductReviews";

        public ProductReviewController() { }

        public ProductReviewController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public ProductReview GetProductReview(int productReviewID)
        {
            // Returns null when no review has this ID.
            return this.CurrentDataContext.GetTable<ProductReview>().Where(r => r.ProductReviewID == productReviewID).FirstOrDefault();
        }

        public IQueryable<ProductReview> GetProductReviewsByPortal(int portalID)
        {
            // Returns a deferred query, so filters a caller adds still run in the database.
            return this.CurrentDataContext.GetTable<ProductReview>().Where(r => r.PortalID == portalID);
        }

        public IQueryable<ProductReview> GetProductReviewsByProduct(int productID)
        {
            return this.CurrentDataContext.GetTable<ProductReview>().Where(r => r.ProductID == productID);
        }

        public int GetProductReviewsCountByProductAndUser(int productID, int userID)
        {
            // Counts every review of the product by this user, approved or not, because it builds
            // on the unfiltered product query.
            return this.GetProductReviewsByProduct(productID).Count(r => r.UserID == userID);
        }

        public int GetProductReviewsCountByProductAndUserHostAddress(int productID, string userHostAddress)
        {
            return this.GetProductReviewsByProduct(productID).Count(r => r.UserHostAddress == userHostAddress);
        }

        /// <summary>
        /// The mean approved rating, 0 without reviews.
        /// </summary>
        public double GetProductAverageOverallRating(int productID)
        {
            // Only the ratings are fetched; the empty check is needed because Average throws on an
            // empty sequence. For example, approved ratings 4, 5 and 3 give 4.0.
            var ratings = this.GetProductReviewsByProduct(productID).Where(r => r.Approved).Select(r => r.OverallRating).ToList();
            return ratings.Count == 0 ? 0D : ratings.Average();
        }

        /// <summary>
        /// Mean approved rating by product ID; products without reviews are left out.
        /// </summary>
        public Dictionary<int, double> GetProductAverageOverallRatings(List<int> productIDs)
        {
            // Contains becomes a SQL IN filter, while grouping and averaging run in memory after
            // ToList. Duplicate IDs in the list change nothing.
            return this.CurrentDataContext.GetTable<ProductReview>().Where(r => r.Approved && productIDs.Contains(r.ProductID))
                .Select(r => new { r.ProductID, r.OverallRating }).ToList()
                .GroupBy(r => r.ProductID).ToDictionary(g => g.Key, g => g.Average(r => (double)r.OverallRating));
        }

        private List<ProductReview> GetCachedApprovedProductReviews(int portalID)
        {
            return CatalogCache.GetList<ProductReview>(CacheName, portalID, dc => dc.GetTable<ProductReview>().Where(r => r.PortalID == portalID && r.Approved));
        }

        public double GetCachedProductAverageOverallRating(int portalID, int productID)
        {
            // Filters the cached list in memory, so no query runs once the portal's list is
            // cached.
            var ratings = this.GetCachedApprovedProductReviews(portalID).Where(r => r.ProductID == productID).ToList();
            return ratings.Count == 0 ? 0D : ratings.Average(r => (double)r.OverallRating);
        }

        public Dictionary<int, double> GetCachedProductAverageOverallRatings(int portalID, List<int> productIDs)
        {
            // The set removes duplicate IDs and makes each membership test cheap while the cached
            // list is scanned.
            var ids = new HashSet<int>(productIDs);
            return this.GetCachedApprovedProductReviews(portalID).Where(r => ids.Contains(r.ProductID))
                .GroupBy(r => r.ProductID).ToDictionary(g => g.Key, g => g.Average(r => (double)r.OverallRating));
        }

        public int GetCachedProductReviewCount(int portalID, int productID)
        {
            // Only approved reviews are counted here, unlike the per-user counts used in
            // validation.
            return this.GetCachedApprovedProductReviews(portalID).Count(r => r.ProductID == productID);
        }

        public void DeleteCachedProductReview(int portalID, ProductReview productReview)
        {
            this.Delete(productReview);
            // Drops the portal's cached list so cached averages and counts no longer include the
            // deleted review.
            CatalogCache.Remove(portalID, CacheName);
        }

        public void RemoveCache(int portalID)
        {
            CatalogCache.Remove(portalID, CacheName);
        }

        /// <summary>
        /// A review needs a product of the portal, a rating from 1 to 5 and a title, and the
        /// reviewer may not go over the configured number of reviews per product.
        /// </summary>
        public ValidationResult ValidateEntity(ProductReview review, int portalID)
        {
            var product = new ProductController(this.CurrentDataContext).GetProduct(review.ProductID);
            // The review's portal, the product's existence and the product's portal must all match
            // portalID.
            if (review.PortalID != portalID || product == null || product.PortalID != portalID)
                return new ValidationResult(ValidationType.InvalidProductReviewEntity, "Product is not valid.");
            // The bounds are inclusive, so 1 and 5 pass and 0 or 6 fail.
            if (review.OverallRating < 1 || review.OverallRating > 5)
                return new ValidationResult(ValidationType.InvalidProductReviewEntity, "Rating must be from 1 to 5.");
            if (string.IsNullOrEmpty(ContentLocale.GetValue(review.Title, true)))
                return new ValidationResult(ValidationType.InvalidProductReviewEntity, "Title is required.");

            // The limit applies only to new reviews (ID 0), so editing an existing review never
            // hits it.
            if (review.ProductReviewID == 0)
            {
                var max = new ConfigurationController().GetCachedConfigurationByPortal(portalID).ProductReviewsUserMaxReview;
                // A signed-in user (UserID above 0) is counted by ID, and anyone else by host
                // address.
                var count = review.UserID != null && review.UserID > 0
                    ? this.GetProductReviewsCountByProductAndUser(review.ProductID, review.UserID.Value)
                    : this.GetProductReviewsCountByProductAndUserHostAddress(review.ProductID, review.UserHostAddress);
                // A max of 0 or less means no limit. With max 2, a reviewer who already has 2
                // reviews is refused.
                if (max > 0 && count >= max)
                    return new ValidationResult(ValidationType.InvalidProductReviewEntity, "You have already reviewed this product.");
            }

            // A null result means the review passed every check.
            return null;
        }
    }
}
