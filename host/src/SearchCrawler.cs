// DNN's search crawler in the host (a scheduled task, as DNN's "Search: Site Crawler"): each module
// whose business controller is a ModuleSearchBase gives the documents changed since the last run,
// which go into the search index.
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Services.Search.Controllers;
using SiteStore = DotNetNuke.StandIn.Site;

namespace Fenrotor.Host
{
    public class SearchCrawler : SchedulerClient
    {
        private static DateTime lastRun = DateTime.MinValue;

        public SearchCrawler(ScheduleHistoryItem scheduleHistoryItem)
        {
            ScheduleHistoryItem = scheduleHistoryItem;
        }

        public override void DoWork()
        {
            DateTime started = DateTime.UtcNow;
            List<ModuleInfo> modules;
            lock (SiteStore.SyncRoot) modules = SiteStore.Modules.Where(m => !m.IsDeleted).ToList();
            int count = 0;
            foreach (var module in modules)
            {
                var desktopModule = module.DesktopModule;
                if (desktopModule == null || string.IsNullOrEmpty(desktopModule.BusinessControllerClass)) continue;
                var type = Type.GetType(desktopModule.BusinessControllerClass, false);
                if (type == null || !typeof(ModuleSearchBase).IsAssignableFrom(type)) continue;
                var documents = ((ModuleSearchBase)Activator.CreateInstance(type)).GetModifiedSearchDocuments(module, lastRun) ?? new List<DotNetNuke.Services.Search.Entities.SearchDocument>();
                SearchController.AddSearchDocuments(documents);
                count += documents.Count;
            }
            lastRun = started;
            ScheduleHistoryItem.Succeeded = true;
            ScheduleHistoryItem.AddLogNote("Indexed " + count + " documents.");
        }
    }
}
