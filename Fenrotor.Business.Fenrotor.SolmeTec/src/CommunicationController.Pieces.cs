using System.Xml.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    // What the pieces of CommunicationController read and no piece declares. Each order-line
    // builder (dz, ec, ee, df, dh, dj, dn, dr, dt, dl, ei and the clear-named item scope) is the
    // same closure in another version: it holds the display settings (cfg), the gallery lookups
    // (galleryController, galleryPath) and the state it shares with its creator - the portal, the
    // order and this controller, under the name each version gives them - and nests child lines
    // through its own builder.
    public partial class CommunicationController
    {
        /// <summary>
        /// The resource file that localizes payment method names in the payment elements.
        /// </summary>
        internal string bds = Global.FilePaths.LocalPaymentMethodTypeResourceFile;

        /// <summary>
        /// The text shown after a recurring price (e.g. " / 2 Month"); each version of the line
        /// builder calls it by its own name.
        /// </summary>
        internal string DCDLMHKLJKLNKHFNMGJNNHIDABDDAMFNIOJH(int? interval, int? intervalType) { return new BookingController().GetDurationDescription(interval, intervalType); }
        internal string GetRecurringText(int? interval, int? intervalType) { return DCDLMHKLJKLNKHFNMGJNNHIDABDDAMFNIOJH(interval, intervalType); }
        internal string GetRecurringSuffix(int? interval, int? intervalType) { return DCDLMHKLJKLNKHFNMGJNNHIDABDDAMFNIOJH(interval, intervalType); }
        internal string GetBillingStatement(int? interval, int? intervalType) { return DCDLMHKLJKLNKHFNMGJNNHIDABDDAMFNIOJH(interval, intervalType); }

        private sealed partial class df { public Configuration cfg; public GalleryController galleryController; public string galleryPath; public dfState awz; internal XElement axf(SalesOrderDetail sod) { return axa(sod); } }
        private sealed class dfState { public int portalID; public SalesOrder salesOrder; public CommunicationController awx; }

        private sealed partial class dh { public Configuration cfg; public GalleryController galleryController; public string galleryPath; public dhState axi; }
        private sealed class dhState { public int portalID; public SalesOrder salesOrder; public CommunicationController orderController; }

        private sealed partial class dj { public Configuration cfg; public GalleryController galleryController; public string galleryPath; public djState axr; internal XElement axx(SalesOrderDetail sod) { return axs(sod); } }
        private sealed class djState { public int portalID; public SalesOrder salesOrder; public CommunicationController axp; }

        private sealed partial class dl { public Configuration cfg; public GalleryController galleryController; public string galleryPath; public dlState aya; }
        private sealed class dlState { public int portalID; public SalesOrder salesOrder; public CommunicationController axy; }

        private sealed partial class dn { public Configuration cfg; public GalleryController galleryController; public string galleryPath; public dnState ayj; }
        private sealed class dnState { public int portalID; public SalesOrder salesOrder; public CommunicationController ayh; }

        private sealed partial class dr { public Configuration cfg; public GalleryController galleryController; public string galleryPath; public drState ayt; internal XElement ayz(SalesOrderDetail sod) { return ayu(sod); } }
        private sealed class drState { public int portalID; public SalesOrder salesOrder; public CommunicationController ayr; }

        private sealed partial class dt { public Configuration cfg; public GalleryController galleryController; public string galleryPath; public dtState azc; internal XElement azi(SalesOrderDetail sod) { return azd(sod); } }
        private sealed class dtState { public int portalID; public SalesOrder salesOrder; public CommunicationController aza; }

        private sealed partial class dz { public Configuration cfg; public GalleryController galleryController; public string galleryPath; public dzState azt; }
        private sealed class dzState { public int portalID; public SalesOrder salesOrder; public CommunicationController azr; }

        private sealed partial class ec { public Configuration cfg; public GalleryController galleryController; public string galleryPath; public ecState bad; internal XElement baj(SalesOrderDetail sod) { return bae(sod); } }
        private sealed class ecState { public int portalID; public SalesOrder salesOrder; public CommunicationController bab; }

        private sealed partial class ee { public Configuration cfg; public GalleryController galleryController; public string galleryPath; public eeState bam; }
        private sealed class eeState { public int portalID; public SalesOrder salesOrder; public CommunicationController bak; }

        private sealed partial class ei { public Configuration cfg; public string galleryPath; public eiState bbe; }
        private sealed class eiState { public int portalID; public SalesOrder salesOrder; public CommunicationController bbc; }

        private sealed partial class OrderPurchasedItemScope { public Configuration cfg; public string galleryPath; public ef bav; }

        /// <summary>
        /// The portal settings the order-line builder reads by name.
        /// </summary>
        private enum PortalKey { UserTimeZoneId }
    }
}

// The values FormatSalesOrderDetailXml (CommunicationController.FormatSalesOrderDetailXml.cs) names under 036's namespace:
// the price display mode that formats amounts with tax (2) and the gallery format of an original
// image (3), as the other versions of the builder compare them. Internal, so they stay out of the
// screens' sight.
namespace Fenrotor.Data.Linq
{
    internal enum GeneralPriceDisplayMode { ExcludesTaxes = 1, IncludesTaxes = 2 }

    internal enum GalleryFormat { OriginalImage = 3 }
}

namespace Fenrotor.Business.Fenrotor
{
    // The resource file CommunicationController's time span caption reads its wording from.
    internal static class SystemConstants
    {
        public const string ResourcesPath = SolmeTec.Global.FilePaths.LocalSharedResourceFile;
    }
}

// The obfuscator's start-up call that the closures' constructors make; there is nothing to set up.
namespace eoP53YVgQa1lbB0Xy6
{
    internal static class eGujxxQN0KjsXHehk2
    {
        internal static void PDCHGAPEKIEMBJHIMEILNJOAINHCBLOFGCII() { }
    }
}
