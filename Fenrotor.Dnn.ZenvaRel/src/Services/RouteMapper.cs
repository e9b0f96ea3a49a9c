/*
 * Registers the module's Web API routes and swaps their handler for one that marks requests as
 * needing ASP.NET session state, so the controllers in this namespace can use the session.
 */
using System.Web.Http;
using DotNetNuke.Framework;
using DotNetNuke.Web.Api;
using System.Net.Http;

namespace Fenrotor.Dnn.ZenvaRel.Services
{
    public class RouteMapper : IServiceRouteMapper
    {
        public void RegisterRoutes(IMapRoute mapRouteManager)
        {
            // Maps API/{controller}/{action} under the APIModules service folder for controllers
            // in the given namespace, then gives every returned route the session-aware handler.
            foreach (var route in mapRouteManager.MapHttpRoute("APIModules", "API", "{controller}/{action}", new[] { "Fenrotor.Dnn.ZenvaRel.Services" })) {
                route.RouteHandler = new SessionBasedControllerRouteHandler();
            }
        }

        public class SessionBasedControllerHandler : System.Web.Http.WebHost.HttpControllerHandler, System.Web.SessionState.IRequiresSessionState
        {
            public SessionBasedControllerHandler(System.Web.Routing.RouteData routeData)
                : base(routeData)
            {
            }
        }

        public class SessionBasedControllerRouteHandler : System.Web.Http.WebHost.HttpControllerRouteHandler
        {
            protected override System.Web.IHttpHandler GetHttpHandler(System.Web.Routing.RequestContext requestContext)
            {
                return new SessionBasedControllerHandler(requestContext.RouteData);
            }
        }
    }
}
