using System.IO;
using System.Web.Hosting;
using DotNetNuke.Web.Api;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>
    /// Helpers shared by the store's Web API controllers.
    /// </summary>
    public static class ControlUtilies
    {
        /// <summary>
        /// Resource file of a template control: the portal's own copy under its home directory when
        /// the portal has one, else the module's shipped file.
        /// </summary>
        public static string GetPortalTemplatesSpecificResourceFile(DnnApiController controller, string controlFileName)
        {
            string portalResourceFile = controller.PortalSettings.HomeDirectory + "SolmeTec/App_LocalResources/" + controlFileName + ".resx";
            string path = HostingEnvironment.MapPath(portalResourceFile);
            if (path != null && File.Exists(path))
            {
                return portalResourceFile;
            }
            return Global.LocalResourcePath + controlFileName + ".resx";
        }
    }
}
