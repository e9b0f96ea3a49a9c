/*
 * Loads and saves per-module Configuration rows and creates a default row the first time a module
 * is requested. GetCachedConfigurationByModule keeps each module's row under
 * "ZenvaRel_Configuration_{moduleID}" with no expiry, and Insert, Update, Delete and ClearCache
 * drop that entry. InitializeModule writes the default settings plus a topic permission that gives
 * the all-users role view rights. GetAll builds a paged SQL query for a module's rows.
 */
#region Using Directives
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Web.Caching;

using DotNetNuke;
using DotNetNuke.Data;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.ComponentModel.DataAnnotations;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Cache;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Security.Permissions;

using Fenrotor.Data;
using Fenrotor.Data.Dnn;
#endregion

namespace Fenrotor.Business.Fenrotor.ZenvaRel
{
    public class ConfigurationController
    {
		#region Public Methods
        
		public void ClearCache(int moduleID)
		{
			DataCache.RemoveCache("ZenvaRel_Configuration_" + moduleID.ToString());
		}
        
		public Configuration GetConfiguration(int configurationID)
		{
			using(var ctx = DataContext.Instance())
			{
				return ctx.GetRepository<Configuration>().GetById<int>(configurationID);
			}
        }

		/// <summary>
		/// If no row exists, InitializeModule inserts the defaults and the same query runs again on
		/// the open context. A first call for a module therefore also creates its default topic
		/// permission.
		/// </summary>
		public Configuration GetConfigurationByModule(int moduleID)
		{
		    using(var ctx = DataContext.Instance())
			{
			    var c = ctx.GetRepository<Configuration>().Find("AND ModuleID = @0", moduleID).FirstOrDefault();
			    if(c == null)
			    {
			    	InitializeModule(moduleID);
			    	c = ctx.GetRepository<Configuration>().Find("AND ModuleID = @0", moduleID).FirstOrDefault();
			    }
			    return c;
			}
		}
        
		/// <summary>
		/// The entry has no expiration and NotRemovable priority, so it changes only when a write
		/// or ClearCache removes the key.
		/// </summary>
		public Configuration GetCachedConfigurationByModule(int moduleID)
		{
	        Configuration c = DataCache.GetCache<Configuration>("ZenvaRel_Configuration_" + moduleID.ToString());
			if(c == null)
			{
				c = GetConfigurationByModule(moduleID);
				DataCache.SetCache("ZenvaRel_Configuration_" + moduleID.ToString(), c, (DNNCacheDependency)null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
			}			
			return c;
        }
        
		/// <summary>
		/// sortExpression defaults to ConfigurationID ASC and passes through
		/// SanitizeSqlPartialExpression before it is concatenated. With startRowIndex 20 and
		/// maximumRows 10 the tail reads "OFFSET 20 ROWS FETCH NEXT 10 ROWS ONLY". A maximumRows of
		/// 0 or less drops the FETCH clause and returns every row from the offset on.
		/// </summary>
		public IEnumerable<Configuration> GetAll(string sortExpression, int maximumRows, int startRowIndex, int moduleID)
		{
			if (string.IsNullOrEmpty(sortExpression))
			{
				sortExpression = "ConfigurationID ASC";
			}
			string sql = "SELECT *";
			// DotNetNuke replaces the {databaseOwner} and {objectQualifier} tokens with the
			// installation's schema prefix.
			sql += " FROM {databaseOwner}{objectQualifier}ZenvaRel_Configuration";
			sql += " WHERE 1 = 1";
			sql += " AND ModuleID = @0";
			sql += " ORDER BY " + DataUtil.SanitizeSqlPartialExpression(sortExpression) + "\r\n";
			sql += "OFFSET " + startRowIndex.ToString() + " ROWS" + "\r\n";
			sql +=  (maximumRows > 0 ? "FETCH NEXT " + maximumRows.ToString() + " ROWS ONLY" : "");
			
			using (IDataContext ctx = DataContext.Instance())
			{
			    return ctx.ExecuteQuery<Configuration>(CommandType.Text, sql, moduleID);
			}
		}
		
		public int GetCount(string sortExpression, int maximumRows, int startRowIndex, int moduleID)
		{
		    // Counts by loading every row of the module, so paging arguments do not limit the count.
		    return GetAll(sortExpression, 0, 0, moduleID).Count();
		}
		
		/// <summary>
		/// Sets the defaults, inserts the row, then adds one TopicPermission. That permission has
		/// the all-users role, a null TopicID and UserID, ViewTopic true, and every other right
		/// left null.
		/// </summary>
		public void InitializeModule(int moduleID)
		{
			var configuration = new Configuration();
			configuration.ModuleID = moduleID;
			configuration.CreateDate = DateTime.UtcNow;
			configuration.UpdateDate = DateTime.UtcNow;
			configuration.CommentActive = true;
			configuration.CommentAnonymousActive = true;
			configuration.CommentModerationActive = false;
			configuration.CommentNotificationActive = true;
			configuration.TopicNotificationActive = true;
			configuration.TopicVersionActive = false;
			configuration.TopicVersionMaxItems = 10;
			configuration.WelcomeGuide = ContentLocale.SetValue("Fenrotor Community is a user-driven platform to read and write topics about things that matter.  Get started by reading existing topics, or if you have an account, you can edit topics and create new ones.");
			
			this.Insert(configuration);
			this.ClearCache(moduleID);
			
			//Grant topic viewing rights to all users and roles
			var permissionController = new TopicPermissionController();
			var permission = new TopicPermission();
			permission.AddTopic = null;
			permission.CreateDate = DateTime.UtcNow;
			permission.DeleteTopic = null;
			permission.EditPermission = null;
			permission.EditTopic = null;
			permission.ModuleID = moduleID;
			permission.MoveTopic = null;
			// Globals.glbRoleAllUsers is a string, so it is parsed to get the int RoleID.
			permission.RoleID = int.Parse(Globals.glbRoleAllUsers);
			permission.TopicID = null;
			permission.UpdateDate = DateTime.UtcNow;
			permission.UserID = null;
			permission.ViewTopic = true;

			permissionController.Insert(permission);
			permissionController.ClearCache(moduleID);
		}
		
		/// <summary>
		/// Delete, Update and Insert build the cache key from configuration.ModuleID, so that value
		/// must be set on the object passed in.
		/// </summary>
		public void Delete(Configuration configuration)
		{
		    using(var ctx = DataContext.Instance())
		    {
				var rep = ctx.GetRepository<Configuration>();
				rep.Delete(configuration);
			}
			
			DataCache.RemoveCache("ZenvaRel_Configuration_" + configuration.ModuleID.ToString());
		}

		public void Update(Configuration configuration)
		{           
			using(var ctx = DataContext.Instance())
			{
				var rep = ctx.GetRepository<Configuration>();
				rep.Update(configuration);
			}
			
			DataCache.RemoveCache("ZenvaRel_Configuration_" + configuration.ModuleID.ToString());
		}

		public void Insert(Configuration configuration)
		{
		    using(var ctx = DataContext.Instance())
		    {
				var rep = ctx.GetRepository<Configuration>();
				rep.Insert(configuration);
			}
			
			DataCache.RemoveCache("ZenvaRel_Configuration_" + configuration.ModuleID.ToString());
		}
		
		#endregion
    }
}
