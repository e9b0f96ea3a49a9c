using DotNetNuke.Web.Api;

namespace Fenrotor.Dnn.SolmeTec.Services
{
    /// <summary>
    /// Maps the store's service controllers (this namespace) at "API/{controller}/{action}".
    /// </summary>
    public class RouteMapper : IServiceRouteMapper
    {
        public void RegisterRoutes(IMapRoute mapRouteManager)
        {
            foreach (var route in mapRouteManager.MapHttpRoute("SolmeTec", "API", "{controller}/{action}", new[] { "Fenrotor.Dnn.SolmeTec.Services" }))
            {
                // The stock Web API handler has no session; the store's services read the cart
                // session, so a handler that requires session state is swapped in.
                route.RouteHandler = new SessionBasedControllerRouteHandler();
            }
        }

        /// <summary>
        /// Implementing IRequiresSessionState is what makes ASP.NET load the session for this
        /// handler.
        /// </summary>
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
