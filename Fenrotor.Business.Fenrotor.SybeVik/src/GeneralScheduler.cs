/*
 * A DotNetNuke scheduled task that purges stored view state older than each portal's configured
 * storage duration. Inside a static lock, so overlapping runs in one app domain cannot interleave,
 * it walks every portal and reads the cached configuration. It computes a UTC cutoff, deletes
 * files in the portal's viewstates folder last accessed before that cutoff, and asks
 * ViewStateController to delete database rows older than it. An exception for one portal is logged
 * and the loop continues. Only an exception outside the per-portal block marks the run failed.
 */
using System;

using DotNetNuke.Services.Scheduling;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Portals;
using System.Web;
using System.IO;

namespace Fenrotor.Business.Fenrotor.SybeVik
{
    public class GeneralScheduler : SchedulerClient
    {
        /// <summary>
        /// Static, so the lock is shared by every instance in the app domain.
        /// </summary>
        static readonly object syncLock = new object();

        /// <summary>
        /// DoWork records success or failure and log notes on this history item.
        /// </summary>
        public GeneralScheduler(ScheduleHistoryItem scheduleHistoryItem)
        {
            ScheduleHistoryItem = scheduleHistoryItem;
        }

        public override void DoWork()
        {
            try
            {
                lock (syncLock)
                {
                    var dnnController = new PortalAliasController();

                    ConfigurationController ConfigurationController = new ConfigurationController();
                    ViewStateController ViewStateController = new ViewStateController();

                    var portals = new PortalController().GetPortals();
                    foreach (PortalInfo portal in portals)
                    {
                        try
                        {
                            var config = ConfigurationController.GetCachedConfigurationByPortal(portal.PortalID);
                            // For example, a duration of 20 at 10:30 UTC gives a cutoff of 10:10
                            // UTC; UTC matches the file times read below.
                            var minDate = DateTime.UtcNow.AddMinutes(config.ViewStateStorageDuration * -1);
                            // The folder the page state persister writes its files to.
                            var cacheFolder = Path.Combine(HttpRuntime.AppDomainAppPath, Global.FilePaths.ModuleFolder.TrimStart('/'), portal.PortalID.ToString(), "viewstates");
                            // ModuleFolder has its leading slash trimmed so Path.Combine does not
                            // treat it as rooted and drop the application path. A missing folder
                            // skips the file step, but the database delete still runs.
                            if (Directory.Exists(cacheFolder))
                            {
                                var files = Directory.GetFiles(cacheFolder);
                                foreach (string file in files)
                                {
                                    // This compares last access time, so a file read recently
                                    // survives even if it was written long ago.
                                    if (File.GetLastAccessTimeUtc(file) < minDate)
                                    {
                                        File.Delete(file);
                                    }

                                }
                            }

                            // The expired database rows are cleared for every portal.
                            ViewStateController.DeleteExpired(portal.PortalID, minDate);

                        }
                        catch (Exception ex)
                        {
                            // Logging here instead of rethrowing lets the remaining portals still
                            // be processed.
                            Exceptions.LogException(ex);
                        }
                    }



                    // Reached once the loop ends, even if some portals logged errors.
                    ScheduleHistoryItem.Succeeded = true;
                    ScheduleHistoryItem.AddLogNote("Optimizer executed at: ");
                }
            }
            catch (Exception ex)
            {
                // Failure path: the history item is marked failed and noted, then the exception is
                // passed to Errored and the DotNetNuke scheduler exception handler.
                ScheduleHistoryItem.Succeeded = false;
                ScheduleHistoryItem.AddLogNote("Optimizer task failed: ");

                Errored(ref ex);
                Exceptions.ProcessSchedulerException(ex);
            }
        }
    }
}
