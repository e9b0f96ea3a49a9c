/*
 * Maps one row of the recurring sales order table for LINQ to SQL and carries it through
 * DataContract and binary serialization. Every mapped property writes a private field only when
 * the value really changes. Around each write it raises PropertyChanging and then PropertyChanged,
 * so the data context's change tracker and any bound UI see the edit. The constructor and the
 * deserialization hook both run Initialize, which ends in the OnCreated partial hook. This keeps
 * setup the same however the object comes into being.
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
	/// A product a customer buys again every RecurringInterval, paid with a stored UserPayment.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_RecurringSalesOrder")]
	[DataContract]
	[Serializable]
	public partial class RecurringSalesOrder : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// The changing event carries no property name, so one shared, immutable args instance
		/// serves every property and no args object is allocated per set.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		/// <summary>
		/// Backing fields named in each Column's Storage, which LINQ to SQL reads and writes
		/// directly when it loads rows, bypassing the setters and their events.
		/// </summary>
		private int _RecurringSalesOrderID;
		private int _PortalID;
		private int _UserID;
		private int _UserPaymentID;
		private int? _OriginalSalesOrderID;
		private int _ProductVariantID;
		private int _Quantity;
		private int _RecurringInterval;
		private int _RecurringIntervalType;
		private int _RepeatCount;
		private int? _MaxRepeatCount;
		private DateTime _NextRecurringDate;
		private int? _ShippingMethodID;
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
		private int _Status;
		private DateTime _CreateDate;
		private DateTime _UpdateDate;
		private byte[] _RowVersion;

		/// <summary>
		/// Subscribers are left out of binary serialization, so a deserialized copy starts with no
		/// handlers attached.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangingEventHandler PropertyChanging;

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Must be raised before the field changes: a change-tracking data context listens here to
		/// capture the entity's original values before the first edit.
		/// </summary>
		public virtual void SendPropertyChanging()
		{
			if (PropertyChanging != null)
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Raised after the field is written, with the property's name. A new args object is
		/// created each time because the name differs.
		/// </summary>
		public virtual void SendPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Delegates to Initialize so that construction and deserialization share one setup path.
		/// </summary>
		public RecurringSalesOrder()
		{
			Initialize();
		}

		private void Initialize()
		{
			OnCreated();
		}

		/// <summary>
		/// If no other partial part implements OnCreated, the compiler drops the call and
		/// Initialize does nothing.
		/// </summary>
		partial void OnCreated();

		/// <summary>
		/// The database assigns this IDENTITY key. AutoSync.OnInsert copies the new value back
		/// after insert, so it reads 0 on a new object until then. UpdateCheck.Never keeps it out
		/// of the concurrency check.
		/// </summary>
		[Column(Storage = "_RecurringSalesOrderID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int RecurringSalesOrderID
		{
			get
			{
				return _RecurringSalesOrderID;
			}
			set
			{
				// Assigning the current value raises no events and leaves the entity unmodified.
				if (_RecurringSalesOrderID != value)
				{
					SendPropertyChanging();
					_RecurringSalesOrderID = value;
					SendPropertyChanged("RecurringSalesOrderID");
				}
			}
		}

		/// <summary>
		/// Non-nullable int, so an unset portal reaches the database as 0 rather than NULL.
		/// </summary>
		[Column(Storage = "_PortalID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 2)]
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

		[Column(Storage = "_UserID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 3)]
		public int UserID
		{
			get
			{
				return _UserID;
			}
			set
			{
				if (_UserID != value)
				{
					SendPropertyChanging();
					_UserID = value;
					SendPropertyChanged("UserID");
				}
			}
		}

		[Column(Storage = "_UserPaymentID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 4)]
		public int UserPaymentID
		{
			get
			{
				return _UserPaymentID;
			}
			set
			{
				if (_UserPaymentID != value)
				{
					SendPropertyChanging();
					_UserPaymentID = value;
					SendPropertyChanged("UserPaymentID");
				}
			}
		}

		/// <summary>
		/// Nullable column: null stores SQL NULL.
		/// </summary>
		[Column(Storage = "_OriginalSalesOrderID", DbType = "Int")]
		[DataMember(Order = 5)]
		public int? OriginalSalesOrderID
		{
			get
			{
				return _OriginalSalesOrderID;
			}
			set
			{
				// The lifted != treats null and a number as different and two nulls as equal, so
				// clearing an already null value raises nothing.
				if (_OriginalSalesOrderID != value)
				{
					SendPropertyChanging();
					_OriginalSalesOrderID = value;
					SendPropertyChanged("OriginalSalesOrderID");
				}
			}
		}

		[Column(Storage = "_ProductVariantID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 6)]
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

		[Column(Storage = "_Quantity", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 7)]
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

		[Column(Storage = "_RecurringInterval", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 8)]
		public int RecurringInterval
		{
			get
			{
				return _RecurringInterval;
			}
			set
			{
				if (_RecurringInterval != value)
				{
					SendPropertyChanging();
					_RecurringInterval = value;
					SendPropertyChanged("RecurringInterval");
				}
			}
		}

		[Column(Storage = "_RecurringIntervalType", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 9)]
		public int RecurringIntervalType
		{
			get
			{
				return _RecurringIntervalType;
			}
			set
			{
				if (_RecurringIntervalType != value)
				{
					SendPropertyChanging();
					_RecurringIntervalType = value;
					SendPropertyChanged("RecurringIntervalType");
				}
			}
		}

		/// <summary>
		/// Only stored here. Nothing in this class increments it or compares it with
		/// MaxRepeatCount.
		/// </summary>
		[Column(Storage = "_RepeatCount", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 10)]
		public int RepeatCount
		{
			get
			{
				return _RepeatCount;
			}
			set
			{
				if (_RepeatCount != value)
				{
					SendPropertyChanging();
					_RepeatCount = value;
					SendPropertyChanged("RepeatCount");
				}
			}
		}

		[Column(Storage = "_MaxRepeatCount", DbType = "Int")]
		[DataMember(Order = 11)]
		public int? MaxRepeatCount
		{
			get
			{
				return _MaxRepeatCount;
			}
			set
			{
				// object.Equals on boxed int? gives the same result as the lifted != used by other
				// nullable properties.
				if (!object.Equals(_MaxRepeatCount, value))
				{
					SendPropertyChanging();
					_MaxRepeatCount = value;
					SendPropertyChanged("MaxRepeatCount");
				}
			}
		}

		/// <summary>
		/// DateTime equality compares ticks only and ignores Kind, so moving between local and UTC
		/// with the same tick count raises no change. The class never advances this date itself.
		/// </summary>
		[Column(Storage = "_NextRecurringDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 12)]
		public DateTime NextRecurringDate
		{
			get
			{
				return _NextRecurringDate;
			}
			set
			{
				if (_NextRecurringDate != value)
				{
					SendPropertyChanging();
					_NextRecurringDate = value;
					SendPropertyChanged("NextRecurringDate");
				}
			}
		}

		[Column(Storage = "_ShippingMethodID", DbType = "Int")]
		[DataMember(Order = 13)]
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

		/// <summary>
		/// The column holds up to 256 characters. The setter does not check length, so a longer
		/// value is accepted here and only meets the limit in the database.
		/// </summary>
		[Column(Storage = "_ShippingCompany", DbType = "NVarChar(256)")]
		[DataMember(Order = 14)]
		public string ShippingCompany
		{
			get
			{
				return _ShippingCompany;
			}
			set
			{
				// String != compares contents ordinally, so an equal string from another source
				// raises nothing and "a" versus "A" counts as a change.
				if (_ShippingCompany != value)
				{
					SendPropertyChanging();
					_ShippingCompany = value;
					SendPropertyChanged("ShippingCompany");
				}
			}
		}

		[Column(Storage = "_ShippingFirstName", DbType = "NVarChar(256)")]
		[DataMember(Order = 15)]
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
		[DataMember(Order = 16)]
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
		[DataMember(Order = 17)]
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
		[DataMember(Order = 18)]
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
		[DataMember(Order = 19)]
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
		[DataMember(Order = 20)]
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
		[DataMember(Order = 21)]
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
		[DataMember(Order = 22)]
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
		[DataMember(Order = 23)]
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
		[DataMember(Order = 24)]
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
		[DataMember(Order = 25)]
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

		/// <summary>
		/// Stored as a raw int. The setter accepts any number without checking it.
		/// </summary>
		[Column(Storage = "_Status", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 26)]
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
		/// Required column that this class never fills. It keeps whatever the caller assigns, or
		/// DateTime.MinValue if left unset.
		/// </summary>
		[Column(Storage = "_CreateDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 27)]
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
		[DataMember(Order = 28)]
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
		/// Database-generated row version used for optimistic concurrency. LINQ to SQL compares it
		/// on update and delete, and AutoSync.Always reloads it after each insert and update, so
		/// callers should not set it.
		/// </summary>
		[Column(Storage = "_RowVersion", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", CanBeNull = false, IsDbGenerated = true, IsVersion = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 29)]
		public byte[] RowVersion
		{
			get
			{
				return _RowVersion;
			}
			set
			{
				// object.Equals on arrays compares references, so assigning a different array with
				// the same bytes still counts as a change.
				if (!object.Equals(_RowVersion, value))
				{
					SendPropertyChanging();
					_RowVersion = value;
					SendPropertyChanged("RowVersion");
				}
			}
		}

		/// <summary>
		/// Serializers do not run the constructor, so this hook runs Initialize before members are
		/// filled. That keeps OnCreated setup in place for deserialized copies too.
		/// </summary>
		[OnDeserializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
