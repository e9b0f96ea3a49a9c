// DNN's route manager (IMapRoute) in the host: a module's service routes become Web API 2 routes at
// "DesktopModules/<moduleFolderName>/API/<url>", with the namespaces they name kept in the route's data tokens.
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Routing;
using DotNetNuke.Web.Api;

namespace Fenrotor.Host
{
    public class HostMapRoute : IMapRoute
    {
        private int count;

        public IList<Route> MapHttpRoute(string moduleFolderName, string routeName, string url, object defaults, string[] namespaces)
        {
            var route = RouteTable.Routes.MapHttpRoute(moduleFolderName + "-" + routeName + "-" + count++, "DesktopModules/" + moduleFolderName + "/API/" + url, defaults);
            route.DataTokens = route.DataTokens ?? new RouteValueDictionary();
            route.DataTokens["namespaces"] = namespaces;
            return new List<Route> { route };
        }

        public IList<Route> MapHttpRoute(string moduleFolderName, string routeName, string url, string[] namespaces)
        {
            return MapHttpRoute(moduleFolderName, routeName, url, null, namespaces);
        }
    }
}
