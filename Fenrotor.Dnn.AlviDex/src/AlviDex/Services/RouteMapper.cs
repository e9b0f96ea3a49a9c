/*
 * Maps the module's Web API route {controller}/{action} under the Impersonator module name,
 * limited to controllers in Fenrotor.Dnn.AlviDex.Services. Every mapped route is given a handler
 * that has access to session state.
 */
using System.Web.Http.WebHost;
using System.Web.Routing;
using System.Web.SessionState;
using DotNetNuke.Web.Api;
using Fenrotor.Business.Fenrotor.AlviDex;

namespace Fenrotor.Dnn.AlviDex.Services
{
    public class RouteMapper: IServiceRouteMapper
    {
        public void RegisterRoutes(IMapRoute mapRouteManager)
        {
            foreach
                (
                    var route in
                        mapRouteManager.MapHttpRoute(
                            Global.DesktopModuleNames.Impersonator,
                            "RestoreImpersonatedUser",
                            "{controller}/{action}",
                            new[]
                                {
                                    "Fenrotor.Dnn.AlviDex.Services",
                                }))
            {
                // ASP.NET loads session state only for handlers marked with IRequiresSessionState.
                // The replacement route handler creates such a handler for each request.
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
            protected override System.Web.IHttpHandler GetHttpHandler(RequestContext requestContext)
            {
                return new SessionBasedControllerHandler(requestContext.RouteData);
            }
        }
    }
}
