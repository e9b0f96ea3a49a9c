using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.UI;
using DotNetNuke.Entities.Portals;
using DotNetNuke.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fenrotor.DnnShared.Tests
{
    /// <summary>Requests and pages made in the test process, on the DNN stand-in's site store (portal 0, default culture de-DE).</summary>
    internal static class Web
    {
        static Web()
        {
            // The application ASP.NET would give, so Mono reads the settings whatever test runs first.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            lock (Site.SyncRoot)
                if (Site.GetPortal(0) == null)
                    Site.Portals.Add(new PortalInfo { PortalID = 0, PortalName = "Site", DefaultLanguage = "de-DE" });
        }

        public static HttpContext Request(string url)
        {
            var uri = new Uri(url);
            var context = new HttpContext(new HttpRequest("Default.aspx", url, uri.Query.TrimStart('?')), new HttpResponse(new StringWriter()));
            HttpContext.Current = context;
            return context;
        }

        /// <summary>The control on a page of the current request, its fields set to the given controls (as the .ascx declares them).</summary>
        public static T OnPage<T>(T control, params Control[] fields) where T : Control
        {
            foreach (var field in fields)
            {
                var member = typeof(T).GetField(field.ID, BindingFlags.Instance | BindingFlags.NonPublic);
                if (member == null) throw new MissingFieldException(typeof(T).FullName, field.ID);
                member.SetValue(control, field);
                control.Controls.Add(field);
            }
            // Outside a hosted application Mono reads the web settings only without a current request.
            var context = HttpContext.Current;
            HttpContext.Current = null;
            var page = new Page();
            HttpContext.Current = context;
            typeof(Page).GetMethod("SetContext", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { context });
            page.Controls.Add(control);
            page.Validate();
            return control;
        }

        public static void Call(Control control, string handler)
        {
            control.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { control, EventArgs.Empty });
        }

        /// <summary>Sets an appSetting for this process (the configuration's collection is read-only otherwise).</summary>
        public static void AppSetting(string key, string value)
        {
            // Outside a hosted application Mono reads the settings only without a current request.
            var context = HttpContext.Current;
            HttpContext.Current = null;
            NameValueCollection settings = ConfigurationManager.AppSettings;
            HttpContext.Current = context;
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, false);
            settings[key] = value;
        }
    }
}
