/*
 * Maps one row of the variant table to an object that LINQ to SQL can load, track and save, and
 * that DataContractSerializer or binary serialization can also copy. Every column setter skips
 * equal values, raises PropertyChanging before storing and PropertyChanged after, and the data
 * context's change tracking relies on that pair. Foreign-key ID properties and their association
 * properties write the same backing fields, and once a related entity is loaded or assigned its ID
 * can no longer be set directly. Initialize builds the association holders; it runs in the
 * constructor and again before deserialization, because neither serializer runs the constructor.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Threading;
namespace Fenrotor.Business.Fenrotor.SolmeTec {
	
	///<summary>
	///Represents a row from <c>dbo.SolmeTec_ProductVariant</c>: a sellable version of a product (SKU) with its price, stock, shipping and recurring terms.
	///</summary>
	[DataContract]
	[Table(Name="dbo.SolmeTec_ProductVariant")]
	[KnownType(typeof(ProductVariant))]
	[Serializable]
	public partial class ProductVariant :
		INotifyPropertyChanging,
		INotifyPropertyChanged {
		
		/// <summary>
		/// One shared argument object with an empty property name serves every PropertyChanging
		/// raise, so nothing is allocated per change. Subscribers learn only that the object is
		/// about to change, not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Backing delegates for the two events, left out of binary serialization so a deserialized
		/// copy starts with no subscribers. The event accessors below update them without locks.
		/// </summary>
		[NonSerialized] private PropertyChangingEventHandler PropertyChangingEvent;
		/// <summary>
		/// Null until the first handler is added, and in that state SendPropertyChanged raises
		/// nothing.
		/// </summary>
		[NonSerialized] private PropertyChangedEventHandler PropertyChangedEvent;

		/// <summary>
		/// The Column attributes name these fields through Storage, so LINQ to SQL writes them
		/// directly when it materializes a row. That path runs no setter and raises no events.
		/// </summary>
		private int _ProductVariantID;
		private int _PortalID;
		private int _ProductID;
		private string _ProductVariantKey;
		private string _SKU;
		private string _PartNumber;
		private string _ManufacturerSKU;
		private string _DistributorSKU;
		private string _UniversalProductCode;
		/// <summary>
		/// Nullable fields match columns that allow NULL. In the setters two nulls compare equal
		/// and raise nothing, while null compared with 5 counts as a change.
		/// </summary>
		private Nullable<int> _ManufacturerID;
		private Nullable<int> _DistributorID;
		private Nullable<int> _WarehouseID;
		private Nullable<int> _TaxClassID;
		private Nullable<int> _RightDefinitionID;
		private Nullable<int> _VoucherDefinitionID;
		/// <summary>
		/// Xml columns are held as XElement objects and the setters compare them by reference, so a
		/// new element with the same content still counts as a change.
		/// </summary>
		private System.Xml.Linq.XElement _Name;
		private System.Xml.Linq.XElement _Summary;
		private System.Xml.Linq.XElement _Overview;
		private System.Xml.Linq.XElement _OverviewName;
		private System.Xml.Linq.XElement _Specifications;
		private System.Xml.Linq.XElement _SpecificationsName;
		private System.Xml.Linq.XElement _Terms;
		private System.Xml.Linq.XElement _TermsName;
		private System.Xml.Linq.XElement _FAQ;
		private System.Xml.Linq.XElement _FAQName;
		private System.Xml.Linq.XElement _BuyingGuide;
		private System.Xml.Linq.XElement _BuyingGuideName;
		private System.Xml.Linq.XElement _PageTitle;
		private System.Xml.Linq.XElement _MetaDescription;
		private System.Xml.Linq.XElement _MetaKeywords;
		private System.Xml.Linq.XElement _UrlName;
		private System.Xml.Linq.XElement _Extension;
		private System.Xml.Linq.XElement _DynamicFormCode;
		private System.Xml.Linq.XElement _PriceText;
		private System.Xml.Linq.XElement _AvailabilityRule;
		private System.Xml.Linq.XElement _BookingRule;
		private System.Xml.Linq.XElement _ModifierRule;
		private System.Xml.Linq.XElement _PlaceOrderActionRule;
		private System.Xml.Linq.XElement _PromotionRule;
		private Nullable<System.DateTime> _PromotionStartDate;
		private Nullable<System.DateTime> _PromotionStopDate;
		/// <summary>
		/// Decimal fields map to Decimal(19,4) columns, which keep four digits after the point.
		/// </summary>
		private decimal _BasePrice;
		private decimal _Price;
		private Nullable<decimal> _MSRP;
		private Nullable<decimal> _ProductCost;
		private decimal _ShippingPrice;
		private decimal _HandlingPrice;
		private bool _RequireShipping;
		private bool _RequireHandling;
		private string _ShippingCode;
		private double _Weight;
		private double _Height;
		private double _Width;
		private double _Depth;
		private int _PackageType;
		private int _SalesType;
		private int _InventoryUnitType;
		private int _InventoryEmptyBehavior;
		/// <summary>
		/// Null and 0 are distinct values in these inventory fields, and this class gives neither a
		/// meaning.
		/// </summary>
		private Nullable<int> _Inventory;
		private Nullable<int> _MinInventory;
		private Nullable<int> _MaxInventory;
		private int _DefaultQuantity;
		private Nullable<int> _MinOrderQuantity;
		private Nullable<int> _MaxOrderQuantity;
		private Nullable<int> _MinOrderUnit;
		private Nullable<int> _MaxOrderUnit;
		private int _PreorderInterval;
		private Nullable<System.DateTime> _MinBookingDate;
		private Nullable<System.DateTime> _MaxBookingDate;
		/// <summary>
		/// TimeSpan fields map to SQL time columns, which hold only values from zero up to just
		/// under one day. A negative span or one of 24 hours or more does not fit.
		/// </summary>
		private Nullable<System.TimeSpan> _MinBookingTime;
		private Nullable<System.TimeSpan> _MaxBookingTime;
		private int _RecurringInterval;
		private int _RecurringIntervalType;
		private Nullable<int> _RecurringMinRepeat;
		private Nullable<int> _RecurringMaxRepeat;
		private int _StartRecurringInterval;
		private int _StartRecurringIntervalType;
		private Nullable<System.DateTime> _StartRecurringDate;
		private Nullable<int> _CreditInterval;
		private int _CreditIntervalType;
		private Nullable<int> _ExchangeInterval;
		private int _ExchangeIntervalType;
		private Nullable<int> _RefundInterval;
		private int _RefundIntervalType;
		private Nullable<int> _RepairInterval;
		private int _RepairIntervalType;
		private Nullable<int> _RewardPoints;
		private bool _AllowRewardsPoint;
		private bool _AllowProductComparison;
		private bool _AllowRecurringGroupOrders;
		private bool _IssueFund;
		private string _DownloadFile;
		private int _DisplayOrder;
		private bool _Published;
		private bool _Deleted;
		private Nullable<System.DateTime> _StartDate;
		private Nullable<System.DateTime> _StopDate;
		/// <summary>
		/// Both dates are non-nullable, and the default DateTime lies below the range of the SQL
		/// datetime type, so both must be set before an insert.
		/// </summary>
		private System.DateTime _CreateDate;
		private System.DateTime _UpdateDate;
		/// <summary>
		/// The database fills this on every insert and update, and LINQ to SQL compares it to
		/// detect concurrent edits.
		/// </summary>
		private byte[] _RowVersion;
		/// <summary>
		/// References to the parents named by ProductID, ManufacturerID, DistributorID and
		/// WarehouseID. They are not binary-serialized and are rebuilt by Initialize.
		/// </summary>
		[NonSerialized] private EntityRef<Product> _Product;
		[NonSerialized] private EntityRef<Manufacturer> _Manufacturer;
		[NonSerialized] private EntityRef<Distributor> _Distributor;
		[NonSerialized] private EntityRef<Warehouse> _Warehouse;
		/// <summary>
		/// Child collections whose add and remove callbacks keep each child's ProductVariant
		/// reference in step. Their properties carry no DataMember, so serialized copies carry no
		/// children.
		/// </summary>
		[NonSerialized] private EntitySet<ProductInventory> _ProductInventories;
		[NonSerialized] private EntitySet<ProductVariantOption> _ProductVariantOptions;
		
		public ProductVariant() {
			// Must run before any association is used: the EntitySet fields stay null until
			// Initialize creates them, and the foreign-key setters read the EntityRef fields.
			this.Initialize();
		}

		/// <summary>
		/// Identity key assigned by the database; AutoSync.OnInsert copies it back after the
		/// insert, so a new variant keeps 0 until it is submitted. The child collections match on
		/// this key.
		/// </summary>
		[Column(Storage="_ProductVariantID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=1)]
		public int ProductVariantID {
			get {
				return this._ProductVariantID;
			}
			
			set {
				// Equal values return early, so neither event fires and the tracker records
				// nothing; every column setter below uses the same guard.
				if ((this._ProductVariantID != value)) {
					// Raised before the store so the tracker can keep the original value. Raising
					// it after the assignment would record the new value as the original.
					this.SendPropertyChanging();
					this._ProductVariantID = value;
					// The name passed must match the property exactly, because listeners such as
					// data binding look properties up by this string.
					this.SendPropertyChanged("ProductVariantID");
				}
			}
		}

		/// <summary>
		/// A plain int column with no association in this class, so it can change at any time
		/// without the foreign-key guard that ProductID has.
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
		/// Foreign key to Product. The Product setter also writes this field directly.
		/// </summary>
		[Column(Storage="_ProductID", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=3)]
		public int ProductID {
			get {
				return this._ProductID;
			}
			
			set {
				if ((this._ProductID != value)) {
					// After Product is loaded or assigned, changing only the ID would leave it
					// naming a different row than the entity held, so the setter throws. Assign
					// Product instead, which updates both.
					if (this._Product.HasLoadedOrAssignedValue) {
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._ProductID = value;
					this.SendPropertyChanged("ProductID");
				}
			}
		}

		/// <summary>
		/// NVarChar(256) string columns take at most 256 characters, and the setter does no length
		/// check, so a longer string fails only when saved.
		/// </summary>
		[Column(Storage="_ProductVariantKey", DbType="NVarChar(256)")]
		[DataMember(Order=4)]
		public string ProductVariantKey {
			get {
				return this._ProductVariantKey;
			}
			
			set {
				// String inequality compares contents, so assigning an equal string held in
				// another instance raises nothing.
				if ((this._ProductVariantKey != value)) {
					this.SendPropertyChanging();
					this._ProductVariantKey = value;
					this.SendPropertyChanged("ProductVariantKey");
				}
			}
		}

		/// <summary>
		/// SKU, PartNumber, ManufacturerSKU, DistributorSKU and UniversalProductCode are separate
		/// optional columns, and none is checked here for uniqueness or format.
		/// </summary>
		[Column(Storage="_SKU", DbType="NVarChar(256)")]
		[DataMember(Order=5)]
		public string SKU {
			get {
				return this._SKU;
			}
			
			set {
				if ((this._SKU != value)) {
					this.SendPropertyChanging();
					this._SKU = value;
					this.SendPropertyChanged("SKU");
				}
			}
		}

		[Column(Storage="_PartNumber", DbType="NVarChar(256)")]
		[DataMember(Order=6)]
		public string PartNumber {
			get {
				return this._PartNumber;
			}
			
			set {
				if ((this._PartNumber != value)) {
					this.SendPropertyChanging();
					this._PartNumber = value;
					this.SendPropertyChanged("PartNumber");
				}
			}
		}

		[Column(Storage="_ManufacturerSKU", DbType="NVarChar(256)")]
		[DataMember(Order=7)]
		public string ManufacturerSKU {
			get {
				return this._ManufacturerSKU;
			}
			
			set {
				if ((this._ManufacturerSKU != value)) {
					this.SendPropertyChanging();
					this._ManufacturerSKU = value;
					this.SendPropertyChanged("ManufacturerSKU");
				}
			}
		}

		[Column(Storage="_DistributorSKU", DbType="NVarChar(256)")]
		[DataMember(Order=8)]
		public string DistributorSKU {
			get {
				return this._DistributorSKU;
			}
			
			set {
				if ((this._DistributorSKU != value)) {
					this.SendPropertyChanging();
					this._DistributorSKU = value;
					this.SendPropertyChanged("DistributorSKU");
				}
			}
		}

		[Column(Storage="_UniversalProductCode", DbType="NVarChar(256)")]
		[DataMember(Order=9)]
		public string UniversalProductCode {
			get {
				return this._UniversalProductCode;
			}
			
			set {
				if ((this._UniversalProductCode != value)) {
					this.SendPropertyChanging();
					this._UniversalProductCode = value;
					this.SendPropertyChanged("UniversalProductCode");
				}
			}
		}

		/// <summary>
		/// A nullable foreign key: unlike ProductID it can be cleared to null, and the Manufacturer
		/// setter does that when given null.
		/// </summary>
		[Column(Storage="_ManufacturerID", DbType="Int")]
		[DataMember(Order=10)]
		public Nullable<int> ManufacturerID {
			get {
				return this._ManufacturerID;
			}
			
			set {
				if ((this._ManufacturerID != value)) {
					// Same guard as ProductID: once Manufacturer is loaded or assigned, change the
					// association, not the ID.
					if (this._Manufacturer.HasLoadedOrAssignedValue) {
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._ManufacturerID = value;
					this.SendPropertyChanged("ManufacturerID");
				}
			}
		}

		[Column(Storage="_DistributorID", DbType="Int")]
		[DataMember(Order=11)]
		public Nullable<int> DistributorID {
			get {
				return this._DistributorID;
			}
			
			set {
				if ((this._DistributorID != value)) {
					// Same guard for Distributor, so set the Distributor property once that entity
					// is loaded or assigned.
					if (this._Distributor.HasLoadedOrAssignedValue) {
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._DistributorID = value;
					this.SendPropertyChanged("DistributorID");
				}
			}
		}

		[Column(Storage="_WarehouseID", DbType="Int")]
		[DataMember(Order=12)]
		public Nullable<int> WarehouseID {
			get {
				return this._WarehouseID;
			}
			
			set {
				if ((this._WarehouseID != value)) {
					// Same guard for Warehouse, so set the Warehouse property once that entity is
					// loaded or assigned.
					if (this._Warehouse.HasLoadedOrAssignedValue) {
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._WarehouseID = value;
					this.SendPropertyChanged("WarehouseID");
				}
			}
		}

		/// <summary>
		/// TaxClassID, RightDefinitionID and VoucherDefinitionID have no association declared here,
		/// so no guard applies and no related entity is loaded.
		/// </summary>
		[Column(Storage="_TaxClassID", DbType="Int")]
		[DataMember(Order=13)]
		public Nullable<int> TaxClassID {
			get {
				return this._TaxClassID;
			}
			
			set {
				if ((this._TaxClassID != value)) {
					this.SendPropertyChanging();
					this._TaxClassID = value;
					this.SendPropertyChanged("TaxClassID");
				}
			}
		}

		[Column(Storage="_RightDefinitionID", DbType="Int")]
		[DataMember(Order=14)]
		public Nullable<int> RightDefinitionID {
			get {
				return this._RightDefinitionID;
			}
			
			set {
				if ((this._RightDefinitionID != value)) {
					this.SendPropertyChanging();
					this._RightDefinitionID = value;
					this.SendPropertyChanged("RightDefinitionID");
				}
			}
		}

		[Column(Storage="_VoucherDefinitionID", DbType="Int")]
		[DataMember(Order=15)]
		public Nullable<int> VoucherDefinitionID {
			get {
				return this._VoucherDefinitionID;
			}
			
			set {
				if ((this._VoucherDefinitionID != value)) {
					this.SendPropertyChanging();
					this._VoucherDefinitionID = value;
					this.SendPropertyChanged("VoucherDefinitionID");
				}
			}
		}

		/// <summary>
		/// UpdateCheck.Never keeps this xml column out of the WHERE clause of updates, because SQL
		/// Server cannot compare xml values. RowVersion already detects concurrent edits.
		/// </summary>
		[Column(Storage="_Name", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=16)]
		public System.Xml.Linq.XElement Name {
			get {
				return this._Name;
			}
			
			set {
				// XElement defines no equality operator, so this is a reference test. Edits made
				// inside the same element object never pass through here, while any new element
				// always does.
				if ((this._Name != value)) {
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}

		[Column(Storage="_Summary", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=17)]
		public System.Xml.Linq.XElement Summary {
			get {
				return this._Summary;
			}
			
			set {
				if ((this._Summary != value)) {
					this.SendPropertyChanging();
					this._Summary = value;
					this.SendPropertyChanged("Summary");
				}
			}
		}

		[Column(Storage="_Overview", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=18)]
		public System.Xml.Linq.XElement Overview {
			get {
				return this._Overview;
			}
			
			set {
				if ((this._Overview != value)) {
					this.SendPropertyChanging();
					this._Overview = value;
					this.SendPropertyChanged("Overview");
				}
			}
		}

		/// <summary>
		/// OverviewName is its own column; nothing here keeps it in step with Overview, and the
		/// Specifications, Terms, FAQ and BuyingGuide pairs work the same way.
		/// </summary>
		[Column(Storage="_OverviewName", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=19)]
		public System.Xml.Linq.XElement OverviewName {
			get {
				return this._OverviewName;
			}
			
			set {
				if ((this._OverviewName != value)) {
					this.SendPropertyChanging();
					this._OverviewName = value;
					this.SendPropertyChanged("OverviewName");
				}
			}
		}

		[Column(Storage="_Specifications", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=20)]
		public System.Xml.Linq.XElement Specifications {
			get {
				return this._Specifications;
			}
			
			set {
				if ((this._Specifications != value)) {
					this.SendPropertyChanging();
					this._Specifications = value;
					this.SendPropertyChanged("Specifications");
				}
			}
		}

		[Column(Storage="_SpecificationsName", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=21)]
		public System.Xml.Linq.XElement SpecificationsName {
			get {
				return this._SpecificationsName;
			}
			
			set {
				if ((this._SpecificationsName != value)) {
					this.SendPropertyChanging();
					this._SpecificationsName = value;
					this.SendPropertyChanged("SpecificationsName");
				}
			}
		}

		[Column(Storage="_Terms", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=22)]
		public System.Xml.Linq.XElement Terms {
			get {
				return this._Terms;
			}
			
			set {
				if ((this._Terms != value)) {
					this.SendPropertyChanging();
					this._Terms = value;
					this.SendPropertyChanged("Terms");
				}
			}
		}

		[Column(Storage="_TermsName", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=23)]
		public System.Xml.Linq.XElement TermsName {
			get {
				return this._TermsName;
			}
			
			set {
				if ((this._TermsName != value)) {
					this.SendPropertyChanging();
					this._TermsName = value;
					this.SendPropertyChanged("TermsName");
				}
			}
		}

		[Column(Storage="_FAQ", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=24)]
		public System.Xml.Linq.XElement FAQ {
			get {
				return this._FAQ;
			}
			
			set {
				if ((this._FAQ != value)) {
					this.SendPropertyChanging();
					this._FAQ = value;
					this.SendPropertyChanged("FAQ");
				}
			}
		}

		[Column(Storage="_FAQName", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=25)]
		public System.Xml.Linq.XElement FAQName {
			get {
				return this._FAQName;
			}
			
			set {
				if ((this._FAQName != value)) {
					this.SendPropertyChanging();
					this._FAQName = value;
					this.SendPropertyChanged("FAQName");
				}
			}
		}

		[Column(Storage="_BuyingGuide", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=26)]
		public System.Xml.Linq.XElement BuyingGuide {
			get {
				return this._BuyingGuide;
			}
			
			set {
				if ((this._BuyingGuide != value)) {
					this.SendPropertyChanging();
					this._BuyingGuide = value;
					this.SendPropertyChanged("BuyingGuide");
				}
			}
		}

		[Column(Storage="_BuyingGuideName", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=27)]
		public System.Xml.Linq.XElement BuyingGuideName {
			get {
				return this._BuyingGuideName;
			}
			
			set {
				if ((this._BuyingGuideName != value)) {
					this.SendPropertyChanging();
					this._BuyingGuideName = value;
					this.SendPropertyChanged("BuyingGuideName");
				}
			}
		}

		/// <summary>
		/// PageTitle, MetaDescription, MetaKeywords and UrlName are xml columns like the rest, held
		/// and compared the same way.
		/// </summary>
		[Column(Storage="_PageTitle", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=28)]
		public System.Xml.Linq.XElement PageTitle {
			get {
				return this._PageTitle;
			}
			
			set {
				if ((this._PageTitle != value)) {
					this.SendPropertyChanging();
					this._PageTitle = value;
					this.SendPropertyChanged("PageTitle");
				}
			}
		}

		[Column(Storage="_MetaDescription", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=29)]
		public System.Xml.Linq.XElement MetaDescription {
			get {
				return this._MetaDescription;
			}
			
			set {
				if ((this._MetaDescription != value)) {
					this.SendPropertyChanging();
					this._MetaDescription = value;
					this.SendPropertyChanged("MetaDescription");
				}
			}
		}

		[Column(Storage="_MetaKeywords", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=30)]
		public System.Xml.Linq.XElement MetaKeywords {
			get {
				return this._MetaKeywords;
			}
			
			set {
				if ((this._MetaKeywords != value)) {
					this.SendPropertyChanging();
					this._MetaKeywords = value;
					this.SendPropertyChanged("MetaKeywords");
				}
			}
		}

		[Column(Storage="_UrlName", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=31)]
		public System.Xml.Linq.XElement UrlName {
			get {
				return this._UrlName;
			}
			
			set {
				if ((this._UrlName != value)) {
					this.SendPropertyChanging();
					this._UrlName = value;
					this.SendPropertyChanged("UrlName");
				}
			}
		}

		[Column(Storage="_Extension", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=32)]
		public System.Xml.Linq.XElement Extension {
			get {
				return this._Extension;
			}
			
			set {
				if ((this._Extension != value)) {
					this.SendPropertyChanging();
					this._Extension = value;
					this.SendPropertyChanged("Extension");
				}
			}
		}

		[Column(Storage="_DynamicFormCode", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=33)]
		public System.Xml.Linq.XElement DynamicFormCode {
			get {
				return this._DynamicFormCode;
			}
			
			set {
				if ((this._DynamicFormCode != value)) {
					this.SendPropertyChanging();
					this._DynamicFormCode = value;
					this.SendPropertyChanged("DynamicFormCode");
				}
			}
		}

		[Column(Storage="_PriceText", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=34)]
		public System.Xml.Linq.XElement PriceText {
			get {
				return this._PriceText;
			}
			
			set {
				if ((this._PriceText != value)) {
					this.SendPropertyChanging();
					this._PriceText = value;
					this.SendPropertyChanged("PriceText");
				}
			}
		}

		/// <summary>
		/// The rule columns are stored as XML and never read or checked in this class; their
		/// content passes through exactly as loaded or assigned.
		/// </summary>
		[Column(Storage="_AvailabilityRule", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=35)]
		public System.Xml.Linq.XElement AvailabilityRule {
			get {
				return this._AvailabilityRule;
			}
			
			set {
				if ((this._AvailabilityRule != value)) {
					this.SendPropertyChanging();
					this._AvailabilityRule = value;
					this.SendPropertyChanged("AvailabilityRule");
				}
			}
		}

		[Column(Storage="_BookingRule", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=36)]
		public System.Xml.Linq.XElement BookingRule {
			get {
				return this._BookingRule;
			}
			
			set {
				if ((this._BookingRule != value)) {
					this.SendPropertyChanging();
					this._BookingRule = value;
					this.SendPropertyChanged("BookingRule");
				}
			}
		}

		[Column(Storage="_ModifierRule", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=37)]
		public System.Xml.Linq.XElement ModifierRule {
			get {
				return this._ModifierRule;
			}
			
			set {
				if ((this._ModifierRule != value)) {
					this.SendPropertyChanging();
					this._ModifierRule = value;
					this.SendPropertyChanged("ModifierRule");
				}
			}
		}

		[Column(Storage="_PlaceOrderActionRule", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=38)]
		public System.Xml.Linq.XElement PlaceOrderActionRule {
			get {
				return this._PlaceOrderActionRule;
			}
			
			set {
				if ((this._PlaceOrderActionRule != value)) {
					this.SendPropertyChanging();
					this._PlaceOrderActionRule = value;
					this.SendPropertyChanged("PlaceOrderActionRule");
				}
			}
		}

		[Column(Storage="_PromotionRule", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=39)]
		public System.Xml.Linq.XElement PromotionRule {
			get {
				return this._PromotionRule;
			}
			
			set {
				if ((this._PromotionRule != value)) {
					this.SendPropertyChanging();
					this._PromotionRule = value;
					this.SendPropertyChanged("PromotionRule");
				}
			}
		}

		/// <summary>
		/// PromotionStartDate and PromotionStopDate are independent nullable columns, and nothing
		/// here requires the start to come before the stop.
		/// </summary>
		[Column(Storage="_PromotionStartDate", DbType="DateTime")]
		[DataMember(Order=40)]
		public Nullable<System.DateTime> PromotionStartDate {
			get {
				return this._PromotionStartDate;
			}
			
			set {
				if ((this._PromotionStartDate != value)) {
					this.SendPropertyChanging();
					this._PromotionStartDate = value;
					this.SendPropertyChanged("PromotionStartDate");
				}
			}
		}

		[Column(Storage="_PromotionStopDate", DbType="DateTime")]
		[DataMember(Order=41)]
		public Nullable<System.DateTime> PromotionStopDate {
			get {
				return this._PromotionStopDate;
			}
			
			set {
				if ((this._PromotionStopDate != value)) {
					this.SendPropertyChanging();
					this._PromotionStopDate = value;
					this.SendPropertyChanged("PromotionStopDate");
				}
			}
		}

		/// <summary>
		/// A NOT NULL decimal whose default 0 is a valid value, so a new variant saves with
		/// BasePrice 0 unless it is set.
		/// </summary>
		[Column(Storage="_BasePrice", DbType="Decimal(19,4) NOT NULL", CanBeNull=false)]
		[DataMember(Order=42)]
		public decimal BasePrice {
			get {
				return this._BasePrice;
			}
			
			set {
				if ((this._BasePrice != value)) {
					this.SendPropertyChanging();
					this._BasePrice = value;
					this.SendPropertyChanged("BasePrice");
				}
			}
		}

		/// <summary>
		/// Price is a separate column from BasePrice, and no relation between the two is kept here.
		/// </summary>
		[Column(Storage="_Price", DbType="Decimal(19,4) NOT NULL", CanBeNull=false)]
		[DataMember(Order=43)]
		public decimal Price {
			get {
				return this._Price;
			}
			
			set {
				if ((this._Price != value)) {
					this.SendPropertyChanging();
					this._Price = value;
					this.SendPropertyChanged("Price");
				}
			}
		}

		/// <summary>
		/// Null MSRP is a different value from 0, and the lifted != sees 0 to null as a change.
		/// </summary>
		[Column(Storage="_MSRP", DbType="Decimal(19,4)")]
		[DataMember(Order=44)]
		public Nullable<decimal> MSRP {
			get {
				return this._MSRP;
			}
			
			set {
				if ((this._MSRP != value)) {
					this.SendPropertyChanging();
					this._MSRP = value;
					this.SendPropertyChanged("MSRP");
				}
			}
		}

		[Column(Storage="_ProductCost", DbType="Decimal(19,4)")]
		[DataMember(Order=45)]
		public Nullable<decimal> ProductCost {
			get {
				return this._ProductCost;
			}
			
			set {
				if ((this._ProductCost != value)) {
					this.SendPropertyChanging();
					this._ProductCost = value;
					this.SendPropertyChanged("ProductCost");
				}
			}
		}

		/// <summary>
		/// ShippingPrice and RequireShipping are independent columns, so a price may be stored
		/// while the flag is false.
		/// </summary>
		[Column(Storage="_ShippingPrice", DbType="Decimal(19,4) NOT NULL", CanBeNull=false)]
		[DataMember(Order=46)]
		public decimal ShippingPrice {
			get {
				return this._ShippingPrice;
			}
			
			set {
				if ((this._ShippingPrice != value)) {
					this.SendPropertyChanging();
					this._ShippingPrice = value;
					this.SendPropertyChanged("ShippingPrice");
				}
			}
		}

		[Column(Storage="_HandlingPrice", DbType="Decimal(19,4) NOT NULL", CanBeNull=false)]
		[DataMember(Order=47)]
		public decimal HandlingPrice {
			get {
				return this._HandlingPrice;
			}
			
			set {
				if ((this._HandlingPrice != value)) {
					this.SendPropertyChanging();
					this._HandlingPrice = value;
					this.SendPropertyChanged("HandlingPrice");
				}
			}
		}

		[Column(Storage="_RequireShipping", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=48)]
		public bool RequireShipping {
			get {
				return this._RequireShipping;
			}
			
			set {
				if ((this._RequireShipping != value)) {
					this.SendPropertyChanging();
					this._RequireShipping = value;
					this.SendPropertyChanged("RequireShipping");
				}
			}
		}

		[Column(Storage="_RequireHandling", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=49)]
		public bool RequireHandling {
			get {
				return this._RequireHandling;
			}
			
			set {
				if ((this._RequireHandling != value)) {
					this.SendPropertyChanging();
					this._RequireHandling = value;
					this.SendPropertyChanged("RequireHandling");
				}
			}
		}

		[Column(Storage="_ShippingCode", DbType="NVarChar(256)")]
		[DataMember(Order=50)]
		public string ShippingCode {
			get {
				return this._ShippingCode;
			}
			
			set {
				if ((this._ShippingCode != value)) {
					this.SendPropertyChanging();
					this._ShippingCode = value;
					this.SendPropertyChanged("ShippingCode");
				}
			}
		}

		/// <summary>
		/// The double setters compare with !=, and NaN never equals itself, so assigning NaN always
		/// raises both events even when the field already holds NaN.
		/// </summary>
		[Column(Storage="_Weight", DbType="Float NOT NULL", CanBeNull=false)]
		[DataMember(Order=51)]
		public double Weight {
			get {
				return this._Weight;
			}
			
			set {
				if ((this._Weight != value)) {
					this.SendPropertyChanging();
					this._Weight = value;
					this.SendPropertyChanged("Weight");
				}
			}
		}

		[Column(Storage="_Height", DbType="Float NOT NULL", CanBeNull=false)]
		[DataMember(Order=52)]
		public double Height {
			get {
				return this._Height;
			}
			
			set {
				if ((this._Height != value)) {
					this.SendPropertyChanging();
					this._Height = value;
					this.SendPropertyChanged("Height");
				}
			}
		}

		[Column(Storage="_Width", DbType="Float NOT NULL", CanBeNull=false)]
		[DataMember(Order=53)]
		public double Width {
			get {
				return this._Width;
			}
			
			set {
				if ((this._Width != value)) {
					this.SendPropertyChanging();
					this._Width = value;
					this.SendPropertyChanged("Width");
				}
			}
		}

		[Column(Storage="_Depth", DbType="Float NOT NULL", CanBeNull=false)]
		[DataMember(Order=54)]
		public double Depth {
			get {
				return this._Depth;
			}
			
			set {
				if ((this._Depth != value)) {
					this.SendPropertyChanging();
					this._Depth = value;
					this.SendPropertyChanged("Depth");
				}
			}
		}

		/// <summary>
		/// PackageType, SalesType, InventoryUnitType and InventoryEmptyBehavior are plain ints; no
		/// range is checked here and this class gives their values no meaning.
		/// </summary>
		[Column(Storage="_PackageType", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=55)]
		public int PackageType {
			get {
				return this._PackageType;
			}
			
			set {
				if ((this._PackageType != value)) {
					this.SendPropertyChanging();
					this._PackageType = value;
					this.SendPropertyChanged("PackageType");
				}
			}
		}

		[Column(Storage="_SalesType", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=56)]
		public int SalesType {
			get {
				return this._SalesType;
			}
			
			set {
				if ((this._SalesType != value)) {
					this.SendPropertyChanging();
					this._SalesType = value;
					this.SendPropertyChanged("SalesType");
				}
			}
		}

		[Column(Storage="_InventoryUnitType", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=57)]
		public int InventoryUnitType {
			get {
				return this._InventoryUnitType;
			}
			
			set {
				if ((this._InventoryUnitType != value)) {
					this.SendPropertyChanging();
					this._InventoryUnitType = value;
					this.SendPropertyChanged("InventoryUnitType");
				}
			}
		}

		[Column(Storage="_InventoryEmptyBehavior", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=58)]
		public int InventoryEmptyBehavior {
			get {
				return this._InventoryEmptyBehavior;
			}
			
			set {
				if ((this._InventoryEmptyBehavior != value)) {
					this.SendPropertyChanging();
					this._InventoryEmptyBehavior = value;
					this.SendPropertyChanged("InventoryEmptyBehavior");
				}
			}
		}

		[Column(Storage="_Inventory", DbType="Int")]
		[DataMember(Order=59)]
		public Nullable<int> Inventory {
			get {
				return this._Inventory;
			}
			
			set {
				if ((this._Inventory != value)) {
					this.SendPropertyChanging();
					this._Inventory = value;
					this.SendPropertyChanged("Inventory");
				}
			}
		}

		[Column(Storage="_MinInventory", DbType="Int")]
		[DataMember(Order=60)]
		public Nullable<int> MinInventory {
			get {
				return this._MinInventory;
			}
			
			set {
				if ((this._MinInventory != value)) {
					this.SendPropertyChanging();
					this._MinInventory = value;
					this.SendPropertyChanged("MinInventory");
				}
			}
		}

		[Column(Storage="_MaxInventory", DbType="Int")]
		[DataMember(Order=61)]
		public Nullable<int> MaxInventory {
			get {
				return this._MaxInventory;
			}
			
			set {
				if ((this._MaxInventory != value)) {
					this.SendPropertyChanging();
					this._MaxInventory = value;
					this.SendPropertyChanged("MaxInventory");
				}
			}
		}

		/// <summary>
		/// DefaultQuantity is non-nullable with a default of 0, and it is not checked against the
		/// order limits below.
		/// </summary>
		[Column(Storage="_DefaultQuantity", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=62)]
		public int DefaultQuantity {
			get {
				return this._DefaultQuantity;
			}
			
			set {
				if ((this._DefaultQuantity != value)) {
					this.SendPropertyChanging();
					this._DefaultQuantity = value;
					this.SendPropertyChanged("DefaultQuantity");
				}
			}
		}

		/// <summary>
		/// The Min and Max order columns are separate, and nothing here keeps Min at or below Max.
		/// </summary>
		[Column(Storage="_MinOrderQuantity", DbType="Int")]
		[DataMember(Order=63)]
		public Nullable<int> MinOrderQuantity {
			get {
				return this._MinOrderQuantity;
			}
			
			set {
				if ((this._MinOrderQuantity != value)) {
					this.SendPropertyChanging();
					this._MinOrderQuantity = value;
					this.SendPropertyChanged("MinOrderQuantity");
				}
			}
		}

		[Column(Storage="_MaxOrderQuantity", DbType="Int")]
		[DataMember(Order=64)]
		public Nullable<int> MaxOrderQuantity {
			get {
				return this._MaxOrderQuantity;
			}
			
			set {
				if ((this._MaxOrderQuantity != value)) {
					this.SendPropertyChanging();
					this._MaxOrderQuantity = value;
					this.SendPropertyChanged("MaxOrderQuantity");
				}
			}
		}

		[Column(Storage="_MinOrderUnit", DbType="Int")]
		[DataMember(Order=65)]
		public Nullable<int> MinOrderUnit {
			get {
				return this._MinOrderUnit;
			}
			
			set {
				if ((this._MinOrderUnit != value)) {
					this.SendPropertyChanging();
					this._MinOrderUnit = value;
					this.SendPropertyChanged("MinOrderUnit");
				}
			}
		}

		[Column(Storage="_MaxOrderUnit", DbType="Int")]
		[DataMember(Order=66)]
		public Nullable<int> MaxOrderUnit {
			get {
				return this._MaxOrderUnit;
			}
			
			set {
				if ((this._MaxOrderUnit != value)) {
					this.SendPropertyChanging();
					this._MaxOrderUnit = value;
					this.SendPropertyChanged("MaxOrderUnit");
				}
			}
		}

		/// <summary>
		/// A NOT NULL int that defaults to 0 on a new variant; this class applies no unit or range
		/// to it.
		/// </summary>
		[Column(Storage="_PreorderInterval", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=67)]
		public int PreorderInterval {
			get {
				return this._PreorderInterval;
			}
			
			set {
				if ((this._PreorderInterval != value)) {
					this.SendPropertyChanging();
					this._PreorderInterval = value;
					this.SendPropertyChanged("PreorderInterval");
				}
			}
		}

		/// <summary>
		/// Like every datetime column, these booking dates must fall within the SQL datetime range
		/// when set.
		/// </summary>
		[Column(Storage="_MinBookingDate", DbType="DateTime")]
		[DataMember(Order=68)]
		public Nullable<System.DateTime> MinBookingDate {
			get {
				return this._MinBookingDate;
			}
			
			set {
				if ((this._MinBookingDate != value)) {
					this.SendPropertyChanging();
					this._MinBookingDate = value;
					this.SendPropertyChanged("MinBookingDate");
				}
			}
		}

		[Column(Storage="_MaxBookingDate", DbType="DateTime")]
		[DataMember(Order=69)]
		public Nullable<System.DateTime> MaxBookingDate {
			get {
				return this._MaxBookingDate;
			}
			
			set {
				if ((this._MaxBookingDate != value)) {
					this.SendPropertyChanging();
					this._MaxBookingDate = value;
					this.SendPropertyChanged("MaxBookingDate");
				}
			}
		}

		[Column(Storage="_MinBookingTime", DbType="Time")]
		[DataMember(Order=70)]
		public Nullable<System.TimeSpan> MinBookingTime {
			get {
				return this._MinBookingTime;
			}
			
			set {
				if ((this._MinBookingTime != value)) {
					this.SendPropertyChanging();
					this._MinBookingTime = value;
					this.SendPropertyChanged("MinBookingTime");
				}
			}
		}

		[Column(Storage="_MaxBookingTime", DbType="Time")]
		[DataMember(Order=71)]
		public Nullable<System.TimeSpan> MaxBookingTime {
			get {
				return this._MaxBookingTime;
			}
			
			set {
				if ((this._MaxBookingTime != value)) {
					this.SendPropertyChanging();
					this._MaxBookingTime = value;
					this.SendPropertyChanged("MaxBookingTime");
				}
			}
		}

		/// <summary>
		/// Each Interval column is paired by name with an IntervalType column. Both are stored as
		/// plain ints and this class applies no check.
		/// </summary>
		[Column(Storage="_RecurringInterval", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=72)]
		public int RecurringInterval {
			get {
				return this._RecurringInterval;
			}
			
			set {
				if ((this._RecurringInterval != value)) {
					this.SendPropertyChanging();
					this._RecurringInterval = value;
					this.SendPropertyChanged("RecurringInterval");
				}
			}
		}

		[Column(Storage="_RecurringIntervalType", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=73)]
		public int RecurringIntervalType {
			get {
				return this._RecurringIntervalType;
			}
			
			set {
				if ((this._RecurringIntervalType != value)) {
					this.SendPropertyChanging();
					this._RecurringIntervalType = value;
					this.SendPropertyChanged("RecurringIntervalType");
				}
			}
		}

		/// <summary>
		/// A null RecurringMinRepeat or RecurringMaxRepeat is a separate value from 0, and neither
		/// is checked against the other.
		/// </summary>
		[Column(Storage="_RecurringMinRepeat", DbType="Int")]
		[DataMember(Order=74)]
		public Nullable<int> RecurringMinRepeat {
			get {
				return this._RecurringMinRepeat;
			}
			
			set {
				if ((this._RecurringMinRepeat != value)) {
					this.SendPropertyChanging();
					this._RecurringMinRepeat = value;
					this.SendPropertyChanged("RecurringMinRepeat");
				}
			}
		}

		[Column(Storage="_RecurringMaxRepeat", DbType="Int")]
		[DataMember(Order=75)]
		public Nullable<int> RecurringMaxRepeat {
			get {
				return this._RecurringMaxRepeat;
			}
			
			set {
				if ((this._RecurringMaxRepeat != value)) {
					this.SendPropertyChanging();
					this._RecurringMaxRepeat = value;
					this.SendPropertyChanged("RecurringMaxRepeat");
				}
			}
		}

		[Column(Storage="_StartRecurringInterval", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=76)]
		public int StartRecurringInterval {
			get {
				return this._StartRecurringInterval;
			}
			
			set {
				if ((this._StartRecurringInterval != value)) {
					this.SendPropertyChanging();
					this._StartRecurringInterval = value;
					this.SendPropertyChanged("StartRecurringInterval");
				}
			}
		}

		[Column(Storage="_StartRecurringIntervalType", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=77)]
		public int StartRecurringIntervalType {
			get {
				return this._StartRecurringIntervalType;
			}
			
			set {
				if ((this._StartRecurringIntervalType != value)) {
					this.SendPropertyChanging();
					this._StartRecurringIntervalType = value;
					this.SendPropertyChanged("StartRecurringIntervalType");
				}
			}
		}

		[Column(Storage="_StartRecurringDate", DbType="DateTime")]
		[DataMember(Order=78)]
		public Nullable<System.DateTime> StartRecurringDate {
			get {
				return this._StartRecurringDate;
			}
			
			set {
				if ((this._StartRecurringDate != value)) {
					this.SendPropertyChanging();
					this._StartRecurringDate = value;
					this.SendPropertyChanged("StartRecurringDate");
				}
			}
		}

		/// <summary>
		/// CreditInterval may be null while CreditIntervalType always holds a value, 0 by default.
		/// The Exchange, Refund and Repair pairs are the same.
		/// </summary>
		[Column(Storage="_CreditInterval", DbType="Int")]
		[DataMember(Order=79)]
		public Nullable<int> CreditInterval {
			get {
				return this._CreditInterval;
			}
			
			set {
				if ((this._CreditInterval != value)) {
					this.SendPropertyChanging();
					this._CreditInterval = value;
					this.SendPropertyChanged("CreditInterval");
				}
			}
		}

		[Column(Storage="_CreditIntervalType", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=80)]
		public int CreditIntervalType {
			get {
				return this._CreditIntervalType;
			}
			
			set {
				if ((this._CreditIntervalType != value)) {
					this.SendPropertyChanging();
					this._CreditIntervalType = value;
					this.SendPropertyChanged("CreditIntervalType");
				}
			}
		}

		[Column(Storage="_ExchangeInterval", DbType="Int")]
		[DataMember(Order=81)]
		public Nullable<int> ExchangeInterval {
			get {
				return this._ExchangeInterval;
			}
			
			set {
				if ((this._ExchangeInterval != value)) {
					this.SendPropertyChanging();
					this._ExchangeInterval = value;
					this.SendPropertyChanged("ExchangeInterval");
				}
			}
		}

		[Column(Storage="_ExchangeIntervalType", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=82)]
		public int ExchangeIntervalType {
			get {
				return this._ExchangeIntervalType;
			}
			
			set {
				if ((this._ExchangeIntervalType != value)) {
					this.SendPropertyChanging();
					this._ExchangeIntervalType = value;
					this.SendPropertyChanged("ExchangeIntervalType");
				}
			}
		}

		[Column(Storage="_RefundInterval", DbType="Int")]
		[DataMember(Order=83)]
		public Nullable<int> RefundInterval {
			get {
				return this._RefundInterval;
			}
			
			set {
				if ((this._RefundInterval != value)) {
					this.SendPropertyChanging();
					this._RefundInterval = value;
					this.SendPropertyChanged("RefundInterval");
				}
			}
		}

		[Column(Storage="_RefundIntervalType", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=84)]
		public int RefundIntervalType {
			get {
				return this._RefundIntervalType;
			}
			
			set {
				if ((this._RefundIntervalType != value)) {
					this.SendPropertyChanging();
					this._RefundIntervalType = value;
					this.SendPropertyChanged("RefundIntervalType");
				}
			}
		}

		[Column(Storage="_RepairInterval", DbType="Int")]
		[DataMember(Order=85)]
		public Nullable<int> RepairInterval {
			get {
				return this._RepairInterval;
			}
			
			set {
				if ((this._RepairInterval != value)) {
					this.SendPropertyChanging();
					this._RepairInterval = value;
					this.SendPropertyChanged("RepairInterval");
				}
			}
		}

		[Column(Storage="_RepairIntervalType", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=86)]
		public int RepairIntervalType {
			get {
				return this._RepairIntervalType;
			}
			
			set {
				if ((this._RepairIntervalType != value)) {
					this.SendPropertyChanging();
					this._RepairIntervalType = value;
					this.SendPropertyChanged("RepairIntervalType");
				}
			}
		}

		/// <summary>
		/// RewardPoints is nullable and independent of the AllowRewardsPoint bit below.
		/// </summary>
		[Column(Storage="_RewardPoints", DbType="Int")]
		[DataMember(Order=87)]
		public Nullable<int> RewardPoints {
			get {
				return this._RewardPoints;
			}
			
			set {
				if ((this._RewardPoints != value)) {
					this.SendPropertyChanging();
					this._RewardPoints = value;
					this.SendPropertyChanged("RewardPoints");
				}
			}
		}

		[Column(Storage="_AllowRewardsPoint", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=88)]
		public bool AllowRewardsPoint {
			get {
				return this._AllowRewardsPoint;
			}
			
			set {
				if ((this._AllowRewardsPoint != value)) {
					this.SendPropertyChanging();
					this._AllowRewardsPoint = value;
					this.SendPropertyChanged("AllowRewardsPoint");
				}
			}
		}

		[Column(Storage="_AllowProductComparison", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=89)]
		public bool AllowProductComparison {
			get {
				return this._AllowProductComparison;
			}
			
			set {
				if ((this._AllowProductComparison != value)) {
					this.SendPropertyChanging();
					this._AllowProductComparison = value;
					this.SendPropertyChanged("AllowProductComparison");
				}
			}
		}

		[Column(Storage="_AllowRecurringGroupOrders", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=90)]
		public bool AllowRecurringGroupOrders {
			get {
				return this._AllowRecurringGroupOrders;
			}
			
			set {
				if ((this._AllowRecurringGroupOrders != value)) {
					this.SendPropertyChanging();
					this._AllowRecurringGroupOrders = value;
					this.SendPropertyChanged("AllowRecurringGroupOrders");
				}
			}
		}

		[Column(Storage="_IssueFund", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=91)]
		public bool IssueFund {
			get {
				return this._IssueFund;
			}
			
			set {
				if ((this._IssueFund != value)) {
					this.SendPropertyChanging();
					this._IssueFund = value;
					this.SendPropertyChanged("IssueFund");
				}
			}
		}

		/// <summary>
		/// DownloadFile is held as a string of at most 256 characters; this class opens no file and
		/// checks no path.
		/// </summary>
		[Column(Storage="_DownloadFile", DbType="NVarChar(256)")]
		[DataMember(Order=92)]
		public string DownloadFile {
			get {
				return this._DownloadFile;
			}
			
			set {
				if ((this._DownloadFile != value)) {
					this.SendPropertyChanging();
					this._DownloadFile = value;
					this.SendPropertyChanged("DownloadFile");
				}
			}
		}

		[Column(Storage="_DisplayOrder", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=93)]
		public int DisplayOrder {
			get {
				return this._DisplayOrder;
			}
			
			set {
				if ((this._DisplayOrder != value)) {
					this.SendPropertyChanging();
					this._DisplayOrder = value;
					this.SendPropertyChanged("DisplayOrder");
				}
			}
		}

		[Column(Storage="_Published", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=94)]
		public bool Published {
			get {
				return this._Published;
			}
			
			set {
				if ((this._Published != value)) {
					this.SendPropertyChanging();
					this._Published = value;
					this.SendPropertyChanged("Published");
				}
			}
		}

		/// <summary>
		/// Deleted is an ordinary bit column: setting it changes only this flag and removes no row.
		/// </summary>
		[Column(Storage="_Deleted", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=95)]
		public bool Deleted {
			get {
				return this._Deleted;
			}
			
			set {
				if ((this._Deleted != value)) {
					this.SendPropertyChanging();
					this._Deleted = value;
					this.SendPropertyChanged("Deleted");
				}
			}
		}

		/// <summary>
		/// StartDate and StopDate are independent nullable columns, with no ordering between them
		/// checked here.
		/// </summary>
		[Column(Storage="_StartDate", DbType="DateTime")]
		[DataMember(Order=96)]
		public Nullable<System.DateTime> StartDate {
			get {
				return this._StartDate;
			}
			
			set {
				if ((this._StartDate != value)) {
					this.SendPropertyChanging();
					this._StartDate = value;
					this.SendPropertyChanged("StartDate");
				}
			}
		}

		[Column(Storage="_StopDate", DbType="DateTime")]
		[DataMember(Order=97)]
		public Nullable<System.DateTime> StopDate {
			get {
				return this._StopDate;
			}
			
			set {
				if ((this._StopDate != value)) {
					this.SendPropertyChanging();
					this._StopDate = value;
					this.SendPropertyChanged("StopDate");
				}
			}
		}

		[Column(Storage="_CreateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		[DataMember(Order=98)]
		public System.DateTime CreateDate {
			get {
				return this._CreateDate;
			}
			
			set {
				if ((this._CreateDate != value)) {
					this.SendPropertyChanging();
					this._CreateDate = value;
					this.SendPropertyChanged("CreateDate");
				}
			}
		}

		/// <summary>
		/// No setter in this class touches UpdateDate, so changing other properties leaves it as it
		/// was.
		/// </summary>
		[Column(Storage="_UpdateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		[DataMember(Order=99)]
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
		/// IsVersion makes LINQ to SQL put this value in the WHERE clause of updates and deletes.
		/// If another writer changed the row first, no row matches and the submit reports a change
		/// conflict. AutoSync.Always reads the new value back after every insert and update.
		/// </summary>
		[Column(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=100)]
		public byte[] RowVersion {
			get {
				return this._RowVersion;
			}
			
			set {
				// Byte array inequality compares references, so a new array holding the same bytes
				// still raises both events.
				if ((this._RowVersion != value)) {
					this.SendPropertyChanging();
					this._RowVersion = value;
					this.SendPropertyChanged("RowVersion");
				}
			}
		}

		/// <summary>
		/// IsForeignKey marks this side as the one holding the key: ProductID here matches
		/// Product's ProductID.
		/// </summary>
		[Association(Name="Product_SolmeTec_ProductVariant", Storage="_Product", ThisKey="ProductID", OtherKey="ProductID", IsForeignKey=true)]
		public Product Product {
			get {
				return this._Product.Entity;
			}
			
			set {
				Product previousValue = this._Product.Entity;
				// The setter also runs when nothing has been loaded or assigned yet. So even
				// assigning null on a new object marks the reference as assigned, and changing
				// ProductID directly throws from then on.
				if (((previousValue != value) || (this._Product.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					this._Product.Entity = value;
					if ((value != null)) {
						// Writes the field directly so ProductID and Product agree without hitting
						// the ProductID guard. For example, a Product with ProductID 7 sets
						// _ProductID to 7.
						this._ProductID = value.ProductID;
					}
					else {
						// Clearing Product sets ProductID to 0, because the int column cannot hold
						// null.
						this._ProductID = default(int);
					}
					// The event names Product, not ProductID, so a listener watching ProductID
					// hears nothing about the key change.
					this.SendPropertyChanged("Product");
				}
			}
		}

		[Association(Name="Manufacturer_SolmeTec_ProductVariant", Storage="_Manufacturer", ThisKey="ManufacturerID", OtherKey="ManufacturerID", IsForeignKey=true)]
		public Manufacturer Manufacturer {
			get {
				return this._Manufacturer.Entity;
			}
			
			set {
				Manufacturer previousValue = this._Manufacturer.Entity;
				if (((previousValue != value) || (this._Manufacturer.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					this._Manufacturer.Entity = value;
					if ((value != null)) {
						this._ManufacturerID = value.ManufacturerID;
					}
					else {
						// Clearing Manufacturer sets ManufacturerID to null, whereas clearing
						// Product falls back to 0.
						this._ManufacturerID = default(Nullable<int>);
					}
					this.SendPropertyChanged("Manufacturer");
				}
			}
		}

		[Association(Name="Distributor_SolmeTec_ProductVariant", Storage="_Distributor", ThisKey="DistributorID", OtherKey="DistributorID", IsForeignKey=true)]
		public Distributor Distributor {
			get {
				return this._Distributor.Entity;
			}
			
			set {
				Distributor previousValue = this._Distributor.Entity;
				if (((previousValue != value) || (this._Distributor.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					this._Distributor.Entity = value;
					if ((value != null)) {
						this._DistributorID = value.DistributorID;
					}
					else {
						// As with Manufacturer, clearing Distributor sets DistributorID to null.
						this._DistributorID = default(Nullable<int>);
					}
					this.SendPropertyChanged("Distributor");
				}
			}
		}

		[Association(Name="Warehouse_SolmeTec_ProductVariant", Storage="_Warehouse", ThisKey="WarehouseID", OtherKey="WarehouseID", IsForeignKey=true)]
		public Warehouse Warehouse {
			get {
				return this._Warehouse.Entity;
			}
			
			set {
				Warehouse previousValue = this._Warehouse.Entity;
				if (((previousValue != value) || (this._Warehouse.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					this._Warehouse.Entity = value;
					if ((value != null)) {
						this._WarehouseID = value.WarehouseID;
					}
					else {
						// As with Manufacturer, clearing Warehouse sets WarehouseID to null.
						this._WarehouseID = default(Nullable<int>);
					}
					this.SendPropertyChanged("Warehouse");
				}
			}
		}

		/// <summary>
		/// One-to-many: the children are rows whose ProductVariantID equals this variant's key.
		/// There is no IsForeignKey here, so the key lives on the child.
		/// </summary>
		[Association(Name="ProductVariant_SolmeTec_ProductInventory", Storage="_ProductInventories", ThisKey="ProductVariantID", OtherKey="ProductVariantID")]
		public EntitySet<ProductInventory> ProductInventories {
			get {
				return this._ProductInventories;
			}
			
			set {
				// Assign replaces the set's contents but keeps the same set object, so the attach
				// and detach callbacks wired in Initialize still run for the children.
				this._ProductInventories.Assign(value);
			}
		}

		[Association(Name="ProductVariant_SolmeTec_ProductVariantOption", Storage="_ProductVariantOptions", ThisKey="ProductVariantID", OtherKey="ProductVariantID")]
		public EntitySet<ProductVariantOption> ProductVariantOptions {
			get {
				return this._ProductVariantOptions;
			}
			
			set {
				// Same replacement for the option children, through their own callbacks.
				this._ProductVariantOptions.Assign(value);
			}
		}

		///<summary>
		///Occurs when a property value is about to change.
		///</summary>
		public event PropertyChangingEventHandler PropertyChanging {
			add {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					PropertyChangingEventHandler dstEvent = (PropertyChangingEventHandler)Delegate.Combine(oldEvent, value);
					// Stores the combined delegate only if the field still holds the one read, and
					// otherwise returns the newer delegate to retry with. For example, threads A
					// and B both read H; A stores H+a first, so B's exchange returns H+a instead
					// of H, and B retries and stores H+a+b rather than losing a.
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangingEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
			remove {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					// Delegate.Remove drops the last matching entry. Removing a handler that was
					// never added leaves the list unchanged, so the exchange succeeds on the first
					// pass.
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
			add {
				PropertyChangedEventHandler oldEvent;
				PropertyChangedEventHandler newEvent = this.PropertyChangedEvent;
				do {
					oldEvent = newEvent;
					PropertyChangedEventHandler dstEvent = (PropertyChangedEventHandler)Delegate.Combine(oldEvent, value);
					// The same retry loop as PropertyChanging, applied to the changed-event
					// delegate.
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangedEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
			remove {
				PropertyChangedEventHandler oldEvent;
				PropertyChangedEventHandler newEvent = this.PropertyChangedEvent;
				do {
					oldEvent = newEvent;
					// Removing the only handler leaves null, so SendPropertyChanged raises nothing
					// afterwards.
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
			// Until something subscribes, such as a data context tracking this object, nothing is
			// raised.
			if ((this.PropertyChangingEvent != null)) {
				this.PropertyChangingEvent(this, emptyChangingEventArgs);
			}
		}
		
		///<summary>
		///Sends a <c>PropertyChanged</c> event for a given <paramref name="propertyName" />.
		///</summary>
		public virtual void SendPropertyChanged(String propertyName) {
			if ((this.PropertyChangedEvent != null)) {
				// Each raise allocates new arguments that carry the property name, unlike the
				// shared empty arguments used for PropertyChanging.
				this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void attach_ProductInventories(ProductInventory entity) {
			// Runs when a child is added to ProductInventories: this variant announces the change
			// first, then the child's ProductVariant is pointed at this object so the link is set
			// from the child's side too.
			this.SendPropertyChanging();
			entity.ProductVariant = this;
		}

		private void detach_ProductInventories(ProductInventory entity) {
			this.SendPropertyChanging();
			// On removal the child's ProductVariant is set to null, cutting the link from the
			// child's side.
			entity.ProductVariant = null;
		}

		private void attach_ProductVariantOptions(ProductVariantOption entity) {
			this.SendPropertyChanging();
			// The same linking for option children added to ProductVariantOptions.
			entity.ProductVariant = this;
		}

		private void detach_ProductVariantOptions(ProductVariantOption entity) {
			this.SendPropertyChanging();
			// The same unlinking for option children removed from ProductVariantOptions.
			entity.ProductVariant = null;
		}

		private void Initialize() {
			// A default EntityRef holds no entity and reports nothing loaded or assigned, so the
			// foreign-key ID setters accept changes until the association is set.
			this._Product = default(EntityRef<Product>);
			this._Manufacturer = default(EntityRef<Manufacturer>);
			this._Distributor = default(EntityRef<Distributor>);
			this._Warehouse = default(EntityRef<Warehouse>);
			// The sets are created here, not in field initializers, because initializers do not
			// run on deserialization and OnDeserializing has to rebuild them too.
			this._ProductInventories = new EntitySet<ProductInventory>(new Action<ProductInventory>(this.attach_ProductInventories), new Action<ProductInventory>(this.detach_ProductInventories));
			this._ProductVariantOptions = new EntitySet<ProductVariantOption>(new Action<ProductVariantOption>(this.attach_ProductVariantOptions), new Action<ProductVariantOption>(this.detach_ProductVariantOptions));
		}

		///<summary>
		///Enables serialization of a <c>ProductVariant</c> instance.
		///</summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context) {
			// Serializers create this object without the constructor, and this runs before members
			// are read back. Without it the EntitySet fields would be null and any use of the
			// child collections would fail.
			Initialize();
		}
	}
}
