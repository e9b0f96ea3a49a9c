/*
 * Reads and writes a module's topic rows through the DNN data context, and keeps two kinds of
 * cache entry in step with the database: one list of lightweight TopicIndex records per module,
 * and one full Topic per module/topic key. Cached readers call LoadCache, which fills every topic
 * of a module once under a per-module lock. A "TopicsLoaded" flag marks the fill as under way
 * (false) or done (true). Insert, Update and Delete write to the database first, then replace the
 * affected cache entries with copies. Soft delete, recovery and hard delete walk a topic's
 * descendants recursively before changing the topic itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Caching;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Cache;
using DotNetNuke.Services.Exceptions;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Business.Fenrotor.ZenvaRel
{
	public class TopicController
	{
		#region Variables
		/// <summary>
		/// Holds one lock object per module id, created on first use and never removed; the
		/// dictionary itself is guarded by locking on it, so two threads cannot create different
		/// lock objects for the same module.
		/// </summary>
		private static Dictionary<int, object> syncLocks = new Dictionary<int, object>();
		#endregion

		#region Constructors

		public TopicController() { }

		#endregion

		#region Public Methods

		public Topic GetTopic(int topicID)
		{
			using (IDataContext ctx = DataContext.Instance())
			{
				return ctx.GetRepository<Topic>().GetById(topicID);
			}
		}

		public IEnumerable<Topic> GetActiveTopicsByModule(int moduleID)
		{
			using (IDataContext ctx = DataContext.Instance())
			{
				return ctx.GetRepository<Topic>().Find("WHERE ModuleID = @0 AND Deleted = 0", moduleID);
			}
		}

		public IEnumerable<Topic> GetDeletedTopicsByModule(int moduleID)
		{
			using (IDataContext ctx = DataContext.Instance())
			{
				return ctx.GetRepository<Topic>().Find("WHERE ModuleID = @0 AND Deleted = 1", moduleID);
			}
		}

		public IEnumerable<Topic> GetIndexableTopicsByModule(int moduleID, DateTime lastIndexingDate)
		{
			using (IDataContext ctx = DataContext.Instance())
			{
				// A row qualifies if it was updated after the given date, even when unpublished.
				// It also qualifies if it was never indexed or was created after the date,
				// provided it is published and now within its publish/expire window.
				return ctx.GetRepository<Topic>().Find("WHERE ModuleID = @0 AND (UpdateDate > @1 OR ((IndexDate IS NULL OR CreateDate > @1) AND Published = 1 AND (PublishDate IS NULL OR PublishDate <= GetDate()) AND (ExpireDate IS NULL OR ExpireDate > GetDate())))", moduleID, lastIndexingDate);
			}
		}

		public Topic GetTopicByModule(int topicID, int moduleID)
		{
			using (IDataContext ctx = DataContext.Instance())
			{
				// Returns null when the id exists but belongs to another module, as well as when
				// it does not exist.
				return ctx.GetRepository<Topic>().Find("WHERE ModuleID = @0 AND TopicID = @1", moduleID, topicID).FirstOrDefault();
			}
		}

		public Topic GetFirstActiveTopicByModule(int moduleID)
		{
			using (IDataContext ctx = DataContext.Instance())
			{
				// The current thread's culture name is bound as @1, so names carrying a locale
				// prefix for that culture sort by the text after the prefix.
				string culture = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
				// The SUBSTRING start is LocaleIdentifier.Length + DefaultLocale.Length + 2,
				// computed in C# and concatenated into the SQL; CONVERT to CHAR(60) sorts on the
				// first 60 characters only.
				string sql = @"SELECT TOP 1 t.* 
						FROM {databaseOwner}[{objectQualifier}ZenvaRel_Topic] AS t
						WHERE t.ModuleID = @0 AND t.Deleted = 0 AND t.Enabled = 1 AND t.Published = 1 AND (t.PublishDate IS NULL OR t.PublishDate <= GetDate()) AND (t.ExpireDate IS NULL OR t.ExpireDate > GetDate())
						ORDER BY t.DisplayOrder, CONVERT(CHAR(60), (CASE WHEN t.Name LIKE '#Locale##' + @1 + '#%' THEN SUBSTRING(t.Name, " + (ContentLocale.LocaleIdentifier.Length + ContentLocale.DefaultLocale.Length + 2) + @", LEN(t.Name)) ELSE t.Name END)) ASC";

				// TOP 1 yields at most one row, so this is null when no enabled, published,
				// non-deleted topic of the module is inside its publish window.
				return ctx.ExecuteQuery<Topic>(CommandType.Text, sql, moduleID, culture).FirstOrDefault();
			}
		}

		public IEnumerable<Topic> GetTopics()
		{
			using (IDataContext ctx = DataContext.Instance())
			{
				return ctx.GetRepository<Topic>().Get();
			}
		}

		public IEnumerable<Topic> GetTopics(int moduleID)
		{
			using (IDataContext ctx = DataContext.Instance())
			{
				// Uses the same locale-aware ordering as above, but includes deleted topics.
				return ctx.GetRepository<Topic>().Find("WHERE ModuleID = @0 ORDER BY DisplayOrder, CONVERT(CHAR(60), (CASE WHEN Name LIKE '#Locale##' + @1 + '#%' THEN SUBSTRING(Name, " + (ContentLocale.LocaleIdentifier.Length + ContentLocale.DefaultLocale.Length + 2) + ", LEN(Name)) ELSE Name END)) ASC", moduleID, Thread.CurrentThread.CurrentCulture.Name);
			}
		}

		public IEnumerable<TopicIndex> GetTopicIndices(int moduleID)
		{
			using (IDataContext ctx = DataContext.Instance())
			{
				// Selects only the columns TopicIndex needs; GetCachedTopicIndices caches this
				// result as the module's index list.
				string sql = "SELECT TopicID, ParentTopicID, Deleted, DisplayOrder, Enabled, Expanded, Name, Published, UrlName FROM {databaseOwner}[{objectQualifier}ZenvaRel_Topic] WHERE ModuleID = @0";
				return ctx.ExecuteQuery<TopicIndex>(CommandType.Text, sql, moduleID);
			}
		}

		public IEnumerable<Topic> GetSortedActiveTopics(int moduleID)
		{
			using (IDataContext ctx = DataContext.Instance())
			{
				// The SQL ORDER BY is followed by an in-memory sort on DisplayOrder and
				// ContentLocale.GetValue(Name), so the final order is the in-memory one.
				return ctx.GetRepository<Topic>().Find("WHERE ModuleID = @0 AND Deleted = 0 ORDER BY DisplayOrder, CONVERT(CHAR(60), (CASE WHEN Name LIKE '#Locale##' + @1 + '#%' THEN SUBSTRING(Name, " + (ContentLocale.LocaleIdentifier.Length + ContentLocale.DefaultLocale.Length + 2) + ", LEN(Name)) ELSE Name END)) ASC", moduleID, Thread.CurrentThread.CurrentCulture.Name)
					.OrderBy(t => t.DisplayOrder)
					.ThenBy(t => ContentLocale.GetValue(t.Name));
			}
		}

		/// <summary>
		/// Returns topics in the order of the cached index list, not sorted, and including deleted
		/// ones.
		/// </summary>
		public IEnumerable<Topic> GetCachedTopics(int moduleID)
		{
			List<TopicIndex> allTopics = GetCachedTopicIndices(moduleID);

			LoadCache(moduleID);

			List<Topic> topics = new List<Topic>();
			// When the flag is true, each index entry goes through GetCachedTopic, which reads the
			// database for any entry missing from the cache. Otherwise the fill is under way
			// elsewhere or the lock timed out, and only topics already cached are returned, so the
			// result may be partial.
			if (IsCacheLoaded(moduleID))
			{
				foreach (TopicIndex t in allTopics)
				{
					topics.Add(GetCachedTopic(moduleID, t.TopicID));
				}
			}
			else
			{
				foreach (TopicIndex t in allTopics)
				{
					Topic tt = DataCache.GetCache<Topic>("Topic" + moduleID.ToString() + "_" + t.TopicID.ToString());
					if (tt != null)
					{
						topics.Add(tt);
					}
				}
			}
			return topics;
		}

		/// <summary>
		/// On a cache miss the topic is read by id alone; the moduleID only forms the key.
		/// </summary>
		public Topic GetCachedTopic(int moduleID, int topicID)
		{
			Topic topic = DataCache.GetCache<Topic>("Topic" + moduleID.ToString() + "_" + topicID.ToString());
			if (topic == null)
			{
				topic = GetTopic(topicID);
				if (topic != null)
				{
					// The clone, not the object read from the database, is both cached and
					// returned; this entry uses the default SetCache overload, unlike the
					// NotRemovable entries LoadCache writes.
					Topic cacheObject = Prototype.CloneWithDataContract<Topic>(topic);

					DataCache.SetCache("Topic" + moduleID.ToString() + "_" + topic.TopicID.ToString(), cacheObject);

					topic = cacheObject;
				}
			}

			return topic;
		}

		/// <summary>
		/// True only when the flag for this id is stored as true; a missing flag gives false here
		/// and in IsCacheLoading.
		/// </summary>
		public Boolean IsCacheLoaded(int portalID)
		{
			Boolean? portalLoaded = DataCache.GetCache<Boolean?>("TopicsLoaded" + portalID.ToString());
			if (portalLoaded != null && portalLoaded == true)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True only while the flag is stored as false, which LoadCache sets before filling and
		/// replaces with true after the last topic is cached.
		/// </summary>
		public Boolean IsCacheLoading(int portalID)
		{
			Boolean? portalLoaded = DataCache.GetCache<Boolean?>("TopicsLoaded" + portalID.ToString());
			if (portalLoaded != null && portalLoaded == false)
			{
				return true;
			}
			return false;
		}


		public List<Topic> GetCachedSortedActiveTopics(int moduleID)
		{
			// Drops deleted topics, then orders by DisplayOrder and the localized name.
			return GetCachedTopics(moduleID).Where(t => !t.Deleted).OrderBy(t => t.DisplayOrder).ThenBy(t => ContentLocale.GetValue(t.Name)).ToList();
		}

		public List<TopicIndex> GetCachedSortedActiveTopicIndices(int moduleID)
		{
			return GetCachedTopicIndices(moduleID).Where(t => !t.Deleted).OrderBy(t => t.DisplayOrder).ThenBy(t => ContentLocale.GetValue(t.Name)).ToList();
		}

		public List<TopicIndex> GetCachedTopicIndices(int moduleID)
		{
			List<TopicIndex> topics = DataCache.GetCache<List<TopicIndex>>("TopicIndex" + moduleID.ToString());
			if (topics == null)
			{
				topics = GetTopicIndices(moduleID).ToList();
				// Stored with no expiry and NotRemovable priority, so the list stays until
				// ClearCache removes it or Insert, Update or Delete replace it.
				DataCache.SetCache("TopicIndex" + moduleID.ToString(), topics, (DNNCacheDependency)null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
			}
			return topics;
		}

		/// <summary>
		/// Double-checked loading: the flag is read without locking, and only when it is missing
		/// does the caller try the module's lock for Global.LockTimeout. If the lock is not
		/// obtained in time, the method returns without loading.
		/// </summary>
		public void LoadCache(int moduleID)
		{
			Boolean? portalLoaded = DataCache.GetCache<Boolean?>("TopicsLoaded" + moduleID.ToString());

			if (portalLoaded == null)
			{
				object syncLock;
				lock (syncLocks)
				{
					if (!syncLocks.TryGetValue(moduleID, out syncLock))
						syncLocks[moduleID] = syncLock = new object();
				}

#pragma warning disable 0618
				if (Monitor.TryEnter(syncLock, Global.LockTimeout))
#pragma warning restore 0618
				{
					try
					{
						// Read again under the lock because another thread may have finished or
						// begun the fill while this one waited.
						portalLoaded = DataCache.GetCache<Boolean?>("TopicsLoaded" + moduleID.ToString());
						if (portalLoaded == null)
						{
							//mark as not yet loaded
							DataCache.SetCache("TopicsLoaded" + moduleID.ToString(), false, (DNNCacheDependency)null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);

							// An exception here leaves the flag at false; later calls see a
							// non-null flag and do not retry until ClearCache removes it.
							foreach (Topic t in GetTopics(moduleID))
							{
								DataCache.SetCache("Topic" + moduleID.ToString() + "_" + t.TopicID.ToString(), t, (DNNCacheDependency)null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
							}

							DataCache.SetCache("TopicsLoaded" + moduleID.ToString(), true, (DNNCacheDependency)null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
						}
					}
					finally
					{
						Monitor.Exit(syncLock);
					}
				}
			}
		}

		/// <summary>
		/// Per-topic entries are removed only for ids in a cached "TopicIDs" set. Without that set,
		/// only the flag and index are removed, and the next LoadCache overwrites the stale topic
		/// entries under the same keys.
		/// </summary>
		public void ClearCache(int moduleID)
		{
			HashSet<int> topicIDs = DataCache.GetCache<HashSet<int>>("TopicIDs" + moduleID.ToString());
			if (topicIDs != null)
			{
				foreach (int id in topicIDs)
				{
					DataCache.RemoveCache("Topic" + moduleID.ToString() + "_" + id.ToString());
				}
			}

			DataCache.RemoveCache("TopicsLoaded" + moduleID.ToString());
			DataCache.RemoveCache("TopicIndex" + moduleID.ToString());
		}

		/// <summary>
		/// GetChildTopics with publishedOnly false returns every descendant, deleted or not. Each
		/// is undeleted through Update, so its cache entries refresh as well.
		/// </summary>
		public void RecoverTopic(int topicID)
		{
			Topic topic = GetTopic(topicID);
			if (topic != null)
			{
				foreach (Topic t in GetChildTopics(topic.TopicID, false))
				{
					t.Deleted = false;
					t.UpdateDate = DateTime.UtcNow;

					Update(t);
				}
				topic.Deleted = false;
				topic.UpdateDate = DateTime.UtcNow;

				Update(topic);
			}
		}

		/// <summary>
		/// The active-only walk skips topics already deleted and does not descend below them, so
		/// their subtrees are left as they are.
		/// </summary>
		public void SoftDeleteTopic(int topicID)
		{
			Topic topic = GetTopic(topicID);
			if (topic != null)
			{
				foreach (Topic t in GetChildActiveTopics(topic.TopicID, false))
				{
					t.Deleted = true;
					t.UpdateDate = DateTime.UtcNow;

					Update(t);
				}
				topic.Deleted = true;
				topic.UpdateDate = DateTime.UtcNow;

				Update(topic);
			}
		}

		/// <summary>
		/// Descendants are collected once before any change, so detaching them from their parents
		/// does not alter which topics are deleted afterwards. Comments and permissions of each
		/// topic are removed before the topic.
		/// </summary>
		public void HardDeleteTopic(int topicID)
		{
			CommentController cc = new CommentController();
			TopicPermissionController tpc = new TopicPermissionController();
			Topic topic = GetTopic(topicID);

			if (topic != null)
			{
				//set all the child topics to have no parent before deleting them
				List<Topic> childTopics = GetChildTopics(topic.TopicID, false);
				foreach (Topic t in childTopics)
				{
					if (t.ParentTopicID != null)
					{
						t.ParentTopicID = null;
						Update(t);
					}
				}

				foreach (Topic t in childTopics)
				{
					foreach (Comment c in cc.GetCommentsByTopic(t.TopicID))
					{
						cc.Delete(c);
					}

					foreach (TopicPermission topicPermission in tpc.GetTopicPermissionsByTopic(t.TopicID, t.ModuleID))
					{
						tpc.Delete(topicPermission);
					}

					Delete(t);
				}

				foreach (Comment c in cc.GetCommentsByTopic(topic.TopicID))
				{
					cc.Delete(c);
				}

				foreach (TopicPermission topicPermission in tpc.GetTopicPermissionsByTopic(topic.TopicID, topic.ModuleID))
				{
					tpc.Delete(topicPermission);
				}

				Delete(topic);

				// Only the comment cache is cleared here; topic cache entries were removed one by
				// one by Delete.
				cc.ClearCache(topic.ModuleID);
			}
		}

		/// <summary>
		/// Depth-first, pre-order: each topic is followed immediately by its whole subtree,
		/// siblings in display-order/name order. It runs one query per visited topic.
		/// </summary>
		private void GetChildActiveTopicsLocal(int? parentTopicID, List<Topic> childTopics, bool publishedOnly)
		{
			foreach (Topic t in GetShallowChildActiveTopics(parentTopicID, publishedOnly))
			{
				childTopics.Add(t);
				GetChildActiveTopicsLocal(t.TopicID, childTopics, publishedOnly);
			}
		}

		/// <summary>
		/// A null id starts from rows whose ParentTopicID is null; that query has no module filter,
		/// so it covers root topics of every module.
		/// </summary>
		public List<Topic> GetChildActiveTopics(int? parentTopicID, bool publishedOnly)
		{
			List<Topic> childTopics = new List<Topic>();
			GetChildActiveTopicsLocal(parentTopicID, childTopics, publishedOnly);

			return childTopics;
		}

		private void GetChildTopicsLocal(int? parentTopicID, List<Topic> childTopics, bool publishedOnly)
		{
			foreach (Topic t in GetShallowChildTopics(parentTopicID, publishedOnly))
			{
				childTopics.Add(t);
				GetChildTopicsLocal(t.TopicID, childTopics, publishedOnly);
			}
		}

		public List<Topic> GetChildTopics(int? parentTopicID, bool publishedOnly)
		{
			List<Topic> childTopics = new List<Topic>();
			GetChildTopicsLocal(parentTopicID, childTopics, publishedOnly);

			return childTopics;
		}

		/// <summary>
		/// Deleted = 0 is always applied; publishedOnly adds the enabled, published and date-window
		/// conditions.
		/// </summary>
		public IEnumerable<Topic> GetShallowChildActiveTopics(int? parentTopicID, bool publishedOnly)
		{
			using (IDataContext ctx = DataContext.Instance())
			{
				if (parentTopicID.HasValue)
				{
					return ctx.GetRepository<Topic>().Find("WHERE ParentTopicID = @0 AND Deleted = 0" + (publishedOnly ? " AND Enabled = 1 AND Published = 1 AND (PublishDate IS NULL OR PublishDate <= GetDate()) AND (ExpireDate IS NULL OR ExpireDate > GetDate())" : ""), parentTopicID)
						.OrderBy(t => t.DisplayOrder)
						.ThenBy(t => ContentLocale.GetValue(t.Name));
				}
				else
				{
					return ctx.GetRepository<Topic>().Find("WHERE ParentTopicID IS NULL AND Deleted = 0" + (publishedOnly ? " AND Enabled = 1 AND Published = 1 AND (PublishDate IS NULL OR PublishDate <= GetDate()) AND (ExpireDate IS NULL OR ExpireDate > GetDate())" : ""))
						.OrderBy(t => t.DisplayOrder)
						.ThenBy(t => ContentLocale.GetValue(t.Name));
				}
			}
		}

		/// <summary>
		/// Same as GetShallowChildActiveTopics but without the Deleted filter.
		/// </summary>
		public IEnumerable<Topic> GetShallowChildTopics(int? parentTopicID, bool publishedOnly)
		{
			using (IDataContext ctx = DataContext.Instance())
			{
				if (parentTopicID.HasValue)
				{
					return ctx.GetRepository<Topic>().Find("WHERE ParentTopicID = @0" + (publishedOnly ? " AND Enabled = 1 AND Published = 1 AND (PublishDate IS NULL OR PublishDate <= GetDate()) AND (ExpireDate IS NULL OR ExpireDate > GetDate())" : ""), parentTopicID)
						.OrderBy(t => t.DisplayOrder)
						.ThenBy(t => ContentLocale.GetValue(t.Name));
				}
				else
				{
					return ctx.GetRepository<Topic>().Find("WHERE ParentTopicID IS NULL" + (publishedOnly ? " AND Enabled = 1 AND Published = 1 AND (PublishDate IS NULL OR PublishDate <= GetDate()) AND (ExpireDate IS NULL OR ExpireDate > GetDate())" : ""))
						.OrderBy(t => t.DisplayOrder)
						.ThenBy(t => ContentLocale.GetValue(t.Name));
				}
			}
		}

		public void Insert(Topic topic)
		{
			using (IDataContext ctx = DataContext.Instance())
			{
				ctx.GetRepository<Topic>().Insert(topic);
			}

			// The key uses topic.TopicID as it stands after the repository insert, and a clone is
			// cached so later edits to the caller's object do not reach the cache.
			DataCache.SetCache("Topic" + topic.ModuleID.ToString() + "_" + topic.TopicID.ToString(), Prototype.CloneWithDataContract<Topic>(topic));

			List<TopicIndex> topicIndex = DataCache.GetCache<List<TopicIndex>>("TopicIndex" + topic.ModuleID.ToString());
			// The entry is removed, and a copy of the list is changed and stored, so readers still
			// enumerating the cached list are not disturbed. If no index was cached, none is created
			// here and the next read builds it from the database.
			DataCache.RemoveCache("TopicIndex" + topic.ModuleID.ToString());

			if (topicIndex != null)
			{
				topicIndex = new List<TopicIndex>(topicIndex);
				// The new entry copies the same fields that GetTopicIndices selects.
				topicIndex.Add(new TopicIndex() { TopicID = topic.TopicID, Deleted = topic.Deleted, DisplayOrder = topic.DisplayOrder, Enabled = topic.Enabled, Expanded = topic.Expanded, Name = topic.Name, ParentTopicID = topic.ParentTopicID, Published = topic.Published, UrlName = topic.UrlName });

				DataCache.SetCache("TopicIndex" + topic.ModuleID.ToString(), topicIndex, (DNNCacheDependency)null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
			}
		}

		public void Update(Topic topic)
		{
			using (IDataContext ctx = DataContext.Instance())
			{
				ctx.GetRepository<Topic>().Update(topic);
			}

			List<TopicIndex> topicIndex = DataCache.GetCache<List<TopicIndex>>("TopicIndex" + topic.ModuleID.ToString());
			DataCache.RemoveCache("TopicIndex" + topic.ModuleID.ToString());

			if (topicIndex != null)
			{
				// A copy is changed, so readers still enumerating the cached list are not disturbed.
				topicIndex = new List<TopicIndex>(topicIndex);
				// The old entry is replaced; if the topic was not in the list, the new entry is
				// simply added.
				TopicIndex t = topicIndex.Where(tt => tt.TopicID == topic.TopicID).FirstOrDefault();
				if (t != null)
				{
					topicIndex.Remove(t);
				}
				topicIndex.Add(new TopicIndex() { TopicID = topic.TopicID, Deleted = topic.Deleted, DisplayOrder = topic.DisplayOrder, Enabled = topic.Enabled, Expanded = topic.Expanded, Name = topic.Name, ParentTopicID = topic.ParentTopicID, Published = topic.Published, UrlName = topic.UrlName });

				DataCache.SetCache("TopicIndex" + topic.ModuleID.ToString(), topicIndex, (DNNCacheDependency)null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
			}

			// The cached topic is replaced with a fresh clone of the updated object.
			DataCache.RemoveCache("Topic" + topic.ModuleID.ToString() + "_" + topic.TopicID.ToString());
			DataCache.SetCache("Topic" + topic.ModuleID.ToString() + "_" + topic.TopicID.ToString(), Prototype.CloneWithDataContract<Topic>(topic));
		}

		public void Delete(Topic topic)
		{
			using (IDataContext ctx = DataContext.Instance())
			{
				ctx.GetRepository<Topic>().Delete(topic);
			}

			DataCache.RemoveCache("Topic" + topic.ModuleID.ToString() + "_" + topic.TopicID.ToString());

			List<TopicIndex> topicIndex = DataCache.GetCache<List<TopicIndex>>("TopicIndex" + topic.ModuleID.ToString());
			DataCache.RemoveCache("TopicIndex" + topic.ModuleID.ToString());

			if (topicIndex != null)
			{
				// The topic's index entry, if present, is dropped from a copy of the list, so readers
				// still enumerating the cached list are not disturbed, while the rest stays cached.
				topicIndex = new List<TopicIndex>(topicIndex);
				TopicIndex t = topicIndex.Where(tt => tt.TopicID == topic.TopicID).FirstOrDefault();

				// When no entry matched, t is null and Remove returns false, leaving the list
				// unchanged.
				topicIndex.Remove(t);

				DataCache.SetCache("TopicIndex" + topic.ModuleID.ToString(), topicIndex, (DNNCacheDependency)null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
			}
		}
		#endregion
	}
}
