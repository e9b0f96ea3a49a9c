// Stands in for the DNN platform (a plain stand-in): DotNetNuke.Entities.Tabs, the site's pages from the site store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Entities.Content;
using DotNetNuke.Framework;
using DotNetNuke.Services.Localization;
using DotNetNuke.StandIn;

namespace DotNetNuke.Entities.Tabs
{
    public class TabInfo : ContentItem
    {
        private ArrayList breadCrumbs;

        public TabInfo()
        {
            TabID = -1;
            ParentId = -1;
            PortalID = -1;
            IsVisible = true;
        }

        public int PortalID { get; set; }
        public int ParentId { get; set; }
        public string TabName { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string CultureCode { get; set; }
        /// <summary>TabID of the tab this one translates (-1 for a tab in the default language).</summary>
        public int DefaultLanguageTabId { get; set; } = -1;
        public bool IsVisible { get; set; }
        public bool IsDeleted { get; set; }
        public bool DisableLink { get; set; }
        public int TabOrder { get; set; }

        public string LocalizedTabName
        {
            get { return TabName; }
        }

        /// <summary>A copy with bread crumbs of its own.</summary>
        public TabInfo Clone()
        {
            var clone = (TabInfo)MemberwiseClone();
            clone.breadCrumbs = null;
            return clone;
        }

        /// <summary>"//Parent//Child" as DNN builds it from the tab names.</summary>
        public string TabPath
        {
            // TabPath has no setter here and is rebuilt on every read from BreadCrumbs, whereas in
            // DNN it is a stored, settable value of the tab.
            get { return string.Concat(BreadCrumbs.Cast<TabInfo>().Select(t => "//" + (t.TabName ?? string.Empty).Replace(" ", string.Empty))); }
        }

        public int Level
        {
            // Level is also worked out from the bread crumbs on each read (a tab whose ParentId is
            // below 0 gives one crumb, so level 0), whereas DNN keeps it as a stored, settable
            // value.
            get { return BreadCrumbs.Count - 1; }
        }

        /// <summary>The tabs from the root down to this one.</summary>
        public ArrayList BreadCrumbs
        {
            get
            {
                if (breadCrumbs == null)
                {
                    var crumbs = new List<TabInfo>();
                    var tab = this;
                    while (tab != null && crumbs.Count < 64)
                    {
                        crumbs.Insert(0, tab);
                        tab = tab.ParentId >= 0 ? Site.GetTab(tab.ParentId) : null;
                    }
                    breadCrumbs = new ArrayList(crumbs);
                }
                return breadCrumbs;
            }
            set { breadCrumbs = value; }
        }
    }

    public interface ITabController
    {
        TabInfo GetTab(int tabId, int portalId);
        TabInfo GetTabByCulture(int tabId, int portalId, Locale locale);
        List<TabInfo> GetTabsByPortal(int portalId);
    }

    public class TabController : ServiceLocator<ITabController, TabController>, ITabController
    {
        public TabInfo GetTab(int tabId, int portalId)
        {
            var tab = Site.GetTab(tabId);
            return tab != null && (portalId < 0 || tab.PortalID == portalId) ? tab : null;
        }

        public List<TabInfo> GetTabsByPortal(int portalId)
        {
            lock (Site.SyncRoot) return Site.Tabs.Where(t => t.PortalID == portalId).OrderBy(t => t.TabOrder).ToList();
        }

        /// <summary>The translation of the tab in the locale's culture, else the tab itself.</summary>
        public TabInfo GetTabByCulture(int tabId, int portalId, Locale locale)
        {
            var tab = GetTab(tabId, portalId);
            if (tab == null || locale == null || string.Equals(tab.CultureCode, locale.Code, StringComparison.OrdinalIgnoreCase)) return tab;
            int baseTabId = tab.DefaultLanguageTabId >= 0 ? tab.DefaultLanguageTabId : tab.TabID;
            lock (Site.SyncRoot)
                return Site.Tabs.FirstOrDefault(t => (t.TabID == baseTabId || t.DefaultLanguageTabId == baseTabId) && string.Equals(t.CultureCode, locale.Code, StringComparison.OrdinalIgnoreCase))
                       ?? tab;
        }

        public static List<TabInfo> GetPortalTabs(int portalId, int excludeTabId, bool includeNoneSpecified, bool includeHidden, bool includeDeleted, bool includeURL)
        {
            var tabs = new List<TabInfo>();
            if (includeNoneSpecified) tabs.Add(new TabInfo { TabID = -1, TabName = "<None Specified>", PortalID = portalId });
            lock (Site.SyncRoot)
                tabs.AddRange(Site.Tabs.Where(t => t.PortalID == portalId && t.TabID != excludeTabId && (includeHidden || t.IsVisible) && (includeDeleted || !t.IsDeleted) && (includeURL || string.IsNullOrEmpty(t.Url)))
                    .OrderBy(t => t.TabOrder));
            return tabs;
        }
    }
}
