/*
 * Maps one row of the shipping method table to an object that LINQ to SQL can load, track and
 * save, and that DataContractSerializer or binary serialization can carry. Each property setter
 * first compares the new value with its field. Only on a real change does it raise
 * PropertyChanging, store the value and then raise PropertyChanged with the property's name, which
 * is how a tracking data context learns what to write back. The controllers filter methods by
 * PortalID, SellerID, Active, Deleted, CountryCodes and the order amount limits, and sort them by
 * DisplayOrder. They then price each one either through the processor fields or through the two
 * rates.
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
	/// A way of shipping. With a processor (Fenrotor.Shipping.Processor) the carrier prices the service named UniversalServiceName; else BaseRate plus WeightRate per unit of weight.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_ShippingMethod")]
	[DataContract]
	[Serializable]
	public partial class ShippingMethod : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance with an empty property name serves every PropertyChanging event, so
		/// listeners learn only that something is about to change, not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		/// <summary>
		/// Each Column attribute names one of these fields as its Storage, so LINQ to SQL reads and
		/// writes the fields directly when loading rows, without going through the setters and
		/// their events.
		/// </summary>
		private int _ShippingMethodID;
		private int _PortalID;
		/// <summary>
		/// Null marks a method offered for every seller; the controller lists it alongside methods
		/// whose SellerID equals the order's seller.
		/// </summary>
		private int? _SellerID;
		private string _Name;
		private string _UniversalServiceName;
		/// <summary>
		/// When not empty, the rate comes from the carrier processor built from this type and
		/// ProcessorSettings, and BaseRate and WeightRate are not used.
		/// </summary>
		private string _ProcessorType;
		/// <summary>
		/// Passed whole to the processor, and also read for the OriginPostalCode,
		/// OriginCountryCode, OriginSubdivisionCode and OriginCity keys that give the shipment's
		/// origin.
		/// </summary>
		private string _ProcessorSettings;
		private decimal _BaseRate;
		private decimal _WeightRate;
		/// <summary>
		/// Null means no limit; both bounds are inclusive against the order subtotal, so with a
		/// MinOrderAmount of 50 an order of exactly 50 qualifies.
		/// </summary>
		private decimal? _MinOrderAmount;
		private decimal? _MaxOrderAmount;
		/// <summary>
		/// An order whose subtotal reaches this amount ships for 0, and no carrier is asked.
		/// </summary>
		private decimal? _FreeShippingAmount;
		/// <summary>
		/// Null, empty or whitespace lets the method ship to every country.
		/// </summary>
		private string _CountryCodes;
		/// <summary>
		/// Null leaves the shipping rate untaxed, since no tax class means five zero rates.
		/// </summary>
		private int? _TaxClassID;
		private int _DisplayOrder;
		private bool _Active;
		private bool _Deleted;
		private DateTime _CreateDate;
		private DateTime _UpdateDate;
		private byte[] _RowVersion;

		/// <summary>
		/// The event fields are excluded from binary serialization, so subscribers are not
		/// serialized along with the entity.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangingEventHandler PropertyChanging;

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Called before each field assignment; when no handler is attached, nothing is raised.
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

		public ShippingMethod()
		{
			Initialize();
		}

		/// <summary>
		/// Both the constructor and OnDeserializing go through here, so the OnCreated hook runs
		/// however an instance comes into being.
		/// </summary>
		private void Initialize()
		{
			OnCreated();
		}

		/// <summary>
		/// A partial method: when no other part of the class gives it a body, the call in
		/// Initialize does nothing.
		/// </summary>
		partial void OnCreated();

		/// <summary>
		/// The database assigns the identity value; AutoSync.OnInsert reads it back into the object
		/// after an insert, and the key is left out of update checks.
		/// </summary>
		[Column(Storage = "_ShippingMethodID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int ShippingMethodID
		{
			get
			{
				return _ShippingMethodID;
			}
			set
			{
				if (_ShippingMethodID != value)
				{
					SendPropertyChanging();
					_ShippingMethodID = value;
					SendPropertyChanged("ShippingMethodID");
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
				// object.Equals treats two nulls as equal and compares a value with null without
				// throwing, which a plain nullable comparison in this form would not express as
				// directly.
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
				// The string != operator compares contents, so assigning an equal string raises no
				// events.
				if (_Name != value)
				{
					SendPropertyChanging();
					_Name = value;
					SendPropertyChanged("Name");
				}
			}
		}

		[Column(Storage = "_UniversalServiceName", DbType = "NVarChar(256)")]
		[DataMember(Order = 5)]
		public string UniversalServiceName
		{
			get
			{
				return _UniversalServiceName;
			}
			set
			{
				if (_UniversalServiceName != value)
				{
					SendPropertyChanging();
					_UniversalServiceName = value;
					SendPropertyChanged("UniversalServiceName");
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

		/// <summary>
		/// Decimal(19,4) keeps four decimal places in the database.
		/// </summary>
		[Column(Storage = "_BaseRate", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 8)]
		public decimal BaseRate
		{
			get
			{
				return _BaseRate;
			}
			set
			{
				if (_BaseRate != value)
				{
					SendPropertyChanging();
					_BaseRate = value;
					SendPropertyChanged("BaseRate");
				}
			}
		}

		[Column(Storage = "_WeightRate", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 9)]
		public decimal WeightRate
		{
			get
			{
				return _WeightRate;
			}
			set
			{
				if (_WeightRate != value)
				{
					SendPropertyChanging();
					_WeightRate = value;
					SendPropertyChanged("WeightRate");
				}
			}
		}

		[Column(Storage = "_MinOrderAmount", DbType = "Decimal(19,4)")]
		[DataMember(Order = 10)]
		public decimal? MinOrderAmount
		{
			get
			{
				return _MinOrderAmount;
			}
			set
			{
				if (!object.Equals(_MinOrderAmount, value))
				{
					SendPropertyChanging();
					_MinOrderAmount = value;
					SendPropertyChanged("MinOrderAmount");
				}
			}
		}

		[Column(Storage = "_MaxOrderAmount", DbType = "Decimal(19,4)")]
		[DataMember(Order = 11)]
		public decimal? MaxOrderAmount
		{
			get
			{
				return _MaxOrderAmount;
			}
			set
			{
				if (!object.Equals(_MaxOrderAmount, value))
				{
					SendPropertyChanging();
					_MaxOrderAmount = value;
					SendPropertyChanged("MaxOrderAmount");
				}
			}
		}

		[Column(Storage = "_FreeShippingAmount", DbType = "Decimal(19,4)")]
		[DataMember(Order = 12)]
		public decimal? FreeShippingAmount
		{
			get
			{
				return _FreeShippingAmount;
			}
			set
			{
				if (!object.Equals(_FreeShippingAmount, value))
				{
					SendPropertyChanging();
					_FreeShippingAmount = value;
					SendPropertyChanged("FreeShippingAmount");
				}
			}
		}

		[Column(Storage = "_CountryCodes", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 13)]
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

		[Column(Storage = "_TaxClassID", DbType = "Int")]
		[DataMember(Order = 14)]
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

		[Column(Storage = "_DisplayOrder", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 15)]
		public int DisplayOrder
		{
			get
			{
				return _DisplayOrder;
			}
			set
			{
				if (_DisplayOrder != value)
				{
					SendPropertyChanging();
					_DisplayOrder = value;
					SendPropertyChanged("DisplayOrder");
				}
			}
		}

		[Column(Storage = "_Active", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 16)]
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
		[DataMember(Order = 17)]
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
		[DataMember(Order = 18)]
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
		[DataMember(Order = 19)]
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
		/// A rowversion column that the database changes on every write. LINQ to SQL compares it to
		/// detect concurrent edits, and AutoSync.Always reads the new value back after each insert
		/// and update.
		/// </summary>
		[Column(Storage = "_RowVersion", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", CanBeNull = false, IsDbGenerated = true, IsVersion = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 20)]
		public byte[] RowVersion
		{
			get
			{
				return _RowVersion;
			}
			set
			{
				// object.Equals on byte arrays compares references, so a new array holding the
				// same bytes still counts as a change.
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
			// Serializers create the object without running the constructor, and this callback
			// runs before the members are filled, so Initialize is called here instead.
			Initialize();
		}
	}
}
