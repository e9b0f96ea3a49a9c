/*
 * Maps one row of the SolmeTec_Currency table as a LINQ to SQL entity that can also be sent
 * through DataContract and binary serialization. Every property setter compares the new value with
 * the stored one and, only when they differ, raises PropertyChanging, writes the field, then
 * raises PropertyChanged. This is how a DataContext's change tracker learns which entities to
 * update. The database generates CurrencyID and RowVersion, and RowVersion alone guards concurrent
 * updates. Both the constructor and deserialization go through Initialize, so the OnCreated hook
 * runs however an instance comes into being.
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
	/// A currency a portal shows prices in, by culture, with its rate from the primary currency; a Fenrotor.Globalization.Currency.Processor may refresh the rate.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_Currency")]
	[DataContract]
	[Serializable]
	public partial class Currency : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance with an empty property name is reused for every PropertyChanging
		/// event. The event only signals that the entity is about to change, so no new arguments
		/// are allocated per set.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _CurrencyID;
		private int _PortalID;
		private string _CultureCode;
		private decimal _ExchangeRate;
		private bool _Primary;
		private string _ProcessorType;
		private string _ProcessorSettings;
		private bool _Active;
		private DateTime _CreateDate;
		private DateTime _UpdateDate;
		private byte[] _RowVersion;

		/// <summary>
		/// The event's backing field is marked NonSerialized, so subscribers such as a DataContext
		/// tracker are not dragged along by binary serialization.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangingEventHandler PropertyChanging;

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// This is raised before a field is overwritten, so a listener can still read the old value
		/// and record the entity as modified.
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

		public Currency()
		{
			Initialize();
		}

		private void Initialize()
		{
			OnCreated();
		}

		partial void OnCreated();

		/// <summary>
		/// This is an identity primary key. AutoSync.OnInsert copies the generated number back into
		/// the field after an insert, and UpdateCheck.Never keeps it out of the concurrency
		/// comparison.
		/// </summary>
		[Column(Storage = "_CurrencyID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int CurrencyID
		{
			get
			{
				return _CurrencyID;
			}
			set
			{
				// The equality test means assigning an unchanged value raises no events and leaves
				// the entity looking unmodified.
				if (_CurrencyID != value)
				{
					SendPropertyChanging();
					_CurrencyID = value;
					SendPropertyChanged("CurrencyID");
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

		[Column(Storage = "_CultureCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 3)]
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

		/// <summary>
		/// The column holds four decimal places, so a rate like 1.23456 is stored as 1.2346 when
		/// saved.
		/// </summary>
		[Column(Storage = "_ExchangeRate", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 4)]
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

		[Column(Storage = "_Primary", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 5)]
		public bool Primary
		{
			get
			{
				return _Primary;
			}
			set
			{
				if (_Primary != value)
				{
					SendPropertyChanging();
					_Primary = value;
					SendPropertyChanged("Primary");
				}
			}
		}

		[Column(Storage = "_ProcessorType", DbType = "NVarChar(256)")]
		[DataMember(Order = 6)]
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
		[DataMember(Order = 7)]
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

		[Column(Storage = "_CreateDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 9)]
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
		[DataMember(Order = 10)]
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
		/// IsVersion makes this rowversion the only value compared when an update is checked for
		/// conflicts. AutoSync.Always reloads it after every insert and update.
		/// </summary>
		[Column(Storage = "_RowVersion", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", CanBeNull = false, IsDbGenerated = true, IsVersion = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 11)]
		public byte[] RowVersion
		{
			get
			{
				return _RowVersion;
			}
			set
			{
				// object.Equals compares array references, so a new array with identical bytes
				// still counts as a change and raises both events.
				if (!object.Equals(_RowVersion, value))
				{
					SendPropertyChanging();
					_RowVersion = value;
					SendPropertyChanged("RowVersion");
				}
			}
		}

		[OnDeserializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			// Deserialization does not call the constructor, so this callback runs Initialize to
			// give OnCreated the same chance it gets on construction.
			Initialize();
		}
	}
}
