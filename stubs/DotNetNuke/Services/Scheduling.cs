// Stands in for the DNN platform (a plain stand-in): DotNetNuke.Services.Scheduling, schedule items and their history
// kept in the site store, and a runner the host calls to run them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DotNetNuke.StandIn;

namespace DotNetNuke.Services.Scheduling
{
    public class ScheduleItem
    {
        public ScheduleItem()
        {
            ScheduleID = -1;
            TimeLapse = -1;
            TimeLapseMeasurement = "s";
            RetryTimeLapse = -1;
            RetryTimeLapseMeasurement = "s";
            RetainHistoryNum = 0;
            AttachToEvent = string.Empty;
            ObjectDependencies = string.Empty;
            Servers = string.Empty;
            FriendlyName = string.Empty;
            TypeFullName = string.Empty;
        }

        public int ScheduleID { get; set; }
        public string TypeFullName { get; set; }
        public string FriendlyName { get; set; }
        public int TimeLapse { get; set; }
        public string TimeLapseMeasurement { get; set; }
        public int RetryTimeLapse { get; set; }
        public string RetryTimeLapseMeasurement { get; set; }
        public int RetainHistoryNum { get; set; }
        public string AttachToEvent { get; set; }
        public bool CatchUpEnabled { get; set; }
        public bool Enabled { get; set; }
        public string ObjectDependencies { get; set; }
        public string Servers { get; set; }
        public DateTime ScheduleStartDate { get; set; }
        public DateTime NextStart { get; set; }

        /// <summary>The time after the given one by a lapse in DNN's units (s, m/mi, h, d, w, mo, y).</summary>
        public static DateTime AddLapse(DateTime from, int lapse, string measurement)
        {
            if (lapse <= 0) return DateTime.MaxValue;
            switch ((measurement ?? "s").ToLowerInvariant())
            {
                case "m":
                case "mi": return from.AddMinutes(lapse);
                case "h": return from.AddHours(lapse);
                case "d": return from.AddDays(lapse);
                case "w": return from.AddDays(7 * lapse);
                case "mo": return from.AddMonths(lapse);
                case "y": return from.AddYears(lapse);
                default: return from.AddSeconds(lapse);
            }
        }
    }

    public class ScheduleHistoryItem : ScheduleItem
    {
        private readonly StringBuilder logNotes = new StringBuilder();

        public ScheduleHistoryItem()
        {
            ScheduleHistoryID = -1;
        }

        public ScheduleHistoryItem(ScheduleItem objScheduleItem) : this()
        {
            ScheduleID = objScheduleItem.ScheduleID;
            TypeFullName = objScheduleItem.TypeFullName;
            FriendlyName = objScheduleItem.FriendlyName;
            TimeLapse = objScheduleItem.TimeLapse;
            TimeLapseMeasurement = objScheduleItem.TimeLapseMeasurement;
            RetryTimeLapse = objScheduleItem.RetryTimeLapse;
            RetryTimeLapseMeasurement = objScheduleItem.RetryTimeLapseMeasurement;
            RetainHistoryNum = objScheduleItem.RetainHistoryNum;
            AttachToEvent = objScheduleItem.AttachToEvent;
            CatchUpEnabled = objScheduleItem.CatchUpEnabled;
            Enabled = objScheduleItem.Enabled;
            ObjectDependencies = objScheduleItem.ObjectDependencies;
            Servers = objScheduleItem.Servers;
            ScheduleStartDate = objScheduleItem.ScheduleStartDate;
            NextStart = objScheduleItem.NextStart;
        }

        public int ScheduleHistoryID { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool Succeeded { get; set; }
        public string Server { get; set; }

        public double ElapsedTime
        {
            get { return EndDate > StartDate ? (EndDate - StartDate).TotalSeconds : 0; }
        }

        public string LogNotes
        {
            get { return logNotes.ToString(); }
            set { logNotes.Clear().Append(value); }
        }

        public void AddLogNote(string notes)
        {
            logNotes.Append(notes).Append(Environment.NewLine);
        }
    }

    /// <summary>Base of scheduled tasks: the scheduler creates one with its ScheduleHistoryItem and calls DoWork.</summary>
    public abstract class SchedulerClient
    {
        protected SchedulerClient()
        {
            ScheduleHistoryItem = new ScheduleHistoryItem();
        }

        public ScheduleHistoryItem ScheduleHistoryItem { get; set; }

        public abstract void DoWork();

