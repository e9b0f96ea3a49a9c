/*
 * Registers DNN Web API routes and gives each one a handler that runs requests with ASP.NET
 * session state. RegisterRoutes maps routes from StringTable lookups, then sets
 * SessionBasedControllerRouteHandler on each. That route handler builds a
 * SessionBasedControllerHandler, whose IRequiresSessionState marker makes ASP.NET load session for
 * the request.
 */
using System.Web;
using System.Web.Http.WebHost;
using System.Web.Routing;
using System.Web.SessionState;
using DotNetNuke.Web.Api;
using Localization;

namespace Fenrotor.Dnn.DrameLor.Services
{
    public class RouteMapper : IServiceRouteMapper
    {
        public void RegisterRoutes(IMapRoute mapRouteManager)
        {
            var routes = mapRouteManager.MapHttpRoute(StringTable.GetString(7992), StringTable.GetString(8048), StringTable.GetString(8066), new[] { StringTable.GetString(8112) });
            foreach (var route in routes)
            {
                // Swapping the handler after mapping is what turns on session state; without it,
                // these controllers would see no session.
                route.RouteHandler = new SessionBasedControllerRouteHandler();
            }
        }

        public class SessionBasedControllerHandler : HttpControllerHandler, IRequiresSessionState
        {
            public SessionBasedControllerHandler(RouteData routeData)
                : base(routeData)
            {
            }
        }

        public class SessionBasedControllerRouteHandler : HttpControllerRouteHandler
        {
            protected override IHttpHandler GetHttpHandler(RequestContext requestContext)
            {
                return new SessionBasedControllerHandler(requestContext.RouteData);
            }
        }
    }
}
