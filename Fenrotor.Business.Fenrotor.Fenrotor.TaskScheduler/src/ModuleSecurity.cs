/*
 * Works out what the current user may do on one module: edit the module itself, and view, edit or
 * run tasks. Portal administrators and superusers get all three task rights. Everyone else needs
 * the matching module permission, whose keys are read from the string table when the type is first
 * used. The flags are computed once in the constructor and never refreshed, so a change in roles
 * shows only in a new instance.
 */
using System.Text;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Security;

namespace Fenrotor.Business.Fenrotor.Fenrotor.TaskScheduler
{
    public class ModuleSecurity
    {
        public static readonly string PermissionCode = StringResources.StringTable.GetString(82);

        public static readonly string ViewTaskPermissionKey = StringResources.StringTable.GetString(142);
        public static readonly string EditTaskPermissionKey = StringResources.StringTable.GetString(164);
        public static readonly string ExecTaskPermissionKey = StringResources.StringTable.GetString(186);
        
        public ModuleSecurity(ModuleInfo moduleInfo)
        {
            UserInfo user = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
            var isAdmin = user.IsInRole(PortalSettings.Current.AdministratorRoleName) || user.IsSuperUser;

            // The admin shortcut does not apply here; module edit access rests on DNN's
            // access-level check alone.
            CanEditModule = ModulePermissionController.HasModuleAccess(SecurityAccessLevel.Edit, StringResources.StringTable.GetString(64), moduleInfo);
            CanViewTask = isAdmin || ModulePermissionController.HasModulePermission(moduleInfo.ModulePermissions, ViewTaskPermissionKey);
            CanEditTask = isAdmin || ModulePermissionController.HasModulePermission(moduleInfo.ModulePermissions, EditTaskPermissionKey);
            CanExecTask = isAdmin || ModulePermissionController.HasModulePermission(moduleInfo.ModulePermissions, ExecTaskPermissionKey);
        }

        public bool CanEditModule { get; set; }
        public bool CanViewTask { get; set; }
        public bool CanEditTask { get; set; }
        public bool CanExecTask { get; set; }
    }
}
