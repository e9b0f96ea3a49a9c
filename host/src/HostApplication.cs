// Global.asax of the host: what DNN does when its application starts and on each request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Configuration;
using System.Web.Http;
using System.Xml.Linq;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Exceptions;
using SiteStore = DotNetNuke.StandIn.Site;
using DotNetNuke.Web.Api;

namespace Fenrotor.Host
{
    public class HostApplication : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            HttpCapabilitiesBase.BrowserCapabilitiesProvider = new BrowserCapabilitiesProvider();
            string appRoot = HttpRuntime.AppDomainAppPath;
            string sitePath = Path.Combine(appRoot, "site.xml");
            SiteStore.RootPath = appRoot;
            SiteFile.Load(sitePath, (string)XElement.Load(sitePath).Element("portal").Attribute("alias"));
            bool installed = Database.InstallOnFirstStart(appRoot, Path.GetDirectoryName(appRoot.TrimEnd(Path.DirectorySeparatorChar)));
            // Users, settings and the schedule are kept in DNN's tables from here on (DotNetNuke.sql).
            SiteStore.UseDatabase();
            SiteFile.LoadAccounts(sitePath);
            if (installed) Database.UpgradeModules();
            // DNN's lists hold each country's regions ("Region" under "Country.<code>"): the store's
            // checkouts name their subdivisions from them.
            foreach (var subdivision in Fenrotor.Globalization.Subdivision.GetSubdivisions())
                new DotNetNuke.Common.Lists.ListController().AddListEntry(new DotNetNuke.Common.Lists.ListEntryInfo { ListName = "Region", Value = subdivision.IsoCode, Text = subdivision.Name, ParentKey = "Country." + subdivision.CountryIsoAlpha2Code, PortalID = -1 });
            MapServiceRoutes();
            GlobalConfiguration.Configuration.Services.Replace(typeof(System.Web.Http.Dispatcher.IHttpControllerSelector), new NamespaceControllerSelector(GlobalConfiguration.Configuration));
            // The store's view models link children back to their parents (a variant to its product, an
            // order line to its order): a reference already being written is left out of the JSON.
            GlobalConfiguration.Configuration.Formatters.JsonFormatter.SerializerSettings.ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore;
            GlobalConfiguration.Configuration.EnsureInitialized();
            Scheduler.Start(TimeSpan.FromMinutes(1));
        }

        protected void Application_End(object sender, EventArgs e)
        {
            Scheduler.Stop();
        }

        /// <summary>Each request knows its portal and active tab, as DNN's pages and services do
        /// (the tab from "tabid" in the query, or the "TabId" header a service call carries).</summary>
        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            FriendlyUrls.Rewrite(Context);
            int tabId;
            if (!int.TryParse(Request.QueryString["tabid"] ?? Request.Headers["TabId"], out tabId)) tabId = -1;
            PortalAliasInfo alias;
            lock (SiteStore.SyncRoot) alias = SiteStore.PortalAliases.FirstOrDefault(a => a.PortalID == SiteFile.PortalId);
            Context.Items["PortalSettings"] = new PortalSettings(tabId, alias);
        }

        /// <summary>Every IServiceRouteMapper in the site's assemblies maps its routes onto Web API 2,
        /// under /DesktopModules/&lt;folder&gt;/API/..., as DNN's ServicesRoutingManager does.</summary>
        private static void MapServiceRoutes()
        {
            var mapRoute = new HostMapRoute();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types.Where(t => typeof(IServiceRouteMapper).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface))
                {
                    try { ((IServiceRouteMapper)Activator.CreateInstance(type)).RegisterRoutes(mapRoute); }
                    catch (Exception ex) { Exceptions.LogException(ex); }
                }
            }
        }
    }
}
