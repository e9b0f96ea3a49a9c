/*
 * Runs the store's business controllers and screens against a database file made for each test.
 * Each test builds its rows through the controllers and reads them back through new controllers.
 * The static constructor fixes the application path and configuration once per process. The
 * instance constructor makes a new folder, points DataDirectory at it, runs every SQL script in
 * name order and empties the process-wide cache, and Dispose deletes the folder. NewRequest
 * replaces HttpContext.Current between steps, so a read after a write goes through a new request
 * instead of objects the previous one holds. AddProduct, AddVariant, Customer and Configure are
 * the shared builders. Several tests reach private members by reflection, or register objects on
 * the shared Site lists and remove them in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;
using Fenrotor.Data.Dnn;
using Fenrotor.Security.Cryptography;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Xunit;

namespace Fenrotor.Store.Tests
{
    /// <summary>
    /// The store's business layer (Fenrotor.Business.Fenrotor.SolmeTec) through its own controllers, as the screens call them, on the
    /// SQL Server stand-in: a fresh SQLite file per test, made by DNN's script and the store's scripts.
    /// </summary>
    public class StoreTests : IDisposable
    {
        /// <summary>
        /// Every row and lookup in these tests belongs to portal 0.
        /// </summary>
        private const int PortalID = 0;
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets its own
        /// uniquely named folder under the temp path.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "fenrotor-store-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs once per process, before the first test instance is made.
        /// </summary>
        static StoreTests()
        {
            // The application ASP.NET would give: its folder (the test's output, holding web.config) at "/".
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // Outside a web host, Mono's System.Web puts its own configuration in place once HttpRuntime
            // starts (DataCache), and that one does not read the test's config file: put it back.
            var configSystem = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            // The configuration object is read before HttpRuntime.Cache is touched and written
            // back after it. The Remove call serves only to touch the cache.
            object appConfig = configSystem.GetValue(null);
            System.Web.HttpRuntime.Cache.Remove("");
            configSystem.SetValue(null, appConfig);
        }

        public StoreTests()
        {
            Directory.CreateDirectory(folder);
            // A connection string that names |DataDirectory| resolves to this value, so the
            // database file lands in this test's folder.
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
            // Scripts run in ordinal file-name order, which does not vary with culture, so each
            // script sees the tables made by those sorted before it. Any text ExecuteScript
            // returns fails the test before its body runs.
            foreach (var script in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sql"), "*.sql").OrderBy(f => f, StringComparer.Ordinal))
                Assert.Equal("", DataProvider.Instance().ExecuteScript(File.ReadAllText(script)));
            // A request context exists before the cache is emptied and before the test body runs.
            NewRequest();
            // Each test has its own database: nothing cached from another may be read.
            foreach (System.Collections.DictionaryEntry entry in System.Web.HttpRuntime.Cache)
                System.Web.HttpRuntime.Cache.Remove((string)entry.Key);
        }

        public void Dispose()
        {
            // Clears the request context, so a later test on this thread does not see this one's.
            HttpContext.Current = null;
            // The recursive delete also removes any mail folder a test made inside it.
            Directory.Delete(folder, true);
        }

        /// <summary>A request to the store's page, as the screens run in one (and keep one data context per request).</summary>
        private static void NewRequest()
        {
            // The query string repeats the URL's tabid=1, and the response writes into a
            // StringWriter that is never read.
            HttpContext.Current = new HttpContext(new HttpRequest("Default.aspx", "http://127.0.0.1/Default.aspx?tabid=1", "tabid=1"), new HttpResponse(new StringWriter()));
            // en-US fixes number, date and currency formatting, such as "$8.00" in the receipt
            // text.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
        }

        /// <summary>
        /// Inserts an active, published product that can be ordered online, with its name stored as
        /// locale content. Tests read ProductID from the returned object after Insert.
        /// </summary>
        private static Product AddProduct(string name, int displayOrder)
        {
            var product = new Product { PortalID = PortalID, Name = ContentLocale.SetValue(name), Active = true, Published = true, AllowInternetOrder = true, DisplayOrder = displayOrder, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow };
            new ProductController().Insert(product);
            return product;
        }

        /// <summary>
        /// Price and BasePrice both take price. set runs before Insert, so whatever it changes is
        /// stored with the row.
        /// </summary>
        private static ProductVariant AddVariant(Product product, string sku, decimal price, Action<ProductVariant> set = null)
        {
            var variant = new ProductVariant { PortalID = PortalID, ProductID = product.ProductID, SKU = sku, Name = ContentLocale.SetValue(sku), BasePrice = price, Price = price, Published = true, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow };
            if (set != null) set(variant);
            new ProductVariantController().Insert(variant);
            return variant;
        }

        /// <summary>
        /// An in-memory user that is never stored, whose name and email are derived from userID;
        /// for example, 5 gives the username "customer5".
        /// </summary>
        private static UserInfo Customer(int userID)
        {
            return new UserInfo { UserID = userID, PortalID = PortalID, Username = "customer" + userID, Email = "customer" + userID + "@example.com" };
        }

        [Fact]
        public void PortalConfigurationIsMadeOnFirstUseAndAChangedSettingIsReadBackAfterTheCacheIsCleared()
        {
            var controller = new ConfigurationController();
            // The first cached read makes the portal's configuration, whose store name is "Store".
            var configuration = controller.GetCachedConfigurationByPortal(PortalID);
            Assert.Equal("Store", configuration.GeneralStoreName);

            NewRequest();
            var saved = new ConfigurationController();
            var row = saved.GetConfigurationByPortal(PortalID);
            row.GeneralStoreName = "Corner Shop";
            // Update writes the row, but the cache still holds the copy made above.
            saved.Update(row);

            NewRequest();
            // A new controller in a new request still sees "Store", so the cached copy outlives
            // both the controller and the request.
            Assert.Equal("Store", new ConfigurationController().GetCachedConfigurationByPortal(PortalID).GeneralStoreName);
            // Removing the portal's entry through the original controller lets the next new
            // controller read the stored "Corner Shop".
            controller.RemoveCache(PortalID);
            Assert.Equal("Corner Shop", new ConfigurationController().GetCachedConfigurationByPortal(PortalID).GeneralStoreName);
        }

        /// <summary>Changes the portal's stored configuration and drops its cached copy.</summary>
        private static void Configure(Action<Configuration> change)
        {
            // Reads the uncached row, so change edits what is stored, not the cached copy.
            var controller = new ConfigurationController();
            var row = controller.GetConfigurationByPortal(PortalID);
            change(row);
            controller.Update(row);
            // Without this, cached reads would keep returning the old settings, as the test above
            // shows.
            controller.RemoveCache(PortalID);
        }

        [Fact]
        public void TheSalesRegisterOpensWhenThePortalsCountryIsNotInTheCountryTable()
        {
            // A stored country the country table lacks (Kosovo's code): the portal has no default country.
            Configure(c => c.GeneralCountryAllowed = "XK");
            NewRequest();
            var clerk = Customer(31);
            // The clerk is added to the site's shared user list for the call and removed in
            // finally, so later tests never see it.
            DotNetNuke.StandIn.Site.Users.Add(clerk);
            try
            {
                // The controller gets a bare HttpRequestMessage to build its result with; null
                // goes in as the first argument and the clerk's id as the user.
                var result = new Fenrotor.Dnn.SolmeTec.Services.SalesRegisterController { Request = new System.Net.Http.HttpRequestMessage() }.GetViewModel(null, clerk.UserID);

                var model = Assert.IsType<System.Web.Http.Results.OkNegotiatedContentResult<Fenrotor.Dnn.SolmeTec.Models.SalesRegisterViewModel>>(result).Content;
                // With no default country, both defaults must be empty strings, not null.
                Assert.Equal("", model.DefaultBillingCountryCode);
                Assert.Equal("", model.DefaultBillingSubdivisionCode);
            }
            finally
            {
                DotNetNuke.StandIn.Site.Users.Remove(clerk);
            }
        }

        [Fact]
        public void ANewAddressInThePortalsCountryWithoutPostalCodesNeedsNone()
        {
            // AE comes first in the allowed list, and it is the country the form must preselect.
            Configure(c => c.GeneralCountryAllowed = "AE,US");
            NewRequest();
            const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var form = new Fenrotor.Dnn.SolmeTec.ViewSolmeTecManageAddress();
            // The form's controls, as its markup makes them.
            foreach (var field in form.GetType().GetFields(Private).Where(f => typeof(System.Web.UI.Control).IsAssignableFrom(f.FieldType)))
                field.SetValue(form, Activator.CreateInstance(field.FieldType));

            // The new-address form (address id 0).
            form.GetType().GetMethod("GeneralDisplayPanel", Private).Invoke(form, null);

            // The selection and the validator are read back through the private fields that were
            // filled above.
            Assert.Equal("AE", ((System.Web.UI.WebControls.DropDownList)form.GetType().GetField("CountryDropDownList", Private).GetValue(form)).SelectedValue);
            // A disabled validator means the new-address form accepts no postal code for the
            // preselected country.
            Assert.False(((System.Web.UI.WebControls.RequiredFieldValidator)form.GetType().GetField("PostalCodeRequiredFieldValidator", Private).GetValue(form)).Enabled);
        }

        [Fact]
        public void AProductsVariantsListWithTheirPriceAndPromotionPrice()
        {
            var product = AddProduct("Tea", 1);
            // A percent formula with amount -0.1, so the price 20 becomes 20 × (1 − 0.1) = 18.
            AddVariant(product, "TEA-S", 20m, v => v.PromotionRule = XElement.Parse("<rule type=\"data\"><formula sourceType=\"x\" adjustmentType=\"rate\"><dynamicType>percent</dynamicType><dynamicAmount>-0.1</dynamicAmount></formula></rule>"));
            AddVariant(product, "TEA-L", 30m);

            // Sorted by SKU, so the assertions below do not depend on the cached list's order.
            var variants = new ProductVariantController().GetCachedActivePublishedProductVariantsByProduct(PortalID, product.ProductID).OrderBy(v => v.SKU).ToList();
            // CalculateProduct fills the price fields of each variant for quantity 1, with every
            // other filter left null.
            foreach (var variant in variants)
                CartController.Instance.CalculateProduct(variant, null, 1, null, null, null, null, "127.0.0.1", PortalID);

            Assert.Equal(new[] { "TEA-L", "TEA-S" }, variants.Select(v => v.SKU));
            // TEA-L has no rule, so its selling price stays 30 and its promotion price stays null.
            Assert.Equal(30m, variants[0].SellingPrice);
            Assert.Null(variants[0].PromotionPrice);
            Assert.Equal(20m, variants[1].Price);
            Assert.Equal(18m, variants[1].PromotionPrice);
        }

        [Fact]
        public void APercentPromotionTakesItsShareOfThePriceAndAnAmountPromotionItsAmount()
        {
            // Builds a rule that differs only in dynamicType and dynamicAmount.
            Func<string, string, XElement> rule = (dynamicType, amount) => XElement.Parse("<rule type=\"data\"><formula sourceType=\"x\" adjustmentType=\"rate\"><dynamicType>" + dynamicType + "</dynamicType><dynamicAmount>" + amount + "</dynamicAmount></formula></rule>");
            var product = AddProduct("Tea", 1);
            var percent = AddVariant(product, "TEA-P", 20m, v => v.PromotionRule = rule("percent", "-0.25"));
            var amount = AddVariant(product, "TEA-A", 30m, v => v.PromotionRule = rule("amount", "-2"));

            CartController.Instance.CalculateProduct(percent, null, 1, null, null, null, null, "127.0.0.1", PortalID);
            CartController.Instance.CalculateProduct(amount, null, 1, null, null, null, null, "127.0.0.1", PortalID);

            // For percent, 20 × (1 − 0.25) = 15; for amount, 30 − 2 = 28.
            Assert.Equal(15m, percent.PromotionPrice);
            Assert.Equal(28m, amount.PromotionPrice);
        }

        [Fact]
        public void ABundlesPartWithAPercentModifierTakesItsShareOfThePartsPrice()
        {
            // Plain objects in memory, with no database involved.
            var bundle = new ProductVariant { Price = 50m };
            var part = new ProductPart { ProductVariant = new ProductVariant { Price = 20m }, DefaultQuantity = 1, ModifierRule = XElement.Parse("<rule type=\"data\"><formula sourceType=\"x\"><dynamicType>percent</dynamicType><dynamicAmount>-0.25</dynamicAmount></formula></rule>") };

            // The part's price is worked out first, so Combine reads its adjusted figure.
            part.Calculate();
            bundle.Combine(new System.Collections.Generic.List<ProductPart> { part });

            // The bundle's 50 plus the part's 20 × (1 − 0.25) = 15 gives 65.
            Assert.Equal(65m, bundle.CombinedPrice);
        }

        [Fact]
        public void ASearchAndAManufacturerFilterReturnTheMatchingProducts()
        {
            var tea = AddProduct("Green Tea", 1);
            var coffee = AddProduct("Coffee", 2);
            // Manufacturer ids 7 and 8 sit on the variants, so the manufacturer filter must reach
            // each product through its variant.
            AddVariant(tea, "TEA", 5m, v => v.ManufacturerID = 7);
            AddVariant(coffee, "COF", 6m, v => v.ManufacturerID = 8);
            var controller = new ProductController();

            // "tea" must find "Green Tea" despite the letter case, and must not find "Coffee".
            Assert.Equal(new[] { tea.ProductID }, controller.GetActivePublishedProductsBySearch(PortalID, "tea").Select(p => p.ProductID));
            Assert.Equal(new[] { coffee.ProductID }, controller.GetActivePublishedProductsByManufacturer(8, PortalID).Select(p => p.ProductID));
        }

        /// <summary>The search words the product list hands to DNN's search.</summary>
        private class KeyWordsSearch : DotNetNuke.Services.Search.Controllers.ISearchController
        {
            /// <summary>
            /// Holds the keywords of the last ModuleSearch call, and stays null until one is made.
            /// </summary>
            public string KeyWords;

            public DotNetNuke.Services.Search.Entities.SearchResults ModuleSearch(DotNetNuke.Services.Search.Entities.SearchQuery searchQuery)
            {
                // Records only the keywords; the empty results returned mean the product list
                // finds nothing.
                KeyWords = searchQuery.KeyWords;
                return new DotNetNuke.Services.Search.Entities.SearchResults();
            }
        }

        [Fact]
        public void APhraseSearchMarksEachFollowingWordRequired()
        {
            // The phrase operator is what makes each word after the first gain a "+", as traced
            // below.
            Configure(c => c.ProductSearchPhraseOperator = SearchPhraseOperatorType.Phrase);
            var search = new KeyWordsSearch();
            // SearchController's instance is replaced by the recorder and reset in finally, so
            // only this test's search is captured.
            DotNetNuke.Services.Search.Controllers.SearchController.SetTestableInstance(search);
            // Ids 9001 register a product-detail module and its definition on the site, and
            // finally removes both again.
            var desktopModule = new DotNetNuke.Entities.Modules.DesktopModuleInfo { DesktopModuleID = 9001, ModuleName = Global.DesktopModuleNames.ProductDetail };
            var definition = new DotNetNuke.Entities.Modules.Definitions.ModuleDefinitionInfo { ModuleDefID = 9001, DesktopModuleID = 9001, DefinitionName = Global.ModuleDefinitionNames.ProductDetail };
            DotNetNuke.StandIn.Site.DesktopModules.Add(desktopModule);
            DotNetNuke.StandIn.Site.ModuleDefinitions.Add(definition);
            try
            {
                // Every filter is null or default; only the portal, address and search text "green
                // tea leaves" are given.
                new Fenrotor.Dnn.SolmeTec.Controllers.ProductListModelController().GetProducts(PortalID, null, "127.0.0.1", null, null, null, "green tea leaves", default(ProductListPageViewDisplayOrderType), null, null);
                // "green tea leaves" becomes "green +tea +leaves": the first word is unchanged and
                // each later word gets a "+".
                Assert.Equal("green +tea +leaves", search.KeyWords);
            }
            finally
            {
                DotNetNuke.StandIn.Site.DesktopModules.Remove(desktopModule);
                DotNetNuke.StandIn.Site.ModuleDefinitions.Remove(definition);
                DotNetNuke.Services.Search.Controllers.SearchController.ClearInstance();
            }
        }

        [Fact]
        public void AnOutOfStockVariantFollowsItsInventoryRule()
        {
            var product = AddProduct("Mug", 1);
            // Both variants count stock in units and hold 0; only the behaviour when empty
            // differs.
            var disallow = AddVariant(product, "MUG-1", 9m, v => { v.InventoryUnitType = InventoryUnitType.Unit; v.Inventory = 0; v.InventoryEmptyBehavior = ProductInventoryEmptyBehaviorType.Disallow; });
            var backorder = AddVariant(product, "MUG-2", 9m, v => { v.InventoryUnitType = InventoryUnitType.Unit; v.Inventory = 0; v.InventoryEmptyBehavior = ProductInventoryEmptyBehaviorType.ContinueSelling; });
            var controller = new ProductVariantController();

            // Disallow makes the empty variant unavailable, while ContinueSelling keeps it
            // available.
            Assert.False(controller.IsAvailableForPurchase(disallow, portalID: PortalID));
            Assert.True(controller.IsAvailableForPurchase(backorder, portalID: PortalID));
        }

        [Fact]
        public void AFundSpentLowersItsBalanceAndRecordsTheMovement()
        {
            var user = Customer(5);
            // Status is stored as the enum's int value.
            var fund = new Fund { PortalID = PortalID, UserID = user.UserID, Amount = 30m, Status = (int)FundStatusType.Active, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow };
            var controller = new FundController();
            controller.Insert(fund);

            // 25 of the 30 is redeemed against order 12, leaving 5.
            Assert.True(controller.Redeem(fund, 25m, new SalesOrder { SalesOrderID = 12, UserHostAddress = "127.0.0.1" }, user, PortalID));
            // 10 exceeds the 5 that is left, so this redemption is refused.
            Assert.False(controller.Redeem(fund, 10m, new SalesOrder { SalesOrderID = 13, UserHostAddress = "127.0.0.1" }, user, PortalID));

            // Read back through a new controller, the stored amount is 30 − 25 = 5.
            Assert.Equal(5m, new FundController().GetFund(fund.FundID).Amount);
            var history = new FundHistoryController().GetAll().Where(h => h.FundID == fund.FundID).ToList();
            // Only the successful redemption is recorded, as −25 tied to order 12; the refused one
            // leaves no row.
            Assert.Equal(-25m, Assert.Single(history).AmountAdjustment);
            Assert.Equal(12, history[0].SalesOrderID);
        }

        [Fact]
        public void TheFundPagersCountEveryRowNotOnlyThePageShown()
        {
            var user = Customer(6);
            var controller = new FundController();
            for (int i = 0; i < 3; i++)
                controller.Insert(new Fund { PortalID = PortalID, UserID = user.UserID, Amount = 30m, Status = (int)FundStatusType.Active, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow });
            // Redeems from whichever of the portal's three funds GetAll lists first.
            var fund = controller.GetAll().First(f => f.PortalID == PortalID);
            // Two redemptions of 5 leave two history rows on that fund.
            Assert.True(controller.Redeem(fund, 5m, new SalesOrder { SalesOrderID = 21, UserHostAddress = "127.0.0.1" }, user, PortalID));
            Assert.True(controller.Redeem(fund, 5m, new SalesOrder { SalesOrderID = 22, UserHostAddress = "127.0.0.1" }, user, PortalID));

            // The second page of two rows shows one fund, and the second page of one row one movement.
            Assert.Equal(3, new FundController().GetCount("", 2, 2, false, PortalID, null));
            Assert.Equal(2, new FundHistoryController().GetCount("", 1, 1, fund.FundID));
        }

        [Fact]
        public void APageQueryWithoutASortExpressionStillSkipsTheRowsBeforeItsStartRow()
        {
            AddProduct("Tea", 1);
            var second = AddProduct("Coffee", 2);
            var third = AddProduct("Cocoa", 3);

            // No sort expression is given, and the where clause's {0} takes PortalID.
            var page = new ProductController().ExecutePageSortQuery(null, 0, 1, "WHERE PortalID = {0}", "en-US", "en-US", PortalID);

            // Of the three products, the first is skipped. The ids are sorted before comparing,
            // since no order was asked for.
            Assert.Equal(new[] { second.ProductID, third.ProductID }, page.Select(p => p.ProductID).OrderBy(i => i).ToArray());
        }

        [Fact]
        public void AVoucherIsRedeemedOnceAndRefusedTheSecondTime()
        {
            var configuration = new ConfigurationController().GetCachedConfigurationByPortal(PortalID);
            // The code is stored encrypted with the portal's decrypted key. The lookup below
            // re-encrypts the clear code and must find this row, so Encrypt must give the same
            // text for the same input and key.
            var voucher = new Voucher { PortalID = PortalID, VoucherDefinitionID = 1, Code = StringCrypt.Encrypt("GIFT50", configuration.DecryptedSecurityEncryptionKey), InitialAmount = 50m, Amount = 50m, Status = (int)VoucherStatusType.Active, IssueDate = DateTime.UtcNow, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow };
            var controller = new VoucherController();
            controller.Insert(voucher);

            var found = controller.GetVoucherByEncryptedCode(StringCrypt.Encrypt("GIFT50", configuration.DecryptedSecurityEncryptionKey));
            // The full 50 is redeemed, with null passed as the sales order.
            Assert.True(controller.Redeem(found, 50m, null, Customer(5), PortalID));
            // A second 50 finds nothing left and is refused.
            Assert.False(controller.Redeem(found, 50m, null, Customer(5), PortalID));
            // Read back by the stored encrypted code, the amount is 50 − 50 = 0.
            Assert.Equal(0m, new VoucherController().GetVoucherByEncryptedCode(voucher.Code).Amount);
        }

        [Fact]
        public void TheSalesRegisterRefusesAVoucherPaymentWhenVouchersAlreadyPayTheWholeOrder()
        {
            // Vouchers are switched on for the portal, so the refusal below comes from the amount
            // already paid.
            Configure(c => c.VoucherActive = true);
            var configuration = new ConfigurationController().GetCachedConfigurationByPortal(PortalID);
            // A 50 voucher definition whose payment limit is the order total.
            var definition = new VoucherDefinition { PortalID = PortalID, Amount = 50m, PaymentLimitType = (int)PaymentLimitType.Total, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow };
            new VoucherDefinitionController().Insert(definition);
            new VoucherController().Insert(new Voucher { PortalID = PortalID, VoucherDefinitionID = definition.VoucherDefinitionID, Code = StringCrypt.Encrypt("TEA50", configuration.DecryptedSecurityEncryptionKey), InitialAmount = 50m, Amount = 50m, Status = (int)VoucherStatusType.Active, IssueDate = DateTime.UtcNow, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow });
            var variant = AddVariant(AddProduct("Tea", 1), "TEA", 8m);
            // AddProductToCart returns the cart's lines, and the first line's SalesOrder is the
            // cart it made for customer 5.
            var order = CartController.Instance.AddProductToCart(PortalID, variant, null, 1, null, null, new XElement("results"), Customer(5), "127.0.0.1", null).First().SalesOrder;
            // Another voucher already pays the order's $8.
            new SalesPaymentController().Insert(new SalesPayment { SalesPaymentGUID = Guid.NewGuid(), SalesOrderID = order.SalesOrderID, PaymentMethod = (int)PaymentMethodType.Voucher, Amount = 8m, PaymentDate = DateTime.UtcNow, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow });

            NewRequest();
            // A new request and controller post a further 8 paid by voucher TEA50 on the order
            // already covered.
            var result = new Fenrotor.Dnn.SolmeTec.Services.SalesRegisterController { Request = new System.Net.Http.HttpRequestMessage() }.PostSalesPayment(new Fenrotor.Dnn.SolmeTec.Data.SalesPaymentData { SalesOrderID = order.SalesOrderID, PaymentMethod = PaymentMethodType.Voucher, Amount = 8m, VoucherCode = "TEA50", TransactionType = SalesPaymentTransactionType.Purchase });

            // The refusal comes back as a model-state result, not as an exception.
            Assert.IsType<System.Web.Http.Results.InvalidModelStateResult>(result);
            NewRequest();
            // Only the original 8 payment remains, and TEA50 keeps its full 50, so nothing was
            // written.
            Assert.Equal(8m, Assert.Single(new SalesPaymentController().GetSalesPaymentsBySalesOrder(order.SalesOrderID).ToList()).Amount);
            Assert.Equal(50m, new VoucherController().GetVoucherByEncryptedCode(StringCrypt.Encrypt("TEA50", configuration.DecryptedSecurityEncryptionKey)).Amount);
        }

        [Fact]
        public void TheSalesRegisterPlacesAWalkInOrderForAGiftVoucherAndIssuesTheVoucherUnassigned()
        {
            var definition = new VoucherDefinition { PortalID = PortalID, Amount = 25m, PaymentLimitType = (int)PaymentLimitType.Total, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow };
            new VoucherDefinitionController().Insert(definition);
            // The variant carries the voucher definition, which ties selling it to issuing a
            // voucher.
            var variant = AddVariant(AddProduct("Gift card", 1), "GIFT25", 25m, v => v.VoucherDefinitionID = definition.VoucherDefinitionID);
            // A walk-in sale: no customer on the order, paid in cash.
            var order = CartController.Instance.AddProductToCart(PortalID, variant, null, 1, null, null, new XElement("results"), null, "127.0.0.1", null).First().SalesOrder;
            NewRequest();
            // Cash pays the full 25 before the order is placed.
            new Fenrotor.Dnn.SolmeTec.Services.SalesRegisterController { Request = new System.Net.Http.HttpRequestMessage() }.PostSalesPayment(new Fenrotor.Dnn.SolmeTec.Data.SalesPaymentData { SalesOrderID = order.SalesOrderID, PaymentMethod = PaymentMethodType.Cash, Amount = 25m, TransactionType = SalesPaymentTransactionType.Purchase });

            NewRequest();
            // The order is placed by its GUID with OPERATION_PLACE_ORDER.
            var result = new Fenrotor.Dnn.SolmeTec.Services.SalesRegisterController { Request = new System.Net.Http.HttpRequestMessage() }.PutSalesOrderSet(new Fenrotor.Dnn.SolmeTec.Data.SalesOrderSetData { SalesOrderGUID = order.SalesOrderGUID, Operation = Constants.OPERATION_PLACE_ORDER });

            // Success is a bare status code result.
            Assert.IsType<System.Web.Http.Results.StatusCodeResult>(result);
            NewRequest();
            // Exactly one voucher exists for the definition, and it has no assigned user because
            // the order had none.
            Assert.Null(Assert.Single(new VoucherController().GetAll().Where(v => v.VoucherDefinitionID == definition.VoucherDefinitionID).ToList()).AssignedUserID);
        }

        [Fact]
        public void CartTotalsAddTheLinesTheirTaxAndShipping()
        {
            // A tax class with Rate1 10, then a shipping method with base 5 and weight rate 1.
            var tax = new TaxClass { PortalID = PortalID, Rate1 = 10m, Active = true, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow };
            new TaxClassController().Insert(tax);
            var shipping = new ShippingMethod { PortalID = PortalID, BaseRate = 5m, WeightRate = 1m, Active = true, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow };
            new ShippingMethodController().Insert(shipping);
            var variant = AddVariant(AddProduct("Tea", 1), "TEA", 10m, v => { v.TaxClassID = tax.TaxClassID; v.RequireShipping = true; v.Weight = 1d; });

            // The order is built in memory, with its detail carrying CachedProductVariant, the
            // variant holding weight 1 and the tax class.
            var order = CartController.Instance.CreateSalesOrder(PortalID, null, null, null, null, "127.0.0.1", SalesOrderOriginType.Web);
            order.ShippingMethodID = shipping.ShippingMethodID;
            order.ShippingCountryCode = "CA";
            order.SalesOrderDetails.Add(new SalesOrderDetail { ProductVariantID = variant.ProductVariantID, SKU = variant.SKU, Quantity = 2, TaxClassID = tax.TaxClassID, RequireShipping = true, Status = Global.SalesOrderDetailStatus.Active, CachedProductVariant = variant });
            // Expected figures are subtotal 2 × 10 = 20, shipping 5 + 1 × (2 units × weight 1) =
            // 7, tax 10% of 20 = 2, and total 20 + 7 + 2 = 29.
            CartController.Instance.CalculateAll(order, null, null, "127.0.0.1", PortalID);

            Assert.Equal(20m, order.SubTotalAmount);
            Assert.Equal(7m, order.TotalShippingAmount);
            Assert.Equal(2m, order.TotalTaxAmount);
            Assert.Equal(29m, order.TotalAmount);
        }

        [Fact]
        public void RewardsPointsAreEarnedOnAnOrder()
        {
            // The variant is marked to earn rewards points.
            var variant = AddVariant(AddProduct("Tea", 1), "TEA", 12.5m, v => v.AllowRewardsPoint = true);
            var order = new SalesOrder { PortalID = PortalID, UserID = 5 };
            order.SalesOrderDetails.Add(new SalesOrderDetail { ProductVariantID = variant.ProductVariantID, Quantity = 2, Price = 12.5m, Status = Global.SalesOrderDetailStatus.Active });
            var controller = new RewardsPointController();

            // RewardPoints runs twice on the same unsaved order for user 5, and the balance is
            // then read back by user.
            controller.RewardPoints(order, PortalID);
            controller.RewardPoints(order, PortalID);

            // 48 is the balance expected after both calls.
            Assert.Equal(48, new RewardsPointController().GetRewardsPointByUser(5).Points);
        }

        [Fact]
        public void AWishListItemMovedToTheCartIsInTheCartAndStaysOnTheListUnordered()
        {
            var variant = AddVariant(AddProduct("Tea", 1), "TEA", 8m);
            var user = Customer(5);
            // The product page's wish-list add: the user's first list, made when there is none, one line per variant.
            var wishList = new WishList { PortalID = PortalID, UserID = user.UserID, Name = "Default", WishListGUID = Guid.NewGuid(), WishListType = (int)WishListType.WishList, Published = true, ShippingCountryCode = "US", CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow };
            new WishListController().Insert(wishList);
            var details = new WishListDetailController();
            // No line exists yet for this variant on the new list.
            Assert.Null(details.GetMatchingWishListDetail(wishList.WishListID, variant.ProductVariantID));
            // The desired quantity of 3 is independent of the 2 later put in the cart.
            details.Insert(new WishListDetail { WishListID = wishList.WishListID, ProductVariantID = variant.ProductVariantID, DesiredQuantity = 3, WishListDetailDate = DateTime.UtcNow, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow });

            // The wish-list screen lists the line; its add to cart goes to the product page, which adds the variant.
            NewRequest();
            // In a new request, the list is found again by its GUID and must hold exactly one
            // line.
            var listed = Assert.Single(new WishListDetailController().GetWishListDetailViews(new WishListController().GetWishList(wishList.WishListGUID).WishListID).ToList());
            // The line with no parent is picked from those AddProductToCart returns.
            var line = CartController.Instance.AddProductToCart(PortalID, listed.ProductVariant, null, 2, null, null, new XElement("results"), user, "127.0.0.1", null).Single(d => d.ParentSalesOrderDetailID == null);

            NewRequest();
            var cart = new SalesOrderController().GetSalesOrder(line.SalesOrder.SalesOrderGUID);
            Assert.Equal(Global.SalesOrderStatusType.Cart, cart.Status);
            var inCart = Assert.Single(cart.SalesOrderDetails);
            Assert.Equal(variant.ProductVariantID, inCart.ProductVariantID);
            Assert.Equal(2, inCart.Quantity);
            // 2 × 8 = 16.
            Assert.Equal(16m, cart.SubTotalAmount);
            // The line stays on the list as desired, and a cart is not counted as ordered from it.
            Assert.Equal(3, Assert.Single(new WishListDetailController().GetWishListDetailViews(wishList.WishListID).ToList()).WishListDetail.DesiredQuantity);
            Assert.Empty(new WishListDetailController().GetOrderedWishListDetailCount(wishList.WishListID));
        }

        [Fact]
        public void APlacedOrdersReceiptMailIsWrittenToThePickupFolderFromANewPortalsTemplate()
        {
            // Sent mail is written as .eml files under the test's folder, so Dispose removes it.
            DotNetNuke.StandIn.Site.MailPickupFolder = Path.Combine(folder, "mail");
            var configurationController = new ConfigurationController();
            var row = configurationController.GetConfigurationByPortal(PortalID);
            row.GeneralEmailSender = "store@example.com";
            configurationController.Update(row);
            // The cache is dropped so the checkout and the mail read the new sender.
            configurationController.RemoveCache(PortalID);
            var variant = AddVariant(AddProduct("Tea", 1), "TEA-GREEN", 8m);
            var user = Customer(5);
            var cart = CartController.Instance.AddProductToCart(PortalID, variant, null, 1, null, null, new XElement("results"), user, "127.0.0.1", null).First().SalesOrder;
            // Checkout is expected to succeed with an empty payment list for the 8 order.
            Assert.True(CartController.Instance.ProcessCheckoutPayment(new SalesOrderSet(cart), new System.Collections.Generic.List<SalesPayment>(), user, PortalID, null, null, null, false));

            // As the order screens send it: the text body when there is no HTML body.
            NewRequest();
            var order = new SalesOrderController().GetSalesOrder(cart.SalesOrderGUID);
            string from = "", to = "", bcc = "", subject = "", textBody = "", htmlBody = "";
            // The order is re-read in a new request, and the out parameters are filled from it
            // with no payments passed.
            new CommunicationController().CreateSalesOrderReceiptEmail(order, new SalesPayment[0], user, PortalID, ref from, ref to, ref bcc, ref subject, ref textBody, ref htmlBody);
            Assert.Equal("", htmlBody);
            // SendMail must return empty text, sending the text body with an empty HTML body.
            Assert.Equal("", DotNetNuke.Services.Mail.Mail.SendMail(from, to, bcc, subject, textBody, "", "", "", "", "", ""));

            // Exactly one .eml file must appear, holding the customer's and the sender's
            // addresses.
            string mail = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(folder, "mail"), "*.eml")));
            Assert.Contains("customer5@example.com", mail);
            Assert.Contains("store@example.com", mail);
            Assert.Equal("Store order " + order.SalesOrderNumber, subject);
            // The text body uses "\n" line breaks and en-US currency formatting.
            Assert.Equal("Thank you for your order " + order.SalesOrderNumber + ".\n- 1 x TEA-GREEN, Tea: $8.00\nTotal: $8.00", textBody);
        }

        [Fact]
        public void AnAfternoonPaymentsDateInAMailIsOnTheTwentyFourHourClock()
        {
            // The template's text body selects only the payment date from the order's XML.
            var rule = new XElement("rule", new XAttribute("type", "data"), new XElement("mail", new XElement("TextBody", "{xsl:value-of select=\"/Root/SalesOrder/SalesPayments/salesPayment/paymentDate\"/}")));
            // Stored as default-locale content, with the cache dropped through Configure.
            Configure(c => c.CommunicationSalesOrderReceiptEmailTemplate = ContentLocale.SetValue(new XElement("locale"), ContentLocale.DefaultLocale, rule.ToString(SaveOptions.DisableFormatting)));
            var order = CartController.Instance.CreateSalesOrder(PortalID, null, null, null, null, "127.0.0.1", SalesOrderOriginType.Web);
            // Paid at 15:30 in the portal's zone (the server's, the portal naming none).
            var payment = new SalesPayment { Amount = 8m, PaymentDate = TimeZoneInfo.ConvertTimeToUtc(new DateTime(2024, 6, 3, 15, 30, 0), TimeZoneInfo.Local) };

            string from = "", to = "", bcc = "", subject = "", textBody = "", htmlBody = "";
            new CommunicationController().CreateSalesOrderReceiptEmail(order, new[] { payment }, Customer(5), PortalID, ref from, ref to, ref bcc, ref subject, ref textBody, ref htmlBody);

            // The payment time must be written as 15:30:00 on the 24-hour clock, followed by
            // "UTC".
            Assert.StartsWith("2024-06-03 15:30:00 UTC", textBody);
        }

        [Fact]
        public void AnOrderLinesItemElementGivesItsParentLineUnderTheParentLinesName()
        {
            var variant = AddVariant(AddProduct("Tea", 1), "TEA", 8m);
            var order = CartController.Instance.CreateSalesOrder(PortalID, null, null, null, null, "127.0.0.1", SalesOrderOriginType.Web);
            // ParentSalesOrderDetailID 7 names no stored line; the value only has to come through.
            var line = new SalesOrderDetail { ProductVariantID = variant.ProductVariantID, SKU = variant.SKU, ParentSalesOrderDetailID = 7, Quantity = 1, CachedProductVariant = variant };
            // The "Item" version of the line builder is private and nothing in the project makes it: reached by reflection.
            const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var stateType = typeof(CommunicationController).GetNestedType("ItemLineState", System.Reflection.BindingFlags.NonPublic);
            // The true argument lets Activator use a non-public constructor. The state then gets
            // the portal, the order and a controller, and the scope gets configuration, a gallery
            // controller, an empty gallery path and the state.
            var state = Activator.CreateInstance(stateType, true);
            stateType.GetField("portalID").SetValue(state, PortalID);
            stateType.GetField("salesOrder").SetValue(state, order);
            stateType.GetField("controller").SetValue(state, new CommunicationController());
            var scopeType = typeof(CommunicationController).GetNestedType("ItemLineScope", System.Reflection.BindingFlags.NonPublic);
            var scope = Activator.CreateInstance(scopeType, true);
            scopeType.GetField("configuration").SetValue(scope, new ConfigurationController().GetCachedConfigurationByPortal(PortalID));
            scopeType.GetField("galleryController").SetValue(scope, new GalleryController());
            scopeType.GetField("galleryPath").SetValue(scope, "");
            scopeType.GetField("state").SetValue(scope, state);

            // The line is passed as the single argument, and the result is cast to XElement.
            var item = (XElement)scopeType.GetMethod("CreateSalesOrderDetailXml", Private).Invoke(scope, new object[] { line });

            // The parent id must appear as the element text "7".
            Assert.Equal("7", (string)item.Element("ParentSalesOrderDetailID"));
            // No gift-card sender element is expected for this line.
            Assert.Null(item.Element("GiftCardFromName"));
        }

        [Fact]
        public void ACouponIsAppliedOnceAndAWrongCodeIsRefused()
        {
            // The coupon is stored with only its code in upper case, active.
            new CouponController().Insert(new Coupon { PortalID = PortalID, Code = "SPRING10", Active = true, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow });
            var order = new SalesOrder { PortalID = PortalID };
            var controller = new CouponController();

            // Validation must accept the lower-case "spring10" with no problems, so matching
            // ignores case.
            Assert.Empty(controller.Validate("spring10", order, null, "127.0.0.1", PortalID));
            order.AddCouponCode("spring10");
            // The order keeps the code in the case it was added with.
            Assert.Equal(new[] { "spring10" }, order.GetCouponCodeList());
            // Validating the same code again in upper case gives one InvalidCoupon, because it is
            // already on the order.
            Assert.Equal(ValidationType.InvalidCoupon, Assert.Single(controller.Validate("SPRING10", order, null, "127.0.0.1", PortalID)).Type);
            // A code with no coupon gives the same single InvalidCoupon.
            Assert.Equal(ValidationType.InvalidCoupon, Assert.Single(controller.Validate("WINTER", order, null, "127.0.0.1", PortalID)).Type);
        }

        [Fact]
        public void AnExportedProductSheetImportsTheProductBackIntoAStoreWithoutIt()
        {
            var product = AddProduct("Tea", 3);
            // The catalog screens' product export and import are private and nothing in the project calls
            // them (no upload or download handler): reached by reflection, on a page-less control.
            const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // DecodeProducts, called on a new control with no page, returns a DataTable of the
            // portal's products.
            var sheet = (System.Data.DataTable)typeof(Fenrotor.Dnn.SolmeTec.CatalogExportControl).GetMethod("DecodeProducts", Private).Invoke(new Fenrotor.Dnn.SolmeTec.CatalogExportControl(), null);
            // The product is deleted, so the import has to make a new one.
            new ProductController().DeleteProduct(product);

            NewRequest();
            // Import returns how many rows it took, which must be 1 here.
            Assert.Equal(1, typeof(Fenrotor.Dnn.SolmeTec.CatalogImportControl).GetMethod("Import", Private).Invoke(new Fenrotor.Dnn.SolmeTec.CatalogImportControl(), new object[] { sheet }));

            NewRequest();
            // Only products not marked deleted count, so the deleted original does not interfere.
            var imported = Assert.Single(new ProductController().GetAll().Where(p => !p.Deleted).ToList());
            // The new product has a new id but keeps the name, the display order of 3 and the
            // flags.
            Assert.NotEqual(product.ProductID, imported.ProductID);
            Assert.Equal("Tea", ContentLocale.GetValue(imported.Name));
            Assert.Equal(3, imported.DisplayOrder);
            Assert.True(imported.AllowInternetOrder && imported.Published);
        }

        [Fact]
        public void AnInventorySheetWithoutAWarehouseColumnPutsItsStockInTheDefaultWarehouse()
        {
            var warehouse = new Warehouse { PortalID = PortalID, WarehouseKey = "EAST", Name = ContentLocale.SetValue("East"), CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow };
            new WarehouseController().Insert(warehouse);
            var variant = AddVariant(AddProduct("Tea", 1), "TEA-1", 8m, v => { v.ProductVariantKey = "TEA-1"; v.InventoryUnitType = InventoryUnitType.Physical; });

            NewRequest();
            // The sheet has only the key and inventory columns, and the map's defaults supply
            // ActionType "insert" and WarehouseKey "EAST".
            var sheet = new System.Data.DataTable();
            sheet.Columns.Add("ProductVariantKey");
            sheet.Columns.Add("Inventory");
            sheet.Rows.Add("TEA-1", "12");
            var map = new Fenrotor.Dnn.SolmeTec.Controllers.ImportMap();
            map.SetDefault("ActionType", "insert");
            map.SetDefault("WarehouseKey", "EAST");
            // The variant is matched through its ProductVariantKey "TEA-1".
            new Fenrotor.Dnn.SolmeTec.Controllers.ImportController().ImportProductInventory(sheet, map);

            NewRequest();
            var stock = Assert.Single(new ProductInventoryController().GetProductInventoriesByProductVariant(variant.ProductVariantID).ToList());
            Assert.Equal(warehouse.WarehouseID, stock.WarehouseID);
            // A single inventory row lands in EAST with 12, parsed from the text cell.
            Assert.Equal(12, stock.Inventory);
        }
    }
}
