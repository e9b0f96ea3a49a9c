/*
 * Handles the edit and delete buttons for a saved payment profile during checkout. Both read the
 * selected profile value, split it at '|' into a profile number and a payment number, encrypt each
 * with the configured key, and hand UserPaymentController a UserPayment for the current user,
 * portal and selected payment method. After an edit, a non-empty PaymentGatewayPaymentFormPost is
 * added to a startup script that opens a dialog and submits the gateway form. After a delete, the
 * profile list is bound again. Any exception is logged and shown as a red module message rather
 * than failing the page.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Exceptions;
using System.Web;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Text;
using Newtonsoft.Json;
using DotNetNuke.Common.Lists;
using DotNetNuke.Common;
using Fenrotor.Security.Cryptography;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard19
{
	public partial class Display : StorefrontPortalModuleBase
	{
        #region Event Handlers
        protected void EditPaymentLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                //is payment id set?
                string selectedValue = this.PaymentProfileRadioButtonList.SelectedValue;
                // With no profile selected, the button does nothing.
                if (!string.IsNullOrEmpty(selectedValue))
                {
                    //extract ProfileNumber
                    string[] payment = selectedValue.Split('|');
                    // The value must hold a '|': the text before it is the profile number and the
                    // text after it is the payment number. Without a '|', payment[1] throws, as
                    // does int.Parse on an empty payment method selection, and the catch below
                    // reports it.
                    string profileNumber = payment[0];
                    string paymentNumber = payment[1];

                    //Create updated UserPayment instance
                    UserPayment up = new UserPayment()
                    {
                        CreateDate = DateTime.UtcNow,
                        UpdateDate = DateTime.UtcNow,
                        UserID = user.UserID,
                        PortalID = this.PortalId,
                        PaymentMethod = int.Parse(this.PaymentMethodRadioButtonList.SelectedValue),
                        ProfileNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(profileNumber, Configuration.DecryptedSecurityEncryptionKey),
                        PaymentNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(paymentNumber, Configuration.DecryptedSecurityEncryptionKey)
                    };

                    //Edit the UserPayment
                    UserPaymentController.Instance.UpdatePayment(up, this.PortalId);

                    //Redirect to payment profile URL if available
                    if (!string.IsNullOrEmpty(up.PaymentGatewayPaymentFormPost))
                    {
                        //Assemble the final script
                        string script = @"$('<div id=""PaymentGatewayPaymentFormPostPopupDiv""></div>').appendTo(document.body);
$('#PaymentGatewayPaymentFormPostPopupDiv').append('<p>You will be redirected to a secure payment page. Please close this popup to cancel the redirect.</p>');
$('#PaymentGatewayPaymentFormPostPopupDiv').dialog({ close: function() { __doPostBack('" + this.UpdatePaymentLinkButton.UniqueID + @"', ''); } });";
                        // Before the form markup is added to the script, ampersands become &amp;
                        // and double quotes get a backslash.
                        string redirectPayments = up.PaymentGatewayPaymentFormPost.Replace("'", "\'").Replace("&", "&amp;").Replace(@"""", @"\""");
                        script += redirectPayments;
                        // Submits the element with id PaymentGatewayPaymentFormPostPopupForm.
                        // Closing the dialog instead posts back through UpdatePaymentLinkButton.
                        script += @"$('#PaymentGatewayPaymentFormPostPopupForm').trigger( ""submit"");";
                        // The script is registered on UpdatePanel1 so it also runs after partial
                        // postbacks; true makes the framework add the script tags.
                        ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "ConfirmRedirectDialogScript", script, true);
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is logged without the platform's own error display; its message is
                // shown in the module's message area on the next line.
                Exceptions.ProcessModuleLoadException(exc.Message, this, exc, false);
                MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, exc.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
            }
        }

        protected void DeletePaymentLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                //is payment id set?
                string selectedValue = this.PaymentProfileRadioButtonList.SelectedValue;
                if (!string.IsNullOrEmpty(selectedValue))
                {
                    //extract ProfileNumber
                    string[] payment = selectedValue.Split('|');
                    string profileNumber = payment[0];
                    // Uses the same split as the edit handler, with the same failure when the
                    // value has no '|'.
                    string paymentNumber = payment[1];

                    //Create UserPayment instance to remove
                    UserPayment up = new UserPayment()
                    {
                        CreateDate = DateTime.UtcNow,
                        UpdateDate = DateTime.UtcNow,
                        UserID = user.UserID,
                        PortalID = this.PortalId,
                        PaymentMethod = int.Parse(this.PaymentMethodRadioButtonList.SelectedValue),
                        ProfileNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(profileNumber, Configuration.DecryptedSecurityEncryptionKey),
                        PaymentNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(paymentNumber, Configuration.DecryptedSecurityEncryptionKey)
                    };

                    //Delete the UserPayment
                    UserPaymentController.Instance.DeletePayment(up, this.PortalId);

                    // The profile list is bound again so the deleted profile no longer appears.
                    this.ReloadPayment();
                }
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(exc.Message, this, exc, false);
                MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, exc.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
            }
        }
        #endregion
    }
}
