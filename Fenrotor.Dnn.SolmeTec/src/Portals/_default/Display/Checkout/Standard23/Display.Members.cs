/*
 * Drives a checkout page's payment step. Page_Init loads the controllers, the cart's order set,
 * the user and the session payments. Page_Load then uses these fields to fill the order-method,
 * payment-method, card-expiry and saved-profile lists, so Page_Init must run first. The click
 * hands off to ProcessOrder.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Security.Cryptography;
using DotNetNuke.Services.Localization;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard23
{
    public partial class Display
    {
        protected void Page_Init(object sender, EventArgs e)
        {
            salesOrderController = new SalesOrderController();
            rewardsPointController = new RewardsPointController();
            salesOrderSet = CartController.Instance.GetSalesOrderSetFromCart(PortalId);
            // The cart's user, or the signed-in UserInfo when the cart holds none.
            user = CartController.Instance.GetUserFromCart(PortalId) ?? UserInfo;
            salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalId);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The lists are filled only on the first request, and postbacks keep them from view
            // state, so filling them again would duplicate their items.
            if (IsPostBack) return;

            SalesOrderMethodsRadioButtonList.Items.Add(new ListItem(Global.SalesOrderMethods.SalesOrder, Global.SalesOrderMethods.SalesOrder));
            if (Configuration.SalesOrderMethodsPurchaseOrderActive)
                SalesOrderMethodsRadioButtonList.Items.Add(new ListItem(Global.SalesOrderMethods.PurchaseOrder, Global.SalesOrderMethods.PurchaseOrder));
            SalesOrderMethodsRadioButtonList.SelectedIndex = 0;

            // Distinct drops enum names that share one value, so each numeric value is listed
            // once.
            foreach (PaymentMethodType type in Enum.GetValues(typeof(PaymentMethodType)).Cast<PaymentMethodType>().Distinct())
            {
                if (type != PaymentMethodType.None && type != PaymentMethodType.GiftCard && type != PaymentMethodType.Voucher
                    && SalesPaymentController.Instance.IsPaymentMethodAvailable(type, salesOrderSet, salesPayments, user, Request.UserHostAddress, PortalId))
                    PaymentMethodRadioButtonList.Items.Add(new ListItem(Localization.GetString(type.ToString(), LocalResourceFile) ?? type.ToString(), ((int)type).ToString()));
            }
            if (PaymentMethodRadioButtonList.Items.Count > 0) PaymentMethodRadioButtonList.SelectedIndex = 0;

            for (int month = 1; month <= 12; month++) ExpirationMonthDropDownList.Items.Add(month.ToString("00"));
            // Fifteen years starting at the current UTC year: year Y gives Y through Y+14.
            for (int year = DateTime.UtcNow.Year; year < DateTime.UtcNow.Year + 15; year++) ExpirationYearDropDownList.Items.Add(year.ToString());

            if (user != null && user.UserID > 0)
            {
                // Only for signed-in users. Profiles without a profile number are skipped, and
                // each item's value is the decrypted profile number and payment number joined by
                // "|".
                foreach (UserPayment userPayment in new UserPaymentController().GetAllowedUserPaymentsByUser(user.UserID, PortalId).Where(up => !String.IsNullOrEmpty(up.ProfileNumber)))
                    PaymentProfileRadioButtonList.Items.Add(new ListItem(userPayment.PaymentHint,
                        SymmetricStringCrypt.Decrypt(userPayment.ProfileNumber, Configuration.DecryptedSecurityEncryptionKey) + "|" + SymmetricStringCrypt.Decrypt(userPayment.PaymentNumber, Configuration.DecryptedSecurityEncryptionKey)));
            }
        }

        protected void PlaceOrderButton_Click(object sender, EventArgs e)
        {
            ProcessOrder(false);
        }
    }
}
