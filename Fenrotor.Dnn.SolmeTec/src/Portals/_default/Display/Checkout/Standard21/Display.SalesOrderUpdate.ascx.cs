/*
 * Prepares and maintains the checkout's sales order set as one part of the checkout display
 * module. PrepareSalesOrderSet stamps the set with user, portal, status, addresses, handling
 * methods, dynamic form answers and exchange rate. BindShippingMethods estimates rates per seller
 * order, binds them to radio lists and persists the chosen order. The remove-coupon, remove-points
 * and remove-voucher handlers edit the shared salesOrderSet or the session-backed salesPayments
 * list, then rebind and recalculate in a fixed order. SaveUserAddress adds a billing address to
 * the user's address book only when no matching entry exists. ValidateAddresses checks billing and
 * shipping addresses against a per-country validation method.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Web.Client.ClientResourceManagement;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn.SolmeTec;
using Fenrotor.Drawing;
using Fenrotor.Globalization.Validation;
using Fenrotor.IO;
using Fenrotor.Math.Units;
using Fenrotor.Net;
using Fenrotor.Security.Cryptography;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard21
{
    /// <summary>
    /// 结账显示模块。
    /// </summary> 
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Fills the shared salesOrderSet before it is saved. The order of steps matters: addresses
        /// are copied in before the totals are calculated, so the calculation sees the current
        /// addresses.
        /// </summary>
        private void PrepareSalesOrderSet()
        {
            // Anonymous checkouts (no user, or a non-positive UserID) leave whatever UserID the
            // set already had.
            if (user != null && user.UserID > 0)
            {
                salesOrderSet.UserID = user.UserID;
            }

            salesOrderSet.PortalID = this.PortalId;
            // The status is a fixed code written on every preparation, whatever value the set had
            // before.
            salesOrderSet.Status = 7;

            UpdateSalesOrderAddresses();

            CalculateSalesOrderSet();

            HandlingMethodController handlingMethodController = new HandlingMethodController();
            HandlingMethod handlingMethod;
            foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
            {
                handlingMethod = handlingMethodController.GetActiveHandlingMethodBySeller(this.PortalId, salesOrder.SellerID);

                // Each seller order gets that seller's active handling method, or null when the
                // seller has none, so no order keeps a stale handling method id.
                salesOrder.HandlingMethodID = handlingMethod != null ? handlingMethod.HandlingMethodID : (int?)null;
            }
            // track the dynamic form items
            //

            #region Dynamic Forms (Collect)

            var form = new XElement(XName.Get("DynamicForm", "www.storefront.example"));
            {
                // For portal 5, uploads go to the module folder's physical path followed by
                // "/Uploads/Portals/5/Docs/".
                string fileUploadFolder = Request.MapPath(Global.FilePaths.ModuleFolder) + "/Uploads/Portals/" + this.PortalId + "/Docs/";

                // Answers from the list view and the placeholder are both collected into the same
                // form element, so one XML result holds every dynamic field on the page.
                Fenrotor.Web.UI.DynamicControls.DynamicForm.CollectDynamicFormResult(DynamicFormListView, form, true, fileUploadFolder);
                Fenrotor.Web.UI.DynamicControls.DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, form, true, fileUploadFolder);
                salesOrderSet.DynamicFormResult = form;

                #endregion
            }

            // the exchange rate used
            //
            var culture = new CurrencyController().GetCachedCurrency(salesOrderSet.CultureCode, this.PortalId);
            // When no cached currency matches the set's culture code, the rate falls back to 1.00,
            // which means no conversion.
            salesOrderSet.ExchangeRate = culture == null ? 1.00m : culture.ExchangeRate;

            // These amounts are reset to zero after CalculateSalesOrderSet has run, so whatever
            // they held before, including anything that call set, is replaced at the end of
            // preparation.
            salesOrderSet.PreferredUserPaymentID = null;
            salesOrderSet.HandlingAmount = 0.00m;
            salesOrderSet.ShippingAmount = 0.00m;
            salesOrderSet.TaxAmount1 = 0.00m;
            salesOrderSet.TaxAmount2 = 0.00m;
            salesOrderSet.TaxAmount3 = 0.00m;
            salesOrderSet.TaxAmount4 = 0.00m;
            salesOrderSet.TaxAmount5 = 0.00m;
            salesOrderSet.ShippingDiscountAmount = 0.00m;
            salesOrderSet.HandlingDiscountAmount = 0.00m;
            salesOrderSet.TaxDiscountAmount = 0.00m;
        }

        /// <summary>
        /// Rebuilds the shipping choices for every seller order that needs shipping, restores each
        /// order's earlier choice in the radio lists and saves the recalculated set.
        /// </summary>
        private void BindShippingMethods()
        {
            // Addresses are refreshed first because the availability and rate estimates below
            // depend on the order's shipping address.
            UpdateSalesOrderAddresses();
            var shippingMethodController = new ShippingMethodController();
            TaxClassController taxClassController = new TaxClassController();
            foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
            {
                // Orders that do not need shipping keep their AvailableShippingMethods untouched
                // and are left out of the repeater.
                if (salesOrder.RequireShipping)
                {
                    //estimate the methods available
                    //
                    salesOrder.AvailableShippingMethods.Clear();
                    // Availability depends on the order, the signed-in user, the client IP address
                    // and the portal. Rates are then estimated with an empty payment list.
                    var available = shippingMethodController.GetActiveShippingMethodsByAvailability(salesOrder, base.UserInfo, Request.UserHostAddress, base.PortalId);
                    shippingMethodController.EstimateShippingRates(available, salesOrder, new List<SalesPayment>(), base.UserInfo, Request.UserHostAddress, base.PortalId);
                    foreach (ShippingMethod shippingMethod in available)
                    {
                        // Methods whose rate could not be estimated are dropped, so a seller can
                        // end up with an empty list.
                        if (shippingMethod.EstimatedRate.HasValue)
                        {
                            // Shipping tax is estimated only when the general price display mode
                            // equals 2.
                            if (Configuration.GeneralPriceDisplayMode == 2)
                            {
                                taxClassController.EstimateShippingTax(shippingMethod, salesOrder, base.PortalId, base.UserInfo);
                            }
                            salesOrder.AvailableShippingMethods.Add(shippingMethod);
                        }
                    }
                }
            }
            // One repeater item per shipping seller order carries its methods and only the address
            // instructions whose Value is not null.
            ShippingMethodRepeater.DataSource = salesOrderSet.SalesOrders.Where(x => x.RequireShipping).Select(x => new { InternalSellerName = x.SellerName, x.SellerID, x.SalesOrderID, Methods = x.AvailableShippingMethods, AddressInstructions = x.ShippingAddressInstructions.Where(a=> a.Value != null) });
            ShippingMethodRepeater.DataBind();
            ShippingMethodSelectionPanel.Visible = true;

            List<RadioButtonList> rows = new List<RadioButtonList>();
            // All radio lists inside the repeater are gathered in one flat list, so each order's
            // stored choice is searched for in every list.
            Fenrotor.Web.UI.WebControls.Util.FindControlsRecursiveByMatchingType(rows, ShippingMethodRepeater);
            foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
            {
                if (salesOrder.RequireShipping)
                {
                    if (salesOrder.ShippingMethodID.HasValue)
                    {
                        foreach (RadioButtonList row in rows)
                        {
                            // Item values use the form "SalesOrderID|ShippingMethodID". Order 15
                            // with method 3 selects the item "15|3" wherever that value is found.
                            if (row.Items.FindByValue(salesOrder.SalesOrderID + "|" + salesOrder.ShippingMethodID) != null)
                            {
                                row.SelectedValue = salesOrder.SalesOrderID + "|" + salesOrder.ShippingMethodID;
                            }
                        }
                    }
                }
            }
            // Any list still without a selection, for example when the stored method is no longer
            // offered, falls back to its first method. Empty lists stay unselected.
            foreach (RadioButtonList row in rows)
            {
                if (row.Items.Count > 0 && row.SelectedIndex < 0)
                {
                    row.SelectedIndex = 0;
                }
            }

            //
            // save to the db
            //
            CalculateSalesOrderSet();
            // Only salesOrderSet.SalesOrder is written here, after the recalculation.
            salesOrderController.Update(salesOrderSet.SalesOrder);
        }

        /// <summary>
        /// Lists the reward-point payments, those with SalesPointID 1 in the session payment list,
        /// as rows of points and formatted amount.
        /// </summary>
        private void BindRewardsPoints()
        {
            DataTable rewardsPointsDataTable = new DataTable();
            rewardsPointsDataTable.Columns.Add("Points");
            rewardsPointsDataTable.Columns.Add("Amount");
            // With no such payments the table is empty and the data list binds no rows.
            foreach (SalesPayment payment in salesPayments.Where(content => content.SalesPointID == 1))
            {
                DataRow rewardsPointRow = rewardsPointsDataTable.NewRow();
                // The points figure is derived from the payment amount through the rewards point
                // controller, not read from the payment.
                rewardsPointRow["Points"] = rewardsPointController.GetEquivalentPointsForRedeem(payment.Amount, base.PortalId);
                rewardsPointRow["Amount"] = CurrencyController.Instance.FormatCurrency(base.PortalId, payment.Amount);
                rewardsPointsDataTable.Rows.Add(rewardsPointRow);
            }
            RewardsPointDataList.DataSource = rewardsPointsDataTable;
            RewardsPointDataList.DataBind();
        }

        /// <summary>
        /// Lists the voucher payments, those with SalesPointID 2, with their readable code and the
        /// value they currently give.
        /// </summary>
        private void BindVouchers()
        {
            VoucherController voucherController = new VoucherController();
            DataTable voucherDataTable = new DataTable();
            voucherDataTable.Columns.Add("Code", typeof(string));
            voucherDataTable.Columns.Add("Amount", typeof(string));
            foreach (SalesPayment payment in salesPayments.Where(content => content.SalesPointID == 2))
            {
                DataRow voucherRow = voucherDataTable.NewRow();
                // VoucherCode is stored encrypted and is decrypted with the configured key for
                // display only.
                voucherRow["Code"] = Fenrotor.Security.Cryptography.StringCrypt.Decrypt(payment.VoucherCode, Configuration.DecryptedSecurityEncryptionKey);
                // The voucher is looked up by the still-encrypted code, the same form the payment
                // holds.
                Voucher voucher = voucherController.GetVoucherByEncryptedCode(payment.VoucherCode);
                // The promotion is recalculated for the current portal, user and client IP before
                // its amount is shown.
                voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);
                // A computed promotion amount takes precedence. When PromotionAmount is null the
                // voucher's plain Amount is shown.
                voucherRow["Amount"] = CurrencyController.Instance.FormatCurrency(base.PortalId, voucher.PromotionAmount ?? voucher.Amount);
                voucherDataTable.Rows.Add(voucherRow);
            }
            VoucherDataList.DataSource = voucherDataTable;
            VoucherDataList.DataBind();
        }

        #region Coupon

        /// <summary>
        /// 删除优惠券链接按钮点击事件。
        /// </summary>
        /// <param name="sender">触发者</param>
        /// <param name="e">发生的事件</param>
        protected void DeleteCouponLinkButton_Click(object sender, EventArgs e)
        {
            // The link's CommandArgument carries the coupon code to remove.
            var delBtn = (LinkButton)sender;

            // remove the coupon
            //
            salesOrderSet.DeleteCouponCode(delBtn.CommandArgument);
            // After removal, coupons are rebound and payments reapplied before totals are
            // recalculated. BindShippingMethods then recalculates and saves again, so shipping
            // estimates reflect the reduced order.
            BindCoupons();
            ApplySalesPayments();
            CalculateSalesOrderSet();
            BindShippingMethods();
            this.salesOrderController.Update(salesOrderSet.SalesOrder);
        }

        #endregion

        #region Reward

        /// <summary>
        /// 删除积分链接按钮点击事件。
        /// </summary>
        /// <param name="sender">触发者</param>
        /// <param name="e">发生的事件</param>
        protected void DeleteRewardsPointLinkButton_Click(object sender, EventArgs e)
        {
            // Removes the first reward-point payment not yet tied to a sales order. If there is
            // none, nothing is changed or rebound.
            var btn = (LinkButton)sender;
            var payment = salesPayments.Where(content => content.SalesPointID == 1 && content.SalesOrderID == null).FirstOrDefault();
            if (payment != null)
            {
                salesPayments.Remove(payment);
                BindRewardsPoints();
                // The edited list is written back to the session so that later requests no longer
                // see the removed payment.
                CartController.Instance.SetSalesPaymentSession(base.PortalId, salesPayments);
                ApplySalesPayments();
                // Payment methods and the summary are rebound after payments are reapplied,
                // because both depend on the remaining balance.
                BindPaymentMethods();
                BindOrderSummary();
                ApplySalesPayments();
                UpdateCheckoutView();
            }
        }
        #endregion

        #region Voucher
        /// <summary>
        /// 删除优惠券链接按钮点击事件。
        /// </summary>
        /// <param name="sender">触发者</param>
        /// <param name="e">发生的事件</param>
        protected void DeleteVoucherLinkButton_Click(object sender, EventArgs e)
        {
            var btn = (LinkButton)sender;
            // The CommandArgument is compared with the encrypted VoucherCode as stored, not with
            // the decrypted text BindVouchers shows.
            var payment = salesPayments.Where(content => content.SalesPointID == 2 && btn.CommandArgument == content.VoucherCode).FirstOrDefault();
            if (payment != null)
            {
                salesPayments.Remove(payment);
                BindVouchers();
                // As with reward points, the session copy must be updated or the voucher would
                // reappear on the next postback.
                CartController.Instance.SetSalesPaymentSession(base.PortalId, salesPayments);
                ApplySalesPayments();
                BindPaymentMethods();
                BindOrderSummary();
                ApplySalesPayments();
                UpdateCheckoutView();
            }
        }
        #endregion

        #region Reverse

        /// <summary>
        /// 保存用户地址（已有相同地址时不插入）
        /// </summary>
        /// <param name="userAddressID"></param>
        /// <param name="BillingFirstNameTextBox"></param>
        /// <param name="BillingLastNameTextBox"></param>
        /// <param name="BillingCompanyTextBox"></param>
        /// <param name="BillingStreetTextBox"></param>
        /// <param name="BillingCityTextBox"></param>
        /// <param name="BillingCountryDropDownList"></param>
        /// <param name="BillingSubdivisionDropDownList"></param>
        /// <param name="BillingPostalCodeTextBox"></param>
        /// <param name="BillingPhoneTextBox"></param>
        /// <param name="BillingEmailTextBox"></param>
        private void SaveUserAddress(int userAddressID, string BillingFirstNameTextBox, string BillingLastNameTextBox, string BillingCompanyTextBox, string BillingStreetTextBox, string BillingCityTextBox, string BillingCountryDropDownList, string BillingSubdivisionDropDownList, string BillingPostalCodeTextBox, string BillingPhoneTextBox, string BillingEmailTextBox)
        {
            // 取出该用户所有地址

            UserAddressController userAddressController = new UserAddressController();
            // The user must be signed in, because this.user.UserID is read without a null check.
            var userAddresses = userAddressController.GetUserAddressesByUser(this.user.UserID).ToList();

            // 如果有相同的地址，不需要插入

            bool hasAddress = false;
            foreach (UserAddress userAddress in userAddresses)
            {
                // Fields are compared case-insensitively with null treated as empty. Only
                // CountryCode is compared without that null handling.
                if (!string.Equals(userAddress.City ?? "", BillingCityTextBox ?? "", StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.Equals(userAddress.Company ?? "", BillingCompanyTextBox ?? "", StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.Equals(userAddress.CountryCode, BillingCountryDropDownList, StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.Equals(userAddress.Email ?? "", BillingEmailTextBox ?? "", StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.Equals(userAddress.FirstName ?? "", BillingFirstNameTextBox ?? "", StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.Equals(userAddress.LastName ?? "", BillingLastNameTextBox ?? "", StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.Equals(userAddress.Phone ?? "", BillingPhoneTextBox ?? "", StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.Equals(userAddress.PostalCode ?? "", BillingPostalCodeTextBox ?? "", StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.Equals(userAddress.Street ?? "", BillingStreetTextBox ?? "", StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.Equals(userAddress.SubdivisionCode ?? "", BillingSubdivisionDropDownList ?? "", StringComparison.OrdinalIgnoreCase)) continue;
                // Any one stored address matching on all ten fields counts as a duplicate and
                // stops the search.
                hasAddress = true;
                break;
            }

            // The postal code is stored trimmed and upper-cased, but it is compared above as
            // entered. "ab1 2cd " and "AB1 2CD" still match because the comparison ignores case,
            // but differing spaces do not match.
            if (!hasAddress)
            {
                var userAddress = new UserAddress();
                userAddress.CreateDate = DateTime.UtcNow;
                userAddress.UserID = user.UserID;
                userAddress.PortalID = base.PortalId;
                // The first address a user saves becomes both primary billing and primary
                // shipping. Later ones are neither.
                userAddress.PrimaryBilling = userAddresses.Count == 0 ? true : false;
                userAddress.PrimaryShipping = userAddresses.Count == 0 ? true : false;
                userAddress.FirstName = BillingFirstNameTextBox;
                userAddress.LastName = BillingLastNameTextBox;
                userAddress.Company = BillingCompanyTextBox;
                userAddress.Street = BillingStreetTextBox;
                userAddress.City = BillingCityTextBox;
                userAddress.CountryCode = BillingCountryDropDownList;
                // An empty subdivision selection is stored as null rather than as an empty string.
                userAddress.SubdivisionCode = BillingSubdivisionDropDownList == "" ? null : BillingSubdivisionDropDownList;
                userAddress.PostalCode = BillingPostalCodeTextBox.Trim().ToUpper();
                userAddress.Phone = BillingPhoneTextBox;
                userAddress.Email = BillingEmailTextBox;
                userAddress.UpdateDate = System.DateTime.UtcNow;
                userAddressController.Insert(userAddress);
            }
        }

        #endregion

        /// <summary>
        /// 验证控件是否有效，填充验证地址控件。
        /// </summary>
        /// <returns>是否有效</returns>
        private bool ValidateAddresses()
        {
            #region Validation Settings (Billing Address)

            // Validates billing and then shipping addresses, each only when a validation method
            // exists for the selected country. It returns false only in checkout page view mode 1
            // with at least one warning, and it can throw when a method's severity is 3.
            var addressValidationMethodController = new AddressValidationMethodController();

            // Warnings from both sections are collected here and shown together at the end.
            List<string> warning = new List<string>();

            // The method is chosen by the billing country selection. With no method for that
            // country the billing address is not checked at all.
            AddressValidationMethod validationMethod = addressValidationMethodController.GetSingleByCountry(base.PortalId, BillingCountryDropDownList.SelectedValue);
            if (validationMethod != null)
            {
                var request = new ValidationRequest();
                request.Address.City = BillingCityTextBox.Text;
                request.Address.CountryCode = BillingCountryDropDownList.SelectedValue;
                request.Address.PostalCode = BillingPostalCodeTextBox.Text;
                request.Address.Street = BillingStreetTextBox.Text;
                request.Address.SubdivisionCode = BillingSubdivisionDropDownList.SelectedValue;

                // same address are not revalidated
                //
                var stored = (ValidationRequest)ViewState[VIEW_STATE_PREVIOUS_VALIDATION_REQUEST_BILLING];
                // A request equal to the one kept in ViewState is skipped, so an address already
                // warned about is not sent to the validator again.
                if (stored == null || request.CompareTo(stored) != 0)
                {
                    // validate request
                    //
                    ValidationResponse response = addressValidationMethodController.Validate(validationMethod, request, base.PortalId);
                    // On approval, the first suggested address replaces city, postal code, street
                    // and subdivision in the form. If nothing is suggested, the entered address is
                    // kept.
                    if (response.Approved)
                    {
                        // replace with first option if exists
                        //
                        if (response.Addresses.Count > 0)
                        {
                            BillingCityTextBox.Text = response.Addresses[0].City;
                            BillingPostalCodeTextBox.Text = response.Addresses[0].PostalCode;
                            BillingStreetTextBox.Text = response.Addresses[0].Street;
                            BillingSubdivisionDropDownList.SelectedValue = response.Addresses[0].SubdivisionCode;
                        }
                    }
                    else
                    {
                        // Each suggested alternative is HTML-encoded and followed by a line break,
                        // so the message can show the alternatives as a list without injecting
                        // markup.
                        string alternatives = "";
                        foreach (Address address in response.Addresses)
                        {
                            alternatives += System.Web.HttpUtility.HtmlEncode(address.AddressSingleLine) + "<br />";
                        }
                        string addressLine = System.Web.HttpUtility.HtmlEncode(request.Address.AddressSingleLine);

                        // At severity 3 a rejected address throws with the formatted message
                        // (address, validator message, alternatives), and the shipping address is
                        // not validated.
                        if (validationMethod.ValidationSeverity == 3)
                        {
                            throw new Exception(string.Format(Localization.GetString(Global.LocalizedStrings.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile), addressLine, response.Message, alternatives));
                        }
                        // At severity 2 the same message becomes a warning and validation
                        // continues.
                        if (validationMethod.ValidationSeverity == 2)
                        {
                            warning.Add(string.Format(Localization.GetString(Global.LocalizedStrings.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile), addressLine, response.Message, alternatives));
                        }
                    }
                }

                // The request is remembered only at severity 2. After a warning, resubmitting the
                // same address passes without a new call, while other severities validate on every
                // call.
                if (validationMethod.ValidationSeverity == 2)
                {
                    ViewState[VIEW_STATE_PREVIOUS_VALIDATION_REQUEST_BILLING] = request;
                }
            }

            #endregion

            #region Validation Settings (Shipping Address)

            // The shipping section repeats the billing logic against the shipping controls and its
            // own ViewState key.
            validationMethod = addressValidationMethodController.GetSingleByCountry(base.PortalId, ShippingCountryDropDownList.SelectedValue);
            if (validationMethod != null)
            {
                var request = new ValidationRequest();
                request.Address.City = ShippingCityTextBox.Text;
                request.Address.CountryCode = ShippingCountryDropDownList.SelectedValue;
                request.Address.PostalCode = ShippingPostalCodeTextBox.Text;
                request.Address.Street = ShippingStreetTextBox.Text;
                request.Address.SubdivisionCode = ShippingSubdivisionDropDownList.SelectedValue;

                // same address are not revalidated
                //
                var stored = (ValidationRequest)ViewState[VIEW_STATE_PREVIOUS_VALIDATION_REQUEST_SHIPPING];
                // The shipping request is compared only with the previous shipping request, so
                // billing and shipping skip revalidation independently.
                if (stored == null || request.CompareTo(stored) != 0)
                {
                    // validate request
                    //
                    ValidationResponse response = addressValidationMethodController.Validate(validationMethod, request, base.PortalId);
                    if (response.Approved)
                    {
                        // replace with first option if exists
                        //
                        if (response.Addresses.Count > 0)
                        {
                            ShippingCityTextBox.Text = response.Addresses[0].City;
                            ShippingPostalCodeTextBox.Text = response.Addresses[0].PostalCode;
                            ShippingStreetTextBox.Text = response.Addresses[0].Street;
                            ShippingSubdivisionDropDownList.SelectedValue = response.Addresses[0].SubdivisionCode;
                        }
                    }
                    else
                    {
                        string alternatives = "";
                        foreach (Address address in response.Addresses)
                        {
                            alternatives += System.Web.HttpUtility.HtmlEncode(address.AddressSingleLine) + "<br />";
                        }
                        string addressLine = System.Web.HttpUtility.HtmlEncode(request.Address.AddressSingleLine);

                        if (validationMethod.ValidationSeverity == 3)
                        {
                            throw new Exception(string.Format(Localization.GetString(Global.LocalizedStrings.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile), addressLine, response.Message, alternatives));
                        }
                        if (validationMethod.ValidationSeverity == 2)
                        {
                            warning.Add(string.Format(Localization.GetString(Global.LocalizedStrings.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile), addressLine, response.Message, alternatives));
                        }
                    }
                }
                // As with billing, only severity 2 stores the request for later comparison.
                if (validationMethod.ValidationSeverity == 2)
                {
                    ViewState[VIEW_STATE_PREVIOUS_VALIDATION_REQUEST_SHIPPING] = request;
                }
            }
            #endregion

            // Identical warnings, for example the same address used for billing and shipping, are
            // shown once each as yellow module messages.
            foreach (string warningMessage in warning.Distinct())
            {
                MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, warningMessage, ModuleMessage.ModuleMessageType.YellowWarning));
            }

            // In any other view mode the warnings are shown but the method still returns true.
            if (Configuration.CheckoutPageViewMode == 1 && warning.Count > 0)
            {
                return false;
            }
            return true;
        }
    }
}
