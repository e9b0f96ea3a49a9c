using System.Web;

using DotNetNuke.Entities.Portals;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// The portal the current request is for, and the store's settings for it.
    /// </summary>
    public class StorefrontContext
    {
        private static readonly string httpContextKey = typeof(StorefrontContext).FullName;

        private Configuration configuration;

        public StorefrontContext(PortalSettings portalSettings)
        {
            PortalSettings = portalSettings;
        }

        /// <summary>
        /// One context per request; outside a request a new one is made on every call.
        /// </summary>
        public static StorefrontContext Current
        {
            get
            {
                var httpContext = HttpContext.Current;
                if (httpContext == null)
                    return new StorefrontContext(PortalSettings.Current);

                var context = httpContext.Items[httpContextKey] as StorefrontContext;
                if (context == null)
                {
                    context = new StorefrontContext(PortalSettings.Current);
                    httpContext.Items[httpContextKey] = context;
                }
                return context;
            }
        }

        public PortalSettings PortalSettings { get; private set; }

        public Configuration Configuration
        {
            get
            {
                if (configuration == null)
                    configuration = new ConfigurationController().GetCachedConfigurationByPortal(PortalSettings.PortalId);
                return configuration;
            }
        }
    }
}
