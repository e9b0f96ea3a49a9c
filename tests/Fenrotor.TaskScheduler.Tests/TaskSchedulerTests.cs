/*
 * Exercises the task scheduler against a database of its own. The constructor points DataDirectory
 * at a new temp folder, runs the module's SQL script there and aims FileWritingJob at a file in
 * that folder, so each test starts empty. Tasks go in through TaskController and run either
 * directly through TaskRunner or through a DNN schedule and the scheduling provider. The written
 * file and the schedule history show the outcome. The view tests build the list and history views
 * without a page, set their private fields by reflection and invoke their non-public handlers
 * directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Web;
using System.Web.UI.WebControls;
using DotNetNuke.Data;
using DotNetNuke.Services.Scheduling;
using Fenrotor.Business.Fenrotor.Fenrotor.TaskScheduler;
using Fenrotor.ComponentModel;
using Fenrotor.Dnn.SyvaTix;
using Xunit;

namespace Fenrotor.TaskScheduler.Tests
{
    /// <summary>The method an assembly task names: writes "ran" to the file the test sets.</summary>
    public class FileWritingJob
    {
        /// <summary>
        /// Static, so the job instance the runner creates sees the path this test chose; the
        /// constructor resets it for every test.
        /// </summary>
        public static string FilePath;

        public void Write() { File.WriteAllText(FilePath, "ran"); }

        /// <summary>
        /// Lets the scheduler test turn a run into a failure by switching the task's method name to
        /// this one.
        /// </summary>
        public void Fail() { throw new InvalidOperationException("job failed"); }
    }

    /// <summary>
    /// The task scheduler (Fenrotor.Business.Fenrotor.Fenrotor.TaskScheduler, Fenrotor.Dnn.SyvaTix) on the SQL Server stand-in, in a fresh SQLite file in the
    /// test's temp folder, created by the module's own script.
    /// </summary>
    public class TaskSchedulerTests : IDisposable
    {
        /// <summary>
        /// Guid format "N" gives 32 hex digits without hyphens, so every test instance gets its own
        /// folder and database; Dispose removes it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "fenrotor-tasks-" + Guid.NewGuid().ToString("N"));
        private readonly TaskController controller = new TaskController();

        public TaskSchedulerTests()
        {
            Directory.CreateDirectory(folder);
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
            var script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaskScheduler.sql"));
            // Any text ExecuteScript returns fails the test here, so a script error shows before
            // any test code runs.
            Assert.Equal("", DataProvider.Instance().ExecuteScript(script));
            FileWritingJob.FilePath = Path.Combine(folder, "job.txt");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Inserts at once, so TaskID is assigned before the test uses the task. TypeFullName names
        /// FileWritingJob only when a method is given; SQL and Razor tasks carry their text in
        /// Command and an empty type name.
        /// </summary>
        private Task NewTask(CommandType type, string command, string methodName = null)
        {
            var task = new Task
            {
                Name = "task", Description = "", CommandType = (int)type, Command = command, MethodName = methodName,
                TypeFullName = methodName == null ? "" : typeof(FileWritingJob).AssemblyQualifiedName,
                CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow
            };
            controller.Insert(task);
            return task;
        }

        /// <summary>A task that writes the job's file, run by a new schedule of the general scheduler.</summary>
        private Task NewScheduledTask()
        {
            int scheduleID = SchedulingController.AddSchedule("Fenrotor.Business.Fenrotor.Fenrotor.TaskScheduler.GeneralScheduler, Fenrotor.Business.Fenrotor.Fenrotor.TaskScheduler",
                1, "d", -1, "d", -1, "", false, true, "", "", "SyvaTix - task", DateTime.Now);
            var task = NewTask(CommandType.Assembly, "", "Write");
            task.ScheduleID = scheduleID;
            // The task was inserted before the schedule ID was known, so Update must store the
            // link.
            controller.Update(task);
            return task;
        }

        [Fact]
        public void TaskIsSavedListedAndDeleted()
        {
            var task = NewTask(CommandType.SQL, "SELECT 1");
            Assert.True(task.TaskID > 0);

            task.Name = "renamed";
            controller.Update(task);
            Assert.Equal("renamed", controller.GetTask(task.TaskID).Name);
            Assert.Equal(new[] { task.TaskID }, controller.GetActiveTasks().Select(t => t.TaskID).ToArray());

            controller.Delete(task);
            Assert.Null(controller.GetTask(task.TaskID));
            Assert.Empty(controller.GetActiveTasks());
        }

        [Fact]
        public void RunNowOfAnAssemblyTaskCallsItsMethod()
        {
            var task = NewTask(CommandType.Assembly, "", "Write");
            // Reloads the task from the store, so the run uses the saved type and method names
            // rather than the object in memory.
            new TaskRunner(controller.GetTask(task.TaskID)).Run();
            Assert.Equal("ran", File.ReadAllText(FileWritingJob.FilePath));
        }

        [Fact]
        public void RunNowOfARazorTaskRendersItsTemplateAndReportsCompileErrors()
        {
            var path = FileWritingJob.FilePath;
            // The path sits inside a verbatim string in the template, so backslashes in it need no
            // escaping; with no web request, Model.HttpContext is null and the file reads
            // "context: none".
            var task = NewTask(CommandType.Razor, "@{ System.IO.File.WriteAllText(@\"" + path + "\", \"context: \" + (Model.HttpContext == null ? \"none\" : \"web\")); }");
            new TaskRunner(task).Run();
            Assert.Equal("context: none", File.ReadAllText(path));

            // The second run takes the compiled template from the cache.
            File.Delete(path);
            // Deleting the file first shows that the second run really executed.
            new TaskRunner(task).Run();
            Assert.True(File.Exists(path));

            var broken = NewTask(CommandType.Razor, "@{ int x = ; }");
            // A template that does not compile makes Run throw rather than return, with
            // IncompleteParseException as the expected type.
            Assert.Throws<System.Management.Automation.IncompleteParseException>(() => new TaskRunner(broken).Run());
        }

        [Fact]
        public void SchedulerRunsTheTaskOfItsScheduleAndRecordsHistory()
        {
            var task = NewScheduledTask();
            int scheduleID = task.ScheduleID.Value;

            var schedule = SchedulingController.GetSchedule(scheduleID);
            // The assertion right after relies on the run having finished when RunScheduleItemNow
            // returns.
            SchedulingProvider.Instance().RunScheduleItemNow(schedule);
            Assert.Equal("ran", File.ReadAllText(FileWritingJob.FilePath));

            task.MethodName = "Fail";
            controller.Update(task);
            // The same schedule runs again, now calling Fail, so its history gains a failed entry.
            SchedulingProvider.Instance().RunScheduleItemNow(schedule);

            // Sorting by ScheduleHistoryID puts the runs in the order they happened: the success,
            // then the failure.
            var history = SchedulingController.GetScheduleHistory(scheduleID).Cast<ScheduleHistoryItem>().OrderBy(h => h.ScheduleHistoryID).ToList();
            Assert.Equal(new[] { true, false }, history.Select(h => h.Succeeded).ToArray());
            SchedulingController.DeleteSchedule(scheduleID);
        }

        [Fact]
        public void HistoryIsNotPurgedForAUserWithoutEditTaskPermission()
        {
            int scheduleID = NewScheduledTask().ScheduleID.Value;
            SchedulingProvider.Instance().RunScheduleItemNow(SchedulingController.GetSchedule(scheduleID));

            var view = new TaskSchedulerHistoryView();
            // GetUninitializedObject creates the object without running a constructor, so every
            // flag starts false; only CanViewTask is set, leaving CanEditTask false.
            var security = (ModuleSecurity)FormatterServices.GetUninitializedObject(typeof(ModuleSecurity));
            security.CanViewTask = true;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            // The view has no page or markup here, so the fields the handler uses are filled by
            // reflection.
            typeof(TaskSchedulerHistoryView).GetField("moduleSecurity", flags).SetValue(view, security);
            typeof(TaskSchedulerHistoryView).GetField("TaskHistoryGridView", flags).SetValue(view, new GridView());
            typeof(TaskSchedulerHistoryView).GetField("MessagePlaceHolder", flags).SetValue(view, new PlaceHolder());
            // Calls the delete-all handler as a click would; with no edit right, the one history
            // row from the run above must remain.
            typeof(TaskSchedulerHistoryView).GetMethod("DeleteAllLinkButton_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, new object[] { view, EventArgs.Empty });

            Assert.Single(SchedulingController.GetScheduleHistory(scheduleID).Cast<ScheduleHistoryItem>());
            SchedulingController.DeleteSchedule(scheduleID);
        }

        [Fact]
        public void WithoutLicenceTheAddLinkIsHiddenOnceTwoTasksAreListed()
        {
            // PreRender runs under a current request here; the finally block clears it so later
            // tests start without one.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(new StringWriter()));
            try
            {
                Assert.True(AddLinkVisible(1));
                Assert.False(AddLinkVisible(2));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>Whether the list view's PreRender leaves the Add link shown, with no licence, all task permissions and that many rows.</summary>
        private static bool AddLinkVisible(int rows)
        {
            var view = new TaskSchedulerView();
            var security = (ModuleSecurity)FormatterServices.GetUninitializedObject(typeof(ModuleSecurity));
            // All rights are granted, so only the licence and the row count decide whether Add
            // stays visible.
            security.CanViewTask = security.CanEditTask = security.CanExecTask = true;
            var grid = new GridView();
            // Binding anonymous rows that carry only TaskID gives the grid exactly that many rows,
            // e.g. 2 for AddLinkVisible(2).
            grid.DataSource = Enumerable.Range(1, rows).Select(i => new { TaskID = i }).ToList();
            grid.DataBind();
            var addHyperLink = new HyperLink();
            Set(view, "moduleSecurity", security);
            Set(view, "licenseSet", new LicenseSet());
            Set(view, "TaskGridView", grid);
            Set(view, "AddHyperLink", addHyperLink);
            Set(view, "RunNowLinkButton", new LinkButton());
            typeof(TaskSchedulerView).GetMethod("Page_PreRender", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, new object[] { view, EventArgs.Empty });
            return addHyperLink.Visible;
        }

        private static void Set(object target, string field, object value)
        {
            // Looks fields up on TaskSchedulerView only, which is why the history view test sets
            // its fields with its own GetField calls.
            typeof(TaskSchedulerView).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
