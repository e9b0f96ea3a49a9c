/*
 * Maps one row of ZenvaRel_TopicPermission: per-action flags granting topic rights within a module
 * to a role or user. The database generates the row id, and the DNN data layer caches rows under
 * the ZenvaRel_TopicPermission key.
 */
using System;
using DotNetNuke.ComponentModel.DataAnnotations;
using System.Web.Caching;

namespace Fenrotor.Business.Fenrotor.ZenvaRel
{
    [TableName("ZenvaRel_TopicPermission")]
    [PrimaryKey("TopicPermissionID", AutoIncrement = true)]
    [Cacheable("ZenvaRel_TopicPermission", CacheItemPriority.Normal, 20)]
    public class TopicPermission
    {
        #region Auto-Generated Properties

            // Public Properties 
            public int TopicPermissionID { get; set; }
            public int ModuleID { get; set; }
            /// <summary>
            /// A null TopicID marks a row tied to no topic. GetTopicPermissionsByTopic matches such
            /// rows with IS NULL.
            /// </summary>
            public int? TopicID { get; set; }
            /// <summary>
            /// Each flag is nullable, so a row can leave an action unset rather than granted or
            /// denied.
            /// </summary>
            public bool? ViewTopic { get; set; }
            public bool? AddTopic { get; set; }
            public bool? EditTopic { get; set; }
            public bool? DeleteTopic { get; set; }
            public bool? MoveTopic { get; set; }
            public bool? EditPermission { get; set; }
            /// <summary>
            /// RoleID and UserID are both nullable. GetTopicPermissionsByModule sorts by UserID
            /// before RoleID.
            /// </summary>
            public int? RoleID { get; set; }
            public int? UserID { get; set; }
            public DateTime UpdateDate { get; set; }
            public DateTime CreateDate { get; set; }
        #endregion
    }
}
