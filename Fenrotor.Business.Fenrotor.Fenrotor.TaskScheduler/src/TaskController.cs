/*
 * Reads and writes Task rows through DNN's DAL2. Each method opens its own data context, uses it
 * for one call and disposes it, so no connection or state is kept between calls. Single lookups,
 * inserts, updates and deletes go through the typed repository. The paged list and the counts run
 * SQL text built from string-table fragments. GeneralScheduler uses GetTaskBySchedule to find the
 * task to run.
 */
using DotNetNuke.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DotNetNuke.Common.Utilities;

namespace Fenrotor.Business.Fenrotor.Fenrotor.TaskScheduler
{
    public class TaskController
    {
        public Task GetTask(int taskID)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<Task>();
                return rep.GetById<int>(taskID);
            }
        }

        public Task GetTaskBySchedule(int scheduleID)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<Task>();
                // The schedule ID goes in as a query argument. FirstOrDefault yields null when no
                // task has that schedule, and only the first task when several share it.
                return rep.Find(StringResources.StringTable.GetString(240), scheduleID).FirstOrDefault();
            }
        }
        
        public IEnumerable<Task> GetTasks(string sortExpression, int maximumRows, int startRowIndex)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                // An empty or null sort expression falls back to a default one from the string
                // table.
                if (string.IsNullOrEmpty(sortExpression)) sortExpression = StringResources.StringTable.GetString(286);
                // The sort text passes through SanitizeSqlPartialExpression before it is spliced
                // into the SQL. The row index and page size enter as integer text; with
                // startRowIndex 10 and maximumRows 10, the text 10 appears at both places in the
                // query.
                var sqlText = StringResources.StringTable.GetString(292) + global::Fenrotor.Data.DataUtil.SanitizeSqlPartialExpression(sortExpression) + StringResources.StringTable.GetString(462) + startRowIndex.ToString() + StringResources.StringTable.GetString(482) + maximumRows.ToString() + StringResources.StringTable.GetString(520);
                return ctx.ExecuteQuery<Task>(System.Data.CommandType.Text, sqlText);
            }
        }

        public int GetCount(string sortExpression, int maximumRows, int startRowIndex)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                if (string.IsNullOrEmpty(sortExpression)) sortExpression = StringResources.StringTable.GetString(544);
                var sqlText = StringResources.StringTable.GetString(550) + global::Fenrotor.Data.DataUtil.SanitizeSqlPartialExpression(sortExpression);
                return ctx.ExecuteScalar<int>(System.Data.CommandType.Text, sqlText);
            }
        }

        public IEnumerable<Task> GetActiveTasks()
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<Task>();
                // Returns every row the repository holds; no filter is applied here.
                return rep.Get();
            }
        }

        public int GetCount()
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var sqlText = StringResources.StringTable.GetString(734);
                return ctx.ExecuteScalar<int>(System.Data.CommandType.Text, sqlText);
            }
        }

        public void Insert(Task task)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<Task>();
                // TaskID is auto-increment, so the database assigns it on insert.
                rep.Insert(task);
            }
        }

        public void Update(Task task)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<Task>();
                rep.Update(task);
            }
        }

        public void Delete(Task task)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<Task>();
                rep.Delete(task);
            }
        }
    }
}
