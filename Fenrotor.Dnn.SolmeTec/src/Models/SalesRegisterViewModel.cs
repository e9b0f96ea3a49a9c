/*
 * Gathers what the sales register view needs: portal, module security, display and primary
 * currencies, categories, and a default customer with default billing and shipping address fields
 * and a business tax number. It also holds recent order sets, the active order set and its GUID,
 * and the payment methods on offer with a primary one. It has no map method, so callers fill it.
 * Only the three lists are created in the constructor; every other reference, including the
 * address strings, starts null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class SalesRegisterViewModel
    {
        public SalesRegisterViewModel()
        {
            // These three lists start empty, so views can enumerate them even when nothing is
            // found.
            AvailablePaymentMethods = new List<PaymentMethodModel>();
            Categories = new List<CategoryModel>();
            RecentOrders = new List<SalesOrderSetModel>();
        }

        public int PortalID { get; set; }
        public ModuleSecurityModel ModuleSecurity { get; set; }
        public CurrencyModel Currency { get; set; }
        public CurrencyModel PrimaryCurrency { get; set; }
        public List<CategoryModel> Categories { get; set; }
        public UserModel DefaultCustomer { get; set; }
        public string DefaultBillingCity { get; set; }
        public string DefaultBillingCompany { get; set; }
        public string DefaultBillingCountryCode { get; set; }
        public string DefaultBillingDistrict { get; set; }
        public string DefaultBillingEmail { get; set; }
        public string DefaultBillingFirstName { get; set; }
        public string DefaultBillingLastName { get; set; }
        public string DefaultBillingPhone { get; set; }
        public string DefaultBillingPostalCode { get; set; }
        public string DefaultBillingStreet { get; set; }
        public string DefaultBillingSubdivisionCode { get; set; }
        public string DefaultBillingUnit { get; set; }
        public string DefaultShippingCity { get; set; }
        public string DefaultShippingCompany { get; set; }
        public string DefaultShippingCountryCode { get; set; }
        public string DefaultShippingDistrict { get; set; }
        public string DefaultShippingEmail { get; set; }
        public string DefaultShippingFirstName { get; set; }
        public string DefaultShippingLastName { get; set; }
        public string DefaultShippingPhone { get; set; }
        public string DefaultShippingPostalCode { get; set; }
        public string DefaultShippingStreet { get; set; }
        public string DefaultShippingSubdivisionCode { get; set; }
        public string DefaultShippingUnit { get; set; }
        public string DefaultBusinessTaxNumber { get; set; }
        public List<SalesOrderSetModel> RecentOrders { get; set; }
        public SalesOrderSetModel SalesOrderSet { get; set; }
        /// <summary>
        /// Nullable, so it stays null until a caller sets it; it is held apart from SalesOrderSet,
        /// which carries its own SalesOrderGUID.
        /// </summary>
        public Guid? SalesOrderGUID { get; set; }
        public List<PaymentMethodModel> AvailablePaymentMethods { get; set; }
        /// <summary>
        /// Nullable, so having no primary method is a state distinct from every PaymentMethodType
        /// value.
        /// </summary>
        public PaymentMethodType? PrimaryPaymentMethod { get; set; }
    }
}
