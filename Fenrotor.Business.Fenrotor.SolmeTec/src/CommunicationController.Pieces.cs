using System.Xml.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    // What the pieces of CommunicationController read and no piece declares. Each order-line builder
    // (HolderLineScope, ItemLineScope, ImageLineScope, FormattedLineScope, DisplayLineScope,
    // QualifiedLineScope, CamelCaseLineScope, QuerySyntaxLineScope, WrappedLineScope,
    // SelfNestingLineScope, GalleryLineScope and the clear-named item scope) is the same closure in
    // another version: it holds the display settings (configuration), the gallery lookups (galleryController,
    // galleryPath) and the state it shares with its creator - the portal, the order and this
    // controller, in its state field - and nests child lines through its own builder.
    public partial class CommunicationController
    {
        /// <summary>
        /// The resource file that localizes payment method names in the payment elements.
        /// </summary>
        internal string paymentMethodResourceFile = Global.FilePaths.LocalPaymentMethodTypeResourceFile;

        /// <summary>
        /// The text shown after a recurring price (e.g. " / 2 Month"); each version of the line
        /// builder calls it by its own name.
        /// </summary>
        internal string GetRecurringDescription(int? interval, int? intervalType) { return new BookingController().GetDurationDescription(interval, intervalType); }
        internal string GetRecurringText(int? interval, int? intervalType) { return GetRecurringDescription(interval, intervalType); }
        internal string GetRecurringSuffix(int? interval, int? intervalType) { return GetRecurringDescription(interval, intervalType); }
        internal string GetBillingStatement(int? interval, int? intervalType) { return GetRecurringDescription(interval, intervalType); }

        private sealed partial class FormattedLineScope { public Configuration configuration; public GalleryController galleryController; public string galleryPath; public FormattedLineState state; internal XElement CreateChildXml(SalesOrderDetail sod) { return CreateSalesOrderDetailXml(sod); } }
        private sealed class FormattedLineState { public int portalID; public SalesOrder salesOrder; public CommunicationController controller; }

        private sealed partial class DisplayLineScope { public Configuration configuration; public GalleryController galleryController; public string galleryPath; public DisplayLineState state; }
        private sealed class DisplayLineState { public int portalID; public SalesOrder salesOrder; public CommunicationController orderController; }

        private sealed partial class QualifiedLineScope { public Configuration configuration; public GalleryController galleryController; public string galleryPath; public QualifiedLineState state; internal XElement CreateChildXml(SalesOrderDetail sod) { return CreateSalesOrderDetailXml(sod); } }
        private sealed class QualifiedLineState { public int portalID; public SalesOrder salesOrder; public CommunicationController controller; }

        private sealed partial class SelfNestingLineScope { public Configuration configuration; public GalleryController galleryController; public string galleryPath; public SelfNestingLineState state; }
        private sealed class SelfNestingLineState { public int portalID; public SalesOrder salesOrder; public CommunicationController controller; }

        private sealed partial class CamelCaseLineScope { public Configuration configuration; public GalleryController galleryController; public string galleryPath; public CamelCaseLineState state; }
        private sealed class CamelCaseLineState { public int portalID; public SalesOrder salesOrder; public CommunicationController controller; }

        private sealed partial class QuerySyntaxLineScope { public Configuration configuration; public GalleryController galleryController; public string galleryPath; public QuerySyntaxLineState state; internal XElement CreateChildXml(SalesOrderDetail sod) { return CreateSalesOrderDetailXml(sod); } }
        private sealed class QuerySyntaxLineState { public int portalID; public SalesOrder salesOrder; public CommunicationController controller; }

        private sealed partial class WrappedLineScope { public Configuration configuration; public GalleryController galleryController; public string galleryPath; public WrappedLineState state; internal XElement CreateChildXml(SalesOrderDetail sod) { return CreateSalesOrderDetailXml(sod); } }
        private sealed class WrappedLineState { public int portalID; public SalesOrder salesOrder; public CommunicationController controller; }

        private sealed partial class HolderLineScope { public Configuration configuration; public GalleryController galleryController; public string galleryPath; public HolderLineState state; }
        private sealed class HolderLineState { public int portalID; public SalesOrder salesOrder; public CommunicationController controller; }

        private sealed partial class ItemLineScope { public Configuration configuration; public GalleryController galleryController; public string galleryPath; public ItemLineState state; internal XElement CreateChildXml(SalesOrderDetail sod) { return CreateSalesOrderDetailXml(sod); } }
        private sealed class ItemLineState { public int portalID; public SalesOrder salesOrder; public CommunicationController controller; }

        private sealed partial class ImageLineScope { public Configuration configuration; public GalleryController galleryController; public string galleryPath; public ImageLineState state; }
        private sealed class ImageLineState { public int portalID; public SalesOrder salesOrder; public CommunicationController controller; }

        private sealed partial class GalleryLineScope { public Configuration configuration; public string galleryPath; public GalleryLineState state; }
        private sealed class GalleryLineState { public int portalID; public SalesOrder salesOrder; public CommunicationController controller; }

        private sealed partial class OrderPurchasedItemScope { public Configuration configuration; public string galleryPath; public SalesPaymentScope paymentScope; }

        /// <summary>
        /// The portal settings the order-line builder reads by name.
        /// </summary>
        private enum PortalKey { UserTimeZoneId }
    }
}

// The values FormatSalesOrderDetailXml (CommunicationController.FormatSalesOrderDetailXml.cs) names under Fenrotor.Data.Linq's namespace:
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
