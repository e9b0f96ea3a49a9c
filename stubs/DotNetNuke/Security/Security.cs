// Stands in for the DNN platform (a plain stand-in): DotNetNuke.Security (+ .Membership, .Permissions, .Roles),
// roles and module permissions from the site store, sign-out through ASP.NET forms authentication.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security.Roles;
using DotNetNuke.StandIn;

namespace DotNetNuke.Security
{
    public enum SecurityAccessLevel
    {
        ControlPanel = -3,
        SkinObject = -2,
        Anonymous = -1,
        View = 0,
        Edit = 1,
        Admin = 2,
        Host = 3,
        ViewPermissions = 4
    }

    public class PortalSecurity
    {
        /// <summary>Ends the forms authentication sign-in and the session's state.</summary>
        public void SignOut()
        {
            FormsAuthentication.SignOut();
            var context = HttpContext.Current;
            if (context == null) return;
            if (context.Session != null) context.Session.Clear();
            context.User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(string.Empty), new string[0]);
        }

        public static bool IsInRole(string role)
        {
            return UserController.Instance.GetCurrentUserInfo().IsInRole(role);
        }
    }
}

namespace DotNetNuke.Security.Membership
{
    public enum UserCreateStatus
    {
        AddUser = 0,
        UsernameAlreadyExists = 1,
        UserAlreadyRegistered = 2,
        DuplicateEmail = 3,
        DuplicateProviderUserKey = 4,
        DuplicateUserName = 5,
        InvalidAnswer = 6,
        InvalidEmail = 7,
        InvalidPassword = 8,
        InvalidProviderUserKey = 9,
        InvalidQuestion = 10,
        InvalidUserName = 11,
        ProviderError = 12,
        Success = 13,
        UnexpectedError = 14,
        UserRejected = 15,
        PasswordMismatch = 16,
        AddUserToPortal = 17
    }

    public enum UserLoginStatus
    {
        LOGIN_FAILURE = 0,
        LOGIN_SUCCESS = 1,
        LOGIN_SUPERUSER = 2,
        LOGIN_USERLOCKEDOUT = 3,
        LOGIN_USERNOTAPPROVED = 4,
        LOGIN_INSECUREADMINPASSWORD = 5,
        LOGIN_INSECUREHOSTPASSWORD = 6
    }
}

namespace DotNetNuke.Security.Roles
{
    public class RoleInfo
    {
        public RoleInfo()
        {
            RoleID = -1;
            PortalID = -1;
        }

        public int RoleID { get; set; }
        public int PortalID { get; set; }
        public string RoleName { get; set; }
        public string Description { get; set; }
        public bool IsPublic { get; set; }
    }

    public interface IRoleController
    {
        RoleInfo GetRoleById(int portalId, int roleId);
        IList<RoleInfo> GetRoles(int portalId);
        IList<UserRoleInfo> GetUserRoles(UserInfo user, bool includePrivate);
        IList<UserInfo> GetUsersByRole(int portalId, string roleName);
    }

    public class RoleController : ServiceLocator<IRoleController, RoleController>, IRoleController
    {
        public RoleInfo GetRoleById(int portalId, int roleId)
        {
            lock (Site.SyncRoot) return Site.Roles.FirstOrDefault(r => r.RoleID == roleId && (r.PortalID == portalId || r.PortalID < 0));
        }

        public IList<RoleInfo> GetRoles(int portalId)
        {
            lock (Site.SyncRoot) return Site.Roles.Where(r => r.PortalID == portalId || r.PortalID < 0).ToList();
        }

        private static string NameOf(UserRoleInfo userRole)
        {
            if (!string.IsNullOrEmpty(userRole.RoleName)) return userRole.RoleName;
            var role = Site.Roles.FirstOrDefault(r => r.RoleID == userRole.RoleID);
            return role == null ? null : role.RoleName;
        }

        /// <summary>The user's role memberships (public roles only unless includePrivate).</summary>
        public IList<UserRoleInfo> GetUserRoles(UserInfo user, bool includePrivate)
        {
            lock (Site.SyncRoot)
                return Site.UserRoles.Where(r => r.UserID == user.UserID)
                    .Where(r => includePrivate || (Site.Roles.FirstOrDefault(x => x.RoleID == r.RoleID) ?? new RoleInfo()).IsPublic)
                    .Select(r => { r.RoleName = NameOf(r); return r; }).ToList();
        }

        public IList<UserInfo> GetUsersByRole(int portalId, string roleName)
        {
            lock (Site.SyncRoot)
            {
                var userIds = Site.UserRoles.Where(r => (r.PortalID == portalId || r.PortalID < 0) && string.Equals(NameOf(r), roleName, StringComparison.OrdinalIgnoreCase)).Select(r => r.UserID).ToList();
                return Site.Users.Where(u => userIds.Contains(u.UserID)).ToList();
            }
        }
    }
}

namespace DotNetNuke.Security.Permissions
{
    public class PermissionInfo
    {
        public int PermissionID { get; set; }
        public string PermissionCode { get; set; }
        public string PermissionKey { get; set; }
        public string PermissionName { get; set; }
    }

