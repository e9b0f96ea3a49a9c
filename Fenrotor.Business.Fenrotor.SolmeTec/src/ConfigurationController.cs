using System;
using System.Linq;
using System.Xml.Linq;

using DotNetNuke.Common.Utilities;

using Fenrotor.Data.Dnn;
using Fenrotor.Data.Linq;
using Fenrotor.Security.Cryptography;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Data access for the store's settings: one row per portal, created with the defaults below
    /// the first time a portal asks, with a cache keyed by portal ID on top of the database reads.
    /// </summary>
    public class ConfigurationController : ControllerBase<Configuration, DataContextManager>
    {
        public ConfigurationController() { }

        public ConfigurationController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        /// <summary>
        /// Drops the cached row, so the next GetCachedConfigurationByPortal reads the saved one.
        /// </summary>
        public void RemoveCache(int portalID)
        {
            DataCache.RemoveCache(Global.CacheKeys.Configuration + "-" + portalID.ToString());
        }

        /// <summary>
        /// Never returns null: a portal without a row gets one with the defaults first.
        /// </summary>
        public Configuration GetConfigurationByPortal(int portalID)
        {
            var configuration = CurrentDataContext.GetTable<Configuration>().Where(co => co.PortalID == portalID).FirstOrDefault();
            if (configuration == null)
            {
                InitializePortal(portalID);
                configuration = CurrentDataContext.GetTable<Configuration>().Where(co => co.PortalID == portalID).FirstOrDefault();
            }

            return configuration;
        }

        public Configuration GetCachedConfigurationByPortal(int portalID)
        {
            var configuration = DataCache.GetCache<Configuration>(Global.CacheKeys.Configuration + "-" + portalID.ToString());
            if (configuration == null)
            {
                configuration = GetConfigurationByPortal(portalID);
                DataCache.SetCache(Global.CacheKeys.Configuration + "-" + portalID.ToString(), configuration);
            }
            return configuration;
        }

        /// <summary>
        /// Writes the portal's first row: the store's screens and mails on, the first display
        /// template of each screen, prices shown without tax, one-page checkout, every active
        /// country allowed and a new encryption key for stored payment data.
        /// </summary>
        public void InitializePortal(int portalID)
        {
            var c = new Configuration();
            c.PortalID = portalID;
            c.CreateDate = DateTime.UtcNow;
            c.UpdateDate = DateTime.UtcNow;

            // General
            c.GeneralStoreName = "Store";
            // Mails go from, and alerts to, the portal's address until the store sets its own.
            var portal = new DotNetNuke.Entities.Portals.PortalController().GetPortal(portalID);
            c.GeneralEmailSender = c.GeneralEmailRecipient = portal != null ? portal.Email : null;
            c.GeneralCountryAllowed = String.Join(Global.ListNames.Delimiter, global::Fenrotor.Globalization.Country.GetActiveCountries().Select(co => co.IsoAlpha2Code));
            c.GeneralPriceDisplayMode = 1;
            c.GeneralLogLevel = 0;
            c.GeneralProfileRegionRequired = true;
            c.GeneralProfileSubdivisionRequired = true;
            c.GeneralValidationGroup = "Storefront";
            c.SystemValidationMessageDelimitor = "<br />";
            c.InstanceOrdinal = "0";
            c.SecurityEncryptionKey = StringCrypt.Encrypt(StringCrypt.NewFixedKeyString(), Global.Tokens.SecurityKey);

            // Display templates: the first template each screen ships with
            c.CartDisplayTemplate = "Standard6";
            c.CategoryDisplayTemplate = "Standard2";
            c.CheckoutDisplayTemplate = "Standard11";
            c.ConfirmationDisplayTemplate = "Standard7";
            c.CurrencyDisplayTemplate = "Standard1";
            c.ManageFavoriteDisplayTemplate = "Standard1";
            c.ManageFundDisplayTemplate = "Standard1";
            c.ManageOrderDisplayTemplate = "Standard1";
            c.ManageRegisterDisplayTemplate = "Standard1";
            c.DisplayTemplateActive = true;

            // Screens
            c.CartActive = true;
            c.CartSummaryActive = true;
            c.CartSummarySalesOrderDetailShow = true;
            c.CartCouponShow = true;
            c.CheckoutActive = true;
            c.CheckoutPageViewMode = Global.CheckoutPageViewModes.OnePage;
            c.ConfirmationActive = true;
            c.SalesOrderActive = true;
            c.ShippingActive = true;
            c.ProductDetailActive = true;
            c.ProductDetailAddToCartShow = true;
            c.ProductDetailBuyNowShow = true;
            c.ProductDetailPriceShow = true;
            c.ProductDetailQuantityShow = true;
            c.ProductDetailSKUShow = true;
            c.ProductDetailViewCartShow = true;
            c.ProductDetailContinueShoppingShow = true;
            c.ProductListActive = true;
            c.ProductListAddToCartShow = true;
            c.ProductListPriceShow = true;
            c.ProductListQuantityShow = true;
            c.ProductListSeeDetailsShow = true;
            c.ProductListSummaryShow = true;
            c.ProductListSubCategoryShow = true;
            c.ProductListResultsMax = 1000;
            // Product list Standard9's view and sort choices (its page's query string compares the view in lower case)
            c.ProductListPageViewModeDefault = c.ProductListPageViewModeVertical = "vertical";
            c.ProductListPageViewModeHorizontal = "horizontal";
            c.ProductListPageViewDisplayOrderDisplayOrderASC = "DisplayOrder";
            c.ProductListPageViewDisplayOrderDINameASC = "NameAsc";
            c.ProductListPageViewDisplayOrderDINameDESC = "NameDesc";
            c.ProductListPageViewDisplayOrderDateASC = "DateAsc";
            c.ProductListPageViewDisplayOrderDateDESC = "DateDesc";
            c.ProductListPageViewDisplayOrderPriceASC = "PriceAsc";
            c.ProductListPageViewDisplayOrderPriceDESC = "PriceDesc";
            c.ProductSearchActive = true;
            c.ProductSearchResultsMax = 100;
            c.ProductComparisonMaxProducts = 4;
            c.ProductReviewsUserMaxReview = 1;
            c.CrosssellProductMaxItems = 4;
            c.ProductShowcaseMaxItems = 10;
            c.ProductShowcaseVisibleMaxItems = 4;
            c.ProductShowcaseFrameDuration = 3000;
            c.ProductShowcaseScrollDuration = 500;
            c.ProductFilterPriceStepSize = "10";

            // Gallery
            c.GalleryFolderPath = Global.FilePaths.PortalsRootFolder;
            c.StorefrontRootDirectory = Global.FilePaths.PortalsRootFolder;
            c.GalleryRepositoryFolder = Global.FilePaths.PortalsRootFolder.TrimStart('/');
            c.GalleryProductsDirectory = Global.FilePaths.ProductImagesFolder;
            c.GalleryProductsThumbnailWidth = 100;
            c.GalleryProductsDisplayWidth = 300;
            c.GalleryProductsDetailedWidth = 600;
            c.GalleryProductsDetailedHeight = 600;
            c.GalleryProductsTileWidth = "100";
            c.GalleryProductsZoomWidth = "300";

            // Payment and communication
            c.PaymentMethodsNoneActive = true;
            c.CommunicationSalesOrderReceiptEmailActive = true;
            c.CommunicationSalesOrderInvoiceEmailActive = true;
            c.CommunicationSalesOrderAlertEmailActive = true;

            // The order mails' templates (CommunicationController.Mails.cs): subject and text body (a
            // literal of blanks only between two tokens is dropped, so each line starts "\n- ");
            // sender and recipient are the store's and the customer's (the store's for an alert).
            const string order = "{xsl:value-of select=\"/Root/SalesOrder/SalesOrderNumber\"/}";
            const string store = "{xsl:value-of select=\"/Root/General/StoreName\"/} ";
            const string lines = "{xsl:for-each select=\"/Root/SalesOrder/SalesOrderDetails/SalesOrderDetail\"}\n- {xsl:value-of select=\"Quantity\"/} x {xsl:value-of select=\"SKU\"/}, {xsl:value-of select=\"ProductName\"/}: {xsl:value-of select=\"DisplayTotalAmount\"/}{/xsl:for-each}"
                + "\nTotal: {xsl:value-of select=\"/Root/SalesOrder/TotalAmountFormatted\"/}";
            c.CommunicationSalesOrderReceiptEmailTemplate = MailTemplate(store + "order " + order, "Thank you for your order " + order + "." + lines);
            c.CommunicationSalesOrderInvoiceEmailTemplate = MailTemplate(store + "invoice " + order, "Invoice for order " + order + "." + lines + "\nBalance due: {xsl:value-of select=\"/Root/SalesOrder/BalanceDueFormatted\"/}");
            c.CommunicationSalesOrderQuoteEmailTemplate = MailTemplate(store + "quote " + order, "Quote " + order + "." + lines);
            c.CommunicationSalesOrderAlertEmailTemplate = MailTemplate("New order " + order, "Order " + order + "." + lines);
            c.CommunicationSalesPaymentAlertEmailTemplate = MailTemplate("Payment for order " + order, "Payments for order " + order + ":"
                + "{xsl:for-each select=\"/Root/SalesOrder/SalesPayments/salesPayment\"}\n- {xsl:value-of select=\"paymentMethodF\"/}: {xsl:value-of select=\"amountF\"/}{/xsl:for-each}"
                + "\nBalance due: {xsl:value-of select=\"/Root/SalesOrder/BalanceDueFormatted\"/}");
            c.CommunicationRightReceiptEmailTemplate = MailTemplate(store + "order " + order, "Your codes for order " + order + ":{xsl:for-each select=\"/Root/SalesOrder/Rights/Right\"}\n- {xsl:value-of select=\"Code\"/}{/xsl:for-each}");
            c.CommunicationVoucherReceiptEmailTemplate = MailTemplate(store + "order " + order, "Your vouchers for order " + order + ":{xsl:for-each select=\"/Root/SalesOrder/Vouchers/Voucher\"}\n- {xsl:value-of select=\"Code\"/} ({xsl:value-of select=\"Amount\"/}){/xsl:for-each}");

            Insert(c);
            RemoveCache(portalID);
        }

        /// <summary>
        /// A mail template as a data rule (From/To/Bcc left to the defaults) in the default locale,
        /// which every culture falls back to.
        /// </summary>
        private static XElement MailTemplate(string subject, string textBody)
        {
            var rule = new XElement("rule", new XAttribute("type", "data"), new XElement("mail", new XElement("Subject", subject), new XElement("TextBody", textBody)));
            return ContentLocale.SetValue(new XElement("locale"), ContentLocale.DefaultLocale, rule.ToString(SaveOptions.DisableFormatting));
        }
    }
}
