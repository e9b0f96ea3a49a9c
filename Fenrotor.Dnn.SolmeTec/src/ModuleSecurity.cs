using DotNetNuke.Entities.Modules;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;

namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>
    /// The current user's rights on a store module: editors of the module (and administrators)
    /// may edit it and view its back-office sections.
    /// </summary>
    public class ModuleSecurity
    {
        public ModuleSecurity(ModuleInfo moduleInfo)
        {
            this.CanEditControl = moduleInfo != null && ModulePermissionController.HasModuleAccess(SecurityAccessLevel.Edit, "EDIT", moduleInfo);
        }

        public bool CanEditControl { get; private set; }

        /// <summary>
        /// Whether a back-office section (its control path) may be shown to the user.
        /// </summary>
        public bool IsControlViewable(string controlPath)
        {
            return this.CanEditControl;
        }
    }
}
