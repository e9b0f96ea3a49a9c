/*
 * Decides which shipping methods can serve an order, prices them, prices handling, and works out
 * the order's taxes. EstimateShippingRates calls CalculateRate and then
 * TaxClassController.EstimateShippingTax for each listed method. CalculateTax spreads line,
 * shipping and handling tax over five tax amount slots on the lines and on the order. Shipping
 * methods and tax classes may name a processor, which ProcessorFactory builds from a type string
 * and settings; the carrier or tax service then supplies the figures, and otherwise the flat rates
 * stored on the method or class are used. CommitTax later reports placed orders' line totals to
 * the tax processors that support it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using Fenrotor.Data.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Shared by shipping methods and tax classes to test a country against their CountryCodes
    /// list.
    /// </summary>
    internal static class OrderCountries
    {
        /// <summary>
        /// Whether a country is in a comma separated list; an empty list holds every country.
        /// </summary>
        public static bool Contains(string countryCodes, string countryCode)
        {
            // A null, empty or whitespace list holds every country, so such a method or class
            // applies anywhere.
            if (String.IsNullOrWhiteSpace(countryCodes))
                return true;
            // Entries are split on Global.ArraySplit, empty entries are dropped, and each
            // remaining entry is trimmed and compared ordinally ignoring case, so a listed " us "
            // matches "US". A null countryCode matches nothing in a non-empty list.
            return countryCodes.Split(new[] { Global.ArraySplit }, StringSplitOptions.RemoveEmptyEntries).Any(c => String.Equals(c.Trim(), countryCode, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class ShippingMethodController : ControllerBase<ShippingMethod, DataContextManager>
    {
        public ShippingMethodController() : base() { }

        public ShippingMethodController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public ShippingMethod GetShippingMethod(int shippingMethodID)
        {
            // Null when no row has the ID.
            return CurrentDataContext.GetTable<ShippingMethod>().Where(sm => sm.ShippingMethodID == shippingMethodID).FirstOrDefault();
        }

        /// <summary>
        /// The shipping methods that can ship the order: active, of its seller (or of all sellers),
        /// to its shipping country, within their order amount limits.
        /// </summary>
        public List<ShippingMethod> GetActiveShippingMethodsByAvailability(SalesOrder salesOrder, UserInfo user, string userHostAddress, int portalID)
        {
            // The first filter and the sort work on GetAll's result. The first ToList then loads
            // the rows, so the country and amount tests, which call ordinary C# code, run in
            // memory and keep the DisplayOrder sort. Both amount limits are inclusive: with limits
            // of 50 and 200, subtotals of 50 and 200 qualify, but 200.01 does not.
            return GetAll().Where(sm => sm.PortalID == portalID && sm.Active && !sm.Deleted && (sm.SellerID == null || sm.SellerID == salesOrder.SellerID))
                .OrderBy(sm => sm.DisplayOrder).ToList()
                .Where(sm => OrderCountries.Contains(sm.CountryCodes, salesOrder.ShippingCountryCode)
                    && (!sm.MinOrderAmount.HasValue || salesOrder.SubTotalAmount >= sm.MinOrderAmount.Value)
                    && (!sm.MaxOrderAmount.HasValue || salesOrder.SubTotalAmount <= sm.MaxOrderAmount.Value))
                .ToList();
        }

        /// <summary>
        /// Sets the estimated rate (and rate with tax) of each method for the order; a method its
        /// carrier cannot price gets no rate.
        /// </summary>
        public void EstimateShippingRates(List<ShippingMethod> shippingMethods, SalesOrder salesOrder, List<SalesPayment> salesPayments, UserInfo user, string userHostAddress, int portalID)
        {
            var taxClassController = new TaxClassController();
            foreach (var shippingMethod in shippingMethods)
            {
                try
                {
                    // The rate must be set before EstimateShippingTax runs, because that method
                    // reads EstimatedRate and taxes it.
                    shippingMethod.EstimatedRate = CalculateRate(shippingMethod, salesOrder);
                    taxClassController.EstimateShippingTax(shippingMethod, salesOrder, portalID, user);
                }
                catch (Exception)
                {
                    // Any failure, in pricing or in the tax estimate, clears both figures for this
                    // method only, and the loop carries on with the next method.
                    shippingMethod.EstimatedRate = null;
                    shippingMethod.EstimatedRateWithTax = null;
                }
            }
        }

        /// <summary>
        /// The price of shipping the order's lines that require shipping: nothing above the free
        /// shipping amount; the carrier's price for the service when a processor is named; else
        /// the base rate, the weight rate per unit of weight and the variants' own shipping prices.
        /// </summary>
        public decimal CalculateRate(ShippingMethod shippingMethod, SalesOrder salesOrder)
        {
            // Only lines that require shipping and are not deleted are priced; with no such line,
            // shipping costs 0 even before the free shipping test.
            var details = salesOrder.SalesOrderDetails.Where(d => d.RequireShipping && d.Status != Global.SalesOrderDetailStatus.Deleted).ToList();
            if (details.Count == 0)
                return 0m;
            // The free shipping test uses the whole order subtotal and is inclusive: with a
            // FreeShippingAmount of 100, a subtotal of exactly 100 ships for 0.
            if (shippingMethod.FreeShippingAmount.HasValue && salesOrder.SubTotalAmount >= shippingMethod.FreeShippingAmount.Value)
                return 0m;

            if (!String.IsNullOrEmpty(shippingMethod.ProcessorType))
            {
                // All items go into one package; a line without a cached variant adds zero weight
                // and zero dimensions.
                var processor = ProcessorFactory.Create<global::Fenrotor.Shipping.Processor>(shippingMethod.ProcessorType, shippingMethod.ProcessorSettings);
                var package = new global::Fenrotor.Shipping.ShippingPackage { CurrencyCultureCode = salesOrder.CurrencyCultureCode };
                // Package weight is the sum of weight times quantity, and the insured amount is
                // the sum of line totals: two units of 1.5 and one unit of 0.5 weigh 3.5.
                foreach (var d in details)
                {
                    var v = d.CachedProductVariant;
                    package.Items.Add(new global::Fenrotor.Shipping.ShippingItem(d.SKU, d.Quantity, v != null ? v.Weight : 0d, v != null ? v.Width : 0d, v != null ? v.Depth : 0d, v != null ? v.Height : 0d, d.TotalAmount, v != null ? v.ProductID.ToString() : null, d.SalesOrderDetailID.ToString()));
                    package.Weight += (v != null ? v.Weight : 0d) * d.Quantity;
                    package.InsurredAmount += d.TotalAmount;
                }
                var request = new global::Fenrotor.Shipping.ShippingRequest
                {
                    DestinationFirstName = salesOrder.ShippingFirstName,
                    DestinationLastName = salesOrder.ShippingLastName,
                    DestinationStreet = salesOrder.ShippingStreet,
                    DestinationUnit = salesOrder.ShippingUnit,
                    DestinationCity = salesOrder.ShippingCity,
                    DestinationSubdivisionCode = salesOrder.ShippingSubdivisionCode,
                    DestinationPostalCode = salesOrder.ShippingPostalCode,
                    DestinationCountryCode = salesOrder.ShippingCountryCode,
                    DestinationPhone = salesOrder.ShippingPhone,
                    DestinationEmail = salesOrder.ShippingEmail,
                    Packages = new List<global::Fenrotor.Shipping.ShippingPackage> { package }
                };
                // Origin fields are copied only for keys present in the settings; a missing key
                // leaves that origin field unset in the request.
                var settings = ProcessorFactory.ReadSettings(shippingMethod.ProcessorSettings);
                string value;
                if (settings.TryGetValue("OriginPostalCode", out value)) request.OriginPostalCode = value;
                if (settings.TryGetValue("OriginCountryCode", out value)) request.OriginCountryCode = value;
                if (settings.TryGetValue("OriginSubdivisionCode", out value)) request.OriginSubdivisionCode = value;
                if (settings.TryGetValue("OriginCity", out value)) request.OriginCity = value;
                // Only the method's UniversalServiceName is requested, and the returned options
                // are matched to it by name, ignoring case.
                var response = processor.GetShippingOptions(request, new[] { shippingMethod.UniversalServiceName });
                var option = response.Approved && response.ShippingOptions != null
                    ? response.ShippingOptions.FirstOrDefault(o => o.ShippingMethod != null && String.Equals(o.ShippingMethod.UniversalServiceName, shippingMethod.UniversalServiceName, StringComparison.OrdinalIgnoreCase))
                    : null;
                // No matching option, or an unapproved response, throws; EstimateShippingRates
                // catches the exception and leaves the method without a rate.
                if (option == null)
                    throw new InvalidOperationException(response.Message ?? "The carrier does not offer this service for the order.");
                // Each variant's own ShippingPrice times quantity is added on top of the carrier's
                // price, and nothing is rounded.
                return option.TotalAmount + details.Sum(d => d.CachedProductVariant != null ? d.CachedProductVariant.ShippingPrice * d.Quantity : 0m);
            }

            // Weight is converted from the variant's double to decimal before pricing. Example:
            // with BaseRate 5, WeightRate 2 and lines weighing 1.5 x 2 and 0.5 x 1, the weight is
            // 3.5; with a ShippingPrice of 1 on the first line, the rate is 5 + 7 + 2 = 14.
            decimal weight = details.Sum(d => d.CachedProductVariant != null ? (decimal)d.CachedProductVariant.Weight * d.Quantity : 0m);
            return shippingMethod.BaseRate + shippingMethod.WeightRate * weight + details.Sum(d => d.CachedProductVariant != null ? d.CachedProductVariant.ShippingPrice * d.Quantity : 0m);
        }
    }

    public class HandlingMethodController : ControllerBase<HandlingMethod, DataContextManager>
    {
        public HandlingMethodController() : base() { }

        public HandlingMethodController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        /// <summary>
        /// The portal's active handling method of the seller; with no seller, the one for all sellers.
        /// </summary>
        public HandlingMethod GetActiveHandlingMethod(int portalID, int? sellerID)
        {
            // Matches the seller exactly and returns the first matching row, or null when none
            // matches.
            return GetAll().Where(hm => hm.PortalID == portalID && hm.SellerID == sellerID && hm.Active && !hm.Deleted).FirstOrDefault();
        }

        /// <summary>
        /// The seller's handling method, else the portal's handling method for all sellers.
        /// </summary>
        public HandlingMethod GetActiveHandlingMethodBySeller(int portalID, int? sellerID)
        {
            // All active, undeleted handling methods of the portal are loaded first, so the seller
            // comparisons below run in memory with C# null rules.
            var methods = GetAll().Where(hm => hm.PortalID == portalID && hm.Active && !hm.Deleted).ToList();
            // A seller's own method wins; without one, the method with no seller is used, and null
            // is returned when neither exists. With sellerID null, both lookups find the method
            // for all sellers.
            return methods.FirstOrDefault(hm => hm.SellerID == sellerID) ?? methods.FirstOrDefault(hm => hm.SellerID == null);
        }

        /// <summary>
        /// BaseAmount plus PercentAmount percent of the lines that require handling, and the
        /// variants' own handling prices; nothing when no line requires handling.
        /// </summary>
        public decimal CalculateAmount(HandlingMethod handlingMethod, SalesOrder salesOrder)
        {
            // A line counts only when it is not deleted and its cached variant requires handling;
            // lines without a cached variant are skipped.
            var details = salesOrder.SalesOrderDetails.Where(d => d.Status != Global.SalesOrderDetailStatus.Deleted && d.CachedProductVariant != null && d.CachedProductVariant.RequireHandling).ToList();
            if (details.Count == 0)
                return 0m;
            // Math.Round here rounds midpoints to even. Example: BaseAmount 2, PercentAmount 5,
            // line totals of 30 and a HandlingPrice of 0.25 on two units give 2 + 1.50 + 0.50 =
            // 4.00.
            return System.Math.Round(handlingMethod.BaseAmount + details.Sum(d => d.TotalAmount) * handlingMethod.PercentAmount / 100m + details.Sum(d => d.CachedProductVariant.HandlingPrice * d.Quantity), 2);
        }
    }

    public class TaxClassController : ControllerBase<TaxClass, DataContextManager>
    {
        public TaxClassController() : base() { }

        public TaxClassController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public TaxClass GetTaxClass(int taxClassID)
        {
            return CurrentDataContext.GetTable<TaxClass>().Where(tc => tc.TaxClassID == taxClassID).FirstOrDefault();
        }

        /// <summary>
        /// Five zero rates are returned when the class is missing, inactive, deleted or not for
        /// this country, so callers can always index five slots.
        /// </summary>
        private static decimal[] Rates(TaxClass taxClass, string countryCode)
        {
            if (taxClass == null || !taxClass.Active || taxClass.Deleted || !OrderCountries.Contains(taxClass.CountryCodes, countryCode))
                return new decimal[5];
            return new[] { taxClass.Rate1, taxClass.Rate2, taxClass.Rate3, taxClass.Rate4, taxClass.Rate5 };
        }

        private static decimal[] Apply(decimal[] rates, decimal amount)
        {
            // Each slot is rounded to cents on its own, with midpoints rounded away from zero:
            // 0.50 at 5 percent is 0.025, which becomes 0.03.
            return rates.Select(r => System.Math.Round(amount * r / 100m, 2, MidpointRounding.AwayFromZero)).ToArray();
        }

        /// <summary>
        /// Taxes the order: each line by its tax class, shipping by the shipping method's class and
        /// handling by the handling method's class, at the rates of the shipping (else billing)
        /// country; a class naming a tax processor has the processor work the tax out instead.
        /// </summary>
        public void CalculateTax(SalesOrder salesOrder, ShippingMethod shippingMethod, HandlingMethod handlingMethod, int portalID)
        {
            // An empty or null shipping country falls back to the billing country.
            string countryCode = !String.IsNullOrEmpty(salesOrder.ShippingCountryCode) ? salesOrder.ShippingCountryCode : salesOrder.BillingCountryCode;
            var totals = new decimal[5];
            var classes = new Dictionary<int, TaxClass>();
            // Caches classes by ID for the length of this call, including IDs with no row, whose
            // null result is stored so that each ID is fetched only once; a null ID gives no
            // class.
            Func<int?, TaxClass> taxClassOf = id => id.HasValue ? (classes.ContainsKey(id.Value) ? classes[id.Value] : (classes[id.Value] = GetTaxClass(id.Value))) : null;

            var details = salesOrder.SalesOrderDetails.Where(d => d.Status != Global.SalesOrderDetailStatus.Deleted).ToList();
            var processorDetails = new List<Tuple<SalesOrderDetail, TaxClass>>();
            foreach (var d in details)
            {
                var taxClass = taxClassOf(d.TaxClassID);
                if (taxClass != null && !String.IsNullOrEmpty(taxClass.ProcessorType))
                {
                    // The processor works the tax out for the destination: before an address is given, the
                    // line has none, as a class's rates give none outside its countries.
                    if (!String.IsNullOrEmpty(countryCode) && !String.IsNullOrEmpty(salesOrder.ShippingPostalCode ?? salesOrder.BillingPostalCode))
                    {
                        processorDetails.Add(Tuple.Create(d, taxClass));
                        continue;
                    }
                    // Without a destination, the processor class is dropped, so Rates returns
                    // zeros and the line carries no tax. A shipping postal code that is empty
                    // rather than null does not fall back to the billing one and also lands here.
                    taxClass = null;
                }
                // On the flat rate path, each of the five tax slots is the line total times that
                // slot's rate, rounded to cents.
                var tax = Apply(Rates(taxClass, countryCode), d.TotalAmount);
                d.TaxAmount1 = tax[0]; d.TaxAmount2 = tax[1]; d.TaxAmount3 = tax[2]; d.TaxAmount4 = tax[3]; d.TaxAmount5 = tax[4];
            }
            // Each processor tax class gets one request carrying all of its lines, keyed by
            // SalesOrderDetailID so that the answers can be matched back to the lines.
            foreach (var group in processorDetails.GroupBy(t => t.Item2.TaxClassID))
            {
                var taxClass = group.First().Item2;
                var request = CreateRequest(salesOrder);
                foreach (var t in group)
                    request.RequestDetails.Add(new global::Fenrotor.Tax.TaxRateRequestDetail { UniqueKey = t.Item1.SalesOrderDetailID.ToString(), SKU = t.Item1.SKU, Quantity = t.Item1.Quantity, Amount = t.Item1.TotalAmount, TaxCode = taxClass.TaxCode, TaxType = global::Fenrotor.Tax.TaxType.Product });
                var response = ProcessorFactory.Create<global::Fenrotor.Tax.Processor>(taxClass.ProcessorType, taxClass.ProcessorSettings).GetTaxRates(request);
                foreach (var t in group)
                {
                    var detail = response.Approved && response.ResponseDetails != null ? response.ResponseDetails.FirstOrDefault(r => r.RequestDetail != null && r.RequestDetail.UniqueKey == t.Item1.SalesOrderDetailID.ToString()) : null;
                    // A line missing from the answer, or an unapproved response, throws; lines of
                    // earlier groups, and this group's earlier lines, keep the amounts already
                    // written to them.
                    if (detail == null)
                        throw new InvalidOperationException(response.Message ?? "The tax service did not answer for the order.");
                    t.Item1.TaxAmount1 = detail.TaxAmount1; t.Item1.TaxAmount2 = detail.TaxAmount2; t.Item1.TaxAmount3 = detail.TaxAmount3; t.Item1.TaxAmount4 = detail.TaxAmount4; t.Item1.TaxAmount5 = detail.TaxAmount5;
                }
            }
            // The totals are summed only after both passes, so both flat rate lines and processor
            // lines are included.
            foreach (var d in details)
            {
                totals[0] += d.TaxAmount1; totals[1] += d.TaxAmount2; totals[2] += d.TaxAmount3; totals[3] += d.TaxAmount4; totals[4] += d.TaxAmount5;
            }

            // Shipping and handling always use their classes' flat rates, even when the class
            // names a processor, and a missing method or class gives zero tax. Example: shipping
            // of 10 at rates of 5 and 2 gives 0.50 and 0.20, so ShippingTaxAmount is 0.70.
            var shippingTax = Apply(Rates(shippingMethod != null ? taxClassOf(shippingMethod.TaxClassID) : null, countryCode), salesOrder.TotalShippingAmount);
            var handlingTax = Apply(Rates(handlingMethod != null ? taxClassOf(handlingMethod.TaxClassID) : null, countryCode), salesOrder.TotalHandlingAmount);
            salesOrder.ShippingTaxAmount = shippingTax.Sum();
            salesOrder.HandlingTaxAmount = handlingTax.Sum();
            // Each order slot adds the lines', the shipping's and the handling's amounts for that
            // same slot.
            salesOrder.TaxAmount1 = totals[0] + shippingTax[0] + handlingTax[0];
            salesOrder.TaxAmount2 = totals[1] + shippingTax[1] + handlingTax[1];
            salesOrder.TaxAmount3 = totals[2] + shippingTax[2] + handlingTax[2];
            salesOrder.TaxAmount4 = totals[3] + shippingTax[3] + handlingTax[3];
            salesOrder.TaxAmount5 = totals[4] + shippingTax[4] + handlingTax[4];
        }

        private static global::Fenrotor.Tax.TaxRateRequest CreateRequest(SalesOrder salesOrder)
        {
            return new global::Fenrotor.Tax.TaxRateRequest
            {
                // The order GUID is used when there is no order number. Each destination field
                // falls back to billing on its own, and only when the shipping value is null, so a
                // request can mix the two addresses. RequestDetails starts empty for the caller to
                // fill.
                OrderID = salesOrder.SalesOrderNumber ?? salesOrder.SalesOrderGUID.ToString(),
                UserID = salesOrder.UserID.HasValue ? salesOrder.UserID.Value.ToString() : null,
                PurchaseOrderNumber = salesOrder.PurchaseOrderNumber,
                DestinationStreet = salesOrder.ShippingStreet ?? salesOrder.BillingStreet,
                DestinationUnit = salesOrder.ShippingUnit ?? salesOrder.BillingUnit,
                DestinationCity = salesOrder.ShippingCity ?? salesOrder.BillingCity,
                DestinationSubdivisionCode = salesOrder.ShippingSubdivisionCode ?? salesOrder.BillingSubdivisionCode,
                DestinationPostalCode = salesOrder.ShippingPostalCode ?? salesOrder.BillingPostalCode,
                DestinationCountryCode = salesOrder.ShippingCountryCode ?? salesOrder.BillingCountryCode,
                RequestDetails = new List<global::Fenrotor.Tax.TaxRateRequestDetail>(),
                TaxExemptionNumber1 = salesOrder.BusinessTaxNumber
            };
        }

        public void EstimateProductTax(Product product, ProductVariant productVariant, DateTime? bookingStartDate, DateTime? bookingStopDate, System.Xml.Linq.XElement extension, int portalID, string countryCode, UserInfo user, SalesOrderOriginType originType)
        {
            // Forwards every argument unchanged and passes no host address.
            EstimateProductTax(product, productVariant, bookingStartDate, bookingStopDate, extension, portalID, countryCode, null, user, originType);
        }

        public void EstimateProductTax(Product product, ProductVariant productVariant, DateTime? bookingStartDate, DateTime? bookingStopDate, System.Xml.Linq.XElement extension, int portalID, string countryCode, UserInfo user)
        {
            // Same as above, with the storefront as the origin type.
            EstimateProductTax(product, productVariant, bookingStartDate, bookingStopDate, extension, portalID, countryCode, null, user, SalesOrderOriginType.Storefront);
        }

        /// <summary>
        /// Estimates a storefront variant's tax in the destination country, without a part or booking dates.
        /// </summary>
        public void EstimateProductTax(Product product, ProductVariant productVariant, int portalID, string destinationCountryCode, UserInfo userInfo)
        {
            EstimateProductTax(product, productVariant, null, null, null, portalID, destinationCountryCode, null, userInfo, SalesOrderOriginType.Storefront);
        }

        /// <summary>
        /// Sets the variant's prices with tax at the rates of its tax class in the given country.
        /// </summary>
        public void EstimateProductTax(Product product, ProductVariant productVariant, DateTime? bookingStartDate, DateTime? bookingStopDate, System.Xml.Linq.XElement extension, int portalID, string countryCode, string userHostAddress, UserInfo user, SalesOrderOriginType originType)
        {
            // A null variant leaves nothing to set.
            if (productVariant == null)
                return;
            var taxClass = productVariant.TaxClassID.HasValue ? GetTaxClass(productVariant.TaxClassID.Value) : null;
            // The five rates are summed and applied once, so the price is rounded only once,
            // unlike Apply, which rounds each slot. Example: a price of 19.99 at a total of 19
            // percent gives 23.7881, stored as 23.79; this Math.Round rounds midpoints to even.
            decimal rate = Rates(taxClass, countryCode).Sum();
            productVariant.PriceWithTax = System.Math.Round(productVariant.Price * (1m + rate / 100m), 2);
            productVariant.PromotionPriceWithTax = productVariant.PromotionPrice.HasValue ? System.Math.Round(productVariant.PromotionPrice.Value * (1m + rate / 100m), 2) : (decimal?)null;
        }

        public void EstimateShippingTax(ShippingMethod shippingMethod, SalesOrder salesOrder, int portalID, UserInfo user)
        {
            // A method that CalculateRate could not price has no rate, and so no rate with tax.
            if (!shippingMethod.EstimatedRate.HasValue)
            {
                shippingMethod.EstimatedRateWithTax = null;
                return;
            }
            string countryCode = !String.IsNullOrEmpty(salesOrder.ShippingCountryCode) ? salesOrder.ShippingCountryCode : salesOrder.BillingCountryCode;
            var taxClass = shippingMethod.TaxClassID.HasValue ? GetTaxClass(shippingMethod.TaxClassID.Value) : null;
            // Tax is worked out slot by slot on the estimated rate and added to it: 10 at 5 and 2
            // percent gives 10.70. A missing tax class leaves the rate unchanged.
            shippingMethod.EstimatedRateWithTax = shippingMethod.EstimatedRate.Value + Apply(Rates(taxClass, countryCode), shippingMethod.EstimatedRate.Value).Sum();
        }

        /// <summary>
        /// Reports one placed order's tax, as for a set holding only that order.
        /// </summary>
        public void CommitTax(SalesOrder salesOrder, int portalID)
        {
            // Wraps the order in a set so that both overloads share one path.
            CommitTax(new SalesOrderSet(salesOrder), portalID);
        }

        /// <summary>
        /// Reports the placed order's tax to the tax services that worked it out.
        /// </summary>
        public void CommitTax(SalesOrderSet salesOrderSet, int portalID)
        {
            foreach (var salesOrder in salesOrderSet.SalesOrders)
            {
                var details = salesOrder.SalesOrderDetails.Where(d => d.Status != Global.SalesOrderDetailStatus.Deleted && d.TaxClassID.HasValue).ToList();
                // Lines are grouped by tax class; classes without a processor, and classes whose
                // processor lacks the CommitTax method flag, are skipped.
                foreach (var group in details.GroupBy(d => d.TaxClassID.Value))
                {
                    var taxClass = GetTaxClass(group.Key);
                    if (taxClass == null || String.IsNullOrEmpty(taxClass.ProcessorType))
                        continue;
                    var processor = ProcessorFactory.Create<global::Fenrotor.Tax.Processor>(taxClass.ProcessorType, taxClass.ProcessorSettings);
                    if (!processor.SupportedMethods.HasFlag(global::Fenrotor.Tax.SupportedMethodFlag.CommitTax))
                        continue;
                    // The order and destination fields come from CreateRequest, so commitment
                    // requests and rate requests describe the order the same way.
                    var rateRequest = CreateRequest(salesOrder);
                    var request = new global::Fenrotor.Tax.TaxCommitmentRequest
                    {
                        OrderID = rateRequest.OrderID, UserID = rateRequest.UserID, PurchaseOrderNumber = rateRequest.PurchaseOrderNumber,
                        DestinationStreet = rateRequest.DestinationStreet, DestinationUnit = rateRequest.DestinationUnit, DestinationCity = rateRequest.DestinationCity,
                        DestinationSubdivisionCode = rateRequest.DestinationSubdivisionCode, DestinationPostalCode = rateRequest.DestinationPostalCode,
                        DestinationCountryCode = rateRequest.DestinationCountryCode, TaxExemptionNumber1 = rateRequest.TaxExemptionNumber1,
                        RequestDetails = group.Select(d => new global::Fenrotor.Tax.TaxRateRequestDetail { UniqueKey = d.SalesOrderDetailID.ToString(), SKU = d.SKU, Quantity = d.Quantity, Amount = d.TotalAmount, TaxCode = taxClass.TaxCode, TaxType = global::Fenrotor.Tax.TaxType.Product }).ToList(),
                        TotalAmount = group.Sum(d => d.TotalAmount),
                        TotalTaxAmount = group.Sum(d => d.TaxAmount),
                        TotalShippingAmount = salesOrder.TotalShippingAmount,
                        OrderDate = salesOrder.OrderDate
                    };
                    // Every group's request carries the order's whole TotalShippingAmount. A
                    // processor error propagates and stops the loop, and earlier groups stay
                    // committed.
                    processor.CommitTax(request);
                }
            }
        }

        /// <summary>
        /// Whether a VAT number has the form of an EU VAT number: a country prefix and 2 to 13
        /// letters or digits (spaces, dots and dashes are ignored). No remote register is asked.
        /// </summary>
        public bool ValidateEuropeVATNumber(string vatNumber)
        {
            // Null, empty or whitespace input is never valid.
            if (String.IsNullOrWhiteSpace(vatNumber))
                return false;
            // Uppercases with invariant rules, then strips whitespace, dots and dashes: "de
            // 123-456.789" becomes "DE123456789", which matches.
            string number = Regex.Replace(vatNumber.ToUpperInvariant(), @"[\s\.\-]", "");
            // The pattern is anchored at both ends, so any other character left after stripping,
            // such as a slash, makes the number invalid.
            return Regex.IsMatch(number, @"^(AT|BE|BG|CY|CZ|DE|DK|EE|EL|GR|ES|FI|FR|HR|HU|IE|IT|LT|LU|LV|MT|NL|PL|PT|RO|SE|SI|SK|XI)[0-9A-Z]{2,13}$");
        }
    }
}
