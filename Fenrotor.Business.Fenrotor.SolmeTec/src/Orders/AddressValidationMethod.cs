/*
 * Maps an address validation method row for LINQ to SQL and serialization: the portal it belongs
 * to, the countries it covers, a processor type name with its settings text, a severity and an
 * active flag. Setters raise PropertyChanging, store the value, then raise PropertyChanged, and
 * only when the value differs. Initialize calls the partial OnCreated from the constructor and
 * before deserialization, so an OnCreated body runs on both paths.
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
	/// An address validation service (Fenrotor.Globalization.Validation.Processor) for the countries listed (all when empty).
	/// </summary>
	[Table(Name = "dbo.SolmeTec_AddressValidationMethod")]
	[DataContract]
	[Serializable]
	public partial class AddressValidationMethod : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Shared empty-name arguments raised for every PropertyChanging, so listeners learn that
		/// the entity changes, not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _AddressValidationMethodID;
		private int _PortalID;
		private string _Name;
		private string _CountryCodes;
		private string _ProcessorType;
		private string _ProcessorSettings;
		private int _ValidationSeverity;
		private bool _Active;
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

		public AddressValidationMethod()
		{
			Initialize();
		}

		private void Initialize()
		{
			OnCreated();
		}

		/// <summary>
		/// Partial method with no body declared here; a call to it does nothing unless a body is
		/// declared.
		/// </summary>
		partial void OnCreated();

		[Column(Storage = "_AddressValidationMethodID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int AddressValidationMethodID
		{
			get
			{
				return _AddressValidationMethodID;
			}
			set
			{
				if (_AddressValidationMethodID != value)
				{
					SendPropertyChanging();
					_AddressValidationMethodID = value;
					SendPropertyChanged("AddressValidationMethodID");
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

		/// <summary>
		/// One NVarChar(MAX) string; this class neither splits nor checks it.
		/// </summary>
		[Column(Storage = "_CountryCodes", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 4)]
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

		/// <summary>
		/// Name of the processor, kept as text; nothing here resolves or checks it.
		/// </summary>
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

		/// <summary>
		/// Settings for the processor as free text of any length, stored and returned unchanged.
		/// </summary>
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
		/// Any int is accepted; no range is enforced here.
		/// </summary>
		[Column(Storage = "_ValidationSeverity", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 7)]
		public int ValidationSeverity
		{
			get
			{
				return _ValidationSeverity;
			}
			set
			{
				if (_ValidationSeverity != value)
				{
					SendPropertyChanging();
					_ValidationSeverity = value;
					SendPropertyChanged("ValidationSeverity");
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
		/// Database-generated concurrency token: checked on update, and reloaded after every insert
		/// and update through AutoSync.Always.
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
				// object.Equals on arrays compares references, so a new array with equal bytes
				// still counts as a change.
				if (!object.Equals(_RowVersion, value))
				{
					SendPropertyChanging();
					_RowVersion = value;
					SendPropertyChanged("RowVersion");
				}
			}
		}

		/// <summary>
		/// Deserialization skips the constructor; running Initialize here still calls OnCreated
		/// once for the object.
		/// </summary>
		[OnDeserializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
