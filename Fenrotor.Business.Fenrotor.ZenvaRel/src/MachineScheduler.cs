/*
 * A DotNetNuke scheduled task keeps one embedding file for each published, enabled topic in every
 * module that has MachineActive on. For each module of the definition "Fenrotor - Fenrotor" in
 * every portal, it turns topic text into embeddings through MachineController and writes the float
 * list with BinaryFormatter into a per-module folder. It then deletes files for topics that have
 * left the enabled set and clears the machine cache if anything changed. A static lock keeps runs
 * in one AppDomain from overlapping. Errors for a single topic or module are logged and the run
 * goes on.
 */
#region Using Directives
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Threading;
using System.Web;

using DotNetNuke;
using DotNetNuke.Framework;
using DotNetNuke.ComponentModel.DataAnnotations;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Journal;
using DotNetNuke.Services.Social.Notifications;
using DotNetNuke.Entities.Content;
using DotNetNuke.Entities.Content.Taxonomy;

using Fenrotor.Data.Dnn;
#endregion

namespace Fenrotor.Business.Fenrotor.ZenvaRel
{
    /// <summary>
    /// Pairs a topic id with its embedding vector. It is marked Serializable so BinaryFormatter can
    /// write it.
    /// </summary>
    [Serializable]
    public class TopicEmbedding
    {
        #region Public Properties
        
        public int TopicID { get; set; }
        public List<float> Vectors { get; set; }

        #endregion
    }
    
    public class MachineScheduler : SchedulerClient
    {
        /// <summary>
        /// The lock is static, so it is shared by every instance in the AppDomain, and a second
        /// DoWork waits until the first one finishes.
        /// </summary>
        private static readonly object syncLock = new object();
        
        #region Private Members
        
        private TopicController topicController;

        #endregion

        #region Constructors

        public MachineScheduler(ScheduleHistoryItem scheduleHistoryItem)
        {
            topicController = new TopicController();
            base.ScheduleHistoryItem = scheduleHistoryItem;
        }

        #endregion

        #region "Optional Interfaces"

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// DoWork runs when the Scheduled Event is triggered by the Scheduler. 
        /// Use this method to signify to the host that the background thread has succeeded or failed.
        /// </summary>
        /// -----------------------------------------------------------------------------
        public override void DoWork()
        {
            try
            {
                lock (syncLock)
                {
                    var portals = new PortalController();
                    foreach (PortalInfo portal in portals.GetPortals())
                    {
                        var modules = new ModuleController().GetModulesByDefinition(portal.PortalID, "Fenrotor - Fenrotor");
                        foreach (ModuleInfo module in modules)
                        {
                            try
                            {
                                // Read through the configuration cache. For a module with no
                                // configuration yet, this creates the defaults, in which
                                // MachineActive is false.
                                var configuration = new ConfigurationController().GetCachedConfigurationByModule(module.ModuleID);
                                if (configuration.MachineActive)
                                {
                                    MachineController machineController = new MachineController();
                                    bool storageChanged = false;

                                    var storageDir = HttpRuntime.AppDomainAppPath + "//Data//Taldezo//Fenrotor//machines//" + configuration.ModuleID + "//";
                                    if (!Directory.Exists(storageDir))
                                    {
                                        Directory.CreateDirectory(storageDir);
                                    }
                                    // The Where is deferred, so the enabled topics are enumerated
                                    // again by the cleanup check below. Files for topics that are
                                    // enabled but unpublished are kept, because cleanup only tests
                                    // whether the topic is in the enabled set.
                                    var topics = topicController.GetCachedSortedActiveTopics(module.ModuleID).Where(t => t.Enabled);
                                    foreach (Topic topic in topics)
                                    {
                                        if (topic.Published)
                                        {
                                            string fileName = storageDir + "embeddings_" + topic.TopicID + ".bin";
                                            if (File.Exists(fileName))
                                            {
                                                var lastChange = File.GetLastWriteTime(fileName);
                                                // The file's write time is converted to UTC and
                                                // compared with UpdateDate. A file written at 10:05
                                                // skips a topic updated at 10:00, while an update at
                                                // 10:10 causes the topic to be embedded again.
                                                if (lastChange.ToUniversalTime() >= topic.UpdateDate)
                                                {
                                                    continue;
                                                }
                                            }
                                            try
                                            {
                                                // The topic's stored content is read through
                                                // ContentLocale and converted from HTML to plain
                                                // text before it is embedded.
                                                List<float> embeddings = machineController.Embed(module.ModuleID, HtmlUtils.ConvertToText(ContentLocale.GetValue(topic.TopicContent)));

                                                // Create truncates an existing file, so no bytes
                                                // from an older, longer file remain.
                                                using (Stream stream = File.Create(fileName))
                                                {
                                                    BinaryFormatter formatter = new BinaryFormatter();
                                                    formatter.Serialize(stream, embeddings);
                                                    stream.Flush();
                                                    stream.Close();
                                                    stream.Dispose();
                                                }
                                                storageChanged = true;

                                                // Successive embedding requests are spaced at least
                                                // one second apart.
                                                Thread.Sleep(1000);
                                            }
                                            catch (Exception e)
                                            {
                                                // Only this topic is abandoned. It is tried again on
                                                // the next run if its file is still missing or older
                                                // than the topic.
                                                Exceptions.ProcessSchedulerException(e);
                                            }
                                        }
                                    }
                                    foreach (var file in Directory.GetFiles(storageDir, "*.bin"))
                                    {
                                        // "embeddings_42.bin" yields 42. Any other .bin name makes
                                        // int.Parse throw into the module-level catch, which skips
                                        // the rest of the cleanup and the cache clear for that
                                        // module.
                                        int fileTopicID = int.Parse(Path.GetFileNameWithoutExtension(file).ToLower().Replace("embeddings_", ""));
                                        if (!topics.Any(t => t.TopicID == fileTopicID))
                                        {
                                            File.Delete(file);
                                            storageChanged = true;
                                        }
                                    }
                                    // The machine cache is cleared only when a file was written or
                                    // deleted.
                                    if (storageChanged)
                                    {
                                        machineController.ClearCache(module.ModuleID);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Exceptions.ProcessSchedulerException(e);
                            }
                        }
                    }

                    // Succeeded is set even when some topics or modules logged exceptions, because
                    // those were caught inside the loops.
                    ScheduleHistoryItem.Succeeded = true; //REQUIRED
                    ScheduleHistoryItem.AddLogNote("ZenvaRel.BuildMachine completed successfully.");
                }
            }
            catch (Exception ex)
            {
                // Only an exception outside the per-module catch reaches here, for example one
                // raised while listing portals or modules.
                ScheduleHistoryItem.Succeeded = false;
                ScheduleHistoryItem.AddLogNote("ZenvaRel.BuildMachine failed: ");
                //notification that we have errored
                Errored(ref ex);
                //log it
                Exceptions.ProcessSchedulerException(ex);
            }
        }
        #endregion
    }
}
