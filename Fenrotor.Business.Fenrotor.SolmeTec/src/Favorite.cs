/*
 * Maps one row of dbo.SolmeTec_Favorite, linking a user to a product, as a LINQ to SQL entity.
 * Each column setter raises PropertyChanging before and PropertyChanged after a real change, so a
 * DataContext or a UI bound to the object can track edits. The Product and User setters keep three
 * things in step: the EntityRef, the other side's Favorites collection and the matching integer
 * key. Event subscriptions are updated without locks by a compare-exchange retry loop.
 * Deserialization re-initialises the non-serialized references.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Threading;
namespace Fenrotor.Business.Fenrotor.SolmeTec {
	
	///<summary>
	///Represents a row from <c>dbo.SolmeTec_Favorite</c>.
	///</summary>
	[DataContract]
	[Table(Name="dbo.SolmeTec_Favorite")]
	[KnownType(typeof(Favorite))]
	[Serializable]
	public class Favorite :
		INotifyPropertyChanging,
		INotifyPropertyChanged {
		
		/// <summary>
		/// One shared instance with an empty property name is passed for every property, so
		/// PropertyChanging listeners learn only that this object is about to change, not which
		/// property, and no allocation happens per set.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// The handler lists are marked NonSerialized, so subscribers are not carried through
		/// binary serialization.
		/// </summary>
		[NonSerialized] private PropertyChangingEventHandler PropertyChangingEvent;
		[NonSerialized] private PropertyChangedEventHandler PropertyChangedEvent;

		private int _FavoriteID;
		private int _PortalID;
		private int _UserID;
		private int _ProductID;
		private System.DateTime _CreateDate;
		private byte[] _RowVersion;
		/// <summary>
		/// These hold the associated Product and User rows and are not serialized. After
		/// deserialization they are reset by OnDeserializing rather than restored.
		/// </summary>
		[NonSerialized] private EntityRef<Product> _Product;
		[NonSerialized] private EntityRef<User> _User;
		
		public Favorite() {
			this.Initialize();
		}

		/// <summary>
		/// The database generates this identity key, and AutoSync.OnInsert copies it back after an
		/// insert.
		/// </summary>
		[Column(Storage="_FavoriteID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=1)]
		public int FavoriteID {
			get {
				return this._FavoriteID;
			}
			
			set {
				// Assigning the value the property already holds raises no events and marks
				// nothing as changed.
				if ((this._FavoriteID != value)) {
					this.SendPropertyChanging();
					this._FavoriteID = value;
					this.SendPropertyChanged("FavoriteID");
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

		[Column(Storage="_UserID", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=3)]
		public int UserID {
			get {
				return this._UserID;
			}
			
			set {
				if ((this._UserID != value)) {
					// Once the User reference is loaded or assigned, this key is derived from it.
					// Changing the number directly would let the two disagree, so it throws, and
					// callers must set User instead.
					if (this._User.HasLoadedOrAssignedValue) {
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					
					this.SendPropertyChanging();
					this._UserID = value;
					this.SendPropertyChanged("UserID");
				}
			}
		}

		[Column(Storage="_ProductID", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=4)]
		public int ProductID {
			get {
				return this._ProductID;
			}
			
			set {
				if ((this._ProductID != value)) {
					// The same rule holds for Product: after the reference has a value, change
					// Product rather than ProductID.
					if (this._Product.HasLoadedOrAssignedValue) {
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					
					this.SendPropertyChanging();
					this._ProductID = value;
					this.SendPropertyChanged("ProductID");
				}
			}
		}

		[Column(Storage="_CreateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		[DataMember(Order=5)]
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

		/// <summary>
		/// This column is the concurrency token; AutoSync.Always refreshes it after every insert
		/// and update. The setter compares array references, so a new array holding the same bytes
		/// still raises events.
		/// </summary>
		[Column(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=6)]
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

		[Association(Name="Product_Favorite", Storage="_Product", ThisKey="ProductID", OtherKey="ProductID", IsForeignKey=true)]
		public Product Product {
			get {
				return this._Product.Entity;
			}
			set{
				Product previousValue = this._Product.Entity;
				// The second condition lets the first assignment through even when it equals the
				// current value (for example null on an unloaded ref), so the ref becomes marked
				// as assigned.
				if (((previousValue != value) 
							|| (this._Product.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					// Entity is cleared before removal, so that if removing from the old product's
					// Favorites leads back into this setter, the guard already sees the new state
					// and stops.
					if ((previousValue != null)) {
						this._Product.Entity = null;
						previousValue.Favorites.Remove(this);
					}
					this._Product.Entity = value;
					if ((value != null)) {
						value.Favorites.Add(this);
						// The key is written to the field rather than through ProductID, whose
						// setter would throw now that the ref has a value. For example, a product
						// with ProductID 42 sets _ProductID to 42.
						this._ProductID = value.ProductID;
					}
					else {
						// Clearing the product resets the key to 0.
						this._ProductID = default(int);
					}
					this.SendPropertyChanged("Product");
				}
			}
		}

		/// <summary>
		/// DeleteOnNull means that setting User to null marks this favorite for deletion on submit,
		/// rather than leaving it without a user.
		/// </summary>
		[Association(Name="User_Favorite", Storage="_User", ThisKey="UserID", OtherKey="UserID", IsForeignKey=true, DeleteRule="CASCADE", DeleteOnNull=true)]
		public User User {
			get {
				return this._User.Entity;
			}
			set{
				User previousValue = this._User.Entity;
				if (((previousValue != value) 
							|| (this._User.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					if ((previousValue != null)) {
						this._User.Entity = null;
						previousValue.Favorites.Remove(this);
					}
					this._User.Entity = value;
					if ((value != null)) {
						value.Favorites.Add(this);
						this._UserID = value.UserID;
					}
					else {
						this._UserID = default(int);
					}
					this.SendPropertyChanged("User");
				}
			}
		}


		///<summary>
		///Occurs when a property value is changing.
		///</summary>
		public event PropertyChangingEventHandler PropertyChanging {
			add {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				
				// The loop is a lock-free add: it combines onto the handler list it read, and
				// CompareExchange installs the result only if the field still holds that list.
				// Otherwise it retries with the newer list, so concurrent subscriptions are never
				// lost.
				do {
					oldEvent = newEvent;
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
                    // Removal uses the same retry loop. Removing a handler that is not in the list
                    // leaves the list unchanged.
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
			// With no subscribers, nothing is raised.
			if ((this.PropertyChangingEvent != null)) {
				this.PropertyChangingEvent(this, emptyChangingEventArgs);
			}
		}
		
		///<summary>
		///Sends a <c>PropertyChanged</c> event for a given <paramref name="propertyName" />.
		///</summary>
		public virtual void SendPropertyChanged(String propertyName) {
			if ((this.PropertyChangedEvent != null)) {
				// Unlike the changing event, each call allocates arguments carrying the property
				// name, such as "UserID".
				this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		
		/// <summary>
		/// This sets both references to their empty, unloaded state. It is shared by the
		/// constructor and deserialization.
		/// </summary>
		private void Initialize() {
			this._Product = default(EntityRef<Product>);
			this._User = default(EntityRef<User>);
		}

		///<summary>
		///Enables serialization of a <c>Favorite</c> instance.
		///</summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context) {
			// Serialization does not run the constructor, so the references are reset here before
			// any fields are read.
			Initialize();
		}
	}
}
