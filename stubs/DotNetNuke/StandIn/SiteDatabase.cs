// Stands in for the DNN platform (a plain stand-in): DNN keeping its site in its own tables. Once the host
// calls Site.UseDatabase, users, user roles, profile values, settings, schedule items and their history are
// read from and written to the tables of DotNetNuke.sql through DataProvider; the site file's roles, tabs
// and modules are written there on each start.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Scheduling;

namespace DotNetNuke.StandIn
{
    /// <summary>Portal and module settings in the PortalSettings and ModuleSettings tables.</summary>
    public class DatabaseSettingsStore : ISettingsStore
    {
        private static DataProvider Data { get { return DataProvider.Instance(); } }

        /// <summary>
        /// This stub ignores culture and keeps one value per portal and setting name, while DNN's
        /// PortalSettings rows also carry a culture code.
        /// </summary>
        public Dictionary<string, string> GetPortalSettings(int portalId)
        {
            var settings = new Dictionary<string, string>();
            using (var reader = Data.ExecuteReader("SELECT SettingName, SettingValue FROM {databaseOwner}{objectQualifier}PortalSettings WHERE PortalID = @p0", portalId))
                while (reader.Read()) settings[reader.GetString(0)] = SiteDatabase.Text(reader, 1);
            return settings;
        }

        public void UpdatePortalSetting(int portalId, string settingName, string settingValue)
        {
            Data.ExecuteNonQuery("DELETE FROM {databaseOwner}{objectQualifier}PortalSettings WHERE PortalID = @p0 AND SettingName = @p1; "
                + "INSERT INTO {databaseOwner}{objectQualifier}PortalSettings (PortalID, SettingName, SettingValue) VALUES (@p0, @p1, @p2)", portalId, settingName, settingValue);
        }

        public Hashtable GetModuleSettings(int moduleId)
        {
            var settings = new Hashtable();
            using (var reader = Data.ExecuteReader("SELECT SettingName, SettingValue FROM {databaseOwner}{objectQualifier}ModuleSettings WHERE ModuleID = @p0", moduleId))
                while (reader.Read()) settings[reader.GetString(0)] = SiteDatabase.Text(reader, 1);
            return settings;
        }

        public void UpdateModuleSetting(int moduleId, string settingName, string settingValue)
        {
            Data.ExecuteNonQuery("DELETE FROM {databaseOwner}{objectQualifier}ModuleSettings WHERE ModuleID = @p0 AND SettingName = @p1; "
                + "INSERT INTO {databaseOwner}{objectQualifier}ModuleSettings (ModuleID, SettingName, SettingValue) VALUES (@p0, @p1, @p2)", moduleId, settingName, settingValue);
        }

        public void DeleteModuleSetting(int moduleId, string settingName)
        {
            Data.ExecuteNonQuery("DELETE FROM {databaseOwner}{objectQualifier}ModuleSettings WHERE ModuleID = @p0 AND SettingName = @p1", moduleId, settingName);
        }
    }

    /// <summary>The rows of the site's tables; callers hold the lists in <see cref="Site"/> in step.</summary>
    internal static class SiteDatabase
    {
        private static DataProvider Data { get { return DataProvider.Instance(); } }

        internal static string Text(IDataReader reader, int i) { return reader.IsDBNull(i) ? null : reader.GetString(i); }
        private static DateTime Date(IDataReader reader, int i) { return reader.IsDBNull(i) ? DateTime.MinValue : reader.GetDateTime(i); }
        private static object Date(DateTime date) { return date == DateTime.MinValue || date == DateTime.MaxValue ? null : (object)date; }

        private const string UserColumns = "Username, FirstName, LastName, Email, DisplayName, IsSuperUser, AffiliateId, IsDeleted, UpdatePassword, Password, PasswordSalt, IsApproved, IsLockedOut, CreatedOnDate";
        private const string ScheduleColumns = "TypeFullName, FriendlyName, TimeLapse, TimeLapseMeasurement, RetryTimeLapse, RetryTimeLapseMeasurement, RetainHistoryNum, AttachToEvent, CatchUpEnabled, Enabled, ObjectDependencies, Servers, ScheduleStartDate, NextStart";

