/*
 * Reads and writes topic permission rows through the DNN repository, opening a new data context
 * for each call. A per-module list is kept in the data cache. Every write through Delete, Update
 * or Insert removes that module's entry, so the next GetCachedTopicPermissions call reloads it
 * from the database.
 */
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Services.Cache;
using DotNetNuke.Framework;

namespace Fenrotor.Business.Fenrotor.ZenvaRel
{
    public partial class TopicPermissionController
    {
        /// <summary>
        /// Retrieves the specified Topic Permission
        /// </summary>
        /// <param name="topicPermissionID"></param>
        /// <returns></returns>
        public TopicPermission GetTopicPermission(int topicPermissionID)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                return ctx.GetRepository<TopicPermission>().GetById(topicPermissionID);
            }
        }

        public IEnumerable<TopicPermission> GetTopicPermissionsByTopic(int? topicID, int moduleID)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                // SQL never matches "= NULL", so a missing topic switches to IS NULL. topicID is
                // still passed as @0, which keeps ModuleID in position @1.
                return ctx.GetRepository<TopicPermission>().Find("WHERE TopicID " + 
                    (topicID.HasValue ? "= @0" : "IS NULL") + " AND ModuleID = @1", topicID, moduleID);
            }
        }

        public IEnumerable<TopicPermission> GetTopicPermissionsByModule(int moduleID)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                // The order groups rows per topic, then by user and role, for callers that walk
                // the list in sequence.
                return ctx.GetRepository<TopicPermission>().Find("WHERE ModuleID = @0 ORDER BY TopicID ASC, UserID ASC, RoleID ASC", moduleID);
            }
        }

        public List<TopicPermission> GetCachedTopicPermissions(int moduleID)
        {
            var result = DataCache.GetCache<List<TopicPermission>>(this.GetTopicPermissionsKey(moduleID));
            if (result == null)
            {
                result = this.GetTopicPermissionsByModule(moduleID).ToList();
                // The entry has no expiry and is NotRemovable, so it lasts until ClearCache or a
                // write on this controller. Database changes made elsewhere stay invisible until
                // then.
                DataCache.SetCache(this.GetTopicPermissionsKey(moduleID), result, (DNNCacheDependency)null, 
                    System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration, 
                    System.Web.Caching.CacheItemPriority.NotRemovable, (System.Web.Caching.CacheItemRemovedCallback)null);
            }
            return result;
        }
        public void ClearCache(int moduleID)
        {
            DataCache.RemoveCache(this.GetTopicPermissionsKey(moduleID));
        }

        public void Delete(TopicPermission topicPermission)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                ctx.GetRepository<TopicPermission>().Delete(topicPermission);
            }
            // The cache is invalidated after the write, using the ModuleID on the passed object,
            // so a concurrent read cannot re-cache the pre-write rows.
            DataCache.RemoveCache(this.GetTopicPermissionsKey(topicPermission.ModuleID));
        }
        public void Update(TopicPermission topicPermission)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                ctx.GetRepository<TopicPermission>().Update(topicPermission);
            }
            DataCache.RemoveCache(this.GetTopicPermissionsKey(topicPermission.ModuleID));
        }
        public void Insert(TopicPermission topicPermission)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                ctx.GetRepository<TopicPermission>().Insert(topicPermission);
            }
            DataCache.RemoveCache(this.GetTopicPermissionsKey(topicPermission.ModuleID));
        }
    }
}
