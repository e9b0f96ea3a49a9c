using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Fenrotor.Host.Tests
{
    /// <summary>The store's admin and management screens (Fenrotor.Dnn.SolmeTec), control keys of the store module (page 8, module 9).</summary>
    public partial class HostTests
    {
        private const string AdminScreen = "Default.aspx?tabid=8&mid=9&ctl=";

        /// <summary>Posts the screen's form with the given link button clicked.</summary>
        private string Click(string path, string page, string button, System.Action<System.Collections.Generic.Dictionary<string, string>> change = null)
        {
            return Submit(path, page, f => { change?.Invoke(f); f["__EVENTTARGET"] = PostBackTarget(page, "\\$" + Regex.Escape(button)); });
        }

        private static string Link(string page, string text)
        {
            return HttpUtility.HtmlDecode(Regex.Match(page, "href=\"(?:http://[^/\"]*)?/([^\"]*)\"[^>]*>" + Regex.Escape(text) + "<").Groups[1].Value);
        }

        /// <summary>
        /// S-51: the stocked variant gets a quantity in a warehouse (no screen in the sources makes
        /// warehouses, so one is put into the table).
        /// </summary>
        [Fact]
        public void InventoryOfAVariantIsSavedPerWarehouse()
        {
            StockStore();
            host.Execute("INSERT INTO SolmeTec_Warehouse (PortalID, Name, Street, City, PostalCode, CountryCode, Deleted, CreateDate, UpdateDate) VALUES (0, '<locale en-US=\"Dock warehouse\" />', '1 Dock Rd', 'Richmond', '23219', 'US', 0, '2026-01-01', '2026-01-01')");
            string variant = host.Scalar("SELECT MAX(ProductVariantID) FROM SolmeTec_ProductVariant WHERE SKU = 'TEA-GREEN'"), warehouse = host.Scalar("SELECT MAX(WarehouseID) FROM SolmeTec_Warehouse");
            string path = AdminScreen + "ProductInventoryControl&ProductVariantID=" + variant;
            try
            {
                string page = host.Get(path);
                Assert.Contains("Dock warehouse", page);
                Click(path, page, "SaveLinkButton", f => { Set(f, "$InventoryTextBox", "25"); Set(f, "$MinInventoryTextBox", "5"); });

                Assert.Equal("25|5", host.Scalar("SELECT Inventory || '|' || MinInventory FROM SolmeTec_ProductInventory WHERE ProductVariantID = " + variant + " AND WarehouseID = " + warehouse));
            }
            finally
            {
                host.Execute("DELETE FROM SolmeTec_ProductInventory WHERE WarehouseID = " + warehouse + "; UPDATE SolmeTec_Warehouse SET Deleted = 1 WHERE WarehouseID = " + warehouse);
            }
        }

        /// <summary>S-52: a review added for the product (ProductReviewID 0 opens a new one) is listed, then deleted from the list.</summary>
        [Fact]
        public void ReviewAddedIsListedAndDeleted()
        {
            StockStore();
            string list = AdminScreen + "ProductReviewControl&ProductID=" + host.Scalar("SELECT ProductID FROM SolmeTec_ProductVariant WHERE SKU = 'TEA-GREEN'");
            string page = host.Get(list + "&ProductReviewID=0");
            Click(list + "&ProductReviewID=0", page, "SaveLinkButton", f =>
            {
                Set(f, "$ApprovedCheckBox", "on"); Set(f, "$OverallRatingDnnRating", "4"); Set(f, "$TitleTextBox", "Fresh leaves");
                Set(f, "$CommentTextBox", "Brews well"); Set(f, "$UsernameTextBox", "admin");
            });
            Assert.Equal("4|1|1", host.Scalar("SELECT OverallRating || '|' || Approved || '|' || UserID FROM SolmeTec_ProductReview WHERE Title LIKE '%\"Fresh leaves\"%' AND Comment LIKE '%\"Brews well\"%'"));

            page = host.Get(list);
            Assert.Contains("Fresh leaves", page);
            Click(list, page, "DeleteLinkButton");
            Assert.Equal("0", host.Scalar("SELECT COUNT(*) FROM SolmeTec_ProductReview WHERE Title LIKE '%Fresh leaves%'"));
        }

        /// <summary>
        /// S-47/S-48: the fund list's Add link opens a new fund for the user; saved, it shows its
        /// history row, as does the history screen; then a second customer's list offers Add for its own.
        /// Unlicensed (no licence file) the code lets funds be saved: it refuses only when the licence
        /// file holds licences and none is valid here.
        /// </summary>
        [Fact]
        public void FundAddedForAUserShowsItsHistory()
        {
            string add = Link(host.Get(AdminScreen + "FundControl&UserID=1"), "Add");
            try
            {
                string page = Click(add, host.Get(add), "SaveLinkButton", f => { Set(f, "$AmountTextBox", "40"); Set(f, "$AdminNotesTextBox", "Goodwill"); });
                string fund = host.Scalar("SELECT MAX(FundID) FROM SolmeTec_Fund WHERE UserID = 1 AND Amount = 40 AND AdminNotes = 'Goodwill'");
                Assert.Equal("40", host.Scalar("SELECT CAST(AmountAdjustment AS INTEGER) FROM SolmeTec_FundHistory WHERE FundID = " + fund));
                Assert.Contains("$40.00", page.Substring(page.IndexOf("FundHistoryGridView")));
                Assert.Contains("$40.00", host.Get(AdminScreen + "FundHistoryControl&FundID=" + fund));

                // The second customer, made at the sales register.
                host.Get(AccountPage);
                string customer = Regex.Match(CallService("POST", "SalesRegister/User", 25, 14, "{\"Username\":\"fundee\",\"Email\":\"fundee@example.com\"}").Body, "\"UserID\":(\\d+)").Groups[1].Value;
                add = Link(host.Get(AdminScreen + "FundControl&UserID=" + customer), "Add");
                Click(add, host.Get(add), "SaveLinkButton", f => { Set(f, "$AmountTextBox", "15"); Set(f, "$AdminNotesTextBox", "Goodwill"); });
                Assert.Equal("15", host.Scalar("SELECT CAST(Amount AS INTEGER) FROM SolmeTec_Fund WHERE UserID = " + customer));
            }
            finally
            {
                host.Execute("DELETE FROM SolmeTec_FundHistory WHERE FundID IN (SELECT FundID FROM SolmeTec_Fund WHERE AdminNotes = 'Goodwill'); DELETE FROM SolmeTec_Fund WHERE AdminNotes = 'Goodwill'");
            }
        }

        /// <summary>S-49/S-50: the provider chosen and saved; its settings link opens the provider's screen, whose key is saved.</summary>
        [Fact]
        public void MachineProviderAndItsKeyAreSavedInTheConfiguration()
        {
            string path = AdminScreen + "MachineConfigurationControl";
            string page = host.Get(path);
            page = Submit(path, page, f => { Set(f, "$MachineProviderDropDownList", "OpenAI"); f["__EVENTTARGET"] = f.Keys.First(k => k.EndsWith("$MachineProviderDropDownList")); });
            Click(path, page, "SaveLinkButton", f => Set(f, "$MachineProviderDropDownList", "OpenAI"));
            Assert.Equal("OpenAI", host.Scalar("SELECT MachineProvider FROM SolmeTec_Configuration WHERE PortalID = 0"));
            Assert.Contains("<option selected=\"selected\" value=\"OpenAI\">", host.Get(path));

            string settings = Link(page, "Provider settings");
            Click(settings, host.Get(settings), "SaveLinkButton", f => Set(f, "$MachineProvidersOpenAIAPIKeyTextBox", "sk-test-key"));
            Assert.Equal("sk-test-key", host.Scalar("SELECT MachineProvidersOpenAIAPIKey FROM SolmeTec_Configuration WHERE PortalID = 0"));
        }

        /// <summary>
        /// S-54..S-57: a display template the store owner put into the portal's template folder (the
        /// sources hold none for these modules) is listed, chosen and saved in the configuration.
        /// </summary>
        [Theory]
        [InlineData("Favorite")]
        [InlineData("Fund")]
        [InlineData("Order")]
        [InlineData("Register")]
        public void ManageConfigurationSavesTheChosenTemplate(string family)
        {
            string folder = Path.Combine(host.HostDir, "DesktopModules", "SolmeTec", "Portals", "0", "Templates", "Storefront", "Manage" + family + "Display");
            Directory.CreateDirectory(Path.Combine(folder, "Custom"));
            try
            {
                string path = AdminScreen + "Manage" + family + "ConfigurationControl";
                string page = host.Get(path);
                Click(path, page, "SaveLinkButton", f => Set(f, "$DisplayTemplateDropDownList", Regex.Match(page, "value=\"([^\"]*/Custom/)\"").Groups[1].Value));

                Assert.Equal("Custom", host.Scalar("SELECT Manage" + family + "DisplayTemplate FROM SolmeTec_Configuration WHERE PortalID = 0"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>S-53: the picker lists the variants a search finds, by product, variant name and SKU.</summary>
        [Fact]
        public void VariantPickerListsTheVariantsFound()
        {
            StockStore();
            string path = AdminScreen + "ProductVariantCheckBoxListControl";
            string page = Click(path, host.Get(path), "SearchLinkButton", f => Set(f, "$QueryTextBox", "TEA-GREEN"));

            Assert.Contains("Green tea: Green tea (TEA-GREEN)</label>", page);
        }
    }
}
