/*
 * Maps one row of dbo.SolmeTec_HandlingMethod for LINQ to SQL. Each property reads and writes the
 * private field named by its Column attribute's Storage, so the data context fills fields directly
 * when it loads a row. Setters raise PropertyChanging before a real change and PropertyChanged
 * after it, which lets a DataContext tracking this entity know which rows to write back. The
 * DataMember orders fix the sequence of the data contract, and the deserializing hook repeats the
 * setup the constructor does.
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
	/// A handling charge: BaseAmount plus PercentAmount percent of the subtotal of lines that require handling.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_HandlingMethod")]
	[DataContract]
	[Serializable]
	public partial class HandlingMethod : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance with an empty property name serves every PropertyChanging call, so
		/// no setter allocates event data before a change; only PropertyChanged carries the
		/// property's name.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _HandlingMethodID;
		private int _PortalID;
		private int? _SellerID;
		private string _Name;
		private decimal _BaseAmount;
		private decimal _PercentAmount;
		private int? _TaxClassID;
		private bool _Active;
		private bool _Deleted;
		private DateTime _CreateDate;
		private DateTime _UpdateDate;
		private byte[] _RowVersion;

		/// <summary>
		/// Marked NonSerialized so binary serialization of the entity does not try to carry its
		/// subscribers along with it.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangingEventHandler PropertyChanging;

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Called only from setters whose new value differs, and always before the field is
		/// written, so a listener can still read the old value.
		/// </summary>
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

		/// <summary>
		/// Initialize holds the one setup step shared with OnDeserializing, so both paths reach the
		/// partial OnCreated hook.
		/// </summary>
		public HandlingMethod()
		{
			Initialize();
		}

		private void Initialize()
		{
			OnCreated();
		}

		/// <summary>
		/// A partial method declared without a body; when no other part of the class implements it,
		/// the call in Initialize does nothing.
		/// </summary>
		partial void OnCreated();

		/// <summary>
		/// Identity key assigned by the database: AutoSync.OnInsert reads the new value back into
		/// the field after an insert, so on a new object it is zero until saved.
		/// </summary>
		[Column(Storage = "_HandlingMethodID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int HandlingMethodID
		{
			get
			{
				return _HandlingMethodID;
			}
			set
			{
				if (_HandlingMethodID != value)
				{
					SendPropertyChanging();
					_HandlingMethodID = value;
					SendPropertyChanged("HandlingMethodID");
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
		/// Nullable, so object.Equals is used: a change from or to null counts as a change, while
		/// two nulls count as equal.
		/// </summary>
		[Column(Storage = "_SellerID", DbType = "Int")]
		[DataMember(Order = 3)]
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

		[Column(Storage = "_Name", DbType = "NVarChar(256)")]
		[DataMember(Order = 4)]
		public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				if (_Name != value)
				{
					SendPropertyChanging();
					_Name = value;
					SendPropertyChanged("Name");
				}
			}
		}

		[Column(Storage = "_BaseAmount", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 5)]
		public decimal BaseAmount
		{
			get
			{
				return _BaseAmount;
			}
			set
			{
				if (_BaseAmount != value)
				{
					SendPropertyChanging();
					_BaseAmount = value;
					SendPropertyChanged("BaseAmount");
				}
			}
		}

		[Column(Storage = "_PercentAmount", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 6)]
		public decimal PercentAmount
		{
			get
			{
				return _PercentAmount;
			}
			set
			{
				if (_PercentAmount != value)
				{
					SendPropertyChanging();
					_PercentAmount = value;
					SendPropertyChanged("PercentAmount");
				}
			}
		}

		[Column(Storage = "_TaxClassID", DbType = "Int")]
		[DataMember(Order = 7)]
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

		[Column(Storage = "_Active", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 8)]
		public bool Active
		{
			get
			{
				return _Active;
			}
			set
			{
				if (_Active != value)
				{
					SendPropertyChanging();
					_Active = value;
					SendPropertyChanged("Active");
				}
			}
		}

		[Column(Storage = "_Deleted", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 9)]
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
		/// The database changes rowversion on every write; IsVersion makes LINQ to SQL compare it
		/// when updating or deleting, and AutoSync.Always reloads it after each write so the next
		/// save compares against the current value.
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

		/// <summary>
		/// Deserialization does not run the constructor, so this hook calls Initialize to keep
		/// OnCreated running for rebuilt copies too.
		/// </summary>
		[OnDeserializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
