/*
 * Runs as a DNN scheduler job. The scheduler builds it with a history item and then calls DoWork,
 * which finds the task bound to that item's schedule through TaskController and hands it to
 * TaskRunner. The outcome goes back onto the history item as a success flag and a log note from
 * the string table.
 */
using System;
using System.Text;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Common.Utilities;

namespace Fenrotor.Business.Fenrotor.Fenrotor.TaskScheduler
{
    /// <summary>
    /// Represents the general scheduler for running a task.
    /// </summary>
    public class GeneralScheduler : SchedulerClient
    {
        private TaskController taskController;

        #region ctor
        
        public GeneralScheduler(ScheduleHistoryItem scheduleHistoryItem) 
        {
            taskController = new TaskController();
            ScheduleHistoryItem = scheduleHistoryItem; 
        }

        #endregion

        #region override methods

        public override void DoWork()
        {
            try
            {
                var task = taskController.GetTaskBySchedule(ScheduleHistoryItem.ScheduleID);
                // When no task is bound to the schedule, nothing runs, yet the item is still
                // marked as succeeded below.
                if (task != null)
                {
                    TaskRunner taskRunner = new TaskRunner(task);
                    taskRunner.Run();
                }

                ScheduleHistoryItem.Succeeded = true;
                ScheduleHistoryItem.AddLogNote(StringResources.StringTable.GetString(898));
            }
            catch (Exception ex)
            {
                ScheduleHistoryItem.Succeeded = false;
                ScheduleHistoryItem.AddLogNote(StringResources.StringTable.GetString(958));

                // Any failure in the lookup or the run lands here; Errored reports it to the base
                // scheduler client before the exception is logged.
                Errored(ref ex);
                Exceptions.ProcessSchedulerException(ex);
            }
        } 
        #endregion
    }
}
