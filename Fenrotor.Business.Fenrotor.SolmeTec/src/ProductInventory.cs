/*
 * Maps one row of the dbo.SolmeTec_ProductInventory table to an object for LINQ to SQL, ties it to
 * one ProductVariant and one Warehouse, and supports data contract serialization. Every property
 * setter follows the same path: it compares the new value with the stored one, raises
 * PropertyChanging, stores the value and then raises PropertyChanged with the property's name. The
 * two association setters also keep both sides of each relationship in step. They move this object
 * between the parents' ProductInventories collections and copy the parent's key into the matching
 * ID field. The raw key setters refuse a new value once the related object is loaded or assigned.
 * Both the constructor and deserialization reset the two references through Initialize.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Serialization;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    [global::System.Serializable()]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(ProductInventory))]
    [global::System.Runtime.Serialization.DataContractAttribute()]
    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SolmeTec_ProductInventory")]
    public class ProductInventory : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// One shared instance with an empty property name is passed on every PropertyChanging
        /// raise, so no allocation happens per set. Listeners learn only that something on this
        /// object is about to change, not which property.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        /// <summary>
        /// Handler lists hold references to subscriber objects, so they are excluded from
        /// serialization along with the entity.
        /// </summary>
        [global::System.NonSerializedAttribute()]
        private PropertyChangingEventHandler PropertyChangingEvent;
        [global::System.NonSerializedAttribute()]
        private PropertyChangedEventHandler PropertyChangedEvent;
        private int _ProductInventoryID;
        private int _ProductVariantID;
        private int _WarehouseID;
        /// <summary>
        /// Inventory, MinInventory and MaxInventory map to nullable Int columns, so null means the
        /// row has no value stored.
        /// </summary>
        private Nullable<int> _Inventory;
        private Nullable<int> _MinInventory;
        private Nullable<int> _MaxInventory;
        private System.DateTime _CreateDate;
        private System.DateTime _UpdateDate;
        /// <summary>
        /// Filled in by the database, as set out by the RowVersion column mapping below.
        /// </summary>
        private byte[] _RowVersion;
        /// <summary>
        /// Holds the related ProductVariant once it is loaded or assigned. It is not a DataMember,
        /// so serialized copies carry only ProductVariantID and not the related object.
        /// </summary>
        [global::System.NonSerializedAttribute()]
        private EntityRef<ProductVariant> _ProductVariant;
        [global::System.NonSerializedAttribute()]
        private EntityRef<Warehouse> _Warehouse;

        public event PropertyChangingEventHandler PropertyChanging
        {
            // Lock-free add: build a combined delegate from the value just read, then swap it in
            // only if the field still holds that value. If thread B adds a handler between the
            // read and the swap, CompareExchange returns B's list, that list becomes
            // existingHandler, and the loop combines onto it and retries.
            add
            {
                PropertyChangingEventHandler existingHandler = this.PropertyChangingEvent;
                PropertyChangingEventHandler newHandler;
                do {
                    newHandler = (PropertyChangingEventHandler)System.Delegate.Combine(existingHandler, value);
                }
                while (existingHandler != (existingHandler = Interlocked.CompareExchange(ref this.PropertyChangingEvent, newHandler, existingHandler)));
            }
            // Same retry loop as add. If the handler is not in the list, Delegate.Remove returns
            // the list unchanged, and the swap stores it back with no effect.
            remove
            {
                PropertyChangingEventHandler existingHandler = this.PropertyChangingEvent;
                PropertyChangingEventHandler newHandler;
                do {
                    newHandler = (PropertyChangingEventHandler)System.Delegate.Remove(existingHandler, value);
                }
                while (existingHandler != (existingHandler = Interlocked.CompareExchange(ref this.PropertyChangingEvent, newHandler, existingHandler)));
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern as PropertyChanging, applied to the PropertyChanged
        /// handler list.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler existingHandler = this.PropertyChangedEvent;
                PropertyChangedEventHandler newHandler;
                do {
                    newHandler = (PropertyChangedEventHandler)System.Delegate.Combine(existingHandler, value);
                }
                while (existingHandler != (existingHandler = Interlocked.CompareExchange(ref this.PropertyChangedEvent, newHandler, existingHandler)));
            }
            remove
            {
                PropertyChangedEventHandler existingHandler = this.PropertyChangedEvent;
                PropertyChangedEventHandler newHandler;
                do {
                    newHandler = (PropertyChangedEventHandler)System.Delegate.Remove(existingHandler, value);
                }
                while (existingHandler != (existingHandler = Interlocked.CompareExchange(ref this.PropertyChangedEvent, newHandler, existingHandler)));
            }
        }

        /// <summary>
        /// Each setter calls this before it writes the field, so a listener such as LINQ to SQL
        /// change tracking can capture original values while they are still in place.
        /// </summary>
        public virtual void SendPropertyChanging()
        {
            if ((this.PropertyChangingEvent != null))
                this.PropertyChangingEvent(this, emptyChangingEventArgs);
        }

        /// <summary>
        /// Called after the field is written. A new args object carries the name of the property
        /// that changed.
        /// </summary>
        public virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChangedEvent != null))
                this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
        }

        public ProductInventory()
        {
            this.Initialize();
        }

        /// <summary>
        /// Sets both references to the default EntityRef, which has nothing loaded or assigned. It
        /// is shared by the constructor and OnDeserializing so that both paths start from the same
        /// state.
        /// </summary>
        private void Initialize()
        {
            this._ProductVariant = default(EntityRef<ProductVariant>);
            this._Warehouse = default(EntityRef<Warehouse>);
        }

        /// <summary>
        /// Identity primary key generated by the database. AutoSync OnInsert reads the value back
        /// after an insert, and UpdateCheck Never leaves it out of the concurrency comparison on
        /// update.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProductInventoryID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
        public int ProductInventoryID
        {
            get
            {
                return this._ProductInventoryID;
            }
            set
            {
                // Assigning the value already stored raises no events. Every setter here has the
                // same guard.
                if ((this._ProductInventoryID != value))
                {
                    this.SendPropertyChanging();
                    this._ProductInventoryID = value;
                    this.SendPropertyChanged("ProductInventoryID");
                }
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProductVariantID", DbType="Int NOT NULL", CanBeNull=false)]
        public int ProductVariantID
        {
            get
            {
                return this._ProductVariantID;
            }
            set
            {
                if ((this._ProductVariantID != value))
                {
                    // Once the reference is loaded or assigned, a new raw key would disagree with
                    // it, so the setter throws. For example, after variant 7 is loaded, setting 9
                    // throws, while setting 7 again passes the equality check and does nothing. To
                    // change the key, assign ProductVariant instead.
                    if (this._ProductVariant.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._ProductVariantID = value;
                    this.SendPropertyChanged("ProductVariantID");
                }
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WarehouseID", DbType="Int NOT NULL", CanBeNull=false)]
        public int WarehouseID
        {
            get
            {
                return this._WarehouseID;
            }
            set
            {
                if ((this._WarehouseID != value))
                {
                    // Same rule as ProductVariantID: the key cannot be set directly while a
                    // Warehouse is loaded or assigned.
                    if (this._Warehouse.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._WarehouseID = value;
                    this.SendPropertyChanged("WarehouseID");
                }
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Inventory", DbType="Int")]
        public Nullable<int> Inventory
        {
            get
            {
                return this._Inventory;
            }
            set
            {
                // Lifted comparison: null to 5 counts as a change, while null to null does not and
                // raises no events.
                if ((this._Inventory != value))
                {
                    this.SendPropertyChanging();
                    this._Inventory = value;
                    this.SendPropertyChanged("Inventory");
                }
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute(Order=5)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MinInventory", DbType="Int")]
        public Nullable<int> MinInventory
        {
            get
            {
                return this._MinInventory;
            }
            set
            {
                if ((this._MinInventory != value))
                {
                    this.SendPropertyChanging();
                    this._MinInventory = value;
                    this.SendPropertyChanged("MinInventory");
                }
            }
        }

        /// <summary>
        /// No check relates MinInventory, MaxInventory and Inventory to each other. Each setter
        /// accepts any value, including null.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=6)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MaxInventory", DbType="Int")]
        public Nullable<int> MaxInventory
        {
            get
            {
                return this._MaxInventory;
            }
            set
            {
                if ((this._MaxInventory != value))
                {
                    this.SendPropertyChanging();
                    this._MaxInventory = value;
                    this.SendPropertyChanged("MaxInventory");
                }
            }
        }

        /// <summary>
        /// Nothing in this class stamps CreateDate or UpdateDate. Callers must supply them, because
        /// both columns are NOT NULL.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=7)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CreateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
        public System.DateTime CreateDate
        {
            get
            {
                return this._CreateDate;
            }
            set
            {
                if ((this._CreateDate != value))
                {
                    this.SendPropertyChanging();
                    this._CreateDate = value;
                    this.SendPropertyChanged("CreateDate");
                }
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute(Order=8)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UpdateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
        public System.DateTime UpdateDate
        {
            get
            {
                return this._UpdateDate;
            }
            set
            {
                if ((this._UpdateDate != value))
                {
                    this.SendPropertyChanging();
                    this._UpdateDate = value;
                    this.SendPropertyChanged("UpdateDate");
                }
            }
        }

        /// <summary>
        /// A database rowversion used as the version column for optimistic concurrency. AutoSync
        /// Always refreshes it from the database after every insert and update.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=9)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public byte[] RowVersion
        {
            get
            {
                return this._RowVersion;
            }
            set
            {
                // Arrays are compared by reference, so a new array holding the same bytes still
                // counts as a change and raises both events.
                if ((this._RowVersion != value))
                {
                    this.SendPropertyChanging();
                    this._RowVersion = value;
                    this.SendPropertyChanged("RowVersion");
                }
            }
        }

        /// <summary>
        /// DeleteOnNull makes LINQ to SQL delete this row on submit when ProductVariant is set to
        /// null. The cascade rule is metadata for the foreign key.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="ProductVariant_SolmeTec_ProductInventory", Storage="_ProductVariant", ThisKey="ProductVariantID", OtherKey="ProductVariantID", IsForeignKey=true, DeleteOnNull=true, DeleteRule="CASCADE")]
        public ProductVariant ProductVariant
        {
            get
            {
                return this._ProductVariant.Entity;
            }
            set
            {
                ProductVariant previousValue = this._ProductVariant.Entity;
                // The body also runs when nothing has been loaded or assigned yet, even if value
                // equals the current null. In that case the assignment marks the reference as
                // assigned.
                if (((previousValue != value) 
                            || (this._ProductVariant.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before the old parent's collection is updated.
                        // Any re-entrant set to null during Remove then finds null already
                        // assigned and skips its body.
                        this._ProductVariant.Entity = null;
                        previousValue.ProductInventories.Remove(this);
                    }
                    this._ProductVariant.Entity = value;
                    if ((value != null))
                    {
                        value.ProductInventories.Add(this);
                        // Writes the field directly to match the new parent's key. This skips the
                        // raw setter's exception check and raises no separate ProductVariantID
                        // event.
                        this._ProductVariantID = value.ProductVariantID;
                    }
                    else
                    {
                        // With no parent, the key falls back to 0.
                        this._ProductVariantID = default(int);
                    }
                    this.SendPropertyChanged("ProductVariant");
                }
            }
        }

        /// <summary>
        /// Unlike ProductVariant, this association has no DeleteOnNull, so setting Warehouse to
        /// null only resets WarehouseID to 0.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="Warehouse_SolmeTec_ProductInventory", Storage="_Warehouse", ThisKey="WarehouseID", OtherKey="WarehouseID", IsForeignKey=true)]
        public Warehouse Warehouse
        {
            get
            {
                return this._Warehouse.Entity;
            }
            set
            {
                Warehouse previousValue = this._Warehouse.Entity;
                if (((previousValue != value) 
                            || (this._Warehouse.HasLoadedOrAssignedValue == false)))
                {
                    // Follows the same order as the ProductVariant setter: detach from the old
                    // Warehouse's collection, then attach to the new one and copy its key.
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this._Warehouse.Entity = null;
                        previousValue.ProductInventories.Remove(this);
                    }
                    this._Warehouse.Entity = value;
                    if ((value != null))
                    {
                        value.ProductInventories.Add(this);
                        this._WarehouseID = value.WarehouseID;
                    }
                    else
                    {
                        this._WarehouseID = default(int);
                    }
                    this.SendPropertyChanged("Warehouse");
                }
            }
        }

        /// <summary>
        /// Deserializers bypass the constructor, so this re-runs Initialize to give both references
        /// a valid empty state before any fields are filled.
        /// </summary>
        [global::System.Runtime.Serialization.OnDeserializing()]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public void OnDeserializing(StreamingContext context)
        {
            this.Initialize();
        }
    }
}
