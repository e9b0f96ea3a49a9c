/*
 * Serves a ManageFund module's view model through a DNN Web API GET action. It maps the cart and
 * checkout links for the portal and adds a model for each active fund the fund controller returns
 * for the signed-in user. Any exception is logged and returned as a 500 response.
 */
using System;
using System.Web.Http;

using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Web.Api;
using Fenrotor.Business.Fenrotor.SolmeTec;

using Fenrotor.Dnn.SolmeTec.Models;

namespace Fenrotor.Dnn.SolmeTec.Services
{
  public class ManageFundController : DnnApiController
  {
    #region HttpGet
    
    [ActionName("ViewModel")]
    [HttpGet()]
    [SupportedModules("Fenrotor.Dnn.SolmeTec.ManageFund")]
    [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.View)]
    public IHttpActionResult GetViewModel()
    {
      try
      {
        var model = new ManageFundViewModel();

        model.Cart = new CartModel()
          .MapCartModel(Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalSettings.PortalId, Fenrotor.Business.Fenrotor.SolmeTec.DefaultModuleType.Cart, true));

        model.Checkout = new CheckoutModel()
          .MapCheckoutModel(Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalSettings.PortalId, Fenrotor.Business.Fenrotor.SolmeTec.DefaultModuleType.Checkout, true));

        var fundController = new FundController();
        // Funds are listed for the current portal and the request's UserInfo, in the order the
        // controller returns them.
        foreach (var fund in fundController.GetActiveFundsByPortalUser(PortalSettings.PortalId, UserInfo.UserID))
        {
          model.Funds.Add(new FundModel()
            .MapFund(fund));
        }

        return Ok(model);
      }
      catch (Exception ex)
      {
        Exceptions.LogException(ex);
        return InternalServerError(ex);
      }
    }

    #endregion
  }
}
