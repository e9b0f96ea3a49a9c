/*
 * Maps one row of dbo.SolmeTec_ProductPart to a LINQ to SQL entity that data-contract and
 * [Serializable] serializers can also handle. Each column setter acts only when the value differs:
 * it raises PropertyChanging, writes the field, then raises PropertyChanged with the property
 * name, which is the order a change-tracking data context relies on. The two association
 * properties keep the foreign-key ID fields in step with the referenced ProductComponent and
 * ProductVariant. Once a reference is loaded or assigned, the matching ID setter refuses changes.
 * Event handlers and entity references are not serialized, so OnDeserializing resets the
 * references before the members are filled.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Threading;
namespace Fenrotor.Business.Fenrotor.SolmeTec {
	
	///<summary>
	///Represents a row from <c>dbo.SolmeTec_ProductPart</c>: a variant offered as part of a component, with its default and allowed quantities.
	///</summary>
	[DataContract]
	[Table(Name="dbo.SolmeTec_ProductPart")]
	[KnownType(typeof(ProductPart))]
	[Serializable]
	public partial class ProductPart :
		INotifyPropertyChanging,
		INotifyPropertyChanged {
		
		/// <summary>
		/// One shared args object with an empty property name serves every PropertyChanging call,
		/// so subscribers learn that the object is about to change but not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Backing delegates for the two events are marked NonSerialized, so subscribers are never
		/// carried into a serialized copy.
		/// </summary>
		[NonSerialized] private PropertyChangingEventHandler PropertyChangingEvent;
		[NonSerialized] private PropertyChangedEventHandler PropertyChangedEvent;

		private int _ProductPartID;
		private int _PortalID;
		private int _ProductComponentID;
		private int _ProductVariantID;
		private int _DefaultQuantity;
		private Nullable<int> _MinOrderQuantity;
		private Nullable<int> _MaxOrderQuantity;
		private System.Xml.Linq.XElement _ModifierRule;
		private bool _Selected;
		private bool _ShowPrice;
		private bool _ShowQuantity;
		private int _DisplayOrder;
		private bool _Deleted;
		private System.DateTime _CreateDate;
		private System.DateTime _UpdateDate;
		private byte[] _RowVersion;
		/// <summary>
		/// EntityRef is a struct whose default value is an empty, unloaded reference;
		/// InitializeEntity relies on that.
		/// </summary>
		[NonSerialized] private EntityRef<ProductComponent> _ProductComponent;
		[NonSerialized] private EntityRef<ProductVariant> _ProductVariant;
		
		public ProductPart() {
			this.InitializeEntity();
		}

		/// <summary>
		/// The database fills this identity key on insert and AutoSync.OnInsert copies it back into
		/// the object; it is never part of the update check.
		/// </summary>
		[Column(Storage="_ProductPartID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=1)]
		public int ProductPartID {
			get {
				return this._ProductPartID;
			}
			
			set {
				if ((this._ProductPartID != value)) {
					this.SendPropertyChanging();
					this._ProductPartID = value;
					this.SendPropertyChanged("ProductPartID");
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

		[Column(Storage="_ProductComponentID", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=3)]
		public int ProductComponentID {
			get {
				return this._ProductComponentID;
			}
			
			set {
				if ((this._ProductComponentID != value)) {
					// While the ProductComponent reference holds a value, the ID can only change
					// through that reference, because a bare ID change would leave the two out of
					// step. Example: a part loaded with component 7 throws on ProductComponentID =
					// 8, while ProductComponentID = 7 does nothing because the equality test comes
					// first.
					if (this._ProductComponent.HasLoadedOrAssignedValue) {
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._ProductComponentID = value;
					this.SendPropertyChanged("ProductComponentID");
				}
			}
		}

		[Column(Storage="_ProductVariantID", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=4)]
		public int ProductVariantID {
			get {
				return this._ProductVariantID;
			}
			
			set {
				if ((this._ProductVariantID != value)) {
					// Same rule as ProductComponentID: a loaded or assigned ProductVariant blocks
					// a direct ID change.
					if (this._ProductVariant.HasLoadedOrAssignedValue) {
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._ProductVariantID = value;
					this.SendPropertyChanged("ProductVariantID");
				}
			}
		}

		[Column(Storage="_DefaultQuantity", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=5)]
		public int DefaultQuantity {
			get {
				return this._DefaultQuantity;
			}
			
			set {
				if ((this._DefaultQuantity != value)) {
					this.SendPropertyChanging();
					this._DefaultQuantity = value;
					this.SendPropertyChanged("DefaultQuantity");
				}
			}
		}

		[Column(Storage="_MinOrderQuantity", DbType="Int")]
		[DataMember(Order=6)]
		public Nullable<int> MinOrderQuantity {
			get {
				return this._MinOrderQuantity;
			}
			
			set {
				// This is a lifted nullable comparison: null to 5 and 5 to null count as changes,
				// but null to null does not.
				if ((this._MinOrderQuantity != value)) {
					this.SendPropertyChanging();
					this._MinOrderQuantity = value;
					this.SendPropertyChanged("MinOrderQuantity");
				}
			}
		}

		[Column(Storage="_MaxOrderQuantity", DbType="Int")]
		[DataMember(Order=7)]
		public Nullable<int> MaxOrderQuantity {
			get {
				return this._MaxOrderQuantity;
			}
			
			set {
				if ((this._MaxOrderQuantity != value)) {
					this.SendPropertyChanging();
					this._MaxOrderQuantity = value;
					this.SendPropertyChanged("MaxOrderQuantity");
				}
			}
		}

		/// <summary>
		/// SQL Server cannot compare xml values, so this column is left out of the update check.
		/// </summary>
		[Column(Storage="_ModifierRule", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=8)]
		public System.Xml.Linq.XElement ModifierRule {
			get {
				return this._ModifierRule;
			}
			
			set {
				// XElement is compared by reference, so assigning a new element with identical
				// content still raises both events and marks the entity changed.
				if ((this._ModifierRule != value)) {
					this.SendPropertyChanging();
					this._ModifierRule = value;
					this.SendPropertyChanged("ModifierRule");
				}
			}
		}

		[Column(Storage="_Selected", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=9)]
		public bool Selected {
			get {
				return this._Selected;
			}
			
			set {
				if ((this._Selected != value)) {
					this.SendPropertyChanging();
					this._Selected = value;
					this.SendPropertyChanged("Selected");
				}
			}
		}

		[Column(Storage="_ShowPrice", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=10)]
		public bool ShowPrice {
			get {
				return this._ShowPrice;
			}
			
			set {
				if ((this._ShowPrice != value)) {
					this.SendPropertyChanging();
					this._ShowPrice = value;
					this.SendPropertyChanged("ShowPrice");
				}
			}
		}

		[Column(Storage="_ShowQuantity", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=11)]
		public bool ShowQuantity {
			get {
				return this._ShowQuantity;
			}
			
			set {
				if ((this._ShowQuantity != value)) {
					this.SendPropertyChanging();
					this._ShowQuantity = value;
					this.SendPropertyChanged("ShowQuantity");
				}
			}
		}

		[Column(Storage="_DisplayOrder", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=12)]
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
		[DataMember(Order=13)]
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
		[DataMember(Order=14)]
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
		[DataMember(Order=15)]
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
		/// The database generates this rowversion and AutoSync.Always refreshes it after every
		/// insert and update; IsVersion makes it the concurrency token LINQ to SQL checks when
		/// submitting changes.
		/// </summary>
		[Column(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=16)]
		public byte[] RowVersion {
			get {
				return this._RowVersion;
			}
			
			set {
				// The byte array is compared by reference, not by content.
				if ((this._RowVersion != value)) {
					this.SendPropertyChanging();
					this._RowVersion = value;
					this.SendPropertyChanged("RowVersion");
				}
			}
		}

		[Association(Name="ProductComponent_SolmeTec_ProductPart", Storage="_ProductComponent", ThisKey="ProductComponentID", OtherKey="ProductComponentID", IsForeignKey=true)]
		public ProductComponent ProductComponent {
			get {
				return this._ProductComponent.Entity;
			}
			
			set {
				// The setter keeps both sides in step. It detaches the part from the old
				// component's ProductParts and attaches it to the new one. It then writes the ID
				// field directly, because the ProductComponentID setter would throw now that the
				// reference holds a value. Example: moving from component 7 to 9 leaves the part
				// only in 9's ProductParts with ProductComponentID 9.
				ProductComponent previousValue = this._ProductComponent.Entity;
				// The second test lets the first assignment through even when it equals the
				// unloaded default. Assigning null to an unloaded reference therefore still marks
				// it assigned and resets the ID to 0.
				if (((previousValue != value) || (this._ProductComponent.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					if ((previousValue != null)) {
						this._ProductComponent.Entity = null;
						previousValue.ProductParts.Remove(this);
					}
					this._ProductComponent.Entity = value;
					if ((value != null)) {
						value.ProductParts.Add(this);
						this._ProductComponentID = value.ProductComponentID;
					}
					else {
						this._ProductComponentID = default(int);
					}
					this.SendPropertyChanged("ProductComponent");
				}
			}
		}

		[Association(Name="ProductVariant_SolmeTec_ProductPart", Storage="_ProductVariant", ThisKey="ProductVariantID", OtherKey="ProductVariantID", IsForeignKey=true)]
		public ProductVariant ProductVariant {
			get {
				return this._ProductVariant.Entity;
			}
			
			set {
				// Unlike ProductComponent, no collection of parts on the variant is maintained
				// here; only the reference and ProductVariantID change, and null resets the ID to
				// 0.
				ProductVariant previousValue = this._ProductVariant.Entity;
				if (((previousValue != value) || (this._ProductVariant.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					this._ProductVariant.Entity = value;
					if ((value != null)) {
						this._ProductVariantID = value.ProductVariantID;
					}
					else {
						this._ProductVariantID = default(int);
					}
					this.SendPropertyChanged("ProductVariant");
				}
			}
		}

		///<summary>
		///Occurs when a property value is about to change.
		///</summary>
		public event PropertyChangingEventHandler PropertyChanging {
			add {
				PropertyChangingEventHandler oldEvent;
				// The add loop is lock-free. It reads the current delegate, builds the combined
				// one, and lets CompareExchange store it only if the field still holds what was
				// read; otherwise it retries with the value another thread stored, so concurrent
				// subscriptions are not lost.
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					PropertyChangingEventHandler dstEvent = (PropertyChangingEventHandler)Delegate.Combine(oldEvent, value);
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangingEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
			remove {
				PropertyChangingEventHandler oldEvent;
				// Same compare-and-retry loop as add, using Delegate.Remove; removing a handler
				// that is not subscribed leaves the list as it was.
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
			// The event fires only when there are subscribers, and always with the shared
			// empty-name args.
			if ((this.PropertyChangingEvent != null)) {
				this.PropertyChangingEvent(this, emptyChangingEventArgs);
			}
		}
		
		///<summary>
		///Sends a <c>PropertyChanged</c> event for a given <paramref name="propertyName" />.
		///</summary>
		public virtual void SendPropertyChanged(String propertyName) {
			if ((this.PropertyChangedEvent != null)) {
				// A fresh args object carries the changed property's name on each call.
				this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Both references start out unloaded, which is the state the association setters and the
		/// ID setters test through HasLoadedOrAssignedValue.
		/// </summary>
		private void InitializeEntity() {
			this._ProductComponent = default(EntityRef<ProductComponent>);
			this._ProductVariant = default(EntityRef<ProductVariant>);
		}

		///<summary>
		///Enables serialization of a <c>ProductPart</c> instance.
		///</summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context) {
			// Deserialization does not run the constructor, and the references are NonSerialized,
			// so they are reset here before the serialized members are read.
			InitializeEntity();
		}
	}
}
