/*
 * Maps one row of dbo.SolmeTec_Seller for LINQ to SQL and for serialization: a per-portal seller
 * with an XML name, an email address and a Deleted flag. Every setter raises PropertyChanging,
 * stores the value and raises PropertyChanged, and it skips all three when the value is unchanged,
 * so LINQ to SQL sees only real edits. The key and RowVersion come from the database and are
 * copied back on submit. The class holds no entity references, which is why Initialize is empty.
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
	/// A seller that products name (Product.SellerID) and orders are placed with.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_Seller")]
	[DataContract]
	[Serializable]
	public partial class Seller : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Shared by all PropertyChanging calls, so handlers always see an empty property name.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _SellerID;
		private int _PortalID;
		private XElement _Name;
		private string _Email;
		private bool _Deleted;
		private DateTime _CreateDate;
		private DateTime _UpdateDate;
		private byte[] _RowVersion;

		/// <summary>
		/// Left out of binary serialization, so a deserialized seller has no event handlers.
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

		public Seller()
		{
			Initialize();
		}

		private void Initialize()
		{
		}

		/// <summary>
		/// Generated by the database and copied back after insert; UpdateCheck.Never leaves it out
		/// of concurrency checks.
		/// </summary>
		[Column(Storage = "_SellerID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int SellerID
		{
			get
			{
				return _SellerID;
			}
			set
			{
				if (_SellerID != value)
				{
					SendPropertyChanging();
					_SellerID = value;
					SendPropertyChanged("SellerID");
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
		/// Xml column excluded from concurrency checks, as SQL Server cannot compare xml values for
		/// equality.
		/// </summary>
		[Column(Storage = "_Name", DbType = "Xml", UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 3)]
		public XElement Name
		{
			get
			{
				return _Name;
			}
			set
			{
				// Reference comparison: an equal copy raises events, an in-place edit of the
				// element raises none.
				if (_Name != value)
				{
					SendPropertyChanging();
					_Name = value;
					SendPropertyChanged("Name");
				}
			}
		}

		/// <summary>
		/// The address the seller is told at, e.g. of a review written on its product.
		/// </summary>
		[Column(Storage = "_Email", DbType = "NVarChar(256)")]
		[DataMember(Order = 8)]
		public string Email
		{
			// Email has DataMember Order 8, after RowVersion's 7, so data-contract output lists it
			// last even though it is declared third.
			get
			{
				return _Email;
			}
			set
			{
				if (_Email != value)
				{
					SendPropertyChanging();
					_Email = value;
					SendPropertyChanged("Email");
				}
			}
		}

		/// <summary>
		/// Deleted is only a flag column, so a deleted seller remains as a row; nothing in this
		/// class filters on it.
		/// </summary>
		[Column(Storage = "_Deleted", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 4)]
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
		[DataMember(Order = 5)]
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
		[DataMember(Order = 6)]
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
		/// The concurrency token LINQ to SQL checks on update and delete and reloads after each
		/// insert and update.
		/// </summary>
		[Column(Storage = "_RowVersion", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", IsDbGenerated = true, IsVersion = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 7)]
		public byte[] RowVersion
		{
			get
			{
				return _RowVersion;
			}
			set
			{
				// byte[] compares by reference, so an identical but distinct array still raises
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
