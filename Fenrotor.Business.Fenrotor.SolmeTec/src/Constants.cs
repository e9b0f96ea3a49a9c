/*
 * Gathers the string and integer constants that the store's screens use as cookie names, cache
 * keys, resource and message keys, control and data-key names, operation names and list values,
 * grouped in nested static classes. All of them are compile-time constants, so calling code keeps
 * the values it was compiled with, and a change here reaches it only after it is rebuilt. A few
 * values come from the namespace's Global type or from the Configuration price display enum rather
 * than being written out.
 */
namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Names the store's screens share: cookie, cache and resource keys, operations and the
    /// constant groups below.
    /// </summary>
    public static class Constants
    {
        public const string CART_COOKIE = "SolmeTecCart";
        public const string SALES_REGISTER_COOKIE = "SolmeTecSalesRegister";
        /// <summary>
        /// Holds the same text as SALES_REGISTER_CACHE_KEY below, so any key formed by appending to
        /// this prefix starts with the whole of that key.
        /// </summary>
        public const string SALESREGISTER_CACHE_PREFIX = "Fenrotor.Business.Fenrotor.SolmeTec.SalesRegister";
        public const string SALES_REGISTER_CACHE_KEY = "Fenrotor.Business.Fenrotor.SolmeTec.SalesRegister";
        public const string CONTENT_META_DESCRIPTION = "description";
        public const string CONTENT_META_KEYWORDS = "keywords";
        /// <summary>
        /// This relative path ends in a slash, so a file name appended directly to it names a file
        /// inside that folder.
        /// </summary>
        public const string GALLERIES_FOLDER_TEMP = "Gallery/Temp/";
        /// <summary>
        /// The global:: qualifier is needed here because, inside Constants, a bare Global would
        /// find the nested Constants.Global class below, which has no FilePaths member.
        /// </summary>
        public const string LOCAL_RESOURCE_FILE = global::Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile;
        public const string MODEL_ERROR_DEFAULT = "Error";
        public const string MODULE_DEFINITION_NAME = global::Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleFriendlyName;
        public const string OPERATION_CHANGE_ADMIN_NOTES = "ChangeAdminNotes";
        public const string OPERATION_CHANGE_BILLING = "ChangeBilling";
        public const string OPERATION_CHANGE_CONTACT = "ChangeContact";
        public const string OPERATION_CHANGE_SHIPPING = "ChangeShipping";
        public const string OPERATION_PLACE_ORDER = "PlaceOrder";
        /// <summary>
        /// Same value as OrderingRanks.Global, since both read Global.SalesOrderMethod.Payment, so
        /// the two always agree.
        /// </summary>
        public const string SalesOrderMethodCheckout = global::Fenrotor.Business.Fenrotor.SolmeTec.Global.SalesOrderMethod.Payment;
        public const string TEMPLATE_BREADCRUMB_LABEL = "BreadcrumbLabel";
        public const string TEMPLATE_BREADCRUMB_TEXT = "BreadcrumbText";
        public const string USER_PAYMENT = "UserPayment";

		public static class Accessors
		{
			public const string EncryptedVoucherCode = "EncryptedVoucherCode";
			public const string VoucherAmount = "VoucherAmount";
		}

		public static class ControlNames
		{
			public const string CommentLabel = "CommentLabel";
			public const string DeleteLinkButton = "DeleteLinkButton";
			public const string EditHyperLink = "EditHyperLink";
			public const string TitleLabel = "TitleLabel";
		}

		public static class DataKeys
		{
			public const string ProductVariantGroupFieldType = "ProductVariantGroupFieldType";
			public const string ProductVariantGroupID = "ProductVariantGroupID";
		}

		public static class Defaults
		{
			// The id of a record not yet saved: an edit screen opened with it shows a new record.
			public const int DefaultInt = 0;
		}

		public static class DropDownLists
		{
			public const string AnonymousUserView = "AnonymousUserView";
			public const string RegisteredUserView = "RegisteredUserView";
		}

		public static class Global
		{
			/// <summary>
			/// This nested class named Global hides the namespace-level Global type everywhere
			/// inside Constants, which is why the members that read from that type spell out the
			/// global:: path.
			/// </summary>
			public const string SaveAndBack = "SaveAndBack";
		}

		public static class ImagePicker
		{
			public const string IsSelected = "IsSelected";
			public const string Text = "Text";
			public const string TextPrefix = "TextPrefix";
			public const string TextValue = "TextValue";
			public const string TrueValue = "TrueValue";
			public const string Value = "Value";
			public const string ValuePrefix = "ValuePrefix";
			public const string ValueSuffix = "ValueSuffix";
		}

		public static class Messages
		{
			public const string GuestNotFoundFromEmail = "GuestNotFoundFromEmail";
			public const string NoAccessPermission = "NoAccessPermission";
			public const string NullRelatedUsername = "NullRelatedUsername";
			public const string RecordSaved = "RecordSaved";
			public const string RelatedIdentifierFieldProductReview = "RelatedIdentifierFieldProductReview";
		}

		public static class Miscellaneous
		{
			public const string Quote = "Quote";
		}

		public static class Naming
		{
			public const string ProductReview = "ProductReview";
		}

		/// <summary>
		/// The checkout's sales order method list value under which the order is paid by a
		/// payment method (the other value is a purchase order).
		/// </summary>
		public static class OrderingRanks
		{
			/// <summary>
			/// Inside OrderingRanks, the bare name Global would refer to this constant itself, so
			/// only the global:: path reaches the namespace's Global type.
			/// </summary>
			public const string Global = global::Fenrotor.Business.Fenrotor.SolmeTec.Global.SalesOrderMethod.Payment;
		}

		public static class PageTargets
		{
			public const string ExportAll = "ExportAll";
			public const string ExportView = "ExportView";
			public const string ImportView = "ImportView";
			public const string ProductReview = "ProductReview";
		}

		public static class PriceDisplayMode
		{
			/// <summary>
			/// An enum member is a constant, so its int cast can initialise a const, and this holds
			/// the numeric value of AmountIncludesTax.
			/// </summary>
			public const int InclusiveTax = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
		}

		public static class ProductVariantSelectionListFields
		{
			public const string ItemDisabledName = "ItemDisabledName";
			public const string ItemDisabledValue = "ItemDisabledValue";
			public const string ItemValueDefault = "ItemValueDefault";
			public const string ItemValueName = "ItemValueName";
			public const string ProductVariantBulletedListName = "ProductVariantBulletedListName";
			public const string ProductVariantDropDownListName = "ProductVariantDropDownListName";
			public const string ProductVariantRadioButtonListName = "ProductVariantRadioButtonListName";
		}

		public static class StorefrontUserContext
		{
			public const string Ecommerce = "Ecommerce";
		}

		/// <summary>
		/// This name differs from PriceDisplayMode above only in letter case, which C# treats as a
		/// separate name, and both classes hold the same AmountIncludesTax value.
		/// </summary>
		public static class priceDisplayMode
		{
			public const int TaxInclusiveOnly = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
		}
    }
}
