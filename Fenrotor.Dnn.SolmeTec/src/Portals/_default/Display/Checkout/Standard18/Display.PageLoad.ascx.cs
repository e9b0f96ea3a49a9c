using System;
using System.Linq;
using System.IO;
using System.Web;
using System.Collections.Generic;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using SalesOrder = Fenrotor.Business.Fenrotor.SolmeTec.SalesOrder;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard18
{
	/// <summary>
	/// The Checkout page for the "Standard" (Version 1.8.x) Skin.
	/// </summary>
	public partial class Display : StorefrontPortalModuleBase
	{
		#region Page events
		/// <summary>
		/// This function loads up the controls on the checkout page and ensures the user is logged in before allowing access.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
			System.Web.UI.ScriptManager.RegisterClientScriptInclude(Page, Page.GetType(), "storefront-checkout-submit", ResolveUrl("~/DesktopModules/" + VirtualName + "/Portals/_default/Display/Checkout/Client/Submit.js"));
			System.Web.UI.ScriptManager.RegisterClientScriptBlock(Page, Page.GetType(), "storefront-checkout-base-address-url", "var disableBaseAddressSelectControls = " + Configuration.CheckoutDisableBaseAddressSelectControl.ToString().ToLower() + "; ", true);// let's the submit js reference the server side config through the client

			LocalResourceFile = this.ID == null ?
				LocalResourceFile + Path.GetFileName(this.AppRelativeVirtualPath) :
				LocalResourceFile.Replace(this.ID, Path.GetFileName(this.AppRelativeVirtualPath));

			Util.LocalizeListControl(SalesOrderMethodsRadioButtonList, LocalResourceFile);
			Util.LocalizeListControl(PaymentMethodRadioButtonList, LocalResourceFile);

			if (!Configuration.CheckoutAnonymousAccountActive &&
				!Request.IsAuthenticated)
			{
				if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
				{
					Response.Redirect(Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false), false);
				}
				else
				{
					Response.Redirect(Globals.NavigateURL(Util.GetLocalizedTabID(Int32.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), string.Empty,
						new string[] { Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl) }), false);
				}
			}
			else if (salesOrder == null ||
				salesOrder.SalesOrderDetails.Count == 0)
			{
				if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "success" &&
					salesOrderController.GetSalesOrder(new Guid(Request.QueryString[Global.QueryStringKeys.SalesOrderGUID])) != null)
				{
					//Create the transaction token again and redirect to the Confirmation page
					var returnTokenKey = Global.SessionKeys.TransactionToken + "-" + PortalId;
					Guid returnToken = Guid.NewGuid();
					SessionStore.SetValue(returnTokenKey, returnToken.ToString());
					var queryStrings = new string[] {(Global.QueryStringKeys.SalesOrderGUID + "=" + Request.QueryString[Global.QueryStringKeys.SalesOrderGUID]),
						(Global.QueryStringKeys.TransactionToken + "=" + (string)SessionStore.GetValue(Global.SessionKeys.TransactionToken + "-" + PortalId))};
					Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Confirmation, true), string.Empty, queryStrings), false);
				}
				else
				{
					// The user has nothing in the cart, send them to the cart page
					RedirectToCart();
				}
			}
			else
			{
				//Setup all the event handlers once
				this.BillingUserAddressDropDownListControl.SelectedIndexChanged += BillingUserAddressDropDownListControl_SelectedIndexChanged;
				this.ShippingUserAddressDropDownListControl.SelectedIndexChanged += ShippingUserAddressDropDownListControl_SelectedIndexChanged;

				DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref this.SalesOrderDetailGridView, this.LocalResourceFile);

				if (!IsPostBack)
				{
					if (Configuration.CheckoutPageViewMode == 1)
					{
						//One Page check out
						CheckoutPanel.CssClass += " onepage";
					}
					else
					{
						CheckoutPanel.CssClass += " multipage";
					}
					#region Handle payment return action
					if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "declined")
					{
						MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, // We don't want a title for this module message.
							Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile), // These are the key and the alternative path for the resource file we're looking for.
							ModuleMessage.ModuleMessageType.RedError)); // We want an icon specified and our text to be red.
						if (Configuration.CheckoutPageViewMode == 1)
						{
							//One Page check out
							BindSalesOrder();
						}
						BindPaymentStep();
					}
					else if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "return-warning")
					{
						//Clear the session
						if (Request.QueryString[Global.QueryStringKeys.TransactionToken] == (string)SessionStore.GetValue(Global.SessionKeys.TransactionToken + "-" + PortalId))
						{
							SessionStore.SetValue(Global.SessionKeys.TransactionToken + "-" + PortalId, null);
							if (Configuration.CheckoutPageViewMode == 1)
							{
								//One Page check out
								BindSalesOrder();
							}
							BindPaymentStep();
							SubmitOrder(true);
						}
						else
						{
							MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, // We don't want a title for this module message.
							Localization.GetString(Global.LocalizedStrings.Message_TransactionInvalid, Global.FilePaths.LocalSharedResourceFile), // These are the key and the alternative path for the resource file we're looking for.
							ModuleMessage.ModuleMessageType.RedError)); // We want an icon specified and our text to be red.
							BindSalesOrder();
							if (Configuration.CheckoutPageViewMode == 1)
							{
								//One Page check out
								BindPaymentStep();
							}
						}
					}
					#endregion

					else // Default page load
					{
						BindSalesOrder();
						if (Configuration.CheckoutPageViewMode == 1)
						{
							//One Page check out
							BindPaymentStep();
						}
					}
				}
			}
		}

		#endregion

		#region SalesOrderFlags
		/// <summary>
		/// Validates the sales order and reports any errors.
		/// </summary>
		private void ValidateSalesOrder()
		{
			if (salesOrder != null)
			{
				List<ValidationResult> validationResults = salesOrderController.Validate(salesOrder, UserInfo, Request.UserHostAddress, PortalId);

				if (validationResults.Count > 0)
				{
					MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null,// We don't want a title for this module message.
							string.Join("<br />", validationResults.Select((o) => o.ControlClientId + ": " + o.Message).ToArray()),
							ModuleMessage.ModuleMessageType.RedError)); // We want an icon specified and our text to be red.

					//Disable the place order button
					PlaceOrderLinkButton.Enabled = false;
				}
				else
				{
					//Re-enable the place order button, unless an online payment has no payment method to take it
					PlaceOrderLinkButton.Enabled = SalesOrderMethodsRadioButtonList.SelectedValue != "OnlinePayment" || PaymentMethodRadioButtonList.Items.Cast<System.Web.UI.WebControls.ListItem>().Any(item => item.Enabled);
				}
			}
		}
		#endregion

		/// <summary>
		/// Ensures the total payments don't exceed the total amount due.
		/// </summary>
		void EnsurePaymentsWithinTotal()
		{
            if (salesOrder.TotalPaymentReceived + salesPayments.Sum((o) => o.AmountReceived) > salesOrder.TotalAmount)
			{
				//Remove previously added credit card payment
				salesPayments.Clear();
				CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
				//Refresh the SalesPayment method to reset amount due.
				RefreshSalesPaymentMethod();

				BindPaymentMethodList(); // refresh the payment list control in case something changed
			}
		}

		/// <summary>
		/// Recalculates all product expected sales prices, taxes, shopping charges, et cetera.
		/// </summary>
		private void RecalculateSalesOrder()
		{
			CartController.Instance.CalculateAll(salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);

			// Let the Order Controller know to update the original reference too
			this.salesOrderController.Update(salesOrder);

			// Update the shopping cart cookies
			CartController.Instance.UpdateCartCookie(PortalId);
		}
  }
}
