/*
 * Reads and writes Comment rows through DotNetNuke repositories, opening a new DataContext for
 * each call. Insert, Update and Delete each remove the per-module list cache
 * "ZenvaRel_Comments_{moduleID}" that GetCachedSortedComments fills, so the next cached read
 * reloads from the database. Reply threads come from GetChildComments, which walks replies
 * depth-first with one query per comment through GetShallowChildComments. Delete uses that walk to
 * remove a comment together with all of its descendants.
 */
#region Using Directives
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Web.Caching;

using DotNetNuke;
using DotNetNuke.Data;
using DotNetNuke.Common.Utilities;
using DotNetNuke.ComponentModel.DataAnnotations;
using DotNetNuke.Services.Cache;

using Fenrotor.Data;
#endregion

namespace Fenrotor.Business.Fenrotor.ZenvaRel
{
    public class CommentController
    {
		#region Public Methods
        
		public Comment GetComment(int commentID)
		{
			using(IDataContext ctx = DataContext.Instance())
			{
				return ctx.GetRepository<Comment>().GetById<int>(commentID);
			}
        }

		public IEnumerable<Comment> GetCommentsByTopic(int topicID)
		{
            using(IDataContext ctx = DataContext.Instance())
            {
            	return ctx.GetRepository<Comment>().Find("AND TopicID = @0", topicID);
            }
        }
        
		/// <summary>
		/// Every row found by GetChildComments has a non-null parent, so the first loop detaches
		/// all descendants. Each recursive Delete(cc) then finds no children of its own and removes
		/// only that row, so a thread A &gt; B &gt; C is deleted as B, C, then A. Each detach and
		/// each delete also clears the module's comment cache.
		/// </summary>
		public void Delete(Comment comment)
		{
            var c = GetChildComments(comment.CommentID, false);
            foreach(var cc in c)
            {
                if(cc.ParentCommentID != null)
                {
                    cc.ParentCommentID = null;
                    Update(cc);
                }
            }
            foreach(var cc in c)
            {
                Delete(cc);
            }

            using(IDataContext ctx = DataContext.Instance())
			{
				ctx.GetRepository<Comment>().Delete(comment);
			}

			// The key must match the one GetCachedSortedComments uses, or the cached list would
			// keep showing deleted rows.
			DataCache.RemoveCache("ZenvaRel_Comments_" + comment.ModuleID.ToString());
		}

		public void Update(Comment comment)
		{           
			using(IDataContext ctx = DataContext.Instance())
			{
				ctx.GetRepository<Comment>().Update(comment);
			}

			DataCache.RemoveCache("ZenvaRel_Comments_" + comment.ModuleID.ToString());
		}

		public void Insert(Comment comment)
		{
			using(IDataContext ctx = DataContext.Instance())
			{
				ctx.GetRepository<Comment>().Insert(comment);
			}

			DataCache.RemoveCache("ZenvaRel_Comments_" + comment.ModuleID.ToString());
		}
		
        /// <summary>
        /// Appends in depth-first preorder: each reply comes before its own replies, and siblings
        /// are in CreateDate order. Root replies B (with reply C) and D yield B, C, D.
        /// </summary>
        private void GetChildCommentsRecursive(int? parentCommentID, List<Comment> childComments, bool approvedOnly)
        {
            foreach(var c in GetShallowChildComments(parentCommentID, approvedOnly))
            {
                childComments.Add(c);
                GetChildCommentsRecursive(c.CommentID, childComments, approvedOnly);
            }
        }
		/// <summary>
		/// With a null parentCommentID the walk starts from every top-level comment in the table,
		/// because no module or topic filter is applied.
		/// </summary>
		public List<Comment> GetChildComments(int? parentCommentID, bool approvedOnly)
		{
			List<Comment> childComments = new List<Comment>();

            GetChildCommentsRecursive(parentCommentID, childComments, approvedOnly);
            
            return childComments;
		}

		public IEnumerable<Comment> GetShallowChildComments(int? parentCommentID, bool approvedOnly)
		{
			using(IDataContext ctx = DataContext.Instance())
			{
                if(approvedOnly)
                {
				    // For a null parent the SQL uses "IS NULL" and leaves @0 unused; otherwise it
				    // compares with @0. Ordering by CreateDate happens in memory after Find
				    // returns.
				    return ctx.GetRepository<Comment>().Find("AND ParentCommentID " + (parentCommentID == null ? "IS NULL" : "= @0") + " AND Approved = 1", parentCommentID).OrderBy(c => c.CreateDate);
                }
                else
                {
                    return ctx.GetRepository<Comment>().Find("AND ParentCommentID " + (parentCommentID == null ? "IS NULL" : "= @0"), parentCommentID).OrderBy(c => c.CreateDate);
				}
			}
        }
        
        /// <summary>
        /// The list is stored with no absolute or sliding expiration and NotRemovable priority, so
        /// it stays until Insert, Update, Delete or ClearCache removes the key.
        /// </summary>
        public List<Comment> GetCachedSortedComments(int moduleID)
        {
            var items = DataCache.GetCache<List<Comment>>("ZenvaRel_Comments_" + moduleID.ToString());
            if (items == null)
            {
                items = GetSortedComments(moduleID).ToList();
                DataCache.SetCache("ZenvaRel_Comments_" + moduleID.ToString(), items, (DNNCacheDependency)null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
            }
            return items;
        }
        
        public IEnumerable<Comment> GetSortedComments(int moduleID)
        {
			using(IDataContext ctx = DataContext.Instance())
			{
			    // Oldest comment first.
			    return ctx.GetRepository<Comment>().Find("AND ModuleID = @0", moduleID).OrderBy(c => c.CreateDate);
			}
        }

		public void ClearCache(int moduleID)
		{
			DataCache.RemoveCache("ZenvaRel_Comments_" + moduleID.ToString());
        }

		#endregion
    }
}
