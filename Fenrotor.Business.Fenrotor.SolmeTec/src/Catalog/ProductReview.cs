/*
 * Maps one row of dbo.SolmeTec_ProductReview to a LINQ to SQL entity that data-contract and
 * [Serializable] serializers can also handle. Each column setter acts only when the value differs:
 * it raises PropertyChanging, writes the field, then raises PropertyChanged, which is how a data
 * context tracks edits. Unlike ProductPart, it holds no association references. ProductID can
 * therefore change freely, and the Initialize hook that the constructor and OnDeserializing call
 * has nothing to reset.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Threading;
namespace Fenrotor.Business.Fenrotor.SolmeTec {
	
	///<summary>
	///Represents a row from <c>dbo.SolmeTec_ProductReview</c>.
	///</summary>
	[DataContract]
	[Table(Name="dbo.SolmeTec_ProductReview")]
	[KnownType(typeof(ProductReview))]
	[Serializable]
	public partial class ProductReview :
		INotifyPropertyChanging,
		INotifyPropertyChanged {
		
		/// <summary>
		/// One shared args object with an empty property name is used for every PropertyChanging
		/// call, so subscribers cannot tell which property is changing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Handlers are NonSerialized, so a deserialized review starts with no subscribers.
		/// </summary>
		[NonSerialized] private PropertyChangingEventHandler PropertyChangingEvent;
		[NonSerialized] private PropertyChangedEventHandler PropertyChangedEvent;

		private int _ProductReviewID;
		private int _PortalID;
		private int _ProductID;
		/// <summary>
		/// UserID can be null, so a review may have no linked user.
		/// </summary>
		private Nullable<int> _UserID;
		private string _UserHostAddress;
		private string _FirstName;
		private string _LastName;
		private string _Email;
		private System.Xml.Linq.XElement _Title;
		private System.Xml.Linq.XElement _Comment;
		private int _OverallRating;
		private bool _Approved;
		private System.DateTime _CreateDate;
		private System.DateTime _UpdateDate;
		private byte[] _RowVersion;
		
		public ProductReview() {
			this.Initialize();
		}

		/// <summary>
		/// The database fills this identity key on insert and AutoSync.OnInsert copies it back into
		/// the object; it is excluded from update checks.
		/// </summary>
		[Column(Storage="_ProductReviewID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=1)]
		public int ProductReviewID {
			get {
				return this._ProductReviewID;
			}
			
			set {
				if ((this._ProductReviewID != value)) {
					this.SendPropertyChanging();
					this._ProductReviewID = value;
					this.SendPropertyChanged("ProductReviewID");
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
				// No reference guards this key, so setting it only changes the stored value.
				if ((this._ProductID != value)) {
					this.SendPropertyChanging();
					this._ProductID = value;
					this.SendPropertyChanged("ProductID");
				}
			}
		}

		[Column(Storage="_UserID", DbType="Int")]
		[DataMember(Order=4)]
		public Nullable<int> UserID {
			get {
				return this._UserID;
			}
			
			set {
				// This is a lifted nullable comparison: null to 5 or 5 to null raises events, but
				// null to null does not.
				if ((this._UserID != value)) {
					this.SendPropertyChanging();
					this._UserID = value;
					this.SendPropertyChanged("UserID");
				}
			}
		}

		[Column(Storage="_UserHostAddress", DbType="NVarChar(256)")]
		[DataMember(Order=5)]
		public string UserHostAddress {
			get {
				return this._UserHostAddress;
			}
			
			set {
				// String inequality compares content, so assigning an equal string raises no
				// events.
				if ((this._UserHostAddress != value)) {
					this.SendPropertyChanging();
					this._UserHostAddress = value;
					this.SendPropertyChanged("UserHostAddress");
				}
			}
		}

		[Column(Storage="_FirstName", DbType="NVarChar(256)")]
		[DataMember(Order=6)]
		public string FirstName {
			get {
				return this._FirstName;
			}
			
			set {
				if ((this._FirstName != value)) {
					this.SendPropertyChanging();
					this._FirstName = value;
					this.SendPropertyChanged("FirstName");
				}
			}
		}

		[Column(Storage="_LastName", DbType="NVarChar(256)")]
		[DataMember(Order=7)]
		public string LastName {
			get {
				return this._LastName;
			}
			
			set {
				if ((this._LastName != value)) {
					this.SendPropertyChanging();
					this._LastName = value;
					this.SendPropertyChanged("LastName");
				}
			}
		}

		[Column(Storage="_Email", DbType="NVarChar(256)")]
		[DataMember(Order=8)]
		public string Email {
			get {
				return this._Email;
			}
			
			set {
				if ((this._Email != value)) {
					this.SendPropertyChanging();
					this._Email = value;
					this.SendPropertyChanged("Email");
				}
			}
		}

		/// <summary>
		/// SQL Server cannot compare xml values, so Title, like Comment, is left out of the update
		/// check.
		/// </summary>
		[Column(Storage="_Title", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=9)]
		public System.Xml.Linq.XElement Title {
			get {
				return this._Title;
			}
			
			set {
				// XElement is compared by reference, so a new element with the same content still
				// counts as a change.
				if ((this._Title != value)) {
					this.SendPropertyChanging();
					this._Title = value;
					this.SendPropertyChanged("Title");
				}
			}
		}

		[Column(Storage="_Comment", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=10)]
		public System.Xml.Linq.XElement Comment {
			get {
				return this._Comment;
			}
			
			set {
				if ((this._Comment != value)) {
					this.SendPropertyChanging();
					this._Comment = value;
					this.SendPropertyChanged("Comment");
				}
			}
		}

		/// <summary>
		/// This setter enforces no range; any int is stored.
		/// </summary>
		[Column(Storage="_OverallRating", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=11)]
		public int OverallRating {
			get {
				return this._OverallRating;
			}
			
			set {
				if ((this._OverallRating != value)) {
					this.SendPropertyChanging();
					this._OverallRating = value;
					this.SendPropertyChanged("OverallRating");
				}
			}
		}

		[Column(Storage="_Approved", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=12)]
		public bool Approved {
			get {
				return this._Approved;
			}
			
			set {
				if ((this._Approved != value)) {
					this.SendPropertyChanging();
					this._Approved = value;
					this.SendPropertyChanged("Approved");
				}
			}
		}

		[Column(Storage="_CreateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		[DataMember(Order=13)]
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
		[DataMember(Order=14)]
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
		/// The database generates this rowversion and AutoSync.Always refreshes it after each
		/// insert and update; IsVersion makes it the token LINQ to SQL checks for concurrent edits.
		/// </summary>
		[Column(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=15)]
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

		///<summary>
		///Occurs when a property value is about to change.
		///</summary>
		public event PropertyChangingEventHandler PropertyChanging {
			add {
				PropertyChangingEventHandler oldEvent;
				// The add loop is lock-free. CompareExchange stores the combined delegate only if
				// no other thread changed the field since it was read; otherwise the loop retries
				// with the newer value.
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
				// Same compare-and-retry loop as add, using Delegate.Remove to take the handler
				// out.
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
			// The event fires only when there are subscribers, always with the shared empty-name
			// args.
			if ((this.PropertyChangingEvent != null)) {
				this.PropertyChangingEvent(this, emptyChangingEventArgs);
			}
		}
		
		///<summary>
		///Sends a <c>PropertyChanged</c> event for a given <paramref name="propertyName" />.
		///</summary>
		public virtual void SendPropertyChanged(String propertyName) {
			if ((this.PropertyChangedEvent != null)) {
				// A fresh args object carries the property name on each call.
				this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// This method has no state to set up; the constructor and OnDeserializing both call it.
		/// </summary>
		private void Initialize() {
		}

		///<summary>
		///Enables serialization of a <c>ProductReview</c> instance.
		///</summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context) {
			// Deserialization skips the constructor, so this runs the same Initialize step before
			// members are read.
			Initialize();
		}
	}
}
