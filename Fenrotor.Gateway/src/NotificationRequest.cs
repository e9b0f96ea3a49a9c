/*
 * Passes the current HTTP context, null until assigned, to notification handling.
 */
using System.Web;

namespace Fenrotor.Gateway
{
    public class NotificationRequest
    {
        private HttpContext sourceHttpContext;
        public HttpContext SourceHttpContext
        {
            get
            {
                return this.sourceHttpContext;
            }
            set
            {
                this.sourceHttpContext = value;
            }
        }
    }
}
