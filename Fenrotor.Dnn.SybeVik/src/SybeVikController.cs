/*
 * Module upgrade hook that the DNN framework calls with a version string. Only for "01.00.00" does
 * it prepare files under the application root: it creates the OptimizerSitemap folder, renames any
 * existing sitemapindex.xml to a timestamped backup, and writes a new index that points at
 * OptimizerSitemap.aspx. It then stamps the jpg files in OptimizerImages with the current time and
 * registers the cleanup schedule if it is not already present. For every version, including ones
 * it does nothing for, it returns a message naming that version.
 */
using System;
using System.IO;
using System.Web;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Scheduling;

namespace Fenrotor.Dnn.SybeVik
{
    public class SybeVikController : IUpgradeable
    {
        /// <summary>
        /// Upgrades the module.
        /// </summary>
        /// <param name="version">The version.</param>
        public string UpgradeModule(string version)
        {
            if (version == "01.00.00")
            {
                // Paths are formed by plain concatenation, relying on AppDomainAppPath ending with
                // a directory separator.
                if (!Directory.Exists(HttpRuntime.AppDomainAppPath + @"OptimizerSitemap"))
                {
                    Directory.CreateDirectory(HttpRuntime.AppDomainAppPath + @"OptimizerSitemap");
                }

                if (File.Exists(HttpRuntime.AppDomainAppPath + @"sitemapindex.xml"))
                {
                    // The backup name carries the UTC time as yyyyMMddHHmmss, so each upgrade run
                    // keeps a separate copy instead of colliding with an earlier backup.
                    File.Move(HttpRuntime.AppDomainAppPath + @"sitemapindex.xml", HttpRuntime.AppDomainAppPath + @"sitemapindex.Backup" + DateTime.UtcNow.ToString("yyyyMMddHHmmss"));
                }

                // WriteAllText creates the file or replaces it, and writes the literal text as
                // shown.
                File.WriteAllText(HttpRuntime.AppDomainAppPath + @"sitemapindex.xml", @"<?xml version=""1.0"" encoding=""utf-8""?>
<sitemapindex xmlns=""http://www.sitemaps.org/schemas/sitemap/0.9"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:schemaLocation=""http://www.sitemaps.org/schemas/sitemapindex/0.9 http://www.sitemaps.org/schemas/sitemap/0.9/siteindex.xsd"">
	<sitemap>
		<loc>{0}/OptimizerSitemap.aspx</loc>
		<lastmod>{1}</lastmod>
	</sitemap>
</sitemapindex>
");

                // Each jpg's last-write time is set to the current time.
                foreach (string currentFile in Directory.GetFiles(HttpRuntime.AppDomainAppPath + @"OptimizerImages", "*.jpg"))
                {
                    File.SetLastWriteTime(currentFile, DateTime.UtcNow);
                }

                // The lookup by friendly name means a repeated upgrade does not add a second copy
                // of the schedule.
                ScheduleItem scheduleItem = SchedulingProvider.Instance().GetSchedule("CleanupOptimizerFilesScheduleItem", "");
                if (scheduleItem == null)
                {
                    scheduleItem = new ScheduleItem();
                    scheduleItem.FriendlyName = "CleanupOptimizerFilesScheduleItem";
                    // The job type is named as a string, so it is resolved from the App_Code
                    // assembly only when the scheduler loads it.
                    scheduleItem.TypeFullName = "Fenrotor.Dnn.SybeVik.CleanupOptimizerDirectoryByDayScheduleItem, App_Code";
                    // TimeLapse 60 with measurement "d" runs the job every 60 days. It is attached
                    // to APPLICATION_START and skips catch-up of missed runs.
                    scheduleItem.TimeLapse = 60;
                    scheduleItem.TimeLapseMeasurement = "d";
                    scheduleItem.RetryTimeLapse = -1;
                    scheduleItem.RetryTimeLapseMeasurement = "m";
                    scheduleItem.RetainHistoryNum = -1;
                    scheduleItem.AttachToEvent = "APPLICATION_START";
                    scheduleItem.CatchUpEnabled = false;
                    scheduleItem.Enabled = true;
                    scheduleItem.ObjectDependencies = "";
                    scheduleItem.Servers = "";

                    SchedulingProvider.Instance().AddSchedule(scheduleItem);
                }
            }

            return string.Format("Upgrade to {0}", version);
        }
    }
}
