/*
 * Maps one row of dbo.SolmeTec_ProductCategory, which links a product to a category within a
 * portal, to a LINQ to SQL entity. Besides plain column properties, it holds EntityRef
 * associations to Category and Product, and the foreign-key ints and those references are kept in
 * step. Once a related entity is loaded or assigned, its id setter throws; assigning the entity
 * instead writes the id field directly. Setters raise PropertyChanging and PropertyChanged only on
 * real changes so LINQ to SQL can track edits. Initialize resets both references, and it runs from
 * the constructor and before deserialization.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Threading;
namespace Fenrotor.Business.Fenrotor.SolmeTec {
	
	///<summary>
	///Represents a row from <c>dbo.SolmeTec_ProductCategory</c>: a product's membership in a category.
	///</summary>
	[DataContract]
	[Table(Name="dbo.SolmeTec_ProductCategory")]
	[KnownType(typeof(ProductCategory))]
	[Serializable]
	public partial class ProductCategory :
		INotifyPropertyChanging,
		INotifyPropertyChanged {
		
		/// <summary>
		/// Reused for every PropertyChanging call, so listeners learn only that this object is
		/// changing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		[NonSerialized] private PropertyChangingEventHandler PropertyChangingEvent;
		[NonSerialized] private PropertyChangedEventHandler PropertyChangedEvent;

		private int _ProductCategoryID;
		private int _PortalID;
		private int _ProductID;
		/// <summary>
		/// Foreign-key value. Together with _ProductID, it is also written by the association
		/// setters below, not only by its own property.
		/// </summary>
		private int _CategoryID;
		/// <summary>
		/// Maps to a NOT NULL Bit. Nothing in this class keeps it true for only one row per
		/// product.
		/// </summary>
		private bool _Primary;
		/// <summary>
		/// Nullable SQL Int. Null and a number count as different in the setter, while null and
		/// null count as equal.
		/// </summary>
		private Nullable<int> _FeaturedOrder;
		private int _DisplayOrder;
		private System.DateTime _CreateDate;
		private System.DateTime _UpdateDate;
		private byte[] _RowVersion;
		/// <summary>
		/// The related entities are neither serialized nor data members, so a serialized
		/// ProductCategory carries only the ids and comes back with unloaded references.
		/// </summary>
		[NonSerialized] private EntityRef<Category> _Category;
		[NonSerialized] private EntityRef<Product> _Product;
		
		/// <summary>
		/// Runs Initialize, leaving both references in their default, unassigned state.
		/// </summary>
		public ProductCategory() {
			this.Initialize();
		}

		/// <summary>
		/// The key is generated by the database and synced back after insert, so it is 0 until
		/// then.
		/// </summary>
		[Column(Storage="_ProductCategoryID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=1)]
		public int ProductCategoryID {
			get {
				return this._ProductCategoryID;
			}
			
			set {
				if ((this._ProductCategoryID != value)) {
					this.SendPropertyChanging();
					this._ProductCategoryID = value;
					this.SendPropertyChanged("ProductCategoryID");
				}
			}
		}

		[Column(Storage="_PortalID", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=2)]
		public int PortalID {
			get {
				return this._PortalID;
			}
			
			set {
				if ((this._PortalID != value)) {
					this.SendPropertyChanging();
					this._PortalID = value;
					this.SendPropertyChanged("PortalID");
				}
			}
		}

		[Column(Storage="_ProductID", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=3)]
		public int ProductID {
			get {
				return this._ProductID;
			}
			
			set {
				if ((this._ProductID != value)) {
					// Once the Product reference has been loaded or assigned, changing the raw id
					// would contradict it, so the setter throws. In that state the id must be
					// changed by assigning Product instead.
					if (this._Product.HasLoadedOrAssignedValue) {
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._ProductID = value;
					this.SendPropertyChanged("ProductID");
				}
			}
		}

		[Column(Storage="_CategoryID", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=4)]
		public int CategoryID {
			get {
				return this._CategoryID;
			}
			
			set {
				if ((this._CategoryID != value)) {
					// Same guard for Category. For example, after Category is assigned an entity
					// with CategoryID 7, setting CategoryID to 8 throws, and assigning another
					// Category is the way to change it.
					if (this._Category.HasLoadedOrAssignedValue) {
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._CategoryID = value;
					this.SendPropertyChanged("CategoryID");
				}
			}
		}

		[Column(Storage="_Primary", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=5)]
		public bool Primary {
			get {
				return this._Primary;
			}
			
			set {
				if ((this._Primary != value)) {
					this.SendPropertyChanging();
					this._Primary = value;
					this.SendPropertyChanged("Primary");
				}
			}
		}

		[Column(Storage="_FeaturedOrder", DbType="Int")]
		[DataMember(Order=6)]
		public Nullable<int> FeaturedOrder {
			get {
				return this._FeaturedOrder;
			}
			
			set {
				if ((this._FeaturedOrder != value)) {
					this.SendPropertyChanging();
					this._FeaturedOrder = value;
					this.SendPropertyChanged("FeaturedOrder");
				}
			}
		}

		[Column(Storage="_DisplayOrder", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=7)]
		public int DisplayOrder {
			get {
				return this._DisplayOrder;
			}
			
			set {
				if ((this._DisplayOrder != value)) {
					this.SendPropertyChanging();
					this._DisplayOrder = value;
					this.SendPropertyChanged("DisplayOrder");
				}
			}
		}

		[Column(Storage="_CreateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		[DataMember(Order=8)]
		public System.DateTime CreateDate {
			get {
				return this._CreateDate;
			}
			
			set {
				if ((this._CreateDate != value)) {
					this.SendPropertyChanging();
					this._CreateDate = value;
					this.SendPropertyChanged("CreateDate");
				}
			}
		}

		[Column(Storage="_UpdateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		[DataMember(Order=9)]
		public System.DateTime UpdateDate {
			get {
				return this._UpdateDate;
			}
			
			set {
				if ((this._UpdateDate != value)) {
					this.SendPropertyChanging();
					this._UpdateDate = value;
					this.SendPropertyChanged("UpdateDate");
				}
			}
		}

		[Column(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=10)]
		public byte[] RowVersion {
			get {
				return this._RowVersion;
			}
			
			set {
				if ((this._RowVersion != value)) {
					this.SendPropertyChanging();
					this._RowVersion = value;
					this.SendPropertyChanged("RowVersion");
				}
			}
		}

		/// <summary>
		/// IsForeignKey marks this row as the child side, matching this CategoryID to the
		/// Category's CategoryID. Only the reference on this object is updated here.
		/// </summary>
		[Association(Name="Category_SolmeTec_ProductCategory", Storage="_Category", ThisKey="CategoryID", OtherKey="CategoryID", IsForeignKey=true)]
		public Category Category {
			get {
				return this._Category.Entity;
			}
			
			set {
				// The current entity is read first, so the comparison below can skip a
				// reassignment of the same object.
				Category previousValue = this._Category.Entity;
				// The setter runs when the entity differs, or when the reference has never been
				// loaded or assigned. Assigning null to a fresh object therefore still marks the
				// reference as assigned and raises events, which in turn locks CategoryID.
				if (((previousValue != value) || (this._Category.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					this._Category.Entity = value;
					// The id is written to the field directly rather than through CategoryID,
					// whose guard would throw now that the reference is assigned. No separate
					// CategoryID change event is raised, only "Category".
					if ((value != null)) {
						this._CategoryID = value.CategoryID;
					}
					else {
						// Clearing the reference sets the id to 0, which will violate the NOT NULL
						// foreign key on save unless the row is deleted or reassigned.
						this._CategoryID = default(int);
					}
					// The event is raised under the association's name, not the id's name, even
					// though both changed.
					this.SendPropertyChanged("Category");
				}
			}
		}

		/// <summary>
		/// Mirrors Category: matches this ProductID to the Product's ProductID and keeps the id and
		/// reference consistent.
		/// </summary>
		[Association(Name="Product_SolmeTec_ProductCategory", Storage="_Product", ThisKey="ProductID", OtherKey="ProductID", IsForeignKey=true)]
		public Product Product {
			get {
				return this._Product.Entity;
			}
			
			set {
				Product previousValue = this._Product.Entity;
				if (((previousValue != value) || (this._Product.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					this._Product.Entity = value;
					if ((value != null)) {
						// Bypasses the ProductID setter for the same reason as the Category case.
						// Assigning a Product with ProductID 42 stores 42 here and raises only
						// "Product".
						this._ProductID = value.ProductID;
					}
					else {
						this._ProductID = default(int);
					}
					this.SendPropertyChanged("Product");
				}
			}
		}

		///<summary>
		///Occurs when a property value is about to change.
		///</summary>
		public event PropertyChangingEventHandler PropertyChanging {
			// The handler is added lock-free. The loop retries until CompareExchange confirms no
			// other thread replaced the delegate since it was read.
			add {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					PropertyChangingEventHandler dstEvent = (PropertyChangingEventHandler)Delegate.Combine(oldEvent, value);
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangingEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
			// Removal follows the same pattern. Removing the last handler leaves null, and an
			// absent handler changes nothing.
			remove {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					PropertyChangingEventHandler dstEvent = (PropertyChangingEventHandler)Delegate.Remove(oldEvent, value);
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangingEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
		}
		
		///<summary>
		///Occurs when a property value has changed.
		///</summary>
		public event PropertyChangedEventHandler PropertyChanged {
			// Kept in a separate delegate field and updated with the same compare-and-swap loop.
			add {
				PropertyChangedEventHandler oldEvent;
				PropertyChangedEventHandler newEvent = this.PropertyChangedEvent;
				do {
					oldEvent = newEvent;
					PropertyChangedEventHandler dstEvent = (PropertyChangedEventHandler)Delegate.Combine(oldEvent, value);
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangedEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
			remove {
				PropertyChangedEventHandler oldEvent;
				PropertyChangedEventHandler newEvent = this.PropertyChangedEvent;
				do {
					oldEvent = newEvent;
					PropertyChangedEventHandler dstEvent = (PropertyChangedEventHandler)Delegate.Remove(oldEvent, value);
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangedEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
		}
		
		///<summary>
		///Sends a <c>PropertyChanging</c> event for the object.
		///</summary>
		public virtual void SendPropertyChanging() {
			// Null means no listeners, in which case nothing is raised.
			if ((this.PropertyChangingEvent != null)) {
				this.PropertyChangingEvent(this, emptyChangingEventArgs);
			}
		}
		
		///<summary>
		///Sends a <c>PropertyChanged</c> event for a given <paramref name="propertyName" />.
		///</summary>
		public virtual void SendPropertyChanged(String propertyName) {
			// Allocates args carrying the name supplied by the setter, such as "Category" or
			// "ProductID".
			if ((this.PropertyChangedEvent != null)) {
				this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Resets both references to their default, with no entity loaded or assigned. This clears
		/// the foreign-key guards and lets ProductID and CategoryID be set freely.
		/// </summary>
		private void Initialize() {
			this._Category = default(EntityRef<Category>);
			this._Product = default(EntityRef<Product>);
		}

		///<summary>
		///Enables serialization of a <c>ProductCategory</c> instance.
		///</summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context) {
			// Deserialization does not run the constructor, so this reinitializes the EntityRef
			// fields before the serialized ids are restored.
			Initialize();
		}
	}
}
