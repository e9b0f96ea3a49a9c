/*
 * Maps one row of the task table for DNN's DAL2 repository. TaskRunner reads CommandType to choose
 * how to run it, using TypeFullName and MethodName for assembly tasks and Command for the rest.
 */
using DotNetNuke.ComponentModel.DataAnnotations;
using System;

namespace Fenrotor.Business.Fenrotor.Fenrotor.TaskScheduler
{
    /// <summary>
    /// DAL2 caches reads of this table under the given key for 20 minutes.
    /// </summary>
    [PrimaryKey("TaskID", AutoIncrement = true)]
    [TableName("Fenrotor_TaskScheduler_Task")]
    [Cacheable("Fenrotor_TaskScheduler_Task", System.Web.Caching.CacheItemPriority.Normal, 20)]
    public class Task
    {
        public int TaskID { get; set; }
        public int? ScheduleID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Command { get; set; }
        public int CommandType { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime UpdateDate { get; set; }
        public string MethodName { get; set; }
        public string TypeFullName { get; set; }
    }
}
