// Stands in for the DNN platform (a plain stand-in): DotNetNuke.Entities.Content, .Content.Taxonomy, .Host and empty namespaces.
using System.Collections.Generic;

namespace DotNetNuke.Entities.Content
{
    public class ContentItem
    {
        public ContentItem()
        {
            ContentItemId = -1;
            ModuleID = -1;
            TabID = -1;
            Terms = new List<Taxonomy.Term>();
        }

        public int ContentItemId { get; set; }
        public int ModuleID { get; set; }
        public int TabID { get; set; }
        public string Content { get; set; }
        public List<Taxonomy.Term> Terms { get; set; }
    }
}

namespace DotNetNuke.Entities.Content.Taxonomy
{
    public class Term
    {
        public Term()
        {
            ChildTerms = new List<Term>();
        }

        public int TermId { get; set; }
        public string Name { get; set; }
        public List<Term> ChildTerms { get; set; }
    }
}

namespace DotNetNuke.Entities.Host
{
    /// <summary>
    /// PerformanceSetting here is a plain static with a fixed starting value that any code may set;
    /// in DNN it is read-only and comes from the stored host settings.
    /// </summary>
    public class Host
    {
        /// <summary>The host's caching level; the host may change it.</summary>
        public static Common.Globals.PerformanceSettings PerformanceSetting { get; set; } = Common.Globals.PerformanceSettings.ModerateCaching;
    }
}

namespace DotNetNuke
{
    /// <summary>Placeholder so the namespace can be imported; nothing from it is used.</summary>
    public class StandInNamespace { }
}
namespace DotNetNuke.Application { public class StandInNamespace { } }
namespace DotNetNuke.Collections { public class StandInNamespace { } }
namespace DotNetNuke.Entities { public class StandInNamespace { } }
namespace DotNetNuke.Entities.Controllers { public class StandInNamespace { } }
namespace DotNetNuke.Entities.Modules.Settings { public class StandInNamespace { } }
namespace DotNetNuke.Entities.Controls { public class StandInNamespace { } }
namespace DotNetNuke.Framework.JavaScriptLibraries { public class StandInNamespace { } }
namespace DotNetNuke.Framework.Providers { public class StandInNamespace { } }
namespace DotNetNuke.Instrumentation { public class StandInNamespace { } }
namespace DotNetNuke.Security.Profile { public class StandInNamespace { } }
namespace DotNetNuke.Security.Cryptography { public class StandInNamespace { } }
namespace DotNetNuke.Services { public class StandInNamespace { } }
namespace DotNetNuke.Services.Authentication { public class StandInNamespace { } }
namespace DotNetNuke.Services.Connections { public class StandInNamespace { } }
namespace DotNetNuke.Services.Deployment { public class StandInNamespace { } }
namespace DotNetNuke.Services.Install { public class StandInNamespace { } }
namespace DotNetNuke.Services.EventQueue { public class StandInNamespace { } }
namespace DotNetNuke.Services.Installer.Blocker { public class StandInNamespace { } }
namespace DotNetNuke.Services.Journal { public class StandInNamespace { } }
namespace DotNetNuke.Services.Search { public class StandInNamespace { } }
namespace DotNetNuke.Services.Search.Internals { public class StandInNamespace { } }
namespace DotNetNuke.Services.Social.Messaging { public class StandInNamespace { } }
namespace DotNetNuke.Services.Social.Notifications { public class StandInNamespace { } }
namespace DotNetNuke.UI { public class StandInNamespace { } }
namespace DotNetNuke.UI.ControlPanels { public class StandInNamespace { } }
namespace DotNetNuke.Web.Client { public class StandInNamespace { } }
namespace DotNetNuke.Web.UI { public class StandInNamespace { } }
namespace DotNetNuke.Web.UI.WebControls.Extensions { public class StandInNamespace { } }
namespace DotNetNuke.WebUtility { public class StandInNamespace { } }
namespace DotNetNuke.Modules.SolmeTec { public class StandInNamespace { } }
namespace DotNetNuke.Modules.Fenrotor.Dnn.Storefront { public class StandInNamespace { } }
