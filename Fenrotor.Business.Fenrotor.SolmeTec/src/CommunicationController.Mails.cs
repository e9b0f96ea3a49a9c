/*
 * Builds the order mails from templates. Each public method picks one template selector, an alert
 * flag and, for rights or vouchers, a callback that adds items to the order XML, then hands them
 * to CreateSalesOrderEmail. That method reads the template in the order's culture and builds the
 * order XML with CreateSalesOrderXml, appending the callback's items. It then reads each mail
 * field from either an XSLT result or a token template. The six fields are passed by ref, so a
 * missing template or a logged failure leaves the caller's values in place.
 * CommunicationControllerOutCalls wraps the same calls for out parameters that start empty.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Xml.Linq;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Exceptions;
using Fenrotor.Data.Dnn;
using Fenrotor.Dnn;
using Fenrotor.Security.Cryptography;
using Fenrotor.Xml.Xsl;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// The order mails. Each fills the sender, recipient, bcc, subject, text body and HTML body of one
    /// mail from its template in the portal's configuration (Communication...EmailTemplate, a rule in
    /// the order's culture, as the product variant mails read theirs): an xslt rule is run on the
    /// order's XML and its From, To, Bcc, Subject, TextBody and HTMLBody elements are read; a data rule
    /// holds those elements as text with {xsl:...} tokens that are filled from the order's XML. A
    /// sender or recipient the template leaves empty is the store's sender, and the customer (a receipt,
    /// quote or invoice) or the store's recipient (an alert). Without a template, or on a failure
    /// (logged), the values are left as passed in.
    /// </summary>
    public partial class CommunicationController
    {
        /// <summary>
        /// Customer-facing mail: the false alert flag makes an empty To fall back to the customer's
        /// address, and the payments are listed in the XML's SalesPayments element.
        /// </summary>
        public void CreateSalesOrderReceiptEmail(SalesOrder salesOrder, IEnumerable<SalesPayment> salesPayments, UserInfo user, int portalID, ref string mailFrom, ref string mailTo, ref string mailBcc, ref string subject, ref string textBody, ref string htmlBody)
        {
            CreateSalesOrderEmail(c => c.CommunicationSalesOrderReceiptEmailTemplate, false, salesOrder, salesPayments, null, user, portalID, ref mailFrom, ref mailTo, ref mailBcc, ref subject, ref textBody, ref htmlBody);
        }

        public void CreateSalesOrderInvoiceEmail(SalesOrder salesOrder, IEnumerable<SalesPayment> salesPayments, UserInfo user, int portalID, ref string mailFrom, ref string mailTo, ref string mailBcc, ref string subject, ref string textBody, ref string htmlBody)
        {
            CreateSalesOrderEmail(c => c.CommunicationSalesOrderInvoiceEmailTemplate, false, salesOrder, salesPayments, null, user, portalID, ref mailFrom, ref mailTo, ref mailBcc, ref subject, ref textBody, ref htmlBody);
        }

        public void CreateSalesOrderQuoteEmail(SalesOrder salesOrder, IEnumerable<SalesPayment> salesPayments, UserInfo user, int portalID, ref string mailFrom, ref string mailTo, ref string mailBcc, ref string subject, ref string textBody, ref string htmlBody)
        {
            CreateSalesOrderEmail(c => c.CommunicationSalesOrderQuoteEmailTemplate, false, salesOrder, salesPayments, null, user, portalID, ref mailFrom, ref mailTo, ref mailBcc, ref subject, ref textBody, ref htmlBody);
        }

        /// <summary>
        /// Alert mails pass true, so an empty To falls back to the store's GeneralEmailRecipient
        /// instead of the customer, whoever placed the order.
        /// </summary>
        public void CreateSalesOrderAlertEmail(SalesOrder salesOrder, IEnumerable<SalesPayment> salesPayments, UserInfo user, int portalID, ref string mailFrom, ref string mailTo, ref string mailBcc, ref string subject, ref string textBody, ref string htmlBody)
        {
            CreateSalesOrderEmail(c => c.CommunicationSalesOrderAlertEmailTemplate, true, salesOrder, salesPayments, null, user, portalID, ref mailFrom, ref mailTo, ref mailBcc, ref subject, ref textBody, ref htmlBody);
        }

        /// <summary>
        /// Same path as the order alert, differing only in the template selector; the payments
        /// passed in end up in the XML for the template to list.
        /// </summary>
        public void CreateSalesPaymentAlertEmail(SalesOrder salesOrder, IEnumerable<SalesPayment> salesPayments, UserInfo user, int portalID, ref string mailFrom, ref string mailTo, ref string mailBcc, ref string subject, ref string textBody, ref string htmlBody)
        {
            CreateSalesOrderEmail(c => c.CommunicationSalesPaymentAlertEmailTemplate, true, salesOrder, salesPayments, null, user, portalID, ref mailFrom, ref mailTo, ref mailBcc, ref subject, ref textBody, ref htmlBody);
        }

        /// <summary>
        /// The rights (e.g. licence codes) assigned to the order's lines.
        /// </summary>
        public void CreateRightReceiptEmail(SalesOrder salesOrder, IEnumerable<Right> rights, UserInfo user, int portalID, ref string mailFrom, ref string mailTo, ref string mailBcc, ref string subject, ref string textBody, ref string htmlBody)
        {
            // No payments are passed, so the XML carries an empty SalesPayments element. The
            // rights go under the SalesOrder element as one _Right element per right with its
            // column values. The callback runs only once a template is found, which is when rights
            // is enumerated; a null rights then throws inside the try and is logged.
            CreateSalesOrderEmail(c => c.CommunicationRightReceiptEmailTemplate, false, salesOrder, null, c => new XElement(XmlDefinition._Rights, rights.Select(r => CreateColumnsElement(XmlDefinition._Right, r))), user, portalID, ref mailFrom, ref mailTo, ref mailBcc, ref subject, ref textBody, ref htmlBody);
        }

        /// <summary>
        /// The vouchers issued for the order's lines, each with its code in clear.
        /// </summary>
        public void CreateVoucherReceiptEmail(SalesOrder salesOrder, IEnumerable<Voucher> vouchers, UserInfo user, int portalID, ref string mailFrom, ref string mailTo, ref string mailBcc, ref string subject, ref string textBody, ref string htmlBody)
        {
            // The callback receives the configuration because the decryption key lives there, and
            // the configuration is loaded only inside CreateSalesOrderEmail.
            CreateSalesOrderEmail(c => c.CommunicationVoucherReceiptEmailTemplate, false, salesOrder, null, c => new XElement(XmlDefinition._Vouchers, vouchers.Select(v =>
            {
                // The element first holds the voucher's stored column values, so Code here is the
                // stored value passed to StringCrypt.Decrypt below.
                var element = CreateColumnsElement(XmlDefinition._Voucher, v);
                // SetElementValue replaces the Code child written by CreateColumnsElement, or adds
                // one if Code is not a column, so templates find a single Code element holding the
                // decrypted text.
                element.SetElementValue("Code", StringCrypt.Decrypt(v.Code, c.DecryptedSecurityEncryptionKey));
                return element;
            })), user, portalID, ref mailFrom, ref mailTo, ref mailBcc, ref subject, ref textBody, ref htmlBody);
        }

        /// <summary>
        /// Template selects the localized template element from the configuration, alert picks the
        /// default recipient, and items (may be null) adds children to the order element. Fields
        /// are assigned one after another. An exception part way leaves the fields assigned before
        /// it changed and the rest as passed in.
        /// </summary>
        private void CreateSalesOrderEmail(Func<Configuration, XElement> template, bool alert, SalesOrder salesOrder, IEnumerable<SalesPayment> salesPayments, Func<Configuration, XElement> items, UserInfo user, int portalID, ref string mailFrom, ref string mailTo, ref string mailBcc, ref string subject, ref string textBody, ref string htmlBody)
        {
            try
            {
                var configuration = new ConfigurationController().GetCachedConfigurationByPortal(portalID);
                // ContentLocale.GetValue picks the template text for the order's CultureCode, not
                // the visitor's. A null or empty result means this mail has no template, and the
                // method returns before any field is touched.
                string formula = ContentLocale.GetValue(template(configuration), salesOrder.CultureCode);
                if (String.IsNullOrEmpty(formula))
                {
                    return;
                }

                // The template text must parse as one XML element; a parse error goes to the catch
                // and leaves all six fields unchanged.
                var rule = new Rule(XElement.Parse(formula));
                var xml = CreateSalesOrderXml(salesOrder, salesPayments, user, portalID, configuration);
                if (items != null)
                {
                    // Extra items are added inside the SalesOrder element, not the root, so
                    // templates find them beside the order lines and payments.
                    xml.Element(XmlDefinition._SalesOrder).Add(items(configuration));
                }

                string sender = configuration.GeneralEmailSender;
                // Example: for a receipt where user is null or has an empty Email, the default To
                // is salesOrder.BillingEmail. For an alert it is always GeneralEmailRecipient.
                string recipient = alert ? configuration.GeneralEmailRecipient : (user != null && !String.IsNullOrEmpty(user.Email) ? user.Email : salesOrder.BillingEmail);
                // read(name, html) returns a field's text, or null when the template has no such
                // element, which lets the assignments below tell a missing field from an empty
                // one.
                Func<string, bool, string> read;
                if (rule.Type == RuleType.Xslt)
                {
                    // The transform runs once. Each read then takes the first descendant with the
                    // field's name anywhere in the result, so the fields need not sit at a fixed
                    // path.
                    var result = rule.Transform(xml);
                    // The HTML body keeps its markup: the element's inner XML.
                    read = (name, html) => result.Descendants(name).Select(e => html ? String.Concat(e.Nodes()) : e.Value).FirstOrDefault();
                }
                else
                {
                    // Each field gets DNN's tokens (when the store's tokenizer is on), then the
                    // order's values through its {xsl:...} tokens.
                    var mail = rule.Formula;
                    // The template element is looked up twice per read. The html flag is handed to
                    // XslTokenTransform.Transform, and only the HTML body passes true.
                    read = (name, html) => mail.Element(name) == null ? null : XslTokenTransform.Transform(xml, configuration.GeneralStringTokenizerActive ? mail.Element(name).Value.ReplaceTokens(null, user, portalID) : mail.Element(name).Value, html);
                }

                // NonEmpty also treats an empty From as missing, so a template whose From comes
                // out empty still sends from the store's sender; To works the same with the chosen
                // recipient.
                mailFrom = NonEmpty(read(XmlDefinition._From, false), sender);
                mailTo = NonEmpty(read(XmlDefinition._To, false), recipient);
                // A missing Bcc or Subject element clears the caller's value to an empty string
                // rather than keeping it.
                mailBcc = read(XmlDefinition._Bcc, false) ?? "";
                subject = read(XmlDefinition._Subject, false) ?? "";
                // Unlike Bcc and Subject, a missing TextBody or HTMLBody keeps the value the
                // caller passed in.
                textBody = read(XmlDefinition._TextBody, false) ?? textBody;
                htmlBody = read(XmlDefinition._HTMLBody, true) ?? htmlBody;
            }
            catch (Exception ex)
            {
                // Every failure is logged and swallowed, so callers never get an exception from
                // these mails and must cope with whatever values the fields hold.
                Exceptions.LogException(ex);
            }
        }

        /// <summary>
        /// The XML the order mails' templates read: the store, the customer and the order with its
        /// lines and payments, texts in the order's culture and amounts in its currency.
        /// </summary>
        private XElement CreateSalesOrderXml(SalesOrder salesOrder, IEnumerable<SalesPayment> salesPayments, UserInfo user, int portalID, Configuration configuration)
        {
            // These controllers and the gallery path are built once per mail and passed to the
            // FormatSalesOrderDetailXml call made for each line.
            var galleryController = new GalleryController();
            var bookingController = new BookingController();
            // The portal's product image folder, built from the portals root folder, the portal ID
            // and the images folder name.
            string galleryPath = Global.FilePaths.PortalsRootFolder + portalID + Global.FilePaths.ForwardSlash + Global.FilePaths.ProductImagesFolder;
            // paymentScope carries the portal, the order and this controller into
            // CreateSalesPaymentElement, which is called once per payment as a method group.
            var paymentScope = new OrderPurchasedPaymentScope { portalID = portalID, salesOrder = salesOrder, controller = this };
            // Every formatted amount uses the order's own currency culture and ExchangeRate, not
            // the store's current currency.
            Func<decimal, string> format = amount => CurrencyController.Instance.FormatCurrency(salesOrder.CurrencyCultureCode, salesOrder.ExchangeRate, portalID, amount);

            var order = CreateColumnsElement(XmlDefinition._SalesOrder, salesOrder);
            // Formatted strings are added beside the raw column values written by
            // CreateColumnsElement, so templates can use either. Only PrimarySalesOrderDetails are
            // listed, and a null salesPayments gives an empty SalesPayments element.
            order.Add(new XElement("SubTotalAmountFormatted", format(salesOrder.SubTotalAmount)),
                new XElement("TotalShippingAmountFormatted", format(salesOrder.TotalShippingAmount)),
                new XElement("TotalTaxAmountFormatted", format(salesOrder.TotalTaxAmount)),
                new XElement("TotalAmountFormatted", format(salesOrder.TotalAmount)),
                new XElement("BalanceDueFormatted", format(salesOrder.BalanceDue)),
                new XElement(XmlDefinition._SalesOrderDetails, salesOrder.PrimarySalesOrderDetails.Select(sod => FormatSalesOrderDetailXml(sod, portalID, salesOrder, configuration, galleryController, galleryPath, bookingController))),
                new XElement(XmlDefinition._SalesPayments, (salesPayments ?? Enumerable.Empty<SalesPayment>()).Select(paymentScope.CreateSalesPaymentElement)));

            // A null user yields a null content item, which XElement skips, so CustomerAccount is
            // always present and just empty for an order without a user.
            return new XElement(XmlDefinition._Root,
                new XElement(XmlDefinition._General,
                    new XElement(XmlDefinition._EmailSender, configuration.GeneralEmailSender),
                    new XElement(XmlDefinition._StoreName, configuration.GeneralStoreName)),
                new XElement(XmlDefinition._CustomerAccount, user == null ? null : new object[]
                {
                    new XElement(XmlDefinition._FirstName, user.FirstName),
                    new XElement(XmlDefinition._LastName, user.LastName),
                    new XElement(XmlDefinition._UserID, user.UserID),
                    new XElement(XmlDefinition._Username, user.Username),
                    new XElement(XmlDefinition._Email, user.Email)
                }),
                order);
        }

        /// <summary>
        /// An entity's stored columns, one element each under the column's name.
        /// </summary>
        private static XElement CreateColumnsElement(string name, object entity)
        {
            // Only properties marked with ColumnAttribute, including inherited markings, are
            // written, and byte arrays are skipped. A null property value gives an empty element,
            // so a template sees the column either way.
            return new XElement(name, entity.GetType().GetProperties()
                .Where(p => p.IsDefined(typeof(ColumnAttribute), true) && p.PropertyType != typeof(byte[]))
                .Select(p => new XElement(p.Name, p.GetValue(entity, null))));
        }

        private static string NonEmpty(string value, string fallback)
        {
            // Example: NonEmpty(null, x) and NonEmpty("", x) both return x; any other value is
            // returned as is.
            return String.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}

namespace Fenrotor
{
    using System.Collections.Generic;
    using DotNetNuke.Entities.Users;
    using Fenrotor.Business.Fenrotor.SolmeTec;

    /// <summary>
    /// The order mails as the screens that take their values with out call them (C# cannot overload
    /// ref with out): the same mails, the values starting empty. In the Fenrotor namespace, so that
    /// every screen under it finds them.
    /// </summary>
    public static class CommunicationControllerOutCalls
    {
        /// <summary>
        /// Out parameters must be assigned before the call, so all six start as empty strings. With
        /// no template, or after a logged failure, the caller gets empty strings back.
        /// </summary>
        public static void CreateSalesOrderReceiptEmail(this CommunicationController controller, SalesOrder salesOrder, IEnumerable<SalesPayment> salesPayments, UserInfo user, int portalID, out string mailFrom, out string mailTo, out string mailBcc, out string subject, out string textBody, out string htmlBody)
        {
            mailFrom = mailTo = mailBcc = subject = textBody = htmlBody = "";
            controller.CreateSalesOrderReceiptEmail(salesOrder, salesPayments, user, portalID, ref mailFrom, ref mailTo, ref mailBcc, ref subject, ref textBody, ref htmlBody);
        }

        public static void CreateSalesOrderInvoiceEmail(this CommunicationController controller, SalesOrder salesOrder, IEnumerable<SalesPayment> salesPayments, UserInfo user, int portalID, out string mailFrom, out string mailTo, out string mailBcc, out string subject, out string textBody, out string htmlBody)
        {
            mailFrom = mailTo = mailBcc = subject = textBody = htmlBody = "";
            controller.CreateSalesOrderInvoiceEmail(salesOrder, salesPayments, user, portalID, ref mailFrom, ref mailTo, ref mailBcc, ref subject, ref textBody, ref htmlBody);
        }

        public static void CreateSalesOrderQuoteEmail(this CommunicationController controller, SalesOrder salesOrder, IEnumerable<SalesPayment> salesPayments, UserInfo user, int portalID, out string mailFrom, out string mailTo, out string mailBcc, out string subject, out string textBody, out string htmlBody)
        {
            mailFrom = mailTo = mailBcc = subject = textBody = htmlBody = "";
            controller.CreateSalesOrderQuoteEmail(salesOrder, salesPayments, user, portalID, ref mailFrom, ref mailTo, ref mailBcc, ref subject, ref textBody, ref htmlBody);
        }

        /// <summary>
        /// The alert wrapper behaves like the others: the store recipient fills To only when a
        /// template runs and leaves To empty.
        /// </summary>
        public static void CreateSalesOrderAlertEmail(this CommunicationController controller, SalesOrder salesOrder, IEnumerable<SalesPayment> salesPayments, UserInfo user, int portalID, out string mailFrom, out string mailTo, out string mailBcc, out string subject, out string textBody, out string htmlBody)
        {
            mailFrom = mailTo = mailBcc = subject = textBody = htmlBody = "";
            controller.CreateSalesOrderAlertEmail(salesOrder, salesPayments, user, portalID, ref mailFrom, ref mailTo, ref mailBcc, ref subject, ref textBody, ref htmlBody);
        }

        public static void CreateRightReceiptEmail(this CommunicationController controller, SalesOrder salesOrder, IEnumerable<Right> rights, UserInfo user, int portalID, out string mailFrom, out string mailTo, out string mailBcc, out string subject, out string textBody, out string htmlBody)
        {
            mailFrom = mailTo = mailBcc = subject = textBody = htmlBody = "";
            controller.CreateRightReceiptEmail(salesOrder, rights, user, portalID, ref mailFrom, ref mailTo, ref mailBcc, ref subject, ref textBody, ref htmlBody);
        }

        /// <summary>
        /// The vouchers are forwarded untouched; decryption of their codes happens inside the ref
        /// version once the template is found.
        /// </summary>
        public static void CreateVoucherReceiptEmail(this CommunicationController controller, SalesOrder salesOrder, IEnumerable<Voucher> vouchers, UserInfo user, int portalID, out string mailFrom, out string mailTo, out string mailBcc, out string subject, out string textBody, out string htmlBody)
        {
            mailFrom = mailTo = mailBcc = subject = textBody = htmlBody = "";
            controller.CreateVoucherReceiptEmail(salesOrder, vouchers, user, portalID, ref mailFrom, ref mailTo, ref mailBcc, ref subject, ref textBody, ref htmlBody);
        }
    }
}
