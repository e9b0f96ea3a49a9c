/*
 * Holds one module's settings row in ZenvaRel_Configuration, keyed by an auto-incremented
 * ConfigurationID: switches for comments, topic notifications and topic versioning, plus the
 * machine settings that MachineScheduler reads. The welcome guide is stored as a string column and
 * exposed as a parsed XElement.
 */
#region Using Directives
using System;
using System.Xml.Linq;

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
    [TableName("ZenvaRel_Configuration")]
    [PrimaryKey("ConfigurationID", AutoIncrement=true)]
    [Cacheable("ZenvaRel_Configuration", System.Web.Caching.CacheItemPriority.Normal, 20)]
    public class Configuration
    {
        #region Private Members
        
        /// <summary>
        /// Holds the parsed welcome guide. The WelcomeGuide getter fills it on first read.
        /// </summary>
        private XElement _WelcomeGuide;
        
        #endregion
        
        #region Public Properties
        
        public int ConfigurationID { get; set; }
        public int ModuleID { get; set; }
        public DateTime UpdateDate { get; set; }
        public DateTime CreateDate { get; set; }
        public bool CommentActive { get; set; }
        public bool CommentAnonymousActive { get; set; }
        public bool CommentNotificationActive { get; set; }
        public bool CommentModerationActive { get; set; }
        /// <summary>
        /// The getter parses _WelcomeGuideString only while the cached element is null. An empty or
        /// null string gives null and is checked again on each read, and malformed XML makes
        /// XElement.Parse throw. The setter updates both fields, but assigning _WelcomeGuideString
        /// directly after a parse leaves the old element in place.
        /// </summary>
        [IgnoreColumn]
        public XElement WelcomeGuide { get { if(_WelcomeGuide == null) { _WelcomeGuide = String.IsNullOrEmpty(_WelcomeGuideString) ? null : XElement.Parse(_WelcomeGuideString); } return _WelcomeGuide; } set { _WelcomeGuide = value; _WelcomeGuideString = value == null ? null : value.ToString(); } }
        /// <summary>
        /// This is the property mapped to the WelcomeGuide column. The XElement view is marked
        /// IgnoreColumn.
        /// </summary>
        [ColumnName("WelcomeGuide")]
        public string _WelcomeGuideString {get; set; }
        public bool TopicNotificationActive { get; set; }
        /// <summary>
        /// InitializeModule sets 10 for new modules.
        /// </summary>
        public int? TopicVersionMaxItems { get; set; }
        public bool TopicVersionActive { get; set; }
        /// <summary>
        /// MachineScheduler checks this per module before it builds embeddings. InitializeModule
        /// never sets it, so new modules start with false.
        /// </summary>
        public bool MachineActive { get; set; }
        public string MachineProvider { get; set; }
        public string MachineProvidersOpenAIAPIKey { get; set; }

        #endregion
    }
}
