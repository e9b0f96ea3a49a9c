/*
 * Bundles the current HTTP context, a success return URL and a session-state string for one
 * authentication call.
 */
using System.Web;

namespace Fenrotor.Gateway
{
    public class AuthenticationRequest
    {
        public HttpContext SourceHttpContext { get; set; }
        public string SuccessReturnUrl { get; set; }
        public string SessionState { get; set; }
    }
}
