using System;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Fenrotor.Host.Tests
{
    /// <summary>The manufacturer and distributor trees beside the product list (page 9) and the list each of their links opens.</summary>
    public partial class HostTests
    {
        private static bool brandsStocked;

        /// <summary>Beside the storefront's teas: a manufacturer "Hillside Estates" and a distributor "Harbour Imports", both of the Green tea's variant, not the Black tea's.</summary>
        private void StockBrands()
        {
            StockStorefront();
            if (brandsStocked) return;
            string now = "'" + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            foreach (var brand in new[] { new[] { "Manufacturer", "Hillside Estates" }, new[] { "Distributor", "Harbour Imports" } })
            {
                host.Execute("INSERT INTO SolmeTec_" + brand[0] + " (PortalID, Name, DisplayOrder, Published, CreateDate, UpdateDate) VALUES (0, '<locale en-US=\"" + brand[1] + "\" />', 0, 1, " + now + ", " + now + ")");
                host.Execute("UPDATE SolmeTec_ProductVariant SET " + brand[0] + "ID = (SELECT MAX(" + brand[0] + "ID) FROM SolmeTec_" + brand[0] + ") WHERE SKU = 'TEA-GREEN'");
            }
            host.Restart();
            brandsStocked = true;
        }

        /// <summary>The tree on page 9 links the name to the product list's page with its id; there the list holds only its product and the tree marks it.</summary>
        private void TheTreeLeadsToTheProductsOf(string family, string name)
        {
            string page = host.Get("Default.aspx?tabid=9");
            Assert.Contains(">Black tea<", page);
            // The link's pair, in the query string or in the friendly path ("/<family>ID/<value>").
            string link = HttpUtility.HtmlDecode(Regex.Match(page, "href=\"[^\"]*[?&/](?:amp;)?(" + family + "ID[=/][^\"&/]+)[^\"]*\"[^>]*>" + name + "<").Groups[1].Value).Replace('/', '=');
            Assert.NotEmpty(link);

            page = host.Get("Default.aspx?tabid=9&" + link);
            Assert.Contains(">Green tea<", page);
            Assert.DoesNotContain(">Black tea<", page);
            Assert.Matches("<li class=\"selected\"[^>]*><a href=\"[^\"]*" + family + "ID[=/][^>]*>" + name + "<", page);
        }

        [Fact]
        public void TheManufacturerTreeLeadsToItsProductsAndItsOtherTemplateRenders()
        {
            StockBrands();
            UseTemplate(12, "ProductList", "Standard6");
            UseTemplate(33, "Manufacturer", "Standard1");
            try
            {
                TheTreeLeadsToTheProductsOf("Manufacturer", "Hillside Estates");

                UseTemplate(33, "Manufacturer", "Standard2");
                string page = host.Get("Default.aspx?tabid=9");
                Assert.DoesNotContain("There was a problem loading the display template 'Standard", page);
                // Standard2's nodes, without Standard1's indent.
                Assert.Matches("<li><a href=\"[^\"]*ManufacturerID[=/][^>]*>Hillside Estates<", page);
            }
            finally
            {
                host.Execute("DELETE FROM ModuleSettings WHERE ModuleID IN (12, 33) AND SettingName LIKE '%DisplayTemplate'");
            }
        }

        [Fact]
        public void TheDistributorTreeLeadsToItsProducts()
        {
            StockBrands();
            UseTemplate(12, "ProductList", "Standard6");
            UseTemplate(34, "Distributor", "Standard1");
            try
            {
                TheTreeLeadsToTheProductsOf("Distributor", "Harbour Imports");
            }
            finally
            {
                host.Execute("DELETE FROM ModuleSettings WHERE ModuleID IN (12, 34) AND SettingName LIKE '%DisplayTemplate'");
            }
        }
    }
}
