/*
 * Reads and writes Favorite rows, each linking a user to a product within a portal, and can keep a
 * per-portal copy of them in the DotNetNuke data cache. The query methods return LINQ queries over
 * the current data context. Insert, Update and Delete hide the base versions so that, when
 * Global.DataCacheActive is set, each write also updates the cache. The cache holds each favorite
 * under "Favorite{portal}_{id}", an id set under "FavoriteIDs{portal}", a user-to-ids map under
 * "FavoriteUserIDs{portal}", and loading and loaded flags. The cached reads build the id indexes
 * first, call LoadCache to fill the per-favorite entries, and then read those entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Web;
using System.Security.Cryptography;

using Fenrotor.Data.Linq;

using DotNetNuke.Services.Cache;
using DotNetNuke.Common.Utilities;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    public class FavoriteController : ControllerBase<Favorite, DataContextManager>
    {
        //*/ Constructors /*//

        public FavoriteController()
            : base() { }

        /// <summary>
        /// Runs the controller against a data context supplied by the caller instead of the one the
        /// base class would provide.
        /// </summary>
        public FavoriteController(System.Data.Linq.DataContext dataContext)
            : base(dataContext) { }

        #region Methods

        public Favorite GetFavorite(int favoriteID)
        {
            // Returns null when no row has this ID; the ID is not checked against any portal.
            return CurrentDataContext.GetTable<Favorite>().Where(f => f.FavoriteID == favoriteID).FirstOrDefault();
        }

        public Favorite GetFavoriteByUserProduct(int userID, int productID)
        {
            // Returns the first match, or null, if several rows share the same user and product
            // pair.
            return CurrentDataContext.GetTable<Favorite>().Where(f => f.UserID == userID && f.ProductID == productID).FirstOrDefault();
        }

        public IQueryable<Favorite> GetFavorites(int portalID)
        {
            // Returns a deferred query, so the database is hit only when the caller enumerates it.
            return CurrentDataContext.GetTable<Favorite>().Where(f => f.PortalID == portalID);
        }

        public IQueryable<Favorite> GetFavoritesByProduct(int productID)
        {
            return CurrentDataContext.GetTable<Favorite>().Where(f => f.ProductID == productID);
        }

        public IQueryable<Favorite> GetFavoritesByUser(int userID)
        {
            // Inner join with Product, so a favorite is dropped both when its product is marked
            // Deleted and when no product row matches its ProductID; the result is not filtered by
            // portal.
            return CurrentDataContext.GetTable<Favorite>().Join(CurrentDataContext.GetTable<Product>(),
                f => f.ProductID,
                p => p.ProductID,
                (f, p) => new { f, p }).Where(d => d.p.Deleted == false && d.f.UserID == userID).Select(d => d.f);
        }

        public ValidationResult ValidateEntity(Favorite f, int portalID)
        {
            // Validity depends only on the product: it must exist and belong to the given portal;
            // the favorite's own PortalID and UserID are not checked.
            Product product = new ProductController().GetProduct(f.ProductID);
            if (product == null || product.PortalID != portalID)
            {
                return new ValidationResult(ValidationType.InvalidFavoriteEntity, "Favorite does not exist.");
            }

            // Null means the favorite passed; callers must test for null rather than for a success
            // result.
            return null;
        }

        public Favorite Clone(Favorite source, int newProductID)
        {
            // Copies the source through its data contract, so the source instance and its tracked
            // state stay untouched.
            Favorite clone = source.CloneWithDataContract<Favorite>();

            // Resetting FavoriteID to 0 keeps the copy from carrying the source's key into Insert.
            clone.FavoriteID = 0;
            clone.ProductID = newProductID;
            clone.CreateDate = DateTime.UtcNow;
            // Calls this class's Insert, so the new copy is also added to the cache when caching
            // is active.
            Insert(clone);

            return clone;
        }

        public void DeleteFavoritesByUser(int userID)
        {
            // GetFavoritesByUser skips favorites whose product is deleted or missing, so those
            // rows are not removed here.
            foreach (Favorite favorite in GetFavoritesByUser(userID))
            {
                // Resolves to this class's Delete, so each removal also clears the favorite from
                // the cache indexes.
                Delete(favorite);
            }
        }

        public void DeleteFavoritesByProduct(int productID)
        {
            foreach (Favorite favorite in GetFavoritesByProduct(productID))
            {
                Delete(favorite);
            }
        }

        #endregion

        #region Caching

        /// <summary>
        /// Key layout example: portal 3 and favorite 42 give "Favorite3_42". On a cache miss the
        /// row is read from the database and a data-contract copy is cached and returned; a missing
        /// row is not cached, so every later call queries again.
        /// </summary>
        public Favorite GetCachedFavorite(int portalID, int favoriteID)
        {
            if (Global.DataCacheActive)
            {
                Favorite favorite = DataCache.GetCache<Favorite>("Favorite" +
                    portalID.ToString() + "_" + favoriteID.ToString());

                if (favorite == null)
                {
                    favorite = GetFavorite(favoriteID);

                    if (favorite != null)
                    {
                        // The copy, not the context-loaded entity, goes into the cache and is
                        // returned.
                        Favorite newFavorite = favorite.CloneWithDataContract<Favorite>();
                        DataCache.SetCache("Favorite" +
                            portalID.ToString() + "_" + favorite.FavoriteID.ToString(),
                            newFavorite, (DNNCacheDependency)null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                            System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
                        favorite = newFavorite;
                    }
                }

                return favorite;
            }
            else
            {
                // With caching off this falls back to a plain lookup, and portalID is ignored.
                return GetFavorite(favoriteID);
            }
        }

        /// <summary>
        /// When the cache has finished loading, every id in the set is resolved through
        /// GetCachedFavorite, which falls back to the database on a miss. While loading is still
        /// running, only entries already in the cache are returned, so the list can be partial.
        /// </summary>
        public IEnumerable<Favorite> GetCachedFavorites(int portalID)
        {
            if (Global.DataCacheActive)
            {
                // Cache the favorite ids so the favorites can be returned cached
                HashSet<int> ids = DataCache.GetCache<HashSet<int>>("FavoriteIDs" + portalID.ToString());
                if (ids == null)
                {
                    // The id set is built once from the database and reused until an insert, a
                    // delete or ClearCache changes it.
                    ids = new HashSet<int>(GetFavorites(portalID).Select(f => f.FavoriteID));
                    DataCache.SetCache("FavoriteIDs" + portalID.ToString(),
                        ids, (DNNCacheDependency)null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                        System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
                }

                // Starts the full load for this portal if it has not started yet; it may return
                // before the load is done when it runs in the background.
                LoadCache(portalID);

                List<Favorite> favorites = new List<Favorite>();
                if (IsCacheLoaded(portalID))
                {
                    foreach (int id in ids)
                        favorites.Add(GetCachedFavorite(portalID, id));
                }
                else {
                    foreach (int id in ids)
                    {
                        Favorite favorite = DataCache.GetCache<Favorite>("Favorite" +
                            portalID.ToString() + "_" + id.ToString());
                        if (favorite != null)
                            favorites.Add(favorite);
                    }
                }

                return favorites;
            }
            else
            {
                // With caching off the caller gets a deferred IQueryable instead of a materialized
                // list.
                return GetFavorites(portalID);
            }
        }

        /// <summary>
        /// Same two-phase read as GetCachedFavorites, but driven by the user-to-ids map; a user
        /// with no entry in the map gets an empty list.
        /// </summary>
        public List<Favorite> GetCachedFavoritesByUser(int portalID, int userID)
        {
            if (Global.DataCacheActive)
            {
                // Cache the favorite ids by user so the favorites can be returned cached
                Dictionary<int, List<int>> ids = DataCache.GetCache<Dictionary<int, List<int>>>("FavoriteUserIDs" + portalID.ToString());
                if (ids == null)
                {
                    // ToList runs the query before grouping, so the grouping happens in memory.
                    // Example: rows (user 5, id 1), (5, 2) and (7, 3) give {5: [1, 2], 7: [3]}.
                    ids = GetFavorites(portalID).Select(f => new KeyValuePair<int, int>(f.UserID, f.FavoriteID)).ToList().GroupBy(g => g.Key).ToDictionary(gr => gr.Key, gr => gr.Select(o => o.Value).ToList());
                    DataCache.SetCache("FavoriteUserIDs" + portalID.ToString(),
                        ids, (DNNCacheDependency)null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                        System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
                }

                LoadCache(portalID);

                List<Favorite> favorites = new List<Favorite>();
                if (!ids.ContainsKey(userID))
                    return favorites;

                if (IsCacheLoaded(portalID))
                {
                    foreach (int id in ids[userID])
                        favorites.Add(GetCachedFavorite(portalID, id));
                }
                else {
                    foreach (int id in ids[userID])
                    {
                        Favorite favorite = DataCache.GetCache<Favorite>("Favorite" +
                            portalID.ToString() + "_" + id.ToString());
                        if (favorite != null)
                            favorites.Add(favorite);
                    }
                }

                // ToList here returns a second copy of the list built above.
                return favorites.ToList();
            }
            else
            {
                // This path joins Product and drops favorites of deleted products, and it does not
                // filter by portalID.
                return GetFavoritesByUser(userID).ToList();
            }
        }

        /// <summary>
        /// These methods hide rather than override the base ones, so the cache is only kept in step
        /// when the call is made through a FavoriteController reference.
        /// </summary>
        public new void Delete(Favorite favorite)
        {
            if (Global.DataCacheActive)
            {
                // Cache entries are keyed by the favorite's own PortalID, so a favorite whose
                // PortalID differs from the one the reads use will not be found under that portal.
                DeleteCache(favorite.PortalID, favorite);
            }

            base.Delete(favorite);
        }

        public new void Insert(Favorite favorite)
        {
            // Runs before InsertCache so the cache key and the id lists use the FavoriteID as it
            // stands after the insert.
            base.Insert(favorite);

            if (Global.DataCacheActive)
            {
                InsertCache(favorite.PortalID, favorite);
            }
        }

        public new void Update(Favorite favorite)
        {
            // Base update comes first; the cache is refreshed only after it returns without
            // throwing.
            base.Update(favorite);

            if (Global.DataCacheActive)
            {
                UpdateCache(favorite.PortalID, favorite);
            }
        }

        public bool IsCacheLoaded(int portalID)
        {
            // Returns true only when the flag holds true; a missing flag, or caching being off,
            // both count as not loaded.
            if (!Global.DataCacheActive) return false;
            var value = DataCache.GetCache<bool?>("FavoriteLoaded" + portalID.ToString());
            if (value.HasValue && value == true)
                return true;
            return false;
        }

        public bool IsCacheLoading(int portalID)
        {
            // LoadCache stores false under the FavoriteLoading key when it starts a load, so a
            // stored false is what this reports as loading.
            if (!Global.DataCacheActive) return false;
            var value = DataCache.GetCache<bool?>("FavoriteLoading" + portalID.ToString());
            if (value.HasValue && value == false)
                return true;
            return false;
        }

        /// <summary>
        /// Stores a data-contract copy of the favorite, then adds its ID to the id set and the user
        /// map. Each index is read, removed and written back. An index that was not cached stays
        /// absent and is rebuilt from the database on the next cached read.
        /// </summary>
        public void InsertCache(int portalID, Favorite favorite)
        {
            DataCache.SetCache("Favorite" +
                portalID.ToString() + "_" + favorite.FavoriteID.ToString(), favorite.CloneWithDataContract<Favorite>(),
                (DNNCacheDependency)null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);

            HashSet<int> ids = DataCache.GetCache<HashSet<int>>("FavoriteIDs" + portalID.ToString());
            DataCache.RemoveCache("FavoriteIDs" + portalID.ToString());
            if (ids != null)
            {
                ids.Add(favorite.FavoriteID);
                DataCache.SetCache("FavoriteIDs" + portalID.ToString(),
                    ids, (DNNCacheDependency)null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                    System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
            }

            Dictionary<int, List<int>> userIDs = DataCache.GetCache<Dictionary<int, List<int>>>("FavoriteUserIDs" + portalID.ToString());
            DataCache.RemoveCache("FavoriteUserIDs" + portalID.ToString());
            if (userIDs != null)
            {
                // A user's first favorite creates that user's list in the map.
                if (!userIDs.ContainsKey(favorite.UserID))
                    userIDs[favorite.UserID] = new List<int>();
                // The Contains check keeps the ID from being listed twice if the same favorite is
                // inserted into the cache again.
                if (!userIDs[favorite.UserID].Contains(favorite.FavoriteID))
                    userIDs[favorite.UserID].Add(favorite.FavoriteID);

                DataCache.SetCache("FavoriteUserIDs" + portalID.ToString(),
                    userIDs, (DNNCacheDependency)null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                    System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
            }
        }

        /// <summary>
        /// Overwrites the cached copy and, only if the previously cached copy shows a different
        /// UserID, moves the ID from the old user's list to the new one. When there was no old
        /// cached copy, the user map is left unchanged. The id set needs no change because the ID
        /// stays the same.
        /// </summary>
        public void UpdateCache(int portalID, Favorite favorite)
        {
            Favorite oldfavorite = DataCache.GetCache<Favorite>("Favorite" +
                portalID.ToString() + "_" + favorite.FavoriteID.ToString());

            // Removes a key under the FavoriteExpire prefix for this favorite before the entry is
            // rewritten.
            DataCache.RemoveCache("FavoriteExpire" +
                portalID.ToString() + "_" + favorite.FavoriteID.ToString());
            DataCache.SetCache("Favorite" +
                portalID.ToString() + "_" + favorite.FavoriteID.ToString(), favorite.CloneWithDataContract<Favorite>(),
                (DNNCacheDependency)null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);

            if (oldfavorite != null && oldfavorite.UserID != favorite.UserID)
            {
                Dictionary<int, List<int>> userIDs = DataCache.GetCache<Dictionary<int, List<int>>>("FavoriteUserIDs" + portalID.ToString());
                DataCache.RemoveCache("FavoriteUserIDs" + portalID.ToString());
                if (userIDs != null)
                {
                    if (!userIDs.ContainsKey(favorite.UserID))
                        userIDs[favorite.UserID] = new List<int>();
                    if (!userIDs[favorite.UserID].Contains(favorite.FavoriteID))
                        userIDs[favorite.UserID].Add(favorite.FavoriteID);

                    // The old user's list may be left empty but is kept in the map.
                    if (userIDs.ContainsKey(oldfavorite.UserID))
                        userIDs[oldfavorite.UserID].Remove(favorite.FavoriteID);

                    DataCache.SetCache("FavoriteUserIDs" + portalID.ToString(),
                        userIDs, (DNNCacheDependency)null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                        System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
                }
            }
        }

        /// <summary>
        /// Removes the entry and its ID from both indexes. If the favorite's UserID differs from
        /// the one the map holds it under, its ID stays in the map, and cached reads then skip it
        /// or fetch it from the database.
        /// </summary>
        public void DeleteCache(int portalID, Favorite favorite)
        {
            DataCache.RemoveCache("Favorite" +
                portalID.ToString() + "_" + favorite.FavoriteID.ToString());

            HashSet<int> ids = DataCache.GetCache<HashSet<int>>("FavoriteIDs" + portalID.ToString());
            DataCache.RemoveCache("FavoriteIDs" + portalID.ToString());
            if (ids != null)
            {
                ids.Remove(favorite.FavoriteID);
                DataCache.SetCache("FavoriteIDs" + portalID.ToString(),
                    ids, (DNNCacheDependency)null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                    System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
            }

            Dictionary<int, List<int>> userIDs = DataCache.GetCache<Dictionary<int, List<int>>>("FavoriteUserIDs" + portalID.ToString());
            DataCache.RemoveCache("FavoriteUserIDs" + portalID.ToString());
            if (userIDs != null)
            {
                if (userIDs.ContainsKey(favorite.UserID))
                    userIDs[favorite.UserID].Remove(favorite.FavoriteID);

                DataCache.SetCache("FavoriteUserIDs" + portalID.ToString(),
                    userIDs, (DNNCacheDependency)null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                    System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
            }
        }

        /// <summary>
        /// Clears the per-favorite entries listed in the id set, the set itself and both load
        /// flags, so the next cached read rebuilds the set and reloads. Entries whose IDs are
        /// missing from the set, and the FavoriteUserIDs map, are left in the cache.
        /// </summary>
        public void ClearCache(int portalID)
        {
            HashSet<int> ids = DataCache.GetCache<HashSet<int>>("FavoriteIDs" + portalID.ToString());
            if (ids != null)
            {
                foreach (int id in ids)
                    DataCache.RemoveCache("Favorite" +
                        portalID.ToString() + "_" + id.ToString());
            }
            DataCache.RemoveCache("FavoriteIDs" + portalID.ToString());

            DataCache.RemoveCache("FavoriteLoading" + portalID.ToString());
            DataCache.RemoveCache("FavoriteLoaded" + portalID.ToString());
        }

        /// <summary>
        /// Loads every favorite of the portal into the cache once. Any stored value under
        /// FavoriteLoaded, not only true, skips the load. A per-portal lock plus the
        /// FavoriteLoading marker keep concurrent callers from starting a second load.
        /// </summary>
        public void LoadCache(int portalID)
        {
            if (!DataCache.GetCache<bool?>("FavoriteLoaded" + portalID.ToString()).HasValue)
            {
                object syncLock;
                // The shared dictionary is only touched under its own lock, since several requests
                // can reach this at once.
                lock (syncLocks)
                {
                    if (!syncLocks.TryGetValue(portalID, out syncLock))
                        syncLocks[portalID] = syncLock = new object();
                }

                // If the lock is not taken within Global.LockTimeout, the method returns without
                // loading, and callers go on with whatever is cached.
                if (Monitor.TryEnter(syncLock, Global.LockTimeout))
                {
                    try
                    {
                        // Checked under the lock: once the marker is set, later callers skip the
                        // load, even after a background load has released the lock.
                        if (!DataCache.GetCache<bool?>("FavoriteLoading" + portalID.ToString()).HasValue)
                        {
                            DataCache.SetCache("FavoriteLoading" +
                                portalID.ToString(), false, (DNNCacheDependency)null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                                System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);

                            // In async mode the lock is released as soon as the task is queued, so
                            // the caller does not wait for the load.
                            if (Global.DataCacheAsync)
                            {
                                System.Threading.Tasks.Task.Run(() =>
                                {
                                    try
                                    {
                                    // Suppressing any ambient transaction keeps the bulk read out
                                    // of a transaction the caller may have open; a separate data
                                    // context is used because this runs on another thread.
                                    using (new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
                                    {
                                        using (System.Data.Linq.DataContext dataContext = new DataContextManager().GetDataContext(false))
                                        {
                                            IOrderedQueryable<Favorite> favorites = dataContext.GetTable<Favorite>().Where(f => f.PortalID == portalID).OrderBy(f => f.FavoriteID);
                                            int skip = 0;
                                            int count = favorites.Count();
                                            // Batch size is a fraction of the row count once the
                                            // count reaches Global.DataCacheAsyncMinCount; below
                                            // that, a single batch takes everything. Example:
                                            // count 1000, min count 500 and fetch size 0.1 give
                                            // take 100 and 10 iterations.
                                            int take = Global.DataCacheAsyncMinCount <= count ? (int)System.Math.Round(Global.DataCacheAsyncFetchSize * count) : Int32.MaxValue;

                                            // Rounding up covers the remainder. Example: count
                                            // 1050 with take 105 gives 10 full batches, while take
                                            // 100 would give ceiling(10.5) = 11.
                                            int iterations = (int)System.Math.Ceiling((double)count / (double)take);
                                            for (int i = 0; i < iterations; i++)
                                            {
                                                // The OrderBy on FavoriteID keeps Skip and Take
                                                // paging stable between batches.
                                                foreach (Favorite favorite in favorites.Skip(skip).Take(take))
                                                {
                                                    DataCache.SetCache("Favorite" +
                                                        portalID.ToString() + "_" + favorite.FavoriteID.ToString(),
                                                        favorite, (DNNCacheDependency)null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                                                        System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);

                                                    // Advancing by one for each cached row moves the
                                                    // next page's start past every row already stored.
                                                    skip += 1;
                                                }
                                            }

                                            // Set only after all batches are stored; until then
                                            // the cached reads return only entries already in the
                                            // cache.
                                            DataCache.SetCache("FavoriteLoaded" +
                                                portalID.ToString(), true, (DNNCacheDependency)null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                                                System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
                                        }
                                    }
                                    }
                                    catch (Exception)
                                    {
                                        // Clearing the marker on failure lets a later LoadCache
                                        // call start the load again; FavoriteLoaded stays unset.
                                        DataCache.RemoveCache("FavoriteLoading" + portalID.ToString());
                                    }
                                });
                            }
                            else
                            {
                                using (new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
                                {
                                    using (System.Data.Linq.DataContext dataContext = new DataContextManager().GetDataContext(false))
                                    {
                                        // The synchronous path stores every row in one pass and
                                        // returns only after FavoriteLoaded is set.
                                        foreach (Favorite favorite in dataContext.GetTable<Favorite>().Where(f => f.PortalID == portalID))
                                        {
                                            DataCache.SetCache("Favorite" +
                                                portalID.ToString() + "_" + favorite.FavoriteID.ToString(),
                                                favorite, (DNNCacheDependency)null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                                                System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
                                        }

                                        DataCache.SetCache("FavoriteLoaded" +
                                            portalID.ToString(), true, (DNNCacheDependency)null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                                            System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Released in finally so an exception during a synchronous load does not
                        // leave the portal's lock held.
                        Monitor.Exit(syncLock);
                    }
                }
            }
        }

        // Dictionary so it works with multiple portals
        private static Dictionary<int, object> syncLocks = new Dictionary<int, object>();
        #endregion
    }
}
