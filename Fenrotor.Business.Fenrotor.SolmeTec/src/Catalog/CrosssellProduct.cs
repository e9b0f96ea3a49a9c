/*
 * Maps one row of the SolmeTec_CrosssellProduct table for LINQ to SQL and for data-contract and
 * binary serialization: a required OfferProductID, a nullable ProductID, display text, an Xml
 * availability rule, ordering, a publish flag and an optional start and stop date. Every setter
 * compares with the stored field, raises PropertyChanging, assigns, then raises PropertyChanged
 * with the property name, so a listener sees each real change before and after; an equal value
 * raises nothing. Both events keep handlers in non-serialized fields updated without locks, and
 * the deserialization hook runs the constructor's Initialize step.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Threading;
namespace Fenrotor.Business.Fenrotor.SolmeTec {
	
	///<summary>
	///Represents a row from <c>dbo.SolmeTec_CrosssellProduct</c>: a product offered in the cart when the cart holds the trigger product.
	///</summary>
	[DataContract]
	[Table(Name="dbo.SolmeTec_CrosssellProduct")]
	[KnownType(typeof(CrosssellProduct))]
	[Serializable]
	public partial class CrosssellProduct :
		INotifyPropertyChanging,
		INotifyPropertyChanged {
		
		/// <summary>
		/// Shared across all instances so PropertyChanging allocates nothing; its empty name tells
		/// listeners nothing about which property changes.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Not serialized, so a copy made by binary serialization starts with no subscribers.
		/// </summary>
		[NonSerialized] private PropertyChangingEventHandler PropertyChangingEvent;
		[NonSerialized] private PropertyChangedEventHandler PropertyChangedEvent;

		/// <summary>
		/// The Column attributes name these fields as Storage, so loading a row fills them directly
		/// without raising events.
		/// </summary>
		private int _CrosssellProductID;
		private int _PortalID;
		/// <summary>
		/// Nullable in the table, unlike OfferProductID, which the table requires.
		/// </summary>
		private Nullable<int> _ProductID;
		private int _OfferProductID;
		private string _Title;
		private string _Description;
		private System.Xml.Linq.XElement _AvailabilityRule;
		private int _DisplayOrder;
		private bool _Published;
		/// <summary>
		/// The start and stop dates are independent nullable columns; this class does not check
		/// that one precedes the other.
		/// </summary>
		private Nullable<System.DateTime> _StartDate;
		private Nullable<System.DateTime> _StopDate;
		private System.DateTime _CreateDate;
		private System.DateTime _UpdateDate;
		private byte[] _RowVersion;
		
		public CrosssellProduct() {
			this.Initialize();
		}

		/// <summary>
		/// Database identity key; AutoSync.OnInsert copies the generated value back after insert,
		/// and UpdateCheck.Never leaves it out of the concurrency comparison.
		/// </summary>
		[Column(Storage="_CrosssellProductID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=1)]
		public int CrosssellProductID {
			get {
				return this._CrosssellProductID;
			}
			
			set {
				// Equal values are ignored, so no events fire and the row is not marked modified.
				if ((this._CrosssellProductID != value)) {
					// Raised before the assignment so a tracker can record the original value
					// first.
					this.SendPropertyChanging();
					this._CrosssellProductID = value;
					this.SendPropertyChanged("CrosssellProductID");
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

		[Column(Storage="_ProductID", DbType="Int")]
		[DataMember(Order=3)]
		public Nullable<int> ProductID {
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

		[Column(Storage="_OfferProductID", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=4)]
		public int OfferProductID {
			get {
				return this._OfferProductID;
			}
			
			set {
				if ((this._OfferProductID != value)) {
					this.SendPropertyChanging();
					this._OfferProductID = value;
					this.SendPropertyChanged("OfferProductID");
				}
			}
		}

		[Column(Storage="_Title", DbType="NVarChar(256)")]
		[DataMember(Order=5)]
		public string Title {
			get {
				return this._Title;
			}
			
			set {
				if ((this._Title != value)) {
					this.SendPropertyChanging();
					this._Title = value;
					this.SendPropertyChanged("Title");
				}
			}
		}

		/// <summary>
		/// Unbounded text excluded from the concurrency comparison by UpdateCheck.Never; RowVersion
		/// detects conflicting edits instead.
		/// </summary>
		[Column(Storage="_Description", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=6)]
		public string Description {
			get {
				return this._Description;
			}
			
			set {
				if ((this._Description != value)) {
					this.SendPropertyChanging();
					this._Description = value;
					this.SendPropertyChanged("Description");
				}
			}
		}

		/// <summary>
		/// A new value is seen only when it is a different XElement object; editing the stored
		/// element in place raises no event.
		/// </summary>
		[Column(Storage="_AvailabilityRule", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=7)]
		public System.Xml.Linq.XElement AvailabilityRule {
			get {
				return this._AvailabilityRule;
			}
			
			set {
				if ((this._AvailabilityRule != value)) {
					this.SendPropertyChanging();
					this._AvailabilityRule = value;
					this.SendPropertyChanged("AvailabilityRule");
				}
			}
		}

		/// <summary>
		/// Required ordering value; nothing in this class keeps it unique.
		/// </summary>
		[Column(Storage="_DisplayOrder", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=8)]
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

		/// <summary>
		/// Required flag, false until set.
		/// </summary>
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

		[Column(Storage="_StartDate", DbType="DateTime")]
		[DataMember(Order=10)]
		public Nullable<System.DateTime> StartDate {
			get {
				return this._StartDate;
			}
			
			set {
				if ((this._StartDate != value)) {
					this.SendPropertyChanging();
					this._StartDate = value;
					this.SendPropertyChanged("StartDate");
				}
			}
		}

		[Column(Storage="_StopDate", DbType="DateTime")]
		[DataMember(Order=11)]
		public Nullable<System.DateTime> StopDate {
			get {
				return this._StopDate;
			}
			
			set {
				if ((this._StopDate != value)) {
					this.SendPropertyChanging();
					this._StopDate = value;
					this.SendPropertyChanged("StopDate");
				}
			}
		}

		[Column(Storage="_CreateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		[DataMember(Order=12)]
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
		[DataMember(Order=13)]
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
		/// IsVersion makes this the concurrency token compared on update and delete;
		/// AutoSync.Always reloads it after each insert and update.
		/// </summary>
		[Column(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=14)]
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
			// Retries until CompareExchange publishes the combined list over the exact list it was
			// built from, so two threads subscribing at once cannot lose either handler.
			add {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					// Combine makes a new delegate and leaves the old list untouched, so a list
					// already being invoked is not affected.
					PropertyChangingEventHandler dstEvent = (PropertyChangingEventHandler)Delegate.Combine(oldEvent, value);
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangingEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
			// Same retry loop for removal; removing a handler that is not subscribed leaves the
			// list unchanged.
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
			// Nothing is raised when there are no subscribers.
			if ((this.PropertyChangingEvent != null)) {
				this.PropertyChangingEvent(this, emptyChangingEventArgs);
			}
		}
		
		///<summary>
		///Sends a <c>PropertyChanged</c> event for a given <paramref name="propertyName" />.
		///</summary>
		public virtual void SendPropertyChanged(String propertyName) {
			// Each call builds fresh arguments carrying the property name.
			if ((this.PropertyChangedEvent != null)) {
				this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Called from both the constructor and OnDeserializing, so setup placed here applies to
		/// new and deserialized instances alike.
		/// </summary>
		private void Initialize() {
		}

		///<summary>
		///Enables serialization of a <c>CrosssellProduct</c> instance.
		///</summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context) {
			// Runs before the serializer fills the fields; DataContractSerializer skips
			// constructors, so this is the only setup such an instance gets.
			Initialize();
		}
	}
}
