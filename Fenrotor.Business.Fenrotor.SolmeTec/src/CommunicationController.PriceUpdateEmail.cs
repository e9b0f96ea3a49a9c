/*
 * Builds the sender, recipients, subject and bodies of a price-update message for one product
 * variant. It first gathers portal configuration, site URLs, user details, variant and product
 * data and gallery images into a single XML "data" element. It then applies the portal's template
 * rule for the user's preferred locale. An XSLT rule transforms that element, and the outputs are
 * read from elements of the result. A data rule is an XML message description whose fields are
 * token-replaced and resolved against the same element. Results come back through the ref
 * parameters, and any exception is logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;
using System.Xml.Xsl;
using System.Data.Linq.ModelAdapter.Dnn;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Services.Localization;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Services.Mail;
using DotNetNuke.Services.Exceptions;
using Fenrotor.Data.Linq;
using Fenrotor.Data.Dnn;
using Fenrotor.Dnn;
using Fenrotor.Xml.Linq;
using Fenrotor.Xml.Xsl;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	public partial class CommunicationController
	{
        /// <summary>
        /// The ref parameters are the only output, and each one is written only on the branch that
        /// sets it. If the rule is neither XSLT nor a data rule, or if the data rule's type is not
        /// a mail message, the caller's values come back unchanged. An exception part way through
        /// leaves whatever was assigned before it, so callers must check the values before sending.
        /// </summary>
        public void CreateProductVariantPriceUpdateEmail(ProductVariant productVariant, UserInfo user, int portalID, ref string mailFrom, ref string mailTo, ref string mailBcc, ref string subject, ref string textBody, ref string htmlBody)
        {
            try
            {
                // The cached per-portal configuration supplies the localized template, the sender
                // address, the store name, the log level and the tokenizer switch used further
                // down.
                var configuration = new ConfigurationController().GetCachedConfigurationByPortal(portalID);

                var portalSettings = PortalController.Instance.GetCurrentPortalSettings();

                // When no current portal settings are available, the settings are built from the
                // portal's aliases. OrderByDescending on IsPrimary sorts true before false, so the
                // primary alias is picked when one exists; with no aliases at all, FirstOrDefault
                // passes null.
                if (portalSettings == null)
                {
                    portalSettings = new PortalSettings(0, PortalAliasController.Instance.GetPortalAliasesByPortalId(portalID).OrderByDescending(pa => pa.IsPrimary).FirstOrDefault());
                }

                // The template text is looked up for the user's preferred locale, so the language
                // of the message follows the recipient's profile rather than the current request.
                var rule = new Rule(configuration.CommunicationProductVariantPriceUpdateEmailTemplate.GetValue(user.Profile.PreferredLocale));

                var toTransform = new XElement("data");

                toTransform.Add(new XElement("configuration",
                        new XElement("sender_email", configuration.GeneralEmailSender),
                        new XElement("store_name", configuration.GeneralStoreName.GetValue(user.Profile.PreferredLocale))
                        ));

                // The store_url element is optional. If the tab lookup or the URL building throws,
                // the element is simply left out and the rest of the data is still built and sent
                // to the template.
                try
                {
                    toTransform.Add(new XElement("store_url",
                        new XElement("default", Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(portalID, "Default", false), portalSettings, "", new string[0]))));
                }
                catch
                {
                }

                // The site_urls element carries tab IDs and the portal's aliases with their
                // culture codes rather than finished links. A template can therefore assemble
                // culture-specific URLs itself.
                var siteUrls = new XElement("site_urls",
                        new XElement("default",
                            new XElement("url",
                                new XElement("tab_id", Global.GetLocalizedDefaultModuleTabID(portalID, "Default", false)))),
                        new XElement("account_home",
                            new XElement("url",
                                new XElement("tab_id", Global.GetLocalizedDefaultModuleTabID(portalID, "AccountHome", false)))),
                        new XElement("store_urls",
                            PortalAliasController.Instance.GetPortalAliasesByPortalId(portalID).Select(pa => new XElement("site_url",
                                new XElement("culture_code", pa.CultureCode),
                                new XElement("http_alias", pa.HTTPAlias),
                                new XElement("primary", pa.IsPrimary),
                                new XElement("portal_alias_id", pa.PortalAliasID)
                            ))),
                        new XElement("portal_id", portalID)
                    );

                toTransform.Add(siteUrls);

                // The user element is added even when it stays empty, so templates can always
                // select the user node without first testing whether it exists.
                var userElement = new XElement("user");

                toTransform.Add(userElement);

                if (user != null)
                {
                    // Profile property names go through XUtil.SanitizeName because XElement
                    // rejects names that are not valid XML names. Any property name with a space
                    // or other invalid character would otherwise throw and abort the whole
                    // message.
                    userElement.Add(
                    new XElement("first_name", user.FirstName),
                    new XElement("last_name", user.LastName),
                    new XElement("user_id", user.UserID),
                    new XElement("user_name", user.Username),
                    new XElement("roles", user.Roles.Select(r => new XElement("role", r))),
                    new XElement("email", user.Email),
                    new XElement("profile",
                        new XElement("properties",
                            user.Profile.ProfileProperties.Cast<ProfilePropertyDefinition>().Select(pp => new XElement(XUtil.SanitizeName(pp.PropertyName), pp.PropertyValue))))
                    );
                }

                // The rawPath value stays empty for an unpublished product. The url/raw elements
                // are then still emitted, but with no text.
                Product product = productVariant.CachedProduct;
                string rawPath = "";

                if (product.Published)
                {
                    int productDetailTabID = 0;

                    // With no ProductDetailUrl, the portal's default product-detail module tab is
                    // used. Otherwise the field must hold a numeric tab ID that is mapped to its
                    // localized tab; a non-numeric value makes int.Parse throw, and the outer
                    // catch then logs it with no message produced.
                    if (String.IsNullOrEmpty(product.ProductDetailUrl))
                    {
                        productDetailTabID = Global.GetLocalizedDefaultModuleTabID(portalID, "ProductDetail", true);
                    }
                    else
                    {
                        productDetailTabID = int.Parse(product.ProductDetailUrl).GetLocalizedTabID(product.PortalID);
                    }

                    var parameters = new List<String>();

                    // The product ID and the product's UrlName go through Util.OptimizeQueryValue
                    // and are URL-encoded; the product Name is used when UrlName is empty.
                    parameters.Add("productid=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(productVariant.CachedProduct.ProductID.ToString(), String.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue())));

                    Globals.NavigateURL(productDetailTabID, portalSettings, null, parameters.ToArray());

                    // The variant parameter is added after the product parameter, so the final
                    // link carries both, with productid first.
                    parameters.Add("productvariantid=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())));

                    // This is the link exposed to templates as url/raw, both at variant level and
                    // inside the product element.
                    rawPath = Globals.NavigateURL(productDetailTabID, portalSettings, null, parameters.ToArray());
                }

                var galleryController = new GalleryController();

                string galleryPath = Globals.NavigateURL(portalSettings.DefaultTabId, portalSettings, null, new string[0]);
                galleryPath = galleryPath.Substring(0, galleryPath.IndexOf(portalSettings.PortalAlias.HTTPAlias) + portalSettings.PortalAlias.HTTPAlias.Length);
                galleryPath = galleryPath + "/Portals/" + portalSettings.PortalId.ToString() + "/Gallery/";

                // Each image URL is the gallery Host followed by the escaped, lowercased path, and
                // only the path is lowercased. For example, a path "A B.jpg" escapes to
                // "A%20B.jpg" and becomes "a%20b.jpg", which also lowercases any hex digits in the
                // escapes. For primary_image, if the variant has any gallery entries, the first
                // Format 3 entry of the variant is used. Only when the variant has no entries at
                // all does it fall back to the product's first Format 3 entry. So a variant whose
                // images are all of other formats gets no primary_image. The warehouse element is
                // empty when the variant has no warehouse.
                toTransform.Add(new XElement("product_variant",
                    new XElement("base_price", productVariant.BasePrice),
                    new XElement("gallery",
                        galleryController.GetCachedGalleriesByProductVariant(portalID, productVariant.ProductVariantID).Select(g => new XElement("image",
                            new XElement("name", g.Name.GetValue(user.Profile.PreferredLocale)),
                            new XElement("original",
                                new XElement("url", new StringBuilder().Insert(0, g.Host).Insert(g.Host.Length, Uri.EscapeDataString(g.PathOriginal).ToLower()).ToString()),
                                 new XElement("size", g.SizeOriginal)),
                            new XElement("detail",
                                new XElement("url", new StringBuilder().Insert(0, g.Host).Insert(g.Host.Length, Uri.EscapeDataString(g.PathDetail).ToLower()).ToString()),
                                 new XElement("size", g.SizeDetail)),
                            new XElement("preview",
                                new XElement("url", new StringBuilder().Insert(0, g.Host).Insert(g.Host.Length, Uri.EscapeDataString(g.PathPreview).ToLower()).ToString()),
                                 new XElement("size", g.SizePreview)),
                            new XElement("thumb",
                                new XElement("url", new StringBuilder().Insert(0, g.Host).Insert(g.Host.Length, Uri.EscapeDataString(g.PathThumb).ToLower()).ToString()),
                                 new XElement("size", g.SizeThumb))
                        )
                    )),
                    new XElement("inventory", productVariant.Inventory),
                    new XElement("inventory_unit_type", productVariant.InventoryUnitType),
                    galleryController.GetCachedGalleriesByProductVariant(portalID, productVariant.ProductVariantID).Count > 0 ?
                        galleryController.GetCachedGalleriesByProductVariant(portalID, productVariant.ProductVariantID).Where(g => g.Format == 3).Take(1).Select(g => new XElement("primary_image",
                        new XElement("name", g.Name.GetValue(user.Profile.PreferredLocale)),
                        new XElement("original",
                            new XElement("url", new StringBuilder().Insert(0, g.Host).Insert(g.Host.Length, Uri.EscapeDataString(g.PathOriginal).ToLower()).ToString()),
                                 new XElement("size", g.SizeOriginal)),
                        new XElement("detail",
                            new XElement("url", new StringBuilder().Insert(0, g.Host).Insert(g.Host.Length, Uri.EscapeDataString(g.PathDetail).ToLower()).ToString()),
                                 new XElement("size", g.SizeDetail)),
                        new XElement("preview",
                            new XElement("url", new StringBuilder().Insert(0, g.Host).Insert(g.Host.Length, Uri.EscapeDataString(g.PathPreview).ToLower()).ToString()),
                                 new XElement("size", g.SizePreview)),
                        new XElement("thumb",
                            new XElement("url", new StringBuilder().Insert(0, g.Host).Insert(g.Host.Length, Uri.EscapeDataString(g.PathThumb).ToLower()).ToString()),
                                 new XElement("size", g.SizeThumb))
                        )) :
                        galleryController.GetCachedGalleriesByProduct(portalID, productVariant.ProductID).Where(g => g.Format == 3).Take(1).Select(g => new XElement("primary_image",
                        new XElement("name", g.Name.GetValue(user.Profile.PreferredLocale)),
                        new XElement("original",
                            new XElement("url", new StringBuilder().Insert(0, g.Host).Insert(g.Host.Length, Uri.EscapeDataString(g.PathOriginal).ToLower()).ToString()),
                                 new XElement("size", g.SizeOriginal)),
                        new XElement("detail",
                            new XElement("url", new StringBuilder().Insert(0, g.Host).Insert(g.Host.Length, Uri.EscapeDataString(g.PathDetail).ToLower()).ToString()),
                                 new XElement("size", g.SizeDetail)),
                        new XElement("preview",
                            new XElement("url", new StringBuilder().Insert(0, g.Host).Insert(g.Host.Length, Uri.EscapeDataString(g.PathPreview).ToLower()).ToString()),
                                 new XElement("size", g.SizePreview)),
                        new XElement("thumb",
                            new XElement("url", new StringBuilder().Insert(0, g.Host).Insert(g.Host.Length, Uri.EscapeDataString(g.PathThumb).ToLower()).ToString()),
                                 new XElement("size", g.SizeThumb))
                        )),
                    new XElement("msrp", productVariant.MSRP),
                    new XElement("name", productVariant.Name.GetValue(user.Profile.PreferredLocale)),
                    new XElement("previous_base_price", productVariant.PreviousBasePrice),
                    new XElement("previous_promotion_rule", productVariant.PreviousPromotionRule),
                    new XElement("product",
                        new XElement("gallery", galleryController.GetCachedGalleriesByProduct(portalID, productVariant.ProductID).Select(g => new XElement("image",
                            new XElement("name", g.Name.GetValue(user.Profile.PreferredLocale)),
                            new XElement("original",
                                new XElement("url", new StringBuilder().Insert(0, g.Host).Insert(g.Host.Length, Uri.EscapeDataString(g.PathOriginal).ToLower()).ToString()),
                                 new XElement("size", g.SizeOriginal)),
                            new XElement("detail",
                                new XElement("url", new StringBuilder().Insert(0, g.Host).Insert(g.Host.Length, Uri.EscapeDataString(g.PathDetail).ToLower()).ToString()),
                                 new XElement("size", g.SizeDetail)),
                            new XElement("preview",
                                new XElement("url", new StringBuilder().Insert(0, g.Host).Insert(g.Host.Length, Uri.EscapeDataString(g.PathPreview).ToLower()).ToString()),
                                 new XElement("size", g.SizePreview)),
                            new XElement("thumb",
                                new XElement("url", new StringBuilder().Insert(0, g.Host).Insert(g.Host.Length, Uri.EscapeDataString(g.PathThumb).ToLower()).ToString()),
                                 new XElement("size", g.SizeThumb))
                        ))),
                    new XElement("name", productVariant.CachedProduct.Name.GetValue(user.Profile.PreferredLocale)),
                    new XElement("url",
                        new XElement("raw", rawPath)),
                    new XElement("summary", productVariant.CachedProduct.Summary.GetValue(user.Profile.PreferredLocale))),
                    new XElement("url",
                        new XElement("raw", rawPath)),
                    new XElement("promotion_rule", productVariant.PromotionRule),
                    new XElement("sku", productVariant.SKU),
                    new XElement("summary", productVariant.Summary.GetValue(user.Profile.PreferredLocale)),
                    productVariant.Warehouse == null ? new XElement("warehouse") : new XElement("warehouse",
                    new XElement("city", productVariant.Warehouse.City),
                    new XElement("country_code", productVariant.Warehouse.CountryCode),
                    new XElement("district", productVariant.Warehouse.District),
                    new XElement("email", productVariant.Warehouse.Email),
                    new XElement("phone", productVariant.Warehouse.Phone),
                    new XElement("postal_code", productVariant.Warehouse.PostalCode),
                    new XElement("street", productVariant.Warehouse.Street),
                    new XElement("subdivision_code", productVariant.Warehouse.SubdivisionCode),
                    new XElement("unit", productVariant.Warehouse.Unit)),
                    new XElement("warehouse_id",  productVariant.WarehouseID)
                    )
                );

                // Only at log level 8 is the complete data element written to the debug log. This
                // shows exactly what the template received.
                if (configuration.GeneralLogLevel == 8)
                {
                    Util.LogDebug(portalID, new Dictionary<string, string> { { "communication_controller_send_product_variant_price_update_email", toTransform.ToString() } });
                }

                if (rule.Type == RuleType.Xslt)
                {
                    // The XSLT result is searched with Descendants, so the from, to, cc, subject,
                    // text and html elements may sit at any depth. Where an element appears more
                    // than once, the first one wins.
                    XDocument sender = rule.Transform(toTransform);

                    // The from and subject elements are required: FirstOrDefault returns null when
                    // one is missing, reading Value then throws, and the outer catch ends
                    // processing.
                    mailFrom = sender.Descendants("from").FirstOrDefault().Value;
                    // The message goes to the user's own email when the template gives no to
                    // element or an empty one.
                    mailTo = sender.Descendants("to").FirstOrDefault().IsNullOrEmpty() ? user.Email : sender.Descendants("to").FirstOrDefault().Value;
                    // The template's cc element fills mailBcc, and it becomes an empty string when
                    // absent or empty.
                    mailBcc = sender.Descendants("cc").FirstOrDefault().IsNullOrEmpty() ? "" : sender.Descendants("cc").FirstOrDefault().Value;
                    subject = sender.Descendants("subject").FirstOrDefault().Value;
                    if (sender.Descendants("text").FirstOrDefault() != null)
                    {
                        // The text body takes only the element's text content, so any markup
                        // inside it is dropped. When there is no text element, textBody is left as
                        // the caller passed it.
                        textBody = sender.Descendants("text").FirstOrDefault().Value;
                    }

                    if (sender.Descendants("html").FirstOrDefault() != null)
                    {
                        // Unlike the text body, the html body uses ToString, so it keeps the
                        // element's markup, including the html tags themselves.
                        htmlBody = sender.Descendants("html").FirstOrDefault().ToString();
                        // Every carriage return is removed, which leaves line feeds as the only
                        // line breaks in the HTML body.
                        htmlBody = System.Text.RegularExpressions.Regex.Replace(htmlBody, @"^\s*$\n|\r", "");
                    }
                }
                else if (rule.Type == RuleType.Data)
                {
                    // A data rule's formula must be XML whose root has a type attribute. A missing
                    // attribute throws on Value and is caught below, and any type other than a
                    // mail message assigns nothing.
                    var data = XElement.Parse(rule.Formula);

                    if (data.Attribute("type").Value == "System.Net.Mail.MailMessage")
                    {
                        mailFrom = data.Element("from").Value;
                        // Each field follows the same two steps. When the tokenizer is active,
                        // ReplaceTokens runs first with this user and portal. The result is then
                        // resolved through Transform against the data element built above.
                        mailFrom = toTransform.Transform(configuration.GeneralStringTokenizerActive ? mailFrom.ReplaceTokens(null, user, portalID) : mailFrom);

                        // When the resolved sender comes out empty, the configured general sender
                        // address is used instead.
                        if (String.IsNullOrEmpty(mailFrom))
                        {
                            mailFrom = configuration.GeneralEmailSender;
                        }

                        // When IsNullOrEmpty reports the to element absent or empty, the message
                        // goes to the user's own email address.
                        if (!data.Element("to").IsNullOrEmpty())
                        {
                            mailTo = data.Element("to").Value;
                            mailTo = toTransform.Transform(configuration.GeneralStringTokenizerActive ? mailTo.ReplaceTokens(null, user, portalID) : mailTo);
                        }
                        else
                        {
                            mailTo = user.Email;
                        }

                        if (!data.Element("cc").IsNullOrEmpty())
                        {
                            // As in the XSLT branch, the cc element feeds mailBcc, and it is set
                            // to an empty string when not given.
                            mailBcc = data.Element("cc").Value;
                            mailBcc = toTransform.Transform(configuration.GeneralStringTokenizerActive ? mailBcc.ReplaceTokens(null, user, portalID) : mailBcc);
                        }
                        else
                        {
                            mailBcc = "";
                        }

                        // The subject element is required here too; when it is missing, Element
                        // returns null and reading Value throws.
                        subject = data.Element("subject").Value;
                        subject = toTransform.Transform(configuration.GeneralStringTokenizerActive ? subject.ReplaceTokens(null, user, portalID) : subject);

                        // The body element fills only htmlBody, and textBody is never set on this
                        // branch. Its Transform call passes true, unlike the other fields.
                        htmlBody = data.Element("body").Value;
                        htmlBody = toTransform.Transform(configuration.GeneralStringTokenizerActive ? htmlBody.ReplaceTokens(null, user, portalID) : htmlBody, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failure is only visible in the log
                // and in the ref values left unset.
                Exceptions.LogException(ex);
            }
        }
    }
}
