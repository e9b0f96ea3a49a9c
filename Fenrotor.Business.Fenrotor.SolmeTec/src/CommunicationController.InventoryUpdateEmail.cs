/*
 * Builds the sender, recipients, subject and bodies of a product variant inventory update email
 * and returns them through the ref parameters. It reads the portal's cached configuration and
 * assembles one XML document describing the store, the portal, the customer account and the
 * variant with its parent product, images, links and warehouse. It then runs the locale-specific
 * rule over that document. An XSLT rule's output is searched for the mail fields, while a Data
 * rule of type "MVP" supplies text templates that are token-replaced and passed through
 * XslTokenTransform against the same XML. Any exception is logged and swallowed, so the caller
 * keeps whatever ref values were assigned before the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Xml.Linq;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Mail;
using DotNetNuke.Services.Search;
using DotNetNuke.Services.Search.Entities;
using Fenrotor.Data.Dnn;
using Fenrotor.Dnn;
using Fenrotor.Xml.Linq;
using Fenrotor.Xml.Xsl;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    ///     Contains methods to generate HTML and XML bodies for emails created by the communication rules
    /// </summary>
    public partial class CommunicationController
    {
        /// <summary>
        ///     Creates the email fields for a product variant inventory update / out of stock email rule
        /// </summary>
        /// <param name="portalID">The portal id for the site to generate the emails from</param>
        /// <param name="mailFrom">Email address emails are from</param>
        /// <param name="mailTo">Email address the emails are sent to</param>
        /// <param name="mailBcc">Email address the emails are also sent to in bcc</param>
        /// <param name="subject">Email subject</param>
        /// <param name="textBody">body in text format</param>
        /// <param name="htmlBody">body in html format</param>
        public void CreateProductVariantInventoryUpdateEmail(ProductVariant productVariant, UserInfo user, int portalID,
            ref string mailFrom, ref string mailTo, ref string mailBcc, ref string subject, ref string textBody,
            ref string htmlBody)
        {
            // All work sits in one try block, so a failure partway through can leave, for example,
            // mailFrom assigned while subject still holds the caller's original value.
            try
            {
                var controller = new ConfigurationController();
                var configuration = controller.GetCachedConfigurationByPortal(portalID);
                // When GetCurrentPortalSettings returns null, settings are built from the portal's
                // aliases with the primary alias first, since OrderByDescending on a bool puts
                // true before false.
                var portalSettings = PortalController.Instance.GetCurrentPortalSettings() ??
                                     new PortalSettings(0,
                                         PortalAliasController.Instance.GetPortalAliasesByPortalId(portalID)
                                             .OrderByDescending(pa => pa.IsPrimary)
                                             .FirstOrDefault());

                // The template is chosen by the user's preferred locale, so user.Profile is
                // dereferenced here; a null user therefore throws before the null check further
                // down and ends in the outer catch.
                var rule = new Rule(
                    ContentLocale.GetValue(configuration.CommunicationProductVariantInventoryUpdateEmailTemplate,
                        user.Profile.PreferredLocale));
                // Element names all come from XmlDefinition, so rule templates must address nodes
                // by those same names.
                var xml = new XElement(XmlDefinition._Root);
                xml.Add(new XElement(XmlDefinition._General,
                    new XElement(XmlDefinition._EmailSender,
                        configuration
                            .GeneralEmailSender),
                    new XElement(XmlDefinition._StoreName,
                        ContentLocale.GetValue(configuration
                            .GeneralStoreName, user.Profile.PreferredLocale)))
                    );
                // The store URL is optional: if resolving the Default.aspx tab or building its URL
                // throws, the Store element is simply left out and building continues.
                try
                {
                    xml.Add(new XElement(XmlDefinition._Store,
                        new XElement(XmlDefinition._Url,
                            Globals.NavigateURL(
                                Global.GetLocalizedDefaultModuleTabID(portalID, "Default.aspx", false),
                                portalSettings, ""))
                        )
                        );
                }
                catch
                {
                }

                // Exposes tab ids resolved by page name plus every portal alias with its culture
                // code and primary flag, so templates can build culture-specific links themselves.
                var xPortal = new XElement(XmlDefinition._Portal,
                    new XElement(XmlDefinition._DefaultTabID,
                        new XElement(XmlDefinition._HomeTab,
                            new XElement(XmlDefinition._ID,
                                Global.GetLocalizedDefaultModuleTabID(portalID, "Store.aspx", false)))),
                    new XElement(XmlDefinition._Tabs,
                        new XElement(XmlDefinition._HomeTab,
                            new XElement(XmlDefinition._ID,
                                Global.GetLocalizedDefaultModuleTabID(portalID, "Home.aspx", false)))),
                    new XElement(XmlDefinition._Aliases,
                        from pa in PortalAliasController.Instance.GetPortalAliasesByPortalId(portalID)
                        select
                            new XElement(XmlDefinition._Alias,
                                new XElement(XmlDefinition._CultureCode, pa.CultureCode),
                                new XElement(XmlDefinition._HTTPAlias, pa.HTTPAlias),
                                new XElement(XmlDefinition._IsPrimary, pa.IsPrimary),
                                new XElement(XmlDefinition._PortalAliasID, pa.PortalAliasID))),
                    new XElement(XmlDefinition._PortalID, portalID));
                xml.Add(xPortal);

                // The CustomerAccount element is added before the user check, so it exists in the
                // document but stays empty when there is no user.
                var xUser = new XElement(XmlDefinition._CustomerAccount);
                xml.Add(xUser);

                if (user != null)
                {
                    // Profile property names become element names, so they pass through
                    // XUtil.SanitizeName; XName rejects names containing characters such as
                    // spaces.
                    xUser.Add(new XElement(XmlDefinition._FirstName, user.FirstName),
                        new XElement(XmlDefinition._LastName, user.LastName),
                        new XElement(XmlDefinition._UserID, user.UserID),
                        new XElement(XmlDefinition._Username, user.Username),
                        new XElement(XmlDefinition._Roles,
                            from r in user.Roles select new XElement(XmlDefinition._Role, r)),
                        new XElement(XmlDefinition._Email, user.Email),
                        new XElement(XmlDefinition._Profile,
                            new XElement(XmlDefinition._ProfileProperties,
                                from pp in user.Profile.ProfileProperties.Cast<ProfilePropertyDefinition>()
                                select
                                    new XElement(XUtil.SanitizeName(pp.PropertyName), pp.PropertyValue))));
                }

                // productUrl stays empty for an unpublished product, which leaves both the
                // ProductUrl/Url and the nested Product/Store/Url elements empty.
                var prod = productVariant.CachedProduct;
                var productUrl = "";

                if (prod.Published)
                {
                    var detailsTab = 0;
                    // Without a ProductDetailUrl the localized default "Product Details.aspx" tab
                    // is used; otherwise the field must hold an integer tab id, or int.Parse
                    // throws and the whole email fails through the outer catch.
                    if (string.IsNullOrEmpty(prod.ProductDetailUrl))
                    {
                        detailsTab = Global.GetLocalizedDefaultModuleTabID(portalID, "Product Details.aspx", true);
                    }
                    else
                    {
                        detailsTab = Util.GetLocalizedTabID(int.Parse(prod.ProductDetailUrl), prod.PortalID);
                    }

                    var queryValue = new List<string>();
                    // The product id is combined with its URL name by Util.OptimizeQueryValue,
                    // falling back to the product name when the localized UrlName is empty, and
                    // then URL-encoded.
                    queryValue.Add("product_id=" +
                                   HttpUtility.UrlEncode(
                                       Util.OptimizeQueryValue(productVariant.CachedProduct.ProductID.ToString(),
                                           string.IsNullOrEmpty(ContentLocale.GetValue(prod.UrlName))
                                               ? ContentLocale.GetValue(prod.Name)
                                               : ContentLocale.GetValue(prod.UrlName))));
                    Globals.NavigateURL(detailsTab, portalSettings, null, queryValue.ToArray());

                    // The variant id is appended as a second query value, so the final link
                    // carries both product_id and variant_id.
                    queryValue.Add("variant_id=" +
                                   HttpUtility.UrlEncode(Util.OptimizeQueryValue(
                                       productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())));
                    productUrl = Globals.NavigateURL(detailsTab, portalSettings, null, queryValue.ToArray());
                }

                var controllerGallery = new GalleryController();
                string galleryPath;

                // The gallery base path keeps the default tab's URL only up to the end of the
                // portal's HTTP alias and appends the portal folder; for portal 3 a URL of scheme,
                // alias and page path becomes scheme plus alias followed by /Portals/3/.
                galleryPath = Globals.NavigateURL(portalSettings.DefaultTabId, portalSettings, null);
                galleryPath = galleryPath.Substring(0, galleryPath.IndexOf(portalSettings.PortalAlias.HTTPAlias) +
                                                       portalSettings.PortalAlias.HTTPAlias.Length);
                galleryPath = galleryPath + "/Portals/" +
                              portalSettings.PortalId.ToString() + "/";

                // A single Image element comes from the first Image-format gallery of the variant,
                // or from the product's galleries only when the variant has no galleries at all; a
                // variant whose galleries hold no Image format yields no Image element. Gallery
                // URLs with Server equal to -1 are prefixed with galleryPath, and others are used
                // as stored. The nested Product carries the parent's images, name, summary and
                // link. An empty Warehouse element is emitted when the variant has none.
                xml.Add(
                    new XElement(XmlDefinition._Product,
                        new XElement(XmlDefinition._BasePrice, productVariant.BasePrice),
                        new XElement(XmlDefinition._Images,
                            from g in controllerGallery.GetCachedGalleriesByProductVariant(portalID, productVariant.ProductVariantID)
                            select BuildImageElement(g)),
                        new XElement(XmlDefinition._InStock, productVariant.Inventory),
                        new XElement(XmlDefinition._InventoryUnitType, productVariant.InventoryUnitType),
                        controllerGallery.GetCachedGalleriesByProductVariant(portalID, productVariant.ProductVariantID).Count > 0 ? controllerGallery.GetCachedGalleriesByProductVariant(portalID, productVariant.ProductVariantID).Where(g => g.Format == GalleryFormat.Image).Take(1).Select(g => new XElement(XmlDefinition._Image, new XElement(XmlDefinition._Url, g.Server == -1 ? galleryPath + g.Url : g.Url)))
                     : controllerGallery.GetCachedGalleriesByProduct(portalID, productVariant.ProductID).Where(g => g.Format == GalleryFormat.Image).Take(1).Select(g => new XElement(XmlDefinition._Image, new XElement(XmlDefinition._Url, g.Server == -1 ? galleryPath + g.Url : g.Url))),
                        new XElement(XmlDefinition._MSRP, productVariant.MSRP),
                        new XElement(XmlDefinition._Name,
                            ContentLocale.GetValue(productVariant.Name, user.Profile.PreferredLocale)),
                        new XElement(XmlDefinition._PreviousInStock, productVariant.PreviousInventory),
                        new XElement(XmlDefinition._Product,
                            new XElement(XmlDefinition._Images,
                                from g in controllerGallery.GetCachedGalleriesByProduct(portalID, productVariant.ProductID)
                                select BuildImageElement(g)),
                            new XElement(XmlDefinition._Name,
                                ContentLocale.GetValue(productVariant.CachedProduct.Name, user.Profile.PreferredLocale)),
                            new XElement(XmlDefinition._Store,
                                new XElement(XmlDefinition._Url, productUrl)),
                            new XElement(XmlDefinition._Summary,
                                ContentLocale.GetValue(productVariant.CachedProduct.Summary,
                                    user.Profile.PreferredLocale))),
                        new XElement(XmlDefinition._ProductUrl,
                            new XElement(XmlDefinition._Url, productUrl)),
                        new XElement(XmlDefinition._SKU, productVariant.SKU),
                        new XElement(XmlDefinition._Summary,
                            ContentLocale.GetValue(productVariant.Summary, user.Profile.PreferredLocale)),
                        productVariant.Warehouse == null
                            ? new XElement(XmlDefinition._Warehouse)
                            : new XElement(XmlDefinition._Warehouse,
                                new XElement(XmlDefinition._City, productVariant.Warehouse.City),
                                new XElement(XmlDefinition._CountryCode, productVariant.Warehouse.CountryCode),
                                new XElement(XmlDefinition._District, productVariant.Warehouse.District),
                                new XElement(XmlDefinition._Email, productVariant.Warehouse.Email),
                                new XElement(XmlDefinition._Phone, productVariant.Warehouse.Phone),
                                new XElement(XmlDefinition._PostalCode, productVariant.Warehouse.PostalCode),
                                new XElement(XmlDefinition._Street, productVariant.Warehouse.Street),
                                new XElement(XmlDefinition._SubdivisionCode, productVariant.Warehouse.SubdivisionCode),
                                new XElement(XmlDefinition._Unit, productVariant.Warehouse.Unit)),
                        new XElement(XmlDefinition._WarehouseID, productVariant.WarehouseID))
                    );

                // In debug mode the complete input document is logged before transformation, which
                // shows exactly which nodes a template can reach.
                if (configuration.GeneralLogLevel == LoggingType.Debug)
                {
                    var logParams = new Dictionary<string, string>();
                    logParams["OnInventoryUpdateNotification.XML.To.Be.Transformed.Email"] = xml.ToString();
                    Util.LogDebug(portalID, logParams);
                }

                // From and Subject must be present in the transform output, because Value is read
                // from FirstOrDefault directly and a missing element fails into the outer catch.
                if (rule.Type == RuleType.Xslt)
                {
                    var result = rule.Transform(xml);

                    mailFrom = result.Descendants(XmlDefinition._From).FirstOrDefault().Value;
                    // IsNullOrEmpty is applied to the possibly null element, so a missing or empty
                    // To falls back to the user's email, and likewise a missing or empty Bcc
                    // becomes an empty string.
                    mailTo = result.Descendants(XmlDefinition._To).FirstOrDefault().IsNullOrEmpty()
                        ? user.Email
                        : result.Descendants(XmlDefinition._To).FirstOrDefault().Value;
                    mailBcc = result.Descendants(XmlDefinition._Bcc).FirstOrDefault().IsNullOrEmpty()
                        ? ""
                        : result.Descendants(XmlDefinition._Bcc).FirstOrDefault().Value;
                    subject = result.Descendants(XmlDefinition._Subject).FirstOrDefault().Value;

                    // When the output has no TextBody or HTMLBody element, that body keeps the
                    // value the caller passed in.
                    if (result.Descendants(XmlDefinition._TextBody).FirstOrDefault() != null)
                    {
                        textBody = result.Descendants(XmlDefinition._TextBody).FirstOrDefault().Value;
                    }

                    if (result.Descendants(XmlDefinition._HTMLBody).FirstOrDefault() != null)
                    {
                        // ToString keeps the markup, including the HTMLBody wrapper element
                        // itself, and the regex then removes line-break tags in self-closing,
                        // open, or open-plus-closing form; "a<br/>b<br >\n</br>c" becomes "abc".
                        htmlBody = result.Descendants(XmlDefinition._HTMLBody).FirstOrDefault().ToString();
                        htmlBody = Regex.Replace(htmlBody, @"<br\b[^<>]*(?:(?:/>)|(?:>(?:\s*</br>)?))", "");
                    }
                }
                else if (rule.Type == RuleType.Data)
                {
                    // The Data rule's formula is XML whose Type attribute must exist; only the
                    // "MVP" type is handled, and any other type leaves all ref values as the
                    // caller passed them.
                    var ruleXml = XElement.Parse(rule.Formula);

                    if (ruleXml.Attribute(XmlDefinition._Type).Value == "MVP")
                    {
                        // Each field first gets an optional StringTokenizer pass when
                        // GeneralStringTokenizerActive is set, then XslTokenTransform resolves it
                        // against the built document; an empty result for From falls back to the
                        // configured general sender.
                        mailFrom = ruleXml.Element(XmlDefinition._From).Value;
                        mailFrom = XslTokenTransform.Transform(xml,
                            configuration.GeneralStringTokenizerActive
                                ? StringTokenizer.ReplaceTokens(mailFrom, null, user, portalID)
                                : mailFrom);
                        if (string.IsNullOrEmpty(mailFrom))
                        {
                            mailFrom = configuration.GeneralEmailSender;
                        }

                        // A missing or empty To element in the formula sends the mail to the
                        // user's own address instead.
                        if (!ruleXml.Element(XmlDefinition._To).IsNullOrEmpty())
                        {
                            mailTo = ruleXml.Element(XmlDefinition._To).Value;
                            mailTo = XslTokenTransform.Transform(xml,
                                configuration.GeneralStringTokenizerActive
                                    ? StringTokenizer.ReplaceTokens(mailTo, null, user, portalID)
                                    : mailTo);
                        }
                        else
                        {
                            mailTo = user.Email;
                        }

                        // Without a Bcc element in the formula, the blind copy is cleared to an
                        // empty string rather than left as the caller's value.
                        if (!ruleXml.Element(XmlDefinition._Bcc).IsNullOrEmpty())
                        {
                            mailBcc = ruleXml.Element(XmlDefinition._Bcc).Value;
                            mailBcc = XslTokenTransform.Transform(xml,
                                configuration.GeneralStringTokenizerActive
                                    ? StringTokenizer.ReplaceTokens(mailBcc, null, user, portalID)
                                    : mailBcc);
                        }
                        else
                        {
                            mailBcc = "";
                        }

                        // Subject has no fallback: the formula must contain a Subject element, or
                        // reading its Value throws into the outer catch.
                        subject = ruleXml.Element(XmlDefinition._Subject).Value;
                        subject = XslTokenTransform.Transform(xml,
                            configuration.GeneralStringTokenizerActive
                                ? StringTokenizer.ReplaceTokens(subject, null, user, portalID)
                                : subject);

                        // This branch sets only the HTML body, so textBody keeps the caller's
                        // value; the final XslTokenTransform call also passes true, unlike the
                        // calls for the other fields.
                        htmlBody = ruleXml.Element(XmlDefinition._HTMLBody).Value;

                        htmlBody = XslTokenTransform.Transform(xml,
                            configuration.GeneralStringTokenizerActive
                                ? StringTokenizer.ReplaceTokens(htmlBody, null, user, portalID)
                                : htmlBody, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged through DotNetNuke and not rethrown, so the caller can
                // detect a failure only from the ref values it gets back.
                Exceptions.LogException(ex);
            }
        }
    }
}
