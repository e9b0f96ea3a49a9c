/*
 * Maps one row of dbo.SolmeTec_RewardsPoint for LINQ to SQL and for serialization: a points
 * balance with an integer status for one user in one portal. Each setter raises PropertyChanging,
 * stores the value and raises PropertyChanged, and does nothing when the value is unchanged, so
 * LINQ to SQL tracks only real edits. The key and RowVersion are database-generated and refreshed
 * by LINQ to SQL on submit. The record holds no entity references, so Initialize has nothing to
 * reset.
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
	/// The rewards points balance of a customer.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_RewardsPoint")]
	[DataContract]
	[Serializable]
	public partial class RewardsPoint : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Shared by every PropertyChanging call, so handlers always see an empty property name
		/// rather than the one being changed.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _RewardsPointID;
		private int _PortalID;
		private int _UserID;
		private int _Points;
		private int _Status;
		private DateTime _CreateDate;
		private DateTime _UpdateDate;
		private byte[] _RowVersion;

		/// <summary>
		/// Excluded from binary serialization, so handlers are not carried along and a deserialized
		/// record has no subscribers.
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

		public RewardsPoint()
		{
			Initialize();
		}

		private void Initialize()
		{
		}

		/// <summary>
		/// The database assigns this key, AutoSync.OnInsert copies it back after insert, and
		/// UpdateCheck.Never keeps it out of concurrency checks.
		/// </summary>
		[Column(Storage = "_RewardsPointID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int RewardsPointID
		{
			get
			{
				return _RewardsPointID;
			}
			set
			{
				if (_RewardsPointID != value)
				{
					SendPropertyChanging();
					_RewardsPointID = value;
					SendPropertyChanged("RewardsPointID");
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

		[Column(Storage = "_UserID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 3)]
		public int UserID
		{
			get
			{
				return _UserID;
			}
			set
			{
				if (_UserID != value)
				{
					SendPropertyChanging();
					_UserID = value;
					SendPropertyChanged("UserID");
				}
			}
		}

		/// <summary>
		/// Any int is accepted and stored as given, negative values included; the setter only
		/// checks whether the value changed.
		/// </summary>
		[Column(Storage = "_Points", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 4)]
		public int Points
		{
			get
			{
				return _Points;
			}
			set
			{
				if (_Points != value)
				{
					SendPropertyChanging();
					_Points = value;
					SendPropertyChanged("Points");
				}
			}
		}

		/// <summary>
		/// Kept as a raw int; this class defines no set of allowed values.
		/// </summary>
		[Column(Storage = "_Status", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 5)]
		public int Status
		{
			get
			{
				return _Status;
			}
			set
			{
				if (_Status != value)
				{
					SendPropertyChanging();
					_Status = value;
					SendPropertyChanged("Status");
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
		/// The concurrency token, checked by LINQ to SQL on update and delete and reloaded after
		/// each insert and update.
		/// </summary>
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
				// Compared by reference, so an equal but distinct array still raises both events.
				if (_RowVersion != value)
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
			// Deserialization does not run the constructor, so the references are rebuilt here.
			Initialize();
		}
	}
}
