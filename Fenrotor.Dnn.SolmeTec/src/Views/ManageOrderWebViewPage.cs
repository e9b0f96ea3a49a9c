/*
 * Builds the order view model for a Razor page from query-string values before the page renders.
 * When a CartId is given, the sales order is loaded and must belong to the current portal and
 * user. Without a CartId, the model is built with a null order. The remaining options and the raw
 * URL go unchanged to ManageOrderModelController.GetViewModel, and any failure is rethrown with
 * the URL and user agent.
 */
using System;
using System.Text;
using System.Web;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn.SolmeTec.Controllers;
using Fenrotor.Dnn.SolmeTec.Models;

namespace Fenrotor.Dnn.SolmeTec.Views
{
    public abstract class ManageOrderWebViewPage<TModel> : DotNetNuke.Web.Razor.DotNetNukeWebPage<TModel>
        where TModel : ManageOrderViewModel, new()
    {
        protected override void InitializePage()
        {
            try
            {
                SalesOrder salesOrder = null;

                if (!string.IsNullOrEmpty(Request.QueryString["CartId"]))
                {
                    salesOrder = new SalesOrderController().GetSalesOrder(Guid.Parse(Request.QueryString["CartId"]));


                    // Rejects a missing order, or an order whose portal or user differs from the
                    // current one.
                    if (!(salesOrder != null && salesOrder.PortalID == this.Dnn.Portal.PortalId && salesOrder.UserID == this.Dnn.User.UserID))
                    {
                        throw new InvalidOperationException(DotNetNuke.Services.Localization.Localization.GetString("MissingOrInvalidOrderError", this.LocalResourceFile));
                    }
                }

                // Index and Count stay null when absent; a non-numeric value, like a malformed
                // CartId, throws and is wrapped below.
                int? index = !string.IsNullOrEmpty(Request.QueryString["Index"]) ? int.Parse(Request.QueryString["Index"]) : (int?)null;
                int? count = !string.IsNullOrEmpty(Request.QueryString["Count"]) ? int.Parse(Request.QueryString["Count"]) : (int?)null;

                string langauge = Request.QueryString["Langauge"];
                // An empty Currency becomes null; otherwise it is lowercased.
                string currency = string.IsNullOrEmpty(Request.QueryString["Currency"]) ? null : Request.QueryString["Currency"].ToLower();

                string shippingIndex = Request.QueryString["ShippingIndex"];
                string manual = Request.QueryString["Manual"];

                string executeOnLoad = Request.QueryString["ExecuteOnLoad"];

                string rawUrl = Request.RawUrl;

                this.Model = (TModel)(object)new ManageOrderModelController().GetViewModel(salesOrder, index, count, langauge, currency, shippingIndex, manual, executeOnLoad, rawUrl);
            }
            catch (Exception ex)
            {
                throw new Exception("Error loading StoreFornt Jquery Cart view at: " + Request.RawUrl + " with UserAgent: " + Request.UserAgent, ex);
            }
        }
    }
}
