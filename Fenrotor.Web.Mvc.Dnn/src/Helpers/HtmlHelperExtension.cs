/*
 * Razor helper extensions for DNN module views: localized string lookup, rendering another .cshtml
 * file through DNN's RazorEngine under the current module context, and registering startup script
 * on the hosting WebForms page. Partial reads the helper's private _context and _resourceFile
 * fields through GetInstanceField, so it depends on those field names existing on the helper's
 * runtime type.
 */
using System;
using System.Text;
using System.Web;
using DotNetNuke.Web.Razor.Helpers;

using DotNetNuke.UI.Modules;
using DotNetNuke.Web.Razor;
using System.Web.UI;
using System.IO;
using System.Reflection;
using DotNetNuke.Services.Localization;

namespace Fenrotor.Web.Mvc.Dnn.Helpers
{
    public static class HtmlHelperExtension
    {
        public static string LocalizeString(this HtmlHelper helper, string key)
        {
            return (string)helper.GetLocalizedString(key);
        }

        public static string LocalizeString(this HtmlHelper helper, string key, string resourceFile)
        {
            return Localization.GetString(key, resourceFile);
        }

        public static HtmlString Partial(this HtmlHelper helper, string partialViewName)
        {
            return Partial(helper, partialViewName, null);
        }

        public static HtmlString Partial(this HtmlHelper helper, string partialViewName, Object model)
        {
 
            // Reuse the module context the helper was built with, so the partial renders under the
            // same module instance.
            ModuleInstanceContext context = (ModuleInstanceContext)GetInstanceField(helper.GetType(), helper, "_context");

            string viewFile = partialViewName;
            if (!partialViewName.ToLower().EndsWith(".cshtml"))
            {
                string resourceFile = (string)GetInstanceField(helper.GetType(), helper, "_resourceFile");
                // A bare name is resolved beside the module's resources: _resourceFile
                // "~/DesktopModules/M/App_LocalResources/View.resx" with name "_Row" gives
                // "~/DesktopModules/M/_Row.cshtml"; the resource path must contain
                // App_LocalResources.
                viewFile = resourceFile.Substring(0, resourceFile.IndexOf("App_LocalResources")) + partialViewName + ".cshtml";
            }
            else
            {
                viewFile = partialViewName;
            }

            RazorEngine razorEngine = new RazorEngine(viewFile, context, null);
            using (StringWriter sw = new StringWriter())
            {
                razorEngine.Render<Object>(sw, (Object)model);
                return new HtmlString(sw.ToString());
            }
        }

        public static HtmlString RegisterStartupScript(this HtmlHelper helper, string key, string script, bool addScriptTags)
        {
            // Requires the current handler to be a Page; the null return lets the call sit inside
            // markup without writing anything.
            ScriptManager.RegisterStartupScript((Page)HttpContext.Current.Handler, HttpContext.Current.Handler.GetType(), key, script, addScriptTags);
            return null;
        }

        #region "Internal Methods"
        /// <summary>
        /// Finds public or private fields; a missing field makes GetField return null and the
        /// GetValue call fail.
        /// </summary>
        internal static object GetInstanceField(Type type, object instance, string fieldName)
        {
            BindingFlags flag = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            return type.GetField(fieldName, flag).GetValue(instance);
        } 
        #endregion
    }
}