        /// <summary>Reads users, their roles and profiles, schedules and history into the site; writes the site file's roles, tabs and modules.</summary>
        internal static void Load()
        {
            var users = new List<UserInfo>();
            using (var r = Data.ExecuteReader("SELECT u.UserID, up.PortalId, " + UserColumns
                + " FROM {databaseOwner}{objectQualifier}Users u LEFT JOIN {databaseOwner}{objectQualifier}UserPortals up ON up.UserId = u.UserID"))
                while (r.Read())
                {
                    var user = new UserInfo
                    {
                        UserID = r.GetInt32(0), PortalID = r.IsDBNull(1) ? -1 : r.GetInt32(1), Username = Text(r, 2), FirstName = Text(r, 3), LastName = Text(r, 4),
                        Email = Text(r, 5), DisplayName = Text(r, 6), IsSuperUser = r.GetBoolean(7), AffiliateID = r.IsDBNull(8) ? 0 : r.GetInt32(8), IsDeleted = r.GetBoolean(9)
                    };
                    user.Membership.UpdatePassword = r.GetBoolean(10);
                    user.Membership.PasswordHash = Text(r, 11);
                    user.Membership.PasswordSalt = Text(r, 12);
                    user.Membership.Approved = r.GetBoolean(13);
                    user.Membership.LockedOut = r.GetBoolean(14);
                    user.Membership.IsDeleted = user.IsDeleted;
                    user.Membership.CreatedDate = Date(r, 15);
                    users.Add(user);
                }
            using (var r = Data.ExecuteReader("SELECT UserID, PropertyName, PropertyValue FROM {databaseOwner}{objectQualifier}UserProfile"))
                while (r.Read())
                {
                    var user = users.FirstOrDefault(u => u.UserID == r.GetInt32(0));
                    if (user != null) user.Profile.SetProfileProperty(r.GetString(1), Text(r, 2));
                }

            var userRoles = new List<UserRoleInfo>();
            using (var r = Data.ExecuteReader("SELECT UserRoleID, UserID, RoleID, EffectiveDate, ExpiryDate FROM {databaseOwner}{objectQualifier}UserRoles"))
                while (r.Read())
                    userRoles.Add(new UserRoleInfo { UserRoleID = r.GetInt32(0), UserID = r.GetInt32(1), RoleID = r.GetInt32(2), EffectiveDate = Date(r, 3), ExpiryDate = Date(r, 4) });

            var schedules = new List<ScheduleItem>();
            using (var r = Data.ExecuteReader("SELECT ScheduleID, " + ScheduleColumns + " FROM {databaseOwner}{objectQualifier}Schedule"))
                while (r.Read())
                    schedules.Add(new ScheduleItem
                    {
                        ScheduleID = r.GetInt32(0), TypeFullName = Text(r, 1), FriendlyName = Text(r, 2), TimeLapse = r.GetInt32(3), TimeLapseMeasurement = Text(r, 4),
                        RetryTimeLapse = r.GetInt32(5), RetryTimeLapseMeasurement = Text(r, 6), RetainHistoryNum = r.GetInt32(7), AttachToEvent = Text(r, 8) ?? "",
                        CatchUpEnabled = r.GetBoolean(9), Enabled = r.GetBoolean(10), ObjectDependencies = Text(r, 11) ?? "", Servers = Text(r, 12) ?? "",
                        ScheduleStartDate = Date(r, 13), NextStart = Date(r, 14)
                    });

            var history = new List<ScheduleHistoryItem>();
            using (var r = Data.ExecuteReader("SELECT ScheduleHistoryID, ScheduleID, StartDate, EndDate, Succeeded, LogNotes, NextStart, Server FROM {databaseOwner}{objectQualifier}ScheduleHistory"))
                while (r.Read())
                {
                    var schedule = schedules.FirstOrDefault(s => s.ScheduleID == r.GetInt32(1)) ?? new ScheduleItem { ScheduleID = r.GetInt32(1) };
                    history.Add(new ScheduleHistoryItem(schedule)
                    {
                        ScheduleHistoryID = r.GetInt32(0), StartDate = Date(r, 2), EndDate = Date(r, 3), Succeeded = !r.IsDBNull(4) && r.GetBoolean(4),
                        LogNotes = Text(r, 5) ?? "", NextStart = Date(r, 6), Server = Text(r, 7)
                    });
                }

            lock (Site.SyncRoot)
            {
                foreach (var userRole in userRoles)
                {
                    var role = Site.Roles.FirstOrDefault(x => x.RoleID == userRole.RoleID);
                    if (role != null) { userRole.RoleName = role.RoleName; userRole.PortalID = role.PortalID; }
                }
                Site.Users.Clear(); Site.Users.AddRange(users);
                Site.UserRoles.Clear(); Site.UserRoles.AddRange(userRoles);
                Site.Schedules.Clear(); Site.Schedules.AddRange(schedules);
                Site.ScheduleHistory.Clear(); Site.ScheduleHistory.AddRange(history);

                // Here the roles, tabs and modules from the site file replace these tables on
                // every load, and nothing reads them back, so rows edited directly in these tables
                // are lost on the next start; DNN reads its roles, tabs and modules from these
                // tables.
                Data.ExecuteNonQuery("DELETE FROM {databaseOwner}{objectQualifier}Roles; DELETE FROM {databaseOwner}{objectQualifier}Tabs; "
                    + "DELETE FROM {databaseOwner}{objectQualifier}Modules; DELETE FROM {databaseOwner}{objectQualifier}TabModules");
                foreach (var role in Site.Roles)
                    Data.ExecuteNonQuery("INSERT INTO {databaseOwner}{objectQualifier}Roles (RoleID, PortalID, RoleName, Description, IsPublic) VALUES (@p0, @p1, @p2, @p3, @p4)",
                        role.RoleID, role.PortalID, role.RoleName, role.Description, role.IsPublic);
                foreach (var tab in Site.Tabs)
                    Data.ExecuteNonQuery("INSERT INTO {databaseOwner}{objectQualifier}Tabs (TabID, PortalID, TabName, Title, ParentId, TabOrder, IsVisible) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                        tab.TabID, tab.PortalID, tab.TabName, tab.Title, tab.ParentId, tab.TabOrder, tab.IsVisible);
                foreach (var module in Site.Modules)
                    Data.ExecuteNonQuery("INSERT INTO {databaseOwner}{objectQualifier}Modules (ModuleID, PortalID, ModuleDefID, IsDeleted) VALUES (@p0, @p1, @p2, @p3); "
                        + "INSERT INTO {databaseOwner}{objectQualifier}TabModules (TabModuleID, TabID, ModuleID, PaneName, ModuleTitle) VALUES (@p4, @p5, @p0, @p6, @p7)",
                        module.ModuleID, module.PortalID, module.ModuleDefID, module.IsDeleted, module.TabModuleID, module.TabID, module.PaneName, module.ModuleTitle);
            }
        }

        private static object[] UserValues(UserInfo user)
        {
            var membership = user.Membership;
            return new object[]
            {
                user.Username, user.FirstName ?? user.Profile.FirstName, user.LastName ?? user.Profile.LastName, user.Email, user.DisplayName, user.IsSuperUser,
                user.AffiliateID, user.IsDeleted, membership.UpdatePassword, membership.PasswordHash, membership.PasswordSalt, membership.Approved, membership.LockedOut, Date(membership.CreatedDate)
            };
        }

        private static void SaveProfile(UserInfo user)
        {
            Data.ExecuteNonQuery("DELETE FROM {databaseOwner}{objectQualifier}UserProfile WHERE UserID = @p0", user.UserID);
            foreach (Entities.Profile.ProfilePropertyDefinition property in user.Profile.ProfileProperties)
                if (property.PropertyValue != null)
                    Data.ExecuteNonQuery("INSERT INTO {databaseOwner}{objectQualifier}UserProfile (UserID, PropertyName, PropertyValue) VALUES (@p0, @p1, @p2)", user.UserID, property.PropertyName, property.PropertyValue);
        }

        internal static int AddUser(UserInfo user)
        {
            string values = string.Join(", ", Enumerable.Range(0, 14).Select(i => "@p" + i));
            user.UserID = Convert.ToInt32(Data.ExecuteScalar("INSERT INTO {databaseOwner}{objectQualifier}Users (" + UserColumns + ") VALUES (" + values + "); SELECT SCOPE_IDENTITY()", UserValues(user)));
            if (user.PortalID >= 0)
                Data.ExecuteNonQuery("INSERT INTO {databaseOwner}{objectQualifier}UserPortals (UserId, PortalId) VALUES (@p0, @p1)", user.UserID, user.PortalID);
            SaveProfile(user);
            return user.UserID;
        }

        internal static void UpdateUser(UserInfo user)
        {
            var columns = UserColumns.Split(',').Select((c, i) => c.Trim() + " = @p" + i);
            Data.ExecuteNonQuery("UPDATE {databaseOwner}{objectQualifier}Users SET " + string.Join(", ", columns) + " WHERE UserID = @p14",
                UserValues(user).Concat(new object[] { user.UserID }).ToArray());
            SaveProfile(user);
        }

        internal static int AddUserRole(UserRoleInfo userRole)
        {
            return Convert.ToInt32(Data.ExecuteScalar("INSERT INTO {databaseOwner}{objectQualifier}UserRoles (UserID, RoleID, EffectiveDate, ExpiryDate) VALUES (@p0, @p1, @p2, @p3); SELECT SCOPE_IDENTITY()",
                userRole.UserID, userRole.RoleID, Date(userRole.EffectiveDate), Date(userRole.ExpiryDate)));
        }

        private static object[] ScheduleValues(ScheduleItem s)
        {
            return new object[]
            {
                s.TypeFullName, s.FriendlyName, s.TimeLapse, s.TimeLapseMeasurement, s.RetryTimeLapse, s.RetryTimeLapseMeasurement, s.RetainHistoryNum,
                s.AttachToEvent, s.CatchUpEnabled, s.Enabled, s.ObjectDependencies, s.Servers, Date(s.ScheduleStartDate), Date(s.NextStart)
            };
        }

        internal static int AddSchedule(ScheduleItem schedule)
        {
            string values = string.Join(", ", Enumerable.Range(0, 14).Select(i => "@p" + i));
            return Convert.ToInt32(Data.ExecuteScalar("INSERT INTO {databaseOwner}{objectQualifier}Schedule (" + ScheduleColumns + ") VALUES (" + values + "); SELECT SCOPE_IDENTITY()", ScheduleValues(schedule)));
        }

        internal static void UpdateSchedule(ScheduleItem schedule)
        {
            var columns = ScheduleColumns.Split(',').Select((c, i) => c.Trim() + " = @p" + i);
            Data.ExecuteNonQuery("UPDATE {databaseOwner}{objectQualifier}Schedule SET " + string.Join(", ", columns) + " WHERE ScheduleID = @p14",
                ScheduleValues(schedule).Concat(new object[] { schedule.ScheduleID }).ToArray());
        }

        internal static void DeleteSchedule(int scheduleId)
        {
            Data.ExecuteNonQuery("DELETE FROM {databaseOwner}{objectQualifier}ScheduleHistory WHERE ScheduleID = @p0; DELETE FROM {databaseOwner}{objectQualifier}Schedule WHERE ScheduleID = @p0", scheduleId);
        }

        internal static int AddScheduleHistory(ScheduleHistoryItem history)
        {
            return Convert.ToInt32(Data.ExecuteScalar("INSERT INTO {databaseOwner}{objectQualifier}ScheduleHistory (ScheduleID, StartDate, EndDate, Succeeded, LogNotes, NextStart, Server) "
                + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6); SELECT SCOPE_IDENTITY()",
                history.ScheduleID, history.StartDate, Date(history.EndDate), history.Succeeded, history.LogNotes, Date(history.NextStart), history.Server));
        }

        /// <summary>Deletes the given runs (all runs when null).</summary>
        internal static void DeleteScheduleHistory(IEnumerable<int> historyIds)
        {
            if (historyIds == null) Data.ExecuteNonQuery("DELETE FROM {databaseOwner}{objectQualifier}ScheduleHistory");
            else foreach (int id in historyIds) Data.ExecuteNonQuery("DELETE FROM {databaseOwner}{objectQualifier}ScheduleHistory WHERE ScheduleHistoryID = @p0", id);
        }
    }
}
