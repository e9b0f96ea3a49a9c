/*
 * Code-behind for a checkout step that collects billing, shipping, payment and custom-form input
 * and then shows the order for review. Postback handlers re-run the calculate-and-bind sequence
 * (CalculateSalesOrder, BindPaymentMethods, BindRewardsPoints, CalculateSalesOrder,
 * BindOrderSummary) when the order method or payment method changes, and call
 * RefreshShippingMethods when address fields change. ReviewOrderLinkButton_Click is the step's
 * exit: after its checks pass it calls UpdateSalesOrder and then ShowReviewSection. The
 * controllers built in the constructor are held in fields for the rest of the class to use.
 */
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using System;
using System.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard17
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// A new set of controllers is built for each page instance, so none of them outlive a
        /// single request.
        /// </summary>
        public Display()
        {
            this.salesOrderController = new Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderController();
            this.rewardsPointController = new Fenrotor.Business.Fenrotor.SolmeTec.RewardsPointController();
            this.listController = new DotNetNuke.Common.Lists.ListController();
        }

        protected void ReviewOrderLinkButton_Click(object sender, System.EventArgs e)
        {
            // When page validation fails the click does nothing here, leaving the validators to
            // report the errors.
            if (Page.IsValid)
            {
                try
                {
                    // The VAT number is only checked when the setting is on, a number was entered
                    // and the billing country is in the European Union, so a blank number or a
                    // non-EU country passes.
                    if (Configuration.SalesOrderBusinessTaxNumberValidate && !string.IsNullOrEmpty(this.BusinessTaxNumberTextBox.Text) && Fenrotor.Globalization.Union.IsEuropeanUnion(this.BillingCountryDropDownList.SelectedValue) && !new Fenrotor.Business.Fenrotor.SolmeTec.TaxClassController().ValidateEuropeVATNumber(this.BusinessTaxNumberTextBox.Text))
                    {
                        MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_BusinessTaxNumberInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                        return;
                    }

                    // The check applies only while the shipping section is visible: an empty
                    // method list there stops the review step with an error.
                    if (this.ShippingSectionPanel.Visible && this.ShippingMethodDropDownList.Items.Count == 0)
                    {
                        MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_ShippingMethodsUndefined, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                        return;
                    }

                    // The order is updated before the review section is shown, so the review
                    // reflects the submitted values.
                    this.UpdateSalesOrder();
                    this.ShowReviewSection();
                    Fenrotor.Dnn.Util.ResetScrollPosition(this.Page);
                }
                catch (Exception ex)
                {
                    // Any failure is shown to the user as a red message and also passed to the DNN
                    // exception handler.
                    MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                    DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
                }
            }
        }

        private void ShowPurchaseOrderMode()
        {
            this.PurchaseOrderPanel.Visible = true;
            this.PaymentMethodsPanel.Visible = false;
        }

        private void ShowSalesMode()
        {
            // In sales mode the purchase-order panel follows the configuration setting instead of
            // always being shown.
            this.PurchaseOrderPanel.Visible = Configuration.CheckoutPurchaseOrderNumberShow;
            this.PaymentMethodsPanel.Visible = true;
        }

        protected void SalesOrderMethodsRadioButtonList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The selected value is compared with the integer value of the Sales member as text;
            // any other value switches to purchase-order mode.
            if (this.SalesOrderMethodsRadioButtonList.SelectedValue == ((int)Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderMethods.Sales).ToString())
            {
                this.ShowSalesMode();
            }

            else
            {
                this.ShowPurchaseOrderMode();
            }

            // The order is calculated before the payment-method and rewards-point lists are
            // rebound and again after, so BindOrderSummary runs after the second calculation.
            this.CalculateSalesOrder();
            this.BindPaymentMethods();
            this.BindRewardsPoints();
            this.CalculateSalesOrder();
            this.BindOrderSummary();
        }

        protected void PaymentMethodRadioButtonList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // SelectedValue is expected to hold the integer value of a PaymentMethod member; the
            // credit-card and Mollie panels are shown only for their own method.
            this.CreditCardPanel.Visible = int.Parse(this.PaymentMethodRadioButtonList.SelectedValue) == (int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethod.CreditCard;
            this.MolliePanel.Visible = int.Parse(this.PaymentMethodRadioButtonList.SelectedValue) == (int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethod.Mollie;

            this.CalculateSalesOrder();
            this.BindPaymentMethods();
            this.BindRewardsPoints();
            this.CalculateSalesOrder();
            this.BindOrderSummary();
        }

        protected void ShippingSubdivisionDropDownList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.RefreshShippingMethods();
        }

        protected void BillingPostalCodeTextBox_TextChanged(object sender, System.EventArgs e)
        {
            // A billing postal code change affects shipping only while the shipping address
            // mirrors billing; otherwise the shipping fields are left alone.
            if (SameAsBillingCheckBox.Checked)
            {
                this.CopyBillingAddressToShipping();
                this.RefreshShippingMethods();
            }
        }

        protected void ShippingPostalCodeTextBox_TextChanged(object sender, System.EventArgs e)
        {
            this.RefreshShippingMethods();
        }

        protected void DynamicFormListView_ItemCreated(object sender, System.Web.UI.WebControls.ListViewItemEventArgs e)
        {
            // Controls are moved only for data rows, and only when an HTML-type dynamic form was
            // built and holds a control tree.
            if (e.Item.ItemType == ListViewItemType.DataItem && this.dynamicFormCode != null && dynamicFormCode.Type == Fenrotor.Business.Fenrotor.SolmeTec.CodeType.Html && this.dynamicFormControl != null && this.dynamicFormControl.Controls.Count > 0)
            {
                var labelPlaceHolder = (System.Web.UI.WebControls.PlaceHolder)e.Item.FindControl(((int)Fenrotor.Business.Fenrotor.SolmeTec.PlaceHolders.Label).ToString());
                var validatorPlaceHolder = (System.Web.UI.WebControls.PlaceHolder)e.Item.FindControl(((int)Fenrotor.Business.Fenrotor.SolmeTec.PlaceHolders.Validator).ToString());
                var controlPlaceHolder = (System.Web.UI.WebControls.PlaceHolder)e.Item.FindControl(((int)Fenrotor.Business.Fenrotor.SolmeTec.PlaceHolders.Control).ToString());
                var labelControls = new System.Collections.Generic.List<System.Web.UI.Control>();
                var validatorControls = new System.Collections.Generic.List<System.Web.UI.Control>();
                var controlControls = new System.Collections.Generic.List<System.Web.UI.Control>();

                // The list item index selects the matching table row, so item 3 takes the controls
                // of row 3: its first cell supplies labels and validators.
                foreach (System.Web.UI.Control labelControl in ((System.Web.UI.HtmlControls.HtmlTable)this.dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[0].Controls)
                {
                    // Labels match by exact type, so subclasses of Label are not moved, while
                    // validators match any BaseValidator subclass; other controls in the cell stay
                    // where they are.
                    if (labelControl.GetType() == typeof(System.Web.UI.WebControls.Label))
                    {
                        labelControls.Add(labelControl);
                    }

                    else if (labelControl is System.Web.UI.WebControls.BaseValidator)
                    {
                        validatorControls.Add(labelControl);
                    }
                }

                foreach (System.Web.UI.Control valueControl in ((System.Web.UI.HtmlControls.HtmlTable)this.dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[1].Controls)
                {
                    controlControls.Add(valueControl);
                }

                // The controls were first copied into lists because adding a control to a
                // placeholder removes it from its old parent, which would change the cell
                // collection during the loops above.
                foreach (System.Web.UI.Control labelControl in labelControls)
                {
                    labelPlaceHolder.Controls.Add(labelControl);
                }

                foreach (System.Web.UI.Control validatorControl in validatorControls)
                {
                    validatorPlaceHolder.Controls.Add(validatorControl);
                }

                foreach (System.Web.UI.Control valueControl in controlControls)
                {
                    controlPlaceHolder.Controls.Add(valueControl);
                }
            }
        }
    }
}