    public abstract class PermissionInfoBase : PermissionInfo
    {
        protected PermissionInfoBase()
        {
            // A new row here matches every user, because Applies treats this role as all users.
            // DNN starts rows on a role that matches no one, so an allow row built without setting
            // RoleID or UserID grants access here but not in DNN.
            RoleID = int.Parse(Common.Globals.glbRoleAllUsers);
            UserID = -1;
        }

        public bool AllowAccess { get; set; }
        public int RoleID { get; set; }
        public string RoleName { get; set; }
        public int UserID { get; set; }
        public string Username { get; set; }
        public string DisplayName { get; set; }
    }

    public class ModulePermissionInfo : PermissionInfoBase
    {
        public int ModulePermissionID { get; set; }
        public int ModuleID { get; set; }
        public int PortalID { get; set; }
    }

    public class ModulePermissionCollection : CollectionBase
    {
        public ModulePermissionInfo this[int index]
        {
            get { return (ModulePermissionInfo)List[index]; }
        }

        public int Add(ModulePermissionInfo value)
        {
            return List.Add(value);
        }

        public List<PermissionInfoBase> ToList()
        {
            return List.Cast<PermissionInfoBase>().ToList();
        }
    }

    public class ModulePermissionController
    {
        public static ModulePermissionCollection GetModulePermissions(int moduleID, int tabID)
        {
            var module = Site.GetModule(moduleID);
            return module == null ? new ModulePermissionCollection() : module.ModulePermissions;
        }

        private static bool IsAdmin(UserInfo user)
        {
            var settings = PortalSettings.Current;
            return user.IsSuperUser || (settings != null && user.UserID >= 0 && user.IsInRole(settings.AdministratorRoleName));
        }

        /// <summary>Whether the current user holds any of the comma-separated keys: a denying row wins over granting rows.</summary>
        public static bool HasModulePermission(ModulePermissionCollection modulePermissions, string permissionKey)
        {
            var user = UserController.Instance.GetCurrentUserInfo();
            if (IsAdmin(user)) return true;
            if (modulePermissions == null || string.IsNullOrEmpty(permissionKey)) return false;
            var keys = permissionKey.Split(',').Select(k => k.Trim()).ToList();
            var rows = modulePermissions.ToList().Where(p => keys.Contains(p.PermissionKey, StringComparer.OrdinalIgnoreCase) && Applies(p, user)).ToList();
            return rows.Any(p => p.AllowAccess) && !rows.Any(p => !p.AllowAccess);
        }

        private static bool Applies(PermissionInfoBase permission, UserInfo user)
        {
            if (permission.UserID >= 0) return permission.UserID == user.UserID && user.UserID >= 0;
            if (permission.RoleID.ToString() == Common.Globals.glbRoleAllUsers) return true;
            if (permission.RoleID.ToString() == Common.Globals.glbRoleUnauthUser) return user.UserID < 0;
            string roleName = permission.RoleName;
            if (string.IsNullOrEmpty(roleName))
            {
                var role = Site.Roles.FirstOrDefault(r => r.RoleID == permission.RoleID);
                roleName = role == null ? null : role.RoleName;
            }
            return roleName != null && user.IsInRole(roleName);
        }

        /// <summary>View/anonymous access needs VIEW (granted when the module sets none); edit needs EDIT or the given key; admins pass.</summary>
        public static bool HasModuleAccess(SecurityAccessLevel accessLevel, string permissionKey, ModuleInfo moduleConfiguration)
        {
            var user = UserController.Instance.GetCurrentUserInfo();
            if (IsAdmin(user)) return true;
            var permissions = moduleConfiguration == null ? null : moduleConfiguration.ModulePermissions;
            switch (accessLevel)
            {
                case SecurityAccessLevel.Anonymous:
                    return true;
                case SecurityAccessLevel.View:
                    return permissions == null || !permissions.ToList().Any(p => string.Equals(p.PermissionKey, "VIEW", StringComparison.OrdinalIgnoreCase))
                           || HasModulePermission(permissions, "VIEW");
                case SecurityAccessLevel.Edit:
                    return HasModulePermission(permissions, string.IsNullOrEmpty(permissionKey) || permissionKey == "CONTENT" ? "EDIT" : "EDIT," + permissionKey);
                default:
                    return false;
            }
        }
    }

    /// <summary>A folder's permission rows; the stand-in stores none for folders.</summary>
    public class FolderPermissionCollection : ModulePermissionCollection
    {
    }

    public class FolderPermissionController
    {
        /// <summary>Whether the current user holds any of the comma-separated keys on the folder: admins and hosts pass (as DNN's default
        /// folder rights give the Administrators every key), otherwise the folder's rows decide as for modules.</summary>
        public static bool HasFolderPermission(FolderPermissionCollection folderPermissions, string permissionKey)
        {
            // FolderInfo.FolderPermissions is always empty here, so every user who is neither a
            // superuser nor in the portal's administrator role gets false. DNN checks the rights
            // stored for the folder.
            return ModulePermissionController.HasModulePermission(folderPermissions, permissionKey);
        }
    }
}
