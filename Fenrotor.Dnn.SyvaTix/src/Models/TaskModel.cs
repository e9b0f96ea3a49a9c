/*
 * Builds a task view model in two steps. One MapTaskModel overload copies identity, command and
 * audit fields from a task record. The other copies schedule fields from a DNN ScheduleItem, or
 * resets them when there is none. Both fill the same instance and return it, so the calls can be
 * chained.
 */
using System;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Scheduling;
using Fenrotor.Business.Fenrotor.Fenrotor.TaskScheduler;

namespace Fenrotor.Dnn.SyvaTix.Models
{
    public class TaskModel
    {
        /// <summary>
        /// The stored command type is cast straight to CommandType, so a value outside that enum is
        /// kept as an unnamed number.
        /// </summary>
        public TaskModel MapTaskModel(Task task)
        {
            Command = task.Command;
            CommandType = (CommandType)task.CommandType;
            CreateDate = task.CreateDate;
            Description = task.Description;
            TypeFullName = task.TypeFullName;
            MethodName = task.MethodName;
            Name = task.Name;
            ScheduleID = task.ScheduleID;
            TaskID = task.TaskID;
            UpdateDate = task.UpdateDate;
            return this;
        }

        public TaskModel MapTaskModel(ScheduleItem scheduleItem)
        {
            // A null item yields a disabled task with no dates, a zero interval and no unit, so a
            // task without a schedule still maps.
            if (scheduleItem != null)
            {
                Enabled = scheduleItem.Enabled;
                // DNN marks an unset date with Null.NullDate. Turning it into null lets callers
                // test HasValue instead of comparing against the sentinel.
                NextStart = scheduleItem.NextStart == Null.NullDate ? null : (DateTime?)scheduleItem.NextStart;
                ScheduleStartDate = scheduleItem.ScheduleStartDate == Null.NullDate ? null : (DateTime?)scheduleItem.ScheduleStartDate;
                TimeLapse = scheduleItem.TimeLapse;
                TimeLapseMeasurement = scheduleItem.TimeLapseMeasurement;
            }
            else
            {
                Enabled = false;
                NextStart = null;
                ScheduleStartDate = null;
                TimeLapse = 0;
                TimeLapseMeasurement = null;
            }
            return this;
        } 

        public int TaskID { get; set; }
        public int? ScheduleID { get; set; }
        public bool Enabled { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int TimeLapse { get; set; }
        public string TimeLapseMeasurement { get; set; }
        public DateTime? ScheduleStartDate { get; set; }
        public DateTime? NextStart { get; set; }
        public DateTime? LastRunDate { get; set; }
        public string Command { get; set; }
        public CommandType CommandType { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime UpdateDate { get; set; }
        public string MethodName { get; set; }
        public string TypeFullName { get; set; }

    }
}
