using System;
using System.Web;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>
    /// The checkout's notification address (Global.PaymentWebHandlerFilePath): a gateway posts here,
    /// with the portal and gateway in the query string, when a payment on its hosted page changes.
    /// </summary>
    public class PaymentNotify : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            int portalID;
            if (Int32.TryParse(context.Request.QueryString[Global.QueryStringKeys.PortalID], out portalID))
                new SalesPaymentController().Notification(portalID, context.Request.QueryString[Global.QueryStringKeys.PaymentGateway], context);
            context.Response.ContentType = "text/plain";
        }
    }
}
