/*
 * Maps one sales order row for LINQ to SQL and serialization, together with its links to detail
 * lines, payments, fund history and child orders. Scalar setters store only real changes, raising
 * PropertyChanging before and PropertyChanged after each write so the data context can track the
 * edit. Initialize builds the relationship containers and runs from both the constructor and the
 * deserialization hook, because those containers are not serialized. The ParentSalesOrder
 * reference and the SalesOrders collection form the two ends of one self-referencing association.
 * Their setters and callbacks keep both ends and the ParentSalesOrderID key in step.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	/// <summary>
	/// An order (the cart while Status is Cart). In a marketplace each seller's part is a child order under ParentSalesOrderID.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_SalesOrder")]
	[DataContract]
	[Serializable]
	public partial class SalesOrder : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared changing-args instance, since the changing event never names a property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _SalesOrderID;
		private Guid _SalesOrderGUID;
		private int _PortalID;
		/// <summary>
		/// Also written directly by the ParentSalesOrder setter, which bypasses the
		/// ParentSalesOrderID property and its guard.
		/// </summary>
		private int? _ParentSalesOrderID;
		private int? _SellerID;
		private int? _VendorID;
		private int? _WarehouseID;
		private int? _UserID;
		private int? _WishListID;
		private int? _AffiliateID;
		private string _SalesOrderNumber;
		private string _PurchaseOrderNumber;
		private DateTime _OrderDate;
		private int _Status;

		private int _Origin;
		private int _SalesPaymentStatus;
		private bool _OrderLocked;
		private string _CultureCode;
		private string _CurrencyCultureCode;
		private decimal _ExchangeRate;
		private string _BillingCompany;
		private string _BillingFirstName;
		private string _BillingLastName;
		private string _BillingStreet;
		private string _BillingUnit;
		private string _BillingDistrict;
		private string _BillingCity;
		private string _BillingSubdivisionCode;
		private string _BillingPostalCode;
		private string _BillingCountryCode;
		private string _BillingEmail;
		private string _BillingPhone;
		private string _ShippingCompany;
		private string _ShippingFirstName;
		private string _ShippingLastName;
		private string _ShippingStreet;
		private string _ShippingUnit;
		private string _ShippingDistrict;
		private string _ShippingCity;
		private string _ShippingSubdivisionCode;
		private string _ShippingPostalCode;
		private string _ShippingCountryCode;
		private string _ShippingEmail;
		private string _ShippingPhone;
		private string _BusinessTaxNumber;
		private bool _RequireShipping;
		private int? _ShippingMethodID;
		private string _ShippingUniversalServiceName;
		private int? _HandlingMethodID;
		private decimal _SubTotalAmount;
		private decimal _ShippingAmount;
		private decimal _ShippingDiscountAmount;
		private decimal _HandlingAmount;
		private decimal _HandlingDiscountAmount;
		private decimal _ShippingTaxAmount;
		private decimal _HandlingTaxAmount;
		private decimal _TaxAmount1;
		private decimal _TaxAmount2;
		private decimal _TaxAmount3;
		private decimal _TaxAmount4;
		private decimal _TaxAmount5;
		private decimal _TaxDiscountAmount;
		private decimal _TotalAmount;
		private decimal _TotalPaymentReceived;
		private string _FraudRiskGateway;
		private decimal? _FraudScore;
		private int? _PreferredUserPaymentID;
		private string _CouponCodes;
		/// <summary>
		/// Holds a live XElement rather than a string. Edits made inside the element do not pass
		/// through the property setter.
		/// </summary>
		private XElement _DynamicFormResult;
		private string _AdminNotes;
		private string _UserHostAddress;
		private DateTime _CreateDate;
		private DateTime _UpdateDate;
		private byte[] _RowVersion;
		/// <summary>
		/// Relationship containers are not serialized. After deserialization they start empty or
		/// unloaded rather than holding the original related rows.
		/// </summary>
		[NonSerialized]
		private EntityRef<SalesOrder> _ParentSalesOrder;
		[NonSerialized]
		private EntitySet<SalesOrderDetail> _SalesOrderDetails;
		[NonSerialized]
		private EntitySet<SalesPayment> _SalesPayments;
		[NonSerialized]
		private EntitySet<SalesOrder> _SalesOrders;
		[NonSerialized]
		private EntitySet<FundHistory> _FundHistories;

		/// <summary>
		/// Excluded from binary serialization so subscribers are not carried along.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangingEventHandler PropertyChanging;

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The attach and detach callbacks also call this, so adding or removing a related row
		/// marks this order as about to change.
		/// </summary>
		public virtual void SendPropertyChanging()
		{
			if (PropertyChanging != null)
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Raised after a write with the property name. ParentSalesOrder raises it under its own
		/// name only, not under ParentSalesOrderID.
		/// </summary>
		public virtual void SendPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// All setup lives in Initialize so deserialization can repeat it.
		/// </summary>
		public SalesOrder()
		{
			Initialize();
		}

		/// <summary>
		/// Must run before any relationship property is used: until it does, the EntitySet fields
		/// are null and the collection getters return null.
		/// </summary>
		private void Initialize()
		{
			// A default EntityRef is unloaded and unassigned. That lets ParentSalesOrderID be set
			// freely until ParentSalesOrder is touched.
			_ParentSalesOrder = default(EntityRef<SalesOrder>);
			// Each set is built with this order's attach and detach callbacks. Adding an item to a
			// collection therefore also points that item back at this order.
			_SalesOrderDetails = new EntitySet<SalesOrderDetail>(attach_SalesOrderDetails, detach_SalesOrderDetails);
			_SalesPayments = new EntitySet<SalesPayment>(attach_SalesPayments, detach_SalesPayments);
			_SalesOrders = new EntitySet<SalesOrder>(attach_SalesOrders, detach_SalesOrders);
			_FundHistories = new EntitySet<FundHistory>(attach_FundHistories, detach_FundHistories);
			// Runs last so that an OnCreated implementation sees the relationship containers
			// already built.
			OnCreated();
		}

		partial void OnCreated();

		/// <summary>
		/// IDENTITY key copied back after insert; it reads 0 on a new order. Child rows match on
		/// it, and ParentSalesOrder copies it into children at the moment of assignment.
		/// </summary>
		[Column(Storage = "_SalesOrderID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int SalesOrderID
		{
			get
			{
				return _SalesOrderID;
			}
			set
			{
				if (_SalesOrderID != value)
				{
					SendPropertyChanging();
					_SalesOrderID = value;
					SendPropertyChanged("SalesOrderID");
				}
			}
		}

		/// <summary>
		/// Required column. This class never generates it, so callers must supply a value.
		/// </summary>
		[Column(Storage = "_SalesOrderGUID", DbType = "UniqueIdentifier NOT NULL", CanBeNull = false)]
		[DataMember(Order = 2)]
		public Guid SalesOrderGUID
		{
			get
			{
				return _SalesOrderGUID;
			}
			set
			{
				if (_SalesOrderGUID != value)
				{
					SendPropertyChanging();
					_SalesOrderGUID = value;
					SendPropertyChanged("SalesOrderGUID");
				}
			}
		}

		/// <summary>
		/// Non-nullable, so an unset value is stored as 0.
		/// </summary>
		[Column(Storage = "_PortalID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 3)]
		public int PortalID
		{
			get
			{
				return _PortalID;
			}
			set
			{
				if (_PortalID != value)
				{
					SendPropertyChanging();
					_PortalID = value;
					SendPropertyChanged("PortalID");
				}
			}
		}

		[Column(Storage = "_ParentSalesOrderID", DbType = "Int")]
		[DataMember(Order = 4)]
		public int? ParentSalesOrderID
		{
			get
			{
				return _ParentSalesOrderID;
			}
			set
			{
				// For example, after ParentSalesOrder = null, setting ParentSalesOrderID = 5
				// throws, because null also counts as an assigned value.
				if (!object.Equals(_ParentSalesOrderID, value))
				{
					// While ParentSalesOrder is loaded or assigned, the key is set through it.
					if (_ParentSalesOrder.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					SendPropertyChanging();
					_ParentSalesOrderID = value;
					SendPropertyChanged("ParentSalesOrderID");
				}
			}
		}

		/// <summary>
		/// The nullable ID columns that follow have no associations in this class. They are plain
		/// numbers with no loaded entities behind them.
		/// </summary>
		[Column(Storage = "_SellerID", DbType = "Int")]
		[DataMember(Order = 5)]
		public int? SellerID
		{
			get
			{
				return _SellerID;
			}
			set
			{
				if (!object.Equals(_SellerID, value))
				{
					SendPropertyChanging();
					_SellerID = value;
					SendPropertyChanged("SellerID");
				}
			}
		}

		[Column(Storage = "_VendorID", DbType = "Int")]
		[DataMember(Order = 6)]
		public int? VendorID
		{
			get
			{
				return _VendorID;
			}
			set
			{
				if (!object.Equals(_VendorID, value))
				{
					SendPropertyChanging();
					_VendorID = value;
					SendPropertyChanged("VendorID");
				}
			}
		}

		[Column(Storage = "_WarehouseID", DbType = "Int")]
		[DataMember(Order = 7)]
		public int? WarehouseID
		{
			get
			{
				return _WarehouseID;
			}
			set
			{
				if (!object.Equals(_WarehouseID, value))
				{
					SendPropertyChanging();
					_WarehouseID = value;
					SendPropertyChanged("WarehouseID");
				}
			}
		}

		[Column(Storage = "_UserID", DbType = "Int")]
		[DataMember(Order = 8)]
		public int? UserID
		{
			get
			{
				return _UserID;
			}
			set
			{
				if (!object.Equals(_UserID, value))
				{
					SendPropertyChanging();
					_UserID = value;
					SendPropertyChanged("UserID");
				}
			}
		}

		[Column(Storage = "_WishListID", DbType = "Int")]
		[DataMember(Order = 9)]
		public int? WishListID
		{
			get
			{
				return _WishListID;
			}
			set
			{
				if (!object.Equals(_WishListID, value))
				{
					SendPropertyChanging();
					_WishListID = value;
					SendPropertyChanged("WishListID");
				}
			}
		}

		[Column(Storage = "_AffiliateID", DbType = "Int")]
		[DataMember(Order = 10)]
		public int? AffiliateID
		{
			get
			{
				return _AffiliateID;
			}
			set
			{
				if (!object.Equals(_AffiliateID, value))
				{
					SendPropertyChanging();
					_AffiliateID = value;
					SendPropertyChanged("AffiliateID");
				}
			}
		}

		/// <summary>
		/// Stored as given; nothing here generates it or checks that it is unique.
		/// </summary>
		[Column(Storage = "_SalesOrderNumber", DbType = "NVarChar(256)")]
		[DataMember(Order = 11)]
		public string SalesOrderNumber
		{
			get
			{
				return _SalesOrderNumber;
			}
			set
			{
				if (_SalesOrderNumber != value)
				{
					SendPropertyChanging();
					_SalesOrderNumber = value;
					SendPropertyChanged("SalesOrderNumber");
				}
			}
		}

		[Column(Storage = "_PurchaseOrderNumber", DbType = "NVarChar(256)")]
		[DataMember(Order = 12)]
		public string PurchaseOrderNumber
		{
			get
			{
				return _PurchaseOrderNumber;
			}
			set
			{
				if (_PurchaseOrderNumber != value)
				{
					SendPropertyChanging();
					_PurchaseOrderNumber = value;
					SendPropertyChanged("PurchaseOrderNumber");
				}
			}
		}

		/// <summary>
		/// DateTime equality compares ticks and ignores Kind, so a value with the same ticks but a
		/// different Kind raises no change.
		/// </summary>
		[Column(Storage = "_OrderDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 13)]
		public DateTime OrderDate
		{
			get
			{
				return _OrderDate;
			}
			set
			{
				if (_OrderDate != value)
				{
					SendPropertyChanging();
					_OrderDate = value;
					SendPropertyChanged("OrderDate");
				}
			}
		}

		/// <summary>
		/// Where the order was taken (SalesOrderOriginType): the storefront, a walk-in sale, a recurring order...
		/// </summary>
		[Column(Storage = "_Origin", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 74)]
		public int Origin
		{
			// DataMember Order 74 puts Origin after RowVersion in serialized output, even though
			// it is declared here.
			get
			{
				return _Origin;
			}
			set
			{
				if (_Origin != value)
				{
					SendPropertyChanging();
					_Origin = value;
					SendPropertyChanged("Origin");
				}
			}
		}

		/// <summary>
		/// Raw int with no range check in the setter.
		/// </summary>
		[Column(Storage = "_Status", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 14)]
		public int Status
		{
			get
			{
				return _Status;
			}
			set
			{
				if (_Status != value)
				{
					SendPropertyChanging();
					_Status = value;
					SendPropertyChanged("Status");
				}
			}
		}

		/// <summary>
		/// Stored independently; no setter here derives it from SalesPayments or
		/// TotalPaymentReceived.
		/// </summary>
		[Column(Storage = "_SalesPaymentStatus", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 15)]
		public int SalesPaymentStatus
		{
			get
			{
				return _SalesPaymentStatus;
			}
			set
			{
				if (_SalesPaymentStatus != value)
				{
					SendPropertyChanging();
					_SalesPaymentStatus = value;
					SendPropertyChanged("SalesPaymentStatus");
				}
			}
		}

		/// <summary>
		/// Only a stored flag: no setter in this class checks it before writing.
		/// </summary>
		[Column(Storage = "_OrderLocked", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 16)]
		public bool OrderLocked
		{
			get
			{
				return _OrderLocked;
			}
			set
			{
				if (_OrderLocked != value)
				{
					SendPropertyChanging();
					_OrderLocked = value;
					SendPropertyChanged("OrderLocked");
				}
			}
		}

		[Column(Storage = "_CultureCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 17)]
		public string CultureCode
		{
			get
			{
				return _CultureCode;
			}
			set
			{
				if (_CultureCode != value)
				{
					SendPropertyChanging();
					_CultureCode = value;
					SendPropertyChanged("CultureCode");
				}
			}
		}

		[Column(Storage = "_CurrencyCultureCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 18)]
		public string CurrencyCultureCode
		{
			get
			{
				return _CurrencyCultureCode;
			}
			set
			{
				if (_CurrencyCultureCode != value)
				{
					SendPropertyChanging();
					_CurrencyCultureCode = value;
					SendPropertyChanged("CurrencyCultureCode");
				}
			}
		}

		/// <summary>
		/// The column keeps four decimal places. The setter compares the full decimal, so 1.23450
		/// and 1.2345 count as equal.
		/// </summary>
		[Column(Storage = "_ExchangeRate", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 19)]
		public decimal ExchangeRate
		{
			get
			{
				return _ExchangeRate;
			}
			set
			{
				if (_ExchangeRate != value)
				{
					SendPropertyChanging();
					_ExchangeRate = value;
					SendPropertyChanged("ExchangeRate");
				}
			}
		}

		/// <summary>
		/// Billing fields are plain strings up to 256 characters in the database. The setters
		/// neither check length nor copy values to the shipping fields.
		/// </summary>
		[Column(Storage = "_BillingCompany", DbType = "NVarChar(256)")]
		[DataMember(Order = 20)]
		public string BillingCompany
		{
			get
			{
				return _BillingCompany;
			}
			set
			{
				if (_BillingCompany != value)
				{
					SendPropertyChanging();
					_BillingCompany = value;
					SendPropertyChanged("BillingCompany");
				}
			}
		}

		[Column(Storage = "_BillingFirstName", DbType = "NVarChar(256)")]
		[DataMember(Order = 21)]
		public string BillingFirstName
		{
			get
			{
				return _BillingFirstName;
			}
			set
			{
				if (_BillingFirstName != value)
				{
					SendPropertyChanging();
					_BillingFirstName = value;
					SendPropertyChanged("BillingFirstName");
				}
			}
		}

		[Column(Storage = "_BillingLastName", DbType = "NVarChar(256)")]
		[DataMember(Order = 22)]
		public string BillingLastName
		{
			get
			{
				return _BillingLastName;
			}
			set
			{
				if (_BillingLastName != value)
				{
					SendPropertyChanging();
					_BillingLastName = value;
					SendPropertyChanged("BillingLastName");
				}
			}
		}

		[Column(Storage = "_BillingStreet", DbType = "NVarChar(256)")]
		[DataMember(Order = 23)]
		public string BillingStreet
		{
			get
			{
				return _BillingStreet;
			}
			set
			{
				if (_BillingStreet != value)
				{
					SendPropertyChanging();
					_BillingStreet = value;
					SendPropertyChanged("BillingStreet");
				}
			}
		}

		[Column(Storage = "_BillingUnit", DbType = "NVarChar(256)")]
		[DataMember(Order = 24)]
		public string BillingUnit
		{
			get
			{
				return _BillingUnit;
			}
			set
			{
				if (_BillingUnit != value)
				{
					SendPropertyChanging();
					_BillingUnit = value;
					SendPropertyChanged("BillingUnit");
				}
			}
		}

		[Column(Storage = "_BillingDistrict", DbType = "NVarChar(256)")]
		[DataMember(Order = 25)]
		public string BillingDistrict
		{
			get
			{
				return _BillingDistrict;
			}
			set
			{
				if (_BillingDistrict != value)
				{
					SendPropertyChanging();
					_BillingDistrict = value;
					SendPropertyChanged("BillingDistrict");
				}
			}
		}

		[Column(Storage = "_BillingCity", DbType = "NVarChar(256)")]
		[DataMember(Order = 26)]
		public string BillingCity
		{
			get
			{
				return _BillingCity;
			}
			set
			{
				if (_BillingCity != value)
				{
					SendPropertyChanging();
					_BillingCity = value;
					SendPropertyChanged("BillingCity");
				}
			}
		}

		[Column(Storage = "_BillingSubdivisionCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 27)]
		public string BillingSubdivisionCode
		{
			get
			{
				return _BillingSubdivisionCode;
			}
			set
			{
				if (_BillingSubdivisionCode != value)
				{
					SendPropertyChanging();
					_BillingSubdivisionCode = value;
					SendPropertyChanged("BillingSubdivisionCode");
				}
			}
		}

		[Column(Storage = "_BillingPostalCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 28)]
		public string BillingPostalCode
		{
			get
			{
				return _BillingPostalCode;
			}
			set
			{
				if (_BillingPostalCode != value)
				{
					SendPropertyChanging();
					_BillingPostalCode = value;
					SendPropertyChanged("BillingPostalCode");
				}
			}
		}

		[Column(Storage = "_BillingCountryCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 29)]
		public string BillingCountryCode
		{
			get
			{
				return _BillingCountryCode;
			}
			set
			{
				if (_BillingCountryCode != value)
				{
					SendPropertyChanging();
					_BillingCountryCode = value;
					SendPropertyChanged("BillingCountryCode");
				}
			}
		}

		[Column(Storage = "_BillingEmail", DbType = "NVarChar(256)")]
		[DataMember(Order = 30)]
		public string BillingEmail
		{
			get
			{
				return _BillingEmail;
			}
			set
			{
				if (_BillingEmail != value)
				{
					SendPropertyChanging();
					_BillingEmail = value;
					SendPropertyChanged("BillingEmail");
				}
			}
		}

		[Column(Storage = "_BillingPhone", DbType = "NVarChar(256)")]
		[DataMember(Order = 31)]
		public string BillingPhone
		{
			get
			{
				return _BillingPhone;
			}
			set
			{
				if (_BillingPhone != value)
				{
					SendPropertyChanging();
					_BillingPhone = value;
					SendPropertyChanged("BillingPhone");
				}
			}
		}

		/// <summary>
		/// Independent of the billing fields and of RequireShipping; each is set on its own.
		/// </summary>
		[Column(Storage = "_ShippingCompany", DbType = "NVarChar(256)")]
		[DataMember(Order = 32)]
		public string ShippingCompany
		{
			get
			{
				return _ShippingCompany;
			}
			set
			{
				if (_ShippingCompany != value)
				{
					SendPropertyChanging();
					_ShippingCompany = value;
					SendPropertyChanged("ShippingCompany");
				}
			}
		}

		[Column(Storage = "_ShippingFirstName", DbType = "NVarChar(256)")]
		[DataMember(Order = 33)]
		public string ShippingFirstName
		{
			get
			{
				return _ShippingFirstName;
			}
			set
			{
				if (_ShippingFirstName != value)
				{
					SendPropertyChanging();
					_ShippingFirstName = value;
					SendPropertyChanged("ShippingFirstName");
				}
			}
		}

		[Column(Storage = "_ShippingLastName", DbType = "NVarChar(256)")]
		[DataMember(Order = 34)]
		public string ShippingLastName
		{
			get
			{
				return _ShippingLastName;
			}
			set
			{
				if (_ShippingLastName != value)
				{
					SendPropertyChanging();
					_ShippingLastName = value;
					SendPropertyChanged("ShippingLastName");
				}
			}
		}

		[Column(Storage = "_ShippingStreet", DbType = "NVarChar(256)")]
		[DataMember(Order = 35)]
		public string ShippingStreet
		{
			get
			{
				return _ShippingStreet;
			}
			set
			{
				if (_ShippingStreet != value)
				{
					SendPropertyChanging();
					_ShippingStreet = value;
					SendPropertyChanged("ShippingStreet");
				}
			}
		}

		[Column(Storage = "_ShippingUnit", DbType = "NVarChar(256)")]
		[DataMember(Order = 36)]
		public string ShippingUnit
		{
			get
			{
				return _ShippingUnit;
			}
			set
			{
				if (_ShippingUnit != value)
				{
					SendPropertyChanging();
					_ShippingUnit = value;
					SendPropertyChanged("ShippingUnit");
				}
			}
		}

		[Column(Storage = "_ShippingDistrict", DbType = "NVarChar(256)")]
		[DataMember(Order = 37)]
		public string ShippingDistrict
		{
			get
			{
				return _ShippingDistrict;
			}
			set
			{
				if (_ShippingDistrict != value)
				{
					SendPropertyChanging();
					_ShippingDistrict = value;
					SendPropertyChanged("ShippingDistrict");
				}
			}
		}

		[Column(Storage = "_ShippingCity", DbType = "NVarChar(256)")]
		[DataMember(Order = 38)]
		public string ShippingCity
		{
			get
			{
				return _ShippingCity;
			}
			set
			{
				if (_ShippingCity != value)
				{
					SendPropertyChanging();
					_ShippingCity = value;
					SendPropertyChanged("ShippingCity");
				}
			}
		}

		[Column(Storage = "_ShippingSubdivisionCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 39)]
		public string ShippingSubdivisionCode
		{
			get
			{
				return _ShippingSubdivisionCode;
			}
			set
			{
				if (_ShippingSubdivisionCode != value)
				{
					SendPropertyChanging();
					_ShippingSubdivisionCode = value;
					SendPropertyChanged("ShippingSubdivisionCode");
				}
			}
		}

		[Column(Storage = "_ShippingPostalCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 40)]
		public string ShippingPostalCode
		{
			get
			{
				return _ShippingPostalCode;
			}
			set
			{
				if (_ShippingPostalCode != value)
				{
					SendPropertyChanging();
					_ShippingPostalCode = value;
					SendPropertyChanged("ShippingPostalCode");
				}
			}
		}

		[Column(Storage = "_ShippingCountryCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 41)]
		public string ShippingCountryCode
		{
			get
			{
				return _ShippingCountryCode;
			}
			set
			{
				if (_ShippingCountryCode != value)
				{
					SendPropertyChanging();
					_ShippingCountryCode = value;
					SendPropertyChanged("ShippingCountryCode");
				}
			}
		}

		[Column(Storage = "_ShippingEmail", DbType = "NVarChar(256)")]
		[DataMember(Order = 42)]
		public string ShippingEmail
		{
			get
			{
				return _ShippingEmail;
			}
			set
			{
				if (_ShippingEmail != value)
				{
					SendPropertyChanging();
					_ShippingEmail = value;
					SendPropertyChanged("ShippingEmail");
				}
			}
		}

		[Column(Storage = "_ShippingPhone", DbType = "NVarChar(256)")]
		[DataMember(Order = 43)]
		public string ShippingPhone
		{
			get
			{
				return _ShippingPhone;
			}
			set
			{
				if (_ShippingPhone != value)
				{
					SendPropertyChanging();
					_ShippingPhone = value;
					SendPropertyChanged("ShippingPhone");
				}
			}
		}

		[Column(Storage = "_BusinessTaxNumber", DbType = "NVarChar(256)")]
		[DataMember(Order = 44)]
		public string BusinessTaxNumber
		{
			get
			{
				return _BusinessTaxNumber;
			}
			set
			{
				if (_BusinessTaxNumber != value)
				{
					SendPropertyChanging();
					_BusinessTaxNumber = value;
					SendPropertyChanged("BusinessTaxNumber");
				}
			}
		}

		/// <summary>
		/// Non-nullable bit that defaults to false on a new order.
		/// </summary>
		[Column(Storage = "_RequireShipping", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 45)]
		public bool RequireShipping
		{
			get
			{
				return _RequireShipping;
			}
			set
			{
				if (_RequireShipping != value)
				{
					SendPropertyChanging();
					_RequireShipping = value;
					SendPropertyChanged("RequireShipping");
				}
			}
		}

		/// <summary>
		/// Nullable key with no association in this class. Null is stored as SQL NULL.
		/// </summary>
		[Column(Storage = "_ShippingMethodID", DbType = "Int")]
		[DataMember(Order = 46)]
		public int? ShippingMethodID
		{
			get
			{
				return _ShippingMethodID;
			}
			set
			{
				if (!object.Equals(_ShippingMethodID, value))
				{
					SendPropertyChanging();
					_ShippingMethodID = value;
					SendPropertyChanged("ShippingMethodID");
				}
			}
		}

		[Column(Storage = "_ShippingUniversalServiceName", DbType = "NVarChar(256)")]
		[DataMember(Order = 47)]
		public string ShippingUniversalServiceName
		{
			get
			{
				return _ShippingUniversalServiceName;
			}
			set
			{
				if (_ShippingUniversalServiceName != value)
				{
					SendPropertyChanging();
					_ShippingUniversalServiceName = value;
					SendPropertyChanged("ShippingUniversalServiceName");
				}
			}
		}

		[Column(Storage = "_HandlingMethodID", DbType = "Int")]
		[DataMember(Order = 48)]
		public int? HandlingMethodID
		{
			get
			{
				return _HandlingMethodID;
			}
			set
			{
				if (!object.Equals(_HandlingMethodID, value))
				{
					SendPropertyChanging();
					_HandlingMethodID = value;
					SendPropertyChanged("HandlingMethodID");
				}
			}
		}

		/// <summary>
		/// Every amount column is Decimal(19,4) NOT NULL, so money values start at 0 on a new order
		/// and keep four decimal places when stored.
		/// </summary>
		[Column(Storage = "_SubTotalAmount", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 49)]
		public decimal SubTotalAmount
		{
			get
			{
				return _SubTotalAmount;
			}
			set
			{
				if (_SubTotalAmount != value)
				{
					SendPropertyChanging();
					_SubTotalAmount = value;
					SendPropertyChanged("SubTotalAmount");
				}
			}
		}

		[Column(Storage = "_ShippingAmount", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 50)]
		public decimal ShippingAmount
		{
			get
			{
				return _ShippingAmount;
			}
			set
			{
				if (_ShippingAmount != value)
				{
					SendPropertyChanging();
					_ShippingAmount = value;
					SendPropertyChanged("ShippingAmount");
				}
			}
		}

		[Column(Storage = "_ShippingDiscountAmount", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 51)]
		public decimal ShippingDiscountAmount
		{
			get
			{
				return _ShippingDiscountAmount;
			}
			set
			{
				if (_ShippingDiscountAmount != value)
				{
					SendPropertyChanging();
					_ShippingDiscountAmount = value;
					SendPropertyChanged("ShippingDiscountAmount");
				}
			}
		}

		[Column(Storage = "_HandlingAmount", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 52)]
		public decimal HandlingAmount
		{
			get
			{
				return _HandlingAmount;
			}
			set
			{
				if (_HandlingAmount != value)
				{
					SendPropertyChanging();
					_HandlingAmount = value;
					SendPropertyChanged("HandlingAmount");
				}
			}
		}

		[Column(Storage = "_HandlingDiscountAmount", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 53)]
		public decimal HandlingDiscountAmount
		{
			get
			{
				return _HandlingDiscountAmount;
			}
			set
			{
				if (_HandlingDiscountAmount != value)
				{
					SendPropertyChanging();
					_HandlingDiscountAmount = value;
					SendPropertyChanged("HandlingDiscountAmount");
				}
			}
		}

		[Column(Storage = "_ShippingTaxAmount", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 54)]
		public decimal ShippingTaxAmount
		{
			get
			{
				return _ShippingTaxAmount;
			}
			set
			{
				if (_ShippingTaxAmount != value)
				{
					SendPropertyChanging();
					_ShippingTaxAmount = value;
					SendPropertyChanged("ShippingTaxAmount");
				}
			}
		}

		[Column(Storage = "_HandlingTaxAmount", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 55)]
		public decimal HandlingTaxAmount
		{
			get
			{
				return _HandlingTaxAmount;
			}
			set
			{
				if (_HandlingTaxAmount != value)
				{
					SendPropertyChanging();
					_HandlingTaxAmount = value;
					SendPropertyChanged("HandlingTaxAmount");
				}
			}
		}

		/// <summary>
		/// The five tax amounts are separate columns. Nothing here adds them up.
		/// </summary>
		[Column(Storage = "_TaxAmount1", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 56)]
		public decimal TaxAmount1
		{
			get
			{
				return _TaxAmount1;
			}
			set
			{
				if (_TaxAmount1 != value)
				{
					SendPropertyChanging();
					_TaxAmount1 = value;
					SendPropertyChanged("TaxAmount1");
				}
			}
		}

		[Column(Storage = "_TaxAmount2", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 57)]
		public decimal TaxAmount2
		{
			get
			{
				return _TaxAmount2;
			}
			set
			{
				if (_TaxAmount2 != value)
				{
					SendPropertyChanging();
					_TaxAmount2 = value;
					SendPropertyChanged("TaxAmount2");
				}
			}
		}

		[Column(Storage = "_TaxAmount3", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 58)]
		public decimal TaxAmount3
		{
			get
			{
				return _TaxAmount3;
			}
			set
			{
				if (_TaxAmount3 != value)
				{
					SendPropertyChanging();
					_TaxAmount3 = value;
					SendPropertyChanged("TaxAmount3");
				}
			}
		}

		[Column(Storage = "_TaxAmount4", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 59)]
		public decimal TaxAmount4
		{
			get
			{
				return _TaxAmount4;
			}
			set
			{
				if (_TaxAmount4 != value)
				{
					SendPropertyChanging();
					_TaxAmount4 = value;
					SendPropertyChanged("TaxAmount4");
				}
			}
		}

		[Column(Storage = "_TaxAmount5", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 60)]
		public decimal TaxAmount5
		{
			get
			{
				return _TaxAmount5;
			}
			set
			{
				if (_TaxAmount5 != value)
				{
					SendPropertyChanging();
					_TaxAmount5 = value;
					SendPropertyChanged("TaxAmount5");
				}
			}
		}

		[Column(Storage = "_TaxDiscountAmount", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 61)]
		public decimal TaxDiscountAmount
		{
			get
			{
				return _TaxDiscountAmount;
			}
			set
			{
				if (_TaxDiscountAmount != value)
				{
					SendPropertyChanging();
					_TaxDiscountAmount = value;
					SendPropertyChanged("TaxDiscountAmount");
				}
			}
		}

		/// <summary>
		/// Stored, not computed: none of the amount setters recompute the total, so callers must
		/// keep it consistent with the parts.
		/// </summary>
		[Column(Storage = "_TotalAmount", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 62)]
		public decimal TotalAmount
		{
			get
			{
				return _TotalAmount;
			}
			set
			{
				if (_TotalAmount != value)
				{
					SendPropertyChanging();
					_TotalAmount = value;
					SendPropertyChanged("TotalAmount");
				}
			}
		}

		/// <summary>
		/// Stored as assigned; adding a SalesPayment does not change it.
		/// </summary>
		[Column(Storage = "_TotalPaymentReceived", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 63)]
		public decimal TotalPaymentReceived
		{
			get
			{
				return _TotalPaymentReceived;
			}
			set
			{
				if (_TotalPaymentReceived != value)
				{
					SendPropertyChanging();
					_TotalPaymentReceived = value;
					SendPropertyChanged("TotalPaymentReceived");
				}
			}
		}

		[Column(Storage = "_FraudRiskGateway", DbType = "NVarChar(256)")]
		[DataMember(Order = 64)]
		public string FraudRiskGateway
		{
			get
			{
				return _FraudRiskGateway;
			}
			set
			{
				if (_FraudRiskGateway != value)
				{
					SendPropertyChanging();
					_FraudRiskGateway = value;
					SendPropertyChanged("FraudRiskGateway");
				}
			}
		}

		/// <summary>
		/// Nullable, so null can be stored apart from a score of 0.
		/// </summary>
		[Column(Storage = "_FraudScore", DbType = "Decimal(19,4)")]
		[DataMember(Order = 65)]
		public decimal? FraudScore
		{
			get
			{
				return _FraudScore;
			}
			set
			{
				if (!object.Equals(_FraudScore, value))
				{
					SendPropertyChanging();
					_FraudScore = value;
					SendPropertyChanged("FraudScore");
				}
			}
		}

		[Column(Storage = "_PreferredUserPaymentID", DbType = "Int")]
		[DataMember(Order = 66)]
		public int? PreferredUserPaymentID
		{
			get
			{
				return _PreferredUserPaymentID;
			}
			set
			{
				if (!object.Equals(_PreferredUserPaymentID, value))
				{
					SendPropertyChanging();
					_PreferredUserPaymentID = value;
					SendPropertyChanged("PreferredUserPaymentID");
				}
			}
		}

		[Column(Storage = "_CouponCodes", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 67)]
		public string CouponCodes
		{
			get
			{
				return _CouponCodes;
			}
			set
			{
				if (_CouponCodes != value)
				{
					SendPropertyChanging();
					_CouponCodes = value;
					SendPropertyChanged("CouponCodes");
				}
			}
		}

		/// <summary>
		/// Xml column. UpdateCheck.Never keeps it out of the concurrency comparison on update,
		/// leaving that comparison to RowVersion.
		/// </summary>
		[Column(Storage = "_DynamicFormResult", DbType = "Xml", UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 68)]
		public XElement DynamicFormResult
		{
			get
			{
				return _DynamicFormResult;
			}
			set
			{
				// XElement equality is by reference, so assigning a different element with
				// identical content still counts as a change.
				if (!object.Equals(_DynamicFormResult, value))
				{
					SendPropertyChanging();
					_DynamicFormResult = value;
					SendPropertyChanged("DynamicFormResult");
				}
			}
		}

		[Column(Storage = "_AdminNotes", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 69)]
		public string AdminNotes
		{
			get
			{
				return _AdminNotes;
			}
			set
			{
				if (_AdminNotes != value)
				{
					SendPropertyChanging();
					_AdminNotes = value;
					SendPropertyChanged("AdminNotes");
				}
			}
		}

		[Column(Storage = "_UserHostAddress", DbType = "NVarChar(256)")]
		[DataMember(Order = 70)]
		public string UserHostAddress
		{
			get
			{
				return _UserHostAddress;
			}
			set
			{
				if (_UserHostAddress != value)
				{
					SendPropertyChanging();
					_UserHostAddress = value;
					SendPropertyChanged("UserHostAddress");
				}
			}
		}

		[Column(Storage = "_CreateDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 71)]
		public DateTime CreateDate
		{
			get
			{
				return _CreateDate;
			}
			set
			{
				if (_CreateDate != value)
				{
					SendPropertyChanging();
					_CreateDate = value;
					SendPropertyChanged("CreateDate");
				}
			}
		}

		[Column(Storage = "_UpdateDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 72)]
		public DateTime UpdateDate
		{
			get
			{
				return _UpdateDate;
			}
			set
			{
				if (_UpdateDate != value)
				{
					SendPropertyChanging();
					_UpdateDate = value;
					SendPropertyChanged("UpdateDate");
				}
			}
		}

		/// <summary>
		/// Database row version used for optimistic concurrency and reloaded after every insert and
		/// update. It should not be set by callers.
		/// </summary>
		[Column(Storage = "_RowVersion", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", CanBeNull = false, IsDbGenerated = true, IsVersion = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 73)]
		public byte[] RowVersion
		{
			get
			{
				return _RowVersion;
			}
			set
			{
				if (!object.Equals(_RowVersion, value))
				{
					SendPropertyChanging();
					_RowVersion = value;
					SendPropertyChanged("RowVersion");
				}
			}
		}

		/// <summary>
		/// Has no DataMember, so it is not serialized. It shares its association name with
		/// SalesOrders, which makes the two properties opposite ends of one parent and child link.
		/// </summary>
		[Association(Name = "SalesOrder_SalesOrder_ParentSalesOrder", Storage = "_ParentSalesOrder", ThisKey = "ParentSalesOrderID", OtherKey = "SalesOrderID", IsForeignKey = true)]
		public SalesOrder ParentSalesOrder
		{
			get
			{
				return _ParentSalesOrder.Entity;
			}
			set
			{
				// Read before anything changes so the old parent's collection can be updated.
				SalesOrder previousValue = _ParentSalesOrder.Entity;
				// The cast forces a reference comparison. The second test lets a first assignment
				// run even when it is null: ParentSalesOrderID = 5 followed by ParentSalesOrder =
				// null on a new order clears the key to null.
				if ((object)previousValue != value || !_ParentSalesOrder.HasLoadedOrAssignedValue)
				{
					SendPropertyChanging();
					// The reference is cleared before Remove. Remove calls detach_SalesOrders,
					// which assigns null back to this property; that re-entry finds no change and
					// returns instead of recursing.
					if (previousValue != null)
					{
						_ParentSalesOrder.Entity = null;
						previousValue.SalesOrders.Remove(this);
					}
					// Set before Add for the same reason: the attach callback assigns this same
					// parent again and finds nothing to do.
					_ParentSalesOrder.Entity = value;
					if (value != null)
					{
						value.SalesOrders.Add(this);
						// Moving an order from parent P (ID 5) to Q (ID 9) removes it from
						// P.SalesOrders, adds it to Q.SalesOrders and leaves the key at 9. A
						// parent not yet inserted gives 0 here.
						_ParentSalesOrderID = value.SalesOrderID;
					}
					else
					{
						// Written to the field directly, so the ParentSalesOrderID guard does not
						// fire and only a ParentSalesOrder change is reported.
						_ParentSalesOrderID = null;
					}
					SendPropertyChanged("ParentSalesOrder");
				}
			}
		}

		/// <summary>
		/// Lines of this order, matched on SalesOrderID. Not serialized, so a deserialized order
		/// starts with this set empty.
		/// </summary>
		[Association(Name = "SalesOrder_SalesOrderDetail_SalesOrder", Storage = "_SalesOrderDetails", ThisKey = "SalesOrderID", OtherKey = "SalesOrderID")]
		public EntitySet<SalesOrderDetail> SalesOrderDetails
		{
			get
			{
				return _SalesOrderDetails;
			}
			set
			{
				// Assign replaces the contents, which runs detach for items removed and attach for
				// items added. The set object itself is never swapped.
				_SalesOrderDetails.Assign(value);
			}
		}

		/// <summary>
		/// Points the new detail's SalesOrder at this order so the child side agrees with the
		/// collection.
		/// </summary>
		private void attach_SalesOrderDetails(SalesOrderDetail entity)
		{
			SendPropertyChanging();
			entity.SalesOrder = this;
		}

		/// <summary>
		/// Clears the detail's SalesOrder when it leaves the collection.
		/// </summary>
		private void detach_SalesOrderDetails(SalesOrderDetail entity)
		{
			SendPropertyChanging();
			entity.SalesOrder = null;
		}

		/// <summary>
		/// Payments matched on SalesOrderID; handled like the detail lines.
		/// </summary>
		[Association(Name = "SalesOrder_SalesPayment_SalesOrder", Storage = "_SalesPayments", ThisKey = "SalesOrderID", OtherKey = "SalesOrderID")]
		public EntitySet<SalesPayment> SalesPayments
		{
			get
			{
				return _SalesPayments;
			}
			set
			{
				_SalesPayments.Assign(value);
			}
		}

		private void attach_SalesPayments(SalesPayment entity)
		{
			SendPropertyChanging();
			entity.SalesOrder = this;
		}

		private void detach_SalesPayments(SalesPayment entity)
		{
			SendPropertyChanging();
			entity.SalesOrder = null;
		}

		/// <summary>
		/// Child orders whose ParentSalesOrderID equals this order's ID. It is the other end of
		/// ParentSalesOrder.
		/// </summary>
		[Association(Name = "SalesOrder_SalesOrder_ParentSalesOrder", Storage = "_SalesOrders", ThisKey = "SalesOrderID", OtherKey = "ParentSalesOrderID")]
		public EntitySet<SalesOrder> SalesOrders
		{
			get
			{
				return _SalesOrders;
			}
			set
			{
				// Assign runs detach for each removed child and attach for each added child, so
				// their ParentSalesOrder references follow.
				_SalesOrders.Assign(value);
			}
		}

		/// <summary>
		/// Calls the child's ParentSalesOrder setter, which removes the child from any previous
		/// parent and sets its key. When reached from that setter's own Add, the setter finds this
		/// order already assigned and does nothing.
		/// </summary>
		private void attach_SalesOrders(SalesOrder entity)
		{
			SendPropertyChanging();
			entity.ParentSalesOrder = this;
		}

		/// <summary>
		/// Clears the child's parent link and key. When reached from the ParentSalesOrder setter,
		/// the reference is already null, so no further work happens.
		/// </summary>
		private void detach_SalesOrders(SalesOrder entity)
		{
			SendPropertyChanging();
			entity.ParentSalesOrder = null;
		}

		/// <summary>
		/// Fund history rows matched on SalesOrderID, linked back through each row's SalesOrder.
		/// </summary>
		[Association(Name = "SalesOrder_FundHistory_SalesOrder", Storage = "_FundHistories", ThisKey = "SalesOrderID", OtherKey = "SalesOrderID")]
		public EntitySet<FundHistory> FundHistories
		{
			get
			{
				return _FundHistories;
			}
			set
			{
				_FundHistories.Assign(value);
			}
		}

		private void attach_FundHistories(FundHistory entity)
		{
			SendPropertyChanging();
			entity.SalesOrder = this;
		}

		private void detach_FundHistories(FundHistory entity)
		{
			SendPropertyChanging();
			entity.SalesOrder = null;
		}

		/// <summary>
		/// Serializers skip the constructor, and the relationship fields are not serialized.
		/// Initialize recreates them before the members are filled, so a deserialized order has
		/// working, empty collections.
		/// </summary>
		[OnDeserializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
