/*
 * Maps one row of the dbo.SolmeTec_SalesOrderDetail table to an object for LINQ to SQL, and lets
 * the same object be serialized as a data contract. Every scalar setter does three things, and
 * only when the value actually differs: it raises PropertyChanging, writes the backing field, then
 * raises PropertyChanged. A DataContext's change tracker relies on this order. The reference
 * properties SalesOrder and ParentSalesOrderDetail, and the collections ChildSalesOrderDetails and
 * FundHistories, keep both ends of each link in step. Setting a reference moves this line between
 * the old and new owner's collections and copies the key. Adding or removing items in a collection
 * calls attach and detach callbacks that set the reference back. Association state is not
 * serialized, so Initialize must run both from the constructor and before deserialization.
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
	/// A line of an order; the parts of a bundle are child lines under ParentSalesOrderDetailID.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_SalesOrderDetail")]
	[DataContract]
	[Serializable]
	public partial class SalesOrderDetail : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance with an empty property name serves every PropertyChanging event, so
		/// a listener cannot tell from the arguments which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		/// <summary>
		/// Each Column attribute below names one of these fields as its Storage, so LINQ to SQL
		/// reads and writes the field directly when materializing a row, bypassing the setters and
		/// their notifications.
		/// </summary>
		private int _SalesOrderDetailID;
		private int _SalesOrderID;
		private int? _ParentSalesOrderDetailID;
		private int _ProductVariantID;
		private int? _ProductPartID;
		private XElement _ProductName;
		private XElement _ProductVariantName;
		private string _SKU;
		private int _Quantity;
		private int? _PartQuantity;
		private decimal _Price;
		private decimal _Amount;
		private decimal _DiscountAmount;
		private decimal _TotalAmount;
		private decimal _TaxAmount1;
		private decimal _TaxAmount2;
		private decimal _TaxAmount3;
		private decimal _TaxAmount4;
		private decimal _TaxAmount5;
		private int? _TaxClassID;
		private int _Status;
		private int _ShippingStatus;
		private bool _RequireShipping;
		private bool _IsGift;
		private bool _IsFree;
		private bool _IsRecurring;
		private bool _IsReplacement;
		private bool _Deferred;
		private bool _PromotionRequired;
		private int? _RecurringInterval;
		private int? _RecurringIntervalType;
		private int? _FrequencyInterval;
		private int? _FrequencyIntervalType;
		private DateTime? _BookingStartDate;
		private DateTime? _BookingStopDate;
		private DateTime? _IssueDate;
		private XElement _DynamicFormResult;
		private XElement _ProductVariantExtension;
		private DateTime _CreateDate;
		private DateTime _UpdateDate;
		/// <summary>
		/// Holds the SQL Server rowversion value that LINQ to SQL compares on update and delete to
		/// detect concurrent edits.
		/// </summary>
		private byte[] _RowVersion;
		/// <summary>
		/// The association holders are excluded from binary serialization and carry no DataMember,
		/// so a deserialized copy starts with an empty reference and empty sets rebuilt by
		/// Initialize.
		/// </summary>
		[NonSerialized]
		private EntityRef<SalesOrder> _SalesOrder;
		[NonSerialized]
		private EntityRef<SalesOrderDetail> _ParentSalesOrderDetail;
		[NonSerialized]
		private EntitySet<SalesOrderDetail> _ChildSalesOrderDetails;
		[NonSerialized]
		private EntitySet<FundHistory> _FundHistories;

		/// <summary>
		/// Subscribers are not serialized with the object, so after a round trip any change tracker
		/// must subscribe again.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangingEventHandler PropertyChanging;

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised before a field is overwritten, giving a tracker the chance to record the original
		/// values; it does nothing when there are no subscribers.
		/// </summary>
		public virtual void SendPropertyChanging()
		{
			if (PropertyChanging != null)
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Raised after the field is written, with a fresh argument object carrying the property
		/// name.
		/// </summary>
		public virtual void SendPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public SalesOrderDetail()
		{
			Initialize();
		}

		/// <summary>
		/// A default EntityRef reports no loaded or assigned value, which is what lets the first
		/// assignment to SalesOrder or ParentSalesOrderDetail pass the change check in their
		/// setters. The EntitySets are created with this instance's attach and detach callbacks so
		/// that collection edits update each item's back reference. OnCreated runs last so a
		/// partial implementation sees ready collections.
		/// </summary>
		private void Initialize()
		{
			_SalesOrder = default(EntityRef<SalesOrder>);
			_ParentSalesOrderDetail = default(EntityRef<SalesOrderDetail>);
			_ChildSalesOrderDetails = new EntitySet<SalesOrderDetail>(attach_ChildSalesOrderDetails, detach_ChildSalesOrderDetails);
			_FundHistories = new EntitySet<FundHistory>(attach_FundHistories, detach_FundHistories);
			OnCreated();
		}

		/// <summary>
		/// Partial hook with no body here; if no other part implements it, the compiler removes the
		/// call.
		/// </summary>
		partial void OnCreated();

		/// <summary>
		/// Database identity primary key; AutoSync.OnInsert reads the generated value back after
		/// insert, so a new, unsaved line holds 0 here.
		/// </summary>
		[Column(Storage = "_SalesOrderDetailID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int SalesOrderDetailID
		{
			get
			{
				return _SalesOrderDetailID;
			}
			set
			{
				// An assignment of the current value raises no events, so the tracker does not see
				// the line as modified.
				if (_SalesOrderDetailID != value)
				{
					SendPropertyChanging();
					_SalesOrderDetailID = value;
					SendPropertyChanged("SalesOrderDetailID");
				}
			}
		}

		[Column(Storage = "_SalesOrderID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 2)]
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
					// While SalesOrder is loaded or assigned, the key is set through it.
					if (_SalesOrder.HasLoadedOrAssignedValue)
					{
						// For example, after SalesOrder is set to an order with SalesOrderID 7,
						// assigning 8 here throws. Assigning 7 does nothing, because the
						// inequality test comes first.
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					SendPropertyChanging();
					_SalesOrderID = value;
					SendPropertyChanged("SalesOrderID");
				}
			}
		}

		[Column(Storage = "_ParentSalesOrderDetailID", DbType = "Int")]
		[DataMember(Order = 3)]
		public int? ParentSalesOrderDetailID
		{
			get
			{
				return _ParentSalesOrderDetailID;
			}
			set
			{
				// object.Equals treats two nulls as equal and compares the boxed values otherwise,
				// so null to null is a no-op while null to 5 raises both events.
				if (!object.Equals(_ParentSalesOrderDetailID, value))
				{
					// While ParentSalesOrderDetail is loaded or assigned, the key is set through it.
					if (_ParentSalesOrderDetail.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					SendPropertyChanging();
					_ParentSalesOrderDetailID = value;
					SendPropertyChanged("ParentSalesOrderDetailID");
				}
			}
		}

		[Column(Storage = "_ProductVariantID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 4)]
		public int ProductVariantID
		{
			get
			{
				return _ProductVariantID;
			}
			set
			{
				if (_ProductVariantID != value)
				{
					SendPropertyChanging();
					_ProductVariantID = value;
					SendPropertyChanged("ProductVariantID");
				}
			}
		}

		[Column(Storage = "_ProductPartID", DbType = "Int")]
		[DataMember(Order = 5)]
		public int? ProductPartID
		{
			get
			{
				return _ProductPartID;
			}
			set
			{
				if (!object.Equals(_ProductPartID, value))
				{
					SendPropertyChanging();
					_ProductPartID = value;
					SendPropertyChanged("ProductPartID");
				}
			}
		}

		/// <summary>
		/// XML columns are left out of the concurrency check. XElement equality is by reference, so
		/// editing an element in place and assigning the same instance raises no events; a new
		/// element must be assigned for the tracker to notice.
		/// </summary>
		[Column(Storage = "_ProductName", DbType = "Xml", UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 6)]
		public XElement ProductName
		{
			get
			{
				return _ProductName;
			}
			set
			{
				if (!object.Equals(_ProductName, value))
				{
					SendPropertyChanging();
					_ProductName = value;
					SendPropertyChanged("ProductName");
				}
			}
		}

		[Column(Storage = "_ProductVariantName", DbType = "Xml", UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 7)]
		public XElement ProductVariantName
		{
			get
			{
				return _ProductVariantName;
			}
			set
			{
				if (!object.Equals(_ProductVariantName, value))
				{
					SendPropertyChanging();
					_ProductVariantName = value;
					SendPropertyChanged("ProductVariantName");
				}
			}
		}

		[Column(Storage = "_SKU", DbType = "NVarChar(256)")]
		[DataMember(Order = 8)]
		public string SKU
		{
			get
			{
				return _SKU;
			}
			set
			{
				// String inequality compares contents, so assigning an equal but distinct string
				// is a no-op.
				if (_SKU != value)
				{
					SendPropertyChanging();
					_SKU = value;
					SendPropertyChanged("SKU");
				}
			}
		}

		[Column(Storage = "_Quantity", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 9)]
		public int Quantity
		{
			get
			{
				return _Quantity;
			}
			set
			{
				if (_Quantity != value)
				{
					SendPropertyChanging();
					_Quantity = value;
					SendPropertyChanged("Quantity");
				}
			}
		}

		[Column(Storage = "_PartQuantity", DbType = "Int")]
		[DataMember(Order = 10)]
		public int? PartQuantity
		{
			get
			{
				return _PartQuantity;
			}
			set
			{
				if (!object.Equals(_PartQuantity, value))
				{
					SendPropertyChanging();
					_PartQuantity = value;
					SendPropertyChanged("PartQuantity");
				}
			}
		}

		/// <summary>
		/// All money columns hold four decimal places; nothing in this class derives Amount,
		/// DiscountAmount, TotalAmount or the taxes from one another, so callers must keep them
		/// consistent.
		/// </summary>
		[Column(Storage = "_Price", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 11)]
		public decimal Price
		{
			get
			{
				return _Price;
			}
			set
			{
				if (_Price != value)
				{
					SendPropertyChanging();
					_Price = value;
					SendPropertyChanged("Price");
				}
			}
		}

		[Column(Storage = "_Amount", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 12)]
		public decimal Amount
		{
			get
			{
				return _Amount;
			}
			set
			{
				if (_Amount != value)
				{
					SendPropertyChanging();
					_Amount = value;
					SendPropertyChanged("Amount");
				}
			}
		}

		[Column(Storage = "_DiscountAmount", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 13)]
		public decimal DiscountAmount
		{
			get
			{
				return _DiscountAmount;
			}
			set
			{
				if (_DiscountAmount != value)
				{
					SendPropertyChanging();
					_DiscountAmount = value;
					SendPropertyChanged("DiscountAmount");
				}
			}
		}

		[Column(Storage = "_TotalAmount", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 14)]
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
		/// The five tax columns are stored independently, each NOT NULL, and default to zero on a
		/// new line.
		/// </summary>
		[Column(Storage = "_TaxAmount1", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 15)]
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
		[DataMember(Order = 16)]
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
		[DataMember(Order = 17)]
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
		[DataMember(Order = 18)]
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
		[DataMember(Order = 19)]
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

		[Column(Storage = "_TaxClassID", DbType = "Int")]
		[DataMember(Order = 20)]
		public int? TaxClassID
		{
			get
			{
				return _TaxClassID;
			}
			set
			{
				if (!object.Equals(_TaxClassID, value))
				{
					SendPropertyChanging();
					_TaxClassID = value;
					SendPropertyChanged("TaxClassID");
				}
			}
		}

		/// <summary>
		/// Status and ShippingStatus are plain integers whose meanings are not defined in this
		/// class.
		/// </summary>
		[Column(Storage = "_Status", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 21)]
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

		[Column(Storage = "_ShippingStatus", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 22)]
		public int ShippingStatus
		{
			get
			{
				return _ShippingStatus;
			}
			set
			{
				if (_ShippingStatus != value)
				{
					SendPropertyChanging();
					_ShippingStatus = value;
					SendPropertyChanged("ShippingStatus");
				}
			}
		}

		[Column(Storage = "_RequireShipping", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 23)]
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

		[Column(Storage = "_IsGift", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 24)]
		public bool IsGift
		{
			get
			{
				return _IsGift;
			}
			set
			{
				if (_IsGift != value)
				{
					SendPropertyChanging();
					_IsGift = value;
					SendPropertyChanged("IsGift");
				}
			}
		}

		[Column(Storage = "_IsFree", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 25)]
		public bool IsFree
		{
			get
			{
				return _IsFree;
			}
			set
			{
				if (_IsFree != value)
				{
					SendPropertyChanging();
					_IsFree = value;
					SendPropertyChanged("IsFree");
				}
			}
		}

		[Column(Storage = "_IsRecurring", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 26)]
		public bool IsRecurring
		{
			get
			{
				return _IsRecurring;
			}
			set
			{
				if (_IsRecurring != value)
				{
					SendPropertyChanging();
					_IsRecurring = value;
					SendPropertyChanged("IsRecurring");
				}
			}
		}

		[Column(Storage = "_IsReplacement", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 27)]
		public bool IsReplacement
		{
			get
			{
				return _IsReplacement;
			}
			set
			{
				if (_IsReplacement != value)
				{
					SendPropertyChanging();
					_IsReplacement = value;
					SendPropertyChanged("IsReplacement");
				}
			}
		}

		[Column(Storage = "_Deferred", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 28)]
		public bool Deferred
		{
			get
			{
				return _Deferred;
			}
			set
			{
				if (_Deferred != value)
				{
					SendPropertyChanging();
					_Deferred = value;
					SendPropertyChanged("Deferred");
				}
			}
		}

		[Column(Storage = "_PromotionRequired", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 29)]
		public bool PromotionRequired
		{
			get
			{
				return _PromotionRequired;
			}
			set
			{
				if (_PromotionRequired != value)
				{
					SendPropertyChanging();
					_PromotionRequired = value;
					SendPropertyChanged("PromotionRequired");
				}
			}
		}

		/// <summary>
		/// The recurring and frequency pairs are all nullable and are not checked against
		/// IsRecurring here.
		/// </summary>
		[Column(Storage = "_RecurringInterval", DbType = "Int")]
		[DataMember(Order = 30)]
		public int? RecurringInterval
		{
			get
			{
				return _RecurringInterval;
			}
			set
			{
				if (!object.Equals(_RecurringInterval, value))
				{
					SendPropertyChanging();
					_RecurringInterval = value;
					SendPropertyChanged("RecurringInterval");
				}
			}
		}

		[Column(Storage = "_RecurringIntervalType", DbType = "Int")]
		[DataMember(Order = 31)]
		public int? RecurringIntervalType
		{
			get
			{
				return _RecurringIntervalType;
			}
			set
			{
				if (!object.Equals(_RecurringIntervalType, value))
				{
					SendPropertyChanging();
					_RecurringIntervalType = value;
					SendPropertyChanged("RecurringIntervalType");
				}
			}
		}

		[Column(Storage = "_FrequencyInterval", DbType = "Int")]
		[DataMember(Order = 32)]
		public int? FrequencyInterval
		{
			get
			{
				return _FrequencyInterval;
			}
			set
			{
				if (!object.Equals(_FrequencyInterval, value))
				{
					SendPropertyChanging();
					_FrequencyInterval = value;
					SendPropertyChanged("FrequencyInterval");
				}
			}
		}

		[Column(Storage = "_FrequencyIntervalType", DbType = "Int")]
		[DataMember(Order = 33)]
		public int? FrequencyIntervalType
		{
			get
			{
				return _FrequencyIntervalType;
			}
			set
			{
				if (!object.Equals(_FrequencyIntervalType, value))
				{
					SendPropertyChanging();
					_FrequencyIntervalType = value;
					SendPropertyChanged("FrequencyIntervalType");
				}
			}
		}

		[Column(Storage = "_BookingStartDate", DbType = "DateTime")]
		[DataMember(Order = 34)]
		public DateTime? BookingStartDate
		{
			get
			{
				return _BookingStartDate;
			}
			set
			{
				if (!object.Equals(_BookingStartDate, value))
				{
					SendPropertyChanging();
					_BookingStartDate = value;
					SendPropertyChanged("BookingStartDate");
				}
			}
		}

		[Column(Storage = "_BookingStopDate", DbType = "DateTime")]
		[DataMember(Order = 35)]
		public DateTime? BookingStopDate
		{
			get
			{
				return _BookingStopDate;
			}
			set
			{
				if (!object.Equals(_BookingStopDate, value))
				{
					SendPropertyChanging();
					_BookingStopDate = value;
					SendPropertyChanged("BookingStopDate");
				}
			}
		}

		[Column(Storage = "_IssueDate", DbType = "DateTime")]
		[DataMember(Order = 36)]
		public DateTime? IssueDate
		{
			get
			{
				return _IssueDate;
			}
			set
			{
				if (!object.Equals(_IssueDate, value))
				{
					SendPropertyChanging();
					_IssueDate = value;
					SendPropertyChanged("IssueDate");
				}
			}
		}

		[Column(Storage = "_DynamicFormResult", DbType = "Xml", UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 37)]
		public XElement DynamicFormResult
		{
			get
			{
				return _DynamicFormResult;
			}
			set
			{
				if (!object.Equals(_DynamicFormResult, value))
				{
					SendPropertyChanging();
					_DynamicFormResult = value;
					SendPropertyChanged("DynamicFormResult");
				}
			}
		}

		[Column(Storage = "_ProductVariantExtension", DbType = "Xml", UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 38)]
		public XElement ProductVariantExtension
		{
			get
			{
				return _ProductVariantExtension;
			}
			set
			{
				if (!object.Equals(_ProductVariantExtension, value))
				{
					SendPropertyChanging();
					_ProductVariantExtension = value;
					SendPropertyChanged("ProductVariantExtension");
				}
			}
		}

		/// <summary>
		/// Not database generated; a new line keeps DateTime.MinValue unless the caller sets it,
		/// and that value is below the range of the SQL Server datetime type.
		/// </summary>
		[Column(Storage = "_CreateDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 39)]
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
		[DataMember(Order = 40)]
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
		/// AutoSync.Always refreshes this after every insert and update, and IsVersion makes it the
		/// concurrency token. The setter compares byte arrays by reference, so a new array with
		/// equal bytes still raises events.
		/// </summary>
		[Column(Storage = "_RowVersion", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", CanBeNull = false, IsDbGenerated = true, IsVersion = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 41)]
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
		/// The test also passes when the reference was never loaded or assigned, so even a first
		/// assignment of null marks it assigned and blocks later direct SalesOrderID writes.
		/// </summary>
		[Association(Name = "SalesOrder_SalesOrderDetail_SalesOrder", Storage = "_SalesOrder", ThisKey = "SalesOrderID", OtherKey = "SalesOrderID", IsForeignKey = true)]
		public SalesOrder SalesOrder
		{
			get
			{
				return _SalesOrder.Entity;
			}
			set
			{
				SalesOrder previousValue = _SalesOrder.Entity;
				if ((object)previousValue != value || !_SalesOrder.HasLoadedOrAssignedValue)
				{
					SendPropertyChanging();
					if (previousValue != null)
					{
						// The reference is cleared before removal from the old order's collection,
						// so that code running during the removal sees this line already unlinked.
						_SalesOrder.Entity = null;
						previousValue.SalesOrderDetails.Remove(this);
					}
					_SalesOrder.Entity = value;
					if (value != null)
					{
						value.SalesOrderDetails.Add(this);
						// The key is written straight to the field, which avoids the SalesOrderID
						// setter's exception and its separate notifications, and copies whatever
						// key the order holds at this moment.
						_SalesOrderID = value.SalesOrderID;
					}
					else
					{
						// With no order, the non-nullable key falls back to 0.
						_SalesOrderID = default(int);
					}
					SendPropertyChanged("SalesOrder");
				}
			}
		}

		[Association(Name = "SalesOrderDetail_SalesOrderDetail_ParentSalesOrderDetail", Storage = "_ParentSalesOrderDetail", ThisKey = "ParentSalesOrderDetailID", OtherKey = "SalesOrderDetailID", IsForeignKey = true)]
		public SalesOrderDetail ParentSalesOrderDetail
		{
			get
			{
				return _ParentSalesOrderDetail.Entity;
			}
			set
			{
				SalesOrderDetail previousValue = _ParentSalesOrderDetail.Entity;
				// For example, moving child C from parent A to parent B first clears C's
				// reference. A.ChildSalesOrderDetails.Remove(C) then runs A's detach callback,
				// which sets C.ParentSalesOrderDetail to null; inside that nested call the
				// previous and new values are both null and the reference counts as assigned, so
				// nothing further happens. Then B.ChildSalesOrderDetails.Add(C) runs B's attach
				// callback, whose nested set finds B already stored and also does nothing.
				if ((object)previousValue != value || !_ParentSalesOrderDetail.HasLoadedOrAssignedValue)
				{
					SendPropertyChanging();
					if (previousValue != null)
					{
						_ParentSalesOrderDetail.Entity = null;
						previousValue.ChildSalesOrderDetails.Remove(this);
					}
					_ParentSalesOrderDetail.Entity = value;
					if (value != null)
					{
						value.ChildSalesOrderDetails.Add(this);
						// Copies the parent's current key, which is 0 while the parent line is
						// unsaved.
						_ParentSalesOrderDetailID = value.SalesOrderDetailID;
					}
					else
					{
						// Unlike SalesOrderID, this key is nullable, so a line without a parent
						// stores null rather than 0.
						_ParentSalesOrderDetailID = null;
					}
					SendPropertyChanged("ParentSalesOrderDetail");
				}
			}
		}

		/// <summary>
		/// The reverse side of the same self association: rows whose ParentSalesOrderDetailID
		/// equals this line's SalesOrderDetailID.
		/// </summary>
		[Association(Name = "SalesOrderDetail_SalesOrderDetail_ParentSalesOrderDetail", Storage = "_ChildSalesOrderDetails", ThisKey = "SalesOrderDetailID", OtherKey = "ParentSalesOrderDetailID")]
		public EntitySet<SalesOrderDetail> ChildSalesOrderDetails
		{
			get
			{
				return _ChildSalesOrderDetails;
			}
			set
			{
				// Assign replaces the contents, so every removed item passes through the detach
				// callback and every added one through the attach callback.
				_ChildSalesOrderDetails.Assign(value);
			}
		}

		/// <summary>
		/// The change notice is raised on the parent, then the child's reference setter links back
		/// and copies this line's SalesOrderDetailID into the child's key.
		/// </summary>
		private void attach_ChildSalesOrderDetails(SalesOrderDetail entity)
		{
			SendPropertyChanging();
			entity.ParentSalesOrderDetail = this;
		}

		/// <summary>
		/// Clearing the child's reference also sets its ParentSalesOrderDetailID to null through
		/// that setter.
		/// </summary>
		private void detach_ChildSalesOrderDetails(SalesOrderDetail entity)
		{
			SendPropertyChanging();
			entity.ParentSalesOrderDetail = null;
		}

		[Association(Name = "SalesOrderDetail_FundHistory_SalesOrderDetail", Storage = "_FundHistories", ThisKey = "SalesOrderDetailID", OtherKey = "SalesOrderDetailID")]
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

		/// <summary>
		/// Raises a change notice on this line, then points the fund history back at it through the
		/// fund history's SalesOrderDetail property.
		/// </summary>
		private void attach_FundHistories(FundHistory entity)
		{
			SendPropertyChanging();
			entity.SalesOrderDetail = this;
		}

		private void detach_FundHistories(FundHistory entity)
		{
			SendPropertyChanging();
			entity.SalesOrderDetail = null;
		}

		/// <summary>
		/// Data contract deserialization does not run the constructor, so without this call the
		/// EntitySets would be null and their getters and callbacks would fail. Initialize also
		/// calls OnCreated again for the new copy.
		/// </summary>
		[OnDeserializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