        /// <summary>Records the failure in the history and the event log.</summary>
        public void Errored(ref Exception objException)
        {
            ScheduleHistoryItem.Succeeded = false;
            if (objException != null)
            {
                ScheduleHistoryItem.AddLogNote(objException.Message);
                Exceptions.Exceptions.ProcessSchedulerException(objException);
            }
        }
    }

    /// <summary>
    /// Unlike DNN, where SchedulingProvider is abstract and the configured scheduler provider
    /// implements it, this stub is a concrete class. It keeps schedules and their history in the
    /// site store and runs a task itself only when RunScheduleItemNow or RunDueSchedules is called.
    /// </summary>
    public class SchedulingProvider
    {
        private static readonly SchedulingProvider provider = new SchedulingProvider();

        public static SchedulingProvider Instance()
        {
            return provider;
        }

        private static bool Named(ScheduleItem item, string typeFullName)
        {
            if (string.IsNullOrEmpty(typeFullName)) return false;
            string typeName = (item.TypeFullName ?? string.Empty).Split(',')[0].Trim();
            return string.Equals(item.TypeFullName, typeFullName, StringComparison.OrdinalIgnoreCase)
                   || string.Equals(typeName, typeFullName.Split(',')[0].Trim(), StringComparison.OrdinalIgnoreCase)
                   || string.Equals(item.FriendlyName, typeFullName, StringComparison.OrdinalIgnoreCase);
        }

        public virtual ScheduleItem GetSchedule(int scheduleID)
        {
            lock (Site.SyncRoot) return Site.Schedules.FirstOrDefault(s => s.ScheduleID == scheduleID);
        }

        /// <summary>The schedule with that type name (or friendly name) for the server ("" or null: any server).</summary>
        public virtual ScheduleItem GetSchedule(string TypeFullName, string Server)
        {
            lock (Site.SyncRoot)
                return Site.Schedules.FirstOrDefault(s => Named(s, TypeFullName) && (string.IsNullOrEmpty(Server) || string.IsNullOrEmpty(s.Servers) || s.Servers.Split(',').Contains(Server)));
        }

        public virtual ArrayList GetSchedule()
        {
            lock (Site.SyncRoot) return new ArrayList(Site.Schedules);
        }

        public virtual int AddSchedule(ScheduleItem scheduleItem)
        {
            lock (Site.SyncRoot)
            {
                scheduleItem.NextStart = scheduleItem.ScheduleStartDate > DateTime.MinValue ? scheduleItem.ScheduleStartDate : DateTime.Now;
                scheduleItem.ScheduleID = Site.UsesDatabase ? SiteDatabase.AddSchedule(scheduleItem) : Site.NextId();
                Site.Schedules.Add(scheduleItem);
            }
            return scheduleItem.ScheduleID;
        }

        public virtual void UpdateSchedule(ScheduleItem scheduleItem)
        {
            lock (Site.SyncRoot)
            {
                int index = Site.Schedules.FindIndex(s => s.ScheduleID == scheduleItem.ScheduleID);
                if (index < 0) return;
                if (Site.UsesDatabase) SiteDatabase.UpdateSchedule(scheduleItem);
                Site.Schedules[index] = scheduleItem;
            }
        }

        public virtual void DeleteSchedule(ScheduleItem scheduleItem)
        {
            lock (Site.SyncRoot)
            {
                if (Site.UsesDatabase) SiteDatabase.DeleteSchedule(scheduleItem.ScheduleID);
                Site.Schedules.RemoveAll(s => s.ScheduleID == scheduleItem.ScheduleID);
                Site.ScheduleHistory.RemoveAll(h => h.ScheduleID == scheduleItem.ScheduleID);
            }
        }

        /// <summary>The schedule's runs, latest first.</summary>
        public virtual ArrayList GetScheduleHistory(int ScheduleID)
        {
            lock (Site.SyncRoot) return new ArrayList(Site.ScheduleHistory.Where(h => h.ScheduleID == ScheduleID).OrderByDescending(h => h.StartDate).ToList());
        }

        public virtual void PurgeScheduleHistory()
        {
            lock (Site.SyncRoot)
            {
                if (Site.UsesDatabase) SiteDatabase.DeleteScheduleHistory(null);
                Site.ScheduleHistory.Clear();
            }
        }

        private static Type FindType(string typeFullName)
        {
            var type = Type.GetType(typeFullName, false, true);
            if (type != null) return type;
            string name = typeFullName.Split(',')[0].Trim();
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false, true)).FirstOrDefault(t => t != null);
        }

