/*
 * Maps one row pairing a product with a related product, with a display order, for LINQ to SQL and
 * serialization. ProductID and RelationProductID are plain integer columns with no object
 * references, so setting them never throws and updates nothing else. Each setter skips an equal
 * value and otherwise raises PropertyChanging, writes the field and raises PropertyChanged with
 * its name; the two events keep their handler lists in fields updated by a compare-and-swap loop.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Threading;
namespace Fenrotor.Business.Fenrotor.SolmeTec {
	
	///<summary>
	///Represents a row from <c>dbo.SolmeTec_RelatedProduct</c>.
	///</summary>
	[DataContract]
	[Table(Name="dbo.SolmeTec_RelatedProduct")]
	[KnownType(typeof(RelatedProduct))]
	[Serializable]
	public partial class RelatedProduct :
		INotifyPropertyChanging,
		INotifyPropertyChanged {
		
		/// <summary>
		/// A single empty-name argument is shared by every PropertyChanging call, so listeners are
		/// not told which property will change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Binary serialization does not carry the handlers, so copies start without listeners.
		/// </summary>
		[NonSerialized] private PropertyChangingEventHandler PropertyChangingEvent;
		[NonSerialized] private PropertyChangedEventHandler PropertyChangedEvent;

		private int _RelatedProductID;
		private int _PortalID;
		private int _ProductID;
		private int _RelationProductID;
		private int _DisplayOrder;
		private System.DateTime _CreateDate;
		private System.DateTime _UpdateDate;
		private byte[] _RowVersion;
		
		public RelatedProduct() {
			this.Initialize();
		}

		/// <summary>
		/// The identity key is generated on insert and read back into this property; it is 0 before
		/// then.
		/// </summary>
		[Column(Storage="_RelatedProductID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=1)]
		public int RelatedProductID {
			get {
				return this._RelatedProductID;
			}
			
			set {
				if ((this._RelatedProductID != value)) {
					this.SendPropertyChanging();
					this._RelatedProductID = value;
					this.SendPropertyChanged("RelatedProductID");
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
					this.SendPropertyChanging();
					this._ProductID = value;
					this.SendPropertyChanged("ProductID");
				}
			}
		}

		/// <summary>
		/// Plain int key of the other product in the pair; with no association, no related object
		/// is loaded or kept in sync.
		/// </summary>
		[Column(Storage="_RelationProductID", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=4)]
		public int RelationProductID {
			get {
				return this._RelationProductID;
			}
			
			set {
				if ((this._RelationProductID != value)) {
					this.SendPropertyChanging();
					this._RelationProductID = value;
					this.SendPropertyChanged("RelationProductID");
				}
			}
		}

		/// <summary>
		/// Any int is accepted, and two rows may share one value.
		/// </summary>
		[Column(Storage="_DisplayOrder", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=5)]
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
		[DataMember(Order=6)]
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
		[DataMember(Order=7)]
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
		/// IsVersion with AutoSync.Always refreshes this database version stamp after each insert
		/// and update, and saving compares it to spot a concurrent edit. Since != compares array
		/// references, assigning a copy with the same bytes still reports a change.
		/// </summary>
		[Column(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=8)]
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

		///<summary>
		///Occurs when a property value is about to change.
		///</summary>
		public event PropertyChangingEventHandler PropertyChanging {
			add {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					// The loop builds the combined list from the value it read, then stores it
					// only if the field still holds that value; otherwise it retries from what
					// another thread stored.
					PropertyChangingEventHandler dstEvent = (PropertyChangingEventHandler)Delegate.Combine(oldEvent, value);
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangingEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
			remove {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					// Removal uses the same loop with Delegate.Remove; a handler that is not in
					// the list leaves it unchanged.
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
					// These accessors mirror the PropertyChanging ones for the changed event's
					// separate handler field.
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
			// This is raised before the field write, so a listener can still read the old value.
			if ((this.PropertyChangingEvent != null)) {
				this.PropertyChangingEvent(this, emptyChangingEventArgs);
			}
		}
		
		///<summary>
		///Sends a <c>PropertyChanged</c> event for a given <paramref name="propertyName" />.
		///</summary>
		public virtual void SendPropertyChanged(String propertyName) {
			if ((this.PropertyChangedEvent != null)) {
				// This is raised only when a setter actually changed a value, and the name matches
				// the property, for example "RelationProductID".
				this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// The method is empty; the constructor and the deserialization hook share it, so setup
		/// added here runs on both paths.
		/// </summary>
		private void Initialize() {
		}

		///<summary>
		///Enables serialization of a <c>RelatedProduct</c> instance.
		///</summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context) {
			// Deserializers do not call the constructor, so this hook is how Initialize runs for a
			// copy.
			Initialize();
		}
	}
}
