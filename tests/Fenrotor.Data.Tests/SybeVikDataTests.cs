/*
 * Each test gets its own SQLite file. The constructor makes a new temp folder, points the
 * DataDirectory application-domain setting at it and runs the module's SybeVik.sql script to
 * create the tables. The tests then write view states through one ViewStateController on one data
 * context and check them through another. Dispose deletes the folder. xUnit builds a new instance
 * for every test, so no test sees another's rows.
 */
using System;
using System.IO;
using DotNetNuke.Data;
using Fenrotor.Business.Fenrotor.SybeVik;
using Xunit;

namespace Fenrotor.Data.Tests
{
    /// <summary>
    /// The page optimizer's tables (Fenrotor.Business.Fenrotor.SybeVik) on the SQL Server stand-in, in a fresh SQLite file in the
    /// test's temp folder, created by the module's own script.
    /// </summary>
    public class SybeVikDataTests : IDisposable
    {
        /// <summary>
        /// The Guid in the name keeps parallel or leftover runs from sharing a folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "fenrotor-data-" + Guid.NewGuid().ToString("N"));

        public SybeVikDataTests()
        {
            Directory.CreateDirectory(folder);
            // A connection string that uses |DataDirectory| resolves into this test's own folder,
            // so the script below creates its tables there.
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
            var script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SybeVik.sql"));
            // If the script returns any message the constructor fails, so no test runs on a
            // half-built schema.
            Assert.Equal("", DataProvider.Instance().ExecuteScript(script));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static ViewState NewViewState(int portalID, DateTime updateDate, string data)
        {
            // CreateDate and UpdateDate are both set to the given time, so a test decides how old
            // a state looks whichever date the controller compares.
            return new ViewState { ViewStateGUID = Guid.NewGuid(), PortalID = portalID, CreateDate = updateDate, UpdateDate = updateDate, Data = data };
        }

        [Fact]
        public void ViewStateIsStoredInTheDatabaseAndReadBack()
        {
            var stored = NewViewState(0, DateTime.UtcNow, "#state-1");
            using (var context = new DataContextManager().GetDataContext())
            {
                new ViewStateController(context).Insert(stored);
            }

            // A new context is used for reading, so the row comes back from the database and not
            // from objects the first context still tracks.
            using (var context = new DataContextManager().GetDataContext())
            {
                var controller = new ViewStateController(context);
                var read = controller.GetViewState(stored.ViewStateGUID);
                Assert.Equal("#state-1", read.Data);
                Assert.Null(controller.GetViewState(Guid.NewGuid()));

                // A postback saves the loaded state again.
                read.Data = "#state-2";
                controller.Update(read);
            }

            using (var context = new DataContextManager().GetDataContext())
            {
                Assert.Equal("#state-2", new ViewStateController(context).GetViewState(stored.ViewStateGUID).Data);
            }
        }

        [Fact]
        public void DeleteExpiredRemovesOnlyThePortalsOlderStates()
        {
            var now = DateTime.UtcNow;
            var expired = NewViewState(0, now.AddMinutes(-30), "old");
            var fresh = NewViewState(0, now.AddMinutes(-5), "new");
            var otherPortal = NewViewState(1, now.AddMinutes(-30), "other");
            using (var context = new DataContextManager().GetDataContext())
            {
                var controller = new ViewStateController(context);
                controller.Insert(expired);
                controller.Insert(fresh);
                controller.Insert(otherPortal);
                // The cutoff is 20 minutes ago. "old" (30 minutes, portal 0) is older and goes.
                // "new" (5 minutes) is newer and stays. "other" is as old as "old" but belongs to
                // portal 1, so the portal filter must keep it.
                controller.DeleteExpired(0, now.AddMinutes(-20));
            }

            using (var context = new DataContextManager().GetDataContext())
            {
                var controller = new ViewStateController(context);
                Assert.Null(controller.GetViewState(expired.ViewStateGUID));
                Assert.NotNull(controller.GetViewState(fresh.ViewStateGUID));
                Assert.NotNull(controller.GetViewState(otherPortal.ViewStateGUID));
            }
        }
    }
}
