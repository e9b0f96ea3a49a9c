/*
 * Demands unrestricted reflection permission once, when the type is first used, and sets a static
 * flag only if the demand succeeds.
 */
using System.Security.Permissions;
using System.Security.Principal;

namespace Fenrotor.Dnn
{
    class SessionStorePermission
    {
        static SessionStorePermission()
        {
            try
            {
                ReflectionPermission p = new ReflectionPermission(PermissionState.Unrestricted);
                p.Demand();

                HasReflectionPermission = true;
            }
            catch { }
        }

        public static bool HasReflectionPermission;
    }
}
