/*
 * Maps one row of dbo.SolmeTec_SalesReturnDetail, a line of a SalesReturn that refers to a
 * SalesOrderDetailID, a ProductVariantID and a quantity. A line may also point at another detail
 * through ParentSalesReturnDetailID. It links to its return two ways: through the SalesReturnID
 * column and through the SalesReturn reference held in an EntityRef. The SalesReturn setter keeps
 * both in step with the parent's SalesReturnDetails set. Once that reference is loaded or
 * assigned, the raw SalesReturnID can no longer be changed directly.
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
	/// One order line of a return.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_SalesReturnDetail")]
	[DataContract]
	[Serializable]
	public partial class SalesReturnDetail : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Reused for every change; it names no property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _SalesReturnDetailID;
		private int _SalesReturnID;
		private int? _ParentSalesReturnDetailID;
		private int _SalesOrderDetailID;
		private int _ProductVariantID;
		private int _Quantity;
		private int _ReasonType;
		private int _RequestType;
		private int _Status;
		private DateTime _CreateDate;
		private DateTime _UpdateDate;
		private byte[] _RowVersion;
		/// <summary>
		/// Not serialized, so a deserialized detail carries its SalesReturnID but no SalesReturn
		/// object.
		/// </summary>
		[NonSerialized]
		private EntityRef<SalesReturn> _SalesReturn;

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

		public SalesReturnDetail()
		{
			Initialize();
		}

		private void Initialize()
		{
			// Starts the reference empty, with HasLoadedOrAssignedValue false, so SalesReturnID
			// may be set directly until a SalesReturn is loaded or assigned.
			_SalesReturn = default(EntityRef<SalesReturn>);
			OnCreated();
		}

		partial void OnCreated();

		/// <summary>
		/// The database assigns this identity, and AutoSync.OnInsert reads it back after the
		/// insert.
		/// </summary>
		[Column(Storage = "_SalesReturnDetailID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int SalesReturnDetailID
		{
			get
			{
				return _SalesReturnDetailID;
			}
			set
			{
				if (_SalesReturnDetailID != value)
				{
					SendPropertyChanging();
					_SalesReturnDetailID = value;
					SendPropertyChanged("SalesReturnDetailID");
				}
			}
		}

		[Column(Storage = "_SalesReturnID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 2)]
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
					// While SalesReturn is loaded or assigned, the key is set through it.
					if (_SalesReturn.HasLoadedOrAssignedValue)
					{
						// Example: after SalesReturn = r, setting SalesReturnID to a different
						// value throws here. Setting the same value does nothing, because the
						// outer comparison fails first.
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					SendPropertyChanging();
					_SalesReturnID = value;
					SendPropertyChanged("SalesReturnID");
				}
			}
		}

		[Column(Storage = "_ParentSalesReturnDetailID", DbType = "Int")]
		[DataMember(Order = 3)]
		public int? ParentSalesReturnDetailID
		{
			get
			{
				return _ParentSalesReturnDetailID;
			}
			set
			{
				if (!object.Equals(_ParentSalesReturnDetailID, value))
				{
					SendPropertyChanging();
					_ParentSalesReturnDetailID = value;
					SendPropertyChanged("ParentSalesReturnDetailID");
				}
			}
		}

		[Column(Storage = "_SalesOrderDetailID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 4)]
		public int SalesOrderDetailID
		{
			get
			{
				return _SalesOrderDetailID;
			}
			set
			{
				if (_SalesOrderDetailID != value)
				{
					SendPropertyChanging();
					_SalesOrderDetailID = value;
					SendPropertyChanged("SalesOrderDetailID");
				}
			}
		}

		[Column(Storage = "_ProductVariantID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 5)]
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
		[DataMember(Order = 6)]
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

		[Column(Storage = "_ReasonType", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 7)]
		public int ReasonType
		{
			get
			{
				return _ReasonType;
			}
			set
			{
				if (_ReasonType != value)
				{
					SendPropertyChanging();
					_ReasonType = value;
					SendPropertyChanged("ReasonType");
				}
			}
		}

		[Column(Storage = "_RequestType", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 8)]
		public int RequestType
		{
			get
			{
				return _RequestType;
			}
			set
			{
				if (_RequestType != value)
				{
					SendPropertyChanging();
					_RequestType = value;
					SendPropertyChanged("RequestType");
				}
			}
		}

		[Column(Storage = "_Status", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 9)]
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
		[DataMember(Order = 10)]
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
		[DataMember(Order = 11)]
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
		/// Used by LINQ to SQL as the concurrency token on update and delete, and refreshed after
		/// every write.
		/// </summary>
		[Column(Storage = "_RowVersion", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", CanBeNull = false, IsDbGenerated = true, IsVersion = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 12)]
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

		[Association(Name = "SalesReturn_SalesReturnDetail_SalesReturn", Storage = "_SalesReturn", ThisKey = "SalesReturnID", OtherKey = "SalesReturnID", IsForeignKey = true)]
		public SalesReturn SalesReturn
		{
			get
			{
				return _SalesReturn.Entity;
			}
			set
			{
				// Keeps the old parent so this detail can be taken out of its set before it joins
				// the new one.
				SalesReturn previousValue = _SalesReturn.Entity;
				// Runs when the parent actually changes, or when the reference has never been
				// loaded or assigned. So even a first assignment of null is recorded, and it
				// resets SalesReturnID to 0.
				if ((object)previousValue != value || !_SalesReturn.HasLoadedOrAssignedValue)
				{
					SendPropertyChanging();
					if (previousValue != null)
					{
						// Cleared before Remove because Remove calls the old parent's detach
						// callback, which sets SalesReturn = null again. With Entity already null
						// and a value assigned, that nested call finds nothing to do and returns.
						_SalesReturn.Entity = null;
						previousValue.SalesReturnDetails.Remove(this);
					}
					_SalesReturn.Entity = value;
					if (value != null)
					{
						// Add calls the new parent's attach callback, which sets SalesReturn =
						// value again; Entity already equals value, so that nested call returns at
						// once. Example: moving from return A to B removes the detail from A's
						// set, adds it to B's set and copies B.SalesReturnID as it stands now.
						value.SalesReturnDetails.Add(this);
						_SalesReturnID = value.SalesReturnID;
					}
					else
					{
						// With no parent, the foreign key falls back to 0.
						_SalesReturnID = default(int);
					}
					SendPropertyChanged("SalesReturn");
				}
			}
		}

		/// <summary>
		/// Deserialization skips the constructor, so this resets the reference before the fields
		/// are read.
		/// </summary>
		[OnDeserializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
