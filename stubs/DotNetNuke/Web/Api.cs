// Stands in for the DNN platform (a plain stand-in): DotNetNuke.Web.Api (Web API 2 controllers of modules, their
// authorization attributes and route mapping under /DesktopModules/{folder}/API/) and DotNetNuke.Web.Client.ClientResourceManagement.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Web.Http.Filters;
using System.Web.Routing;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using DotNetNuke.StandIn;

namespace DotNetNuke.Web.Api
{
    public static class HttpRequestMessageExtensions
    {
        /// <summary>The client's address as ASP.NET sees it.</summary>
        public static string GetIPAddress(this HttpRequestMessage request)
        {
            object context;
            if (request != null && request.Properties.TryGetValue("MS_HttpContext", out context) && context is HttpContextBase)
                return ((HttpContextBase)context).Request.UserHostAddress ?? string.Empty;
            return HttpContext.Current != null ? HttpContext.Current.Request.UserHostAddress ?? string.Empty : string.Empty;
        }

        /// <summary>The module the call is for: the "ModuleId" header (as DNN's services framework sends it) or query value.</summary>
        public static ModuleInfo FindModuleInfo(this HttpRequestMessage request)
        {
            int moduleId = FindInt(request, "ModuleId"), tabId = FindInt(request, "TabId");
            return moduleId < 0 ? null : new ModuleController().GetModule(moduleId, tabId, false);
        }

        private static int FindInt(HttpRequestMessage request, string name)
        {
            IEnumerable<string> values;
            string text = null;
            if (request != null && request.Headers.TryGetValues(name, out values)) text = values.FirstOrDefault();
            if (text == null && request != null && request.RequestUri != null)
                text = request.GetQueryNameValuePairs().Where(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Select(p => p.Value).FirstOrDefault();
            int value;
            return int.TryParse(text, out value) ? value : -1;
        }
    }

    /// <summary>Base of module service controllers.</summary>
    public abstract class DnnApiController : ApiController
    {
        private ModuleInfo activeModule;

        public PortalSettings PortalSettings
        {
            get { return PortalSettings.Current; }
        }

        public UserInfo UserInfo
        {
            get { return UserController.Instance.GetCurrentUserInfo(); }
        }

        public ModuleInfo ActiveModule
        {
            get { return activeModule ?? (activeModule = Request.FindModuleInfo()); }
        }
    }

    /// <summary>Answers 401 when IsAuthorized says no.</summary>
    public abstract class AuthorizeAttributeBase : AuthorizationFilterAttribute
    {
        public abstract bool IsAuthorized(HttpActionContext actionContext);

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            if (actionContext.ActionDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any()) return;
            if (!IsAuthorized(actionContext)) actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class DnnModuleAuthorizeAttribute : AuthorizeAttributeBase
    {
        public DnnModuleAuthorizeAttribute()
        {
            AccessLevel = SecurityAccessLevel.Host;
        }

        public SecurityAccessLevel AccessLevel { get; set; }
        public string PermissionKey { get; set; }

        public override bool IsAuthorized(HttpActionContext actionContext)
        {
            if (AccessLevel == SecurityAccessLevel.Anonymous) return true;
            var module = actionContext.Request.FindModuleInfo();
            return module != null && ModulePermissionController.HasModuleAccess(AccessLevel, PermissionKey, module);
        }
    }

