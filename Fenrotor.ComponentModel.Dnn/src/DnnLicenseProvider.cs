/*
 * Finds a license file for a LicenseControl, reads its text at runtime through the DNN data cache,
 * and pairs it with the control's public key in a LicenseSet. A path set on the control wins;
 * otherwise one is built from the hosting module's folder.
 */
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Cache;
using System;
using System.ComponentModel;
using System.IO;
using System.Web;

namespace Fenrotor.ComponentModel.Dnn
{
    public class DnnLicenseProvider : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            LicenseControl lc = (LicenseControl)instance;

            string lf = "";
            string cs = "";

            if (!string.IsNullOrEmpty(lc.LicenseFilePath))
            {
                lf = lc.LicenseFilePath;
                // The bare file name is the cache key.
                cs = Path.GetFileName(lf);
            }
            else
            {
                PortalModuleBase pm = (PortalModuleBase)lc.Instance;

                // For example, FolderName "DesktopModules/Foo" gives key "Foo/license.xml".
                cs = pm.ModuleConfiguration.DesktopModule.FolderName.Replace("DesktopModules/", "") + "/license.xml";
                lf = HttpContext.Current.Server.MapPath(pm.ControlPath) + cs;
            }

            if (context.UsageMode == LicenseUsageMode.Runtime)
            {
                try
                {
                    string x = DataCache.GetCache<string>(cs);
                    if (x == null && File.Exists(lf))
                    {
                        StreamReader r = new StreamReader(lf);
                        x = r.ReadToEnd();
                        r.Close();

                        // The file dependency drops the entry when the file changes.
                        DataCache.SetCache(cs, x, new DNNCacheDependency(lf));
                    }
                    if (x != null)
                        return new LicenseSet(lc.PublicKey, x);
                }
                catch
                {
                }
            }

            // Reached at design time, with no text found, or after a swallowed exception.
            return new LicenseSet();
        }
    }
}
