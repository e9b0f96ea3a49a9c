/*
 * Maps one row of dbo.SolmeTec_RequiredProduct, which links a variant to a second variant by a
 * quantity and deferral settings, so that a LINQ to SQL DataContext can query, track and save it,
 * and so that it can be serialized. Each property setter skips unchanged values, raises
 * PropertyChanging before storing and PropertyChanged after it, and the change tracker uses those
 * events to decide what to write. The key and row version are filled by the database, and the row
 * version is what update and delete conflicts are checked against. The constructor and the
 * deserialization hook run the same Initialize step.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Threading;
namespace Fenrotor.Business.Fenrotor.SolmeTec {
	
	///<summary>
	///Represents a row from <c>dbo.SolmeTec_RequiredProduct</c>: a variant that must be bought together with another.
	///</summary>
	[DataContract]
	[Table(Name="dbo.SolmeTec_RequiredProduct")]
	[KnownType(typeof(RequiredProduct))]
	[Serializable]
	public partial class RequiredProduct :
		INotifyPropertyChanging,
		INotifyPropertyChanged {
		
		/// <summary>
		/// One shared instance is enough because the change tracker only needs to know that some
		/// property is about to change, not which one, so no new args are allocated per setter
		/// call.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Handlers are left out of serialization, so a deserialized copy starts with no
		/// subscribers and both fields null until something subscribes again.
		/// </summary>
		[NonSerialized] private PropertyChangingEventHandler PropertyChangingEvent;
		[NonSerialized] private PropertyChangedEventHandler PropertyChangedEvent;

		private int _RequiredProductID;
		private int _PortalID;
		private int _ProductVariantID;
		private int _RequiredProductVariantID;
		private int _Quantity;
		private int _DeferInterval;
		private int _DeferIntervalType;
		private Nullable<System.DateTime> _DeferDate;
		private bool _Published;
		private System.DateTime _CreateDate;
		private System.DateTime _UpdateDate;
		private byte[] _RowVersion;
		
		public RequiredProduct() {
			this.Initialize();
		}

		/// <summary>
		/// The database assigns this identity value, so it is left out of the INSERT and read back
		/// into the entity once SubmitChanges inserts the row.
		/// </summary>
		[Column(Storage="_RequiredProductID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=1)]
		public int RequiredProductID {
			get {
				return this._RequiredProductID;
			}
			
			set {
				// Assigning the value the field already holds raises no events and does not mark
				// the entity as modified.
				if ((this._RequiredProductID != value)) {
					// Raised before the field is overwritten so a listening change tracker can
					// still capture the old value of the row.
					this.SendPropertyChanging();
					this._RequiredProductID = value;
					this.SendPropertyChanged("RequiredProductID");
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

		[Column(Storage="_RequiredProductVariantID", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=4)]
		public int RequiredProductVariantID {
			get {
				return this._RequiredProductVariantID;
			}
			
			set {
				if ((this._RequiredProductVariantID != value)) {
					this.SendPropertyChanging();
					this._RequiredProductVariantID = value;
					this.SendPropertyChanged("RequiredProductVariantID");
				}
			}
		}

		[Column(Storage="_Quantity", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=5)]
		public int Quantity {
			get {
				return this._Quantity;
			}
			
			set {
				if ((this._Quantity != value)) {
					this.SendPropertyChanging();
					this._Quantity = value;
					this.SendPropertyChanged("Quantity");
				}
			}
		}

		[Column(Storage="_DeferInterval", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=6)]
		public int DeferInterval {
			get {
				return this._DeferInterval;
			}
			
			set {
				if ((this._DeferInterval != value)) {
					this.SendPropertyChanging();
					this._DeferInterval = value;
					this.SendPropertyChanged("DeferInterval");
				}
			}
		}

		[Column(Storage="_DeferIntervalType", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=7)]
		public int DeferIntervalType {
			get {
				return this._DeferIntervalType;
			}
			
			set {
				if ((this._DeferIntervalType != value)) {
					this.SendPropertyChanging();
					this._DeferIntervalType = value;
					this.SendPropertyChanged("DeferIntervalType");
				}
			}
		}

		/// <summary>
		/// Comparison on Nullable&lt;DateTime&gt; is lifted: null against a date counts as a
		/// change, and null against null does not.
		/// </summary>
		[Column(Storage="_DeferDate", DbType="DateTime")]
		[DataMember(Order=8)]
		public Nullable<System.DateTime> DeferDate {
			get {
				return this._DeferDate;
			}
			
			set {
				if ((this._DeferDate != value)) {
					this.SendPropertyChanging();
					this._DeferDate = value;
					this.SendPropertyChanged("DeferDate");
				}
			}
		}

		[Column(Storage="_Published", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=9)]
		public bool Published {
			get {
				return this._Published;
			}
			
			set {
				if ((this._Published != value)) {
					this.SendPropertyChanging();
					this._Published = value;
					this.SendPropertyChanged("Published");
				}
			}
		}

		[Column(Storage="_CreateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		[DataMember(Order=10)]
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
		[DataMember(Order=11)]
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
		/// Used for optimistic concurrency: the stored row version goes into the WHERE clause of
		/// updates and deletes, and a row changed elsewhere makes SubmitChanges raise a change
		/// conflict. AutoSync.Always reloads it after every insert and update.
		/// </summary>
		[Column(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=12)]
		public byte[] RowVersion {
			get {
				return this._RowVersion;
			}
			
			set {
				// Arrays are compared by reference, so assigning a different array holding the
				// same bytes still raises both events.
				if ((this._RowVersion != value)) {
					this.SendPropertyChanging();
					this._RowVersion = value;
					this.SendPropertyChanged("RowVersion");
				}
			}
		}

		///<summary>
		///Occurs when a property value is about to change.
		///</summary>
		public event PropertyChangingEventHandler PropertyChanging {
			// Delegates are immutable, so adding a handler means building a combined delegate and
			// swapping it into the field. The loop retries whenever another thread changed the
			// field between the read and the swap.
			add {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					PropertyChangingEventHandler dstEvent = (PropertyChangingEventHandler)Delegate.Combine(oldEvent, value);
					// CompareExchange stores dstEvent only if the field still equals oldEvent, and
					// it returns the value it found; a mismatch means the combine was based on a
					// stale list and has to be redone.
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangingEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
			remove {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					// Removing a handler that was never added gives back the same list, so the
					// swap succeeds with no change.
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
			// With no subscribers, for example on an entity that was just deserialized, nothing is
			// raised.
			if ((this.PropertyChangingEvent != null)) {
				this.PropertyChangingEvent(this, emptyChangingEventArgs);
			}
		}
		
		///<summary>
		///Sends a <c>PropertyChanged</c> event for a given <paramref name="propertyName" />.
		///</summary>
		public virtual void SendPropertyChanged(String propertyName) {
			// Unlike the changing event, each call builds its own args so listeners learn which
			// property changed.
			if ((this.PropertyChangedEvent != null)) {
				this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Shared by the constructor and OnDeserializing, so any setup placed here also runs for
		/// deserialized instances.
		/// </summary>
		private void Initialize() {
		}

		///<summary>
		///Enables serialization of a <c>RequiredProduct</c> instance.
		///</summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context) {
			// Deserialization creates the object without running its constructor, so this hook
			// repeats the constructor's setup before members are filled in.
			Initialize();
		}
	}
}
