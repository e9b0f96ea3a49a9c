/*
 * Maps a wish list line, which ties a wish list to a product variant with a wished-for quantity,
 * for LINQ to SQL and serialization, with the same compare-then-notify setters as WishList. Each
 * foreign key is held both as an int column and as an EntityRef; while a reference is loaded or
 * assigned its id cannot be set directly, and setting the reference rewrites the id. The WishList
 * setter also moves the line between the lists' WishListDetails sets, whose callbacks call back
 * into it, so both sides stay consistent.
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
	/// A product variant on a wish list and how many the owner wishes for.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_WishListDetail")]
	[DataContract]
	[Serializable]
	public partial class WishListDetail : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Shared empty-name arguments for every PropertyChanging, as in WishList.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _WishListDetailID;
		private int _WishListID;
		private int _ProductVariantID;
		private int _DesiredQuantity;
		private DateTime _WishListDetailDate;
		private DateTime _CreateDate;
		private DateTime _UpdateDate;
		private byte[] _RowVersion;
		/// <summary>
		/// Not serialized; after deserialization WishList and ProductVariant read null while the id
		/// fields still hold the keys.
		/// </summary>
		[NonSerialized]
		private EntityRef<WishList> _WishList;
		[NonSerialized]
		private EntityRef<ProductVariant> _ProductVariant;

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

		public WishListDetail()
		{
			Initialize();
		}

		/// <summary>
		/// Resets both references to empty EntityRefs with no loader and no value; called from the
		/// constructor and before deserialization.
		/// </summary>
		private void Initialize()
		{
			_WishList = default(EntityRef<WishList>);
			_ProductVariant = default(EntityRef<ProductVariant>);
		}

		[Column(Storage = "_WishListDetailID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int WishListDetailID
		{
			get
			{
				return _WishListDetailID;
			}
			set
			{
				if (_WishListDetailID != value)
				{
					SendPropertyChanging();
					_WishListDetailID = value;
					SendPropertyChanged("WishListDetailID");
				}
			}
		}

		[Column(Storage = "_WishListID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 2)]
		public int WishListID
		{
			get
			{
				return _WishListID;
			}
			set
			{
				if (_WishListID != value)
				{
					// Once the reference has been loaded or assigned, the key may change only
					// through that reference; the exception keeps the id and the reference from
					// disagreeing.
					if (_WishList.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					SendPropertyChanging();
					_WishListID = value;
					SendPropertyChanged("WishListID");
				}
			}
		}

		[Column(Storage = "_ProductVariantID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 3)]
		public int ProductVariantID
		{
			get
			{
				return _ProductVariantID;
			}
			set
			{
				if (_ProductVariantID != value)
				{
					// Same rule for the product variant key.
					if (_ProductVariant.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					SendPropertyChanging();
					_ProductVariantID = value;
					SendPropertyChanged("ProductVariantID");
				}
			}
		}

		/// <summary>
		/// No range check: zero or a negative number is stored as given.
		/// </summary>
		[Column(Storage = "_DesiredQuantity", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 4)]
		public int DesiredQuantity
		{
			get
			{
				return _DesiredQuantity;
			}
			set
			{
				if (_DesiredQuantity != value)
				{
					SendPropertyChanging();
					_DesiredQuantity = value;
					SendPropertyChanged("DesiredQuantity");
				}
			}
		}

		[Column(Storage = "_WishListDetailDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 5)]
		public DateTime WishListDetailDate
		{
			get
			{
				return _WishListDetailDate;
			}
			set
			{
				if (_WishListDetailDate != value)
				{
					SendPropertyChanging();
					_WishListDetailDate = value;
					SendPropertyChanged("WishListDetailDate");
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
				if (_RowVersion != value)
				{
					SendPropertyChanging();
					_RowVersion = value;
					SendPropertyChanged("RowVersion");
				}
			}
		}

		/// <summary>
		/// Owning side of the link with WishList.WishListDetails; IsForeignKey marks this row's
		/// WishListID as the key.
		/// </summary>
		[Association(Name = "WishList_WishListDetail", Storage = "_WishList", ThisKey = "WishListID", OtherKey = "WishListID", IsForeignKey = true)]
		public WishList WishList
		{
			get
			{
				return _WishList.Entity;
			}
			set
			{
				WishList previousValue = _WishList.Entity;
				// Also runs when the same object is assigned to a reference not yet loaded, so the
				// first assignment always takes effect.
				if ((object)previousValue != value || !_WishList.HasLoadedOrAssignedValue)
				{
					SendPropertyChanging();
					// Order matters: the reference is cleared before removal, so the old set's
					// detach callback, which sets WishList to null, finds nothing left to change
					// and does not recurse.
					if (previousValue != null)
					{
						_WishList.Entity = null;
						previousValue.WishListDetails.Remove(this);
					}
					_WishList.Entity = value;
					if (value != null)
					{
						value.WishListDetails.Add(this);
						// Copies the list's id, which is 0 while that list is not yet inserted.
						_WishListID = value.WishListID;
					}
					else
					{
						// Clearing the reference also sets the key to 0.
						_WishListID = default(int);
					}
					SendPropertyChanged("WishList");
				}
			}
		}

		[Association(Name = "ProductVariant_WishListDetail_ProductVariant", Storage = "_ProductVariant", ThisKey = "ProductVariantID", OtherKey = "ProductVariantID", IsForeignKey = true)]
		public ProductVariant ProductVariant
		{
			get
			{
				return _ProductVariant.Entity;
			}
			set
			{
				// Unlike WishList, no collection on the variant is updated; only the reference and
				// ProductVariantID change.
				if ((object)_ProductVariant.Entity != value || !_ProductVariant.HasLoadedOrAssignedValue)
				{
					SendPropertyChanging();
					_ProductVariant.Entity = value;
					_ProductVariantID = value != null ? value.ProductVariantID : default(int);
					SendPropertyChanged("ProductVariant");
				}
			}
		}


		/// <summary>
		/// Runs before the fields are read back, so both references start empty whatever the
		/// serialized object held.
		/// </summary>
		[OnDeserializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			// Deserialization does not run the constructor, so the references are rebuilt here.
			Initialize();
		}
	}
}
