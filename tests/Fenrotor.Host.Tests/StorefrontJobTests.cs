using System.Text.RegularExpressions;
using Xunit;

namespace Fenrotor.Host.Tests
{
    /// <summary>The main jobs of the mini cart, the search box and the showcase (pages 9 and 11).</summary>
    public partial class HostTests
    {
        [Fact]
        public void TheMiniCartShowsTheItemCountAndTotalOfTheCart()
        {
            StockStore();
            UseTemplate(20, "CartSummary", "Standard1");
            try
            {
                host.Execute("UPDATE SolmeTec_SalesOrder SET Status = 9 WHERE Status = 3"); // a new cart, whatever earlier tests left
                AddToCart(2);
                string page = host.Get("Default.aspx?tabid=11");
                Assert.Matches("SalesOrderDetailCountLabel\"[^>]*>2<", page);
                Assert.Matches("SubTotalLabel\"[^>]*>\\$16\\.00<", page);
            }
            finally
            {
                host.Execute("UPDATE SolmeTec_SalesOrder SET Status = 9 WHERE Status = 3");
                host.Execute("DELETE FROM ModuleSettings WHERE ModuleID = 20 AND SettingName LIKE '%DisplayTemplate'");
            }
        }

        [Fact]
        public void TheSearchBoxSendsItsKeywordToTheProductList()
        {
            StockStorefront();
            UseTemplate(17, "ProductSearch", "Standard1");
            UseTemplate(12, "ProductList", "Standard6");
            try
            {
                // The box's button posts back and is sent on to the list's page with the keyword; the list
                // shows what DNN's search index finds, which the host's crawler fills every minute.
                const string path = "Default.aspx?tabid=9";
                string page = "";
                for (int i = 0; i < 150 && !(page.Contains(">Black tea<") && !page.Contains(">Green tea<")); i++, System.Threading.Thread.Sleep(1000))
                {
                    string form = host.Get(path);
                    page = Submit(path, form, f => { Set(f, "$QueryTextBox", "Black"); f[Regex.Match(form, "name=\"([^\"]*SearchDnnRadButton)\"").Groups[1].Value] = "Search"; });
                }
                Assert.Contains(">Black tea<", page);
                Assert.DoesNotContain(">Green tea<", page);
                Assert.Matches("QueryTextBox\"[^>]*value=\"Black\"|value=\"Black\"[^>]*QueryTextBox\"", page);
            }
            finally
            {
                host.Execute("DELETE FROM ModuleSettings WHERE ModuleID IN (12, 17) AND SettingName LIKE '%DisplayTemplate'");
            }
        }

        [Fact]
        public void TheShowcaseShowsItsCustomProductWithALinkToItsDetailPage()
        {
            StockStorefront();
            string product = host.Scalar("SELECT ProductID FROM SolmeTec_ProductVariant WHERE SKU = 'TEA-BLACK'");
            // The settings screen's template, mode "custom products" (5) and product list.
            host.Execute("DELETE FROM ModuleSettings WHERE ModuleID = 18; INSERT INTO ModuleSettings (ModuleID, SettingName, SettingValue) VALUES (18, 'ProductShowcaseDisplayTemplate', 'Standard2'), "
                + "(18, 'ProductShowcaseShowcaseMode', '5'), (18, 'ProductShowcaseCustomProductIDList', '" + product + "')");
            try
            {
                string page = host.Get("Default.aspx?tabid=9");
                Assert.Matches("<a class=\"ProductName\" href=\"[^\"]*(?:tabid=10&amp;ProductID=|/Product/)[^\"]*-" + product + "\">Black tea</a>", page);
                Assert.DoesNotMatch("class=\"ProductName\"[^>]*>Green tea<", page);
            }
            finally
            {
                host.Execute("DELETE FROM ModuleSettings WHERE ModuleID = 18");
            }
        }

        /// <summary>Showcases Standard5, 6 and 7 keep the module's frame duration (7000) when the page posts back.</summary>
        [Theory]
        [InlineData("Standard5")]
        [InlineData("Standard6")]
        [InlineData("Standard7")]
        public void TheShowcaseKeepsItsFrameDurationOnAPostBack(string template)
        {
            StockStorefront();
            host.Execute("DELETE FROM ModuleSettings WHERE ModuleID = 18; INSERT INTO ModuleSettings (ModuleID, SettingName, SettingValue) VALUES (18, 'ProductShowcaseDisplayTemplate', '" + template + "'), (18, 'ProductShowcaseFrameDuration', '7000')");
            try
            {
                string page = host.Get("Default.aspx?tabid=9");
                Assert.Contains("data-frame-duration=\"7000\"", page);
                Assert.Contains("data-frame-duration=\"7000\"", Submit("Default.aspx?tabid=9", page, f => { }));
            }
            finally
            {
                host.Execute("DELETE FROM ModuleSettings WHERE ModuleID = 18");
            }
        }

        /// <summary>Showcase Standard4's Add to cart (its script opens the link with the quantity box's value): the product's page puts that quantity into the cart.</summary>
        [Fact]
        public void TheShowcaseAddsItsProductToTheCart()
        {
            StockStore();
            UseTemplate(13, "ProductDetail", "Standard10");
            host.Execute("UPDATE SolmeTec_ProductVariant SET InventoryUnitType = 1 WHERE SKU = 'TEA-GREEN'; DELETE FROM ModuleSettings WHERE ModuleID = 18; INSERT INTO ModuleSettings (ModuleID, SettingName, SettingValue) VALUES (18, 'ProductShowcaseDisplayTemplate', 'Standard4'), "
                + "(18, 'ProductShowcaseShowcaseMode', '5'), (18, 'ProductShowcaseCustomProductIDList', '" + host.Scalar("SELECT ProductID FROM SolmeTec_ProductVariant WHERE SKU = 'TEA-GREEN'") + "')");
            host.Restart();
            try
            {
                string page = host.Get("Default.aspx?tabid=9");
                Assert.DoesNotContain("Out of stock", page);
                string click = System.Web.HttpUtility.HtmlDecode(Regex.Match(page, "onclick=\"javascript:__doPostBackReturnValue\\(([^\"]*)\"[^>]*>Add to cart<").Groups[1].Value);
                string link = Regex.Replace(Regex.Match(click, "^'(?:http://[^/]*/)?(.*)',''\\)").Groups[1].Value, "'\\+\\$find\\([^)]*\\)\\.get_textBoxValue\\(\\)\\+'", "2");
                Assert.NotEmpty(link);
                host.Get(link);
                Assert.Equal("TEA-GREEN|2", host.Scalar("SELECT v.SKU || '|' || d.Quantity FROM SolmeTec_SalesOrderDetail d JOIN SolmeTec_SalesOrder o ON o.SalesOrderID = d.SalesOrderID JOIN SolmeTec_ProductVariant v ON v.ProductVariantID = d.ProductVariantID WHERE o.Status = 3"));
            }
            finally
            {
                host.Execute("UPDATE SolmeTec_ProductVariant SET InventoryUnitType = 0 WHERE SKU = 'TEA-GREEN'; UPDATE SolmeTec_SalesOrder SET Status = 9 WHERE Status = 3; DELETE FROM ModuleSettings WHERE ModuleID IN (13, 18)");
                host.Restart();
            }
        }
    }
}
