/*
 * Defines one comment row of the ZenvaRel_Comment table for DotNetNuke's data layer, keyed by an
 * auto-incremented CommentID and cached under the table name at normal priority with a timeout of
 * 20. CommentController reads and writes these rows, builds reply threads from ParentCommentID and
 * filters on Approved.
 */
#region Using Directives
using System;

using DotNetNuke;
using DotNetNuke.Framework;
using DotNetNuke.ComponentModel.DataAnnotations;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Journal;
using DotNetNuke.Services.Social.Notifications;
using DotNetNuke.Entities.Content;
using DotNetNuke.Entities.Content.Taxonomy;
#endregion

namespace Fenrotor.Business.Fenrotor.ZenvaRel
{
    [TableName("ZenvaRel_Comment")]
    [PrimaryKey("CommentID", AutoIncrement=true)]
    [Cacheable("ZenvaRel_Comment", System.Web.Caching.CacheItemPriority.Normal, 20)]
    public class Comment
    {
        #region Public Properties
        
        public int CommentID { get; set; }
        public int ModuleID { get; set; }
        public int TopicID { get; set; }
        /// <summary>
        /// Null marks a top-level comment. CommentController looks up roots with "IS NULL", and
        /// deleting a comment sets this to null on each of its descendants.
        /// </summary>
        public int? ParentCommentID { get; set; }
        public int? UserID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Message { get; set; }
        public string UserHostAddress { get; set; }
        public DateTime UpdateDate { get; set; }
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// GetShallowChildComments filters on Approved = 1 when it is called with approvedOnly set.
        /// </summary>
        public bool Approved { get; set; }

        #endregion
    }
}
