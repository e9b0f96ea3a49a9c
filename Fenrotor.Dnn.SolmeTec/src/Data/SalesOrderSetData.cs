/*
 * Carries the values of one request against a sales order identified by SalesOrderGUID: the user,
 * an operation name, payment options and URLs, notes, a tax number, and full billing and shipping
 * contact details. It has no logic, so its strings stay null, SaveUserPayment stays false and
 * SalesOrderGUID stays Guid.Empty until a caller sets them.
 */
using System;

namespace Fenrotor.Dnn.SolmeTec.Data
{
    public class SalesOrderSetData
    {
        public Guid SalesOrderGUID
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so a request can leave the user out entirely instead of passing some
        /// placeholder ID.
        /// </summary>
        public int? UserID
        {
            get;
            set;
        }

        /// <summary>
        /// A free string; the values it may take are decided by the code that reads it, not by this
        /// class.
        /// </summary>
        public string Operation
        {
            get;
            set;
        }

        public bool SaveUserPayment
        {
            get;
            set;
        }

        public string PaymentReturnAction
        {
            get;
            set;
        }

        public string ConfirmationUrl
        {
            get;
            set;
        }

        /// <summary>
        /// The three PaymentGateway fields are plain strings with no link between them; nothing
        /// here requires one to be set when another is.
        /// </summary>
        public string PaymentGatewayPaymentFormPost
        {
            get;
            set;
        }

        public string PaymentGatewayPaymentFormTarget
        {
            get;
            set;
        }

        public string PaymentGatewayPaymentRedirectUrl
        {
            get;
            set;
        }

        public string AdminNotes
        {
            get;
            set;
        }

        public string BusinessTaxNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Billing and shipping hold the same twelve parts in the same order, from FirstName to
        /// Phone; a part added to one set is absent from the other unless both are changed.
        /// </summary>
        public string BillingFirstName
        {
            get;
            set;
        }

        public string BillingLastName
        {
            get;
            set;
        }

        public string BillingCompany
        {
            get;
            set;
        }

        public string BillingStreet
        {
            get;
            set;
        }

        public string BillingUnit
        {
            get;
            set;
        }

        public string BillingDistrict
        {
            get;
            set;
        }

        public string BillingCity
        {
            get;
            set;
        }

        public string BillingSubdivisionCode
        {
            get;
            set;
        }

        public string BillingPostalCode
        {
            get;
            set;
        }

        public string BillingCountryCode
        {
            get;
            set;
        }

        public string BillingEmail
        {
            get;
            set;
        }

        public string BillingPhone
        {
            get;
            set;
        }

        public string ShippingFirstName
        {
            get;
            set;
        }

        public string ShippingLastName
        {
            get;
            set;
        }

        public string ShippingCompany
        {
            get;
            set;
        }

        public string ShippingStreet
        {
            get;
            set;
        }

        public string ShippingUnit
        {
            get;
            set;
        }

        public string ShippingDistrict
        {
            get;
            set;
        }

        public string ShippingCity
        {
            get;
            set;
        }

        public string ShippingSubdivisionCode
        {
            get;
            set;
        }

        public string ShippingPostalCode
        {
            get;
            set;
        }

        public string ShippingCountryCode
        {
            get;
            set;
        }

        public string ShippingEmail
        {
            get;
            set;
        }

        public string ShippingPhone
        {
            get;
            set;
        }
    }
}
