/*
 * Maps one row of the dbo.SolmeTec_Coupon table for LINQ to SQL and for data-contract and binary
 * serialization: a per-portal code with an active flag and an optional start and stop date. Every
 * property setter follows one pattern. When the new value differs, it raises PropertyChanging,
 * stores the field, then raises PropertyChanged with the property name. LINQ to SQL change
 * tracking relies on that order to capture original values before the first edit. CouponID and
 * RowVersion are generated by the database and copied back by LINQ to SQL on submit, so callers
 * set only the other columns.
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
	/// A coupon code a customer enters at checkout; the promotion rules read the codes of an order.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_Coupon")]
	[DataContract]
	[Serializable]
	public partial class Coupon : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance serves every PropertyChanging call, so listeners get an empty
		/// property name; the event only signals that the entity is about to become dirty.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _CouponID;
		private int _PortalID;
		private string _Code;
		private bool _Active;
		private DateTime? _StartDate;
		private DateTime? _StopDate;
		private DateTime _CreateDate;
		private DateTime _UpdateDate;
		private byte[] _RowVersion;

		/// <summary>
		/// The event fields are left out of binary serialization, so subscribers are not serialized
		/// with the coupon and a deserialized copy starts with no handlers.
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

		public Coupon()
		{
			Initialize();
		}

		/// <summary>
		/// Empty because Coupon has no entity references; the constructor and OnDeserializing still
		/// share this single initialization path.
		/// </summary>
		private void Initialize()
		{
		}

		/// <summary>
		/// IsDbGenerated means LINQ to SQL does not insert this value; the database assigns it and
		/// AutoSync.OnInsert copies it back after the insert.
		/// </summary>
		[Column(Storage = "_CouponID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int CouponID
		{
			get
			{
				return _CouponID;
			}
			set
			{
				// Assigning the value the property already holds raises no events, so the entity
				// is not marked as changed.
				if (_CouponID != value)
				{
					SendPropertyChanging();
					_CouponID = value;
					SendPropertyChanged("CouponID");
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

		[Column(Storage = "_Code", DbType = "NVarChar(256)")]
		[DataMember(Order = 3)]
		public string Code
		{
			get
			{
				return _Code;
			}
			set
			{
				// Strings compare by value, so an equal code is a no-op, while null and empty
				// count as different values.
				if (_Code != value)
				{
					SendPropertyChanging();
					_Code = value;
					SendPropertyChanged("Code");
				}
			}
		}

		[Column(Storage = "_Active", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 4)]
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

		[Column(Storage = "_StartDate", DbType = "DateTime")]
		[DataMember(Order = 5)]
		public DateTime? StartDate
		{
			get
			{
				return _StartDate;
			}
			set
			{
				// object.Equals compares the nullable dates by value: null to null is a no-op,
				// null to a date raises both events.
				if (!object.Equals(_StartDate, value))
				{
					SendPropertyChanging();
					_StartDate = value;
					SendPropertyChanged("StartDate");
				}
			}
		}

		[Column(Storage = "_StopDate", DbType = "DateTime")]
		[DataMember(Order = 6)]
		public DateTime? StopDate
		{
			get
			{
				return _StopDate;
			}
			set
			{
				if (!object.Equals(_StopDate, value))
				{
					SendPropertyChanging();
					_StopDate = value;
					SendPropertyChanged("StopDate");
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
		/// The concurrency token: LINQ to SQL adds it to the WHERE clause of updates and deletes
		/// and reloads it after every insert and update (AutoSync.Always).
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
				// byte[] compares by reference, so a new array with identical bytes still raises
				// both events.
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
