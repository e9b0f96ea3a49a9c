/*
 * Controllers for order-side records, each built on ControllerBase with its own entity type. Risk
 * methods score orders for fraud, address validation methods pick the service for a country,
 * currencies convert and format amounts, and recurring orders, returns and registers are looked up
 * per portal. Fraud and address checks first read the portal's cached configuration and return
 * null when the feature is off. Otherwise they build a processor from the stored ProcessorType and
 * ProcessorSettings through ProcessorFactory. Currency reads go through a per-portal DNN cache
 * that RemoveCache clears, and UpdateExchangeRates clears it after writing new rates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Localization;
using Fenrotor.Data.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Fraud screening of orders by the risk method Configuration.RiskMethodsFraudRiskGateway names.
    /// </summary>
    public class RiskMethodController : ControllerBase<RiskMethod, DataContextManager>
    {
        public RiskMethodController() : base() { }

        public RiskMethodController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        /// <summary>
        /// Returns null in three cases: risk checks are off, fraud screening is off, or the portal
        /// has no active risk method whose RiskGateway equals the configured one. With several
        /// matches, the first one returned is used.
        /// </summary>
        private global::Fenrotor.Risk.Fraud.Processor GetProcessor(int portalID)
        {
            var configuration = new ConfigurationController().GetCachedConfigurationByPortal(portalID);
            if (!configuration.RiskActive || !configuration.RiskMethodsFraudActive)
                return null;
            var riskMethod = GetAll().Where(rm => rm.PortalID == portalID && rm.Active && rm.RiskGateway == configuration.RiskMethodsFraudRiskGateway).FirstOrDefault();
            return riskMethod != null ? ProcessorFactory.Create<global::Fenrotor.Risk.Fraud.Processor>(riskMethod.ProcessorType, riskMethod.ProcessorSettings) : null;
        }

        private static global::Fenrotor.Risk.Fraud.FraudScoreRequest Fill(SalesOrder salesOrder, List<SalesPayment> salesPayments)
        {
            var r = new global::Fenrotor.Risk.Fraud.FraudScoreRequest();
            r.Amount = salesOrder.TotalAmount;
            r.BillingCompany = salesOrder.BillingCompany; r.BillingFirstName = salesOrder.BillingFirstName; r.BillingLastName = salesOrder.BillingLastName;
            r.BillingStreet = salesOrder.BillingStreet; r.BillingUnit = salesOrder.BillingUnit; r.BillingCity = salesOrder.BillingCity;
            r.BillingSubdivisionCode = salesOrder.BillingSubdivisionCode; r.BillingPostalCode = salesOrder.BillingPostalCode; r.BillingCountryCode = salesOrder.BillingCountryCode;
            r.BillingEmail = salesOrder.BillingEmail; r.BillingPhone = salesOrder.BillingPhone;
            r.ShippingCompany = salesOrder.ShippingCompany; r.ShippingFirstName = salesOrder.ShippingFirstName; r.ShippingLastName = salesOrder.ShippingLastName;
            r.ShippingStreet = salesOrder.ShippingStreet; r.ShippingUnit = salesOrder.ShippingUnit; r.ShippingCity = salesOrder.ShippingCity;
            r.ShippingSubdivisionCode = salesOrder.ShippingSubdivisionCode; r.ShippingPostalCode = salesOrder.ShippingPostalCode; r.ShippingCountryCode = salesOrder.ShippingCountryCode;
            r.ShippingEmail = salesOrder.ShippingEmail; r.ShippingPhone = salesOrder.ShippingPhone;
            // Falls back to the numeric key as text when the order has no number yet, e.g. a null
            // SalesOrderNumber with SalesOrderID 1042 sends "1042".
            r.OrderID = salesOrder.SalesOrderNumber ?? salesOrder.SalesOrderID.ToString();
            r.OrderGuID = salesOrder.SalesOrderGUID;
            // Orders without a UserID are sent with no customer ID.
            r.CustomerID = salesOrder.UserID.HasValue ? salesOrder.UserID.Value.ToString() : null;
            r.CustomerIPAddress = salesOrder.UserHostAddress;
            r.CurrencyCultureCode = salesOrder.CurrencyCultureCode;
            r.UICultureCode = salesOrder.CultureCode;
            r.PurchaseOrderNumber = salesOrder.PurchaseOrderNumber;
            // HttpContext.Current is null outside a web request, so a request filled from
            // background work carries no source context.
            r.SourceHttpContext = HttpContext.Current;
            // Only the primary order lines are sent, each with its product name run through
            // ContentLocale.GetValue for the order's culture and its line total as the amount.
            r.OrderDetails = salesOrder.PrimarySalesOrderDetails.Select(d => new global::Fenrotor.Risk.Fraud.OrderDetail(d.Quantity, d.SKU, global::Fenrotor.Data.Dnn.ContentLocale.GetValue(d.ProductName, salesOrder.CultureCode), d.TotalAmount, d.RequireShipping)).ToList();
            // A null payment list is treated as empty, so the request then carries an empty
            // Payments list rather than null.
            r.Payments = (salesPayments ?? new List<SalesPayment>()).Select(p => new global::Fenrotor.Risk.Fraud.Payment
            {
                Amount = p.Amount,
                PaymentMethod = ToFraudPaymentMethod((PaymentMethodType)p.PaymentMethod),
                CreditCardNumber = p.CreditCardNumber,
                AccountNumber = p.AccountNumber,
                InstitutionNumber = p.InstitutionNumber
            }).ToList();
            return r;
        }

        /// <summary>
        /// The completed order event carries the same fields as the score request.
        /// </summary>
        private static global::Fenrotor.Risk.Fraud.FraudOrderCompletedEventRequest ToOrderCompletedEvent(global::Fenrotor.Risk.Fraud.FraudScoreRequest scoreRequest)
        {
            var request = new global::Fenrotor.Risk.Fraud.FraudOrderCompletedEventRequest();
            // Copies by name: each public property of the score request is set on the event
            // request's property of the same name only when that property exists, is writable and
            // has exactly the same type. Anything else is left at its default, so a property
            // renamed or retyped on one side is no longer copied, and no error is raised.
            foreach (var property in typeof(global::Fenrotor.Risk.Fraud.FraudScoreRequest).GetProperties())
            {
                var target = typeof(global::Fenrotor.Risk.Fraud.FraudOrderCompletedEventRequest).GetProperty(property.Name);
                if (target != null && target.CanWrite && target.PropertyType == property.PropertyType)
                    target.SetValue(request, property.GetValue(scoreRequest, null), null);
            }
            return request;
        }

        private static global::Fenrotor.Risk.Fraud.PaymentMethodType ToFraudPaymentMethod(PaymentMethodType type)
        {
            global::Fenrotor.Risk.Fraud.PaymentMethodType result;
            // Maps by member name, not by number: a local member whose name the fraud enum also
            // has becomes that member, and any other becomes None.
            return Enum.TryParse(type.ToString(), out result) ? result : global::Fenrotor.Risk.Fraud.PaymentMethodType.None;
        }

        public decimal? GetFraudScore(SalesOrder salesOrder, List<SalesPayment> salesPayments, int portalID)
        {
            var processor = GetProcessor(portalID);
            if (processor == null)
                return null;
            var response = processor.GetFraudScore(Fill(salesOrder, salesPayments));
            // A response that is not approved gives null, the same as having no processor, so a
            // null result never means a score of zero.
            return response.Approved ? response.Score : null;
        }

        /// <summary>
        /// Scores only the set's SalesOrder, not the other orders in the set.
        /// </summary>
        public decimal? GetFraudScore(SalesOrderSet salesOrderSet, List<SalesPayment> salesPayments, int portalID)
        {
            return GetFraudScore(salesOrderSet.SalesOrder, salesPayments, portalID);
        }

        public void RegisterOrderCompletedEvent(SalesOrder salesOrder, List<SalesPayment> salesPayments, int portalID)
        {
            var processor = GetProcessor(portalID);
            // Processors whose SupportedMethods lack RegisterOrderCompletedEvent are skipped
            // without error, and with no processor nothing is sent.
            if (processor != null && processor.SupportedMethods.HasFlag(global::Fenrotor.Risk.Fraud.SupportedMethodFlag.RegisterOrderCompletedEvent))
                processor.RegisterOrderCompletedEvent(ToOrderCompletedEvent(Fill(salesOrder, salesPayments)));
        }

        public void RegisterOrderCompletedEvent(SalesOrderSet salesOrderSet, List<SalesPayment> salesPayments, int portalID)
        {
            RegisterOrderCompletedEvent(salesOrderSet.SalesOrder, salesPayments, portalID);
        }
    }

    /// <summary>
    /// Address validation by the service set up for a country.
    /// </summary>
    public class AddressValidationMethodController : ControllerBase<AddressValidationMethod, DataContextManager>
    {
        public AddressValidationMethodController() : base() { }

        public AddressValidationMethodController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        /// <summary>
        /// The active method for a country (one listing the country before one for all countries).
        /// </summary>
        public AddressValidationMethod GetSingleByCountry(int portalID, string countryCode)
        {
            var configuration = new ConfigurationController().GetCachedConfigurationByPortal(portalID);
            // With address validation off for the portal, no method is returned, whatever methods
            // exist.
            if (!configuration.AddressValidationActive)
                return null;
            // Loaded into a list first, so OrderCountries.Contains runs in memory over the
            // portal's active methods.
            var methods = GetAll().Where(m => m.PortalID == portalID && m.Active).ToList();
            // A method that lists the country wins over a catch-all one with blank CountryCodes,
            // and with neither the result is null. For example, with method A listing the country
            // and method B blank, A is chosen; for a country A does not list, B is chosen.
            return methods.FirstOrDefault(m => !String.IsNullOrWhiteSpace(m.CountryCodes) && OrderCountries.Contains(m.CountryCodes, countryCode))
                ?? methods.FirstOrDefault(m => String.IsNullOrWhiteSpace(m.CountryCodes));
        }

        public global::Fenrotor.Globalization.Validation.ValidationResponse Validate(AddressValidationMethod addressValidationMethod, global::Fenrotor.Globalization.Validation.ValidationRequest request, int portalID)
        {
            // A new processor is built on every call from the method's stored type and settings.
            var processor = ProcessorFactory.Create<global::Fenrotor.Globalization.Validation.Processor>(addressValidationMethod.ProcessorType, addressValidationMethod.ProcessorSettings);
            return processor.Validate(request);
        }
    }

    /// <summary>
    /// The currencies of a portal and the formatting of amounts in them.
    /// </summary>
    public class CurrencyController : ControllerBase<Currency, DataContextManager>
    {
        // The GeneralPriceDisplayMode value under which prices show with their tax (formatted
        // with both amounts), under the names a confirmation and a quick order display read it by.
        public static class PriceDisplayMode
        {
            public const int Mixed = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
        }

        public static class TaxPriceDisplayMode
        {
            public const int PriceAndTax = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
        }

        /// <summary>
        /// One shared instance, made once through the private constructor; the public constructors
        /// create independent controllers.
        /// </summary>
        private static readonly CurrencyController instance = new CurrencyController(false);

        public static CurrencyController Instance
        {
            get { return instance; }
        }

        public CurrencyController() : base() { }

        private CurrencyController(bool newDataContextInstance) : base(newDataContextInstance) { }

        public CurrencyController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        /// <summary>
        /// Returns the active currencies of one portal, kept in the DNN cache under a key ending in
        /// the portal ID. On a miss, the list is queried through a data context opened and disposed
        /// here rather than the controller's own, then cached. An empty list is cached too, so a
        /// portal without currencies is not queried again until RemoveCache. Every caller gets the
        /// same list instance.
        /// </summary>
        private List<Currency> GetCachedCurrencies(int portalID)
        {
            string key = "Fenrotor.Business.Fenrotor.SolmeTec.Currencies_" + portalID;
            // The as cast gives null both on a miss and when the key holds some other type, and
            // either case reloads the list.
            var currencies = DataCache.GetCache(key) as List<Currency>;
            if (currencies == null)
            {
                using (var dataContext = new DataContextManager().GetDataContext(false))
                    currencies = dataContext.GetTable<Currency>().Where(c => c.PortalID == portalID && c.Active).ToList();
                DataCache.SetCache(key, currencies);
            }
            return currencies;
        }

        /// <summary>
        /// Must follow any change to a portal's currencies, or reads keep returning the old list.
        /// </summary>
        public void RemoveCache(int portalID)
        {
            DataCache.RemoveCache("Fenrotor.Business.Fenrotor.SolmeTec.Currencies_" + portalID);
        }

        public Currency GetCachedCurrency(string cultureCode, int portalID)
        {
            // Culture codes match regardless of case, e.g. "en-us" finds "en-US"; no match gives
            // null.
            return GetCachedCurrencies(portalID).FirstOrDefault(c => String.Equals(c.CultureCode, cultureCode, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The currency of the culture; with <paramref name="primaryIfNotFound"/>, the primary
        /// currency when the culture has none.
        /// </summary>
        public Currency GetCachedCurrency(string cultureCode, int portalID, bool primaryIfNotFound)
        {
            var currency = GetCachedCurrency(cultureCode, portalID);
            return currency == null && primaryIfNotFound ? GetCachedPrimaryCurrency(portalID) : currency;
        }

        /// <summary>
        /// The visitor's currency; when it has none, the primary one if asked for.
        /// </summary>
        public Currency GetCachedCurrency(int portalID, bool primaryIfNotFound)
        {
            return GetCachedCurrency(Global.GetCurrentCulture(), portalID, primaryIfNotFound);
        }

        /// <summary>
        /// The visitor's currency, else the primary one.
        /// </summary>
        public Currency GetCachedCurrency(int portalID)
        {
            return GetCachedCurrency(Global.GetCurrentCulture(), portalID, true);
        }

        /// <summary>
        /// The portal's primary currency; without one set up, that of the portal's default culture
        /// at rate 1 (not saved).
        /// </summary>
        public Currency GetCachedPrimaryCurrency(int portalID)
        {
            // When no cached currency is marked Primary, a new unsaved currency is built on every
            // call from the culture Global.GetFallbackCulture returns, with rate 1, so amounts
            // convert unchanged.
            return GetCachedCurrencies(portalID).FirstOrDefault(c => c.Primary)
                ?? new Currency { PortalID = portalID, CultureCode = Global.GetFallbackCulture(), ExchangeRate = 1m, Primary = true, Active = true };
        }

        /// <summary>
        /// Fetches the rate of each non-primary currency from its currency processor.
        /// </summary>
        public void UpdateExchangeRates(int portalID)
        {
            // Read from the cache once, before the loop; its culture is the source side of every
            // rate request.
            var primary = GetCachedPrimaryCurrency(portalID);
            // Reads current rows rather than the cache, and ToList takes them all before any
            // Update runs. A currency without a ProcessorType keeps its rate.
            foreach (var currency in GetAll().Where(c => c.PortalID == portalID && c.Active && !c.Primary).ToList())
            {
                if (String.IsNullOrEmpty(currency.ProcessorType))
                    continue;
                var processor = ProcessorFactory.Create<global::Fenrotor.Globalization.Currency.Processor>(currency.ProcessorType, currency.ProcessorSettings);
                var response = processor.GetExchangeRate(new global::Fenrotor.Globalization.Currency.CurrencyRequest
                {
                    // ISO symbols come from each culture's region, e.g. a primary of "en-US" and a
                    // currency of "de-DE" ask for the USD to EUR rate.
                    SourceISOCurrencySymbol = new RegionInfo(new CultureInfo(primary.CultureCode).LCID).ISOCurrencySymbol,
                    TargetISOCurrencySymbol = new RegionInfo(new CultureInfo(currency.CultureCode).LCID).ISOCurrencySymbol
                });
                // A response that is not approved leaves that currency's rate and UpdateDate
                // unchanged, and the loop moves on.
                if (!response.Approved)
                    continue;
                currency.ExchangeRate = response.ExchangeRate;
                currency.UpdateDate = DateTime.Now;
                Update(currency);
            }
            // Cleared after the loop so the next cached read sees the new rates.
            RemoveCache(portalID);
        }

        public decimal ConvertToCurrencyFromPrimary(int portalID, decimal amount)
        {
            var currency = GetCachedCurrency(Global.GetCurrentCulture(), portalID);
            // The current culture's rate multiplies the primary amount, e.g. 10 at rate 1.35 gives
            // 13.5. When that culture has no currency, the amount is returned unchanged.
            return amount * (currency != null ? currency.ExchangeRate : 1m);
        }

        private static string Format(string cultureCode, decimal amount)
        {
            CultureInfo culture;
            // An empty culture code means the current culture from Global, and a name .NET does
            // not know falls back to the thread's CurrentCulture, so the name never makes
            // formatting throw. The "C" format then applies that culture's symbol and decimals,
            // e.g. 13.5 under "en-US" gives "$13.50".
            try { culture = new CultureInfo(String.IsNullOrEmpty(cultureCode) ? Global.GetCurrentCulture() : cultureCode); }
            catch (CultureNotFoundException) { culture = CultureInfo.CurrentCulture; }
            return amount.ToString("C", culture);
        }

        /// <summary>
        /// An amount of the primary currency shown in the given currency at the given rate; with
        /// an amount with tax, that amount is shown.
        /// </summary>
        public string FormatCurrency(string cultureCode, decimal exchangeRate, int portalID, decimal? amount, decimal? amountWithTax = null)
        {
            // The amount with tax wins when given, e.g. amount 10, amountWithTax 11.3 and rate 2
            // format 22.6. With both null, the result is an empty string.
            decimal? value = amountWithTax ?? amount;
            return value.HasValue ? Format(cultureCode, value.Value * exchangeRate) : String.Empty;
        }

        /// <summary>
        /// An amount of the primary currency shown in the visitor's currency.
        /// </summary>
        public string FormatCurrency(int portalID, decimal amount)
        {
            // Falls back to the primary currency, whose rate is 1 when it is the built-in default,
            // so the amount is then shown unconverted.
            var currency = GetCachedCurrency(Global.GetCurrentCulture(), portalID) ?? GetCachedPrimaryCurrency(portalID);
            return Format(currency.CultureCode, amount * currency.ExchangeRate);
        }

        /// <summary>
        /// An amount in the visitor's currency; with an amount with tax, that amount is shown.
        /// </summary>
        public string FormatCurrency(int portalID, decimal? amount, decimal? amountWithTax = null)
        {
            decimal? value = amountWithTax ?? amount;
            return value.HasValue ? FormatCurrency(portalID, value.Value) : String.Empty;
        }

        public string FormatPrimaryCurrency(int portalID, decimal amount)
        {
            // No conversion: the amount is shown as it stands, in the primary currency's culture.
            return Format(GetCachedPrimaryCurrency(portalID).CultureCode, amount);
        }

        /// <summary>
        /// An amount of the primary currency, written the way the given culture writes numbers.
        /// </summary>
        public string FormatPrimaryCurrency(string cultureCode, int portalID, decimal amount)
        {
            CultureInfo culture;
            // Works on a copy of the culture, so replacing its currency symbol affects only this
            // call. An unknown culture name falls back to the primary currency's own format.
            try { culture = (CultureInfo)new CultureInfo(String.IsNullOrEmpty(cultureCode) ? Global.GetCurrentCulture() : cultureCode).Clone(); }
            catch (CultureNotFoundException) { return FormatPrimaryCurrency(portalID, amount); }
            // Keeps the given culture's grouping, decimal mark and symbol position but uses the
            // primary currency's symbol, e.g. 1234.5 with "de-DE" and a primary of "en-US" gives
            // "1.234,50 $". If the primary culture is unknown, the given culture's own symbol
            // stays.
            try { culture.NumberFormat.CurrencySymbol = new CultureInfo(GetCachedPrimaryCurrency(portalID).CultureCode).NumberFormat.CurrencySymbol; }
            catch (CultureNotFoundException) { }
            return amount.ToString("C", culture);
        }
    }

    public class RecurringSalesOrderController : ControllerBase<RecurringSalesOrder, DataContextManager>
    {
        public RecurringSalesOrderController() : base() { }

        public RecurringSalesOrderController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public RecurringSalesOrder GetRecurringSalesOrder(int recurringSalesOrderID)
        {
            // Queries the controller's current data context directly; null when no row has the ID.
            return CurrentDataContext.GetTable<RecurringSalesOrder>().Where(r => r.RecurringSalesOrderID == recurringSalesOrderID).FirstOrDefault();
        }

        /// <summary>
        /// A customer's recurring orders (the list of the recurring-order screen), sorted by the
        /// expression when one is given.
        /// </summary>
        public IQueryable<RecurringSalesOrder> GetRecurringSalesOrdersByUser(string sortExpression, int userID)
        {
            return Sort(GetAll().Where(r => r.UserID == userID), sortExpression);
        }

        public IQueryable<RecurringSalesOrder> GetRecurringSalesOrdersByUserPaymentID(int userPaymentID)
        {
            // Cancelled and Ended orders are left out, so the result is the recurring orders that
            // still draw on this stored payment.
            return GetAll().Where(r => r.UserPaymentID == userPaymentID && r.Status != RecurringSalesOrderStatusType.Cancelled && r.Status != RecurringSalesOrderStatusType.Ended);
        }

        /// <summary>
        /// The date after <paramref name="date"/> by one recurring interval.
        /// </summary>
        public static DateTime AddInterval(DateTime date, int interval, int intervalType)
        {
            // Day adds days, Week adds seven days per interval and Year adds years; Month and any
            // other value add months. For example, an interval of 2 with Week from the 10th gives
            // the 24th. AddMonths keeps to the end of a shorter month, so 31 January plus one
            // month lands on the last day of February.
            switch ((RecurringIntervalType)intervalType)
            {
                case RecurringIntervalType.Day: return date.AddDays(interval);
                case RecurringIntervalType.Week: return date.AddDays(7 * interval);
                case RecurringIntervalType.Year: return date.AddYears(interval);
                default: return date.AddMonths(interval);
            }
        }

        public void CreateRecurringSalesOrder(SalesOrder salesOrder, UserPayment userPayment, int portalID)
        {
            // Wraps a single order in a set so both entry points share one path.
            CreateRecurringSalesOrder(new SalesOrderSet(salesOrder), userPayment, portalID);
        }

        /// <summary>
        /// Sets up the repeat of each recurring line of a placed order, paid with the stored payment.
        /// </summary>
        public void CreateRecurringSalesOrder(SalesOrderSet salesOrderSet, UserPayment userPayment, int portalID)
        {
            // One timestamp for the whole call, so every row made here gets equal create and
            // update dates.
            var now = DateTime.Now;
            foreach (var salesOrder in salesOrderSet.SalesOrders)
            {
                // Each line of each order in the set becomes its own recurring order when it is
                // recurring, has an interval and is not deleted. ToList takes the lines before any
                // insert.
                foreach (var d in salesOrder.SalesOrderDetails.Where(d => d.IsRecurring && d.RecurringInterval.HasValue && d.Status != Global.SalesOrderDetailStatus.Deleted).ToList())
                {
                    // The customer falls back to the stored payment's owner when the order has no
                    // user, and a missing interval type means monthly. The first repeat falls one
                    // interval after the order date, not after now. MaxRepeatCount stays null when
                    // the line has no cached product variant, and the shipping address is copied
                    // onto the row.
                    var recurringSalesOrder = new RecurringSalesOrder
                    {
                        PortalID = portalID,
                        UserID = salesOrder.UserID ?? userPayment.UserID,
                        UserPaymentID = userPayment.UserPaymentID,
                        OriginalSalesOrderID = salesOrder.SalesOrderID,
                        ProductVariantID = d.ProductVariantID,
                        Quantity = d.Quantity,
                        RecurringInterval = d.RecurringInterval.Value,
                        RecurringIntervalType = d.RecurringIntervalType ?? (int)RecurringIntervalType.Month,
                        MaxRepeatCount = d.CachedProductVariant != null ? d.CachedProductVariant.RecurringMaxRepeat : null,
                        NextRecurringDate = AddInterval(salesOrder.OrderDate, d.RecurringInterval.Value, d.RecurringIntervalType ?? (int)RecurringIntervalType.Month),
                        ShippingMethodID = salesOrder.ShippingMethodID,
                        ShippingCompany = salesOrder.ShippingCompany, ShippingFirstName = salesOrder.ShippingFirstName, ShippingLastName = salesOrder.ShippingLastName,
                        ShippingStreet = salesOrder.ShippingStreet, ShippingUnit = salesOrder.ShippingUnit, ShippingDistrict = salesOrder.ShippingDistrict,
                        ShippingCity = salesOrder.ShippingCity, ShippingSubdivisionCode = salesOrder.ShippingSubdivisionCode, ShippingPostalCode = salesOrder.ShippingPostalCode,
                        ShippingCountryCode = salesOrder.ShippingCountryCode, ShippingEmail = salesOrder.ShippingEmail, ShippingPhone = salesOrder.ShippingPhone,
                        Status = RecurringSalesOrderStatusType.Active,
                        CreateDate = now,
                        UpdateDate = now
                    };
                    Insert(recurringSalesOrder);
                }
            }
        }

        /// <summary>
        /// The number and count of recurring orders of a portal by status.
        /// </summary>
        public List<StatusReportItem> GetRecurringSalesOrderStatusReportItems(int portalID, int? userID = null)
        {
            // A null userID counts every user of the portal. Statuses with no rows do not appear
            // in the result.
            return GetAll().Where(r => r.PortalID == portalID && (userID == null || r.UserID == userID)).GroupBy(r => r.Status)
                .Select(g => new StatusReportItem { Status = g.Key, Count = g.Count() }).ToList();
        }
    }

    /// <summary>
    /// A count of rows of one status.
    /// </summary>
    public partial class StatusReportItem
    {
        public int Status { get; set; }

        public int Count { get; set; }

        /// <summary>
        /// The recurring-order report never sets it, so there it stays 0.
        /// </summary>
        public decimal Amount { get; set; }
    }

    public class SalesReturnController : ControllerBase<SalesReturn, DataContextManager>
    {
        public SalesReturnController() : base() { }

        public SalesReturnController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public IQueryable<SalesReturn> GetSalesReturnsByUser(int portalID, int userID)
        {
            // Both portal and user must match.
            return GetAll().Where(r => r.PortalID == portalID && r.UserID == userID);
        }
    }

    public class SalesReturnDetailController : ControllerBase<SalesReturnDetail, DataContextManager>
    {
        public SalesReturnDetailController() : base() { }

        public SalesReturnDetailController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }
    }

    /// <summary>
    /// Points of sale and the order each has open.
    /// </summary>
    public class SalesRegisterController : ControllerBase<SalesRegister, DataContextManager>
    {
        public SalesRegisterController() : base() { }

        public SalesRegisterController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public SalesRegister GetSalesRegister(int portalID, string salesRegisterKey)
        {
            // The key is matched within the portal only; null when no register has it.
            return GetAll().Where(r => r.PortalID == portalID && r.SalesRegisterKey == salesRegisterKey).FirstOrDefault();
        }
    }

    public class BookingController
    {
        /// <summary>
        /// The text shown after a recurring price, e.g. " / 2 Month"; the unit is looked up in the
        /// recurring interval type resources under its name. Empty when not recurring.
        /// </summary>
        public string GetDurationDescription(int? interval, int? intervalType)
        {
            // A missing, zero or negative interval, or a missing interval type, gives an empty
            // string.
            if (!interval.HasValue || interval.Value <= 0 || !intervalType.HasValue)
                return String.Empty;
            // An intervalType not defined in RecurringIntervalType becomes its number as text,
            // which is then used as the resource key.
            string name = ((RecurringIntervalType)intervalType.Value).ToString();
            // A null lookup result falls back to the enum name itself.
            string text = Localization.GetString(name, Global.FilePaths.LocalRecurringIntervalTypeResourceFile) ?? name;
            // An interval of 1 drops the number, e.g. 1 with Week gives " / Week", while 3 gives "
            // / 3 Week", with the number written in the current culture.
            return " / " + (interval.Value == 1 ? "" : interval.Value.ToString(CultureInfo.CurrentCulture) + " ") + text;
        }
    }
}
