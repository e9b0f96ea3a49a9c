/*
 * LINQ to SQL entity for one stored view state row in dbo.SybeVik_ViewState. A row is keyed by a
 * GUID and holds the state as text, the create and update dates, a database rowversion and the
 * portal ID. Each setter compares the new value with the stored one and, only when it differs,
 * raises PropertyChanging before writing the field and PropertyChanged after. This lets a data
 * context track edits. Event handlers are added and removed with a lock-free compare-exchange
 * loop. The Serializable and DataContract attributes, with fixed member order, let the entity be
 * serialized without its subscribers.
 */
#pragma warning disable 1591

namespace Fenrotor.Business.Fenrotor.SybeVik
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;
	using System.Runtime.Serialization;
	
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SybeVik_ViewState")]
    [Serializable()]
    [DataContractAttribute()]
    [KnownType(typeof(global::Fenrotor.Business.Fenrotor.SybeVik.ViewState))]
	public class ViewState : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty property name is passed on every PropertyChanging
		/// call, so raising it allocates nothing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// The handlers are not serialized, so a deserialized entity starts with no subscribers
		/// until something subscribes again.
		/// </summary>
		[NonSerializedAttribute()]
		private PropertyChangingEventHandler propertyChangingHandler;
		
		[NonSerializedAttribute()]
		private PropertyChangedEventHandler propertyChangedHandler;
		
		private System.Guid _ViewStateGUID;
		
		private string _Data;
		
		private System.DateTime _CreateDate;
		
		private System.DateTime _UpdateDate;
		
		private byte[] _RowVersion;
		
		private int _PortalID;
		
		public ViewState()
		{
			this.Initialize();
		}
		
		private void Initialize()
		{
		}
		
		/// <summary>
		/// The primary key; UpdateCheck.Never keeps it out of the concurrency check when updating.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ViewStateGUID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
        [DataMember(Order = 1)]
		public System.Guid ViewStateGUID
		{
			get
			{
				return this._ViewStateGUID;
			}
            set
            {
                // An equal value returns without raising either event.
                if ((this._ViewStateGUID != value))
                {
                    this.SendPropertyChanging();
                    this._ViewStateGUID = value;
                    this.SendPropertyChanged("ViewStateGUID");
                }
            }

		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Data", DbType="VarChar(MAX)")]
        [DataMember(Order = 2)]
		public string Data
		{
			get
			{
				return this._Data;
			}
            set
            {
                // String inequality compares contents, so assigning an equal string raises no
                // events.
                if ((this._Data != value))
                {
                    this.SendPropertyChanging();
                    this._Data = value;
                    this.SendPropertyChanged("Data");
                }
            }

		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CreateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
        [DataMember(Order = 3)]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UpdateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
        [DataMember(Order = 4)]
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
		/// The database generates this value. IsVersion makes LINQ to SQL use it for optimistic
		/// concurrency, and AutoSync.Always reloads it after every insert and update.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        [DataMember(Order = 5)]
		public byte[] RowVersion
		{
			get
			{
				return this._RowVersion;
			}
            set
            {
                // Arrays compare by reference, so a new array with the same bytes still raises
                // both events.
                if ((this._RowVersion != value))
                {
                    this.SendPropertyChanging();
                    this._RowVersion = value;
                    this.SendPropertyChanged("RowVersion");
                }
            }

		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PortalID", DbType="Int NOT NULL", CanBeNull=false)]
        [DataMember(Order = 6)]
		public int PortalID
		{
			get
			{
				return this._PortalID;
			}
            set
            {
                if ((this._PortalID != value))
                {
                    this.SendPropertyChanging();
                    this._PortalID = value;
                    this.SendPropertyChanged("PortalID");
                }
            }
        }
		
		public event PropertyChangingEventHandler PropertyChanging
		{
			add
			{
				// Lock-free add: a new delegate is built from a snapshot, and CompareExchange
				// installs it only if the field still holds that snapshot. Otherwise the loop
				// retries from the value found. For example, if two threads both start from null,
				// one installs its handler and the other sees a different current value, loops,
				// and combines onto the winner, so neither handler is lost.
				PropertyChangingEventHandler current = this.propertyChangingHandler;
				PropertyChangingEventHandler expected = null;
				do
				{
					expected = current;
					PropertyChangingEventHandler updated = ((PropertyChangingEventHandler)(System.Delegate.Combine(expected, value)));
					current = System.Threading.Interlocked.CompareExchange(ref this.propertyChangingHandler, updated, expected);
				}
				while ((current != expected));
			}
			remove
			{
				// Same retry loop as add, using Delegate.Remove; removing a handler that is not
				// subscribed leaves the list as it was.
				PropertyChangingEventHandler current = this.propertyChangingHandler;
				PropertyChangingEventHandler expected = null;
				do
				{
					expected = current;
					PropertyChangingEventHandler updated = ((PropertyChangingEventHandler)(System.Delegate.Remove(expected, value)));
					current = System.Threading.Interlocked.CompareExchange(ref this.propertyChangingHandler, updated, expected);
				}
				while ((current != expected));
			}
		}
		
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				PropertyChangedEventHandler current = this.propertyChangedHandler;
				PropertyChangedEventHandler expected = null;
				do
				{
					expected = current;
					PropertyChangedEventHandler updated = ((PropertyChangedEventHandler)(System.Delegate.Combine(expected, value)));
					current = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedHandler, updated, expected);
				}
				while ((current != expected));
			}
			remove
			{
				PropertyChangedEventHandler current = this.propertyChangedHandler;
				PropertyChangedEventHandler expected = null;
				do
				{
					expected = current;
					PropertyChangedEventHandler updated = ((PropertyChangedEventHandler)(System.Delegate.Remove(expected, value)));
					current = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedHandler, updated, expected);
				}
				while ((current != expected));
			}
		}
		
		public virtual void SendPropertyChanging()
		{
			// Nothing is raised when there are no subscribers.
			if ((this.propertyChangingHandler != null))
			{
				this.propertyChangingHandler(this, emptyChangingEventArgs);
			}
		}
		
		public virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.propertyChangedHandler != null))
			{
				// Unlike the changing event, a new args object is created on each call to carry
				// the property name.
				this.propertyChangedHandler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		/// <summary>
		/// Runs before the serializer fills the fields; like the constructor, it calls Initialize,
		/// which has an empty body.
		/// </summary>
		[global::System.Runtime.Serialization.OnDeserializingAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			this.Initialize();
		}
	}
}
#pragma warning restore 1591
