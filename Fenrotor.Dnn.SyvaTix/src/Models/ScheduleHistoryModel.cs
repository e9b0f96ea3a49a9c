/*
 * Copies one DNN scheduler history entry's timing, outcome, notes and server into a plain object.
 * MapScheduleHistoryModel fills the current instance and returns it, so a caller can write new
 * ScheduleHistoryModel().MapScheduleHistoryModel(item).
 */
namespace Fenrotor.Dnn.SyvaTix.Models
{
    public class ScheduleHistoryModel
    {
        /// <summary>
        /// The item is read with no null check, so callers must pass a non-null item.
        /// </summary>
        public ScheduleHistoryModel MapScheduleHistoryModel(DotNetNuke.Services.Scheduling.ScheduleHistoryItem scheduleHistoryItem)
        {
            StartDate = scheduleHistoryItem.StartDate;
            ElapsedTime = scheduleHistoryItem.ElapsedTime;
            EndDate = scheduleHistoryItem.EndDate;
            NextStart = scheduleHistoryItem.NextStart;
            Succeeded = scheduleHistoryItem.Succeeded;
            LogNotes = scheduleHistoryItem.LogNotes;
            Server = scheduleHistoryItem.Server;
            return this;
        }

        public System.DateTime StartDate { get; set; }
        public System.DateTime? EndDate { get; set; }
        public System.DateTime? NextStart { get; set; }
        public double ElapsedTime { get; set; }
        public bool Succeeded { get; set; }
        public string LogNotes { get; set; }
        public string Server { get; set; }
    }
}
