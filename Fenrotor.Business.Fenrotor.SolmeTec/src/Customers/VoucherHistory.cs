/*
 * Maps one entry of a voucher's history to a LINQ to SQL entity: which voucher, optionally which
 * sales order, when, by how much the amount changed, and an int Operation code. VoucherID and
 * SalesOrderID are plain integers with no EntityRef, so setting them never throws and never loads
 * the voucher or the order. Like the other entities, it raises change notifications only for real
 * changes and carries a rowversion for optimistic concurrency.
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
	/// A change of a voucher's amount: its issue, a payment with it or an adjustment.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_VoucherHistory")]
	[DataContract]
	[Serializable]
	public partial class VoucherHistory : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One instance shared by all history rows; it carries no property name.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _VoucherHistoryID;
		private int _VoucherID;
		private int? _SalesOrderID;
		private DateTime _HistoryDate;
		private decimal _AmountAdjustment;
		private int _Operation;
		private DateTime _CreateDate;
		private DateTime _UpdateDate;
		private byte[] _RowVersion;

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

		public VoucherHistory()
		{
			Initialize();
		}

		private void Initialize()
		{
		}

		/// <summary>
		/// Identity assigned on insert; until SubmitChanges it is 0 for every new entry, so new
		/// entries cannot be told apart by this id.
		/// </summary>
		[Column(Storage = "_VoucherHistoryID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int VoucherHistoryID
		{
			get
			{
				return _VoucherHistoryID;
			}
			set
			{
				if (_VoucherHistoryID != value)
				{
					SendPropertyChanging();
					_VoucherHistoryID = value;
					SendPropertyChanged("VoucherHistoryID");
				}
			}
		}

		/// <summary>
		/// Required; with no association here, nothing in this class checks that the voucher exists
		/// before the insert reaches the database.
		/// </summary>
		[Column(Storage = "_VoucherID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 2)]
		public int VoucherID
		{
			get
			{
				return _VoucherID;
			}
			set
			{
				if (_VoucherID != value)
				{
					SendPropertyChanging();
					_VoucherID = value;
					SendPropertyChanged("VoucherID");
				}
			}
		}

		/// <summary>
		/// Nullable: entries not tied to an order keep null, and object.Equals makes setting null
		/// on a null value a no-op.
		/// </summary>
		[Column(Storage = "_SalesOrderID", DbType = "Int")]
		[DataMember(Order = 3)]
		public int? SalesOrderID
		{
			get
			{
				return _SalesOrderID;
			}
			set
			{
				if (!object.Equals(_SalesOrderID, value))
				{
					SendPropertyChanging();
					_SalesOrderID = value;
					SendPropertyChanged("SalesOrderID");
				}
			}
		}

		/// <summary>
		/// Set by the caller, separately from CreateDate; like every DateTime column here, it must
		/// fall in the SQL datetime range, so an unset value (year 1) fails the insert.
		/// </summary>
		[Column(Storage = "_HistoryDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 4)]
		public DateTime HistoryDate
		{
			get
			{
				return _HistoryDate;
			}
			set
			{
				if (_HistoryDate != value)
				{
					SendPropertyChanging();
					_HistoryDate = value;
					SendPropertyChanged("HistoryDate");
				}
			}
		}

		/// <summary>
		/// Decimal(19,4), the same type as Voucher.Amount and InitialAmount, so an adjustment can
		/// be added to a voucher amount without conversion.
		/// </summary>
		[Column(Storage = "_AmountAdjustment", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 5)]
		public decimal AmountAdjustment
		{
			get
			{
				return _AmountAdjustment;
			}
			set
			{
				if (_AmountAdjustment != value)
				{
					SendPropertyChanging();
					_AmountAdjustment = value;
					SendPropertyChanged("AmountAdjustment");
				}
			}
		}

		/// <summary>
		/// Plain int column; this class gives its values no names and accepts any int.
		/// </summary>
		[Column(Storage = "_Operation", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 6)]
		public int Operation
		{
			get
			{
				return _Operation;
			}
			set
			{
				if (_Operation != value)
				{
					SendPropertyChanging();
					_Operation = value;
					SendPropertyChanged("Operation");
				}
			}
		}

		[Column(Storage = "_CreateDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 7)]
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
		[DataMember(Order = 8)]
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
		/// Read back after every insert and update; an update whose stored version differs from the
		/// one that was read makes SubmitChanges report a conflict.
		/// </summary>
		[Column(Storage = "_RowVersion", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", IsDbGenerated = true, IsVersion = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 9)]
		public byte[] RowVersion
		{
			get
			{
				return _RowVersion;
			}
			set
			{
				if (_RowVersion != value)
				{
					SendPropertyChanging();
					_RowVersion = value;
					SendPropertyChanged("RowVersion");
				}
			}
		}


		/// <summary>
		/// Initialize is empty, so this call changes no field; the events stay null because they
		/// are not serialized.
		/// </summary>
		[OnDeserializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			// Deserialization does not run the constructor, so the references are rebuilt here.
			Initialize();
		}
	}
}
