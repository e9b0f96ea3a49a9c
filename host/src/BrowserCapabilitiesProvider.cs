// Mono's default browser capabilities provider copies only the capabilities of what App_Browsers
// gives and drops its control adapters; this one hands on the whole result, as .NET does, so the
// page adapter that App_Browsers maps (the optimizer's, as DNN has it) is used.
using System.Web;
using System.Web.Configuration;

namespace Fenrotor.Host
{
    public class BrowserCapabilitiesProvider : HttpCapabilitiesProvider
    {
        public override HttpBrowserCapabilities GetBrowserCapabilities(HttpRequest request)
        {
            return (HttpBrowserCapabilities)HttpCapabilitiesBase.GetConfigCapabilities(null, request);
        }
    }
}
