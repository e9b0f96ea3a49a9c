using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Fenrotor.Host.Tests
{
    /// <summary>The store's Web API services (Fenrotor.Dnn.SolmeTec Services/) at DesktopModules/SolmeTec/API/..., called as the
    /// modules' pages do: the module and tab in headers, the page's anti-forgery token on writes. Page 14 of
    /// host/site.xml (Account) holds the account modules.</summary>
    public partial class HostTests
    {
        private const string AccountPage = "Default.aspx?tabid=14";

        /// <summary>Calls a store service for the given module; returns the status code and the body.</summary>
        private (HttpStatusCode Status, string Body) CallService(string method, string path, int moduleId, int tabId, string json = null, bool token = true)
        {
            var request = (HttpWebRequest)WebRequest.Create(HostFixture.BaseUrl + "DesktopModules/SolmeTec/API/" + path);
            request.CookieContainer = host.Cookies;
            request.Method = method;
            request.Headers["ModuleId"] = moduleId.ToString();
            request.Headers["TabId"] = tabId.ToString();
            var cookie = host.Cookies.GetCookies(new Uri(HostFixture.BaseUrl))["__RequestVerificationToken"];
            if (token && cookie != null) request.Headers["RequestVerificationToken"] = cookie.Value;
            if (json != null)
            {
                request.ContentType = "application/json";
                using (var stream = request.GetRequestStream()) { var bytes = Encoding.UTF8.GetBytes(json); stream.Write(bytes, 0, bytes.Length); }
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException ex) when (ex.Response != null) { response = (HttpWebResponse)ex.Response; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return (response.StatusCode, reader.ReadToEnd());
        }

        /// <summary>Places an order with a card, as the purchase test does; returns its number and GUID.</summary>
        private (string Number, string Guid) BuyWithACard()
        {
            AddToCart(1);
            string page = PlaceOrderWithACard(ReviewOrder("Note"));
            Assert.Contains("Order Confirmation", page);
            string last = "FROM SolmeTec_SalesOrder WHERE SalesOrderID = (SELECT MAX(SalesOrderID) FROM SolmeTec_SalesOrder WHERE SalesOrderNumber IS NOT NULL)";
            return (host.Scalar("SELECT SalesOrderNumber " + last), host.Scalar("SELECT SalesOrderGUID " + last));
        }

        [Fact]
        public void ACustomersPaidOrdersAppearUnderManageOrder()
        {
            StockStore();
            var first = BuyWithACard();
            var (number, guid) = BuyWithACard();

            // The order history lists both with their lines; a GUID opens the order itself.
            var list = CallService("GET", "ManageOrder/ViewModel?salesOrderPageViewSize=1000", 21, 14);
            Assert.Equal(HttpStatusCode.OK, list.Status);
            Assert.Contains("\"SalesOrderNumber\":\"" + first.Number + "\"", list.Body);
            Assert.Contains("\"SalesOrderNumber\":\"" + number + "\"", list.Body);
            Assert.Contains("\"Name\":\"Green tea\"", list.Body);
            var detail = CallService("GET", "ManageOrder/ViewModel?salesOrderGUID=" + guid, 21, 14);
            Assert.Contains("\"ListView\":false", detail.Body);
            Assert.Contains("\"SalesOrderNumber\":\"" + number + "\"", detail.Body);

            // Email sends its receipt again; Reorder copies the lines of products counted in units to the cart.
            host.Get(AccountPage);
            string body = "{\"SalesOrderGUID\":\"" + guid + "\"}";
            Assert.Equal(HttpStatusCode.OK, CallService("PUT", "ManageOrder/Email", 21, 14, body).Status);
            Assert.Contains(Directory.GetFiles(Path.Combine(host.HostDir, "App_Data", "Mail"), "*.eml").Select(File.ReadAllText), m => m.Contains("Subject: Store order " + number));
            try
            {
                host.Execute("UPDATE SolmeTec_ProductVariant SET InventoryUnitType = 1; UPDATE SolmeTec_SalesOrder SET Status = 9 WHERE Status = 3");
                Assert.Equal(HttpStatusCode.OK, CallService("PUT", "ManageOrder/Reorder", 21, 14, body).Status);
                Assert.Equal("1", host.Scalar("SELECT COUNT(*) FROM SolmeTec_SalesOrderDetail d JOIN SolmeTec_SalesOrder o ON o.SalesOrderID = d.SalesOrderID WHERE o.Status = 3 AND o.UserID = 1 AND d.SKU = 'TEA-GREEN'"));
            }
            finally
            {
                host.Execute("UPDATE SolmeTec_ProductVariant SET InventoryUnitType = 0; UPDATE SolmeTec_SalesOrder SET Status = 9 WHERE Status = 3");
            }

            // An order that is not the user's is refused, and the service answers only its own module.
            Assert.Equal(HttpStatusCode.BadRequest, CallService("GET", "ManageOrder/ViewModel?salesOrderGUID=" + Guid.NewGuid(), 21, 14).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, CallService("GET", "ManageOrder/ViewModel", 22, 14).Status);
        }

        /// <summary>An order placed on a purchase order (the configuration's order method) leaves its total due; Manage Order takes a card
        /// for it and pays the balance, answering the confirmation's address.</summary>
        [Fact]
        public void AnOrdersBalanceIsPaidFromTheOrderHistory()
        {
            StockStore();
            host.Execute("UPDATE SolmeTec_Configuration SET SalesOrderMethodsPurchaseOrderActive = 1");
            host.Restart();
            try
            {
                AddToCart(1);
                string page = ReviewOrder("Note");
                page = Submit("Default.aspx?tabid=12", page, f => { Set(f, "$SalesOrderMethodsRadioButtonList", "1"); f["__EVENTTARGET"] = f.Keys.First(k => k.EndsWith("$SalesOrderMethodsRadioButtonList")); });
                Assert.Contains("Order Confirmation", Submit("Default.aspx?tabid=12", page, f => { Set(f, "$PurchaseOrderNumberTextBox", "PO-7"); f[Regex.Match(page, "name=\"([^\"]*PlaceOrderDnnRadButton)\"").Groups[1].Value] = "Place order"; }));
                string guid = host.Scalar("SELECT SalesOrderGUID FROM SolmeTec_SalesOrder WHERE PurchaseOrderNumber = 'PO-7'");

                host.Get(AccountPage);
                Assert.Equal(HttpStatusCode.OK, CallService("POST", "ManageOrder/SalesPayment", 21, 14, "{\"SalesOrderGUID\":\"" + guid + "\",\"PaymentMethod\":3,\"CreditCardNumber\":\"4111111111111111\",\"CreditCardCvv\":\"123\",\"CreditCardExpiryMonth\":12,\"CreditCardExpiryYear\":" + (DateTime.Now.Year + 2) + "}").Status);
                var paid = CallService("PUT", "ManageOrder/SalesOrderSet", 21, 14, "{\"SalesOrderGUID\":\"" + guid + "\",\"Operation\":\"Submit\"}");
                Assert.True(paid.Status == HttpStatusCode.OK, paid.Body);
                Assert.Matches("(?i)\"ConfirmationUrl\":\"[^\"]*Confirmation[^\"]*" + guid, paid.Body);
                Assert.Equal("0", host.Scalar("SELECT TotalAmount - TotalPaymentReceived FROM SolmeTec_SalesOrder WHERE PurchaseOrderNumber = 'PO-7'"));
            }
            finally
            {
                host.Execute("UPDATE SolmeTec_Configuration SET SalesOrderMethodsPurchaseOrderActive = 0");
                host.Restart();
            }
        }

        [Fact]
        public void AFavoriteIsAddedListedAndRemoved()
        {
            StockStore();
            host.Get(AccountPage); // the page gives the anti-forgery token
            string product = host.Scalar("SELECT ProductID FROM SolmeTec_ProductVariant WHERE SKU = 'TEA-GREEN'");
            string body = "{\"ProductID\":" + product + "}";

            // Without the page's token the write is refused; with it, posting twice keeps one favourite.
            Assert.Equal(HttpStatusCode.Unauthorized, CallService("POST", "Favorite/Product", 22, 14, body, token: false).Status);
            Assert.Equal(HttpStatusCode.OK, CallService("POST", "Favorite/Product", 22, 14, body).Status);
            Assert.Equal(HttpStatusCode.OK, CallService("POST", "Favorite/Product", 22, 14, body).Status);
            Assert.Equal("1", host.Scalar("SELECT COUNT(*) FROM SolmeTec_Favorite WHERE UserID = 1 AND ProductID = " + product));
            string model = CallService("GET", "ManageFavorite/ViewModel", 22, 14).Body;
            Assert.Contains("\"ProductID\":" + product + ",\"Product\":{\"ProductID\":" + product + ",\"Name\":\"Green tea\"", model);
            // An unknown product is refused as an anonymous caller is.
            Assert.Equal(HttpStatusCode.Unauthorized, CallService("POST", "Favorite/Product", 22, 14, "{\"ProductID\":-5}").Status);

            Assert.Equal(HttpStatusCode.OK, CallService("DELETE", "Favorite/Product", 22, 14, body).Status);
            Assert.Contains("\"Favorites\":[]", CallService("GET", "ManageFavorite/ViewModel", 22, 14).Body);
            // Products clears them all.
            CallService("POST", "Favorite/Product", 22, 14, body);
            Assert.Equal(HttpStatusCode.OK, CallService("DELETE", "Favorite/Products", 22, 14).Status);
            Assert.Equal("0", host.Scalar("SELECT COUNT(*) FROM SolmeTec_Favorite WHERE UserID = 1"));
        }

        [Fact]
        public void TheProductServicesFindTheStockedProduct()
        {
            StockStore();
            string product = host.Scalar("SELECT ProductID FROM SolmeTec_ProductVariant WHERE SKU = 'TEA-GREEN'");

            var variants = CallService("POST", "ProductVariants/Search", 13, 10, "{\"ProductID\":" + product + "}");
            Assert.Equal(HttpStatusCode.OK, variants.Status);
            Assert.Contains("\"SKU\":\"TEA-GREEN\"", variants.Body);
            Assert.Contains("\"CombinedSellingPrice\":8.0", variants.Body);

            // The lookup answers the store's admin module by name, and no storefront module.
            var lookup = CallService("POST", "Products/Lookup", 9, 8, "{\"Query\":\"Green tea\",\"MaxItems\":10}");
            Assert.Contains("\"ProductID\":" + product + ",\"Name\":\"Green tea\"", lookup.Body);
            Assert.Equal(HttpStatusCode.Unauthorized, CallService("POST", "Products/Lookup", 13, 10, "{\"Query\":\"Green tea\",\"MaxItems\":10}").Status);

            // The search reads DNN's search index, which the host's crawler fills from the product
            // detail module every minute.
            string found = "";
            for (int i = 0; i < 150 && !found.Contains("\"ProductID\":" + product + ",\"Name\":\"Green tea\""); i++, System.Threading.Thread.Sleep(1000))
                found = CallService("POST", "Products/Search", 13, 10, "{\"Query\":\"Green\",\"MaxItems\":10}").Body;
            Assert.Contains("\"ProductID\":" + product + ",\"Name\":\"Green tea\"", found);
            Assert.DoesNotContain("Black tea", found);
        }

        [Fact]
        public void AWishListLineIsSavedForTheUser()
        {
            StockStore();
            host.Get(AccountPage);
            string variant = host.Scalar("SELECT ProductVariantID FROM SolmeTec_ProductVariant WHERE SKU = 'TEA-GREEN'");

            var saved = CallService("POST", "WishListDetail/WishListDetail", 13, 10, "{\"ProductVariantID\":" + variant + ",\"DesiredQuantity\":3}");
            Assert.Equal(HttpStatusCode.OK, saved.Status);
            string id = Regex.Match(saved.Body, "\"WishListDetailID\":(\\d+)").Groups[1].Value;
            Assert.Equal("3|" + variant + "|1", host.Scalar("SELECT d.DesiredQuantity || '|' || d.ProductVariantID || '|' || w.UserID FROM SolmeTec_WishListDetail d JOIN SolmeTec_WishList w ON w.WishListID = d.WishListID WHERE d.WishListDetailID = " + id));
        }

        /// <summary>A walk-in sale at the sales register: a new sale, two lines, a cash payment, place order, then its receipt mailed;
        /// the black tea's right goes to the paid sale's customer, none to a sale left unpaid (invoiced).</summary>
        [Fact]
        public void TheSalesRegisterSellsForCash()
        {
            StockStorefront();
            string now = "'" + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            host.Execute("INSERT INTO SolmeTec_RightDefinition (PortalID, Name, CreateDate, UpdateDate) VALUES (0, '<locale en-US=\"Tea club\" />', " + now + ", " + now + ")");
            host.Execute("UPDATE SolmeTec_ProductVariant SET RightDefinitionID = (SELECT MAX(RightDefinitionID) FROM SolmeTec_RightDefinition) WHERE SKU = 'TEA-BLACK'");
            host.Execute("INSERT INTO SolmeTec_Right (PortalID, RightDefinitionID, ProductVariantID, Code, CreateDate, UpdateDate) SELECT 0, RightDefinitionID, ProductVariantID, 'TEA-' || c.n, " + now + ", " + now + " FROM SolmeTec_ProductVariant, (SELECT 1 AS n UNION SELECT 2) c WHERE SKU = 'TEA-BLACK'");
            host.Restart(); // the register reads the variant (its right definition) from the store's cache
            host.Get(AccountPage);
            // The cashier's new customer, then the sale for that customer.
            string customer = Regex.Match(CallService("POST", "SalesRegister/User", 25, 14, "{\"Username\":\"walkin\",\"FirstName\":\"Walk\",\"LastName\":\"In\",\"Email\":\"walkin@example.com\"}").Body, "\"UserID\":(\\d+)").Groups[1].Value;
            Assert.NotEmpty(customer);
            Func<string, string[], (string, string)> sell = (paid, lines) =>
            {
                string made = CallService("POST", "SalesRegister/SalesOrder", 25, 14, "{\"UserID\":" + customer + "}").Body;
                string madeId = Regex.Match(made, "\"SalesOrderID\":(\\d+)").Groups[1].Value;
                foreach (var line in lines)
                    Assert.Equal(HttpStatusCode.OK, CallService("POST", "SalesRegister/SalesOrderDetail", 25, 14, "{\"SalesOrderID\":" + madeId + ",\"ProductVariantID\":" + host.Scalar("SELECT ProductVariantID FROM SolmeTec_ProductVariant WHERE SKU = '" + line.Split('|')[0] + "'") + ",\"Quantity\":" + line.Split('|')[1] + "}").Status);
                if (paid != null)
                    Assert.Equal(HttpStatusCode.OK, CallService("POST", "SalesRegister/SalesPayment", 25, 14, "{\"SalesOrderID\":" + madeId + ",\"PaymentMethod\":9,\"Amount\":" + paid + ",\"TransactionType\":\"Purchase\"}").Status);
                string madeGuid = Regex.Match(made, "\"SalesOrderGUID\":\"([^\"]+)\"").Groups[1].Value;
                CallService("PUT", "SalesRegister/SalesOrderSet", 25, 14, "{\"SalesOrderGUID\":\"" + madeGuid + "\",\"Operation\":\"PlaceOrder\"}");
                return (madeId, madeGuid);
            };
            // Two lines: 2 x Green tea ($8) and 1 x Black tea 100 g ($12).
            var (id, guid) = sell("28", new[] { "TEA-GREEN|2", "TEA-BLACK|1" });

            string number = host.Scalar("SELECT SalesOrderNumber FROM SolmeTec_SalesOrder WHERE SalesOrderID = " + id);
            Assert.NotEqual("", number);
            Assert.Equal("28|28|14", host.Scalar("SELECT CAST(TotalAmount AS INTEGER) || '|' || CAST(TotalPaymentReceived AS INTEGER) || '|' || Status FROM SolmeTec_SalesOrder WHERE SalesOrderID = " + id));
            string unpaid = sell(null, new[] { "TEA-BLACK|1" }).Item1;
            Assert.Equal("6|1", host.Scalar("SELECT Status || '|' || SalesPaymentStatus FROM SolmeTec_SalesOrder WHERE SalesOrderID = " + unpaid));
            Assert.Equal(customer + "|1", host.Scalar("SELECT MAX(AssignedUserID) || '|' || COUNT(*) FROM SolmeTec_Right WHERE AssignedUserID IS NOT NULL AND Code LIKE 'TEA-%'"));
            host.Execute("UPDATE SolmeTec_ProductVariant SET RightDefinitionID = NULL; DELETE FROM SolmeTec_Right WHERE Code LIKE 'TEA-%'; DELETE FROM SolmeTec_RightDefinition WHERE Name LIKE '%Tea club%'");
            // The sale's mail to the customer.
            var email = CallService("PUT", "SalesRegister/Email", 25, 14, "{\"SalesOrderGUID\":\"" + guid + "\"}");
            Assert.True(email.Status == HttpStatusCode.OK, email.Body);
            Assert.Contains(System.IO.Directory.GetFiles(System.IO.Path.Combine(host.HostDir, "App_Data", "Mail"), "*.eml"), m => System.IO.File.ReadAllText(m).Contains("To: walkin@example.com"));
            string model = CallService("GET", "SalesRegister/ViewModel?salesOrderNumber=" + number, 25, 14).Body;
            Assert.Contains("\"SalesOrderGUID\":\"" + guid + "\",\"Status\"", model);
            // The register is the store's own module's: a storefront module may not call it.
            Assert.Equal(HttpStatusCode.Unauthorized, CallService("GET", "SalesRegister/ViewModel", 22, 14).Status);
        }

        /// <summary>The user's funds (the admin's fund screen is another job, so the row is put in the table);
        /// the account page renders the favourite, fund and sales register views that load these models.</summary>
        [Fact]
        public void ManageFundAnswersWithTheUsersFunds()
        {
            string now = "'" + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            host.Execute("INSERT INTO SolmeTec_Fund (PortalID, UserID, Deleted, Amount, Status, CreateDate, UpdateDate) VALUES (0, 1, 0, 25.5, 1, " + now + ", " + now + "), (0, 1, 1, 40, 1, " + now + ", " + now + ")");
            string fund = host.Scalar("SELECT MAX(FundID) - 1 FROM SolmeTec_Fund");
            try
            {
                string model = CallService("GET", "ManageFund/ViewModel", 23, 14).Body;
                Assert.Contains("{\"FundID\":" + fund + ",\"Amount\":25.5", model);
                Assert.DoesNotContain("\"Amount\":40", model);

                string page = host.Get(AccountPage);
                Assert.DoesNotContain("Unable to render Display Template", page);
                Assert.Contains("id=\"ManageFavoriteView22\"", page);
                Assert.Contains("id=\"SalesRegisterView25\"", page);
                Assert.Contains("\"/DesktopModules/SolmeTec/API/ManageFund/ViewModel\"", page);
            }
            finally
            {
                host.Execute("DELETE FROM SolmeTec_Fund WHERE UserID = 1");
            }
        }
    }
}
