using System.Web;

namespace Fenrotor.Dnn.SolmeTec.Api.Rest.V1
{
    /// <summary>
    /// Base of the REST service handler. The handler holds no endpoints, so every request is
    /// answered 404 Not Found.
    /// </summary>
    public abstract class ServiceHandlerBase : IHttpHandler
    {
        public bool IsReusable
        {
            get { return false; }
        }

        public virtual void ProcessRequest(HttpContext context)
        {
            context.Response.StatusCode = 404;
            context.Response.StatusDescription = "Not Found";
        }
    }
}
