/*
 * Maps a voucher definition row to a LINQ to SQL entity with change notification on every setter,
 * scoped to a portal and a vendor by plain integer ids. It holds the face amount and a
 * PaymentLimitType stored as an int; the nested PaymentLimitTypes class gives that int named
 * constants taken from the PaymentLimitType enum. Vouchers point at a definition through
 * VoucherDefinitionID, and this class has no collection back to them.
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
	/// What a gift voucher sold as a product variant is worth and what part of an order it may pay.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_VoucherDefinition")]
	[DataContract]
	[Serializable]
	public partial class VoucherDefinition : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Reused for every PropertyChanging event; the empty name tells listeners that an
		/// unspecified property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _VoucherDefinitionID;
		private int _PortalID;
		private int _VendorID;
		private decimal _Amount;
		private int _PaymentLimitType;
		private bool _Deleted;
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

		public VoucherDefinition()
		{
			Initialize();
		}

		/// <summary>
		/// Nothing to set up, because the class has no EntitySet or EntityRef fields.
		/// </summary>
		private void Initialize()
		{
		}

		/// <summary>
		/// Identity filled by the database; it is 0 until the row is inserted and AutoSync.OnInsert
		/// copies the value back.
		/// </summary>
		[Column(Storage = "_VoucherDefinitionID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int VoucherDefinitionID
		{
			get
			{
				return _VoucherDefinitionID;
			}
			set
			{
				if (_VoucherDefinitionID != value)
				{
					SendPropertyChanging();
					_VoucherDefinitionID = value;
					SendPropertyChanged("VoucherDefinitionID");
				}
			}
		}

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

		/// <summary>
		/// Required but not checked here; an unset vendor is inserted as 0.
		/// </summary>
		[Column(Storage = "_VendorID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 3)]
		public int VendorID
		{
			get
			{
				return _VendorID;
			}
			set
			{
				if (_VendorID != value)
				{
					SendPropertyChanging();
					_VendorID = value;
					SendPropertyChanged("VendorID");
				}
			}
		}

		/// <summary>
		/// Stored as Decimal(19,4); a Voucher keeps its own InitialAmount and Amount columns, so
		/// editing this value changes no voucher row.
		/// </summary>
		[Column(Storage = "_Amount", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 4)]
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

		/// <summary>
		/// Compared with the PaymentLimitTypes constants below; the setter accepts any int,
		/// including values that no enum member has.
		/// </summary>
		[Column(Storage = "_PaymentLimitType", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 5)]
		public int PaymentLimitType
		{
			get
			{
				return _PaymentLimitType;
			}
			set
			{
				if (_PaymentLimitType != value)
				{
					SendPropertyChanging();
					_PaymentLimitType = value;
					SendPropertyChanged("PaymentLimitType");
				}
			}
		}

		/// <summary>
		/// A flag column; setting it changes only this row and no Voucher that refers to the
		/// definition.
		/// </summary>
		[Column(Storage = "_Deleted", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 6)]
		public bool Deleted
		{
			get
			{
				return _Deleted;
			}
			set
			{
				if (_Deleted != value)
				{
					SendPropertyChanging();
					_Deleted = value;
					SendPropertyChanged("Deleted");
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
		/// Version stamp for optimistic concurrency: an update carries the value that was read, and
		/// a mismatch means another writer saved first, so SubmitChanges reports a conflict.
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
		/// Values of PaymentLimitType under the names the screens use.
		/// </summary>
		public static class PaymentLimitTypes
		{
			/// <summary>
			/// const fields cast from the PaymentLimitType enum, usable in switch cases and
			/// comparable directly with the int column; they are evaluated at compile time, so
			/// callers compiled against them hold the copied value.
			/// </summary>
			public const int AmountLimited = (int)SolmeTec.PaymentLimitType.SubTotal;
			public const int AfterDiscount = (int)SolmeTec.PaymentLimitType.SubTotal;
		}

		[OnDeserializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			// Deserialization does not run the constructor, so the references are rebuilt here.
			Initialize();
		}
	}
}
