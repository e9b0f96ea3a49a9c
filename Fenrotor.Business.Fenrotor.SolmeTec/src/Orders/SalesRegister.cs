/*
 * Maps one row of dbo.SolmeTec_SalesRegister to an object that LINQ to SQL can load, track and
 * save, and that can be serialized as a data contract or with the binary formatter. Each setter
 * compares the new value with the stored one. Only when they differ does it raise PropertyChanging
 * before the field changes and PropertyChanged after, which is how a DataContext learns that the
 * row needs an update. SalesOrderID and UserID are plain nullable numbers with no association
 * objects, so nothing here loads or checks the rows they name.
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
	/// A point of sale: the order its key has open.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_SalesRegister")]
	[DataContract]
	[Serializable]
	public partial class SalesRegister : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance with an empty property name is sent for every change, so
		/// PropertyChanging listeners learn only that something on this row is about to change, not
		/// which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _SalesRegisterID;
		private int _PortalID;
		private string _SalesRegisterKey;
		private int? _SalesOrderID;
		private int? _UserID;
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

		public SalesRegister()
		{
			Initialize();
		}

		/// <summary>
		/// Called from both the constructor and OnDeserializing, because deserializers do not run
		/// the constructor; OnCreated is a hook that another part of this partial class may fill
		/// in.
		/// </summary>
		private void Initialize()
		{
			OnCreated();
		}

		partial void OnCreated();

		/// <summary>
		/// The database assigns this identity on insert, and AutoSync.OnInsert copies it back after
		/// the insert, so a new object holds 0 until it has been saved.
		/// </summary>
		[Column(Storage = "_SalesRegisterID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int SalesRegisterID
		{
			get
			{
				return _SalesRegisterID;
			}
			set
			{
				if (_SalesRegisterID != value)
				{
					SendPropertyChanging();
					_SalesRegisterID = value;
					SendPropertyChanged("SalesRegisterID");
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

		[Column(Storage = "_SalesRegisterKey", DbType = "NVarChar(256)")]
		[DataMember(Order = 3)]
		public string SalesRegisterKey
		{
			get
			{
				return _SalesRegisterKey;
			}
			set
			{
				if (_SalesRegisterKey != value)
				{
					SendPropertyChanging();
					_SalesRegisterKey = value;
					SendPropertyChanged("SalesRegisterKey");
				}
			}
		}

		[Column(Storage = "_SalesOrderID", DbType = "Int")]
		[DataMember(Order = 4)]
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

		[Column(Storage = "_UserID", DbType = "Int")]
		[DataMember(Order = 5)]
		public int? UserID
		{
			get
			{
				return _UserID;
			}
			set
			{
				if (!object.Equals(_UserID, value))
				{
					SendPropertyChanging();
					_UserID = value;
					SendPropertyChanged("UserID");
				}
			}
		}

		[Column(Storage = "_CreateDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 6)]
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

		/// <summary>
		/// IsVersion makes LINQ to SQL compare this rowversion in its update and delete statements
		/// to detect that another writer changed the row; AutoSync.Always reads it back after every
		/// write.
		/// </summary>
		[Column(Storage = "_RowVersion", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", CanBeNull = false, IsDbGenerated = true, IsVersion = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 8)]
		public byte[] RowVersion
		{
			get
			{
				return _RowVersion;
			}
			set
			{
				// object.Equals on arrays compares references, so assigning a new array with the
				// same bytes still raises both events.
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
			Initialize();
		}
	}
}
