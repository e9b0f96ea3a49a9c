/*
 * Maps a row of dbo.SolmeTec_FundHistory: one dated adjustment to a fund's amount, with an
 * operation code and optional links to a sales order and a sales order detail. As in Fund, each
 * column setter notifies before and after a real change. Each foreign key column refuses to change
 * once its matching reference is loaded or assigned. The three reference setters move this row
 * between the parents' FundHistories collections and copy the parent's key into the column. The
 * Fund setter and Fund's attach and detach callbacks call each other, and the order of steps in
 * the Fund setter keeps that from looping.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	[Table(Name = "dbo.SolmeTec_FundHistory")]
	[KnownType(typeof(FundHistory))]
	[DataContract]
	[Serializable]
	public class FundHistory : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance with an empty property name, used by every changing notification.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs;

		private int _FundHistoryID;

		private int _FundID;

		private DateTime _HistoryDate;

		private decimal _AmountAdjustment;

		private int _Operation;

		private DateTime _CreateDate;

		private DateTime _UpdateDate;

		private byte[] _RowVersion;

		private int? _SalesOrderID;

		private int? _SalesOrderDetailID;

		[NonSerialized]
		private EntityRef<Fund> _Fund;

		[NonSerialized]
		private EntityRef<SalesOrder> _SalesOrder;

		[NonSerialized]
		private EntityRef<SalesOrderDetail> _SalesOrderDetail;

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

		public FundHistory()
		{
			Initialize();
		}

		/// <summary>
		/// Resets the three references to empty. This also runs before deserializing, since these
		/// fields are not serialized and the constructor is skipped.
		/// </summary>
		private void Initialize()
		{
			_Fund = default(EntityRef<Fund>);
			_SalesOrder = default(EntityRef<SalesOrder>);
			_SalesOrderDetail = default(EntityRef<SalesOrderDetail>);
		}

		[Column(Storage = "_FundHistoryID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int FundHistoryID
		{
			get
			{
				return _FundHistoryID;
			}
			set
			{
				if (_FundHistoryID != value)
				{
					SendPropertyChanging();
					_FundHistoryID = value;
					SendPropertyChanged("FundHistoryID");
				}
			}
		}

		[DataMember(Order = 2)]
		[Column(Storage = "_FundID", DbType = "Int NOT NULL", CanBeNull = false)]
		public int FundID
		{
			get
			{
				return _FundID;
			}
			set
			{
				if (_FundID != value)
				{
					// Changing the key while Fund is loaded or assigned would let the two
					// disagree, so in that case the key has to change through the Fund property.
					if (_Fund.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					SendPropertyChanging();
					_FundID = value;
					SendPropertyChanged("FundID");
				}
			}
		}

		[DataMember(Order = 3)]
		[Column(Storage = "_HistoryDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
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
		/// The database column holds at most four decimal places.
		/// </summary>
		[Column(Storage = "_AmountAdjustment", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 4)]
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

		[DataMember(Order = 5)]
		[Column(Storage = "_Operation", DbType = "Int NOT NULL", CanBeNull = false)]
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

		[DataMember(Order = 6)]
		[Column(Storage = "_CreateDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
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
		[DataMember(Order = 7)]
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

		[Column(Storage = "_RowVersion", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", IsDbGenerated = true, IsVersion = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 8)]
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

		[Column(Storage = "_SalesOrderID", DbType = "Int")]
		[DataMember(Order = 9)]
		public int? SalesOrderID
		{
			get
			{
				return _SalesOrderID;
			}
			set
			{
				// In this nullable comparison, the values match only when both are null or both
				// hold the same number. For example, going from null to 0 counts as a change: both
				// defaults are 0, but HasValue differs.
				int? salesOrderID = _SalesOrderID;
				int? num = value;
				if (!(salesOrderID.GetValueOrDefault() == num.GetValueOrDefault() && salesOrderID.HasValue == num.HasValue))
				{
					// As with FundID, this key is locked while SalesOrder is loaded or assigned.
					if (_SalesOrder.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					SendPropertyChanging();
					_SalesOrderID = value;
					SendPropertyChanged("SalesOrderID");
				}
			}
		}

		[Column(Storage = "_SalesOrderDetailID", DbType = "Int")]
		[DataMember(Order = 10)]
		public int? SalesOrderDetailID
		{
			get
			{
				return _SalesOrderDetailID;
			}
			set
			{
				int? salesOrderDetailID = _SalesOrderDetailID;
				int? num = value;
				// The same nullable comparison and lock as SalesOrderID, here guarded by the
				// SalesOrderDetail reference.
				if (!(salesOrderDetailID.GetValueOrDefault() == num.GetValueOrDefault() && salesOrderDetailID.HasValue == num.HasValue))
				{
					if (_SalesOrderDetail.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					SendPropertyChanging();
					_SalesOrderDetailID = value;
					SendPropertyChanged("SalesOrderDetailID");
				}
			}
		}

		/// <summary>
		/// DeleteOnNull means a history row whose Fund is set to null is deleted on submit rather
		/// than left without a fund.
		/// </summary>
		[Association(Name = "Fund_FundHistory", Storage = "_Fund", ThisKey = "FundID", OtherKey = "FundID", IsForeignKey = true, DeleteRule = "CASCADE", DeleteOnNull = true)]
		public Fund Fund
		{
			get
			{
				return _Fund.Entity;
			}
			set
			{
				Fund entity = _Fund.Entity;
				// The body runs for a different fund, or on any assignment while the reference is
				// still unloaded. For example, a first Fund = null sets FundID to 0.
				if ((object)entity != value || !_Fund.HasLoadedOrAssignedValue)
				{
					SendPropertyChanging();
					if (entity != null)
					{
						// The reference is cleared before Remove. Removing from the old fund's set
						// runs its detach callback, which assigns Fund = null back here. Because
						// the reference is already null and marked assigned, that nested call
						// changes nothing.
						_Fund.Entity = null;
						entity.FundHistories.Remove(this);
					}
					// Likewise, the new fund is stored before Add, so the attach callback's Fund =
					// this finds the same fund already set and skips the body.
					_Fund.Entity = value;
					if (value != null)
					{
						value.FundHistories.Add(this);
						// The field is written directly, because the FundID setter would throw now
						// that the reference is assigned.
						_FundID = value.FundID;
					}
					else
					{
						// FundID is not nullable, so a row detached from its fund holds 0.
						_FundID = 0;
					}
					SendPropertyChanged("Fund");
				}
			}
		}

		/// <summary>
		/// This link has no delete rule or DeleteOnNull, so clearing it only nulls SalesOrderID and
		/// does not delete the row.
		/// </summary>
		[Association(Name = "SalesOrder_FundHistory", Storage = "_SalesOrder", ThisKey = "SalesOrderID", OtherKey = "SalesOrderID", IsForeignKey = true)]
		public SalesOrder SalesOrder
		{
			get
			{
				return _SalesOrder.Entity;
			}
			set
			{
				SalesOrder entity = _SalesOrder.Entity;
				if ((object)entity != value || !_SalesOrder.HasLoadedOrAssignedValue)
				{
					SendPropertyChanging();
					if (entity != null)
					{
						_SalesOrder.Entity = null;
						entity.FundHistories.Remove(this);
					}
					_SalesOrder.Entity = value;
					if (value != null)
					{
						value.FundHistories.Add(this);
						_SalesOrderID = value.SalesOrderID;
					}
					else
					{
						// Unlike FundID, this key is nullable, so clearing the reference leaves
						// null rather than 0.
						_SalesOrderID = null;
					}
					SendPropertyChanged("SalesOrder");
				}
			}
		}

		[Association(Name = "SalesOrderDetail_FundHistory", Storage = "_SalesOrderDetail", ThisKey = "SalesOrderDetailID", OtherKey = "SalesOrderDetailID", IsForeignKey = true)]
		public SalesOrderDetail SalesOrderDetail
		{
			get
			{
				return _SalesOrderDetail.Entity;
			}
			set
			{
				SalesOrderDetail entity = _SalesOrderDetail.Entity;
				if ((object)entity != value || !_SalesOrderDetail.HasLoadedOrAssignedValue)
				{
					SendPropertyChanging();
					if (entity != null)
					{
						_SalesOrderDetail.Entity = null;
						entity.FundHistories.Remove(this);
					}
					_SalesOrderDetail.Entity = value;
					if (value != null)
					{
						value.FundHistories.Add(this);
						_SalesOrderDetailID = value.SalesOrderDetailID;
					}
					else
					{
						// Clearing the detail reference likewise leaves its nullable key null.
						_SalesOrderDetailID = null;
					}
					SendPropertyChanged("SalesOrderDetail");
				}
			}
		}

		[OnDeserializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			// Rebuilds the empty references before the serializer fills in the members.
			Initialize();
		}

		static FundHistory()
		{
			emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);
		}
	}
}
