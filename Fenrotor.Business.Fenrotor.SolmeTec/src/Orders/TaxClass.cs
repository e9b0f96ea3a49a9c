/*
 * Maps one row of the tax class table to an object that the data context can load, track and save,
 * and that data contract or binary serialization can carry. Every setter compares the new value
 * with the stored one and acts only when they differ: it raises PropertyChanging, assigns the
 * field, then raises PropertyChanged with the property name. The change tracker relies on that
 * order to keep original values from before the first edit. The database fills the identity and
 * row version and copies them back after a save, and deserialization reruns the creation hook that
 * the constructor runs.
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
	/// How a product, shipping or handling is taxed: by a tax processor (Fenrotor.Tax.Processor) when one is named, else at up to five percentage rates where the destination country is listed (all countries when empty).
	/// </summary>
	[Table(Name = "dbo.SolmeTec_TaxClass")]
	[DataContract]
	[Serializable]
	public partial class TaxClass : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared argument object with an empty property name serves every changing
		/// notification, so a setter allocates nothing before a change. Listeners learn only that
		/// the entity is about to change, not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _TaxClassID;
		private int _PortalID;
		private string _Name;
		private string _TaxCode;
		private string _ProcessorType;
		private string _ProcessorSettings;
		private decimal _Rate1;
		private decimal _Rate2;
		private decimal _Rate3;
		private decimal _Rate4;
		private decimal _Rate5;
		private string _CountryCodes;
		private bool _Active;
		private bool _Deleted;
		private DateTime _CreateDate;
		private DateTime _UpdateDate;
		private byte[] _RowVersion;

		/// <summary>
		/// The backing delegate is left out of binary serialization, so subscribers such as a
		/// context's change tracker do not travel with a serialized copy, and a deserialized object
		/// starts with no handlers.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangingEventHandler PropertyChanging;

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Called before a field is assigned. LINQ to SQL's tracker uses this signal to copy the
		/// entity's original values the first time it changes, so an assignment made without it
		/// first would go unseen at submit.
		/// </summary>
		public virtual void SendPropertyChanging()
		{
			if (PropertyChanging != null)
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Raised only after the field holds the new value, so a handler that reads the property
		/// sees the update.
		/// </summary>
		public virtual void SendPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public TaxClass()
		{
			Initialize();
		}

		/// <summary>
		/// The constructor and the deserialization callback both come through here, so the
		/// OnCreated hook runs once for every instance, however it was made.
		/// </summary>
		private void Initialize()
		{
			OnCreated();
		}

		/// <summary>
		/// A partial method without a body here. If no other part of the class implements it, the
		/// compiler removes the call, and Initialize then does nothing.
		/// </summary>
		partial void OnCreated();

		/// <summary>
		/// The database assigns this identity on insert, and AutoSync.OnInsert copies it back into
		/// the field after the submit, so a new object reads 0 until then. UpdateCheck.Never keeps
		/// it out of conflict checks.
		/// </summary>
		[Column(Storage = "_TaxClassID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int TaxClassID
		{
			get
			{
				return _TaxClassID;
			}
			set
			{
				// Equal values return without events, so assigning the current value again leaves
				// the entity unmodified in the tracker; the same guard repeats in every setter
				// below.
				if (_TaxClassID != value)
				{
					SendPropertyChanging();
					_TaxClassID = value;
					SendPropertyChanged("TaxClassID");
				}
			}
		}

		/// <summary>
		/// Not generated by the database, so a new row carries the int default of 0 unless a caller
		/// assigns a portal.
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

		[Column(Storage = "_Name", DbType = "NVarChar(256)")]
		[DataMember(Order = 3)]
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

		[Column(Storage = "_TaxCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 4)]
		public string TaxCode
		{
			get
			{
				return _TaxCode;
			}
			set
			{
				if (_TaxCode != value)
				{
					SendPropertyChanging();
					_TaxCode = value;
					SendPropertyChanged("TaxCode");
				}
			}
		}

		[Column(Storage = "_ProcessorType", DbType = "NVarChar(256)")]
		[DataMember(Order = 5)]
		public string ProcessorType
		{
			get
			{
				return _ProcessorType;
			}
			set
			{
				if (_ProcessorType != value)
				{
					SendPropertyChanging();
					_ProcessorType = value;
					SendPropertyChanged("ProcessorType");
				}
			}
		}

		[Column(Storage = "_ProcessorSettings", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 6)]
		public string ProcessorSettings
		{
			get
			{
				return _ProcessorSettings;
			}
			set
			{
				if (_ProcessorSettings != value)
				{
					SendPropertyChanging();
					_ProcessorSettings = value;
					SendPropertyChanged("ProcessorSettings");
				}
			}
		}

		/// <summary>
		/// Decimal(19,4) holds four digits after the point and up to fifteen before it, so a rate
		/// such as 7.25 round-trips as 7.2500. No code here checks a rate's range or sign.
		/// </summary>
		[Column(Storage = "_Rate1", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 7)]
		public decimal Rate1
		{
			get
			{
				return _Rate1;
			}
			set
			{
				if (_Rate1 != value)
				{
					SendPropertyChanging();
					_Rate1 = value;
					SendPropertyChanged("Rate1");
				}
			}
		}

		[Column(Storage = "_Rate2", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 8)]
		public decimal Rate2
		{
			get
			{
				return _Rate2;
			}
			set
			{
				if (_Rate2 != value)
				{
					SendPropertyChanging();
					_Rate2 = value;
					SendPropertyChanged("Rate2");
				}
			}
		}

		[Column(Storage = "_Rate3", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 9)]
		public decimal Rate3
		{
			get
			{
				return _Rate3;
			}
			set
			{
				if (_Rate3 != value)
				{
					SendPropertyChanging();
					_Rate3 = value;
					SendPropertyChanged("Rate3");
				}
			}
		}

		[Column(Storage = "_Rate4", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 10)]
		public decimal Rate4
		{
			get
			{
				return _Rate4;
			}
			set
			{
				if (_Rate4 != value)
				{
					SendPropertyChanging();
					_Rate4 = value;
					SendPropertyChanged("Rate4");
				}
			}
		}

		[Column(Storage = "_Rate5", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 11)]
		public decimal Rate5
		{
			get
			{
				return _Rate5;
			}
			set
			{
				if (_Rate5 != value)
				{
					SendPropertyChanging();
					_Rate5 = value;
					SendPropertyChanged("Rate5");
				}
			}
		}

		/// <summary>
		/// Stored as a single unbounded text value. This class neither splits nor validates it, so
		/// the code that reads the column alone defines its format.
		/// </summary>
		[Column(Storage = "_CountryCodes", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 12)]
		public string CountryCodes
		{
			get
			{
				return _CountryCodes;
			}
			set
			{
				if (_CountryCodes != value)
				{
					SendPropertyChanging();
					_CountryCodes = value;
					SendPropertyChanged("CountryCodes");
				}
			}
		}

		[Column(Storage = "_Active", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 13)]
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

		/// <summary>
		/// Deleted and Active are separate NOT NULL flags that nothing in this class couples, so
		/// each must be set on its own.
		/// </summary>
		[Column(Storage = "_Deleted", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 14)]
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

		/// <summary>
		/// Neither date is generated by the database, so the caller must set both before an insert.
		/// A DateTime left at its default of year 1 lies below the range of SQL Server's DateTime
		/// type, and the insert then fails.
		/// </summary>
		[Column(Storage = "_CreateDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 15)]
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
		[DataMember(Order = 16)]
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
		/// The server rewrites the rowversion on every insert and update, and AutoSync.Always reads
		/// it back after each save. As the version column, it is the value LINQ to SQL compares
		/// when it detects update and delete conflicts.
		/// </summary>
		[Column(Storage = "_RowVersion", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", CanBeNull = false, IsDbGenerated = true, IsVersion = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 17)]
		public byte[] RowVersion
		{
			get
			{
				return _RowVersion;
			}
			set
			{
				// Arrays are compared by reference, so a new array holding the same bytes still
				// counts as a change and raises both events.
				if (!object.Equals(_RowVersion, value))
				{
					SendPropertyChanging();
					_RowVersion = value;
					SendPropertyChanged("RowVersion");
				}
			}
		}

		/// <summary>
		/// Deserialization skips the constructor, so this callback calls Initialize, which gives
		/// deserialized objects the same OnCreated step as new ones.
		/// </summary>
		[OnDeserializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
