/*
 * Maps one row of dbo.SolmeTec_SalesReturn and keeps its SalesReturnDetail rows in an EntitySet
 * joined on SalesReturnID. Scalar setters raise PropertyChanging and PropertyChanged only when the
 * value differs, so a DataContext can track edits. The detail collection and each detail's
 * SalesReturn reference are kept in step through the attach and detach callbacks. Adding a detail
 * to the set points it back at this return, and removing it clears that pointer. Initialize must
 * run before the collection is used, so both the constructor and OnDeserializing call it.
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
	/// A customer's request to return ordered products.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_SalesReturn")]
	[DataContract]
	[Serializable]
	public partial class SalesReturn : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Reused for every change; it names no property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _SalesReturnID;
		private Guid _SalesReturnGUID;
		private int _PortalID;
		private int _UserID;
		private int? _SellerID;
		private int? _WarehouseID;
		private string _CultureCode;
		private string _ShippingCountryCode;
		private DateTime _ReturnDate;
		private int _Status;
		private DateTime _CreateDate;
		private DateTime _UpdateDate;
		private byte[] _RowVersion;
		/// <summary>
		/// Left out of binary serialization and given no DataMember, so details never travel with a
		/// serialized return; OnDeserializing creates a fresh empty set instead.
		/// </summary>
		[NonSerialized]
		private EntitySet<SalesReturnDetail> _SalesReturnDetails;

		[field: NonSerialized]
		public event PropertyChangingEventHandler PropertyChanging;

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		public virtual void SendPropertyChanging()
		{
			if (PropertyChanging != null)
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		public virtual void SendPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public SalesReturn()
		{
			Initialize();
		}

		private void Initialize()
		{
			// The set is built with both callbacks so that every Add, Remove or Assign on it also
			// updates the detail's back reference.
			_SalesReturnDetails = new EntitySet<SalesReturnDetail>(attach_SalesReturnDetails, detach_SalesReturnDetails);
			OnCreated();
		}

		partial void OnCreated();

		/// <summary>
		/// The database assigns this identity, and AutoSync.OnInsert reads it back after the
		/// insert. A detail attached before then takes whatever value this holds at the moment of
		/// attaching, because the detail's SalesReturn setter copies it.
		/// </summary>
		[Column(Storage = "_SalesReturnID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int SalesReturnID
		{
			get
			{
				return _SalesReturnID;
			}
			set
			{
				if (_SalesReturnID != value)
				{
					SendPropertyChanging();
					_SalesReturnID = value;
					SendPropertyChanged("SalesReturnID");
				}
			}
		}

		[Column(Storage = "_SalesReturnGUID", DbType = "UniqueIdentifier NOT NULL", CanBeNull = false)]
		[DataMember(Order = 2)]
		public Guid SalesReturnGUID
		{
			get
			{
				return _SalesReturnGUID;
			}
			set
			{
				if (_SalesReturnGUID != value)
				{
					SendPropertyChanging();
					_SalesReturnGUID = value;
					SendPropertyChanged("SalesReturnGUID");
				}
			}
		}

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

		[Column(Storage = "_UserID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 4)]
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

		[Column(Storage = "_WarehouseID", DbType = "Int")]
		[DataMember(Order = 6)]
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

		[Column(Storage = "_CultureCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 7)]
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

		[Column(Storage = "_ShippingCountryCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 8)]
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

		[Column(Storage = "_ReturnDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 9)]
		public DateTime ReturnDate
		{
			get
			{
				return _ReturnDate;
			}
			set
			{
				if (_ReturnDate != value)
				{
					SendPropertyChanging();
					_ReturnDate = value;
					SendPropertyChanged("ReturnDate");
				}
			}
		}

		[Column(Storage = "_Status", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 10)]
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

		[Column(Storage = "_CreateDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 11)]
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
		[DataMember(Order = 12)]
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
		/// IsVersion makes LINQ to SQL use this rowversion to detect concurrent changes on update
		/// and delete; AutoSync.Always refreshes it after every write.
		/// </summary>
		[Column(Storage = "_RowVersion", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", CanBeNull = false, IsDbGenerated = true, IsVersion = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 13)]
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

		[Association(Name = "SalesReturn_SalesReturnDetail_SalesReturn", Storage = "_SalesReturnDetails", ThisKey = "SalesReturnID", OtherKey = "SalesReturnID")]
		public EntitySet<SalesReturnDetail> SalesReturnDetails
		{
			get
			{
				return _SalesReturnDetails;
			}
			set
			{
				// Assign replaces the set's contents with the items of value. Each removed item
				// passes through detach and each added one through attach, so their SalesReturn
				// references follow.
				_SalesReturnDetails.Assign(value);
			}
		}

		/// <summary>
		/// Raises PropertyChanging on this return first so a tracking DataContext records it as
		/// changing. It then sets the detail's SalesReturn, whose setter stores this return's
		/// current SalesReturnID in the detail.
		/// </summary>
		private void attach_SalesReturnDetails(SalesReturnDetail entity)
		{
			SendPropertyChanging();
			entity.SalesReturn = this;
		}

		/// <summary>
		/// Clearing the detail's reference also resets its SalesReturnID to 0 through that setter,
		/// so a removed detail points at no return.
		/// </summary>
		private void detach_SalesReturnDetails(SalesReturnDetail entity)
		{
			SendPropertyChanging();
			entity.SalesReturn = null;
		}

		/// <summary>
		/// Deserializers skip the constructor, and this runs before the fields are read, so the
		/// non-serialized detail set is rebuilt with its callbacks.
		/// </summary>
		[OnDeserializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
