/*
 * URL helpers for DNN Razor views that turn app-relative paths into absolute ones, URL-encode
 * text, and build DNN navigation URLs from query parameters.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using DotNetNuke.Web.Razor.Helpers;

using System.Collections.Specialized;
using DotNetNuke.Common;

namespace Fenrotor.Web.Mvc.Dnn.Helpers
{
    public static class UrlHelperExtension
    {
        public static string Content(this UrlHelper helper, string path)
        {
            return VirtualPathUtility.ToAbsolute(path);
        }

        public static string Encode(this UrlHelper helper, string url)
        {
            return HttpUtility.UrlEncode(url);
        }

        public static string NavigateUrl(this UrlHelper helper, NameValueCollection urlParams)
        {
            // Removes these keys from the caller's own collection, not a copy; e.g. {tabid=5, q=a
            // b} leaves one parameter, passed on as "q=a+b".
            urlParams.Remove("tabid");
            urlParams.Remove("language");

            return Globals.NavigateURL("", urlParams.AllKeys.Select(key => HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(urlParams[key])).ToArray());
        }
    }
}
