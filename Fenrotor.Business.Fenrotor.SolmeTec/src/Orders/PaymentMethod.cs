/*
 * Maps one row of dbo.SolmeTec_PaymentMethod for LINQ to SQL; the database assigns the key and the
 * rowversion, and the object reports every real property change so a DataContext can track edits.
 * Each setter compares first and does nothing on an equal value. Otherwise it raises
 * PropertyChanging, stores the field and raises PropertyChanged with the property's name. The same
 * setup runs after construction and before deserialization.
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
	/// The gateway a portal uses for one payment method: its name, the Fenrotor.Gateway.Processor type and the constructor settings.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_PaymentMethod")]
	[DataContract]
	[Serializable]
	public partial class PaymentMethod : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Reused for every PropertyChanging event; because its name is empty, listeners of that
		/// event learn only that some property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _PaymentMethodID;
		private int _PortalID;
		private int _PaymentMethodType;
		private string _PaymentGateway;
		private string _ProcessorType;
		private string _ProcessorSettings;
		private bool _Active;
		private DateTime _CreateDate;
		private DateTime _UpdateDate;
		private byte[] _RowVersion;

		/// <summary>
		/// Event fields are excluded from binary serialization, so a deserialized copy starts with
		/// no listeners.
		/// </summary>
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

		public PaymentMethod()
		{
			Initialize();
		}

		private void Initialize()
		{
			OnCreated();
		}

		partial void OnCreated();

		/// <summary>
		/// Zero until saved: the identity value is generated on insert, and AutoSync.OnInsert
		/// copies it back into the object.
		/// </summary>
		[Column(Storage = "_PaymentMethodID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int PaymentMethodID
		{
			get
			{
				return _PaymentMethodID;
			}
			set
			{
				if (_PaymentMethodID != value)
				{
					SendPropertyChanging();
					_PaymentMethodID = value;
					SendPropertyChanged("PaymentMethodID");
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
		/// Held as a plain int; the setter accepts any number, whether or not the payment method
		/// enum defines it.
		/// </summary>
		[Column(Storage = "_PaymentMethodType", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 3)]
		public int PaymentMethodType
		{
			get
			{
				return _PaymentMethodType;
			}
			set
			{
				if (_PaymentMethodType != value)
				{
					SendPropertyChanging();
					_PaymentMethodType = value;
					SendPropertyChanged("PaymentMethodType");
				}
			}
		}

		[Column(Storage = "_PaymentGateway", DbType = "NVarChar(256)")]
		[DataMember(Order = 4)]
		public string PaymentGateway
		{
			get
			{
				return _PaymentGateway;
			}
			set
			{
				// String != compares text, so assigning an equal string from another source raises
				// no events.
				if (_PaymentGateway != value)
				{
					SendPropertyChanging();
					_PaymentGateway = value;
					SendPropertyChanged("PaymentGateway");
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

		/// <summary>
		/// NVarChar(MAX) leaves the settings text unbounded, unlike the 256-character gateway and
		/// type names.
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

		[Column(Storage = "_Active", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 7)]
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
		[DataMember(Order = 8)]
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
		[DataMember(Order = 9)]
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
		/// The database writes the version column. IsVersion has LINQ to SQL check it on update and
		/// delete, and AutoSync.Always reads the new value back after each write.
		/// </summary>
		[Column(Storage = "_RowVersion", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", CanBeNull = false, IsDbGenerated = true, IsVersion = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 10)]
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
		/// Deserialization skips the constructor, so this hook calls Initialize to run OnCreated
		/// for copies rebuilt from serialized data.
		/// </summary>
		[OnDeserializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
