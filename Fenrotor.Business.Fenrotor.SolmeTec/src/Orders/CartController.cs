/*
 * Keeps one storefront cart per portal, a SalesOrder in Cart status found again through its
 * SalesOrderGUID in session and a cookie, along with the checkout payments held in session as a
 * list. Adding and changing lines goes through CalculateSalesOrderDetail and CalculateAll, which
 * price each line through promotions, then work out shipping, handling and tax for every order of
 * the set, roll the sellers' orders up into the primary one, and save it once it has an id.
 * Placing goes through ProcessPayments and PlaceOrder, which number, set the status of and save
 * every order of the set, then drop the cart cookie and the payment session. A cart is only
 * inserted with its first line, so the order GetSalesOrderFromCart returns may be unsaved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;

using DotNetNuke.Entities.Users;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// The customer's cart: an order in status Cart, found again by its SalesOrderGUID kept in a
    /// cookie (and the session); the payments being entered at checkout are kept in the session.
    /// Prices, shipping, handling and tax are worked out here; the placed order is paid through
    /// SalesPaymentController.
    /// </summary>
    public class CartController
    {
        /// <summary>
        /// The portal id is appended to both prefixes, so each portal has its own cart and
        /// payments; portal 3 uses the prefix followed by 3.
        /// </summary>
        private const string CartCookiePrefix = "SolmeTec_Cart_";
        private const string SalesPaymentSessionPrefix = "SolmeTec_SalesPayments_";
        /// <summary>
        /// The cookie expires this many days after it was last set; each SetCartGuid call moves the
        /// date forward.
        /// </summary>
        private const int CartCookieDays = 30;

        /// <summary>
        /// Single shared instance; it holds no state, as all cart state lives in the session,
        /// cookies and database.
        /// </summary>
        private static readonly CartController instance = new CartController();

        public static CartController Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Writes the files posted with a dynamic form (kept in its result as field/postedFile/data)
        /// into the folder, each under a new name the result then records as storageFileName.
        /// </summary>
        public void MovePostedFiles(string folder, XElement dynamicFormResult)
        {
            // With no form result there is nothing to write.
            if (dynamicFormResult == null)
                return;
            // ToList takes a snapshot because the loop removes data elements from the tree it
            // walks.
            foreach (var postedFile in dynamicFormResult.Elements("field").Elements("postedFile").ToList())
            {
                var data = postedFile.Element("data");
                // A postedFile without data, such as one moved on an earlier call, is skipped, so
                // a second run writes nothing new.
                if (data == null)
                    continue;
                // The folder is created only when a file is about to be written; CreateDirectory
                // does nothing when it already exists.
                System.IO.Directory.CreateDirectory(folder);
                // A new GUID name keeps uploads from colliding and keeps only the extension of the
                // posted name; with no fileName element the stored name has no extension.
                string storageFileName = Guid.NewGuid().ToString() + System.IO.Path.GetExtension((string)postedFile.Element("fileName") ?? "");
                // data holds the file as base64; text that is not valid base64 throws
                // FormatException before the element is changed.
                System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, storageFileName), System.Convert.FromBase64String(data.Value));
                // The bytes leave the XML once they are on disk, so the stored form result keeps
                // only the storage name.
                data.Remove();
                postedFile.SetElementValue("storageFileName", storageFileName);
            }
        }

        #region Cart identity

        /// <summary>
        /// Null outside a web request; every helper below checks it and then reads or writes
        /// nothing.
        /// </summary>
        private static HttpContext Context
        {
            get { return HttpContext.Current; }
        }

        /// <summary>
        /// Null when there is no request, no stored value, or the value does not parse as a GUID.
        /// </summary>
        private static Guid? GetCartGuid(int portalID)
        {
            string value = null;
            if (Context != null)
            {
                // The session is read first because it holds the id from the moment SetCartGuid
                // runs, while a cookie set in this response only appears in Request.Cookies on the
                // next request.
                if (Context.Session != null)
                    value = Context.Session[CartCookiePrefix + portalID] as string;
                if (value == null && Context.Request.Cookies[CartCookiePrefix + portalID] != null)
                    value = Context.Request.Cookies[CartCookiePrefix + portalID].Value;
            }
            Guid guid;
            return Guid.TryParse(value, out guid) ? guid : (Guid?)null;
        }

        /// <summary>
        /// The session answers within the current visit and the cookie carries the id to later
        /// ones.
        /// </summary>
        private static void SetCartGuid(int portalID, Guid guid)
        {
            if (Context == null)
                return;
            // Without a session for the request the cookie is the only place the id is kept.
            if (Context.Session != null)
                Context.Session[CartCookiePrefix + portalID] = guid.ToString();
            // HttpOnly keeps the cookie away from page scripts; Expires is reset to 30 days from
            // now on every call.
            var cookie = new HttpCookie(CartCookiePrefix + portalID, guid.ToString()) { Expires = DateTime.Now.AddDays(CartCookieDays), HttpOnly = true };
            Context.Response.Cookies.Set(cookie);
        }

        /// <summary>
        /// The cart of the current visitor; a new (unsaved) one when there is none.
        /// </summary>
        public SalesOrder GetSalesOrderFromCart(int portalID)
        {
            Guid? guid = GetCartGuid(portalID);
            SalesOrder salesOrder = guid.HasValue ? new SalesOrderController().GetSalesOrder(guid.Value) : null;
            // A stored id that finds no order, an order of another portal, or one that has left
            // Cart status is ignored, and a new cart is made instead.
            if (salesOrder != null && salesOrder.PortalID == portalID && salesOrder.Status == Global.SalesOrderStatusType.Cart)
                return salesOrder;

            var user = UserController.Instance.GetCurrentUserInfo();
            // Only a signed-in user (UserID above 0) is attached; the new order is not saved, so
            // its SalesOrderID stays 0 until a first line is added.
            salesOrder = CreateSalesOrder(portalID, null, null, null, user != null && user.UserID > 0 ? user : null, Context != null ? Context.Request.UserHostAddress : null, SalesOrderOriginType.Storefront);
            // Set again so the returned order is a cart whatever CreateSalesOrder chose.
            salesOrder.Status = Global.SalesOrderStatusType.Cart;
            return salesOrder;
        }

        public SalesOrderSet GetSalesOrderSetFromCart(int portalID)
        {
            return new SalesOrderSet(GetSalesOrderFromCart(portalID));
        }

        public SalesOrderSet GetSalesOrderSetFromCart(int portalID, bool calculate)
        {
            var salesOrderSet = GetSalesOrderSetFromCart(portalID);
            // The payments and user come from the session, so the totals include the payments
            // being entered.
            if (calculate)
                CalculateAll(salesOrderSet, GetSalesPaymentsFromSession(portalID), GetEffectiveUserFromSession(portalID), salesOrderSet.UserHostAddress, portalID);
            return salesOrderSet;
        }

        /// <summary>
        /// The user the cart belongs to, or null for a visitor's cart.
        /// </summary>
        public UserInfo GetUserFromCart(int portalID)
        {
            var salesOrder = GetSalesOrderFromCart(portalID);
            // A visitor's cart has no UserID and gives null.
            return salesOrder.UserID.HasValue ? UserController.GetUserById(portalID, salesOrder.UserID.Value) : null;
        }

        public UserInfo GetEffectiveUserFromSession(int portalID)
        {
            // Falls back to the signed-in user when the cart has no user, e.g. a visitor cart kept
            // after signing in.
            return GetUserFromCart(portalID) ?? UserController.Instance.GetCurrentUserInfo();
        }

        public void UpdateCartCookie(int portalID)
        {
            var salesOrder = GetSalesOrderFromCart(portalID);
            // Only a saved cart is remembered; the GUID of an unsaved one would find no order
            // later.
            if (salesOrder.SalesOrderID != 0)
                SetCartGuid(portalID, salesOrder.SalesOrderGUID);
        }

        public void DeleteCartCookie(int portalID)
        {
            if (Context == null)
                return;
            if (Context.Session != null)
                Context.Session.Remove(CartCookiePrefix + portalID);
            // An Expires date a day in the past makes the browser delete the cookie.
            Context.Response.Cookies.Set(new HttpCookie(CartCookiePrefix + portalID, "") { Expires = DateTime.Now.AddDays(-1) });
        }

        /// <summary>
        /// Starts a new cart: the old one is left to its order and the checkout payments are dropped.
        /// </summary>
        public void ResetCart(int portalID, UserInfo user, string userHostAddress)
        {
            // Only the session and cookie are cleared; the previous cart stays in the database in
            // Cart status but is no longer reached from this visitor.
            DeleteCartCookie(portalID);
            ClearSalesPaymentSession(portalID);
        }

        public List<SalesPayment> GetSalesPaymentsFromSession(int portalID)
        {
            // Without a session or a stored list a new empty list is returned, never null.
            var payments = Context != null && Context.Session != null ? Context.Session[SalesPaymentSessionPrefix + portalID] as List<SalesPayment> : null;
            return payments ?? new List<SalesPayment>();
        }

        public void SetSalesPaymentSession(int portalID, List<SalesPayment> salesPayments)
        {
            if (Context != null && Context.Session != null)
                Context.Session[SalesPaymentSessionPrefix + portalID] = salesPayments;
        }

        public void ClearSalesPaymentSession(int portalID)
        {
            if (Context != null && Context.Session != null)
                Context.Session.Remove(SalesPaymentSessionPrefix + portalID);
        }

        #endregion

        #region Orders and lines

        /// <summary>
        /// A new order (not saved) for the portal, in the current culture and the primary currency.
        /// </summary>
        public SalesOrder CreateSalesOrder(int portalID, int? sellerID, int? warehouseID, int? affiliateID, UserInfo user, string userHostAddress)
        {
            return CreateSalesOrder(portalID, sellerID, warehouseID, affiliateID, user, userHostAddress, SalesOrderOriginType.Storefront);
        }

        public SalesOrder CreateSalesOrder(int portalID, int? sellerID, int? warehouseID, int? affiliateID, UserInfo user, string userHostAddress, SalesOrderOriginType originType)
        {
            var currency = CurrencyController.Instance.GetCachedPrimaryCurrency(portalID);
            var now = DateTime.Now;
            // A walk-in sale starts as Pending and skips the cart; every other origin starts in
            // Cart status.
            var salesOrder = new SalesOrder
            {
                SalesOrderGUID = Guid.NewGuid(),
                PortalID = portalID,
                SellerID = sellerID,
                WarehouseID = warehouseID,
                AffiliateID = affiliateID,
                UserID = user != null && user.UserID > 0 ? user.UserID : (int?)null,
                OrderDate = now,
                Status = originType == SalesOrderOriginType.WalkIn ? Global.SalesOrderStatusType.Pending : Global.SalesOrderStatusType.Cart,
                Origin = (int)originType,
                SalesPaymentStatus = Global.SalesPaymentStatusType.Payment,
                CultureCode = Global.GetCurrentCulture(),
                CurrencyCultureCode = currency != null ? currency.CultureCode : Global.GetCurrentCulture(),
                ExchangeRate = 1m,
                UserHostAddress = userHostAddress,
                CreateDate = now,
                UpdateDate = now
            };
            // A signed-in user's name and email fill both billing and shipping; a visitor's order
            // leaves them unset for checkout.
            if (user != null && user.UserID > 0)
            {
                salesOrder.BillingFirstName = salesOrder.ShippingFirstName = user.FirstName;
                salesOrder.BillingLastName = salesOrder.ShippingLastName = user.LastName;
                salesOrder.BillingEmail = salesOrder.ShippingEmail = user.Email;
            }
            // A walk-in sale is the sales register's working order from the start (its lines are
            // posted to its id), so it is saved at once; a cart is saved with its first line.
            if (originType == SalesOrderOriginType.WalkIn)
                new SalesOrderController().Insert(salesOrder);
            return salesOrder;
        }

        /// <summary>
        /// Adds a product (or a part of a bundle, under <paramref name="parentSalesOrderDetail"/>) to
        /// the cart; the same product without options already in the cart gets the quantity added.
        /// Returns the lines added or changed.
        /// </summary>
        public List<SalesOrderDetail> AddProductToCart(int portalID, ProductVariant productVariant, ProductPart productPart, int quantity, DateTime? bookingStartDate, DateTime? bookingStopDate, XElement extension, UserInfo user, string userHostAddress, SalesOrderDetail parentSalesOrderDetail = null)
        {
            // A new cart is saved with its first line by the overload below.
            return AddProductToCart(portalID, productVariant, productPart, quantity, bookingStartDate, bookingStopDate, extension, user, userHostAddress, new SalesOrderSet(GetSalesOrderFromCart(portalID)), parentSalesOrderDetail, true);
        }

        /// <summary>
        /// As above, into the primary order of the given set (an order being edited rather than the
        /// visitor's cart); the order's totals are worked out again only when calculate is true.
        /// </summary>
        public List<SalesOrderDetail> AddProductToCart(int portalID, ProductVariant productVariant, ProductPart productPart, int quantity, DateTime? bookingStartDate, DateTime? bookingStopDate, XElement extension, UserInfo user, string userHostAddress, SalesOrderSet salesOrderSet, SalesOrderDetail parentSalesOrderDetail, bool calculate = true)
        {
            var salesOrder = salesOrderSet.SalesOrder;
            // A product page's form with no fields collects an empty element: no form answer.
            if (extension != null && !extension.HasElements)
                extension = null;
            if (salesOrder.SalesOrderID == 0 && salesOrder.Status == Global.SalesOrderStatusType.Cart)
            {
                // An empty cart (as GetSalesOrderFromCart gives it) is saved with its first line.
                salesOrder.UserHostAddress = userHostAddress;
                new SalesOrderController().Insert(salesOrder);
                // The cookie is set only once the order has an id, so the visitor comes back to
                // this saved cart.
                SetCartGuid(portalID, salesOrder.SalesOrderGUID);
            }
            SalesOrderDetail salesOrderDetail = null;
            // Only a plain product is merged into an existing line: a bundle part, a child line, a
            // form answer or a booking always gets a line of its own.
            if (productPart == null && parentSalesOrderDetail == null && extension == null && !bookingStartDate.HasValue)
            {
                // The existing line must be plain too and not a quote line; adding 2 of a variant
                // already in the cart with 3 gives one line of 5.
                salesOrderDetail = salesOrder.PrimarySalesOrderDetails.FirstOrDefault(d => d.ProductVariantID == productVariant.ProductVariantID
                    && d.DynamicFormResult == null && !d.BookingStartDate.HasValue && !d.ChildSalesOrderDetails.Any() && d.Status != Global.SalesOrderDetailStatus.Quote);
            }

            if (salesOrderDetail != null)
            {
                // PreviousQuantity records the count before the change, 3 in that example.
                salesOrderDetail.PreviousQuantity = salesOrderDetail.Quantity;
                salesOrderDetail.Quantity += quantity;
            }
            else
            {
                var now = DateTime.Now;
                // A quote variant's line gets status Quote, which keeps later adds from merging
                // into it; the recurring fields are filled only when RecurringInterval is above 0.
                salesOrderDetail = new SalesOrderDetail
                {
                    ProductVariantID = productVariant.ProductVariantID,
                    ProductPartID = productPart != null ? productPart.ProductPartID : (int?)null,
                    ProductName = productVariant.CachedProduct != null ? productVariant.CachedProduct.Name : null,
                    ProductVariantName = productVariant.Name,
                    SKU = productVariant.SKU,
                    Quantity = quantity,
                    PartQuantity = productPart != null ? productPart.Quantity : (int?)null,
                    TaxClassID = productVariant.TaxClassID,
                    RequireShipping = productVariant.RequireShipping,
                    Status = productVariant.SalesType == SalesType.Quote ? Global.SalesOrderDetailStatus.Quote : Global.SalesOrderDetailStatus.Active,
                    ShippingStatus = productVariant.RequireShipping ? ShippingStatusType.NotShipped : ShippingStatusType.NotRequired,
                    IsRecurring = productVariant.RecurringInterval > 0,
                    RecurringInterval = productVariant.RecurringInterval > 0 ? productVariant.RecurringInterval : (int?)null,
                    RecurringIntervalType = productVariant.RecurringInterval > 0 ? productVariant.RecurringIntervalType : (int?)null,
                    BookingStartDate = bookingStartDate,
                    BookingStopDate = bookingStopDate,
                    DynamicFormResult = extension,
                    CreateDate = now,
                    UpdateDate = now
                };
                // A bundle part is linked under its parent line and also added to the order's
                // lines, so CalculateAll prices it like any other.
                if (parentSalesOrderDetail != null)
                    parentSalesOrderDetail.ChildSalesOrderDetails.Add(salesOrderDetail);
                salesOrder.SalesOrderDetails.Add(salesOrderDetail);
            }

            // CalculateSalesOrderDetail prices from this cached variant, so it is set on merged
            // lines as well.
            salesOrderDetail.CachedProductVariant = productVariant;
            CalculateSalesOrderDetail(salesOrderDetail, salesOrder, user, userHostAddress, portalID);
            // With calculate false only this line is priced; a saved order is written but its
            // totals are not refreshed.
            if (calculate)
                CalculateAll(salesOrderSet, GetSalesPaymentsFromSession(portalID), user, userHostAddress, portalID);
            else if (salesOrder.SalesOrderID != 0)
                new SalesOrderController().Update(salesOrder);
            // Always one line: the new or the merged one.
            return new List<SalesOrderDetail> { salesOrderDetail };
        }

        public void DeleteProductFromCart(int portalID, int salesOrderDetailID, UserInfo user, string userHostAddress)
        {
            var salesOrder = GetSalesOrderFromCart(portalID);
            var salesOrderDetail = salesOrder.SalesOrderDetails.FirstOrDefault(d => d.SalesOrderDetailID == salesOrderDetailID);
            // An id not in the cart is ignored, and nothing is recalculated.
            if (salesOrderDetail == null)
                return;
            new SalesOrderDetailController().DeleteSalesOrderDetail(salesOrderDetail);
            CalculateAll(salesOrder, GetSalesPaymentsFromSession(portalID), user, userHostAddress, portalID);
        }

        /// <summary>
        /// Sets the quantities of the cart's lines (by SalesOrderDetailID); 0 removes a line. The
        /// parts of a bundle follow their line.
        /// </summary>
        public void UpdateProductFromCart(int portalID, Dictionary<int, int> quantities, List<SalesPayment> salesPayments, UserInfo user, string userHostAddress)
        {
            var salesOrder = GetSalesOrderFromCart(portalID);
            var salesOrderDetailController = new SalesOrderDetailController();
            foreach (var pair in quantities)
            {
                var salesOrderDetail = salesOrder.SalesOrderDetails.FirstOrDefault(d => d.SalesOrderDetailID == pair.Key);
                // Unknown ids and lines of a locked order are skipped; the other pairs still
                // apply.
                if (salesOrderDetail == null || salesOrderDetail.SalesOrder.OrderLocked)
                    continue;
                // Zero or a negative quantity deletes the line instead of storing it.
                if (pair.Value <= 0)
                {
                    salesOrderDetailController.DeleteSalesOrderDetail(salesOrderDetail);
                    continue;
                }
                salesOrderDetail.PreviousQuantity = salesOrderDetail.Quantity;
                salesOrderDetail.Quantity = pair.Value;
                // Each bundle part follows its parent: a part with PartQuantity 2 under a line set
                // to 3 becomes 6, and a part with no PartQuantity counts 1 per unit.
                foreach (var child in salesOrderDetail.ChildSalesOrderDetails)
                    child.Quantity = (child.PartQuantity ?? 1) * pair.Value;
            }
            CalculateAll(salesOrder, salesPayments, user, userHostAddress, portalID);
        }

        public void UpdateSalesOrderDetail(int portalID, SalesOrderDetail salesOrderDetail, UserInfo user, string userHostAddress, bool calculate)
        {
            salesOrderDetail.UpdateDate = DateTime.Now;
            // Without recalculation, or for a line with no order, only the line itself is saved.
            if (calculate && salesOrderDetail.SalesOrder != null)
                CalculateAll(salesOrderDetail.SalesOrder, GetSalesPaymentsFromSession(portalID), user, userHostAddress, portalID);
            else
                new SalesOrderDetailController().Update(salesOrderDetail);
        }

        #endregion

        #region Calculation

        /// <summary>
        /// Prices a product for a quantity: the promotions that apply set its PromotionPrice.
        /// </summary>
        public void CalculateProduct(ProductVariant productVariant, ProductPart productPart, int quantity, DateTime? bookingStartDate, DateTime? bookingStopDate, XElement extension, UserInfo user, string userHostAddress, int portalID)
        {
            if (productVariant == null)
                return;
            // The promotion result is written onto the variant object, whose Price and
            // SellingPrice CalculateSalesOrderDetail then reads.
            new SalesPromotionController().CalculateProductPromotion(productVariant, quantity, bookingStartDate, bookingStopDate, extension, portalID, user, userHostAddress);
        }

        /// <summary>
        /// Prices a product, or a part of one, for a quantity without booking dates or extension.
        /// </summary>
        public void CalculateProduct(ProductVariant productVariant, int quantity, UserInfo userInfo, string userHostAddress, int portalID, ProductPart productPart = null)
        {
            this.CalculateProduct(productVariant, productPart, quantity, null, null, null, userInfo, userHostAddress, portalID);
        }

        /// <summary>
        /// Prices one line in place: repriced from its variant unless the order is locked, then
        /// Amount and TotalAmount are derived from Price, Quantity and DiscountAmount.
        /// </summary>
        private void CalculateSalesOrderDetail(SalesOrderDetail salesOrderDetail, SalesOrder salesOrder, UserInfo user, string userHostAddress, int portalID)
        {
            var productVariant = salesOrderDetail.CachedProductVariant;
            // A locked order keeps the line's stored Price and DiscountAmount, as does a line with
            // no cached variant; both are still totalled below.
            if (productVariant != null && !salesOrder.OrderLocked)
            {
                CalculateProduct(productVariant, salesOrderDetail.ProductPart, salesOrderDetail.Quantity, salesOrderDetail.BookingStartDate, salesOrderDetail.BookingStopDate, salesOrderDetail.DynamicFormResult, user, userHostAddress, portalID);
                salesOrderDetail.Price = productVariant.Price;
                // The discount per unit is how far the selling price falls below the list price,
                // never negative: price 20, selling price 15 and quantity 3 give 15.
                salesOrderDetail.DiscountAmount = System.Math.Max(0m, productVariant.Price - productVariant.SellingPrice) * salesOrderDetail.Quantity;
            }
            // Free, gift and replacement lines are discounted by their whole amount, so their
            // TotalAmount is 0, even on a locked order.
            if (salesOrderDetail.IsFree || salesOrderDetail.IsGift || salesOrderDetail.IsReplacement)
                salesOrderDetail.DiscountAmount = salesOrderDetail.Price * salesOrderDetail.Quantity;
            salesOrderDetail.Amount = salesOrderDetail.Price * salesOrderDetail.Quantity;
            // Price 20 and quantity 3 give Amount 60; with DiscountAmount 15, TotalAmount is 45.
            salesOrderDetail.TotalAmount = salesOrderDetail.Amount - salesOrderDetail.DiscountAmount;
        }

        public void CalculateAll(SalesOrder salesOrder, List<SalesPayment> salesPayments, UserInfo user, string userHostAddress, int portalID)
        {
            CalculateAll(new SalesOrderSet(salesOrder), salesPayments, user, userHostAddress, portalID);
        }

        public void CalculateSalesOrder(SalesOrderSet salesOrderSet, List<SalesPayment> salesPayments, UserInfo user, string userHostAddress, int portalID)
        {
            CalculateAll(salesOrderSet, salesPayments, user, userHostAddress, portalID);
        }

        public void CalculateSalesOrder(SalesOrder salesOrder, List<SalesPayment> salesPayments, UserInfo user, string userHostAddress, int portalID)
        {
            CalculateAll(salesOrder, salesPayments, user, userHostAddress, portalID);
        }

        /// <summary>
        /// Works out each order of the set: line prices, subtotal, shipping by its shipping method,
        /// handling by the seller's handling method, tax by the tax classes, total and the payments
        /// received; then adds the sellers' orders up into the primary order and saves what is saved.
        /// </summary>
        public void CalculateAll(SalesOrderSet salesOrderSet, List<SalesPayment> salesPayments, UserInfo user, string userHostAddress, int portalID)
        {
            var shippingMethodController = new ShippingMethodController();
            var handlingMethodController = new HandlingMethodController();
            var taxClassController = new TaxClassController();
            // The portal configuration is read once for all orders of the set.
            var configuration = new ConfigurationController().GetCachedConfigurationByPortal(portalID);

            foreach (var salesOrder in salesOrderSet.SalesOrders)
            {
                // Deleted lines stay in the set but are left out of pricing and every total.
                var details = salesOrder.SalesOrderDetails.Where(d => d.Status != Global.SalesOrderDetailStatus.Deleted).ToList();
                foreach (var salesOrderDetail in details)
                    CalculateSalesOrderDetail(salesOrderDetail, salesOrder, user, userHostAddress, portalID);

                salesOrder.SubTotalAmount = details.Sum(d => d.TotalAmount);
                // Shipping is required only when shipping is on for the portal and at least one
                // live line needs it.
                salesOrder.RequireShipping = configuration.ShippingActive && details.Any(d => d.RequireShipping);

                // With shipping not required or no method chosen, no method is looked up and the
                // amount becomes 0.
                ShippingMethod shippingMethod = salesOrder.RequireShipping && salesOrder.ShippingMethodID.HasValue ? shippingMethodController.GetShippingMethod(salesOrder.ShippingMethodID.Value) : null;
                // A locked order keeps its stored shipping and handling amounts, while tax below
                // is still worked out again.
                if (!salesOrder.OrderLocked)
                    salesOrder.ShippingAmount = shippingMethod != null ? shippingMethodController.CalculateRate(shippingMethod, salesOrder) : 0m;

                HandlingMethod handlingMethod = configuration.HandlingActive ? handlingMethodController.GetActiveHandlingMethodBySeller(portalID, salesOrder.SellerID) : null;
                // The handling method id is refreshed even on a locked order; only the amount is
                // kept.
                salesOrder.HandlingMethodID = handlingMethod != null ? handlingMethod.HandlingMethodID : (int?)null;
                if (!salesOrder.OrderLocked)
                    salesOrder.HandlingAmount = handlingMethod != null ? handlingMethodController.CalculateAmount(handlingMethod, salesOrder) : 0m;

                // Runs after shipping and handling are set and receives both methods along with
                // the order.
                taxClassController.CalculateTax(salesOrder, shippingMethod, handlingMethod, portalID);

                // Negative sums are floored: a subtotal of 10 with other totals summing to -15
                // gives 0, not -5.
                salesOrder.TotalAmount = System.Math.Max(0m, salesOrder.SubTotalAmount + salesOrder.TotalShippingAmount + salesOrder.TotalHandlingAmount + salesOrder.TotalTaxAmount);
            }

            var primary = salesOrderSet.SalesOrder;
            var children = primary.SalesOrders.ToList();
            // When the set has sellers' orders under the primary one, the primary's own figures
            // are overwritten with their sums.
            if (children.Count > 0)
            {
                primary.SubTotalAmount = children.Sum(so => so.SubTotalAmount);
                primary.ShippingAmount = children.Sum(so => so.ShippingAmount);
                primary.ShippingDiscountAmount = children.Sum(so => so.ShippingDiscountAmount);
                primary.ShippingTaxAmount = children.Sum(so => so.ShippingTaxAmount);
                primary.HandlingAmount = children.Sum(so => so.HandlingAmount);
                primary.HandlingDiscountAmount = children.Sum(so => so.HandlingDiscountAmount);
                primary.HandlingTaxAmount = children.Sum(so => so.HandlingTaxAmount);
                primary.TaxAmount1 = children.Sum(so => so.TaxAmount1);
                primary.TaxAmount2 = children.Sum(so => so.TaxAmount2);
                primary.TaxAmount3 = children.Sum(so => so.TaxAmount3);
                primary.TaxAmount4 = children.Sum(so => so.TaxAmount4);
                primary.TaxAmount5 = children.Sum(so => so.TaxAmount5);
                primary.TaxDiscountAmount = children.Sum(so => so.TaxDiscountAmount);
                primary.TotalAmount = children.Sum(so => so.TotalAmount);
                primary.RequireShipping = children.Any(so => so.RequireShipping);
            }

            // Counts the session payments that are not voided and are either approved or not plain
            // payments, plus approved, unvoided payments already saved on the order that are not
            // in the session list.
            primary.TotalPaymentReceived = (salesPayments ?? new List<SalesPayment>()).Where(p => !p.Voided && (p.IsApproval || p.PaymentType != (int)SalesPaymentType.Payment)).Sum(p => p.Amount)
                + primary.SalesPayments.Where(p => p.IsApproval && !p.Voided && p.SalesPaymentID != 0 && (salesPayments == null || !salesPayments.Contains(p))).Sum(p => p.Amount);

            // Only a saved order is written; an unsaved cart keeps its totals in memory.
            if (primary.SalesOrderID != 0)
            {
                primary.UpdateDate = DateTime.Now;
                new SalesOrderController().Update(primary);
            }
        }

        #endregion

        #region Placing and paying

        public bool ProcessCheckoutPayment(SalesOrder salesOrder, List<SalesPayment> salesPayments, UserInfo user, int portalID, string returnUrl, string cancelUrl, string notificationUrl, bool returnPostBack, HttpContext context = null)
        {
            return ProcessCheckoutPayment(new SalesOrderSet(salesOrder), salesPayments, user, portalID, returnUrl, cancelUrl, notificationUrl, returnPostBack, context);
        }

        /// <summary>
        /// Places the cart as an order and takes its payments: each payment goes to the gateway of
        /// its payment method (purchase, or authorization when the credit card transaction type
        /// says so); payments of offline methods are recorded. Returns false when a payment is
        /// declined or waits on the gateway's hosted page; the order then stays in the cart. The
        /// hosted page sends the buyer back to returnUrl (cancelUrl when cancelled), where the
        /// template calls this again with returnPostBack set; with a context, the buyer is sent to
        /// the page.
        /// </summary>
        public bool ProcessCheckoutPayment(SalesOrderSet salesOrderSet, List<SalesPayment> salesPayments, UserInfo user, int portalID, string returnUrl, string cancelUrl, string notificationUrl, bool returnPostBack, HttpContext context = null)
        {
            return ProcessPayments(salesOrderSet, salesPayments, portalID, Global.SalesOrderStatusType.Ordered, returnUrl, cancelUrl, notificationUrl, returnPostBack, context);
        }

        public bool ProcessManageOrderPayment(SalesOrderSet salesOrderSet, List<SalesPayment> salesPayments, UserInfo user, int portalID, string returnUrl, string cancelUrl, string notificationUrl, bool returnPostBack)
        {
            // A cart being managed is placed as Ordered; any other order keeps its current status.
            return ProcessPayments(salesOrderSet, salesPayments, portalID, salesOrderSet.Status == Global.SalesOrderStatusType.Cart ? Global.SalesOrderStatusType.Ordered : salesOrderSet.Status, returnUrl, cancelUrl, notificationUrl, returnPostBack, null);
        }

        /// <summary>
        /// Places a register sale: complete when paid in full, else invoiced (its rights and points wait for the payment).
        /// </summary>
        public bool ProcessRegisterPayment(SalesOrderSet salesOrderSet)
        {
            // Only payments not yet saved are processed, and the set is placed as Completed first.
            bool placed = ProcessPayments(salesOrderSet, salesOrderSet.SalesOrder.SalesPayments.Where(p => p.SalesPaymentID == 0).ToList(), salesOrderSet.PortalID, Global.SalesOrderStatusType.Completed, null, null, null, false, null);
            // A register sale not paid in full is placed again as Invoice, keeping the payment
            // status ProcessPayments set.
            if (placed && salesOrderSet.SalesPaymentStatus != Global.SalesPaymentStatusType.Received)
                PlaceOrder(salesOrderSet, Global.SalesOrderStatusType.Invoice, salesOrderSet.SalesPaymentStatus, salesOrderSet.PortalID);
            return placed;
        }

        public bool ProcessPurchaseOrder(SalesOrder salesOrder, int portalID, HttpContext context = null)
        {
            return ProcessPurchaseOrder(new SalesOrderSet(salesOrder), portalID, context);
        }

        /// <summary>
        /// Places the order to be paid later against its purchase order number.
        /// </summary>
        public bool ProcessPurchaseOrder(SalesOrderSet salesOrderSet, int portalID, HttpContext context = null)
        {
            // No payment is taken; the order is placed as an invoice still awaiting payment,
            // always returning true.
            PlaceOrder(salesOrderSet, Global.SalesOrderStatusType.Invoice, Global.SalesPaymentStatusType.Payment, portalID);
            return true;
        }

        public bool ProcessQuotedOrder(SalesOrder salesOrder, int portalID, HttpContext context = null)
        {
            return ProcessQuotedOrder(new SalesOrderSet(salesOrder), portalID, context);
        }

        /// <summary>
        /// Sends the order as a request for a quote.
        /// </summary>
        public bool ProcessQuotedOrder(SalesOrderSet salesOrderSet, int portalID, HttpContext context = null)
        {
            // Placed as Quoted with no payment taken; always returns true.
            PlaceOrder(salesOrderSet, Global.SalesOrderStatusType.Quoted, Global.SalesPaymentStatusType.Payment, portalID);
            return true;
        }

        /// <summary>
        /// Shared by every placing path: saves the order, runs each payment not yet done, and
        /// places the set only when none failed.
        /// </summary>
        private bool ProcessPayments(SalesOrderSet salesOrderSet, List<SalesPayment> salesPayments, int portalID, int placedStatus, string returnUrl, string cancelUrl, string notificationUrl, bool returnPostBack, HttpContext context)
        {
            var salesOrder = salesOrderSet.SalesOrder;
            var salesPaymentController = new SalesPaymentController();
            // The order is saved first so that it has an id when its payments are processed.
            if (salesOrder.SalesOrderID == 0)
                new SalesOrderController().Insert(salesOrder);

            bool declined = false;
            string redirectUrl = null;
            foreach (var givenPayment in salesPayments ?? new List<SalesPayment>())
            {
                // A payment recorded on an earlier request is done (approved, declined, offline), but for
                // one waiting on the gateway's page when the buyer returns from it: the order's own row.
                var salesPayment = givenPayment.SalesPaymentID == 0 ? givenPayment : salesOrder.SalesPayments.FirstOrDefault(p => p.SalesPaymentID == givenPayment.SalesPaymentID);
                // Skipped: ids not on this order, and saved payments unless this is the return
                // from the gateway's page and the payment is still pending.
                if (salesPayment == null || salesPayment.SalesPaymentID != 0 && !(returnPostBack && salesPayment.PaymentGatewayResponseCode == (int)PaymentGatewayResponseCodeType.Pending))
                    continue;
                // An amount of 0 means pay the balance, so the order's BalanceDue is charged
                // instead.
                salesPayment.Amount = salesPayment.Amount == 0m ? salesOrder.BalanceDue : salesPayment.Amount;
                if (!salesPaymentController.Process(salesPayment, salesOrder, portalID, returnUrl, cancelUrl, notificationUrl, returnPostBack, context))
                {
                    declined = true;
                    // Only the first redirect URL among failed payments is kept; later payments
                    // are still processed.
                    redirectUrl = redirectUrl ?? salesPayment.PaymentGatewayPaymentRedirectUrl;
                }
            }
            if (declined)
            {
                // endResponse false lets the request run on, so this method still returns false
                // after the redirect is set.
                if (context != null && !String.IsNullOrEmpty(redirectUrl))
                    context.Response.Redirect(redirectUrl, false);
                return false;
            }

            // Recomputed from the order's payments: only approved, unvoided ones count.
            salesOrder.TotalPaymentReceived = salesOrder.SalesPayments.Where(p => p.IsApproval && !p.Voided).Sum(p => p.Amount);
            // With a total of 100, 40 received gives PartiallyPaid, 100 or more gives Received,
            // and 0 gives Payment.
            int paymentStatus = salesOrder.TotalPaymentReceived >= salesOrder.TotalAmount ? Global.SalesPaymentStatusType.Received
                : salesOrder.TotalPaymentReceived > 0m ? Global.SalesPaymentStatusType.PartiallyPaid : Global.SalesPaymentStatusType.Payment;
            PlaceOrder(salesOrderSet, placedStatus, paymentStatus, portalID);
            return true;
        }

        /// <summary>
        /// Numbers, sets status and dates on, and saves every order of the set, inserting those
        /// still without an id.
        /// </summary>
        private void PlaceOrder(SalesOrderSet salesOrderSet, int status, int paymentStatus, int portalID)
        {
            var salesOrderController = new SalesOrderController();
            // The primary order comes first, then each seller's order, all with the same status
            // and payment status.
            foreach (var salesOrder in new[] { salesOrderSet.SalesOrder }.Concat(salesOrderSet.SalesOrder.SalesOrders).ToList())
            {
                // An order that already has a number keeps it, so placing again does not renumber
                // it.
                if (String.IsNullOrEmpty(salesOrder.SalesOrderNumber))
                    salesOrder.SalesOrderNumber = salesOrderController.GetNextSalesOrderNumber(portalID);
                salesOrder.Status = status;
                salesOrder.SalesPaymentStatus = paymentStatus;
                salesOrder.OrderDate = DateTime.Now;
                salesOrder.UpdateDate = DateTime.Now;
                if (salesOrder.SalesOrderID == 0)
                    salesOrderController.Insert(salesOrder);
                else
                    salesOrderController.Update(salesOrder);
            }
            // Once placed as anything but a cart, the cart cookie and checkout payments are
            // dropped so the next visit starts a new cart.
            if (status != Global.SalesOrderStatusType.Cart)
            {
                DeleteCartCookie(portalID);
                ClearSalesPaymentSession(portalID);
            }
        }

        #endregion
    }
}
