/*
 * Tests the wish list module on page 17 through the test host, covering the full sharing path and
 * the rendering of every other template. The first test works through the account page. It creates
 * a published list by posting its form, adds a product from the product page, follows the share
 * link from the account page, searches the list by a partial name and moves its row into the cart.
 * The second test inserts a list directly into the database under a fixed GUID and opens it under
 * each remaining template. Both tests set Green tea's stock to be counted in units and restore it
 * in their finally blocks, together with the lists and settings they created.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Fenrotor.Host.Tests
{
    /// <summary>The wish list page (page 17, module 35) and its display templates (Fenrotor.Dnn.SolmeTec Templates/Storefront/WishListDisplay).</summary>
    public partial class HostTests
    {
        private const string WishListPage = "Default.aspx?tabid=17";

        /// <summary>A published list made on the account page, the product added from its page; the list's share link opens it on the wish list page with its price, where a search also finds it, and its row's Add to cart puts the item in the cart.</summary>
        [Fact]
        public void ASharedWishListsItemGoesToTheVisitorsCart()
        {
            StockStore();
            UseTemplate(35, "WishList", "Standard1");
            UseTemplate(13, "ProductDetail", "Standard10");
            const string module = "ViewSolmeTecManageWishList";
            // The list's rows offer Add to cart for variants whose stock is counted in units.
            host.Execute("UPDATE SolmeTec_ProductVariant SET InventoryUnitType = 1 WHERE SKU = 'TEA-GREEN'");
            try
            {
                // Posting the account page with WishListID=0 saves a new list named Wedding. The
                // registrant's names are filled in and the Published box is checked, so the list
                // can be shared.
                SaveAddress(Account + "&WishListID=0", module, "Shipping", "1 Main St", f => { Set(f, "$NameTextBox", "Wedding"); Set(f, "$RegistrantFirstNameTextBox", "Ann"); Set(f, "$RegistrantLastNameTextBox", "Buyer"); f[module + "$PublishedCheckBox"] = "on"; });
                // MAX takes the newest Wedding list in case an earlier run left one behind.
                string wishList = host.Scalar("SELECT MAX(WishListID) FROM SolmeTec_WishList WHERE Name = 'Wedding'");
                // Requests the product page with this list's ID and a quantity of 2, which is
                // expected to put Green tea on the list.
                host.Get("Default.aspx?tabid=10&ProductID=" + host.Scalar("SELECT ProductID FROM SolmeTec_ProductVariant WHERE SKU = 'TEA-GREEN'") + "&PageAction=3&WishListID=" + wishList + "&ProductVariantQuantity=2");

                string share = HttpUtility.HtmlDecode(Regex.Match(host.Get(Account + "&WishListID=" + wishList), "id=\"[^\"]*ShareLinkHyperLink\" href=\"([^\"]*)\"").Groups[1].Value);
                Assert.Matches("tabid=17|/Wishlist/", share);
                // An absolute share link is requested as it is, and a relative one is cut to start
                // at Default.aspx.
                string path = share.StartsWith("http") ? share : share.Substring(share.IndexOf("Default.aspx", StringComparison.Ordinal));
                string page = host.Get(path);
                Assert.Contains("Wedding", page);
                // Singleline lets .* cross line breaks, so the row's name, $8.00 price and
                // quantity cell of 2 may sit on different lines but must appear in that order.
                Assert.Matches(new Regex(">Green tea</a>.*\\$8\\.00.*<td>2</td>", RegexOptions.Singleline), page);

                string search = host.Get(WishListPage);
                // The partial name "Wedd" must still find the list.
                search = Submit(WishListPage, search, f => { Set(f, "$SearchTextBox", "Wedd"); f["__EVENTTARGET"] = "ViewSolmeTecWishList$ctl00$SearchLinkButton"; });
                Assert.Contains(">Wedding</a>", search);

                // In GridView naming ctl01 is the header row, so ctl02 is the list's first item
                // row, whose Add to cart is posted.
                page = Submit(path, page, f => f["__EVENTTARGET"] = "ViewSolmeTecWishList$ctl00$WishListDetailGridView$ctl02$AddToCartLinkButton");
                Assert.Contains("Shopping Cart", page);
                Assert.Contains("$8.00", page);
                // Exactly one line must now be in the open cart.
                Assert.Equal("1", host.Scalar("SELECT COUNT(*) FROM SolmeTec_SalesOrderDetail d JOIN SolmeTec_SalesOrder o ON o.SalesOrderID = d.SalesOrderID WHERE o.Status = 3"));
            }
            finally
            {
                host.Execute("UPDATE SolmeTec_ProductVariant SET InventoryUnitType = 0 WHERE SKU = 'TEA-GREEN'; UPDATE SolmeTec_SalesOrder SET Status = 9 WHERE Status = 3; DELETE FROM ModuleSettings WHERE ModuleID IN (13, 35) AND SettingName LIKE '%DisplayTemplate'");
                // List details are deleted before the lists they belong to, selected through the
                // lists' name.
                host.Execute("DELETE FROM SolmeTec_WishListDetail WHERE WishListID IN (SELECT WishListID FROM SolmeTec_WishList WHERE Name = 'Wedding'); DELETE FROM SolmeTec_WishList WHERE Name = 'Wedding'");
            }
        }

        /// <summary>Each other template shows a list's item and offers the search.</summary>
        [Fact]
        public void EveryOtherWishListTemplateRenders()
        {
            StockStore();
            // A fixed GUID lets the page open this list by WishListGUID, and now is already quoted
            // so it can be spliced into the SQL as a literal.
            string now = "'" + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + "'", guid = "3F2504E0-4F89-11D3-9A0C-0305E82C3301";
            // The list is made for the admin user, published, with a US shipping country.
            host.Execute("INSERT INTO SolmeTec_WishList (PortalID, UserID, Name, WishListGUID, WishListType, Published, ShippingCountryCode, CreateDate, UpdateDate) SELECT 0, UserID, 'Housewarming', '" + guid + "', 1, 1, 'US', " + now + ", " + now + " FROM Users WHERE Username = 'admin'");
            // MAX(WishListID) points the detail at the list inserted just above, and asks for 4
            // units of Green tea.
            host.Execute("INSERT INTO SolmeTec_WishListDetail (WishListID, ProductVariantID, DesiredQuantity, WishListDetailDate, CreateDate, UpdateDate) SELECT MAX(WishListID), (SELECT ProductVariantID FROM SolmeTec_ProductVariant WHERE SKU = 'TEA-GREEN'), 4, " + now + ", " + now + ", " + now + " FROM SolmeTec_WishList; UPDATE SolmeTec_ProductVariant SET InventoryUnitType = 1 WHERE SKU = 'TEA-GREEN'");
            try
            {
                foreach (string template in new[] { "Standard2", "Standard3", "Standard4" })
                {
                    UseTemplate(35, "WishList", template);
                    // The list is opened by its GUID, not by page state, so each template renders
                    // the same data.
                    string page = host.Get(WishListPage + "&WishListGUID=" + guid);
                    Assert.DoesNotContain("There was a problem loading the display template", page);
                    Assert.Matches(new Regex(">Green tea</a>.*\\$8\\.00.*Add to cart", RegexOptions.Singleline), page);
                    // The bare wish list page must still offer the search for every template.
                    Assert.Contains("SearchLinkButton", host.Get(WishListPage));
                }
            }
            finally
            {
                host.Execute("UPDATE SolmeTec_ProductVariant SET InventoryUnitType = 0 WHERE SKU = 'TEA-GREEN'; DELETE FROM SolmeTec_WishListDetail WHERE WishListID IN (SELECT WishListID FROM SolmeTec_WishList WHERE Name = 'Housewarming'); DELETE FROM SolmeTec_WishList WHERE Name = 'Housewarming'; DELETE FROM ModuleSettings WHERE ModuleID = 35 AND SettingName = 'WishListDisplayTemplate'");
            }
        }
    }
}
