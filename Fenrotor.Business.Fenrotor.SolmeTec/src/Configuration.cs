/*
 * Maps one row of the store settings table to a LINQ to SQL entity that can also go through
 * data-contract or binary serialization. Each column has a private backing field, named in the
 * Column attribute's Storage so LINQ to SQL loads rows straight into the fields without running
 * the setters, and a public property whose setter raises PropertyChanging before the assignment
 * and PropertyChanged after it, but only when the value really differs. The DataContext's change
 * tracker depends on that order to capture original values before the first edit, and the
 * RowVersion column carries the optimistic concurrency check when the row is written back. The
 * nested enum and constant types put names on values held in int columns, and
 * DecryptedSecurityEncryptionKey turns the stored key back into usable text on demand.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Threading;

using Fenrotor.Security.Cryptography;

namespace Fenrotor.Business.Fenrotor.SolmeTec {

	///<summary>
	///Represents a row from <c>dbo.SolmeTec_Configuration</c>: the store's settings, one row per
	///portal (see ConfigurationController.GetConfigurationByPortal).
	///</summary>
	[DataContract]
	[Table(Name="dbo.SolmeTec_Configuration")]
	[KnownType(typeof(Configuration))]
	[Serializable]
	public partial class Configuration :
		INotifyPropertyChanging,
		INotifyPropertyChanged {

		/// <summary>
		/// Values of GeneralPriceDisplayMode: with AmountIncludesTax the amounts are shown with
		/// their tax-inclusive counterpart.
		/// </summary>
		public enum PriceDisplayMode : byte {
			/// <summary>
			/// The only named member. GeneralPriceDisplayMode is a plain int rather than this enum,
			/// so a row can hold numbers the enum does not name and nothing here rejects them; the
			/// byte underlying type limits only the enum, not the column.
			/// </summary>
			AmountIncludesTax = 2
		}

		/// <summary>
		/// GeneralPriceDisplayMode values, under the name the quick order display reads them by.
		/// </summary>
		public static class GeneralPriceDisplayModeType {
			/// <summary>
			/// A const derived from the enum member, so the two always carry the same number and
			/// this one stays a compile-time constant usable in switch cases; comparing it with
			/// GeneralPriceDisplayMode needs no cast because both are int.
			/// </summary>
			public const int InclusiveTax = (int)PriceDisplayMode.AmountIncludesTax;
		}

		/// <summary>
		/// CheckoutPageViewMode values, under the name the checkout displays read them by.
		/// </summary>
		public enum CheckoutPageViewModes {
			/// <summary>
			/// Takes its number from Global.CheckoutPageViewModes.OnePage, which must therefore be
			/// a compile-time constant; CheckoutPageViewMode is an int, so a comparison needs a
			/// cast on one side, for example (int)CheckoutPageViewModes.SinglePageCheckout.
			/// </summary>
			SinglePageCheckout = Global.CheckoutPageViewModes.OnePage
		}

		/// <summary>
		/// Static, so one instance serves every setter of every Configuration and no arguments
		/// object is allocated per change; because its property name is String.Empty, a
		/// PropertyChanging handler learns that some property is about to change but not which one.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		/// <summary>
		/// Backing delegate for the PropertyChanging event, reached only through the custom
		/// accessors further down; NonSerialized keeps subscribers out of binary serialization, so
		/// a deserialized copy starts with this field null, which SendPropertyChanging checks
		/// before invoking.
		/// </summary>
		[NonSerialized] private PropertyChangingEventHandler PropertyChangingEvent;
		/// <summary>
		/// Same arrangement for PropertyChanged: updated by the compare-and-swap loops in the event
		/// accessors, read by SendPropertyChanged, and left out of binary serialization so
		/// listeners never travel with a copy.
		/// </summary>
		[NonSerialized] private PropertyChangedEventHandler PropertyChangedEvent;

		/// <summary>
		/// Identity key assigned by the database on insert; a new, unsaved instance holds 0 here.
		/// </summary>
		private int _ConfigurationID;
		private int _PortalID;
		private System.DateTime _CreateDate;
		private System.DateTime _UpdateDate;
		/// <summary>
		/// Version stamp kept by the server; null until the row has been inserted or loaded.
		/// </summary>
		private byte[] _RowVersion;
		private bool _AddressValidationActive;
		private bool _AnalyticsActive;
		private bool _AnalyticsGoogleActive;
		private bool _ApiActive;
		private bool _CartActive;
		private string _CartContinueShoppingNavigateUrl;
		private bool _CartCouponShow;
		private string _CartDisplayTemplate;
		private bool _CartEstimateShippingTaxShow;
		private bool _CartSummaryActive;
		private bool _CartSummarySalesOrderDetailShow;
		private string _CategoryDisplayTemplate;
		private bool _ChannelActive;
		private bool _CheckoutActive;
		private bool _CheckoutAnonymousAccountActive;
		private bool _CheckoutAnonymousAccountReuse;
		private bool _CheckoutBusinessTaxNumberShow;
		private bool _CheckoutDisableBaseAddressSelectControl;
		private string _CheckoutDisplayTemplate;
		private string _CheckoutDynamicFormCode;
		/// <summary>
		/// Int column whose one named value is listed by the nested CheckoutPageViewModes enum.
		/// </summary>
		private int _CheckoutPageViewMode;
		private bool _CheckoutPurchaseOrderNumberShow;
		private bool _CheckoutRunPlaceOrderActionRule;
		private bool _CommunicationProductReviewsAlertEmailActive;
		/// <summary>
		/// XML columns are held as XElement references; the setter of
		/// CommunicationProductVariantInventoryUpdateEmailTemplate explains how changes to them are
		/// detected.
		/// </summary>
		private System.Xml.Linq.XElement _CommunicationProductVariantInventoryUpdateEmailTemplate;
		private System.Xml.Linq.XElement _CommunicationProductVariantPriceUpdateEmailTemplate;
		private bool _CommunicationRightReceiptEmailActive;
		private bool _CommunicationSalesOrderAlertEmailActive;
		private bool _CommunicationSalesOrderInvoiceEmailActive;
		private bool _CommunicationSalesOrderQuoteEmailActive;
		private bool _CommunicationSalesOrderReceiptEmailActive;
		private bool _CommunicationSalesPaymentAlertEmailActive;
		private bool _CommunicationVoucherReceiptEmailActive;
		private bool _ConfirmationActive;
		private string _ConfirmationDisplayTemplate;
		private bool _ConfirmationSingleTransaction;
		private bool _CrosssellProductActive;
		private bool _CrosssellProductAddToCartShow;
		private bool _CrosssellProductBuyNowShow;
		private int _CrosssellProductMaxItems;
		private bool _CrosssellProductPriceShow;
		private bool _CrosssellProductQuantityShow;
		private bool _CrosssellProductSeeDetailsShow;
		private string _CurrencyDisplayTemplate;
		private bool _DisplayTemplateActive;
		private bool _DistributorActive;
		private string _FileManagerFolderName;
		private bool _FulfillmentActive;
		private string _GalleryFolderPath;
		private int _GalleryProductsDetailedHeight;
		private int _GalleryProductsDetailedWidth;
		private string _GalleryProductsDirectory;
		private int _GalleryProductsDisplayWidth;
		private int _GalleryProductsThumbnailWidth;
		private string _GalleryProductsTileWidth;
		private bool _GalleryProductsZoomActive;
		private string _GalleryProductsZoomEffect;
		private string _GalleryProductsZoomPosition;
		private string _GalleryProductsZoomWidth;
		private string _GalleryRepositoryFolder;
		private string _GeneralCountryAllowed;
		private string _GeneralEmailRecipient;
		private string _GeneralEmailSender;
		private bool _GeneralInstallAutoActive;
		private bool _GeneralInstallWelcomeActive;
		private int _GeneralLogLevel;
		private string _GeneralNavigationLoginUrl;
		private string _GeneralNavigationRegistrationUrl;
		/// <summary>
		/// Int column whose named value lives in PriceDisplayMode and GeneralPriceDisplayModeType.
		/// </summary>
		private int _GeneralPriceDisplayMode;
		private string _GeneralProductVariantPartNumberDefault;
		private bool _GeneralProfileRegionRequired;
		private bool _GeneralProfileSubdivisionRequired;
		private string _GeneralStoreName;
		private bool _GeneralStringTokenizerActive;
		private string _GeneralValidationGroup;
		private bool _HandlingActive;
		private string _InstanceOrdinal;
		private string _LocalizeTranslateCode;
		private string _LocalizeTranslateKey;
		private string _LocalizeTranslateRegion;
		private string _LocalizeTranslateType;
		private string _MachineProvider;
		private string _MachineProvidersOpenAIAPIKey;
		private string _ManageFavoriteDisplayTemplate;
		private string _ManageFundDisplayTemplate;
		private string _ManageOrderDisplayTemplate;
		private string _ManageRegisterDisplayTemplate;
		private bool _ManufacturerActive;
		private bool _PackingActive;
		private bool _PaymentMethodsACHActive;
		private bool _PaymentMethodsAuthorizeNetCIMActive;
		private int _PaymentMethodsAuthorizeNetCIMTransactionType;
		private bool _PaymentMethodsAuthorizeNetSIMActive;
		private bool _PaymentMethodsCashActive;
		private bool _PaymentMethodsCheckActive;
		private bool _PaymentMethodsCreditCardActive;
		private bool _PaymentMethodsCreditCardTokenActive;
		private int _PaymentMethodsCreditCardTransactionType;
		private bool _PaymentMethodsDotpayActive;
		private bool _PaymentMethodsMasterCardIGSHostedActive;
		private bool _PaymentMethodsMollieActive;
		private bool _PaymentMethodsMoneyOrderActive;
		private bool _PaymentMethodsNoneActive;
		private bool _PaymentMethodsPayFastActive;
		private bool _PaymentMethodsPayPalActive;
		private bool _PaymentMethodsPayUBusinessActive;
		private bool _PaymentMethodsPaymentExpressActive;
		private bool _PaymentMethodsPaystation3PartyActive;
		private bool _PaymentMethodsRewardsPointActive;
		private bool _PaymentMethodsSagePayFormActive;
		private bool _PaymentMethodsSuomenVerkkomaksutActive;
		private bool _PaymentMethodsTowahActive;
		private bool _PaymentMethodsVirtualCardServicesPayActive;
		private bool _PaymentMethodsVoucherActive;
		private bool _PaymentMethodsWireTransferActive;
		private bool _ProductAttributeActive;
		private bool _ProductBookingActive;
		private bool _ProductComparisonActive;
		private int _ProductComparisonMaxProducts;
		private bool _ProductComparisonSkuShow;
		private bool _ProductDetailActive;
		private bool _ProductDetailAddToCartInPlace;
		private bool _ProductDetailAddToCartShow;
		private bool _ProductDetailAddToWishListShow;
		private bool _ProductDetailBuyNowShow;
		private string _ProductDetailContinueShoppingNavigateUrl;
		private bool _ProductDetailContinueShoppingShow;
		private bool _ProductDetailInventoryShow;
		private bool _ProductDetailMSRPShow;
		private bool _ProductDetailPriceShow;
		private bool _ProductDetailQuantityShow;
		private bool _ProductDetailRewardPointsShow;
		private bool _ProductDetailSKUShow;
		private bool _ProductDetailSavingsShow;
		private bool _ProductDetailSocialShareShow;
		private bool _ProductDetailUpdateShow;
		private bool _ProductDetailViewCartShow;
		private bool _ProductFilterActive;
		private int _ProductFilterDistributorDisplayOrder;
		private bool _ProductFilterDistributorFilterable;
		private int _ProductFilterManufacturerDisplayOrder;
		private bool _ProductFilterManufacturerFilterable;
		private int _ProductFilterPriceDisplayOrder;
		private bool _ProductFilterPriceFilterable;
		private string _ProductFilterPriceStepSize;
		private bool _ProductListActive;
		private bool _ProductListAddToCartInPlace;
		private bool _ProductListAddToCartShow;
		private bool _ProductListBuyNowShow;
		private bool _ProductListMSRPShow;
		private string _ProductListPageViewDisplayOrderDINameASC;
		private string _ProductListPageViewDisplayOrderDINameDESC;
		private string _ProductListPageViewDisplayOrderDateASC;
		private string _ProductListPageViewDisplayOrderDateDESC;
		private string _ProductListPageViewDisplayOrderDisplayOrderASC;
		private string _ProductListPageViewDisplayOrderPriceASC;
		private string _ProductListPageViewDisplayOrderPriceDESC;
		private string _ProductListPageViewModeDefault;
		private string _ProductListPageViewModeHorizontal;
		private string _ProductListPageViewModeVertical;
		private bool _ProductListPriceShow;
		private bool _ProductListQuantityShow;
		private int _ProductListResultsMax;
		private bool _ProductListSavingsShow;
		private bool _ProductListSeeDetailsShow;
		private bool _ProductListSortNaturalActive;
		private bool _ProductListSubCategoryShow;
		private bool _ProductListSummaryShow;
		private bool _ProductReviewsActive;
		private bool _ProductReviewsAnonymousAccountActive;
		private bool _ProductReviewsModerationActive;
		private int _ProductReviewsUserMaxReview;
		private bool _ProductSearchActive;
		private int _ProductSearchPhraseOperator;
		private int _ProductSearchResultsMax;
		private bool _ProductShowcaseActive;
		private bool _ProductShowcaseAddToCartInPlace;
		private bool _ProductShowcaseAddToCartShow;
		private bool _ProductShowcaseBuyNowShow;
		private string _ProductShowcaseCustomCategoryIDList;
		private string _ProductShowcaseCustomProductIDList;
		private int _ProductShowcaseDisplayEffect;
		private int _ProductShowcaseFrameDuration;
		private string _ProductShowcaseHeight;
		private int _ProductShowcaseMaxItems;
		private bool _ProductShowcasePriceShow;
		private bool _ProductShowcaseQuantityShow;
		private int _ProductShowcaseScrollDirection;
		private int _ProductShowcaseScrollDuration;
		private bool _ProductShowcaseSeeDetailsShow;
		private int _ProductShowcaseShowcaseMode;
		private int _ProductShowcaseVisibleMaxItems;
		private string _ProductShowcaseWidth;
		private bool _ProductShowcaseWrapFrames;
		private bool _QuickOrderActive;
		private bool _RecurringSalesOrderActive;
		private bool _RecurringSalesOrderCustomerSetStatusActiveActive;
		private bool _RecurringSalesOrderCustomerSetStatusCancelActive;
		private bool _RecurringSalesOrderCustomerSetStatusHoldActive;
		private bool _RecurringSalesOrderPaymentIncompleteRetryActive;
		private bool _RewardsPointActive;
		private int _RewardsPointRedeemMinPointQuantity;
		private bool _RewardsPointRewardOrderActive;
		private int _RewardsPointRewardOrderDelay;
		private bool _RightActive;
		private bool _RiskActive;
		private bool _RiskMethodsFraudActive;
		private string _RiskMethodsFraudRiskGateway;
		private string _RiskMethodsFraudRiskProvider;
		private bool _SalesOrderActive;
		private bool _SalesOrderBusinessTaxNumberValidate;
		private bool _SalesOrderMethodsPurchaseOrderActive;
		/// <summary>
		/// Holds the key in its stored form; DecryptedSecurityEncryptionKey turns it back into
		/// plain text.
		/// </summary>
		private string _SecurityEncryptionKey;
		private bool _SecurityStoreCreditCard;
		private bool _SecurityStoreCreditCardVerification;
		private bool _SellerMarketplaceActive;
		private bool _ShippingActive;
		private string _StorefrontRootDirectory;
		private string _SystemValidationMessageDelimitor;
		private bool _UserPaymentActive;
		private bool _UserPaymentVerificationActive;
		/// <summary>
		/// Backed by a Decimal(19,4) column, so the table keeps four digits after the point.
		/// </summary>
		private decimal _UserPaymentVerificationAmount;
		private bool _VoucherActive;
		private string _VoucherCodePrefix;
		private bool _WarehouseActive;
		private bool _WishListActive;
		private bool _WishListAddToCartInPlace;

		/// <summary>
		/// LINQ to SQL creates instances through this constructor when it materializes rows and
		/// then writes each column into the backing field named by Storage, so loading raises no
		/// property events; until then every field sits at its type default (false, 0 or null).
		/// Data-contract deserialization does not run this constructor at all.
		/// </summary>
		public Configuration() {
		}

		/// <summary>
		/// Identity primary key: IsDbGenerated keeps LINQ to SQL from sending a value on insert,
		/// AutoSync.OnInsert reads the generated number back into _ConfigurationID once
		/// SubmitChanges has inserted the row, and UpdateCheck.Never keeps the column out of the
		/// WHERE clause used for conflict checks.
		/// </summary>
		[Column(Storage="_ConfigurationID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=1)]
		public int ConfigurationID {
			get {
				return this._ConfigurationID;
			}

			set {
				// Equal values return at once: setting ConfigurationID from 5 to 5 raises nothing
				// and the tracker sees no change, while 5 to 6 raises both events. Every column
				// setter in this class follows this same guard.
				if ((this._ConfigurationID != value)) {
					// Raised before the assignment so a DataContext tracking this entity can copy
					// its original values while they are still intact; raising it after the
					// assignment would let the copy pick up the new value and the change would
					// never reach the database.
					this.SendPropertyChanging();
					this._ConfigurationID = value;
					// The property name is a literal string; renaming the property without
					// changing this string leaves listeners hearing the old name.
					this.SendPropertyChanged("ConfigurationID");
				}
			}
		}

		/// <summary>
		/// Not null in the table; a new instance holds 0 until assigned, and nothing here checks
		/// the number against any portal. The DataMember Order values on every property fix the
		/// element sequence DataContractSerializer writes and expects when reading, so a new column
		/// gets a new number rather than a reshuffle of the existing ones.
		/// </summary>
		[Column(Storage="_PortalID", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=2)]
		public int PortalID {
			get {
				return this._PortalID;
			}

			set {
				if ((this._PortalID != value)) {
					this.SendPropertyChanging();
					this._PortalID = value;
					this.SendPropertyChanged("PortalID");
				}
			}
		}

		/// <summary>
		/// DateTime is a value type, so an unset CreateDate is DateTime.MinValue, which lies below
		/// the range of the SQL datetime type; inserting a row without assigning it fails with an
		/// out-of-range error. Nothing in this class fills the value.
		/// </summary>
		[Column(Storage="_CreateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		[DataMember(Order=3)]
		public System.DateTime CreateDate {
			get {
				return this._CreateDate;
			}

			set {
				// DateTime equality compares ticks only, so two values naming the same instant
				// with a different Kind count as equal and raise no events.
				if ((this._CreateDate != value)) {
					this.SendPropertyChanging();
					this._CreateDate = value;
					this.SendPropertyChanged("CreateDate");
				}
			}
		}

		/// <summary>
		/// Like CreateDate, neither set nor refreshed by this class; whatever saves the row must
		/// assign it, or the stored value stays as it was.
		/// </summary>
		[Column(Storage="_UpdateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		[DataMember(Order=4)]
		public System.DateTime UpdateDate {
			get {
				return this._UpdateDate;
			}

			set {
				if ((this._UpdateDate != value)) {
					this.SendPropertyChanging();
					this._UpdateDate = value;
					this.SendPropertyChanged("UpdateDate");
				}
			}
		}

		/// <summary>
		/// IsVersion makes this the concurrency token: LINQ to SQL puts the loaded value into the
		/// WHERE clause of each UPDATE and DELETE, and once a version member exists it is used
		/// instead of comparing the other columns. If another writer changed the row since it was
		/// loaded, no row matches and SubmitChanges reports a conflict. AutoSync.Always reads the
		/// new stamp back after every insert and update so the in-memory copy stays current.
		/// </summary>
		[Column(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=5)]
		public byte[] RowVersion {
			get {
				return this._RowVersion;
			}

			set {
				// byte[] is compared by reference here, so assigning a new array with identical
				// bytes still counts as a change and raises both events, while altering bytes
				// inside the current array raises none.
				if ((this._RowVersion != value)) {
					this.SendPropertyChanging();
					this._RowVersion = value;
					this.SendPropertyChanged("RowVersion");
				}
			}
		}

		/// <summary>
		/// Bit NOT NULL maps to bool; on a new instance every flag of this kind reads false until a
		/// row is loaded or the flag is set.
		/// </summary>
		[Column(Storage="_AddressValidationActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=6)]
		public bool AddressValidationActive {
			get {
				return this._AddressValidationActive;
			}

			set {
				// A flag changes only on a real change: false to true raises PropertyChanging and
				// then PropertyChanged, and assigning true again raises nothing.
				if ((this._AddressValidationActive != value)) {
					this.SendPropertyChanging();
					this._AddressValidationActive = value;
					this.SendPropertyChanged("AddressValidationActive");
				}
			}
		}

		/// <summary>
		/// Stored independently of the other analytics flag below; nothing in this class makes one
		/// depend on the other.
		/// </summary>
		[Column(Storage="_AnalyticsActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=7)]
		public bool AnalyticsActive {
			get {
				return this._AnalyticsActive;
			}

			set {
				if ((this._AnalyticsActive != value)) {
					this.SendPropertyChanging();
					this._AnalyticsActive = value;
					this.SendPropertyChanged("AnalyticsActive");
				}
			}
		}

		/// <summary>
		/// Can be true while AnalyticsActive is false; the class keeps the two columns separate and
		/// enforces no relation between them.
		/// </summary>
		[Column(Storage="_AnalyticsGoogleActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=8)]
		public bool AnalyticsGoogleActive {
			get {
				return this._AnalyticsGoogleActive;
			}

			set {
				if ((this._AnalyticsGoogleActive != value)) {
					this.SendPropertyChanging();
					this._AnalyticsGoogleActive = value;
					this.SendPropertyChanged("AnalyticsGoogleActive");
				}
			}
		}

		/// <summary>
		/// Independent on/off column; false on a new instance.
		/// </summary>
		[Column(Storage="_ApiActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=9)]
		public bool ApiActive {
			get {
				return this._ApiActive;
			}

			set {
				if ((this._ApiActive != value)) {
					this.SendPropertyChanging();
					this._ApiActive = value;
					this.SendPropertyChanged("ApiActive");
				}
			}
		}

		/// <summary>
		/// Separate from CartSummaryActive and the other cart columns; turning this off changes no
		/// other property.
		/// </summary>
		[Column(Storage="_CartActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=10)]
		public bool CartActive {
			get {
				return this._CartActive;
			}

			set {
				if ((this._CartActive != value)) {
					this.SendPropertyChanging();
					this._CartActive = value;
					this.SendPropertyChanged("CartActive");
				}
			}
		}

		/// <summary>
		/// Nullable NVarChar(256): null is a valid stored value. String != compares contents, so
		/// assigning an equal string object raises no events, but null to "" is a real change and
		/// raises both.
		/// </summary>
		[Column(Storage="_CartContinueShoppingNavigateUrl", DbType="NVarChar(256)")]
		[DataMember(Order=11)]
		public string CartContinueShoppingNavigateUrl {
			get {
				return this._CartContinueShoppingNavigateUrl;
			}

			set {
				// Value comparison for strings, unlike the reference comparison used for
				// RowVersion and the XElement columns.
				if ((this._CartContinueShoppingNavigateUrl != value)) {
					this.SendPropertyChanging();
					this._CartContinueShoppingNavigateUrl = value;
					this.SendPropertyChanged("CartContinueShoppingNavigateUrl");
				}
			}
		}

		/// <summary>
		/// Independent cart flag; false until set.
		/// </summary>
		[Column(Storage="_CartCouponShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=12)]
		public bool CartCouponShow {
			get {
				return this._CartCouponShow;
			}

			set {
				if ((this._CartCouponShow != value)) {
					this.SendPropertyChanging();
					this._CartCouponShow = value;
					this.SendPropertyChanged("CartCouponShow");
				}
			}
		}

		/// <summary>
		/// One of several NVarChar(256) display template names; the class stores whatever text it
		/// receives without checking it.
		/// </summary>
		[Column(Storage="_CartDisplayTemplate", DbType="NVarChar(256)")]
		[DataMember(Order=13)]
		public string CartDisplayTemplate {
			get {
				return this._CartDisplayTemplate;
			}

			set {
				if ((this._CartDisplayTemplate != value)) {
					this.SendPropertyChanging();
					this._CartDisplayTemplate = value;
					this.SendPropertyChanged("CartDisplayTemplate");
				}
			}
		}

		/// <summary>
		/// Independent cart flag; false until set.
		/// </summary>
		[Column(Storage="_CartEstimateShippingTaxShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=14)]
		public bool CartEstimateShippingTaxShow {
			get {
				return this._CartEstimateShippingTaxShow;
			}

			set {
				if ((this._CartEstimateShippingTaxShow != value)) {
					this.SendPropertyChanging();
					this._CartEstimateShippingTaxShow = value;
					this.SendPropertyChanged("CartEstimateShippingTaxShow");
				}
			}
		}

		/// <summary>
		/// Stored separately from CartSummarySalesOrderDetailShow below; the class does not require
		/// this flag before that one can be true.
		/// </summary>
		[Column(Storage="_CartSummaryActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=15)]
		public bool CartSummaryActive {
			get {
				return this._CartSummaryActive;
			}

			set {
				if ((this._CartSummaryActive != value)) {
					this.SendPropertyChanging();
					this._CartSummaryActive = value;
					this.SendPropertyChanged("CartSummaryActive");
				}
			}
		}

		/// <summary>
		/// Can be true while CartSummaryActive is false; no dependency is enforced here.
		/// </summary>
		[Column(Storage="_CartSummarySalesOrderDetailShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=16)]
		public bool CartSummarySalesOrderDetailShow {
			get {
				return this._CartSummarySalesOrderDetailShow;
			}

			set {
				if ((this._CartSummarySalesOrderDetailShow != value)) {
					this.SendPropertyChanging();
					this._CartSummarySalesOrderDetailShow = value;
					this.SendPropertyChanged("CartSummarySalesOrderDetailShow");
				}
			}
		}

		/// <summary>
		/// Display template name, nullable and unchecked, like CartDisplayTemplate.
		/// </summary>
		[Column(Storage="_CategoryDisplayTemplate", DbType="NVarChar(256)")]
		[DataMember(Order=17)]
		public string CategoryDisplayTemplate {
			get {
				return this._CategoryDisplayTemplate;
			}

			set {
				if ((this._CategoryDisplayTemplate != value)) {
					this.SendPropertyChanging();
					this._CategoryDisplayTemplate = value;
					this.SendPropertyChanged("CategoryDisplayTemplate");
				}
			}
		}

		/// <summary>
		/// Independent flag; false on a new instance.
		/// </summary>
		[Column(Storage="_ChannelActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=18)]
		public bool ChannelActive {
			get {
				return this._ChannelActive;
			}

			set {
				if ((this._ChannelActive != value)) {
					this.SendPropertyChanging();
					this._ChannelActive = value;
					this.SendPropertyChanged("ChannelActive");
				}
			}
		}

		/// <summary>
		/// Independent of the other checkout columns that follow; each has its own setter and
		/// events.
		/// </summary>
		[Column(Storage="_CheckoutActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=19)]
		public bool CheckoutActive {
			get {
				return this._CheckoutActive;
			}

			set {
				if ((this._CheckoutActive != value)) {
					this.SendPropertyChanging();
					this._CheckoutActive = value;
					this.SendPropertyChanged("CheckoutActive");
				}
			}
		}

		/// <summary>
		/// Separate from CheckoutAnonymousAccountReuse below; the class allows any combination of
		/// the two.
		/// </summary>
		[Column(Storage="_CheckoutAnonymousAccountActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=20)]
		public bool CheckoutAnonymousAccountActive {
			get {
				return this._CheckoutAnonymousAccountActive;
			}

			set {
				if ((this._CheckoutAnonymousAccountActive != value)) {
					this.SendPropertyChanging();
					this._CheckoutAnonymousAccountActive = value;
					this.SendPropertyChanged("CheckoutAnonymousAccountActive");
				}
			}
		}

		/// <summary>
		/// Can be true while CheckoutAnonymousAccountActive is false; nothing here ties them
		/// together.
		/// </summary>
		[Column(Storage="_CheckoutAnonymousAccountReuse", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=21)]
		public bool CheckoutAnonymousAccountReuse {
			get {
				return this._CheckoutAnonymousAccountReuse;
			}

			set {
				if ((this._CheckoutAnonymousAccountReuse != value)) {
					this.SendPropertyChanging();
					this._CheckoutAnonymousAccountReuse = value;
					this.SendPropertyChanged("CheckoutAnonymousAccountReuse");
				}
			}
		}

		/// <summary>
		/// Independent checkout flag; false until set.
		/// </summary>
		[Column(Storage="_CheckoutBusinessTaxNumberShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=22)]
		public bool CheckoutBusinessTaxNumberShow {
			get {
				return this._CheckoutBusinessTaxNumberShow;
			}

			set {
				if ((this._CheckoutBusinessTaxNumberShow != value)) {
					this.SendPropertyChanging();
					this._CheckoutBusinessTaxNumberShow = value;
					this.SendPropertyChanged("CheckoutBusinessTaxNumberShow");
				}
			}
		}

		/// <summary>
		/// Independent checkout flag; false until set.
		/// </summary>
		[Column(Storage="_CheckoutDisableBaseAddressSelectControl", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=23)]
		public bool CheckoutDisableBaseAddressSelectControl {
			get {
				return this._CheckoutDisableBaseAddressSelectControl;
			}

			set {
				if ((this._CheckoutDisableBaseAddressSelectControl != value)) {
					this.SendPropertyChanging();
					this._CheckoutDisableBaseAddressSelectControl = value;
					this.SendPropertyChanged("CheckoutDisableBaseAddressSelectControl");
				}
			}
		}

		/// <summary>
		/// Display template name, nullable and unchecked.
		/// </summary>
		[Column(Storage="_CheckoutDisplayTemplate", DbType="NVarChar(256)")]
		[DataMember(Order=24)]
		public string CheckoutDisplayTemplate {
			get {
				return this._CheckoutDisplayTemplate;
			}

			set {
				if ((this._CheckoutDisplayTemplate != value)) {
					this.SendPropertyChanging();
					this._CheckoutDisplayTemplate = value;
					this.SendPropertyChanged("CheckoutDisplayTemplate");
				}
			}
		}

		/// <summary>
		/// NVarChar(MAX), so unlike the 256-character string columns the column type sets no small
		/// length limit; the text is held as is and not parsed here.
		/// </summary>
		[Column(Storage="_CheckoutDynamicFormCode", DbType="NVarChar(MAX)")]
		[DataMember(Order=25)]
		public string CheckoutDynamicFormCode {
			get {
				return this._CheckoutDynamicFormCode;
			}

			set {
				if ((this._CheckoutDynamicFormCode != value)) {
					this.SendPropertyChanging();
					this._CheckoutDynamicFormCode = value;
					this.SendPropertyChanged("CheckoutDynamicFormCode");
				}
			}
		}

		/// <summary>
		/// Compare with (int)CheckoutPageViewModes.SinglePageCheckout; any other number in the row
		/// is stored and returned unchanged, and a new instance holds 0.
		/// </summary>
		[Column(Storage="_CheckoutPageViewMode", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=26)]
		public int CheckoutPageViewMode {
			get {
				return this._CheckoutPageViewMode;
			}

			set {
				if ((this._CheckoutPageViewMode != value)) {
					this.SendPropertyChanging();
					this._CheckoutPageViewMode = value;
					this.SendPropertyChanged("CheckoutPageViewMode");
				}
			}
		}

		/// <summary>
		/// Independent checkout flag; false until set.
		/// </summary>
		[Column(Storage="_CheckoutPurchaseOrderNumberShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=27)]
		public bool CheckoutPurchaseOrderNumberShow {
			get {
				return this._CheckoutPurchaseOrderNumberShow;
			}

			set {
				if ((this._CheckoutPurchaseOrderNumberShow != value)) {
					this.SendPropertyChanging();
					this._CheckoutPurchaseOrderNumberShow = value;
					this.SendPropertyChanged("CheckoutPurchaseOrderNumberShow");
				}
			}
		}

		/// <summary>
		/// Independent checkout flag; false until set.
		/// </summary>
		[Column(Storage="_CheckoutRunPlaceOrderActionRule", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=28)]
		public bool CheckoutRunPlaceOrderActionRule {
			get {
				return this._CheckoutRunPlaceOrderActionRule;
			}

			set {
				if ((this._CheckoutRunPlaceOrderActionRule != value)) {
					this.SendPropertyChanging();
					this._CheckoutRunPlaceOrderActionRule = value;
					this.SendPropertyChanged("CheckoutRunPlaceOrderActionRule");
				}
			}
		}

		/// <summary>
		/// First of the per-message email flags; each is its own column, so any combination of them
		/// may be on.
		/// </summary>
		[Column(Storage="_CommunicationProductReviewsAlertEmailActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=29)]
		public bool CommunicationProductReviewsAlertEmailActive {
			get {
				return this._CommunicationProductReviewsAlertEmailActive;
			}

			set {
				if ((this._CommunicationProductReviewsAlertEmailActive != value)) {
					this.SendPropertyChanging();
					this._CommunicationProductReviewsAlertEmailActive = value;
					this.SendPropertyChanged("CommunicationProductReviewsAlertEmailActive");
				}
			}
		}

		/// <summary>
		/// SQL Server cannot compare xml values with =, so UpdateCheck.Never keeps this column out
		/// of conflict checks. The reference comparison in the setter means editing the element in
		/// place, for example adding a child, never passes through here and raises no
		/// PropertyChanging or PropertyChanged.
		/// </summary>
		[Column(Storage="_CommunicationProductVariantInventoryUpdateEmailTemplate", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=30)]
		public System.Xml.Linq.XElement CommunicationProductVariantInventoryUpdateEmailTemplate {
			get {
				return this._CommunicationProductVariantInventoryUpdateEmailTemplate;
			}

			set {
				// Reference comparison: a fresh XElement with the same content as the current one
				// still counts as a change and raises both events.
				if ((this._CommunicationProductVariantInventoryUpdateEmailTemplate != value)) {
					this.SendPropertyChanging();
					this._CommunicationProductVariantInventoryUpdateEmailTemplate = value;
					this.SendPropertyChanged("CommunicationProductVariantInventoryUpdateEmailTemplate");
				}
			}
		}

		/// <summary>
		/// Same handling as the inventory template above: xml column out of conflict checks,
		/// reference comparison in the setter, and in-place edits go unannounced.
		/// </summary>
		[Column(Storage="_CommunicationProductVariantPriceUpdateEmailTemplate", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=31)]
		public System.Xml.Linq.XElement CommunicationProductVariantPriceUpdateEmailTemplate {
			get {
				return this._CommunicationProductVariantPriceUpdateEmailTemplate;
			}

			set {
				if ((this._CommunicationProductVariantPriceUpdateEmailTemplate != value)) {
					this.SendPropertyChanging();
					this._CommunicationProductVariantPriceUpdateEmailTemplate = value;
					this.SendPropertyChanged("CommunicationProductVariantPriceUpdateEmailTemplate");
				}
			}
		}

		/// <summary>
		/// Independent email flag; false until set.
		/// </summary>
		[Column(Storage="_CommunicationRightReceiptEmailActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=32)]
		public bool CommunicationRightReceiptEmailActive {
			get {
				return this._CommunicationRightReceiptEmailActive;
			}

			set {
				if ((this._CommunicationRightReceiptEmailActive != value)) {
					this.SendPropertyChanging();
					this._CommunicationRightReceiptEmailActive = value;
					this.SendPropertyChanged("CommunicationRightReceiptEmailActive");
				}
			}
		}

		/// <summary>
		/// Independent email flag; false until set.
		/// </summary>
		[Column(Storage="_CommunicationSalesOrderAlertEmailActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=33)]
		public bool CommunicationSalesOrderAlertEmailActive {
			get {
				return this._CommunicationSalesOrderAlertEmailActive;
			}

			set {
				if ((this._CommunicationSalesOrderAlertEmailActive != value)) {
					this.SendPropertyChanging();
					this._CommunicationSalesOrderAlertEmailActive = value;
					this.SendPropertyChanged("CommunicationSalesOrderAlertEmailActive");
				}
			}
		}

		/// <summary>
		/// Independent email flag; false until set.
		/// </summary>
		[Column(Storage="_CommunicationSalesOrderInvoiceEmailActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=34)]
		public bool CommunicationSalesOrderInvoiceEmailActive {
			get {
				return this._CommunicationSalesOrderInvoiceEmailActive;
			}

			set {
				if ((this._CommunicationSalesOrderInvoiceEmailActive != value)) {
					this.SendPropertyChanging();
					this._CommunicationSalesOrderInvoiceEmailActive = value;
					this.SendPropertyChanged("CommunicationSalesOrderInvoiceEmailActive");
				}
			}
		}

		/// <summary>
		/// Independent email flag; false until set.
		/// </summary>
		[Column(Storage="_CommunicationSalesOrderQuoteEmailActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=35)]
		public bool CommunicationSalesOrderQuoteEmailActive {
			get {
				return this._CommunicationSalesOrderQuoteEmailActive;
			}

			set {
				if ((this._CommunicationSalesOrderQuoteEmailActive != value)) {
					this.SendPropertyChanging();
					this._CommunicationSalesOrderQuoteEmailActive = value;
					this.SendPropertyChanged("CommunicationSalesOrderQuoteEmailActive");
				}
			}
		}

		/// <summary>
		/// Independent email flag; false until set.
		/// </summary>
		[Column(Storage="_CommunicationSalesOrderReceiptEmailActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=36)]
		public bool CommunicationSalesOrderReceiptEmailActive {
			get {
				return this._CommunicationSalesOrderReceiptEmailActive;
			}

			set {
				if ((this._CommunicationSalesOrderReceiptEmailActive != value)) {
					this.SendPropertyChanging();
					this._CommunicationSalesOrderReceiptEmailActive = value;
					this.SendPropertyChanged("CommunicationSalesOrderReceiptEmailActive");
				}
			}
		}

		/// <summary>
		/// Independent email flag; false until set.
		/// </summary>
		[Column(Storage="_CommunicationSalesPaymentAlertEmailActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=37)]
		public bool CommunicationSalesPaymentAlertEmailActive {
			get {
				return this._CommunicationSalesPaymentAlertEmailActive;
			}

			set {
				if ((this._CommunicationSalesPaymentAlertEmailActive != value)) {
					this.SendPropertyChanging();
					this._CommunicationSalesPaymentAlertEmailActive = value;
					this.SendPropertyChanged("CommunicationSalesPaymentAlertEmailActive");
				}
			}
		}

		/// <summary>
		/// Last of the email flags; like the others, it is not tied to any of them.
		/// </summary>
		[Column(Storage="_CommunicationVoucherReceiptEmailActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=38)]
		public bool CommunicationVoucherReceiptEmailActive {
			get {
				return this._CommunicationVoucherReceiptEmailActive;
			}

			set {
				if ((this._CommunicationVoucherReceiptEmailActive != value)) {
					this.SendPropertyChanging();
					this._CommunicationVoucherReceiptEmailActive = value;
					this.SendPropertyChanged("CommunicationVoucherReceiptEmailActive");
				}
			}
		}

		/// <summary>
		/// Separate from ConfirmationSingleTransaction below; no dependency is enforced.
		/// </summary>
		[Column(Storage="_ConfirmationActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=39)]
		public bool ConfirmationActive {
			get {
				return this._ConfirmationActive;
			}

			set {
				if ((this._ConfirmationActive != value)) {
					this.SendPropertyChanging();
					this._ConfirmationActive = value;
					this.SendPropertyChanged("ConfirmationActive");
				}
			}
		}

		/// <summary>
		/// Display template name, nullable and unchecked.
		/// </summary>
		[Column(Storage="_ConfirmationDisplayTemplate", DbType="NVarChar(256)")]
		[DataMember(Order=40)]
		public string ConfirmationDisplayTemplate {
			get {
				return this._ConfirmationDisplayTemplate;
			}

			set {
				if ((this._ConfirmationDisplayTemplate != value)) {
					this.SendPropertyChanging();
					this._ConfirmationDisplayTemplate = value;
					this.SendPropertyChanged("ConfirmationDisplayTemplate");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_ConfirmationSingleTransaction", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=41)]
		public bool ConfirmationSingleTransaction {
			get {
				return this._ConfirmationSingleTransaction;
			}

			set {
				if ((this._ConfirmationSingleTransaction != value)) {
					this.SendPropertyChanging();
					this._ConfirmationSingleTransaction = value;
					this.SendPropertyChanged("ConfirmationSingleTransaction");
				}
			}
		}

		/// <summary>
		/// Stored separately from the cross-sell display flags and the item limit that follow;
		/// turning it off changes none of them.
		/// </summary>
		[Column(Storage="_CrosssellProductActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=42)]
		public bool CrosssellProductActive {
			get {
				return this._CrosssellProductActive;
			}

			set {
				if ((this._CrosssellProductActive != value)) {
					this.SendPropertyChanging();
					this._CrosssellProductActive = value;
					this.SendPropertyChanged("CrosssellProductActive");
				}
			}
		}

		/// <summary>
		/// Independent cross-sell flag; false until set.
		/// </summary>
		[Column(Storage="_CrosssellProductAddToCartShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=43)]
		public bool CrosssellProductAddToCartShow {
			get {
				return this._CrosssellProductAddToCartShow;
			}

			set {
				if ((this._CrosssellProductAddToCartShow != value)) {
					this.SendPropertyChanging();
					this._CrosssellProductAddToCartShow = value;
					this.SendPropertyChanged("CrosssellProductAddToCartShow");
				}
			}
		}

		/// <summary>
		/// Independent cross-sell flag; false until set.
		/// </summary>
		[Column(Storage="_CrosssellProductBuyNowShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=44)]
		public bool CrosssellProductBuyNowShow {
			get {
				return this._CrosssellProductBuyNowShow;
			}

			set {
				if ((this._CrosssellProductBuyNowShow != value)) {
					this.SendPropertyChanging();
					this._CrosssellProductBuyNowShow = value;
					this.SendPropertyChanged("CrosssellProductBuyNowShow");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL with no bounds checked here: 0 or a negative number is stored as given, and
		/// a new instance starts at 0.
		/// </summary>
		[Column(Storage="_CrosssellProductMaxItems", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=45)]
		public int CrosssellProductMaxItems {
			get {
				return this._CrosssellProductMaxItems;
			}

			set {
				if ((this._CrosssellProductMaxItems != value)) {
					this.SendPropertyChanging();
					this._CrosssellProductMaxItems = value;
					this.SendPropertyChanged("CrosssellProductMaxItems");
				}
			}
		}

		/// <summary>
		/// Independent cross-sell flag; false until set.
		/// </summary>
		[Column(Storage="_CrosssellProductPriceShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=46)]
		public bool CrosssellProductPriceShow {
			get {
				return this._CrosssellProductPriceShow;
			}

			set {
				if ((this._CrosssellProductPriceShow != value)) {
					this.SendPropertyChanging();
					this._CrosssellProductPriceShow = value;
					this.SendPropertyChanged("CrosssellProductPriceShow");
				}
			}
		}

		/// <summary>
		/// Independent cross-sell flag; false until set.
		/// </summary>
		[Column(Storage="_CrosssellProductQuantityShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=47)]
		public bool CrosssellProductQuantityShow {
			get {
				return this._CrosssellProductQuantityShow;
			}

			set {
				if ((this._CrosssellProductQuantityShow != value)) {
					this.SendPropertyChanging();
					this._CrosssellProductQuantityShow = value;
					this.SendPropertyChanged("CrosssellProductQuantityShow");
				}
			}
		}

		/// <summary>
		/// Independent cross-sell flag; false until set.
		/// </summary>
		[Column(Storage="_CrosssellProductSeeDetailsShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=48)]
		public bool CrosssellProductSeeDetailsShow {
			get {
				return this._CrosssellProductSeeDetailsShow;
			}

			set {
				if ((this._CrosssellProductSeeDetailsShow != value)) {
					this.SendPropertyChanging();
					this._CrosssellProductSeeDetailsShow = value;
					this.SendPropertyChanged("CrosssellProductSeeDetailsShow");
				}
			}
		}

		/// <summary>
		/// Display template name, nullable and unchecked.
		/// </summary>
		[Column(Storage="_CurrencyDisplayTemplate", DbType="NVarChar(256)")]
		[DataMember(Order=49)]
		public string CurrencyDisplayTemplate {
			get {
				return this._CurrencyDisplayTemplate;
			}

			set {
				if ((this._CurrencyDisplayTemplate != value)) {
					this.SendPropertyChanging();
					this._CurrencyDisplayTemplate = value;
					this.SendPropertyChanged("CurrencyDisplayTemplate");
				}
			}
		}

		/// <summary>
		/// Stored separately from the template name columns; setting it false clears none of them.
		/// </summary>
		[Column(Storage="_DisplayTemplateActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=50)]
		public bool DisplayTemplateActive {
			get {
				return this._DisplayTemplateActive;
			}

			set {
				if ((this._DisplayTemplateActive != value)) {
					this.SendPropertyChanging();
					this._DisplayTemplateActive = value;
					this.SendPropertyChanged("DisplayTemplateActive");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_DistributorActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=51)]
		public bool DistributorActive {
			get {
				return this._DistributorActive;
			}

			set {
				if ((this._DistributorActive != value)) {
					this.SendPropertyChanging();
					this._DistributorActive = value;
					this.SendPropertyChanged("DistributorActive");
				}
			}
		}

		/// <summary>
		/// Folder name held as text; the class neither checks that it exists nor normalizes it.
		/// </summary>
		[Column(Storage="_FileManagerFolderName", DbType="NVarChar(256)")]
		[DataMember(Order=52)]
		public string FileManagerFolderName {
			get {
				return this._FileManagerFolderName;
			}

			set {
				if ((this._FileManagerFolderName != value)) {
					this.SendPropertyChanging();
					this._FileManagerFolderName = value;
					this.SendPropertyChanged("FileManagerFolderName");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_FulfillmentActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=53)]
		public bool FulfillmentActive {
			get {
				return this._FulfillmentActive;
			}

			set {
				if ((this._FulfillmentActive != value)) {
					this.SendPropertyChanging();
					this._FulfillmentActive = value;
					this.SendPropertyChanged("FulfillmentActive");
				}
			}
		}

		/// <summary>
		/// Path held as text, nullable and unchecked.
		/// </summary>
		[Column(Storage="_GalleryFolderPath", DbType="NVarChar(256)")]
		[DataMember(Order=54)]
		public string GalleryFolderPath {
			get {
				return this._GalleryFolderPath;
			}

			set {
				if ((this._GalleryFolderPath != value)) {
					this.SendPropertyChanging();
					this._GalleryFolderPath = value;
					this.SendPropertyChanged("GalleryFolderPath");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL size setting with no range check; 0 on a new instance.
		/// </summary>
		[Column(Storage="_GalleryProductsDetailedHeight", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=55)]
		public int GalleryProductsDetailedHeight {
			get {
				return this._GalleryProductsDetailedHeight;
			}

			set {
				if ((this._GalleryProductsDetailedHeight != value)) {
					this.SendPropertyChanging();
					this._GalleryProductsDetailedHeight = value;
					this.SendPropertyChanged("GalleryProductsDetailedHeight");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL size setting with no range check; 0 on a new instance.
		/// </summary>
		[Column(Storage="_GalleryProductsDetailedWidth", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=56)]
		public int GalleryProductsDetailedWidth {
			get {
				return this._GalleryProductsDetailedWidth;
			}

			set {
				if ((this._GalleryProductsDetailedWidth != value)) {
					this.SendPropertyChanging();
					this._GalleryProductsDetailedWidth = value;
					this.SendPropertyChanged("GalleryProductsDetailedWidth");
				}
			}
		}

		/// <summary>
		/// Directory name held as text, nullable and unchecked.
		/// </summary>
		[Column(Storage="_GalleryProductsDirectory", DbType="NVarChar(256)")]
		[DataMember(Order=57)]
		public string GalleryProductsDirectory {
			get {
				return this._GalleryProductsDirectory;
			}

			set {
				if ((this._GalleryProductsDirectory != value)) {
					this.SendPropertyChanging();
					this._GalleryProductsDirectory = value;
					this.SendPropertyChanged("GalleryProductsDirectory");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL size setting with no range check; 0 on a new instance.
		/// </summary>
		[Column(Storage="_GalleryProductsDisplayWidth", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=58)]
		public int GalleryProductsDisplayWidth {
			get {
				return this._GalleryProductsDisplayWidth;
			}

			set {
				if ((this._GalleryProductsDisplayWidth != value)) {
					this.SendPropertyChanging();
					this._GalleryProductsDisplayWidth = value;
					this.SendPropertyChanged("GalleryProductsDisplayWidth");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL size setting with no range check; 0 on a new instance.
		/// </summary>
		[Column(Storage="_GalleryProductsThumbnailWidth", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=59)]
		public int GalleryProductsThumbnailWidth {
			get {
				return this._GalleryProductsThumbnailWidth;
			}

			set {
				if ((this._GalleryProductsThumbnailWidth != value)) {
					this.SendPropertyChanging();
					this._GalleryProductsThumbnailWidth = value;
					this.SendPropertyChanged("GalleryProductsThumbnailWidth");
				}
			}
		}

		/// <summary>
		/// Held as text, unlike the int width and height columns above; this class does not parse
		/// or validate it.
		/// </summary>
		[Column(Storage="_GalleryProductsTileWidth", DbType="NVarChar(256)")]
		[DataMember(Order=60)]
		public string GalleryProductsTileWidth {
			get {
				return this._GalleryProductsTileWidth;
			}

			set {
				if ((this._GalleryProductsTileWidth != value)) {
					this.SendPropertyChanging();
					this._GalleryProductsTileWidth = value;
					this.SendPropertyChanged("GalleryProductsTileWidth");
				}
			}
		}

		/// <summary>
		/// Separate from the zoom text settings that follow; they keep their values when this is
		/// false.
		/// </summary>
		[Column(Storage="_GalleryProductsZoomActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=61)]
		public bool GalleryProductsZoomActive {
			get {
				return this._GalleryProductsZoomActive;
			}

			set {
				if ((this._GalleryProductsZoomActive != value)) {
					this.SendPropertyChanging();
					this._GalleryProductsZoomActive = value;
					this.SendPropertyChanged("GalleryProductsZoomActive");
				}
			}
		}

		/// <summary>
		/// Nullable text setting, stored unchecked.
		/// </summary>
		[Column(Storage="_GalleryProductsZoomEffect", DbType="NVarChar(256)")]
		[DataMember(Order=62)]
		public string GalleryProductsZoomEffect {
			get {
				return this._GalleryProductsZoomEffect;
			}

			set {
				if ((this._GalleryProductsZoomEffect != value)) {
					this.SendPropertyChanging();
					this._GalleryProductsZoomEffect = value;
					this.SendPropertyChanged("GalleryProductsZoomEffect");
				}
			}
		}

		/// <summary>
		/// Nullable text setting, stored unchecked.
		/// </summary>
		[Column(Storage="_GalleryProductsZoomPosition", DbType="NVarChar(256)")]
		[DataMember(Order=63)]
		public string GalleryProductsZoomPosition {
			get {
				return this._GalleryProductsZoomPosition;
			}

			set {
				if ((this._GalleryProductsZoomPosition != value)) {
					this.SendPropertyChanging();
					this._GalleryProductsZoomPosition = value;
					this.SendPropertyChanged("GalleryProductsZoomPosition");
				}
			}
		}

		/// <summary>
		/// Held as text like GalleryProductsTileWidth, not as an int; not parsed here.
		/// </summary>
		[Column(Storage="_GalleryProductsZoomWidth", DbType="NVarChar(256)")]
		[DataMember(Order=64)]
		public string GalleryProductsZoomWidth {
			get {
				return this._GalleryProductsZoomWidth;
			}

			set {
				if ((this._GalleryProductsZoomWidth != value)) {
					this.SendPropertyChanging();
					this._GalleryProductsZoomWidth = value;
					this.SendPropertyChanged("GalleryProductsZoomWidth");
				}
			}
		}

		/// <summary>
		/// Nullable text setting, stored unchecked.
		/// </summary>
		[Column(Storage="_GalleryRepositoryFolder", DbType="NVarChar(256)")]
		[DataMember(Order=65)]
		public string GalleryRepositoryFolder {
			get {
				return this._GalleryRepositoryFolder;
			}

			set {
				if ((this._GalleryRepositoryFolder != value)) {
					this.SendPropertyChanging();
					this._GalleryRepositoryFolder = value;
					this.SendPropertyChanged("GalleryRepositoryFolder");
				}
			}
		}

		/// <summary>
		/// NVarChar(MAX) text; the class stores it as a single string and does not split or
		/// validate it.
		/// </summary>
		[Column(Storage="_GeneralCountryAllowed", DbType="NVarChar(MAX)")]
		[DataMember(Order=66)]
		public string GeneralCountryAllowed {
			get {
				return this._GeneralCountryAllowed;
			}

			set {
				if ((this._GeneralCountryAllowed != value)) {
					this.SendPropertyChanging();
					this._GeneralCountryAllowed = value;
					this.SendPropertyChanged("GeneralCountryAllowed");
				}
			}
		}

		/// <summary>
		/// Address text stored as given; no format check happens here.
		/// </summary>
		[Column(Storage="_GeneralEmailRecipient", DbType="NVarChar(256)")]
		[DataMember(Order=67)]
		public string GeneralEmailRecipient {
			get {
				return this._GeneralEmailRecipient;
			}

			set {
				if ((this._GeneralEmailRecipient != value)) {
					this.SendPropertyChanging();
					this._GeneralEmailRecipient = value;
					this.SendPropertyChanged("GeneralEmailRecipient");
				}
			}
		}

		/// <summary>
		/// Address text stored as given; no format check happens here.
		/// </summary>
		[Column(Storage="_GeneralEmailSender", DbType="NVarChar(256)")]
		[DataMember(Order=68)]
		public string GeneralEmailSender {
			get {
				return this._GeneralEmailSender;
			}

			set {
				if ((this._GeneralEmailSender != value)) {
					this.SendPropertyChanging();
					this._GeneralEmailSender = value;
					this.SendPropertyChanged("GeneralEmailSender");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_GeneralInstallAutoActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=69)]
		public bool GeneralInstallAutoActive {
			get {
				return this._GeneralInstallAutoActive;
			}

			set {
				if ((this._GeneralInstallAutoActive != value)) {
					this.SendPropertyChanging();
					this._GeneralInstallAutoActive = value;
					this.SendPropertyChanged("GeneralInstallAutoActive");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_GeneralInstallWelcomeActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=70)]
		public bool GeneralInstallWelcomeActive {
			get {
				return this._GeneralInstallWelcomeActive;
			}

			set {
				if ((this._GeneralInstallWelcomeActive != value)) {
					this.SendPropertyChanging();
					this._GeneralInstallWelcomeActive = value;
					this.SendPropertyChanged("GeneralInstallWelcomeActive");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL; the class names none of its values and checks no range, so 0 on a new
		/// instance is returned as is.
		/// </summary>
		[Column(Storage="_GeneralLogLevel", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=71)]
		public int GeneralLogLevel {
			get {
				return this._GeneralLogLevel;
			}

			set {
				if ((this._GeneralLogLevel != value)) {
					this.SendPropertyChanging();
					this._GeneralLogLevel = value;
					this.SendPropertyChanged("GeneralLogLevel");
				}
			}
		}

		/// <summary>
		/// Nullable NVarChar(256) text, stored unchecked.
		/// </summary>
		[Column(Storage="_GeneralNavigationLoginUrl", DbType="NVarChar(256)")]
		[DataMember(Order=72)]
		public string GeneralNavigationLoginUrl {
			get {
				return this._GeneralNavigationLoginUrl;
			}

			set {
				if ((this._GeneralNavigationLoginUrl != value)) {
					this.SendPropertyChanging();
					this._GeneralNavigationLoginUrl = value;
					this.SendPropertyChanged("GeneralNavigationLoginUrl");
				}
			}
		}

		/// <summary>
		/// Nullable NVarChar(256) text, stored unchecked.
		/// </summary>
		[Column(Storage="_GeneralNavigationRegistrationUrl", DbType="NVarChar(256)")]
		[DataMember(Order=73)]
		public string GeneralNavigationRegistrationUrl {
			get {
				return this._GeneralNavigationRegistrationUrl;
			}

			set {
				if ((this._GeneralNavigationRegistrationUrl != value)) {
					this.SendPropertyChanging();
					this._GeneralNavigationRegistrationUrl = value;
					this.SendPropertyChanged("GeneralNavigationRegistrationUrl");
				}
			}
		}

		/// <summary>
		/// Compare with GeneralPriceDisplayModeType.InclusiveTax or
		/// (int)PriceDisplayMode.AmountIncludesTax, which yield the same number; a new instance
		/// holds 0.
		/// </summary>
		[Column(Storage="_GeneralPriceDisplayMode", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=74)]
		public int GeneralPriceDisplayMode {
			get {
				return this._GeneralPriceDisplayMode;
			}

			set {
				if ((this._GeneralPriceDisplayMode != value)) {
					this.SendPropertyChanging();
					this._GeneralPriceDisplayMode = value;
					this.SendPropertyChanged("GeneralPriceDisplayMode");
				}
			}
		}

		/// <summary>
		/// Nullable text default, stored unchecked.
		/// </summary>
		[Column(Storage="_GeneralProductVariantPartNumberDefault", DbType="NVarChar(256)")]
		[DataMember(Order=75)]
		public string GeneralProductVariantPartNumberDefault {
			get {
				return this._GeneralProductVariantPartNumberDefault;
			}

			set {
				if ((this._GeneralProductVariantPartNumberDefault != value)) {
					this.SendPropertyChanging();
					this._GeneralProductVariantPartNumberDefault = value;
					this.SendPropertyChanged("GeneralProductVariantPartNumberDefault");
				}
			}
		}

		/// <summary>
		/// Separate from GeneralProfileSubdivisionRequired below; either can be true alone.
		/// </summary>
		[Column(Storage="_GeneralProfileRegionRequired", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=76)]
		public bool GeneralProfileRegionRequired {
			get {
				return this._GeneralProfileRegionRequired;
			}

			set {
				if ((this._GeneralProfileRegionRequired != value)) {
					this.SendPropertyChanging();
					this._GeneralProfileRegionRequired = value;
					this.SendPropertyChanged("GeneralProfileRegionRequired");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_GeneralProfileSubdivisionRequired", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=77)]
		public bool GeneralProfileSubdivisionRequired {
			get {
				return this._GeneralProfileSubdivisionRequired;
			}

			set {
				if ((this._GeneralProfileSubdivisionRequired != value)) {
					this.SendPropertyChanging();
					this._GeneralProfileSubdivisionRequired = value;
					this.SendPropertyChanged("GeneralProfileSubdivisionRequired");
				}
			}
		}

		/// <summary>
		/// Nullable text; an unset name reads null, not "".
		/// </summary>
		[Column(Storage="_GeneralStoreName", DbType="NVarChar(256)")]
		[DataMember(Order=78)]
		public string GeneralStoreName {
			get {
				return this._GeneralStoreName;
			}

			set {
				if ((this._GeneralStoreName != value)) {
					this.SendPropertyChanging();
					this._GeneralStoreName = value;
					this.SendPropertyChanged("GeneralStoreName");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_GeneralStringTokenizerActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=79)]
		public bool GeneralStringTokenizerActive {
			get {
				return this._GeneralStringTokenizerActive;
			}

			set {
				if ((this._GeneralStringTokenizerActive != value)) {
					this.SendPropertyChanging();
					this._GeneralStringTokenizerActive = value;
					this.SendPropertyChanged("GeneralStringTokenizerActive");
				}
			}
		}

		/// <summary>
		/// Nullable text, stored unchecked.
		/// </summary>
		[Column(Storage="_GeneralValidationGroup", DbType="NVarChar(256)")]
		[DataMember(Order=80)]
		public string GeneralValidationGroup {
			get {
				return this._GeneralValidationGroup;
			}

			set {
				if ((this._GeneralValidationGroup != value)) {
					this.SendPropertyChanging();
					this._GeneralValidationGroup = value;
					this.SendPropertyChanged("GeneralValidationGroup");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_HandlingActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=81)]
		public bool HandlingActive {
			get {
				return this._HandlingActive;
			}

			set {
				if ((this._HandlingActive != value)) {
					this.SendPropertyChanging();
					this._HandlingActive = value;
					this.SendPropertyChanged("HandlingActive");
				}
			}
		}

		/// <summary>
		/// Held as text despite its name; the class does not parse it as a number.
		/// </summary>
		[Column(Storage="_InstanceOrdinal", DbType="NVarChar(256)")]
		[DataMember(Order=82)]
		public string InstanceOrdinal {
			get {
				return this._InstanceOrdinal;
			}

			set {
				if ((this._InstanceOrdinal != value)) {
					this.SendPropertyChanging();
					this._InstanceOrdinal = value;
					this.SendPropertyChanged("InstanceOrdinal");
				}
			}
		}

		/// <summary>
		/// One of four nullable text columns that share the LocalizeTranslate prefix; each is
		/// stored and changed on its own.
		/// </summary>
		[Column(Storage="_LocalizeTranslateCode", DbType="NVarChar(256)")]
		[DataMember(Order=83)]
		public string LocalizeTranslateCode {
			get {
				return this._LocalizeTranslateCode;
			}

			set {
				if ((this._LocalizeTranslateCode != value)) {
					this.SendPropertyChanging();
					this._LocalizeTranslateCode = value;
					this.SendPropertyChanged("LocalizeTranslateCode");
				}
			}
		}

		/// <summary>
		/// Nullable text; stored and serialized like the other LocalizeTranslate columns.
		/// </summary>
		[Column(Storage="_LocalizeTranslateKey", DbType="NVarChar(256)")]
		[DataMember(Order=84)]
		public string LocalizeTranslateKey {
			get {
				return this._LocalizeTranslateKey;
			}

			set {
				if ((this._LocalizeTranslateKey != value)) {
					this.SendPropertyChanging();
					this._LocalizeTranslateKey = value;
					this.SendPropertyChanged("LocalizeTranslateKey");
				}
			}
		}

		/// <summary>
		/// Nullable text, stored unchecked.
		/// </summary>
		[Column(Storage="_LocalizeTranslateRegion", DbType="NVarChar(256)")]
		[DataMember(Order=85)]
		public string LocalizeTranslateRegion {
			get {
				return this._LocalizeTranslateRegion;
			}

			set {
				if ((this._LocalizeTranslateRegion != value)) {
					this.SendPropertyChanging();
					this._LocalizeTranslateRegion = value;
					this.SendPropertyChanged("LocalizeTranslateRegion");
				}
			}
		}

		/// <summary>
		/// Nullable text, stored unchecked.
		/// </summary>
		[Column(Storage="_LocalizeTranslateType", DbType="NVarChar(256)")]
		[DataMember(Order=86)]
		public string LocalizeTranslateType {
			get {
				return this._LocalizeTranslateType;
			}

			set {
				if ((this._LocalizeTranslateType != value)) {
					this.SendPropertyChanging();
					this._LocalizeTranslateType = value;
					this.SendPropertyChanged("LocalizeTranslateType");
				}
			}
		}

		/// <summary>
		/// Nullable text naming a provider; the class does not check it against any list.
		/// </summary>
		[Column(Storage="_MachineProvider", DbType="NVarChar(256)")]
		[DataMember(Order=87)]
		public string MachineProvider {
			get {
				return this._MachineProvider;
			}

			set {
				if ((this._MachineProvider != value)) {
					this.SendPropertyChanging();
					this._MachineProvider = value;
					this.SendPropertyChanged("MachineProvider");
				}
			}
		}

		[Column(Storage="_MachineProvidersOpenAIAPIKey", DbType="NVarChar(MAX)")]
		[DataMember(Order=88)]
		public string MachineProvidersOpenAIAPIKey {
			get {
				return this._MachineProvidersOpenAIAPIKey;
			}

			set {
				if ((this._MachineProvidersOpenAIAPIKey != value)) {
					this.SendPropertyChanging();
					this._MachineProvidersOpenAIAPIKey = value;
					this.SendPropertyChanged("MachineProvidersOpenAIAPIKey");
				}
			}
		}

		/// <summary>
		/// Display template name, nullable and unchecked.
		/// </summary>
		[Column(Storage="_ManageFavoriteDisplayTemplate", DbType="NVarChar(256)")]
		[DataMember(Order=89)]
		public string ManageFavoriteDisplayTemplate {
			get {
				return this._ManageFavoriteDisplayTemplate;
			}

			set {
				if ((this._ManageFavoriteDisplayTemplate != value)) {
					this.SendPropertyChanging();
					this._ManageFavoriteDisplayTemplate = value;
					this.SendPropertyChanged("ManageFavoriteDisplayTemplate");
				}
			}
		}

		/// <summary>
		/// Display template name, nullable and unchecked.
		/// </summary>
		[Column(Storage="_ManageFundDisplayTemplate", DbType="NVarChar(256)")]
		[DataMember(Order=90)]
		public string ManageFundDisplayTemplate {
			get {
				return this._ManageFundDisplayTemplate;
			}

			set {
				if ((this._ManageFundDisplayTemplate != value)) {
					this.SendPropertyChanging();
					this._ManageFundDisplayTemplate = value;
					this.SendPropertyChanged("ManageFundDisplayTemplate");
				}
			}
		}

		/// <summary>
		/// Display template name, nullable and unchecked.
		/// </summary>
		[Column(Storage="_ManageOrderDisplayTemplate", DbType="NVarChar(256)")]
		[DataMember(Order=91)]
		public string ManageOrderDisplayTemplate {
			get {
				return this._ManageOrderDisplayTemplate;
			}

			set {
				if ((this._ManageOrderDisplayTemplate != value)) {
					this.SendPropertyChanging();
					this._ManageOrderDisplayTemplate = value;
					this.SendPropertyChanged("ManageOrderDisplayTemplate");
				}
			}
		}

		/// <summary>
		/// Display template name, nullable and unchecked.
		/// </summary>
		[Column(Storage="_ManageRegisterDisplayTemplate", DbType="NVarChar(256)")]
		[DataMember(Order=92)]
		public string ManageRegisterDisplayTemplate {
			get {
				return this._ManageRegisterDisplayTemplate;
			}

			set {
				if ((this._ManageRegisterDisplayTemplate != value)) {
					this.SendPropertyChanging();
					this._ManageRegisterDisplayTemplate = value;
					this.SendPropertyChanged("ManageRegisterDisplayTemplate");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_ManufacturerActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=93)]
		public bool ManufacturerActive {
			get {
				return this._ManufacturerActive;
			}

			set {
				if ((this._ManufacturerActive != value)) {
					this.SendPropertyChanging();
					this._ManufacturerActive = value;
					this.SendPropertyChanged("ManufacturerActive");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_PackingActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=94)]
		public bool PackingActive {
			get {
				return this._PackingActive;
			}

			set {
				if ((this._PackingActive != value)) {
					this.SendPropertyChanging();
					this._PackingActive = value;
					this.SendPropertyChanged("PackingActive");
				}
			}
		}

		/// <summary>
		/// First of the payment method flags; each is its own Bit column with its own setter, so
		/// any number of them may be true at once and this class does not require at least one.
		/// </summary>
		[Column(Storage="_PaymentMethodsACHActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=95)]
		public bool PaymentMethodsACHActive {
			get {
				return this._PaymentMethodsACHActive;
			}

			set {
				if ((this._PaymentMethodsACHActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsACHActive = value;
					this.SendPropertyChanged("PaymentMethodsACHActive");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; its transaction type below is kept even while this is false.
		/// </summary>
		[Column(Storage="_PaymentMethodsAuthorizeNetCIMActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=96)]
		public bool PaymentMethodsAuthorizeNetCIMActive {
			get {
				return this._PaymentMethodsAuthorizeNetCIMActive;
			}

			set {
				if ((this._PaymentMethodsAuthorizeNetCIMActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsAuthorizeNetCIMActive = value;
					this.SendPropertyChanged("PaymentMethodsAuthorizeNetCIMActive");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL that shares its name prefix with the flag above; the class gives no names
		/// to its values and checks no range.
		/// </summary>
		[Column(Storage="_PaymentMethodsAuthorizeNetCIMTransactionType", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=97)]
		public int PaymentMethodsAuthorizeNetCIMTransactionType {
			get {
				return this._PaymentMethodsAuthorizeNetCIMTransactionType;
			}

			set {
				if ((this._PaymentMethodsAuthorizeNetCIMTransactionType != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsAuthorizeNetCIMTransactionType = value;
					this.SendPropertyChanged("PaymentMethodsAuthorizeNetCIMTransactionType");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; false until set.
		/// </summary>
		[Column(Storage="_PaymentMethodsAuthorizeNetSIMActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=98)]
		public bool PaymentMethodsAuthorizeNetSIMActive {
			get {
				return this._PaymentMethodsAuthorizeNetSIMActive;
			}

			set {
				if ((this._PaymentMethodsAuthorizeNetSIMActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsAuthorizeNetSIMActive = value;
					this.SendPropertyChanged("PaymentMethodsAuthorizeNetSIMActive");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; false until set.
		/// </summary>
		[Column(Storage="_PaymentMethodsCashActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=99)]
		public bool PaymentMethodsCashActive {
			get {
				return this._PaymentMethodsCashActive;
			}

			set {
				if ((this._PaymentMethodsCashActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsCashActive = value;
					this.SendPropertyChanged("PaymentMethodsCashActive");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; false until set.
		/// </summary>
		[Column(Storage="_PaymentMethodsCheckActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=100)]
		public bool PaymentMethodsCheckActive {
			get {
				return this._PaymentMethodsCheckActive;
			}

			set {
				if ((this._PaymentMethodsCheckActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsCheckActive = value;
					this.SendPropertyChanged("PaymentMethodsCheckActive");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; the card transaction type and token flag below keep their
		/// values while this is false.
		/// </summary>
		[Column(Storage="_PaymentMethodsCreditCardActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=101)]
		public bool PaymentMethodsCreditCardActive {
			get {
				return this._PaymentMethodsCreditCardActive;
			}

			set {
				if ((this._PaymentMethodsCreditCardActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsCreditCardActive = value;
					this.SendPropertyChanged("PaymentMethodsCreditCardActive");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; false until set.
		/// </summary>
		[Column(Storage="_PaymentMethodsCreditCardTokenActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=102)]
		public bool PaymentMethodsCreditCardTokenActive {
			get {
				return this._PaymentMethodsCreditCardTokenActive;
			}

			set {
				if ((this._PaymentMethodsCreditCardTokenActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsCreditCardTokenActive = value;
					this.SendPropertyChanged("PaymentMethodsCreditCardTokenActive");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL with no named values here; 0 on a new instance.
		/// </summary>
		[Column(Storage="_PaymentMethodsCreditCardTransactionType", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=103)]
		public int PaymentMethodsCreditCardTransactionType {
			get {
				return this._PaymentMethodsCreditCardTransactionType;
			}

			set {
				if ((this._PaymentMethodsCreditCardTransactionType != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsCreditCardTransactionType = value;
					this.SendPropertyChanged("PaymentMethodsCreditCardTransactionType");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; false until set.
		/// </summary>
		[Column(Storage="_PaymentMethodsDotpayActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=104)]
		public bool PaymentMethodsDotpayActive {
			get {
				return this._PaymentMethodsDotpayActive;
			}

			set {
				if ((this._PaymentMethodsDotpayActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsDotpayActive = value;
					this.SendPropertyChanged("PaymentMethodsDotpayActive");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; false until set.
		/// </summary>
		[Column(Storage="_PaymentMethodsMasterCardIGSHostedActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=105)]
		public bool PaymentMethodsMasterCardIGSHostedActive {
			get {
				return this._PaymentMethodsMasterCardIGSHostedActive;
			}

			set {
				if ((this._PaymentMethodsMasterCardIGSHostedActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsMasterCardIGSHostedActive = value;
					this.SendPropertyChanged("PaymentMethodsMasterCardIGSHostedActive");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; false until set.
		/// </summary>
		[Column(Storage="_PaymentMethodsMollieActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=106)]
		public bool PaymentMethodsMollieActive {
			get {
				return this._PaymentMethodsMollieActive;
			}

			set {
				if ((this._PaymentMethodsMollieActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsMollieActive = value;
					this.SendPropertyChanged("PaymentMethodsMollieActive");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; false until set.
		/// </summary>
		[Column(Storage="_PaymentMethodsMoneyOrderActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=107)]
		public bool PaymentMethodsMoneyOrderActive {
			get {
				return this._PaymentMethodsMoneyOrderActive;
			}

			set {
				if ((this._PaymentMethodsMoneyOrderActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsMoneyOrderActive = value;
					this.SendPropertyChanged("PaymentMethodsMoneyOrderActive");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; nothing here makes it exclusive of the others.
		/// </summary>
		[Column(Storage="_PaymentMethodsNoneActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=108)]
		public bool PaymentMethodsNoneActive {
			get {
				return this._PaymentMethodsNoneActive;
			}

			set {
				if ((this._PaymentMethodsNoneActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsNoneActive = value;
					this.SendPropertyChanged("PaymentMethodsNoneActive");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; false until set.
		/// </summary>
		[Column(Storage="_PaymentMethodsPayFastActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=109)]
		public bool PaymentMethodsPayFastActive {
			get {
				return this._PaymentMethodsPayFastActive;
			}

			set {
				if ((this._PaymentMethodsPayFastActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsPayFastActive = value;
					this.SendPropertyChanged("PaymentMethodsPayFastActive");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; false until set.
		/// </summary>
		[Column(Storage="_PaymentMethodsPayPalActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=110)]
		public bool PaymentMethodsPayPalActive {
			get {
				return this._PaymentMethodsPayPalActive;
			}

			set {
				if ((this._PaymentMethodsPayPalActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsPayPalActive = value;
					this.SendPropertyChanged("PaymentMethodsPayPalActive");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; false until set.
		/// </summary>
		[Column(Storage="_PaymentMethodsPayUBusinessActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=111)]
		public bool PaymentMethodsPayUBusinessActive {
			get {
				return this._PaymentMethodsPayUBusinessActive;
			}

			set {
				if ((this._PaymentMethodsPayUBusinessActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsPayUBusinessActive = value;
					this.SendPropertyChanged("PaymentMethodsPayUBusinessActive");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; false until set.
		/// </summary>
		[Column(Storage="_PaymentMethodsPaymentExpressActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=112)]
		public bool PaymentMethodsPaymentExpressActive {
			get {
				return this._PaymentMethodsPaymentExpressActive;
			}

			set {
				if ((this._PaymentMethodsPaymentExpressActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsPaymentExpressActive = value;
					this.SendPropertyChanged("PaymentMethodsPaymentExpressActive");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; false until set.
		/// </summary>
		[Column(Storage="_PaymentMethodsPaystation3PartyActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=113)]
		public bool PaymentMethodsPaystation3PartyActive {
			get {
				return this._PaymentMethodsPaystation3PartyActive;
			}

			set {
				if ((this._PaymentMethodsPaystation3PartyActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsPaystation3PartyActive = value;
					this.SendPropertyChanged("PaymentMethodsPaystation3PartyActive");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; stored separately from RewardsPointActive further down.
		/// </summary>
		[Column(Storage="_PaymentMethodsRewardsPointActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=114)]
		public bool PaymentMethodsRewardsPointActive {
			get {
				return this._PaymentMethodsRewardsPointActive;
			}

			set {
				if ((this._PaymentMethodsRewardsPointActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsRewardsPointActive = value;
					this.SendPropertyChanged("PaymentMethodsRewardsPointActive");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; false until set.
		/// </summary>
		[Column(Storage="_PaymentMethodsSagePayFormActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=115)]
		public bool PaymentMethodsSagePayFormActive {
			get {
				return this._PaymentMethodsSagePayFormActive;
			}

			set {
				if ((this._PaymentMethodsSagePayFormActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsSagePayFormActive = value;
					this.SendPropertyChanged("PaymentMethodsSagePayFormActive");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; false until set.
		/// </summary>
		[Column(Storage="_PaymentMethodsSuomenVerkkomaksutActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=116)]
		public bool PaymentMethodsSuomenVerkkomaksutActive {
			get {
				return this._PaymentMethodsSuomenVerkkomaksutActive;
			}

			set {
				if ((this._PaymentMethodsSuomenVerkkomaksutActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsSuomenVerkkomaksutActive = value;
					this.SendPropertyChanged("PaymentMethodsSuomenVerkkomaksutActive");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; false until set.
		/// </summary>
		[Column(Storage="_PaymentMethodsTowahActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=117)]
		public bool PaymentMethodsTowahActive {
			get {
				return this._PaymentMethodsTowahActive;
			}

			set {
				if ((this._PaymentMethodsTowahActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsTowahActive = value;
					this.SendPropertyChanged("PaymentMethodsTowahActive");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; false until set.
		/// </summary>
		[Column(Storage="_PaymentMethodsVirtualCardServicesPayActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=118)]
		public bool PaymentMethodsVirtualCardServicesPayActive {
			get {
				return this._PaymentMethodsVirtualCardServicesPayActive;
			}

			set {
				if ((this._PaymentMethodsVirtualCardServicesPayActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsVirtualCardServicesPayActive = value;
					this.SendPropertyChanged("PaymentMethodsVirtualCardServicesPayActive");
				}
			}
		}

		/// <summary>
		/// Independent payment flag; stored separately from VoucherActive further down.
		/// </summary>
		[Column(Storage="_PaymentMethodsVoucherActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=119)]
		public bool PaymentMethodsVoucherActive {
			get {
				return this._PaymentMethodsVoucherActive;
			}

			set {
				if ((this._PaymentMethodsVoucherActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsVoucherActive = value;
					this.SendPropertyChanged("PaymentMethodsVoucherActive");
				}
			}
		}

		/// <summary>
		/// Last of the payment method flags; like the others, it is not tied to any of them.
		/// </summary>
		[Column(Storage="_PaymentMethodsWireTransferActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=120)]
		public bool PaymentMethodsWireTransferActive {
			get {
				return this._PaymentMethodsWireTransferActive;
			}

			set {
				if ((this._PaymentMethodsWireTransferActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsWireTransferActive = value;
					this.SendPropertyChanged("PaymentMethodsWireTransferActive");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_ProductAttributeActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=121)]
		public bool ProductAttributeActive {
			get {
				return this._ProductAttributeActive;
			}

			set {
				if ((this._ProductAttributeActive != value)) {
					this.SendPropertyChanging();
					this._ProductAttributeActive = value;
					this.SendPropertyChanged("ProductAttributeActive");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_ProductBookingActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=122)]
		public bool ProductBookingActive {
			get {
				return this._ProductBookingActive;
			}

			set {
				if ((this._ProductBookingActive != value)) {
					this.SendPropertyChanging();
					this._ProductBookingActive = value;
					this.SendPropertyChanged("ProductBookingActive");
				}
			}
		}

		/// <summary>
		/// Separate from the comparison limit and SKU flag below; those keep their values while
		/// this is false.
		/// </summary>
		[Column(Storage="_ProductComparisonActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=123)]
		public bool ProductComparisonActive {
			get {
				return this._ProductComparisonActive;
			}

			set {
				if ((this._ProductComparisonActive != value)) {
					this.SendPropertyChanging();
					this._ProductComparisonActive = value;
					this.SendPropertyChanged("ProductComparisonActive");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL with no bounds checked; 0 on a new instance.
		/// </summary>
		[Column(Storage="_ProductComparisonMaxProducts", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=124)]
		public int ProductComparisonMaxProducts {
			get {
				return this._ProductComparisonMaxProducts;
			}

			set {
				if ((this._ProductComparisonMaxProducts != value)) {
					this.SendPropertyChanging();
					this._ProductComparisonMaxProducts = value;
					this.SendPropertyChanged("ProductComparisonMaxProducts");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_ProductComparisonSkuShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=125)]
		public bool ProductComparisonSkuShow {
			get {
				return this._ProductComparisonSkuShow;
			}

			set {
				if ((this._ProductComparisonSkuShow != value)) {
					this.SendPropertyChanging();
					this._ProductComparisonSkuShow = value;
					this.SendPropertyChanged("ProductComparisonSkuShow");
				}
			}
		}

		/// <summary>
		/// Stored separately from the many ProductDetail display flags that follow; turning it off
		/// changes none of them.
		/// </summary>
		[Column(Storage="_ProductDetailActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=126)]
		public bool ProductDetailActive {
			get {
				return this._ProductDetailActive;
			}

			set {
				if ((this._ProductDetailActive != value)) {
					this.SendPropertyChanging();
					this._ProductDetailActive = value;
					this.SendPropertyChanged("ProductDetailActive");
				}
			}
		}

		/// <summary>
		/// Independent product detail flag; false until set.
		/// </summary>
		[Column(Storage="_ProductDetailAddToCartInPlace", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=127)]
		public bool ProductDetailAddToCartInPlace {
			get {
				return this._ProductDetailAddToCartInPlace;
			}

			set {
				if ((this._ProductDetailAddToCartInPlace != value)) {
					this.SendPropertyChanging();
					this._ProductDetailAddToCartInPlace = value;
					this.SendPropertyChanged("ProductDetailAddToCartInPlace");
				}
			}
		}

		/// <summary>
		/// Independent product detail flag; false until set.
		/// </summary>
		[Column(Storage="_ProductDetailAddToCartShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=128)]
		public bool ProductDetailAddToCartShow {
			get {
				return this._ProductDetailAddToCartShow;
			}

			set {
				if ((this._ProductDetailAddToCartShow != value)) {
					this.SendPropertyChanging();
					this._ProductDetailAddToCartShow = value;
					this.SendPropertyChanged("ProductDetailAddToCartShow");
				}
			}
		}

		/// <summary>
		/// Independent product detail flag; false until set.
		/// </summary>
		[Column(Storage="_ProductDetailAddToWishListShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=129)]
		public bool ProductDetailAddToWishListShow {
			get {
				return this._ProductDetailAddToWishListShow;
			}

			set {
				if ((this._ProductDetailAddToWishListShow != value)) {
					this.SendPropertyChanging();
					this._ProductDetailAddToWishListShow = value;
					this.SendPropertyChanged("ProductDetailAddToWishListShow");
				}
			}
		}

		/// <summary>
		/// Independent product detail flag; false until set.
		/// </summary>
		[Column(Storage="_ProductDetailBuyNowShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=130)]
		public bool ProductDetailBuyNowShow {
			get {
				return this._ProductDetailBuyNowShow;
			}

			set {
				if ((this._ProductDetailBuyNowShow != value)) {
					this.SendPropertyChanging();
					this._ProductDetailBuyNowShow = value;
					this.SendPropertyChanged("ProductDetailBuyNowShow");
				}
			}
		}

		/// <summary>
		/// Nullable text; stored separately from CartContinueShoppingNavigateUrl and not copied
		/// from it.
		/// </summary>
		[Column(Storage="_ProductDetailContinueShoppingNavigateUrl", DbType="NVarChar(256)")]
		[DataMember(Order=131)]
		public string ProductDetailContinueShoppingNavigateUrl {
			get {
				return this._ProductDetailContinueShoppingNavigateUrl;
			}

			set {
				if ((this._ProductDetailContinueShoppingNavigateUrl != value)) {
					this.SendPropertyChanging();
					this._ProductDetailContinueShoppingNavigateUrl = value;
					this.SendPropertyChanged("ProductDetailContinueShoppingNavigateUrl");
				}
			}
		}

		/// <summary>
		/// Independent flag; the URL above keeps its value while this is false.
		/// </summary>
		[Column(Storage="_ProductDetailContinueShoppingShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=132)]
		public bool ProductDetailContinueShoppingShow {
			get {
				return this._ProductDetailContinueShoppingShow;
			}

			set {
				if ((this._ProductDetailContinueShoppingShow != value)) {
					this.SendPropertyChanging();
					this._ProductDetailContinueShoppingShow = value;
					this.SendPropertyChanged("ProductDetailContinueShoppingShow");
				}
			}
		}

		/// <summary>
		/// Independent product detail flag; false until set.
		/// </summary>
		[Column(Storage="_ProductDetailInventoryShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=133)]
		public bool ProductDetailInventoryShow {
			get {
				return this._ProductDetailInventoryShow;
			}

			set {
				if ((this._ProductDetailInventoryShow != value)) {
					this.SendPropertyChanging();
					this._ProductDetailInventoryShow = value;
					this.SendPropertyChanged("ProductDetailInventoryShow");
				}
			}
		}

		/// <summary>
		/// Independent product detail flag; false until set.
		/// </summary>
		[Column(Storage="_ProductDetailMSRPShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=134)]
		public bool ProductDetailMSRPShow {
			get {
				return this._ProductDetailMSRPShow;
			}

			set {
				if ((this._ProductDetailMSRPShow != value)) {
					this.SendPropertyChanging();
					this._ProductDetailMSRPShow = value;
					this.SendPropertyChanged("ProductDetailMSRPShow");
				}
			}
		}

		/// <summary>
		/// Independent product detail flag; false until set.
		/// </summary>
		[Column(Storage="_ProductDetailPriceShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=135)]
		public bool ProductDetailPriceShow {
			get {
				return this._ProductDetailPriceShow;
			}

			set {
				if ((this._ProductDetailPriceShow != value)) {
					this.SendPropertyChanging();
					this._ProductDetailPriceShow = value;
					this.SendPropertyChanged("ProductDetailPriceShow");
				}
			}
		}

		/// <summary>
		/// Independent product detail flag; false until set.
		/// </summary>
		[Column(Storage="_ProductDetailQuantityShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=136)]
		public bool ProductDetailQuantityShow {
			get {
				return this._ProductDetailQuantityShow;
			}

			set {
				if ((this._ProductDetailQuantityShow != value)) {
					this.SendPropertyChanging();
					this._ProductDetailQuantityShow = value;
					this.SendPropertyChanged("ProductDetailQuantityShow");
				}
			}
		}

		/// <summary>
		/// Independent product detail flag; false until set.
		/// </summary>
		[Column(Storage="_ProductDetailRewardPointsShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=137)]
		public bool ProductDetailRewardPointsShow {
			get {
				return this._ProductDetailRewardPointsShow;
			}

			set {
				if ((this._ProductDetailRewardPointsShow != value)) {
					this.SendPropertyChanging();
					this._ProductDetailRewardPointsShow = value;
					this.SendPropertyChanged("ProductDetailRewardPointsShow");
				}
			}
		}

		/// <summary>
		/// Independent product detail flag; false until set.
		/// </summary>
		[Column(Storage="_ProductDetailSKUShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=138)]
		public bool ProductDetailSKUShow {
			get {
				return this._ProductDetailSKUShow;
			}

			set {
				if ((this._ProductDetailSKUShow != value)) {
					this.SendPropertyChanging();
					this._ProductDetailSKUShow = value;
					this.SendPropertyChanged("ProductDetailSKUShow");
				}
			}
		}

		/// <summary>
		/// Independent product detail flag; false until set.
		/// </summary>
		[Column(Storage="_ProductDetailSavingsShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=139)]
		public bool ProductDetailSavingsShow {
			get {
				return this._ProductDetailSavingsShow;
			}

			set {
				if ((this._ProductDetailSavingsShow != value)) {
					this.SendPropertyChanging();
					this._ProductDetailSavingsShow = value;
					this.SendPropertyChanged("ProductDetailSavingsShow");
				}
			}
		}

		/// <summary>
		/// Independent product detail flag; false until set.
		/// </summary>
		[Column(Storage="_ProductDetailSocialShareShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=140)]
		public bool ProductDetailSocialShareShow {
			get {
				return this._ProductDetailSocialShareShow;
			}

			set {
				if ((this._ProductDetailSocialShareShow != value)) {
					this.SendPropertyChanging();
					this._ProductDetailSocialShareShow = value;
					this.SendPropertyChanged("ProductDetailSocialShareShow");
				}
			}
		}

		/// <summary>
		/// Independent product detail flag; false until set.
		/// </summary>
		[Column(Storage="_ProductDetailUpdateShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=141)]
		public bool ProductDetailUpdateShow {
			get {
				return this._ProductDetailUpdateShow;
			}

			set {
				if ((this._ProductDetailUpdateShow != value)) {
					this.SendPropertyChanging();
					this._ProductDetailUpdateShow = value;
					this.SendPropertyChanged("ProductDetailUpdateShow");
				}
			}
		}

		/// <summary>
		/// Last of the product detail flags; each has its own column and setter.
		/// </summary>
		[Column(Storage="_ProductDetailViewCartShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=142)]
		public bool ProductDetailViewCartShow {
			get {
				return this._ProductDetailViewCartShow;
			}

			set {
				if ((this._ProductDetailViewCartShow != value)) {
					this.SendPropertyChanging();
					this._ProductDetailViewCartShow = value;
					this.SendPropertyChanged("ProductDetailViewCartShow");
				}
			}
		}

		/// <summary>
		/// Separate from the per-filter display order and filterable columns below; those keep
		/// their values while this is false.
		/// </summary>
		[Column(Storage="_ProductFilterActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=143)]
		public bool ProductFilterActive {
			get {
				return this._ProductFilterActive;
			}

			set {
				if ((this._ProductFilterActive != value)) {
					this.SendPropertyChanging();
					this._ProductFilterActive = value;
					this.SendPropertyChanged("ProductFilterActive");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL position value; the class does not check that the three filter order
		/// columns differ, so equal numbers are stored as given.
		/// </summary>
		[Column(Storage="_ProductFilterDistributorDisplayOrder", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=144)]
		public int ProductFilterDistributorDisplayOrder {
			get {
				return this._ProductFilterDistributorDisplayOrder;
			}

			set {
				if ((this._ProductFilterDistributorDisplayOrder != value)) {
					this.SendPropertyChanging();
					this._ProductFilterDistributorDisplayOrder = value;
					this.SendPropertyChanged("ProductFilterDistributorDisplayOrder");
				}
			}
		}

		/// <summary>
		/// Independent of the display order above; either may be set without the other.
		/// </summary>
		[Column(Storage="_ProductFilterDistributorFilterable", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=145)]
		public bool ProductFilterDistributorFilterable {
			get {
				return this._ProductFilterDistributorFilterable;
			}

			set {
				if ((this._ProductFilterDistributorFilterable != value)) {
					this.SendPropertyChanging();
					this._ProductFilterDistributorFilterable = value;
					this.SendPropertyChanged("ProductFilterDistributorFilterable");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL position value; no uniqueness or range check.
		/// </summary>
		[Column(Storage="_ProductFilterManufacturerDisplayOrder", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=146)]
		public int ProductFilterManufacturerDisplayOrder {
			get {
				return this._ProductFilterManufacturerDisplayOrder;
			}

			set {
				if ((this._ProductFilterManufacturerDisplayOrder != value)) {
					this.SendPropertyChanging();
					this._ProductFilterManufacturerDisplayOrder = value;
					this.SendPropertyChanged("ProductFilterManufacturerDisplayOrder");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_ProductFilterManufacturerFilterable", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=147)]
		public bool ProductFilterManufacturerFilterable {
			get {
				return this._ProductFilterManufacturerFilterable;
			}

			set {
				if ((this._ProductFilterManufacturerFilterable != value)) {
					this.SendPropertyChanging();
					this._ProductFilterManufacturerFilterable = value;
					this.SendPropertyChanged("ProductFilterManufacturerFilterable");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL position value; no uniqueness or range check.
		/// </summary>
		[Column(Storage="_ProductFilterPriceDisplayOrder", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=148)]
		public int ProductFilterPriceDisplayOrder {
			get {
				return this._ProductFilterPriceDisplayOrder;
			}

			set {
				if ((this._ProductFilterPriceDisplayOrder != value)) {
					this.SendPropertyChanging();
					this._ProductFilterPriceDisplayOrder = value;
					this.SendPropertyChanged("ProductFilterPriceDisplayOrder");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_ProductFilterPriceFilterable", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=149)]
		public bool ProductFilterPriceFilterable {
			get {
				return this._ProductFilterPriceFilterable;
			}

			set {
				if ((this._ProductFilterPriceFilterable != value)) {
					this.SendPropertyChanging();
					this._ProductFilterPriceFilterable = value;
					this.SendPropertyChanged("ProductFilterPriceFilterable");
				}
			}
		}

		/// <summary>
		/// Held as text, not as a number; this class does not parse it.
		/// </summary>
		[Column(Storage="_ProductFilterPriceStepSize", DbType="NVarChar(256)")]
		[DataMember(Order=150)]
		public string ProductFilterPriceStepSize {
			get {
				return this._ProductFilterPriceStepSize;
			}

			set {
				if ((this._ProductFilterPriceStepSize != value)) {
					this.SendPropertyChanging();
					this._ProductFilterPriceStepSize = value;
					this.SendPropertyChanged("ProductFilterPriceStepSize");
				}
			}
		}

		/// <summary>
		/// Stored separately from the ProductList display and ordering columns that follow.
		/// </summary>
		[Column(Storage="_ProductListActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=151)]
		public bool ProductListActive {
			get {
				return this._ProductListActive;
			}

			set {
				if ((this._ProductListActive != value)) {
					this.SendPropertyChanging();
					this._ProductListActive = value;
					this.SendPropertyChanged("ProductListActive");
				}
			}
		}

		/// <summary>
		/// Independent product list flag; false until set.
		/// </summary>
		[Column(Storage="_ProductListAddToCartInPlace", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=152)]
		public bool ProductListAddToCartInPlace {
			get {
				return this._ProductListAddToCartInPlace;
			}

			set {
				if ((this._ProductListAddToCartInPlace != value)) {
					this.SendPropertyChanging();
					this._ProductListAddToCartInPlace = value;
					this.SendPropertyChanged("ProductListAddToCartInPlace");
				}
			}
		}

		/// <summary>
		/// Independent product list flag; false until set.
		/// </summary>
		[Column(Storage="_ProductListAddToCartShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=153)]
		public bool ProductListAddToCartShow {
			get {
				return this._ProductListAddToCartShow;
			}

			set {
				if ((this._ProductListAddToCartShow != value)) {
					this.SendPropertyChanging();
					this._ProductListAddToCartShow = value;
					this.SendPropertyChanged("ProductListAddToCartShow");
				}
			}
		}

		/// <summary>
		/// Independent product list flag; false until set.
		/// </summary>
		[Column(Storage="_ProductListBuyNowShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=154)]
		public bool ProductListBuyNowShow {
			get {
				return this._ProductListBuyNowShow;
			}

			set {
				if ((this._ProductListBuyNowShow != value)) {
					this.SendPropertyChanging();
					this._ProductListBuyNowShow = value;
					this.SendPropertyChanged("ProductListBuyNowShow");
				}
			}
		}

		/// <summary>
		/// Independent product list flag; false until set.
		/// </summary>
		[Column(Storage="_ProductListMSRPShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=155)]
		public bool ProductListMSRPShow {
			get {
				return this._ProductListMSRPShow;
			}

			set {
				if ((this._ProductListMSRPShow != value)) {
					this.SendPropertyChanging();
					this._ProductListMSRPShow = value;
					this.SendPropertyChanged("ProductListMSRPShow");
				}
			}
		}

		/// <summary>
		/// First of seven nullable text columns that share the ProductListPageViewDisplayOrder
		/// prefix; each is stored and changed on its own and none is checked here.
		/// </summary>
		[Column(Storage="_ProductListPageViewDisplayOrderDINameASC", DbType="NVarChar(256)")]
		[DataMember(Order=156)]
		public string ProductListPageViewDisplayOrderDINameASC {
			get {
				return this._ProductListPageViewDisplayOrderDINameASC;
			}

			set {
				if ((this._ProductListPageViewDisplayOrderDINameASC != value)) {
					this.SendPropertyChanging();
					this._ProductListPageViewDisplayOrderDINameASC = value;
					this.SendPropertyChanged("ProductListPageViewDisplayOrderDINameASC");
				}
			}
		}

		/// <summary>
		/// Nullable text, stored unchecked.
		/// </summary>
		[Column(Storage="_ProductListPageViewDisplayOrderDINameDESC", DbType="NVarChar(256)")]
		[DataMember(Order=157)]
		public string ProductListPageViewDisplayOrderDINameDESC {
			get {
				return this._ProductListPageViewDisplayOrderDINameDESC;
			}

			set {
				if ((this._ProductListPageViewDisplayOrderDINameDESC != value)) {
					this.SendPropertyChanging();
					this._ProductListPageViewDisplayOrderDINameDESC = value;
					this.SendPropertyChanged("ProductListPageViewDisplayOrderDINameDESC");
				}
			}
		}

		/// <summary>
		/// Nullable text, stored unchecked.
		/// </summary>
		[Column(Storage="_ProductListPageViewDisplayOrderDateASC", DbType="NVarChar(256)")]
		[DataMember(Order=158)]
		public string ProductListPageViewDisplayOrderDateASC {
			get {
				return this._ProductListPageViewDisplayOrderDateASC;
			}

			set {
				if ((this._ProductListPageViewDisplayOrderDateASC != value)) {
					this.SendPropertyChanging();
					this._ProductListPageViewDisplayOrderDateASC = value;
					this.SendPropertyChanged("ProductListPageViewDisplayOrderDateASC");
				}
			}
		}

		/// <summary>
		/// Nullable text, stored unchecked.
		/// </summary>
		[Column(Storage="_ProductListPageViewDisplayOrderDateDESC", DbType="NVarChar(256)")]
		[DataMember(Order=159)]
		public string ProductListPageViewDisplayOrderDateDESC {
			get {
				return this._ProductListPageViewDisplayOrderDateDESC;
			}

			set {
				if ((this._ProductListPageViewDisplayOrderDateDESC != value)) {
					this.SendPropertyChanging();
					this._ProductListPageViewDisplayOrderDateDESC = value;
					this.SendPropertyChanged("ProductListPageViewDisplayOrderDateDESC");
				}
			}
		}

		/// <summary>
		/// Nullable text, stored unchecked.
		/// </summary>
		[Column(Storage="_ProductListPageViewDisplayOrderDisplayOrderASC", DbType="NVarChar(256)")]
		[DataMember(Order=160)]
		public string ProductListPageViewDisplayOrderDisplayOrderASC {
			get {
				return this._ProductListPageViewDisplayOrderDisplayOrderASC;
			}

			set {
				if ((this._ProductListPageViewDisplayOrderDisplayOrderASC != value)) {
					this.SendPropertyChanging();
					this._ProductListPageViewDisplayOrderDisplayOrderASC = value;
					this.SendPropertyChanged("ProductListPageViewDisplayOrderDisplayOrderASC");
				}
			}
		}

		/// <summary>
		/// Nullable text, stored unchecked.
		/// </summary>
		[Column(Storage="_ProductListPageViewDisplayOrderPriceASC", DbType="NVarChar(256)")]
		[DataMember(Order=161)]
		public string ProductListPageViewDisplayOrderPriceASC {
			get {
				return this._ProductListPageViewDisplayOrderPriceASC;
			}

			set {
				if ((this._ProductListPageViewDisplayOrderPriceASC != value)) {
					this.SendPropertyChanging();
					this._ProductListPageViewDisplayOrderPriceASC = value;
					this.SendPropertyChanged("ProductListPageViewDisplayOrderPriceASC");
				}
			}
		}

		/// <summary>
		/// Nullable text, stored unchecked.
		/// </summary>
		[Column(Storage="_ProductListPageViewDisplayOrderPriceDESC", DbType="NVarChar(256)")]
		[DataMember(Order=162)]
		public string ProductListPageViewDisplayOrderPriceDESC {
			get {
				return this._ProductListPageViewDisplayOrderPriceDESC;
			}

			set {
				if ((this._ProductListPageViewDisplayOrderPriceDESC != value)) {
					this.SendPropertyChanging();
					this._ProductListPageViewDisplayOrderPriceDESC = value;
					this.SendPropertyChanged("ProductListPageViewDisplayOrderPriceDESC");
				}
			}
		}

		/// <summary>
		/// Nullable text; the class does not check that it matches either of the two view mode
		/// columns below.
		/// </summary>
		[Column(Storage="_ProductListPageViewModeDefault", DbType="NVarChar(256)")]
		[DataMember(Order=163)]
		public string ProductListPageViewModeDefault {
			get {
				return this._ProductListPageViewModeDefault;
			}

			set {
				if ((this._ProductListPageViewModeDefault != value)) {
					this.SendPropertyChanging();
					this._ProductListPageViewModeDefault = value;
					this.SendPropertyChanged("ProductListPageViewModeDefault");
				}
			}
		}

		/// <summary>
		/// Nullable text, stored unchecked.
		/// </summary>
		[Column(Storage="_ProductListPageViewModeHorizontal", DbType="NVarChar(256)")]
		[DataMember(Order=164)]
		public string ProductListPageViewModeHorizontal {
			get {
				return this._ProductListPageViewModeHorizontal;
			}

			set {
				if ((this._ProductListPageViewModeHorizontal != value)) {
					this.SendPropertyChanging();
					this._ProductListPageViewModeHorizontal = value;
					this.SendPropertyChanged("ProductListPageViewModeHorizontal");
				}
			}
		}

		/// <summary>
		/// Nullable text, stored unchecked.
		/// </summary>
		[Column(Storage="_ProductListPageViewModeVertical", DbType="NVarChar(256)")]
		[DataMember(Order=165)]
		public string ProductListPageViewModeVertical {
			get {
				return this._ProductListPageViewModeVertical;
			}

			set {
				if ((this._ProductListPageViewModeVertical != value)) {
					this.SendPropertyChanging();
					this._ProductListPageViewModeVertical = value;
					this.SendPropertyChanged("ProductListPageViewModeVertical");
				}
			}
		}

		/// <summary>
		/// Independent product list flag; false until set.
		/// </summary>
		[Column(Storage="_ProductListPriceShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=166)]
		public bool ProductListPriceShow {
			get {
				return this._ProductListPriceShow;
			}

			set {
				if ((this._ProductListPriceShow != value)) {
					this.SendPropertyChanging();
					this._ProductListPriceShow = value;
					this.SendPropertyChanged("ProductListPriceShow");
				}
			}
		}

		/// <summary>
		/// Independent product list flag; false until set.
		/// </summary>
		[Column(Storage="_ProductListQuantityShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=167)]
		public bool ProductListQuantityShow {
			get {
				return this._ProductListQuantityShow;
			}

			set {
				if ((this._ProductListQuantityShow != value)) {
					this.SendPropertyChanging();
					this._ProductListQuantityShow = value;
					this.SendPropertyChanged("ProductListQuantityShow");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL limit with no bounds checked; 0 on a new instance.
		/// </summary>
		[Column(Storage="_ProductListResultsMax", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=168)]
		public int ProductListResultsMax {
			get {
				return this._ProductListResultsMax;
			}

			set {
				if ((this._ProductListResultsMax != value)) {
					this.SendPropertyChanging();
					this._ProductListResultsMax = value;
					this.SendPropertyChanged("ProductListResultsMax");
				}
			}
		}

		/// <summary>
		/// Independent product list flag; false until set.
		/// </summary>
		[Column(Storage="_ProductListSavingsShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=169)]
		public bool ProductListSavingsShow {
			get {
				return this._ProductListSavingsShow;
			}

			set {
				if ((this._ProductListSavingsShow != value)) {
					this.SendPropertyChanging();
					this._ProductListSavingsShow = value;
					this.SendPropertyChanged("ProductListSavingsShow");
				}
			}
		}

		/// <summary>
		/// Independent product list flag; false until set.
		/// </summary>
		[Column(Storage="_ProductListSeeDetailsShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=170)]
		public bool ProductListSeeDetailsShow {
			get {
				return this._ProductListSeeDetailsShow;
			}

			set {
				if ((this._ProductListSeeDetailsShow != value)) {
					this.SendPropertyChanging();
					this._ProductListSeeDetailsShow = value;
					this.SendPropertyChanged("ProductListSeeDetailsShow");
				}
			}
		}

		/// <summary>
		/// Independent product list flag; false until set.
		/// </summary>
		[Column(Storage="_ProductListSortNaturalActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=171)]
		public bool ProductListSortNaturalActive {
			get {
				return this._ProductListSortNaturalActive;
			}

			set {
				if ((this._ProductListSortNaturalActive != value)) {
					this.SendPropertyChanging();
					this._ProductListSortNaturalActive = value;
					this.SendPropertyChanged("ProductListSortNaturalActive");
				}
			}
		}

		/// <summary>
		/// Independent product list flag; false until set.
		/// </summary>
		[Column(Storage="_ProductListSubCategoryShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=172)]
		public bool ProductListSubCategoryShow {
			get {
				return this._ProductListSubCategoryShow;
			}

			set {
				if ((this._ProductListSubCategoryShow != value)) {
					this.SendPropertyChanging();
					this._ProductListSubCategoryShow = value;
					this.SendPropertyChanged("ProductListSubCategoryShow");
				}
			}
		}

		/// <summary>
		/// Last of the product list flags; each has its own column and setter.
		/// </summary>
		[Column(Storage="_ProductListSummaryShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=173)]
		public bool ProductListSummaryShow {
			get {
				return this._ProductListSummaryShow;
			}

			set {
				if ((this._ProductListSummaryShow != value)) {
					this.SendPropertyChanging();
					this._ProductListSummaryShow = value;
					this.SendPropertyChanged("ProductListSummaryShow");
				}
			}
		}

		/// <summary>
		/// Separate from the review settings that follow; they keep their values while this is
		/// false.
		/// </summary>
		[Column(Storage="_ProductReviewsActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=174)]
		public bool ProductReviewsActive {
			get {
				return this._ProductReviewsActive;
			}

			set {
				if ((this._ProductReviewsActive != value)) {
					this.SendPropertyChanging();
					this._ProductReviewsActive = value;
					this.SendPropertyChanged("ProductReviewsActive");
				}
			}
		}

		/// <summary>
		/// Independent review flag; false until set.
		/// </summary>
		[Column(Storage="_ProductReviewsAnonymousAccountActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=175)]
		public bool ProductReviewsAnonymousAccountActive {
			get {
				return this._ProductReviewsAnonymousAccountActive;
			}

			set {
				if ((this._ProductReviewsAnonymousAccountActive != value)) {
					this.SendPropertyChanging();
					this._ProductReviewsAnonymousAccountActive = value;
					this.SendPropertyChanged("ProductReviewsAnonymousAccountActive");
				}
			}
		}

		/// <summary>
		/// Independent review flag; false until set.
		/// </summary>
		[Column(Storage="_ProductReviewsModerationActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=176)]
		public bool ProductReviewsModerationActive {
			get {
				return this._ProductReviewsModerationActive;
			}

			set {
				if ((this._ProductReviewsModerationActive != value)) {
					this.SendPropertyChanging();
					this._ProductReviewsModerationActive = value;
					this.SendPropertyChanged("ProductReviewsModerationActive");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL limit with no bounds checked; 0 on a new instance.
		/// </summary>
		[Column(Storage="_ProductReviewsUserMaxReview", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=177)]
		public int ProductReviewsUserMaxReview {
			get {
				return this._ProductReviewsUserMaxReview;
			}

			set {
				if ((this._ProductReviewsUserMaxReview != value)) {
					this.SendPropertyChanging();
					this._ProductReviewsUserMaxReview = value;
					this.SendPropertyChanged("ProductReviewsUserMaxReview");
				}
			}
		}

		/// <summary>
		/// Separate from the search operator and limit below.
		/// </summary>
		[Column(Storage="_ProductSearchActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=178)]
		public bool ProductSearchActive {
			get {
				return this._ProductSearchActive;
			}

			set {
				if ((this._ProductSearchActive != value)) {
					this.SendPropertyChanging();
					this._ProductSearchActive = value;
					this.SendPropertyChanged("ProductSearchActive");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL; the class names none of its values, so any number is stored and returned
		/// unchanged.
		/// </summary>
		[Column(Storage="_ProductSearchPhraseOperator", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=179)]
		public int ProductSearchPhraseOperator {
			get {
				return this._ProductSearchPhraseOperator;
			}

			set {
				if ((this._ProductSearchPhraseOperator != value)) {
					this.SendPropertyChanging();
					this._ProductSearchPhraseOperator = value;
					this.SendPropertyChanged("ProductSearchPhraseOperator");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL limit with no bounds checked; 0 on a new instance.
		/// </summary>
		[Column(Storage="_ProductSearchResultsMax", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=180)]
		public int ProductSearchResultsMax {
			get {
				return this._ProductSearchResultsMax;
			}

			set {
				if ((this._ProductSearchResultsMax != value)) {
					this.SendPropertyChanging();
					this._ProductSearchResultsMax = value;
					this.SendPropertyChanged("ProductSearchResultsMax");
				}
			}
		}

		/// <summary>
		/// Stored separately from the many ProductShowcase settings that follow; they keep their
		/// values while this is false.
		/// </summary>
		[Column(Storage="_ProductShowcaseActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=181)]
		public bool ProductShowcaseActive {
			get {
				return this._ProductShowcaseActive;
			}

			set {
				if ((this._ProductShowcaseActive != value)) {
					this.SendPropertyChanging();
					this._ProductShowcaseActive = value;
					this.SendPropertyChanged("ProductShowcaseActive");
				}
			}
		}

		/// <summary>
		/// Independent showcase flag; false until set.
		/// </summary>
		[Column(Storage="_ProductShowcaseAddToCartInPlace", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=182)]
		public bool ProductShowcaseAddToCartInPlace {
			get {
				return this._ProductShowcaseAddToCartInPlace;
			}

			set {
				if ((this._ProductShowcaseAddToCartInPlace != value)) {
					this.SendPropertyChanging();
					this._ProductShowcaseAddToCartInPlace = value;
					this.SendPropertyChanged("ProductShowcaseAddToCartInPlace");
				}
			}
		}

		/// <summary>
		/// Independent showcase flag; false until set.
		/// </summary>
		[Column(Storage="_ProductShowcaseAddToCartShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=183)]
		public bool ProductShowcaseAddToCartShow {
			get {
				return this._ProductShowcaseAddToCartShow;
			}

			set {
				if ((this._ProductShowcaseAddToCartShow != value)) {
					this.SendPropertyChanging();
					this._ProductShowcaseAddToCartShow = value;
					this.SendPropertyChanged("ProductShowcaseAddToCartShow");
				}
			}
		}

		/// <summary>
		/// Independent showcase flag; false until set.
		/// </summary>
		[Column(Storage="_ProductShowcaseBuyNowShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=184)]
		public bool ProductShowcaseBuyNowShow {
			get {
				return this._ProductShowcaseBuyNowShow;
			}

			set {
				if ((this._ProductShowcaseBuyNowShow != value)) {
					this.SendPropertyChanging();
					this._ProductShowcaseBuyNowShow = value;
					this.SendPropertyChanged("ProductShowcaseBuyNowShow");
				}
			}
		}

		/// <summary>
		/// NVarChar(MAX) text holding a list in a single string; the class does not split, trim or
		/// check the entries.
		/// </summary>
		[Column(Storage="_ProductShowcaseCustomCategoryIDList", DbType="NVarChar(MAX)")]
		[DataMember(Order=185)]
		public string ProductShowcaseCustomCategoryIDList {
			get {
				return this._ProductShowcaseCustomCategoryIDList;
			}

			set {
				if ((this._ProductShowcaseCustomCategoryIDList != value)) {
					this.SendPropertyChanging();
					this._ProductShowcaseCustomCategoryIDList = value;
					this.SendPropertyChanged("ProductShowcaseCustomCategoryIDList");
				}
			}
		}

		/// <summary>
		/// Same as the category list above: one string, not parsed or checked here.
		/// </summary>
		[Column(Storage="_ProductShowcaseCustomProductIDList", DbType="NVarChar(MAX)")]
		[DataMember(Order=186)]
		public string ProductShowcaseCustomProductIDList {
			get {
				return this._ProductShowcaseCustomProductIDList;
			}

			set {
				if ((this._ProductShowcaseCustomProductIDList != value)) {
					this.SendPropertyChanging();
					this._ProductShowcaseCustomProductIDList = value;
					this.SendPropertyChanged("ProductShowcaseCustomProductIDList");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL with no named values here; any number is stored as given.
		/// </summary>
		[Column(Storage="_ProductShowcaseDisplayEffect", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=187)]
		public int ProductShowcaseDisplayEffect {
			get {
				return this._ProductShowcaseDisplayEffect;
			}

			set {
				if ((this._ProductShowcaseDisplayEffect != value)) {
					this.SendPropertyChanging();
					this._ProductShowcaseDisplayEffect = value;
					this.SendPropertyChanged("ProductShowcaseDisplayEffect");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL; no unit or range is enforced by this class.
		/// </summary>
		[Column(Storage="_ProductShowcaseFrameDuration", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=188)]
		public int ProductShowcaseFrameDuration {
			get {
				return this._ProductShowcaseFrameDuration;
			}

			set {
				if ((this._ProductShowcaseFrameDuration != value)) {
					this.SendPropertyChanging();
					this._ProductShowcaseFrameDuration = value;
					this.SendPropertyChanged("ProductShowcaseFrameDuration");
				}
			}
		}

		/// <summary>
		/// Held as text, like ProductShowcaseWidth, not as a number.
		/// </summary>
		[Column(Storage="_ProductShowcaseHeight", DbType="NVarChar(256)")]
		[DataMember(Order=189)]
		public string ProductShowcaseHeight {
			get {
				return this._ProductShowcaseHeight;
			}

			set {
				if ((this._ProductShowcaseHeight != value)) {
					this.SendPropertyChanging();
					this._ProductShowcaseHeight = value;
					this.SendPropertyChanged("ProductShowcaseHeight");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL limit; the class does not compare it with ProductShowcaseVisibleMaxItems,
		/// so either may be larger.
		/// </summary>
		[Column(Storage="_ProductShowcaseMaxItems", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=190)]
		public int ProductShowcaseMaxItems {
			get {
				return this._ProductShowcaseMaxItems;
			}

			set {
				if ((this._ProductShowcaseMaxItems != value)) {
					this.SendPropertyChanging();
					this._ProductShowcaseMaxItems = value;
					this.SendPropertyChanged("ProductShowcaseMaxItems");
				}
			}
		}

		/// <summary>
		/// Independent showcase flag; false until set.
		/// </summary>
		[Column(Storage="_ProductShowcasePriceShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=191)]
		public bool ProductShowcasePriceShow {
			get {
				return this._ProductShowcasePriceShow;
			}

			set {
				if ((this._ProductShowcasePriceShow != value)) {
					this.SendPropertyChanging();
					this._ProductShowcasePriceShow = value;
					this.SendPropertyChanged("ProductShowcasePriceShow");
				}
			}
		}

		/// <summary>
		/// Independent showcase flag; false until set.
		/// </summary>
		[Column(Storage="_ProductShowcaseQuantityShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=192)]
		public bool ProductShowcaseQuantityShow {
			get {
				return this._ProductShowcaseQuantityShow;
			}

			set {
				if ((this._ProductShowcaseQuantityShow != value)) {
					this.SendPropertyChanging();
					this._ProductShowcaseQuantityShow = value;
					this.SendPropertyChanged("ProductShowcaseQuantityShow");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL with no named values here; 0 on a new instance.
		/// </summary>
		[Column(Storage="_ProductShowcaseScrollDirection", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=193)]
		public int ProductShowcaseScrollDirection {
			get {
				return this._ProductShowcaseScrollDirection;
			}

			set {
				if ((this._ProductShowcaseScrollDirection != value)) {
					this.SendPropertyChanging();
					this._ProductShowcaseScrollDirection = value;
					this.SendPropertyChanged("ProductShowcaseScrollDirection");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL; no unit or range is enforced by this class.
		/// </summary>
		[Column(Storage="_ProductShowcaseScrollDuration", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=194)]
		public int ProductShowcaseScrollDuration {
			get {
				return this._ProductShowcaseScrollDuration;
			}

			set {
				if ((this._ProductShowcaseScrollDuration != value)) {
					this.SendPropertyChanging();
					this._ProductShowcaseScrollDuration = value;
					this.SendPropertyChanged("ProductShowcaseScrollDuration");
				}
			}
		}

		/// <summary>
		/// Independent showcase flag; false until set.
		/// </summary>
		[Column(Storage="_ProductShowcaseSeeDetailsShow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=195)]
		public bool ProductShowcaseSeeDetailsShow {
			get {
				return this._ProductShowcaseSeeDetailsShow;
			}

			set {
				if ((this._ProductShowcaseSeeDetailsShow != value)) {
					this.SendPropertyChanging();
					this._ProductShowcaseSeeDetailsShow = value;
					this.SendPropertyChanged("ProductShowcaseSeeDetailsShow");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL with no named values here; 0 on a new instance.
		/// </summary>
		[Column(Storage="_ProductShowcaseShowcaseMode", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=196)]
		public int ProductShowcaseShowcaseMode {
			get {
				return this._ProductShowcaseShowcaseMode;
			}

			set {
				if ((this._ProductShowcaseShowcaseMode != value)) {
					this.SendPropertyChanging();
					this._ProductShowcaseShowcaseMode = value;
					this.SendPropertyChanged("ProductShowcaseShowcaseMode");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL limit with no bounds checked; not tied to ProductShowcaseMaxItems.
		/// </summary>
		[Column(Storage="_ProductShowcaseVisibleMaxItems", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=197)]
		public int ProductShowcaseVisibleMaxItems {
			get {
				return this._ProductShowcaseVisibleMaxItems;
			}

			set {
				if ((this._ProductShowcaseVisibleMaxItems != value)) {
					this.SendPropertyChanging();
					this._ProductShowcaseVisibleMaxItems = value;
					this.SendPropertyChanged("ProductShowcaseVisibleMaxItems");
				}
			}
		}

		/// <summary>
		/// Held as text, not as a number; not parsed here.
		/// </summary>
		[Column(Storage="_ProductShowcaseWidth", DbType="NVarChar(256)")]
		[DataMember(Order=198)]
		public string ProductShowcaseWidth {
			get {
				return this._ProductShowcaseWidth;
			}

			set {
				if ((this._ProductShowcaseWidth != value)) {
					this.SendPropertyChanging();
					this._ProductShowcaseWidth = value;
					this.SendPropertyChanged("ProductShowcaseWidth");
				}
			}
		}

		/// <summary>
		/// Last of the showcase flags; false until set.
		/// </summary>
		[Column(Storage="_ProductShowcaseWrapFrames", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=199)]
		public bool ProductShowcaseWrapFrames {
			get {
				return this._ProductShowcaseWrapFrames;
			}

			set {
				if ((this._ProductShowcaseWrapFrames != value)) {
					this.SendPropertyChanging();
					this._ProductShowcaseWrapFrames = value;
					this.SendPropertyChanged("ProductShowcaseWrapFrames");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_QuickOrderActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=200)]
		public bool QuickOrderActive {
			get {
				return this._QuickOrderActive;
			}

			set {
				if ((this._QuickOrderActive != value)) {
					this.SendPropertyChanging();
					this._QuickOrderActive = value;
					this.SendPropertyChanged("QuickOrderActive");
				}
			}
		}

		/// <summary>
		/// Stored separately from the recurring order settings that follow; they keep their values
		/// while this is false.
		/// </summary>
		[Column(Storage="_RecurringSalesOrderActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=201)]
		public bool RecurringSalesOrderActive {
			get {
				return this._RecurringSalesOrderActive;
			}

			set {
				if ((this._RecurringSalesOrderActive != value)) {
					this.SendPropertyChanging();
					this._RecurringSalesOrderActive = value;
					this.SendPropertyChanged("RecurringSalesOrderActive");
				}
			}
		}

		/// <summary>
		/// Independent recurring order flag; false until set.
		/// </summary>
		[Column(Storage="_RecurringSalesOrderCustomerSetStatusActiveActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=202)]
		public bool RecurringSalesOrderCustomerSetStatusActiveActive {
			get {
				return this._RecurringSalesOrderCustomerSetStatusActiveActive;
			}

			set {
				if ((this._RecurringSalesOrderCustomerSetStatusActiveActive != value)) {
					this.SendPropertyChanging();
					this._RecurringSalesOrderCustomerSetStatusActiveActive = value;
					this.SendPropertyChanged("RecurringSalesOrderCustomerSetStatusActiveActive");
				}
			}
		}

		/// <summary>
		/// Independent recurring order flag; false until set.
		/// </summary>
		[Column(Storage="_RecurringSalesOrderCustomerSetStatusCancelActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=203)]
		public bool RecurringSalesOrderCustomerSetStatusCancelActive {
			get {
				return this._RecurringSalesOrderCustomerSetStatusCancelActive;
			}

			set {
				if ((this._RecurringSalesOrderCustomerSetStatusCancelActive != value)) {
					this.SendPropertyChanging();
					this._RecurringSalesOrderCustomerSetStatusCancelActive = value;
					this.SendPropertyChanged("RecurringSalesOrderCustomerSetStatusCancelActive");
				}
			}
		}

		/// <summary>
		/// Independent recurring order flag; false until set.
		/// </summary>
		[Column(Storage="_RecurringSalesOrderCustomerSetStatusHoldActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=204)]
		public bool RecurringSalesOrderCustomerSetStatusHoldActive {
			get {
				return this._RecurringSalesOrderCustomerSetStatusHoldActive;
			}

			set {
				if ((this._RecurringSalesOrderCustomerSetStatusHoldActive != value)) {
					this.SendPropertyChanging();
					this._RecurringSalesOrderCustomerSetStatusHoldActive = value;
					this.SendPropertyChanged("RecurringSalesOrderCustomerSetStatusHoldActive");
				}
			}
		}

		/// <summary>
		/// Independent recurring order flag; false until set.
		/// </summary>
		[Column(Storage="_RecurringSalesOrderPaymentIncompleteRetryActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=205)]
		public bool RecurringSalesOrderPaymentIncompleteRetryActive {
			get {
				return this._RecurringSalesOrderPaymentIncompleteRetryActive;
			}

			set {
				if ((this._RecurringSalesOrderPaymentIncompleteRetryActive != value)) {
					this.SendPropertyChanging();
					this._RecurringSalesOrderPaymentIncompleteRetryActive = value;
					this.SendPropertyChanged("RecurringSalesOrderPaymentIncompleteRetryActive");
				}
			}
		}

		/// <summary>
		/// Stored separately from PaymentMethodsRewardsPointActive and the rewards settings below;
		/// no combination is enforced.
		/// </summary>
		[Column(Storage="_RewardsPointActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=206)]
		public bool RewardsPointActive {
			get {
				return this._RewardsPointActive;
			}

			set {
				if ((this._RewardsPointActive != value)) {
					this.SendPropertyChanging();
					this._RewardsPointActive = value;
					this.SendPropertyChanged("RewardsPointActive");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL minimum with no bounds checked; 0 on a new instance.
		/// </summary>
		[Column(Storage="_RewardsPointRedeemMinPointQuantity", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=207)]
		public int RewardsPointRedeemMinPointQuantity {
			get {
				return this._RewardsPointRedeemMinPointQuantity;
			}

			set {
				if ((this._RewardsPointRedeemMinPointQuantity != value)) {
					this.SendPropertyChanging();
					this._RewardsPointRedeemMinPointQuantity = value;
					this.SendPropertyChanged("RewardsPointRedeemMinPointQuantity");
				}
			}
		}

		/// <summary>
		/// Independent rewards flag; the delay below keeps its value while this is false.
		/// </summary>
		[Column(Storage="_RewardsPointRewardOrderActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=208)]
		public bool RewardsPointRewardOrderActive {
			get {
				return this._RewardsPointRewardOrderActive;
			}

			set {
				if ((this._RewardsPointRewardOrderActive != value)) {
					this.SendPropertyChanging();
					this._RewardsPointRewardOrderActive = value;
					this.SendPropertyChanged("RewardsPointRewardOrderActive");
				}
			}
		}

		/// <summary>
		/// Int NOT NULL; the class states no unit and checks no range.
		/// </summary>
		[Column(Storage="_RewardsPointRewardOrderDelay", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=209)]
		public int RewardsPointRewardOrderDelay {
			get {
				return this._RewardsPointRewardOrderDelay;
			}

			set {
				if ((this._RewardsPointRewardOrderDelay != value)) {
					this.SendPropertyChanging();
					this._RewardsPointRewardOrderDelay = value;
					this.SendPropertyChanged("RewardsPointRewardOrderDelay");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_RightActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=210)]
		public bool RightActive {
			get {
				return this._RightActive;
			}

			set {
				if ((this._RightActive != value)) {
					this.SendPropertyChanging();
					this._RightActive = value;
					this.SendPropertyChanged("RightActive");
				}
			}
		}

		/// <summary>
		/// Stored separately from the fraud settings below.
		/// </summary>
		[Column(Storage="_RiskActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=211)]
		public bool RiskActive {
			get {
				return this._RiskActive;
			}

			set {
				if ((this._RiskActive != value)) {
					this.SendPropertyChanging();
					this._RiskActive = value;
					this.SendPropertyChanged("RiskActive");
				}
			}
		}

		/// <summary>
		/// Independent flag; the gateway and provider text below keep their values while this is
		/// false.
		/// </summary>
		[Column(Storage="_RiskMethodsFraudActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=212)]
		public bool RiskMethodsFraudActive {
			get {
				return this._RiskMethodsFraudActive;
			}

			set {
				if ((this._RiskMethodsFraudActive != value)) {
					this.SendPropertyChanging();
					this._RiskMethodsFraudActive = value;
					this.SendPropertyChanged("RiskMethodsFraudActive");
				}
			}
		}

		/// <summary>
		/// Nullable text, stored unchecked.
		/// </summary>
		[Column(Storage="_RiskMethodsFraudRiskGateway", DbType="NVarChar(256)")]
		[DataMember(Order=213)]
		public string RiskMethodsFraudRiskGateway {
			get {
				return this._RiskMethodsFraudRiskGateway;
			}

			set {
				if ((this._RiskMethodsFraudRiskGateway != value)) {
					this.SendPropertyChanging();
					this._RiskMethodsFraudRiskGateway = value;
					this.SendPropertyChanged("RiskMethodsFraudRiskGateway");
				}
			}
		}

		/// <summary>
		/// Nullable text, stored unchecked.
		/// </summary>
		[Column(Storage="_RiskMethodsFraudRiskProvider", DbType="NVarChar(256)")]
		[DataMember(Order=214)]
		public string RiskMethodsFraudRiskProvider {
			get {
				return this._RiskMethodsFraudRiskProvider;
			}

			set {
				if ((this._RiskMethodsFraudRiskProvider != value)) {
					this.SendPropertyChanging();
					this._RiskMethodsFraudRiskProvider = value;
					this.SendPropertyChanged("RiskMethodsFraudRiskProvider");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_SalesOrderActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=215)]
		public bool SalesOrderActive {
			get {
				return this._SalesOrderActive;
			}

			set {
				if ((this._SalesOrderActive != value)) {
					this.SendPropertyChanging();
					this._SalesOrderActive = value;
					this.SendPropertyChanged("SalesOrderActive");
				}
			}
		}

		/// <summary>
		/// Independent flag; stored separately from CheckoutBusinessTaxNumberShow.
		/// </summary>
		[Column(Storage="_SalesOrderBusinessTaxNumberValidate", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=216)]
		public bool SalesOrderBusinessTaxNumberValidate {
			get {
				return this._SalesOrderBusinessTaxNumberValidate;
			}

			set {
				if ((this._SalesOrderBusinessTaxNumberValidate != value)) {
					this.SendPropertyChanging();
					this._SalesOrderBusinessTaxNumberValidate = value;
					this.SendPropertyChanged("SalesOrderBusinessTaxNumberValidate");
				}
			}
		}

		/// <summary>
		/// Independent flag; stored separately from CheckoutPurchaseOrderNumberShow.
		/// </summary>
		[Column(Storage="_SalesOrderMethodsPurchaseOrderActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=217)]
		public bool SalesOrderMethodsPurchaseOrderActive {
			get {
				return this._SalesOrderMethodsPurchaseOrderActive;
			}

			set {
				if ((this._SalesOrderMethodsPurchaseOrderActive != value)) {
					this.SendPropertyChanging();
					this._SalesOrderMethodsPurchaseOrderActive = value;
					this.SendPropertyChanged("SalesOrderMethodsPurchaseOrderActive");
				}
			}
		}

		/// <summary>
		/// Holds the stored form that DecryptedSecurityEncryptionKey passes to StringCrypt.Decrypt
		/// with Global.Tokens.SecurityKey, so anything written here must be in that form. The
		/// DataMember attribute puts this stored form into serialized output; the decrypted
		/// property carries no DataMember and is never serialized.
		/// </summary>
		[Column(Storage="_SecurityEncryptionKey", DbType="NVarChar(MAX)")]
		[DataMember(Order=218)]
		public string SecurityEncryptionKey {
			get {
				return this._SecurityEncryptionKey;
			}

			set {
				if ((this._SecurityEncryptionKey != value)) {
					this.SendPropertyChanging();
					this._SecurityEncryptionKey = value;
					this.SendPropertyChanged("SecurityEncryptionKey");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_SecurityStoreCreditCard", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=219)]
		public bool SecurityStoreCreditCard {
			get {
				return this._SecurityStoreCreditCard;
			}

			set {
				if ((this._SecurityStoreCreditCard != value)) {
					this.SendPropertyChanging();
					this._SecurityStoreCreditCard = value;
					this.SendPropertyChanged("SecurityStoreCreditCard");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_SecurityStoreCreditCardVerification", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=220)]
		public bool SecurityStoreCreditCardVerification {
			get {
				return this._SecurityStoreCreditCardVerification;
			}

			set {
				if ((this._SecurityStoreCreditCardVerification != value)) {
					this.SendPropertyChanging();
					this._SecurityStoreCreditCardVerification = value;
					this.SendPropertyChanged("SecurityStoreCreditCardVerification");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_SellerMarketplaceActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=221)]
		public bool SellerMarketplaceActive {
			get {
				return this._SellerMarketplaceActive;
			}

			set {
				if ((this._SellerMarketplaceActive != value)) {
					this.SendPropertyChanging();
					this._SellerMarketplaceActive = value;
					this.SendPropertyChanged("SellerMarketplaceActive");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_ShippingActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=222)]
		public bool ShippingActive {
			get {
				return this._ShippingActive;
			}

			set {
				if ((this._ShippingActive != value)) {
					this.SendPropertyChanging();
					this._ShippingActive = value;
					this.SendPropertyChanged("ShippingActive");
				}
			}
		}

		/// <summary>
		/// Directory text, nullable and unchecked.
		/// </summary>
		[Column(Storage="_StorefrontRootDirectory", DbType="NVarChar(256)")]
		[DataMember(Order=223)]
		public string StorefrontRootDirectory {
			get {
				return this._StorefrontRootDirectory;
			}

			set {
				if ((this._StorefrontRootDirectory != value)) {
					this.SendPropertyChanging();
					this._StorefrontRootDirectory = value;
					this.SendPropertyChanged("StorefrontRootDirectory");
				}
			}
		}

		/// <summary>
		/// Nullable text; an unset value reads null, not "".
		/// </summary>
		[Column(Storage="_SystemValidationMessageDelimitor", DbType="NVarChar(256)")]
		[DataMember(Order=224)]
		public string SystemValidationMessageDelimitor {
			get {
				return this._SystemValidationMessageDelimitor;
			}

			set {
				if ((this._SystemValidationMessageDelimitor != value)) {
					this.SendPropertyChanging();
					this._SystemValidationMessageDelimitor = value;
					this.SendPropertyChanged("SystemValidationMessageDelimitor");
				}
			}
		}

		/// <summary>
		/// Stored separately from the verification settings below.
		/// </summary>
		[Column(Storage="_UserPaymentActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=225)]
		public bool UserPaymentActive {
			get {
				return this._UserPaymentActive;
			}

			set {
				if ((this._UserPaymentActive != value)) {
					this.SendPropertyChanging();
					this._UserPaymentActive = value;
					this.SendPropertyChanged("UserPaymentActive");
				}
			}
		}

		/// <summary>
		/// Independent flag; the amount below keeps its value while this is false.
		/// </summary>
		[Column(Storage="_UserPaymentVerificationActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=226)]
		public bool UserPaymentVerificationActive {
			get {
				return this._UserPaymentVerificationActive;
			}

			set {
				if ((this._UserPaymentVerificationActive != value)) {
					this.SendPropertyChanging();
					this._UserPaymentVerificationActive = value;
					this.SendPropertyChanged("UserPaymentVerificationActive");
				}
			}
		}

		/// <summary>
		/// Decimal(19,4) NOT NULL; a new instance holds 0.
		/// </summary>
		[Column(Storage="_UserPaymentVerificationAmount", DbType="Decimal(19,4) NOT NULL", CanBeNull=false)]
		[DataMember(Order=227)]
		public decimal UserPaymentVerificationAmount {
			get {
				return this._UserPaymentVerificationAmount;
			}

			set {
				// Decimal equality ignores trailing zeros, so changing 1.0m to 1.00m counts as no
				// change and raises nothing, while 1.00m to 1.01m raises both events.
				if ((this._UserPaymentVerificationAmount != value)) {
					this.SendPropertyChanging();
					this._UserPaymentVerificationAmount = value;
					this.SendPropertyChanged("UserPaymentVerificationAmount");
				}
			}
		}

		/// <summary>
		/// Stored separately from PaymentMethodsVoucherActive and VoucherCodePrefix.
		/// </summary>
		[Column(Storage="_VoucherActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=228)]
		public bool VoucherActive {
			get {
				return this._VoucherActive;
			}

			set {
				if ((this._VoucherActive != value)) {
					this.SendPropertyChanging();
					this._VoucherActive = value;
					this.SendPropertyChanged("VoucherActive");
				}
			}
		}

		/// <summary>
		/// Nullable text; the class does not check its length or characters beyond what the column
		/// allows.
		/// </summary>
		[Column(Storage="_VoucherCodePrefix", DbType="NVarChar(256)")]
		[DataMember(Order=229)]
		public string VoucherCodePrefix {
			get {
				return this._VoucherCodePrefix;
			}

			set {
				if ((this._VoucherCodePrefix != value)) {
					this.SendPropertyChanging();
					this._VoucherCodePrefix = value;
					this.SendPropertyChanged("VoucherCodePrefix");
				}
			}
		}

		/// <summary>
		/// Independent flag; false until set.
		/// </summary>
		[Column(Storage="_WarehouseActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=230)]
		public bool WarehouseActive {
			get {
				return this._WarehouseActive;
			}

			set {
				if ((this._WarehouseActive != value)) {
					this.SendPropertyChanging();
					this._WarehouseActive = value;
					this.SendPropertyChanged("WarehouseActive");
				}
			}
		}

		/// <summary>
		/// Separate from WishListAddToCartInPlace below; either can be true alone.
		/// </summary>
		[Column(Storage="_WishListActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=231)]
		public bool WishListActive {
			get {
				return this._WishListActive;
			}

			set {
				if ((this._WishListActive != value)) {
					this.SendPropertyChanging();
					this._WishListActive = value;
					this.SendPropertyChanged("WishListActive");
				}
			}
		}

		/// <summary>
		/// Last mapped column (Order 232); a column added later would take the next DataMember
		/// order.
		/// </summary>
		[Column(Storage="_WishListAddToCartInPlace", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=232)]
		public bool WishListAddToCartInPlace {
			get {
				return this._WishListAddToCartInPlace;
			}

			set {
				if ((this._WishListAddToCartInPlace != value)) {
					this.SendPropertyChanging();
					this._WishListAddToCartInPlace = value;
					this.SendPropertyChanged("WishListAddToCartInPlace");
				}
			}
		}

		/// <summary>
		/// The key the store encrypts stored payment data with. The row holds it encrypted under
		/// the site's own secret (Global.Tokens.SecurityKey, from web.config), so a copy of the
		/// database alone does not reveal it.
		/// </summary>
		public string DecryptedSecurityEncryptionKey {
			// Not mapped or serialized, so it is neither stored nor sent; it decrypts again on
			// every read with no caching and needs the same site key the stored value was
			// encrypted under.
			get {
				return StringCrypt.Decrypt(this.SecurityEncryptionKey, Global.Tokens.SecurityKey);
			}
		}

		///<summary>
		///Occurs when a property value is changing.
		///</summary>
		public event PropertyChangingEventHandler PropertyChanging {
			// Lock-free add: reads the current delegate, builds the combined one, and swaps it in
			// only if no other thread changed the field in between.
			add {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					// Delegate.Combine with a null current list returns just the new handler, so
					// the first subscription needs no special case.
					PropertyChangingEventHandler dstEvent = (PropertyChangingEventHandler)Delegate.Combine(oldEvent, value);
					// CompareExchange returns the value that was in the field; if it differs from
					// oldEvent another thread got there first, and the loop repeats with that
					// fresher value so neither change is lost.
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangingEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
			// Same loop for removal; Delegate.Remove returns the list unchanged when the handler
			// is not in it, and null once the last handler is removed.
			remove {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					// When the handler is absent, dstEvent equals oldEvent, the swap writes the
					// same value back, and the loop ends after one pass.
					PropertyChangingEventHandler dstEvent = (PropertyChangingEventHandler)Delegate.Remove(oldEvent, value);
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangingEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
		}

		///<summary>
		///Occurs when a property value has changed.
		///</summary>
		public event PropertyChangedEventHandler PropertyChanged {
			// Same compare-and-swap add as PropertyChanging, applied to the PropertyChanged field.
			add {
				PropertyChangedEventHandler oldEvent;
				PropertyChangedEventHandler newEvent = this.PropertyChangedEvent;
				do {
					oldEvent = newEvent;
					// Combine with a null field returns just the new handler.
					PropertyChangedEventHandler dstEvent = (PropertyChangedEventHandler)Delegate.Combine(oldEvent, value);
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangedEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
			// Same compare-and-swap removal; removing the last handler leaves the field null,
			// which SendPropertyChanged treats as no listeners.
			remove {
				PropertyChangedEventHandler oldEvent;
				PropertyChangedEventHandler newEvent = this.PropertyChangedEvent;
				do {
					oldEvent = newEvent;
					PropertyChangedEventHandler dstEvent = (PropertyChangedEventHandler)Delegate.Remove(oldEvent, value);
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangedEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
		}

		///<summary>
		///Sends a <c>PropertyChanging</c> event for the object.
		///</summary>
		public virtual void SendPropertyChanging() {
			// Virtual so a subclass can change how the notice goes out; every column setter calls
			// it before assigning.
			if ((this.PropertyChangingEvent != null)) {
				// Passes the shared static arguments object, so no allocation happens per call.
				this.PropertyChangingEvent(this, emptyChangingEventArgs);
			}
		}

		///<summary>
		///Sends a <c>PropertyChanged</c> event for a given <paramref name="propertyName" />.
		///</summary>
		public virtual void SendPropertyChanged(String propertyName) {
			// Virtual like SendPropertyChanging; called by every column setter after the field
			// holds the new value.
			if ((this.PropertyChangedEvent != null)) {
				// Unlike the changing event, a new arguments object carries the actual property
				// name, so listeners can tell which column changed.
				this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
