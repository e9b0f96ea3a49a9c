/*
 * Reads and creates each portal's Configuration row through the data context supplied by
 * ControllerBase. It also keeps one copy per portal in the DotNetNuke data cache, under the
 * configuration cache key joined to the portal ID by a hyphen. GetCachedConfigurationByPortal
 * tries the cache first and falls back to GetConfigurationByPortal, which calls InitializePortal
 * to insert a default row when the portal has none and then queries again. InitializePortal evicts
 * the cache entry after inserting. GetAll and GetCount serve paged listings filtered to one
 * portal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using Fenrotor.Data.Linq;

namespace Fenrotor.Business.Fenrotor.SybeVik
{
    public class ConfigurationController : ControllerBase<Configuration, DataContextManager>
    {
        private static object syncLock = new object();

        public ConfigurationController() { }

        public ConfigurationController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        /// <summary>
        /// The key must match the one built in GetCachedConfigurationByPortal; for portal 3 it is
        /// the Configuration cache key followed by "-3".
        /// </summary>
        public void RemoveCachedConfigurationByPortal(int portalID)
        {
            DotNetNuke.Common.Utilities.DataCache.RemoveCache(Global.CacheKeys.Configuration + "-" + portalID.ToString());
        }

        public Configuration GetConfiguration(int configurationID)
        {
            // FirstOrDefault gives null when no row has that ID.
            return CurrentDataContext.GetTable<Configuration>().Where(pk => pk.ConfigurationID == configurationID).FirstOrDefault();
        }

        public Configuration GetConfigurationByPortal(int portalID)
        {
            var configuration = CurrentDataContext.GetTable<Configuration>().Where(co => co.PortalID == portalID).FirstOrDefault();
            // A portal with no row gets default settings inserted, and the query runs again, so
            // the first read for a portal creates its configuration.
            if (configuration == null)
            {
                InitializePortal(portalID);
                configuration = CurrentDataContext.GetTable<Configuration>().Where(co => co.PortalID == portalID).FirstOrDefault();
            }

            return configuration;
        }
        
        public Configuration GetCachedConfigurationByPortal(int portalID)
        {
            var configuration = DotNetNuke.Common.Utilities.DataCache.GetCache<Configuration>(Global.CacheKeys.Configuration + "-" + portalID.ToString());
            // A null cache result counts as a miss: the row is loaded from the database, with
            // defaults created if needed, and whatever comes back is cached.
            if (configuration == null)
            {
                configuration = GetConfigurationByPortal(portalID);
                DotNetNuke.Common.Utilities.DataCache.SetCache(Global.CacheKeys.Configuration + "-" + portalID.ToString(), configuration);
            }
            return configuration;
        }

        public IEnumerable<Configuration> GetAll(string sortExpression, int maximumRows, int startRowIndex, int portalID)
        {
            // Filters to the portal, sorts by the expression, skips startRowIndex rows and hands
            // the rest to TakeMaximumRows; ToList runs the query before returning.
            return TakeMaximumRows(Sort(GetAll().Where(co => co.PortalID == portalID), sortExpression)
                    .Skip(startRowIndex), maximumRows).ToList();
        }

        /// <summary>
        /// Counts every record for the portal, ignoring the given skip and row limit.
        /// </summary>
        public int GetCount(string sortExpression, int maximumRows, int startRowIndex, int portalID)
        {
            return GetAll().Where(co => co.PortalID == portalID).Count();
        }

        public void InitializePortal(int portalID)
        {
            // Default settings: both timestamps are UTC now, trace, view state and compression are
            // off, and the size limits, time window and filters are null.
            var configuration = new Configuration();
            configuration.PortalID = portalID;
            configuration.CreateDate = DateTime.UtcNow;
            configuration.UpdateDate = DateTime.UtcNow;

            //ViewState
            configuration.PageTraceActive = false;
            configuration.ViewStateActive = false;
            configuration.ViewStateCompressionActive = false;
            configuration.ViewStateMaxSize = null;
            configuration.ViewStateMinSize = null;
            configuration.ViewStateStartTime = null;
            configuration.ViewStateStopTime = null;
            // The scheduler reads this as minutes; view state older than 20 minutes is purged.
            configuration.ViewStateStorageDuration = 20;
            configuration.ViewStateStorageType = (int)ViewStateStorageType.File;
            configuration.ViewStateTabFilter = null;
            configuration.ViewStateUrlFilter = null;

            Insert(configuration);
            // Evicting after the insert makes the next cached read reload from the database
            // instead of serving an entry stored before this row existed.
            RemoveCachedConfigurationByPortal(portalID);
        }
    }
}
