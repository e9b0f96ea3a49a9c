/*
 * Maps one row of the component table to a LINQ to SQL entity that reports each property change,
 * and keeps a tracked set of its ProductPart children. Every setter raises a changing event before
 * it writes and a changed event after, and only when the value really differs, so the change
 * tracker sees only real edits. The child set is wired to attach and detach callbacks that set
 * each part's back-reference to this component. That set is excluded from serialization, so
 * Initialize builds it in the constructor and again before DataContract deserialization.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Threading;
namespace Fenrotor.Business.Fenrotor.SolmeTec {
	
	///<summary>
	///Represents a row from <c>dbo.SolmeTec_ProductComponent</c>: a group of parts (options, add-ons) offered with a variant.
	///</summary>
	[DataContract]
	[Table(Name="dbo.SolmeTec_ProductComponent")]
	[KnownType(typeof(ProductComponent))]
	[Serializable]
	public partial class ProductComponent :
		INotifyPropertyChanging,
		INotifyPropertyChanged {
		
		/// <summary>
		/// One shared, static args object with an empty property name is reused for every changing
		/// event, so listeners learn only that some value is about to change, not which one.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Handlers are excluded from serialization, so a deserialized copy starts with no
		/// subscribers.
		/// </summary>
		[NonSerialized] private PropertyChangingEventHandler PropertyChangingEvent;
		[NonSerialized] private PropertyChangedEventHandler PropertyChangedEvent;

		private int _ProductComponentID;
		private int _PortalID;
		private int _ProductVariantID;
		private string _ProductComponentKey;
		private System.Xml.Linq.XElement _Name;
		private int _ComponentType;
		private int _DisplayOrder;
		private bool _Deleted;
		private System.DateTime _CreateDate;
		private System.DateTime _UpdateDate;
		private byte[] _RowVersion;
		/// <summary>
		/// Not serialized; Initialize rebuilds it on construction and before deserialization,
		/// otherwise it would be null.
		/// </summary>
		[NonSerialized] private EntitySet<ProductPart> _ProductParts;
		
		public ProductComponent() {
			this.Initialize();
		}

		/// <summary>
		/// The key is generated by the database and copied back on insert, so it stays 0 until the
		/// row is inserted, and it is never used in an update check.
		/// </summary>
		[Column(Storage="_ProductComponentID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=1)]
		public int ProductComponentID {
			get {
				return this._ProductComponentID;
			}
			
			set {
				// The equality guard means assigning the current value raises no events, so the
				// entity is not marked as changed; the changing event fires before the write so
				// the old value can still be captured.
				if ((this._ProductComponentID != value)) {
					this.SendPropertyChanging();
					this._ProductComponentID = value;
					this.SendPropertyChanged("ProductComponentID");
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

		[Column(Storage="_ProductVariantID", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=3)]
		public int ProductVariantID {
			get {
				return this._ProductVariantID;
			}
			
			set {
				if ((this._ProductVariantID != value)) {
					this.SendPropertyChanging();
					this._ProductVariantID = value;
					this.SendPropertyChanged("ProductVariantID");
				}
			}
		}

		[Column(Storage="_ProductComponentKey", DbType="NVarChar(256)")]
		[DataMember(Order=4)]
		public string ProductComponentKey {
			get {
				return this._ProductComponentKey;
			}
			
			set {
				// String inequality compares contents, so an equal string raises nothing.
				if ((this._ProductComponentKey != value)) {
					this.SendPropertyChanging();
					this._ProductComponentKey = value;
					this.SendPropertyChanged("ProductComponentKey");
				}
			}
		}

		/// <summary>
		/// Xml values take no part in the optimistic concurrency check.
		/// </summary>
		[Column(Storage="_Name", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=5)]
		public System.Xml.Linq.XElement Name {
			get {
				return this._Name;
			}
			
			set {
				// XElement inequality compares references: a new element with identical content
				// still counts as a change, while editing the held element in place bypasses the
				// setter and raises nothing.
				if ((this._Name != value)) {
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}

		[Column(Storage="_ComponentType", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=6)]
		public int ComponentType {
			get {
				return this._ComponentType;
			}
			
			set {
				if ((this._ComponentType != value)) {
					this.SendPropertyChanging();
					this._ComponentType = value;
					this.SendPropertyChanged("ComponentType");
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

		[Column(Storage="_Deleted", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=8)]
		public bool Deleted {
			get {
				return this._Deleted;
			}
			
			set {
				if ((this._Deleted != value)) {
					this.SendPropertyChanging();
					this._Deleted = value;
					this.SendPropertyChanged("Deleted");
				}
			}
		}

		[Column(Storage="_CreateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		[DataMember(Order=9)]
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
		[DataMember(Order=10)]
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

		/// <summary>
		/// As the version column, it is the value compared for concurrency on update and delete,
		/// and the database value is copied back after every insert and update.
		/// </summary>
		[Column(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=11)]
		public byte[] RowVersion {
			get {
				return this._RowVersion;
			}
			
			set {
				// Arrays compare by reference, so any new array raises events even with the same
				// bytes.
				if ((this._RowVersion != value)) {
					this.SendPropertyChanging();
					this._RowVersion = value;
					this.SendPropertyChanged("RowVersion");
				}
			}
		}

		/// <summary>
		/// Parts are joined to this component where their ProductComponentID equals this one's.
		/// </summary>
		[Association(Name="ProductComponent_SolmeTec_ProductPart", Storage="_ProductParts", ThisKey="ProductComponentID", OtherKey="ProductComponentID")]
		public EntitySet<ProductPart> ProductParts {
			get {
				return this._ProductParts;
			}
			
			set {
				// Assign replaces the contents of the existing set rather than the set itself, so
				// the attach and detach callbacks run for the items.
				this._ProductParts.Assign(value);
			}
		}

		///<summary>
		///Occurs when a property value is about to change.
		///</summary>
		public event PropertyChangingEventHandler PropertyChanging {
			// Lock-free add: read the current delegate, build the combined one, and publish it
			// only if the field still holds what was read.
			add {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					PropertyChangingEventHandler dstEvent = (PropertyChangingEventHandler)Delegate.Combine(oldEvent, value);
					// CompareExchange returns the value it found; if another thread changed the
					// field meanwhile, that value differs from oldEvent and the loop retries with
					// it.
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangingEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
			remove {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					// Delegate.Remove yields null once the last handler is gone, which the null
					// checks in the Send methods rely on.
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
			// Does nothing when nobody is subscribed.
			if ((this.PropertyChangingEvent != null)) {
				this.PropertyChangingEvent(this, emptyChangingEventArgs);
			}
		}
		
		///<summary>
		///Sends a <c>PropertyChanged</c> event for a given <paramref name="propertyName" />.
		///</summary>
		public virtual void SendPropertyChanged(String propertyName) {
			if ((this.PropertyChangedEvent != null)) {
				// Unlike the changing event, a new args object carries the property name.
				this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Called by the set when a part is added; it sets the part's back-reference to this
		/// component, after raising a changing event on this entity.
		/// </summary>
		private void attach_ProductParts(ProductPart entity) {
			this.SendPropertyChanging();
			entity.ProductComponent = this;
		}

		/// <summary>
		/// Called when a part is removed from the set; it clears the part's back-reference.
		/// </summary>
		private void detach_ProductParts(ProductPart entity) {
			this.SendPropertyChanging();
			entity.ProductComponent = null;
		}

		private void Initialize() {
			this._ProductParts = new EntitySet<ProductPart>(new Action<ProductPart>(this.attach_ProductParts), new Action<ProductPart>(this.detach_ProductParts));
		}

		///<summary>
		///Enables serialization of a <c>ProductComponent</c> instance.
		///</summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context) {
			// DataContract deserialization does not run the constructor, so without this call the
			// parts set would be null.
			Initialize();
		}
	}
}
