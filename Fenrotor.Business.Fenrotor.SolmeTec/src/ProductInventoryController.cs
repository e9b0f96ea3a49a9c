using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Transactions;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework;
using DotNetNuke.Services.Localization;

using Fenrotor;
using Fenrotor.Data.Dnn;
using Fenrotor.Data.Linq;
using CacheKeys = Fenrotor.Business.Fenrotor.SolmeTec.Global.CacheKeys;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	/// <summary>
	/// Represents a business logic layer (BLL) controller for the Fenrotor Product Inventory entity.
	/// </summary>
	public class ProductInventoryController : ControllerBase<ProductInventory, DataContextManager>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Fenrotor.Business.Fenrotor.SolmeTec.ProductInventoryController"/> class.
		/// </summary>
		/// <remarks>A new <see cref="System.Data.Linq.DataContext"/> object will be created and committed when a call to the <see cref="Fenrotor.Data.Linq.ControllerBase{TEntity}.UpdateDatabase"/> method is made.</remarks>
		public ProductInventoryController()
			: base()
		{ }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Fenrotor.Business.Fenrotor.SolmeTec.ProductInventoryController"/> class.
		/// </summary>
		/// <param name="dataContext">The persistence context.</param>
		/// <remarks>This constructor does not create a new <see cref="System.Data.Linq.DataContext"/> but uses an existing <see cref="System.Data.Linq.DataContext"/>. The <see cref="System.Data.Linq.DataContext"/> will NOT automatically be committed when a call to the <see cref="Fenrotor.Data.Linq.ControllerBase{TEntity}.UpdateDatabase"/> method is made. Changes to the data may be committed using the supplied <see cref="System.Data.Linq.DataContext"/>.</remarks>
		public ProductInventoryController(System.Data.Linq.DataContext dataContext)
			: base(dataContext)
		{ }
			
		/// <summary>
		/// Gets the product inventory containing the specified product inventory ID.
		/// </summary>
		/// <param name="productInventoryID">The product inventory ID.</param>
		/// <returns>A <see cref="Fenrotor.Business.Fenrotor.SolmeTec.ProductInventory"/> object from the supplied product inventory ID, or <c>null</c> if not found.</returns>
		public ProductInventory GetProductInventory(int productInventoryID)
		{
			return (from pi in this.CurrentDataContext.GetTable<ProductInventory>()
				where pi.ProductInventoryID == productInventoryID
				select pi).FirstOrDefault();
		}
		
		/// <summary>
		/// Gets the product inventories in the specified warehouse.
		/// </summary>
		/// <param name="warehouseID">The warehouse ID.</param>
		/// <returns>A query that is used to get a collection of <see cref="Fenrotor.Business.Fenrotor.SolmeTec.ProductInventory"/> objects.</returns>
		public IQueryable<ProductInventory> GetProductInventoriesByWarehouse(int warehouseID)
		{
			return from pi in this.CurrentDataContext.GetTable<ProductInventory>()
				where pi.WarehouseID == warehouseID
				select pi;
		}
		
		/// <summary>
		/// Gets the product inventories containging the specified product variant ID.
		/// </summary>
		/// <param name="productVariantID">The product variant ID.</param>
		/// <returns>A query that is used to get a collection of <see cref="Fenrotor.Business.Fenrotor.SolmeTec.ProductInventory"/> objects.</returns>
		public IQueryable<ProductInventory> GetProductInventoriesByProductVariant(int productVariantID)
		{
			return from pi in this.CurrentDataContext.GetTable<ProductInventory>()
				where pi.ProductVariantID == productVariantID
				select pi;
		}
		
		/// <summary>
		/// Gets the product inventory for the specified product variant and warehouse.
		/// </summary>
		/// <param name="productVariantID">The product variant ID.</param>
		/// <param name="warehouseID">The warehouse ID.</param>
		/// <returns>A <see cref="Fenrotor.Business.Fenrotor.SolmeTec.ProductInventory"/> object from the supplied product variant ID and warehouse ID, or <c>null</c> if not found.</returns>
		public ProductInventory GetProductInventoryByProductVariantAndWarehouse(int productVariantID, int warehouseID)
		{
			return (from pi in this.CurrentDataContext.GetTable<ProductInventory>()
				where pi.ProductVariantID == productVariantID
					&& pi.WarehouseID == warehouseID
				select pi).FirstOrDefault();
		}
		
		/// <summary>
		/// Gets the product inventories from the specified product.
		/// </summary>
		/// <param name="productID">The product ID.</param>
		/// <returns>A query that is used to get a collection of <see cref="Fenrotor.Business.Fenrotor.SolmeTec.ProductInventory"/> objects.</returns>
		public IQueryable<ProductInventory> GetProductInventoriesByProduct(int productID)
		{
			// The inner join drops inventory rows whose variant does not exist.
			return from pi in this.CurrentDataContext.GetTable<ProductInventory>()
				join pv in this.CurrentDataContext.GetTable<ProductVariant>() on pi.ProductVariantID equals pv.ProductVariantID
				where pv.ProductID == productID
				select pi;
		}
		
		/// <summary>
		/// Gets the product inventories from the specified portal.
		/// </summary>
		/// <param name="portalID">The portal ID.</param>
		/// <returns>A query that is used to get a collection of <see cref="Fenrotor.Business.Fenrotor.SolmeTec.ProductInventory"/> objects.</returns>
		public IQueryable<ProductInventory> GetProductInventories(int portalID)
		{
			// The portal is taken from the variant, since the rows are only linked to a portal
			// through the join.
			return from pi in this.CurrentDataContext.GetTable<ProductInventory>()
				join pv in this.CurrentDataContext.GetTable<ProductVariant>() on pi.ProductVariantID equals pv.ProductVariantID
				where pv.PortalID == portalID
				select pi;
		}

		/// <summary>
		/// Gets cached product inventories from the specified warehouse.
		/// </summary>
		/// <param name="portalID">The portal ID.</param>
		/// <param name="warehouseID">The warehouse ID.</param>
		/// <returns>A query that is used to get a collection of <see cref="Fenrotor.Business.Fenrotor.SolmeTec.ProductInventory"/> objects.</returns>
		public IEnumerable<ProductInventory> GetCachedProductInventoriesByWarehouse(int portalID, int warehouseID)
		{
			if (Global.DataCacheActive)
			{
				// Maps warehouse ID to the product inventory IDs in that warehouse for this
				// portal; it is built lazily on first use.
				var productInventoryIDDictionary = DataCache.GetCache<Dictionary<int, List<int>>>(CacheKeys.ProductInventorySummaryByWarehouseDictionary + portalID);
				
				if (productInventoryIDDictionary == null)
				{
					// ToArray runs the SQL query so that the grouping happens in memory. For
					// example, rows (warehouse 1, ID 10), (1, 11) and (2, 12) become {1: [10, 11],
					// 2: [12]}.
					productInventoryIDDictionary = this.GetProductInventories(portalID)
						.Select(p => new KeyValuePair<int, int>(p.WarehouseID, p.ProductInventoryID))
						.ToArray()
						.GroupBy(g => g.Key)
						.ToDictionary(gr => gr.Key, gr => gr.Select(o => o.Value).ToList());
						
					DataCache.SetCache(CacheKeys.ProductInventorySummaryByWarehouseDictionary + portalID, productInventoryIDDictionary);
				}
				
				// Loading before reading lets the loaded path below fill any missing entries from
				// the database one at a time.
				this.LoadCache(portalID);
				
				var productInventories = new List<ProductInventory>();
				
				// A warehouse with no rows returns an empty list, not null.
				if (!productInventoryIDDictionary.ContainsKey(warehouseID))
					return productInventories;
				
				if (this.IsCacheLoaded(portalID))
				{
					// When fully loaded, GetCachedProductInventory refetches any entry that has
					// been evicted, though an ID whose row was deleted can add a null element.
					foreach (var pid in productInventoryIDDictionary[warehouseID])
						productInventories.Add(this.GetCachedProductInventory(portalID, pid));
				}
				else
				{
					// When not loaded, only entries still in the cache are returned, so the result
					// may be incomplete.
					foreach (var pid in productInventoryIDDictionary[warehouseID])
					{
						var productInventory = DataCache.GetCache<ProductInventory>(CacheKeys.ProductInventoryCache + portalID + "_ProductInventoryID_" + pid);
						
						if (productInventory != null)
							productInventories.Add(productInventory);
					}
				}
				
				return productInventories.ToList();
			}
			else
			{
				// Falls back to the database query, which is not limited by portal.
				return this.GetProductInventoriesByWarehouse(warehouseID).ToList();
			}
		}
		
		/// <summary>
		/// Gets cached product inventories by product variant.
		/// </summary>
		/// <param name="portalID">The portal ID.</param>
		/// <param name="productVariantID">The product variant ID.</param>
		/// <returns>A query that is used to get a collection of <see cref="Fenrotor.Business.Fenrotor.SolmeTec.ProductInventory"/> objects.</returns>
		public IEnumerable<ProductInventory> GetCachedProductInventoriesByProductVariant(int portalID, int productVariantID)
		{
			if (Global.DataCacheActive)
			{
				var productInventoryIDDictionary = DataCache.GetCache<Dictionary<int, List<int>>>(CacheKeys.ProductInventorySummaryByProductVariantDictionary + portalID);
				
				if (productInventoryIDDictionary == null)
				{
					// Same shape as the warehouse summary but keyed by product variant ID.
					productInventoryIDDictionary = this.GetProductInventories(portalID)
						.Select(p => new KeyValuePair<int, int>(p.ProductVariantID, p.ProductInventoryID))
						.ToArray()
						.GroupBy(g => g.Key)
						.ToDictionary(gr => gr.Key, gr => gr.Select(o => o.Value).ToList());
						
					DataCache.SetCache(CacheKeys.ProductInventorySummaryByProductVariantDictionary + portalID, productInventoryIDDictionary);
				}
				
				this.LoadCache(portalID);
				
				var productInventories = new List<ProductInventory>();
				
				if (!productInventoryIDDictionary.ContainsKey(productVariantID))
					return productInventories;
				
				if (this.IsCacheLoaded(portalID))
				{
					foreach (var pid in productInventoryIDDictionary[productVariantID])
						productInventories.Add(this.GetCachedProductInventory(portalID, pid));
				}
				else
				{
					foreach (var pid in productInventoryIDDictionary[productVariantID])
					{
						var productInventory = DataCache.GetCache<ProductInventory>(CacheKeys.ProductInventoryCache + portalID + "_ProductInventoryID_" + pid);
						
						if (productInventory != null)
							productInventories.Add(productInventory);
					}
				}
				
				return productInventories.ToList();
			}
			else
			{
				// Without the cache the query is not limited by portal.
				return this.GetProductInventoriesByProductVariant(productVariantID).ToList();
			}
		}
		
		/// <summary>
		/// Gets a cached product inventory containing the specified product inventory ID.
		/// </summary>
		/// <param name="portalID">The portal ID.</param>
		/// <param name="productInventoryID">The product inventory ID.</param>
		/// <returns>A <see cref="Fenrotor.Business.Fenrotor.SolmeTec.ProductInventory"/> object from the supplied product inventory ID, or <c>null</c> if not found.</returns>
		public ProductInventory GetCachedProductInventory(int portalID, int productInventoryID)
		{
			if (Global.DataCacheActive)
			{
				var productInventory = DataCache.GetCache<ProductInventory>(CacheKeys.ProductInventoryCache + portalID + "_ProductInventoryID_" + productInventoryID);
				
				if (productInventory == null)
				{
					// On a cache miss, a database hit is cloned before caching so the stored copy
					// is detached from this controller's data context.
					productInventory = this.GetProductInventory(productInventoryID);
					
					if (productInventory != null)
					{
						ProductInventory clone = Prototype.CloneWithDataContract<ProductInventory>(productInventory);
					
						DataCache.SetCache(CacheKeys.ProductInventoryCache + portalID + "_ProductInventoryID_" + productInventory.ProductInventoryID, clone);
						
						productInventory = clone;
					}
				}
				
				return productInventory;
			}
			else
			{
				return this.GetProductInventory(productInventoryID);
			}
		}

		/// <summary>
		/// Gets cached product inventories from the specified portal.
		/// </summary>
		/// <param name="portalID">The portal ID.</param>
		/// <returns>A query that is used to get a collection of <see cref="Fenrotor.Business.Fenrotor.SolmeTec.ProductInventory"/> objects.</returns>
		public IEnumerable<ProductInventory> GetCachedProductInventories(int portalID)
		{
			if (Global.DataCacheActive)
			{
				var productInventoryIDs = DataCache.GetCache<HashSet<int>>(CacheKeys.ProductInventoryIDs + portalID);
				
				if (productInventoryIDs == null)
				{
					// The HashSet ensures each ID appears once; it is built from the portal query,
					// which joins through ProductVariant.
					productInventoryIDs = new HashSet<int>(this.GetProductInventories(portalID).Select(p => p.ProductInventoryID));
					
					DataCache.SetCache(CacheKeys.ProductInventoryIDs + portalID, productInventoryIDs);
				}

				this.LoadCache(portalID);
				
				var productInventories = new List<ProductInventory>();
				
				if (this.IsCacheLoaded(portalID))
				{
					foreach (var pid in productInventoryIDs)
						productInventories.Add(this.GetCachedProductInventory(portalID, pid));
				}
				else
				{
					foreach (var pid in productInventoryIDs)
					{
						var productInventory = DataCache.GetCache<ProductInventory>(CacheKeys.ProductInventoryCache + portalID + "_ProductInventoryID_" + pid);
						
						if (productInventory != null)
							productInventories.Add(productInventory);
					}
				}
								
				return productInventories;
			}
			else
			{
				// Returns a deferred query here, while the cached path returns a materialized
				// list.
				return this.GetProductInventories(portalID);
			}
		}
		
		/// <summary>
		/// Inserts the specified product inventory into the cache.
		/// </summary>
		/// <param name="portalID">The portal ID.</param>
		/// <param name="productInventory">The product inventory.</param>
		public void InsertCache(int portalID, ProductInventory productInventory)
		{
			// A clone is stored so later changes to the caller's entity do not alter the cached
			// copy.
			DataCache.SetCache(CacheKeys.ProductInventoryCache + portalID + "_ProductInventoryID_" + productInventory.ProductInventoryID, Prototype.CloneWithDataContract<ProductInventory>(productInventory));

			var productInventoryIDs = DataCache.GetCache<HashSet<int>>(CacheKeys.ProductInventoryIDs + portalID);

			// We must remove the cache entry so other threads will see the entry as unavailable.
			DataCache.RemoveCache(CacheKeys.ProductInventoryIDs + portalID);
			
			// When the ID set is not cached, it is left absent; the next
			// GetCachedProductInventories call rebuilds it from the database, which then already
			// includes this row.
			if (productInventoryIDs != null)
			{
				productInventoryIDs.Add(productInventory.ProductInventoryID);

				DataCache.SetCache(CacheKeys.ProductInventoryIDs + portalID, productInventoryIDs);
			}
			
			var productInventoryIDsByProductVariant = DataCache.GetCache<Dictionary<int, List<int>>>(CacheKeys.ProductInventorySummaryByProductVariantDictionary + portalID);
			
			// We must remove the cache entry so other threads will see the entry as unavailable.
			DataCache.RemoveCache(CacheKeys.ProductInventorySummaryByProductVariantDictionary + portalID);
			
			if (productInventoryIDsByProductVariant != null)
			{
				if (!productInventoryIDsByProductVariant.ContainsKey(productInventory.ProductVariantID))
				{
					productInventoryIDsByProductVariant[productInventory.ProductVariantID] = new List<int>();
				}
				
				// The duplicate check keeps each ID at most once per variant even if InsertCache
				// runs twice for the same record.
				if (!productInventoryIDsByProductVariant[productInventory.ProductVariantID].Contains(productInventory.ProductInventoryID))
				{
					productInventoryIDsByProductVariant[productInventory.ProductVariantID].Add(productInventory.ProductInventoryID);
				}
			
				DataCache.SetCache(CacheKeys.ProductInventorySummaryByProductVariantDictionary + portalID, productInventoryIDsByProductVariant);
			}
			
			var productInventoryIDsByWarehouse = DataCache.GetCache<Dictionary<int, List<int>>>(CacheKeys.ProductInventorySummaryByWarehouseDictionary + portalID);
			
			// We must remove the cache entry so other threads will see the entry as unavailable.
			DataCache.RemoveCache(CacheKeys.ProductInventorySummaryByWarehouseDictionary + portalID);
			
			if (productInventoryIDsByWarehouse != null)
			{
				if (!productInventoryIDsByWarehouse.ContainsKey(productInventory.WarehouseID))
				{
					productInventoryIDsByWarehouse[productInventory.WarehouseID] = new List<int>();
				}
				
				if (!productInventoryIDsByWarehouse[productInventory.WarehouseID].Contains(productInventory.ProductInventoryID))
				{
					productInventoryIDsByWarehouse[productInventory.WarehouseID].Add(productInventory.ProductInventoryID);
				}
			
				DataCache.SetCache(CacheKeys.ProductInventorySummaryByWarehouseDictionary + portalID, productInventoryIDsByWarehouse);
			}
		}
		
		/// <summary>
		/// Updates the specified product inventory in the cache.
		/// </summary>
		/// <param name="portalID">The portal ID.</param>
		/// <param name="productInventory">The product inventory.</param>
		public void UpdateCache(int portalID, ProductInventory productInventory)
		{
			// The old copy is read before it is replaced so its variant and warehouse can be
			// compared with the new values to move the ID between summary lists.
			var oldProductInventory = DataCache.GetCache<ProductInventory>(CacheKeys.ProductInventoryCache + portalID + "_ProductInventoryID_" + productInventory.ProductInventoryID);
			
			// We must remove the cache entry so other threads will see the entry as unavailable.
			DataCache.RemoveCache(CacheKeys.ProductInventoryCache + portalID + "_ProductInventoryID_" + productInventory.ProductInventoryID);
			
			DataCache.SetCache(CacheKeys.ProductInventoryCache + portalID + "_ProductInventoryID_" + productInventory.ProductInventoryID, Prototype.CloneWithDataContract<ProductInventory>(productInventory));
			
			// With no old copy there is nothing to compare, so the summary dictionaries are left
			// unchanged.
			if (oldProductInventory != null)
			{
				if (oldProductInventory.ProductVariantID != productInventory.ProductVariantID)
				{
					var productInventoryIDsByProductVariant = DataCache.GetCache<Dictionary<int, List<int>>>(CacheKeys.ProductInventorySummaryByProductVariantDictionary + portalID);

					// We must remove the cache entry so other threads will see the entry as unavailable.
					DataCache.RemoveCache(CacheKeys.ProductInventorySummaryByProductVariantDictionary + portalID);
					
					if (productInventoryIDsByProductVariant != null)
					{
						if (!productInventoryIDsByProductVariant.ContainsKey(productInventory.ProductVariantID))
						{
							productInventoryIDsByProductVariant[productInventory.ProductVariantID] = new List<int>();
						}
						
						if (!productInventoryIDsByProductVariant[productInventory.ProductVariantID].Contains(productInventory.ProductInventoryID))
						{
							productInventoryIDsByProductVariant[productInventory.ProductVariantID].Add(productInventory.ProductInventoryID);
						}
						
						// The new key is added before the old one is cleared; if the variant is
						// unchanged this block does not run, so the ID is never removed from its
						// own list.
						if (productInventoryIDsByProductVariant.ContainsKey(oldProductInventory.ProductVariantID))
						{
							// An emptied list stays in the dictionary as an empty entry, which
							// readers treat the same as a missing key.
							productInventoryIDsByProductVariant[oldProductInventory.ProductVariantID].Remove(productInventory.ProductInventoryID);
						}
						
						DataCache.SetCache(CacheKeys.ProductInventorySummaryByProductVariantDictionary + portalID, productInventoryIDsByProductVariant);
					}
				}
				
				if (oldProductInventory.WarehouseID != productInventory.WarehouseID)
				{
					var productInventoryIDsByWarehouse = DataCache.GetCache<Dictionary<int, List<int>>>(CacheKeys.ProductInventorySummaryByWarehouseDictionary + portalID);

					// We must remove the cache entry so other threads will see the entry as unavailable.
					DataCache.RemoveCache(CacheKeys.ProductInventorySummaryByWarehouseDictionary + portalID);
					
					if (productInventoryIDsByWarehouse != null)
					{
						if (!productInventoryIDsByWarehouse.ContainsKey(productInventory.WarehouseID))
						{
							productInventoryIDsByWarehouse[productInventory.WarehouseID] = new List<int>();
						}
						
						if (!productInventoryIDsByWarehouse[productInventory.WarehouseID].Contains(productInventory.ProductInventoryID))
						{
							productInventoryIDsByWarehouse[productInventory.WarehouseID].Add(productInventory.ProductInventoryID);
						}
						
						if (productInventoryIDsByWarehouse.ContainsKey(oldProductInventory.WarehouseID))
						{
							productInventoryIDsByWarehouse[oldProductInventory.WarehouseID].Remove(productInventory.ProductInventoryID);
						}
						
						DataCache.SetCache(CacheKeys.ProductInventorySummaryByWarehouseDictionary + portalID, productInventoryIDsByWarehouse);
					}
				}
			}
		}
		
		/// <summary>
		/// Deletes the specified product inventory from the cache.
		/// </summary>
		/// <param name="portalID">The portal ID.</param>
		/// <param name="productInventory">The product inventory.</param>
		public void DeleteCache(int portalID, ProductInventory productInventory)
		{
			// We must remove the cache entry so other threads will see the entry as unavailable.
			DataCache.RemoveCache(CacheKeys.ProductInventoryCache + portalID + "_ProductInventoryID_" + productInventory.ProductInventoryID);
			
			var productInventoryIDs = DataCache.GetCache<HashSet<int>>(CacheKeys.ProductInventoryIDs + portalID);
			
			// We must remove the cache entry so other threads will see the entry as unavailable.
			DataCache.RemoveCache(CacheKeys.ProductInventoryIDs + portalID);

			if (productInventoryIDs != null)
			{
				productInventoryIDs.Remove(productInventory.ProductInventoryID);

				DataCache.SetCache(CacheKeys.ProductInventoryIDs + portalID, productInventoryIDs);
			}
			
			var productInventoryIDsByProductVariant = DataCache.GetCache<Dictionary<int, List<int>>>(CacheKeys.ProductInventorySummaryByProductVariantDictionary + portalID);
			
			// We must remove the cache entry so other threads will see the entry as unavailable.
			DataCache.RemoveCache(CacheKeys.ProductInventorySummaryByProductVariantDictionary + portalID);
			
			if (productInventoryIDsByProductVariant != null)
			{
				if (productInventoryIDsByProductVariant.ContainsKey(productInventory.ProductVariantID))
				{
					// Only the ID is removed; the variant key remains with a possibly empty list.
					productInventoryIDsByProductVariant[productInventory.ProductVariantID].Remove(productInventory.ProductInventoryID);
				}
			
				DataCache.SetCache(CacheKeys.ProductInventorySummaryByProductVariantDictionary + portalID, productInventoryIDsByProductVariant);
			}
			
			var productInventoryIDsByWarehouse = DataCache.GetCache<Dictionary<int, List<int>>>(CacheKeys.ProductInventorySummaryByWarehouseDictionary + portalID);
			
			// We must remove the cache entry so other threads will see the entry as unavailable.
			DataCache.RemoveCache(CacheKeys.ProductInventorySummaryByWarehouseDictionary + portalID);
			
			if (productInventoryIDsByWarehouse != null)
			{
				if (productInventoryIDsByWarehouse.ContainsKey(productInventory.WarehouseID))
				{
					productInventoryIDsByWarehouse[productInventory.WarehouseID].Remove(productInventory.ProductInventoryID);
				}
			
				DataCache.SetCache(CacheKeys.ProductInventorySummaryByWarehouseDictionary + portalID, productInventoryIDsByWarehouse);
			}
		}
		
		/// <summary>
		/// Clears product inventory cache.
		/// </summary>
		/// <param name="portalID">The portal ID or -1 for all portals.</param>
		public void ClearCache(int portalID)
		{
			// The ID set is needed to find the per-entry keys, so it must be read before it is
			// removed below; entries for IDs missing from the set are not removed here.
			var productInventoryIDs = DataCache.GetCache<HashSet<int>>(CacheKeys.ProductInventoryIDs + portalID);

			if (productInventoryIDs != null)
			{
				foreach (var productInventoryID in productInventoryIDs)
					DataCache.RemoveCache(CacheKeys.ProductInventoryCache + portalID + "_ProductInventoryID_" + productInventoryID);
			}
			
			DataCache.RemoveCache(CacheKeys.ProductInventoryIDs + portalID);
			// Removing the loaded flag lets the next LoadCache call reload the portal.
			DataCache.RemoveCache(CacheKeys.ProductInventoryCacheLoaded + portalID);
			DataCache.RemoveCache(CacheKeys.ProductInventorySummaryByProductVariantDictionary + portalID);
			DataCache.RemoveCache(CacheKeys.ProductInventorySummaryByWarehouseDictionary + portalID);
		}
		
		/// <summary>
		/// Verifies if the cache is already loaded for the specified portal.
		/// </summary>
		/// <param name="portalID">The portal ID.</param>
		/// <returns><c>true</c> if product inventory cache is already loaded.</returns>
		public bool IsCacheLoaded(int portalID)
		{
			if (!Global.DataCacheActive)
				return false;
			
			bool? cacheLoaded = DataCache.GetCache<bool?>(CacheKeys.ProductInventoryCacheLoaded + portalID);
			
			// A missing flag counts as not loaded, so callers then read individual entries
			// directly and skip ones that are absent.
			if (cacheLoaded != null && cacheLoaded == true)
				return true;
			else
				return false;
		}
		
		/// <summary>
		/// Verifies if the cache is being loaded for the specified portal.
		/// </summary>
		/// <param name="portalID">The portal ID.</param>
		/// <returns><c>true</c> if the cache is being loaded by another thread; <c>false</c> otherwise.</returns>
		public bool IsCacheLoading(int portalID)
		{
			if (!Global.DataCacheActive)
				return false;
			
			bool? cacheLoading = DataCache.GetCache<bool?>(CacheKeys.ProductInventoryCacheLoading + portalID);
			
			// Returns true only when the stored flag is false, matching the value LoadCache writes
			// while it is filling the cache.
			if (cacheLoading != null && cacheLoading == false)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Preloads the cache for the specified portal.
		/// </summary>
		/// <param name="portalID">The portal ID.</param>
		public void LoadCache(int portalID)
		{
			bool? cacheLoaded = DataCache.GetCache<bool?>(CacheKeys.ProductInventoryCacheLoaded + portalID);

			if (cacheLoaded == null)
			{
				// The check and the insert into the shared static dictionary are done under one
				// lock, so all threads get the same lock object for a portal.
				object syncLock;
				lock (syncLocks)
				{
					if (!syncLocks.TryGetValue(portalID, out syncLock))
						syncLocks[portalID] = syncLock = new object();
				}

				// TryEnter waits at most Global.LockTimeout; if another thread still holds the
				// lock when it expires, this call returns without loading, and callers fall back
				// to whatever individual entries are already in the cache.
				if (System.Threading.Monitor.TryEnter(syncLock, Global.LockTimeout))
				{
					try
					{ 
						// Checked again under the lock because another thread may have finished
						// loading between the first check and acquiring the lock; without this the
						// whole portal would be reloaded twice.
						cacheLoaded = DataCache.GetCache<bool?>(CacheKeys.ProductInventoryCacheLoaded + portalID);
						
						if (cacheLoaded == null)
						{
							// The loading flag is stored as false, and IsCacheLoading treats false
							// as "loading", so the stored value and that check must change
							// together.
							DataCache.SetCache(CacheKeys.ProductInventoryCacheLoading + portalID, false);

							// Suppressing the ambient transaction keeps this bulk read out of any
							// caller's transaction, so a caller's rollback or isolation level does
							// not affect the shared cache load.
							using (new TransactionScope(TransactionScopeOption.Suppress))
							{
								// A separate data context is used so the cached entities are not
								// tracked by, or tied to the lifetime of, this controller's
								// CurrentDataContext.
								using (var dataContext = new DataContextManager().GetDataContext(false))
								{
									foreach (var productInventory in from pi in dataContext.GetTable<ProductInventory>()
										join pv in dataContext.GetTable<ProductVariant>() on pi.ProductVariantID equals pv.ProductVariantID
										where pv.PortalID == portalID
										select pi)
									{
										// Unlike the single-entry path, these entities are cached
										// as returned by the query rather than as data-contract
										// clones.
										DataCache.SetCache(CacheKeys.ProductInventoryCache + portalID + "_ProductInventoryID_" + productInventory.ProductInventoryID, productInventory);
									}

									// Set only after every entry is written, so IsCacheLoaded
									// never reports true for a partly filled portal; if the query
									// throws, the flag stays unset and a later call retries.
									DataCache.SetCache(CacheKeys.ProductInventoryCacheLoaded + portalID, true);
								}
							}
						}
					}
					finally
					{
						System.Threading.Monitor.Exit(syncLock);
					}
				}
			}
		}
		
		/// <summary>
		/// Gets all <see cref="Fenrotor.Business.Fenrotor.SolmeTec.ProductInventory"/> objects from the specified product variant ID in the data source.
		/// </summary>
		/// <param name="sortExpression">A <see cref="System.String"/> that contains the column(s) and sort direction to use in the sort expression.</param>
		/// <param name="maximumRows">The maximum number of entities to return in the result.</param>
		/// <param name="startRowIndex">Index of the start row.</param>
		/// <param name="deleted">Specifies whether to get all entities or only non-deleted entities or only deleted entities.</param>
		/// <param name="productVariantID">The product variant ID.</param>
		/// <returns>A collection of <see cref="Fenrotor.Business.Fenrotor.SolmeTec.ProductInventory"/> objects.</returns>
		public IEnumerable<ProductInventory> GetAll(string sortExpression, int maximumRows, int startRowIndex, bool deleted, int productVariantID)
		{
			// Culture values are passed to the shared page-sort query under the "GetAll" name.
			return this.ExecutePageSortQuery(sortExpression, maximumRows, startRowIndex, "GetAll", Global.GetCurrentCulture(), Global.GetFallbackCulture(), deleted, productVariantID);
		}
		
		/// <summary>
		/// Gets a count of all <see cref="Fenrotor.Business.Fenrotor.SolmeTec.ProductInventory"/> objects from the specified product variant ID.
		/// </summary>
		/// <param name="sortExpression">A <see cref="System.String"/> that contains the column(s) and sort direction to use in the sort expression.</param>
		/// <param name="maximumRows">The maximum number of entities to return in the result.</param>
		/// <param name="startRowIndex">Index of the start row.</param>
		/// <param name="deleted">Specifies whether to get all entities or only non-deleted entities or only deleted entities.</param>
		/// <param name="productVariantID">The product variant ID.</param>
		/// <returns>An integer representing the number of <see cref="Fenrotor.Business.Fenrotor.SolmeTec.ProductInventory"/> objects.</returns>
		public int GetCount(string sortExpression, int maximumRows, int startRowIndex, bool deleted, int productVariantID)
		{
			// The paging and sort arguments are ignored; the count covers all rows for the variant
			// so that it matches GetAll's paged source.
			return this.GetAll()
				.Where(pi => pi.ProductVariantID == productVariantID)
				.Count();
		}
		
		/// <summary>
		/// Validates the specified product inventory.
		/// </summary>
		/// <param name="pi">The product inventory.</param>
		/// <param name="portalID">The portal ID.</param>
		/// <returns>A <see cref="ValidationResult"/> object or <c>null</c>.</returns>
		public ValidationResult ValidateEntity(ProductInventory pi, int portalID)
		{
			var warehouse = new WarehouseController().GetWarehouse(pi.WarehouseID);
			
			// A warehouse from another portal is rejected as well as a missing one.
			if (warehouse == null || warehouse.PortalID != portalID)
				return new ValidationResult(ValidationType.InvalidProductInventoryEntity, "Warehouse is not valid.");
			
			var productVariant = new ProductVariantController().GetProductVariant(pi.ProductVariantID);
			
			// Only physically stocked variants from the same portal can hold inventory rows.
			if (productVariant == null || productVariant.PortalID != portalID || productVariant.InventoryUnitType != (byte)InventoryUnitType.Physical)
				return new ValidationResult(ValidationType.InvalidProductInventoryEntity, "Inventory unit type is not valid.");
			
			// Null means the entity is valid.
			return null;
		}
		
		/// <summary>
		/// Inserts the specified instance.
		/// </summary>
		/// <param name="productInventory">The product inventory.</param>
		public void Insert(ProductInventory productInventory)
		{
			// The database write comes first so ProductInventoryID is set before the cache key is
			// built.
			base.Insert(productInventory);
			
			if (Global.DataCacheActive)
			{
				// The portal comes from the variant; a missing variant makes this throw after the
				// row is saved.
				var productVariant = new ProductVariantController().GetProductVariant(productInventory.ProductVariantID);
				this.InsertCache(productVariant.PortalID, productInventory);
			}
		}
		
		/// <summary>
		/// Updates the specified instance.
		/// </summary>
		/// <param name="productInventory">The product inventory.</param>
		public void Update(ProductInventory productInventory)
		{
			// The cache is updated after the save, so it never holds values the database rejected.
			base.Update(productInventory);
			
			if (Global.DataCacheActive)
			{
				var productVariant = new ProductVariantController().GetProductVariant(productInventory.ProductVariantID);
				
				this.UpdateCache(productVariant.PortalID, productInventory);
			}
		}

		/// <summary>
		/// Deletes the specified instance.
		/// </summary>
		/// <param name="productInventory">The instance to delete.</param>
		public void Delete(ProductInventory productInventory)
		{
			// The cache is cleared before deletion while the variant can still be looked up for
			// its portal.
			if (Global.DataCacheActive)
			{
				var productVariant = new ProductVariantController().GetProductVariant(productInventory.ProductVariantID);
				this.DeleteCache(productVariant.PortalID, productInventory);
			}
			
			base.Delete(productInventory);
		}

		/// <summary>
		/// Synchronized locks.
		/// </summary>
		private static Dictionary<int, object> syncLocks = new Dictionary<int, object>();
	}
} // Fenrotor.Business.Fenrotor.SolmeTec
