// DNN's service controller selection in the host: a route's controller is looked for only in the
// namespaces its module named when it mapped the route (DNN's DnnHttpControllerSelector), so two
// modules may each have a "UserController".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;

namespace Fenrotor.Host
{
    public class NamespaceControllerSelector : IHttpControllerSelector
    {
        private readonly HttpConfiguration configuration;
        /// <summary>
        /// Holds the controller types that the configured resolvers return. The list is built once
        /// on first use and shared by every request after that.
        /// </summary>
        private readonly Lazy<List<Type>> controllerTypes;

        public NamespaceControllerSelector(HttpConfiguration configuration)
        {
            this.configuration = configuration;
            controllerTypes = new Lazy<List<Type>>(() => configuration.Services.GetHttpControllerTypeResolver()
                .GetControllerTypes(configuration.Services.GetAssembliesResolver()).ToList());
        }

        public HttpControllerDescriptor SelectController(HttpRequestMessage request)
        {
            var routeData = request.GetRouteData();
            object name;
            // A request with no route data, or with no "controller" value, gets 404.
            if (routeData == null || !routeData.Values.TryGetValue("controller", out name))
                throw new HttpResponseException(HttpStatusCode.NotFound);
            object tokens;
            // The route's "namespaces" data token must be a string array to count. If it is
            // missing, of another type or empty, every namespace is allowed.
            var namespaces = routeData.Route.DataTokens != null && routeData.Route.DataTokens.TryGetValue("namespaces", out tokens) ? tokens as string[] : null;
            // For example, controller "User" looks for a type named "UserController". The
            // comparison below ignores case.
            string typeName = name + DefaultHttpControllerSelector.ControllerSuffix;
            var matches = controllerTypes.Value.Where(t => string.Equals(t.Name, typeName, StringComparison.OrdinalIgnoreCase)
                && (namespaces == null || namespaces.Length == 0 || namespaces.Contains(t.Namespace))).ToList();
            // No match and more than one match both give 404, such as when two allowed namespaces
            // each hold the same name. The code never picks one of several.
            if (matches.Count != 1) throw new HttpResponseException(HttpStatusCode.NotFound);
            return new HttpControllerDescriptor(configuration, (string)name, matches[0]);
        }

        public IDictionary<string, HttpControllerDescriptor> GetControllerMapping()
        {
            var mapping = new Dictionary<string, HttpControllerDescriptor>(StringComparer.OrdinalIgnoreCase);
            foreach (var type in controllerTypes.Value)
            {
                // Drops the "Controller" suffix by its length. When two namespaces hold the same
                // controller name, only the first type met goes into the mapping.
                string name = type.Name.Substring(0, type.Name.Length - DefaultHttpControllerSelector.ControllerSuffix.Length);
                if (!mapping.ContainsKey(name)) mapping[name] = new HttpControllerDescriptor(configuration, name, type);
            }
            return mapping;
        }
    }
}
