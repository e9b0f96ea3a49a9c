/*
 * Handles the edit and delete actions for a shopper's saved payment profiles on the checkout
 * display. Both handlers read the selected profile from PaymentProfileRadioButtonList and split it
 * into a profile part and a number part. They encrypt both parts with the configured key and build
 * a UserPayment for the current user and portal, which goes to UserPaymentController. Editing may
 * return gateway form markup, which is sent to the browser as a startup script that re-posts
 * through UpdatePaymentLinkButton. Deleting reloads the payment list instead. Any exception is
 * logged and shown to the user as a red module message.
 */
using System;
using System.Web.UI;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Security.Cryptography;
using Fenrotor.Collections.Generic;
using Fenrotor.Drawing;
using Fenrotor.Globalization;
using Fenrotor.Shipping;
using Fenrotor.Web.UI.WebControls;
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard18
{
    public partial class Display : StorefrontPortalModuleBase
{
protected void EditPaymentLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The selected value holds two parts joined by '|', for example "P7|0042", which
                // gives profile "P7" and number "0042".
                string currentUserPaymentType =
                    PaymentProfileRadioButtonList.SelectedValue;

                if (!string.IsNullOrEmpty(currentUserPaymentType))
                {
                    string[] paymentMixArray = currentUserPaymentType.Split('|');

                    string paymentProfile = paymentMixArray[0];
                    // A value without '|' yields a one-element array, so this index throws and
                    // control passes to the catch block.
                    string paymentNumber = paymentMixArray[1];

                    UserPayment userPayment = new UserPayment();
                    userPayment.CreateDate = DateTime.UtcNow;
                    userPayment.UpdateDate = DateTime.UtcNow;
                    userPayment.UserID = user.UserID;
                    userPayment.PortalID = PortalId;
                    // An empty or non-numeric payment method selection makes Parse throw, which
                    // the catch block handles.
                    userPayment.PaymentMethod = Int32.Parse(PaymentMethodRadioButtonList.SelectedValue);
                    userPayment.ProfileNumber = SymmetricStringCrypt.Encrypt
                        (paymentProfile, Configuration.DecryptedSecurityEncryptionKey);
                    userPayment.PaymentNumber = SymmetricStringCrypt.Encrypt
                        (paymentNumber, Configuration.DecryptedSecurityEncryptionKey);

                    // The update call is where PaymentGatewayPaymentFormPost may be filled in; it
                    // is only read afterwards.
                    UserPaymentController.Instance.UpdatePayment(userPayment, PortalId);

                    if (!string.IsNullOrEmpty(userPayment.PaymentGatewayPaymentFormPost))
                    {
                        // The script sets __EVENTTARGET so the submitted form posts back as if
                        // UpdatePaymentLinkButton were clicked. The submit is deferred with
                        // setTimeout 0, so the gateway statements appended below run first.
                        string script =
                            "try { wpm_saveclosebilling(); } catch (err) { } " +
                            "document.forms[0].__EVENTTARGET.value = \"" +
                            UpdatePaymentLinkButton.UniqueID +
                            "\"; setTimeout('document.forms[0].submit()',0);";

                        // Comment and CDATA markers are removed so the gateway markup can be
                        // joined into the single script, because RegisterStartupScript adds its
                        // own script tags when its last argument is true.
                        string rePost = userPayment.PaymentGatewayPaymentFormPost.Replace("<!--","").Replace("//<![CDATA[","").Replace("//]]>", "");
                        script = script + ";" + rePost + ";";

                        // Registering against UpdatePanel1 lets the script run after a partial
                        // postback as well as a full page load.
                        ScriptManager.RegisterStartupScript(
                           UpdatePanel1,
                           UpdatePanel1.GetType(),
                            "ChangeCredentials",
                            script,
                            true);
                    }
                }
            }
            catch (Exception exc)
            {
                // Logs the failure without rethrowing; the next statement then shows exc.Message
                // inside the module.
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException
                    (exc.Message, this, exc, false);
                MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl
                    (null, exc.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
            }
        }
protected void DeletePaymentLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                string currentUserPaymentType =
                    PaymentProfileRadioButtonList.SelectedValue;

                if (!string.IsNullOrEmpty(currentUserPaymentType))
                {
                    string[] paymentMixArray = currentUserPaymentType.Split('|');

                    string paymentProfile = paymentMixArray[0];
                    string paymentNumber = paymentMixArray[1];

                    UserPayment userPayment = new UserPayment();
                    userPayment.CreateDate = DateTime.UtcNow;
                    userPayment.UpdateDate = DateTime.UtcNow;
                    userPayment.UserID = user.UserID;
                    userPayment.PortalID = PortalId;
                    userPayment.PaymentMethod = Int32.Parse(PaymentMethodRadioButtonList.SelectedValue);
                    userPayment.ProfileNumber = SymmetricStringCrypt.Encrypt
                        (paymentProfile, Configuration.DecryptedSecurityEncryptionKey);
                    userPayment.PaymentNumber = SymmetricStringCrypt.Encrypt
                        (paymentNumber, Configuration.DecryptedSecurityEncryptionKey);

                    UserPaymentController.Instance.DeletePayment(userPayment, PortalId);

                    // Reloads the saved payments so the deleted profile no longer appears in the
                    // list.
                    GetUserPayments();
                }
            }
            catch (Exception exc)
            {
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException
                    (exc.Message, this, exc, false);
                MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl
                    (null, exc.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
            }
        }
/// <summary>
/// Creates the order, rewards and list controllers once per control instance.
/// </summary>
public Display() : base()
{
salesOrderController = new SalesOrderController();
rewardsPointController = new RewardsPointController();
listController = new DotNetNuke.Common.Lists.ListController();
}
}
}
