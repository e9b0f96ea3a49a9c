/*
 * Works out a promotional price for one product variant and stores it on the variant's
 * PromotionPrice, leaving it null when no promotion applies. Rules come from the portal's cached
 * active product promotions, followed by the variant's own rule when its date window covers the
 * current UTC time. Each rule runs in that order against the same variant. XSLT rules receive an
 * XML snapshot of the product, the cart line and the visitor and return a price. Data rules either
 * set a fixed price or add an amount to the running price. The product, its categories, the
 * visitor XML and the role IDs are loaded lazily and shared across the rules of one call.
 */
using System;
using System.Net.Mail;
using System.Net.Sockets;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Configuration.Provider;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Security;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Xml.XPath;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Cache;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Mail;
using Fenrotor.Channel;
using Fenrotor.Data;
using Fenrotor.Data.Linq;
using Fenrotor.Dnn;
using Fenrotor.Globalization;
using Fenrotor.Globalization.Currency;
using Fenrotor.Globalization.Validation;
using Fenrotor.Machine;
using Fenrotor.Risk.Fraud;
using Fenrotor.Risk.Spam;
using Fenrotor.Shipping.USPS;
using Fenrotor.Xml.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    public partial class SalesPromotionController: ControllerBase<SalesPromotion,DataContextManager>
    {
        /// <summary>
        /// Later rules build on earlier ones: an adjustment adds to whatever PromotionPrice already
        /// holds, while an XSLT result or a fixed value replaces it. For example, with Price 20, a
        /// fixed -2 rule gives 18. A percent rule of -0.1 then adds -2 more, taken as a fraction of
        /// Price rather than of 18, giving 16. Nothing is returned, and errors are logged rather
        /// than thrown.
        /// </summary>
        private void CalculatePromotionPrice(ProductVariant productVariant, int quantity, DateTime? bookingStartDate, DateTime? bookingStopDate, XElement extension, int portalID, UserInfo user, string userName)
        {
            List<Rule> rules;
            Product productAsObject;
            XElement dataElem;

            try
            {
                IEnumerable<ProductCategory> productCategories;
                List<int> roleIDs;

                // Cleared first so a value from an earlier call cannot survive; if no rule applies
                // or every rule fails, the variant ends with no promotion price.
                productVariant.PromotionPrice = null;

                rules = new List<Rule>();

                // Add promotions applied to all products. Use cache for performance optimization.
                foreach (var salesPromotion in GetCachedActiveSalesPromotionsByPromotionType(portalID, SalesPromotionType.Product))
                {
                    // Promotions without rule text are skipped; the compiled form is what gets
                    // applied.
                    if (salesPromotion.PromotionRule != null)
                    {
                        rules.Add(salesPromotion.CompiledPromotionRule);
                    }
                }

                // Consider item-level promotions. Don't bother loading if the item doesn't have one.
                if (productVariant.PromotionRule != null && ((productVariant.PromotionStartDate == null) || (productVariant.PromotionStartDate <= DateTime.UtcNow)) && ((productVariant.PromotionStopDate == null) || (productVariant.PromotionStopDate >= DateTime.UtcNow)))
                {
                    // Either date bound may be null and then counts as open; both bounds are
                    // inclusive and compared with UTC now.
                    rules.Add(productVariant.CompiledPromotionRule);
                }

                // Nothing required to compute. Just skip this whole thing.
                if (rules.Count == 0)
                {
                    // PromotionPrice stays null here because it was reset above.
                    return;
                }

                // Assemble XML data for evaluating the conditions. Don't populate the product categories or roles until we have to.
                productCategories = null;

                // The product, its categories and the visitor block are built at most once per
                // call, on the first rule that needs them, and are then reused by later rules.
                productAsObject = null;
                dataElem = null;

                // Role IDs start empty and are filled by the first data rule that needs them; for
                // a null user the list stays empty, so no role condition can match that visitor.
                roleIDs = new List<int>();

                // Rules run in list order, global promotions before the item's own rule, so the
                // item rule acts on the result of the global ones.
                foreach (var rule in rules)
                {
                    // Each rule has its own try block. A bad rule, such as one missing an expected
                    // element or holding a number that will not parse, is logged and skipped, and
                    // the rules after it still run on the price reached so far.
                    try
                    {
                        // XSLT rules see the whole input built below. Its promotionPrice element
                        // holds the result of earlier rules in this call and is empty while that
                        // value is still null. Booking dates are written month/day/year without
                        // leading zeros in invariant culture, or left empty when not given.
                        if (rule.Type == RuleType.Xslt)
                        {
                            if (productAsObject == null)
                            {
                                // The cached product supplies the product id and name elements of
                                // the input.
                                productAsObject = new ProductController().GetCachedProduct(portalID, productVariant.ProductID);
                            }

                            if (productCategories == null)
                            {
                                productCategories = new ProductCategoryController().GetCachedProductCategoriesByProduct(portalID, productVariant.ProductID);
                            }

                            if (dataElem == null)
                            {
                                // The visitor block always carries the name passed in; the
                                // user-specific elements are added only when a user object is
                                // given, so anonymous visitors get just userName.
                                dataElem = new XElement("data", new XElement("userName", userName));

                                if (user != null)
                                {
                                    // Roles are listed by name here, whereas the data rules below
                                    // compare role IDs. Profile property names go through
                                    // XUtil.SanitizeName before they are used as element names.
                                    dataElem.Add(
                                        new XElement("userID", user.UserID),
                                        new XElement("users_userName", user.Username),
                                        new XElement("users_roles", user.Roles.Select(r => new XElement("role", r))),
                                        new XElement("users_email", user.Email),
                                        new XElement(
                                            "profile",
                                            new XElement(
                                                "properties",
                                                from pp in user.Profile.ProfileProperties.Cast<ProfilePropertyDefinition>()
                                                select new XElement(
                                                    XUtil.SanitizeName(pp.PropertyName),
                                                    pp.PropertyValue))));
                                }
                            }

                            // Don't cache the input, since this is unique per-visitor and per-visit.
                            var input =
                                new XElement(
                                    "data",
                                    new XElement("product",
                                        new XElement("productId", productAsObject.ProductID),
                                        new XElement("name", productAsObject.Name),
                                        new XElement("productCategories", productCategories.Select(pc => new XElement("productCategory", pc.CategoryID))),

                                        // Item variant
                                        new XElement("productVariant",
                                            new XElement("cartQuantity", quantity),
                                            new XElement("productId", productVariant.ProductID),
                                            new XElement("productVariantId", productVariant.ProductVariantID),
                                            new XElement("promotionPrice", productVariant.PromotionPrice),
                                            new XElement("name", productVariant.Name),
                                            new XElement("msrp", productVariant.MSRP),
                                            new XElement("productCost", productVariant.ProductCost),
                                            new XElement("sku", productVariant.SKU),
                                            new XElement("manufacturerId", productVariant.ManufacturerID),
                                            new XElement("distributorId", productVariant.DistributorID),
                                            new XElement("basePrice", productVariant.BasePrice),
                                            new XElement("price", productVariant.Price),
                                            new XElement("requiresShipping", productVariant.RequireShipping),
                                            new XElement("shippingPrice", productVariant.ShippingPrice),
                                            new XElement("requiresHandling", productVariant.RequireHandling),
                                            new XElement("handlingPrice", productVariant.HandlingPrice),
                                            new XElement("recurringInterval", productVariant.RecurringInterval),
                                            new XElement("recurringIntervalType", productVariant.RecurringIntervalType),
                                            new XElement("extension", productVariant.Extension))),

                                    new XElement("cart",
                                        new XElement("cartItem",
                                            new XElement("bookingStartDate", bookingStartDate == null ? null : bookingStartDate.Value.ToString(@"M/d/yyyy", CultureInfo.InvariantCulture)),
                                            new XElement("bookingStopDate", bookingStopDate == null ? null : bookingStopDate.Value.ToString(@"M/d/yyyy", CultureInfo.InvariantCulture)),
                                            new XElement("quantity", quantity),
                                            new XElement("extension", extension))));

                            // LINQ to XML copies an element that already has a parent, so the same
                            // visitor block can be added to each rule's input without being moved
                            // out of the previous one. The input root is data, with product, cart
                            // and this nested data element as children.
                            input.Add(dataElem);

                            // The full rule input is written to the debug log only when the
                            // portal's general log level is exactly 8; the configuration is read
                            // from cache for each XSLT rule.
                            if (new ConfigurationController().GetCachedConfigurationByPortal(portalID).GeneralLogLevel == 8)
                            {
                                var logInfo = new Dictionary<string, string>();

                                logInfo["RuleInput"] = input.ToString();

                                global::Fenrotor.Dnn.Util.LogDebug(portalID, logInfo);
                            }

                            // Return value must be a decimal value.
                            var output = rule.Transform(input).Descendants("number").Select(x => x.Element("xhtml")).FirstOrDefault();

                            // The price is the text of the xhtml child of the first number element
                            // anywhere in the transform's output. When that is missing or empty,
                            // the rule leaves PromotionPrice unchanged. When present, it replaces
                            // the running price outright, parsed with invariant culture so the
                            // decimal separator is always a dot.
                            if (!XUtil.IsNullOrEmpty(output))
                            {
                                productVariant.PromotionPrice = decimal.Parse(output.Value, CultureInfo.InvariantCulture);
                            }
                        }
                        else if (rule.Type == RuleType.Data)
                        {
                            // If source type is a static value...
                            var type = rule.DataFormula;

                            // Both spellings are accepted. Any other sourceType, including a
                            // differently cased one, falls through to the adjustment branch, where
                            // adjustmentType decides what happens.
                            if (type.Attribute("sourceType").Value == "currentValue" || type.Attribute("sourceType").Value == "currentvalue")
                            {
                                // A fixed price replaces whatever earlier rules produced.
                                productVariant.PromotionPrice = decimal.Parse(type.Element("value").Value, CultureInfo.InvariantCulture);
                            }
                            // ...otherwise adjust the existing price.
                            else
                            {
                                // increase is the signed change to the price and minimum is the
                                // floor; only the role branch applies the floor.
                                decimal increase;
                                decimal minimum;

                                // Adjust by given rate.
                                if (type.Attribute("adjustmentType").Value == "rate" || type.Attribute("adjustmentType").Value == "price")
                                {
                                    // For a "rate" or "price" adjustment, a "percent" amount is
                                    // a fraction of Price: with Price 20 and amount -0.1, the
                                    // increase is -2, giving 18. Any other type adds the amount
                                    // to the price as it stands.
                                    increase = 0;

                                    if (type.Element("dynamicType").Value == "percent")
                                    {
                                        // Percent amounts are fractions, not whole percentages:
                                        // 0.1 means ten percent of Price.
                                        increase = productVariant.Price * decimal.Parse(type.Element("dynamicAmount").Value, CultureInfo.InvariantCulture);
                                    }
                                    else
                                    {
                                        increase = decimal.Parse(type.Element("dynamicAmount").Value, CultureInfo.InvariantCulture);
                                    }

                                    // Nonzero promotions
                                    if (increase != decimal.Zero)
                                    {
                                        // With no promotion yet, the change starts from Price;
                                        // otherwise it stacks on the current promotion price. For
                                        // example, Price 20, existing promotion 18 and increase -1
                                        // give 17.
                                        productVariant.PromotionPrice = (productVariant.PromotionPrice == null ? productVariant.Price + increase : productVariant.PromotionPrice + increase);
                                    }
                                }
                                // Adjust based on attribute (price) of object
                                else if (type.Attribute("adjustmentType").Value == "attribute")
                                {
                                    // Groups in this branch are chosen by the visitor's roles
                                    // only; the product's categories are not consulted.
                                    increase = decimal.Zero;

                                    // Lazily load user roles
                                    if (user != null && roleIDs.Count == 0)
                                    {
                                        // Loaded only when a user is given and no IDs are held
                                        // yet; a user with no roles leaves the list empty, so the
                                        // load repeats for a later rule.
                                        var availableRoles = ServiceLocator<IRoleController, RoleController>.Instance.GetRoles(portalID);

                                        // First throws when a role name has no match among the
                                        // portal's roles. That exception is caught per rule, so
                                        // the rule is skipped, and any IDs already added stay in
                                        // the list for later rules.
                                        foreach (var role in user.Roles)
                                        {
                                            // Resolve the role name to its role ID.
                                            roleIDs.Add(availableRoles.Where(ri => ri.RoleName.Equals(role)).Select(ri => ri.RoleID).First());
                                        }
                                    }

                                    // Apply for any category?
                                    if (type.Element("categories").Elements("category").Count() > 0)
                                    {
                                        // Only groups whose minimumQuantity is absent, empty or at
                                        // most the cart quantity are considered: with minimum 10,
                                        // quantity 12 qualifies and quantity 5 does not. Groups
                                        // are tried in document order and the first that passes
                                        // wins.
                                        XElement category = null;

                                        // Find the first group that applies to this quantity and matches the visitor's roles.
                                        foreach (var cat in type.Element("categories").Elements("category").Where(ca => XUtil.IsNullOrEmpty(ca.Element("minimumQuantity")) || quantity >= int.Parse(ca.Element("minimumQuantity").Value, CultureInfo.InvariantCulture)).ToList())
                                        {
                                            // A group matches on roles when any value under its
                                            // positive element equals one of the visitor's role
                                            // IDs as text, so IDs must be written exactly as the
                                            // integer prints, without leading zeros.
                                            var isMatch = cat.Element("positive").Elements("category").Any(c2 => roleIDs.Any(ri => ri.ToString() == c2.Value));

                                            // A positive group is chosen when the visitor holds a
                                            // listed role. Any other evaluationType chooses the
                                            // group when the visitor holds none, which is always
                                            // the case for a visitor without a user object.
                                            if (cat.Element("evaluationType").Value == "positive")
                                            {
                                                if (isMatch)
                                                {
                                                    category = cat;

                                                    break;
                                                }
                                            }
                                            else if (!isMatch)
                                            {
                                                category = cat;

                                                break;
                                            }
                                        }

                                        // Apply the adjustment of the matching group.
                                        if (category != null)
                                        {
                                            // Same arithmetic as the rate adjustment: "percent"
                                            // multiplies the amount by Price, and other types add
                                            // it directly.
                                            if (category.Element("dynamicType").Value == "percent")
                                            {
                                                increase = productVariant.Price * decimal.Parse(category.Element("dynamicAmount").Value, CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                increase = decimal.Parse(category.Element("dynamicAmount").Value, CultureInfo.InvariantCulture);
                                            }

                                            // Nonzero
                                            if (increase != decimal.Zero)
                                            {
                                                // A zero amount leaves PromotionPrice untouched, so
                                                // a zero group does not turn a null promotion into
                                                // the plain Price.
                                                productVariant.PromotionPrice = (productVariant.PromotionPrice == null ? productVariant.Price + increase : productVariant.PromotionPrice + increase);
                                            }
                                        }
                                    }
                                }
                                // Role and category based pricing.
                                else if (type.Attribute("adjustmentType").Value == "role")
                                {
                                    // This branch needs both the visitor's role IDs and the
                                    // product's category IDs, each loaded once per call.
                                    increase = decimal.Zero;

                                    // Lazily load user roles
                                    if (user != null && roleIDs.Count == 0)
                                    {
                                        var availableRoles = ServiceLocator<IRoleController, RoleController>.Instance.GetRoles(portalID);

                                        foreach (var role in user.Roles)
                                        {
                                            // Resolve the role name to its role ID.
                                            roleIDs.Add(availableRoles.Where(ri => ri.RoleName.Equals(role)).Select(ri => ri.RoleID).First());
                                        }
                                    }

                                    // Lazily load product categories
                                    if (productCategories == null)
                                    {
                                        // These may already have been loaded by an earlier XSLT
                                        // rule in this call.
                                        productCategories = new ProductCategoryController().GetCachedProductCategoriesByProduct(portalID, productVariant.ProductID);
                                    }

                                    // And based on that update the price.
                                    if (type.Element("positive").Elements("role").Count() > 0)
                                    {
                                        XElement role = null;

                                        // Candidate groups sit under the rule's positive element
                                        // and are filtered by minimumQuantity in the same way as
                                        // the category groups: an absent or empty value means
                                        // always eligible.
                                        foreach (var rl in type.Element("positive").Elements("role").Where(ro => XUtil.IsNullOrEmpty(ro.Element("minimumQuantity")) || quantity >= int.Parse(ro.Element("minimumQuantity").Value, CultureInfo.InvariantCulture)).ToList())
                                        {
                                            // The group matches when both its role and its category conditions hold.
                                            var roleMatch = rl.Element("roles").Elements("role").Any(rr => roleIDs.Any(ri => ri.ToString() == rr.Value));
                                            // A roleEvaluationType other than positive inverts the
                                            // test, so such a group matches visitors who hold none
                                            // of the listed roles.
                                            roleMatch = rl.Element("roleEvaluationType").Value == "positive" ? roleMatch : !roleMatch;

                                            // Category IDs are compared as text, in the same way
                                            // as role IDs.
                                            var categoryMatch = rl.Element("categories").Elements("category").Any(rc => productCategories.Any(pc => pc.CategoryID.ToString() == rc.Value));
                                            // For example, take a group listing role 5 with
                                            // positive role evaluation and category 3 with any
                                            // other evaluationType. It matches a visitor in role 5
                                            // viewing a product only in category 7: roleMatch is
                                            // true, and categoryMatch becomes true after
                                            // inversion.
                                            categoryMatch = rl.Element("evaluationType").Value == "positive" ? categoryMatch : !categoryMatch;

                                            // Both tests must hold; the first such group in
                                            // document order is used and the rest are ignored.
                                            if (roleMatch & categoryMatch)
                                            {
                                                role = rl;

                                                break;
                                            }
                                        }

                                        if (role != null)
                                        {
                                            // The chosen group's amount is applied like the other
                                            // adjustments, either as a fraction of Price or as a
                                            // plain amount.
                                            if (role.Element("dynamicType").Value == "percent")
                                            {
                                                increase = productVariant.Price * decimal.Parse(role.Element("dynamicAmount").Value, CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                increase = decimal.Parse(role.Element("dynamicAmount").Value, CultureInfo.InvariantCulture);
                                            }

                                            // Nonzero
                                            if (increase != decimal.Zero)
                                            {
                                                productVariant.PromotionPrice = (productVariant.PromotionPrice == null ? productVariant.Price + increase : productVariant.PromotionPrice + increase);
                                            }
                                        }
                                    }

                                    // Apply minimum price.
                                    minimum = XUtil.IsNullOrEmpty(type.Element("minimum")) ? 0 : decimal.Parse(type.Element("minimum").Value, CultureInfo.InvariantCulture);

                                    // The floor comes from the minimum element, or is 0 when that
                                    // is absent or empty. It applies to the running price after
                                    // this rule, even when no group matched and the value came
                                    // from earlier rules: promotion 3 with minimum 5 becomes 5. A
                                    // null PromotionPrice compares as false and stays null, and
                                    // later rules can still move the price below the floor.
                                    if (productVariant.PromotionPrice < minimum)
                                    {
                                        productVariant.PromotionPrice = minimum;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e2)
                    {
                        // Logging and continuing keeps one broken rule from stopping the discounts
                        // of the others.
                        Exceptions.LogException(e2);
                    }
                }
            }
            catch (Exception e1)
            {
                // Failures outside a single rule, such as loading the cached promotions, are
                // logged and end the call with PromotionPrice as it stood at that point, null if
                // nothing was applied yet.
                Exceptions.LogException(e1);
            }
        }
    }
}
