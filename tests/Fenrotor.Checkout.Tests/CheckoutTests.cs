/*
 * Builds the checkout test harness. One remote-services server is shared by every test in the
 * "checkout" collection, and a base class gives each test a new store database in its own
 * temporary folder. RemoteServer is created once, before any test runs, and saves and restores the
 * configuration object around HttpRuntime start-up. CheckoutTest's constructor runs every SQL
 * script, makes a fresh request and empties the runtime cache. Tests then build settings,
 * configuration and a cart with the static helpers, calling NewRequest between steps so each step
 * reads saved data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Fenrotor.Business.Fenrotor.SolmeTec;
using DotNetNuke.Data;
using RemoteServices;
using Xunit;

namespace Fenrotor.Checkout.Tests
{
    /// <summary>
    /// Starts the remote services stand-in on 127.0.0.1:8888 (the proxy app.config names), making its
    /// CA and certificate first; a stand-in already running there is used. Reads the proxy setting
    /// before the store's HttpRuntime replaces the configuration, then puts the test's configuration back.
    /// </summary>
    public sealed class RemoteServer : IDisposable
    {
        readonly Server server;

        public RemoteServer()
        {
            System.Net.IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
            // The application path always ends in exactly one slash: "/out/bin" and "/out/bin/"
            // both become "/out/bin/".
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // ConfigurationManager keeps its configuration system in a private static field, so it
            // is read and written with a null target.
            var configSystem = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            object appConfig = configSystem.GetValue(null);
            // Touching HttpRuntime.Cache starts the runtime now, so the configuration object saved
            // above can be written back on the next line.
            HttpRuntime.Cache.Remove("");
            configSystem.SetValue(null, appConfig);

            // The script path is resolved five directory levels above the test output folder.
            server = Server.StartUnlessRunning(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/RemoteServices/make-ca.sh")));
        }

        public void Dispose()
        {
            server?.Dispose();
        }
    }

    /// <summary>
    /// xUnit creates one RemoteServer for the whole "checkout" collection, disposes it after the
    /// last test, and runs the collection's tests one at a time.
    /// </summary>
    [CollectionDefinition("checkout")]
    public sealed class CheckoutCollection : ICollectionFixture<RemoteServer>
    {
    }

    /// <summary>
    /// A store database per test (DNN's and the store's scripts on the SQL Server stand-in), a request
    /// per step, and a cart shipped to Richmond, Virginia.
    /// </summary>
    [Collection("checkout")]
    public abstract class CheckoutTest : IDisposable
    {
        protected const int PortalID = 0;
        /// <summary>
        /// A new GUID per test instance gives every test its own folder, and so its own database.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "fenrotor-checkout-" + Guid.NewGuid().ToString("N"));

        protected CheckoutTest()
        {
            Directory.CreateDirectory(folder);
            // Connection strings that use |DataDirectory| resolve to this test's folder.
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
            // Scripts run in ordinal file-name order, and the test stops at once if ExecuteScript
            // returns any text for one of them.
            foreach (var script in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sql"), "*.sql").OrderBy(f => f, StringComparer.Ordinal))
                Assert.Equal("", DataProvider.Instance().ExecuteScript(File.ReadAllText(script)));
            NewRequest();
            // Without this, entries cached while an earlier test's database was in use would be
            // read instead of this one's.
            foreach (System.Collections.DictionaryEntry entry in HttpRuntime.Cache)
                HttpRuntime.Cache.Remove((string)entry.Key);
        }

        public void Dispose()
        {
            // Cleared so a later test never sees this test's request.
            HttpContext.Current = null;
            Directory.Delete(folder, true);
        }

        protected static void NewRequest()
        {
            // The response goes to a throwaway StringWriter. The fixed en-US culture keeps number
            // and date formatting the same on every machine.
            HttpContext.Current = new HttpContext(new HttpRequest("Default.aspx", "http://127.0.0.1/Default.aspx?tabid=1", "tabid=1"), new HttpResponse(new StringWriter()));
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
        }

        /// <summary>A method's processor settings as the store keeps them.</summary>
        protected static string Settings(params string[] nameValues)
        {
            // Arguments are name, value pairs, so an odd count throws on nameValues[i + 1]. For
            // example, Settings("pin", "p") gives a Settings element with one Setting whose Name
            // attribute is "pin" and whose text is "p".
            var settings = new System.Xml.Linq.XElement("Settings");
            for (int i = 0; i < nameValues.Length; i += 2)
                settings.Add(new System.Xml.Linq.XElement("Setting", new System.Xml.Linq.XAttribute("Name", nameValues[i]), nameValues[i + 1]));
            return settings.ToString();
        }

        protected static void Configure(Action<Configuration> set)
        {
            var controller = new ConfigurationController();
            var configuration = controller.GetConfigurationByPortal(PortalID);
            set(configuration);
            controller.Update(configuration);
            // The cached entry is dropped so later cached reads see the saved change.
            controller.RemoveCache(PortalID);
        }

        /// <summary>A cart holding 2 x 50.00 of a 1 kg product, shipped to Richmond, VA.</summary>
        protected static SalesOrder Cart(int? taxClassID = null)
        {
            var product = new Product { PortalID = PortalID, Name = Fenrotor.Data.Dnn.ContentLocale.SetValue("Hammer"), Active = true, Published = true, AllowInternetOrder = true, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow };
            new ProductController().Insert(product);
            var variant = new ProductVariant { PortalID = PortalID, ProductID = product.ProductID, SKU = "HAM", Name = Fenrotor.Data.Dnn.ContentLocale.SetValue("HAM"), BasePrice = 50m, Price = 50m, Published = true, RequireShipping = true, Weight = 1000d, Width = 20d, Depth = 30d, Height = 15d, TaxClassID = taxClassID, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow };
            new ProductVariantController().Insert(variant);

            var order = CartController.Instance.CreateSalesOrder(PortalID, null, null, null, null, "127.0.0.1", SalesOrderOriginType.Web);
            order.BillingFirstName = order.ShippingFirstName = "Ann";
            order.BillingLastName = order.ShippingLastName = "Lee";
            order.BillingEmail = order.ShippingEmail = "ann@example.com";
            order.BillingStreet = order.ShippingStreet = "10638 Patterson Ave";
            order.BillingCity = order.ShippingCity = "Richmond";
            order.BillingSubdivisionCode = order.ShippingSubdivisionCode = "US-VA";
            order.BillingPostalCode = order.ShippingPostalCode = "23233";
            order.BillingCountryCode = order.ShippingCountryCode = "US";
            // Two units at 50 give the 100 that the payment tests expect. The tax class is set on
            // both the variant and the line.
            order.SalesOrderDetails.Add(new SalesOrderDetail { ProductVariantID = variant.ProductVariantID, SKU = variant.SKU, Quantity = 2, TaxClassID = taxClassID, RequireShipping = true, Status = Global.SalesOrderDetailStatus.Active, CreateDate = DateTime.Now, UpdateDate = DateTime.Now, CachedProductVariant = variant });
            return order;
        }
    }
}