        /// <summary>Runs the schedule's task now: creates its SchedulerClient with a new history item, calls DoWork,
        /// records the run and the next start.</summary>
        public virtual ScheduleHistoryItem RunScheduleItemNow(ScheduleItem scheduleItem)
        {
            var history = new ScheduleHistoryItem(scheduleItem) { StartDate = DateTime.Now, Server = Environment.MachineName };
            try
            {
                var type = FindType(scheduleItem.TypeFullName);
                if (type == null) throw new TypeLoadException("Scheduled task type not found: " + scheduleItem.TypeFullName);
                var client = (SchedulerClient)Activator.CreateInstance(type, history);
                client.ScheduleHistoryItem = client.ScheduleHistoryItem ?? history;
                client.DoWork();
                history = client.ScheduleHistoryItem;
            }
            catch (Exception ex)
            {
                history.Succeeded = false;
                history.AddLogNote(ex.ToString());
                Exceptions.Exceptions.ProcessSchedulerException(ex);
            }
            history.EndDate = DateTime.Now;
            scheduleItem.NextStart = history.Succeeded || scheduleItem.RetryTimeLapse <= 0
                ? ScheduleItem.AddLapse(history.StartDate, scheduleItem.TimeLapse, scheduleItem.TimeLapseMeasurement)
                : ScheduleItem.AddLapse(history.StartDate, scheduleItem.RetryTimeLapse, scheduleItem.RetryTimeLapseMeasurement);
            history.NextStart = scheduleItem.NextStart;
            lock (Site.SyncRoot)
            {
                history.ScheduleHistoryID = Site.UsesDatabase ? SiteDatabase.AddScheduleHistory(history) : Site.NextId();
                Site.ScheduleHistory.Add(history);
                if (scheduleItem.RetainHistoryNum > 0)
                {
                    var old = Site.ScheduleHistory.Where(h => h.ScheduleID == scheduleItem.ScheduleID).OrderByDescending(h => h.StartDate).Skip(scheduleItem.RetainHistoryNum).ToList();
                    foreach (var item in old) Site.ScheduleHistory.Remove(item);
                    if (Site.UsesDatabase) SiteDatabase.DeleteScheduleHistory(old.Select(h => h.ScheduleHistoryID));
                }
                if (Site.UsesDatabase && Site.Schedules.Any(s => s.ScheduleID == scheduleItem.ScheduleID)) SiteDatabase.UpdateSchedule(scheduleItem);
            }
            return history;
        }

        /// <summary>Runs every enabled schedule whose next start has come (the host calls it from a timer).</summary>
        public virtual void RunDueSchedules()
        {
            List<ScheduleItem> due;
            lock (Site.SyncRoot) due = Site.Schedules.Where(s => s.Enabled && s.NextStart <= DateTime.Now).ToList();
            foreach (var item in due) RunScheduleItemNow(item);
        }
    }

    public class SchedulingController
    {
        public static int AddSchedule(string TypeFullName, int TimeLapse, string TimeLapseMeasurement, int RetryTimeLapse, string RetryTimeLapseMeasurement, int RetainHistoryNum, string AttachToEvent, bool CatchUpEnabled, bool Enabled, string ObjectDependencies, string Servers, string FriendlyName, DateTime ScheduleStartDate)
        {
            return SchedulingProvider.Instance().AddSchedule(new ScheduleItem
            {
                TypeFullName = TypeFullName, TimeLapse = TimeLapse, TimeLapseMeasurement = TimeLapseMeasurement, RetryTimeLapse = RetryTimeLapse,
                RetryTimeLapseMeasurement = RetryTimeLapseMeasurement, RetainHistoryNum = RetainHistoryNum, AttachToEvent = AttachToEvent,
                CatchUpEnabled = CatchUpEnabled, Enabled = Enabled, ObjectDependencies = ObjectDependencies, Servers = Servers,
                FriendlyName = FriendlyName, ScheduleStartDate = ScheduleStartDate
            });
        }

        public static void DeleteSchedule(int ScheduleID)
        {
            var item = GetSchedule(ScheduleID);
            if (item != null) SchedulingProvider.Instance().DeleteSchedule(item);
        }

        public static ScheduleItem GetSchedule(int ScheduleID)
        {
            return SchedulingProvider.Instance().GetSchedule(ScheduleID);
        }

        public static ArrayList GetScheduleHistory(int ScheduleID)
        {
            return SchedulingProvider.Instance().GetScheduleHistory(ScheduleID);
        }

        public static void PurgeScheduleHistory()
        {
            SchedulingProvider.Instance().PurgeScheduleHistory();
        }

        public static void UpdateSchedule(ScheduleItem scheduleItem)
        {
            SchedulingProvider.Instance().UpdateSchedule(scheduleItem);
        }
    }
}
