using System;
using System.Linq;
using System.Text;
using System.Collections.Specialized;
using System.Web;
using DotNetNuke.Common;

namespace Fenrotor.Business.Fenrotor.Fenrotor.TaskScheduler
{
    public class Global
    {
        public struct Tokens
        {
            public static readonly string PublicKey = StringResources.StringTable.GetString(2038);
        }

        public struct CookieKeys
        {
            public static readonly string MessageSuccess = StringResources.StringTable.GetString(1396);
        }

        public struct QueryStringKeys
        {
            public static readonly string SortExpression = StringResources.StringTable.GetString(1990);
            public static readonly string SortDirection = StringResources.StringTable.GetString(1962);
            public static readonly string PageViewIndex = StringResources.StringTable.GetString(1892);

            public static readonly string ScheduleID = StringResources.StringTable.GetString(1934);
            public static readonly string TaskID = StringResources.StringTable.GetString(2018);
            public static readonly string ReturnUrl = StringResources.StringTable.GetString(1912);
        }

        public struct FilePaths
        {
            public static readonly string LicenseFile = StringResources.StringTable.GetString(1430);
            public static readonly string LocalSharedResourceFile = StringResources.StringTable.GetString(1588);
        }

        public struct Urls
        {
            /// <summary>The address a licence is activated at (the suite's activation address, "{0}" the SKU).</summary>
            public static readonly string Admin_LicenseActivation = "https://licensing.example/activate.aspx?sku={0}";
        }

        public struct LocalizedStrings
        {
            public static readonly string Message_ConfirmDelete = StringResources.StringTable.GetString(1774);
            public static readonly string Message_RunTaskCompleted = StringResources.StringTable.GetString(1830);
        }

        /// <summary>
        /// This is a utility method used to return paging links for a pager. The
        /// parameters use the NameValueCollection so that multiple values can be
        /// passed in without hard-coding their names.
        /// </summary>
        /// <param name="nvc">The name value collection for the query string</param>
        /// <returns>A Url used for pager links</returns>
        public static string RouteUrl(NameValueCollection nvc)
        {
            return RouteUrl(nvc, null, true);
        }

        /// <summary>
        /// This is a utility method used to return paging links for a pager. The
        /// parameters use the NameValueCollection so that multiple values can be
        /// passed in without hard-coding their names.
        /// </summary>
        /// <param name="nvc">The name value collection for the query string</param>
        /// <param name="useFriendlyUrl">A value indicating whether to use friendly url formatting or not.</param>
        /// <returns>A Url used for pager links</returns>
        public static string RouteUrl(NameValueCollection nvc, bool useFriendlyUrl)
        {
            return RouteUrl(nvc, null, useFriendlyUrl);
        }

        /// <summary>
        /// This is a utility method used to return paging links for a pager. The
        /// parameters use the NameValueCollection so that multiple values can be
        /// passed in without hard-coding their names.
        /// </summary>
        /// <param name="nvc">The name value collection for the query string</param>
        /// <param name="mergeSourceQueryStrings">Provide a NameValueCollection instance to include the original QueryStrings that are currently in the browser's url.</param>
        /// <returns>A Url used for pager links</returns>
        public static string RouteUrl(NameValueCollection nvc, NameValueCollection mergeSourceQueryStrings)
        {
            return RouteUrl(nvc, mergeSourceQueryStrings, true);
        }

        /// <summary>
        /// This is a utility method used to return paging links for a pager. The
        /// parameters use the NameValueCollection so that multiple values can be
        /// passed in without hard-coding their names.
        /// </summary>
        /// <param name="nvc">The name value collection for the query string</param>
        /// <param name="mergeSourceQueryStrings">Provide a NameValueCollection instance to include the original QueryStrings that are currently in the browser's url.</param>
        /// <param name="useFriendlyUrl">A value indicating whether to use friendly url formatting or not.</param>
        /// <returns>A Url used for pager links</returns>
        public static string RouteUrl(NameValueCollection nvc, NameValueCollection mergeSourceQueryStrings, bool useFriendlyUrl)
        {
            if (mergeSourceQueryStrings != null)
            {
                foreach (var key in mergeSourceQueryStrings.AllKeys)
                {
                    if (key != null && !nvc.AllKeys.Contains(key))
                    {
                        if (key.ToLower() != StringResources.StringTable.GetString(208))
                        {
                            nvc[key] = mergeSourceQueryStrings[key];
                        }
                    }
                }
            }

            var p = nvc.AllKeys.Where(key => !string.IsNullOrWhiteSpace(nvc[key])).Select(key =>
                string.Format(StringResources.StringTable.GetString(2528), HttpUtility.UrlEncode(key),
                    HttpUtility.UrlEncode(nvc[key])));

            if (useFriendlyUrl) return Globals.NavigateURL(string.Empty, p.ToArray());
            else
            {
                var url = Globals.NavigateURL(string.Empty);
                if (url.IndexOf(StringResources.StringTable.GetString(222)) < 0) url += StringResources.StringTable.GetString(228);
                url += string.Join(StringResources.StringTable.GetString(234), p.ToArray());
                return url;
            }
        }
    }
}
