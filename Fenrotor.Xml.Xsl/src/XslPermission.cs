/*
 * Checks once, when the type is first used, whether unrestricted ASP.NET hosting permission is
 * granted; a failed demand leaves the public flag false.
 */
using System.Web;

namespace Fenrotor.Xml.Xsl
{
    internal class XslPermission
    {
        public static bool HasAspNetHostingPermission = false;

        static XslPermission()
        {
            try
            {
                AspNetHostingPermission permission = new AspNetHostingPermission(AspNetHostingPermissionLevel.Unrestricted);
                permission.Demand();
                HasAspNetHostingPermission = true;
            }
            catch
            {    
            }
        }
    }
}
