/*
 * Finds the client's address for Web API, classic ASP.NET and abstracted requests. The static
 * constructor reads the mode once from app settings, and each overload then follows the same
 * steps. In "header" mode it takes the first entry of X-Forwarded-For and drops a port if one is
 * present. Otherwise, or when the header is missing or empty, it returns the address the request
 * itself reports.
 */
using System;
using System.Configuration;
using System.Net.Http;
using System.Web;
using DotNetNuke.Web.Api;

namespace Fenrotor.Dnn
{
    public static class HttpRequestExtension
    {
        private const string UserHostAddressProviderAppSettingsKey = "UserHostAddressProvider";
        /// <summary>
        /// Set once when the type loads and shared by all three overloads, so changing the setting
        /// takes effect only on restart.
        /// </summary>
        private static string UserHostAddressProvider;

        static HttpRequestExtension()
        {
            UserHostAddressProvider = "network";

            // If the key is absent, the "network" default stays; any value that is present
            // replaces it, even an empty one.
            if(ConfigurationManager.AppSettings[UserHostAddressProviderAppSettingsKey] != null)
            {
                UserHostAddressProvider = ConfigurationManager.AppSettings[UserHostAddressProviderAppSettingsKey];
            }
        }

        public static string GetUserHostAddress(this HttpRequestMessage request)
        {
            // The comparison is case-sensitive, so "Header" falls through to the request's own
            // address.
            if(UserHostAddressProvider == "header")
            {
                // The header comes from HttpContext.Current rather than from the request argument,
                // so a current HTTP context must exist.
                var httpHeader = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];

                if(!String.IsNullOrEmpty(httpHeader))
                {
                    var ips = httpHeader.Split(new char[] { ',' });

                    if(ips.Length > 0)
                    {
                        // A single colon marks host:port, so "x:80" becomes "x"; an address with
                        // several colons (IPv6) is kept whole.
                        if(ips[0].Contains(":") && ips[0].IndexOf(':') == ips[0].LastIndexOf(':'))
                        {
                            return ips[0].Split(new char[] { ':' })[0].Trim();
                        }
                        else
                        {
                            return ips[0].Trim();
                        }
                    }
                }
            }

            return request.GetIPAddress();
        }

        public static string GetUserHostAddress(this HttpRequest request)
        {
            if(UserHostAddressProvider == "header")
            {
                var httpHeader = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];

                if(!String.IsNullOrEmpty(httpHeader))
                {
                    var ips = httpHeader.Split(new char[] { ',' });

                    if(ips.Length > 0)
                    {
                        if(ips[0].Contains(":") && ips[0].IndexOf(':') == ips[0].LastIndexOf(':'))
                        {
                            return ips[0].Split(new char[] { ':' })[0].Trim();
                        }
                        else
                        {
                            return ips[0].Trim();
                        }
                    }
                }
            }

            // This is the fallback when the mode is not "header" or the forwarded header is empty.
            return request.UserHostAddress;
        }

        public static string GetUserHostAddress(this HttpRequestBase request)
        {
            if(UserHostAddressProvider == "header")
            {
                var httpHeader = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];

                if(!String.IsNullOrEmpty(httpHeader))
                {
                    var ips = httpHeader.Split(new char[] { ',' });

                    if(ips.Length > 0)
                    {
                        if(ips[0].Contains(":") && ips[0].IndexOf(':') == ips[0].LastIndexOf(':'))
                        {
                            return ips[0].Split(new char[] { ':' })[0].Trim();
                        }
                        else
                        {
                            return ips[0].Trim();
                        }
                    }
                }
            }

            return request.UserHostAddress;
        }
    }
}
