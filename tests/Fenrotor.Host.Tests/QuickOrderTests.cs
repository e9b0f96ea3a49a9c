/*
 * Drives the quick order module on page 18 through full HTTP round trips to a test host, then
 * checks both the rendered HTML and the database. Each test follows the same pattern. It selects a
 * display template with UseTemplate and seeds the store. It posts forms rebuilt from the previous
 * response through Form, Submit and Set. Its finally block then returns the shared database to its
 * prior state. Cart lines are read from orders with status 3, which these tests treat as the open
 * cart, and moving them to status 9 ends that cart so the next test starts empty.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Fenrotor.Host.Tests
{
    /// <summary>The quick order (module 36 on page 18 of host/site.xml) and its display templates.</summary>
    public partial class HostTests
    {
        /// <summary>
        /// The module is reached by tab ID, so every GET and postback in this file goes to the same
        /// URL.
        /// </summary>
        private const string QuickOrderPage = "Default.aspx?tabid=18";

        [Fact]
        public void AVisitorFindsAProductBySkuOnTheQuickOrderAddsItsOtherSizeEditsTheLineAndChecksOut()
        {
            // The variant IDs read below depend on the store having been stocked first.
            StockStorefront();
            UseTemplate(36, "QuickOrder", "Standard1");
            string small = host.Scalar("SELECT ProductVariantID FROM SolmeTec_ProductVariant WHERE SKU = 'TEA-BLACK'");
            string large = host.Scalar("SELECT ProductVariantID FROM SolmeTec_ProductVariant WHERE SKU = 'TEA-BLACK-L'");
            // The quick order adds only variants whose stock is counted in units.
            host.Execute("UPDATE SolmeTec_ProductVariant SET InventoryUnitType = 1 WHERE SKU LIKE 'TEA-BLACK%'");
            // Everything changed from here on is undone in the finally block, even when an
            // assertion fails.
            try
            {
                string page = host.Get(QuickOrderPage);
                // The combo box's full control name serves both as the callback ID and as the form
                // key for its chosen value, so it is read from the rendered select instead of
                // being hard-coded.
                string combo = Regex.Match(page, "<select [^>]*name=\"([^\"]*ProductSearchDnnComboBox)\"").Groups[1].Value;

                // Typing in the product box asks for its items by the page's callback (the browser's WebForm_DoCallback).
                var fields = HostFixture.Form(page);
                fields["__CALLBACKID"] = combo;
                fields["__CALLBACKPARAM"] = "tea-black";
                // The callback answer lists matching products as options, and the captured digits
                // are the product's ID, used as the combo's posted value.
                string product = Regex.Match(host.Post(QuickOrderPage, fields), "<option value=\"(\\d+)\">\\s*Black tea\\s*</option>").Groups[1].Value;
                Assert.NotEmpty(product);

                // Choosing the product posts back: its variants, the one of the typed SKU chosen, with its price.
                page = Submit(QuickOrderPage, page, f => { f[combo] = product; f[combo + "$Input"] = "Black tea"; f["__EVENTTARGET"] = combo; });
                // Matching the selected option with small's ID shows that the SKU typed into the
                // search, TEA-BLACK, picked the 100 g variant out of the product's variants.
                Assert.Contains("<option selected=\"selected\" value=\"" + small + "\">Black tea 100 g - TEA-BLACK</option>", page);
                Assert.Contains("$12.00", page);
                // The dropdown's full name is found among the posted keys by its suffix, and
                // naming it as __EVENTTARGET makes the postback act as a change of that dropdown.
                page = Submit(QuickOrderPage, page, f => { Set(f, "$ProductVariantSearchDropDownList", large); f["__EVENTTARGET"] = f.Keys.First(k => k.EndsWith("$ProductVariantSearchDropDownList")); });
                Assert.Contains("$25.00", page);

                // Two of them into the cart: the quick order's lines and the cart page show them.
                page = Submit(QuickOrderPage, page, f => { Set(f, "$QuantitySearchDnnNumericTextBox", "2"); f["__EVENTTARGET"] = PostBackTarget(page, "AddToCartLinkButton"); });
                // The line text joins product and variant with " - ", and 2 × $25.00 gives the
                // $50.00 total checked next.
                Assert.Contains("Black tea - Black tea 250 g", page);
                Assert.Contains("$50.00", page);
                // Page 11 shows the same cart, with product and variant joined by a comma.
                Assert.Contains("Black tea, Black tea 250 g", host.Get("Default.aspx?tabid=11"));

                // The line's quantity changes, and the order goes to checkout.
                page = Submit(QuickOrderPage, page, f => { Set(f, "$QuantityDnnNumericTextBox", "3"); f["__EVENTTARGET"] = PostBackTarget(page, "UpdateLinkButton"); });
                // Updating the quantity to 3 gives 3 × $25.00 = $75.00, and the next assertion
                // confirms the stored quantity as well.
                Assert.Contains("$75.00", page);
                Assert.Equal("3", host.Scalar("SELECT d.Quantity FROM SolmeTec_SalesOrderDetail d JOIN SolmeTec_SalesOrder o ON o.SalesOrderID = d.SalesOrderID WHERE o.Status = 3"));
                Assert.Contains("<h1>Checkout</h1>", Submit(QuickOrderPage, page, f => f["__EVENTTARGET"] = PostBackTarget(page, "CheckoutLinkButton")));

                // Removed, the line leaves the cart.
                page = host.Get(QuickOrderPage);
                page = Submit(QuickOrderPage, page, f => f["__EVENTTARGET"] = PostBackTarget(page, "DeleteLinkButton"));
                Assert.DoesNotContain("Black tea 250 g", page);
                Assert.Equal("0", host.Scalar("SELECT COUNT(*) FROM SolmeTec_SalesOrderDetail d JOIN SolmeTec_SalesOrder o ON o.SalesOrderID = d.SalesOrderID WHERE o.Status = 3"));
            }
            finally
            {
                // This resets the unit type, closes any open cart and then deletes module 36's
                // settings, which removes the template chosen by UseTemplate.
                host.Execute("UPDATE SolmeTec_ProductVariant SET InventoryUnitType = 0 WHERE SKU LIKE 'TEA-BLACK%'; UPDATE SolmeTec_SalesOrder SET Status = 9 WHERE Status = 3");
                host.Execute("DELETE FROM ModuleSettings WHERE ModuleID = 36");
            }
        }

        [Fact]
        public void EachOtherQuickOrderTemplateRendersTheCartLine()
        {
            // StockStore seeds the store, and AddToCart(1) then leaves a Green tea line in the
            // cart for every template to show.
            StockStore();
            try
            {
                AddToCart(1);
                foreach (string template in new[] { "Standard2", "Standard3", "Standard4" })
                {
                    // The templates run one after another against the same cart, and each
                    // UseTemplate replaces the previous setting.
                    UseTemplate(36, "QuickOrder", template);
                    string page = host.Get(QuickOrderPage);
                    // A message naming the template would mean the template failed to load.
                    Assert.DoesNotContain("display template '" + template + "'", page);
                    Assert.DoesNotContain("Error 500", page);
                    Assert.Contains("ProductSearchDnnComboBox", page);
                    Assert.Contains("Green tea", page);
                }
            }
            finally
            {
                host.Execute("UPDATE SolmeTec_SalesOrder SET Status = 9 WHERE Status = 3");
                host.Execute("DELETE FROM ModuleSettings WHERE ModuleID = 36");
            }
        }
    }
}