    /// <summary>Lets the call through only for modules of the named desktop modules (comma list).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class SupportedModulesAttribute : AuthorizeAttributeBase
    {
        private readonly string[] supportedModules;

        public SupportedModulesAttribute(string supportedModules)
        {
            this.supportedModules = (supportedModules ?? string.Empty).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        }

        public override bool IsAuthorized(HttpActionContext actionContext)
        {
            var module = actionContext.Request.FindModuleInfo();
            var desktopModule = module == null ? null : module.DesktopModule;
            return desktopModule != null && supportedModules.Contains(desktopModule.ModuleName, StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>The "RequestVerificationToken" header must equal the anti-forgery cookie the page was given.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class ValidateAntiForgeryTokenAttribute : AuthorizeAttributeBase
    {
        public const string CookieName = "__RequestVerificationToken";
        public const string HeaderName = "RequestVerificationToken";

        /// <summary>
        /// Here the header token and the cookie only have to be identical strings. DNN instead
        /// checks the pair with ASP.NET's anti-forgery validation, where the cookie token and the
        /// header token are different values.
        /// </summary>
        public override bool IsAuthorized(HttpActionContext actionContext)
        {
            IEnumerable<string> headers;
            string header = actionContext.Request.Headers.TryGetValues(HeaderName, out headers) ? headers.FirstOrDefault() : null;
            var cookie = actionContext.Request.Headers.GetCookies(CookieName).SelectMany(c => c.Cookies).FirstOrDefault(c => c.Name == CookieName);
            return !string.IsNullOrEmpty(header) && cookie != null && string.Equals(cookie.Value, header, StringComparison.Ordinal);
        }

        /// <summary>The token of the current visitor (set as a cookie when missing); the page puts it in the header.</summary>
        public static string GetToken(HttpContext context)
        {
            var cookie = context.Request.Cookies[CookieName];
            if (cookie != null && !string.IsNullOrEmpty(cookie.Value)) return cookie.Value;
            string token = Guid.NewGuid().ToString("N");
            context.Response.Cookies.Add(new HttpCookie(CookieName, token) { HttpOnly = true, Path = "/" });
            return token;
        }
    }

    public interface IMapRoute
    {
        IList<Route> MapHttpRoute(string moduleFolderName, string routeName, string url, string[] namespaces);
        IList<Route> MapHttpRoute(string moduleFolderName, string routeName, string url, object defaults, string[] namespaces);
    }

    public interface IServiceRouteMapper
    {
        void RegisterRoutes(IMapRoute mapRouteManager);
    }

    /// <summary>Maps module routes to "DesktopModules/{folder}/API/{url}" and remembers each route's controller namespaces.</summary>
    public class ServicesRoutingManager : IMapRoute
    {
        public const string NamespacesKey = "namespaces";
        private readonly RouteCollection routes;

        public ServicesRoutingManager(RouteCollection routes)
        {
            this.routes = routes;
        }

        public IList<Route> MapHttpRoute(string moduleFolderName, string routeName, string url, string[] namespaces)
        {
            return MapHttpRoute(moduleFolderName, routeName, url, null, namespaces);
        }

        public IList<Route> MapHttpRoute(string moduleFolderName, string routeName, string url, object defaults, string[] namespaces)
        {
            string name = moduleFolderName + "-" + routeName + "-" + routes.Count;
            var route = (Route)routes.MapHttpRoute(name, "DesktopModules/" + moduleFolderName + "/API/" + url, defaults);
            if (route.DataTokens == null) route.DataTokens = new RouteValueDictionary();
            route.DataTokens[NamespacesKey] = namespaces ?? new string[0];
            return new List<Route> { route };
        }

        /// <summary>Calls every IServiceRouteMapper in the loaded assemblies and makes Web API pick controllers by the routes' namespaces.</summary>
        public static void RegisterRoutes(RouteCollection routes, HttpConfiguration configuration)
        {
            var manager = new ServicesRoutingManager(routes);
            foreach (var type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types)
                         .Where(t => typeof(IServiceRouteMapper).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
                ((IServiceRouteMapper)Activator.CreateInstance(type)).RegisterRoutes(manager);
            configuration.Services.Replace(typeof(IHttpControllerSelector), new NamespaceControllerSelector(configuration));
        }

        internal static IEnumerable<Type> Types(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null); }
        }
    }

    /// <summary>Finds "{controller}Controller" among the API controllers of the route's namespaces.</summary>
    public class NamespaceControllerSelector : IHttpControllerSelector
    {
        private readonly HttpConfiguration configuration;
        private readonly Lazy<List<Type>> controllers;

        public NamespaceControllerSelector(HttpConfiguration configuration)
        {
            this.configuration = configuration;
            controllers = new Lazy<List<Type>>(() => AppDomain.CurrentDomain.GetAssemblies().SelectMany(ServicesRoutingManager.Types)
                .Where(t => t.IsClass && !t.IsAbstract && t.IsPublic && typeof(IHttpController).IsAssignableFrom(t) && t.Name.EndsWith("Controller", StringComparison.OrdinalIgnoreCase)).ToList());
        }

        public HttpControllerDescriptor SelectController(HttpRequestMessage request)
        {
            var routeData = request.GetRouteData();
            object controllerName;
            if (routeData == null || !routeData.Values.TryGetValue("controller", out controllerName)) throw new HttpResponseException(HttpStatusCode.NotFound);
            object namespaces = null;
            if (routeData.Route.DataTokens != null) routeData.Route.DataTokens.TryGetValue(ServicesRoutingManager.NamespacesKey, out namespaces);
            var allowed = namespaces as string[] ?? new string[0];
            string typeName = controllerName + "Controller";
            var found = controllers.Value.Where(t => string.Equals(t.Name, typeName, StringComparison.OrdinalIgnoreCase) && (allowed.Length == 0 || allowed.Contains(t.Namespace))).ToList();
            if (found.Count != 1) throw new HttpResponseException(found.Count == 0 ? HttpStatusCode.NotFound : HttpStatusCode.InternalServerError);
            return new HttpControllerDescriptor(configuration, controllerName.ToString(), found[0]);
        }

        public IDictionary<string, HttpControllerDescriptor> GetControllerMapping()
        {
            var mapping = new Dictionary<string, HttpControllerDescriptor>(StringComparer.OrdinalIgnoreCase);
            foreach (var type in controllers.Value)
            {
                string name = type.Name.Substring(0, type.Name.Length - "Controller".Length);
                if (!mapping.ContainsKey(name)) mapping[name] = new HttpControllerDescriptor(configuration, name, type);
            }
            return mapping;
        }
    }
}

namespace DotNetNuke.Web.Client.ClientResourceManagement
{
    /// <summary>Adds scripts and style sheets to the page once each.</summary>
    public class ClientResourceManager
    {
        public static void RegisterScript(Page page, string filePath)
        {
            if (page == null || string.IsNullOrEmpty(filePath)) return;
            page.ClientScript.RegisterClientScriptInclude(typeof(ClientResourceManager), filePath, page.ResolveUrl(filePath));
        }

        /// <summary>
        /// The priority argument is ignored in this stub, so scripts keep the order they were
        /// registered in. DNN uses the priority to order the scripts on the page.
        /// </summary>
        public static void RegisterScript(Page page, string filePath, int priority)
        {
            RegisterScript(page, filePath);
        }

        public static void RegisterStyleSheet(Page page, string filePath)
        {
            if (page == null || string.IsNullOrEmpty(filePath)) return;
            string key = "css:" + filePath;
            if (page.Items.Contains(key)) return;
            page.Items[key] = true;
            string url = page.ResolveUrl(filePath);
            if (page.Header != null)
            {
                var link = new HtmlLink { Href = url };
                link.Attributes["rel"] = "stylesheet";
                link.Attributes["type"] = "text/css";
                page.Header.Controls.Add(link);
            }
            else
            {
                page.ClientScript.RegisterClientScriptBlock(typeof(ClientResourceManager), key, "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\" />", false);
            }
        }

        /// <summary>
        /// The priority argument is ignored in this stub, so style sheets keep the order they were
        /// registered in. DNN uses the priority to order the style sheets on the page.
        /// </summary>
        public static void RegisterStyleSheet(Page page, string filePath, int priority)
        {
            RegisterStyleSheet(page, filePath);
        }
    }
}
