/*
 * Maps DNN user rows to a LINQ to SQL entity whose setters raise PropertyChanging before and
 * PropertyChanged after each real change, which lets a DataContext track edits. Favorites and
 * Funds are EntitySets joined on UserID, and their attach and detach callbacks keep each child's
 * User reference in step with the set. Initialize builds those sets; it runs from the constructor
 * and again before deserialization, because the sets are not serialized.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	/// <summary>
	/// A DNN user account as the store reads it (DNN's own Users table); the store never writes it.
	/// </summary>
	[Table(Name = "dbo.Users")]
	[DataContract]
	[Serializable]
	public partial class User : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// A single shared args object with an empty property name; the change tracker only needs
		/// to know that some value is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _UserID;
		private string _Username;
		private string _FirstName;
		private string _LastName;
		private string _Email;
		[NonSerialized]
		private EntitySet<Favorite> _Favorites;
		[NonSerialized]
		private EntitySet<Fund> _Funds;

		[field: NonSerialized]
		public event PropertyChangingEventHandler PropertyChanging;

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Called before each field is written so a tracking DataContext can copy the original
		/// values; it raises nothing when there are no subscribers, as after deserialization.
		/// </summary>
		public virtual void SendPropertyChanging()
		{
			if (PropertyChanging != null)
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		public virtual void SendPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public User()
		{
			Initialize();
		}

		private void Initialize()
		{
			_Favorites = new EntitySet<Favorite>(attach_Favorites, detach_Favorites);
			_Funds = new EntitySet<Fund>(attach_Funds, detach_Funds);
		}

		/// <summary>
		/// The database fills this identity on insert, and AutoSync.OnInsert copies it back here
		/// after SubmitChanges; UpdateCheck.Never leaves it out of concurrency checks.
		/// </summary>
		[Column(Storage = "_UserID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int UserID
		{
			get
			{
				return _UserID;
			}
			set
			{
				if (_UserID != value)
				{
					SendPropertyChanging();
					_UserID = value;
					SendPropertyChanged("UserID");
				}
			}
		}

		[Column(Storage = "_Username", DbType = "NVarChar(256)")]
		[DataMember(Order = 2)]
		public string Username
		{
			get
			{
				return _Username;
			}
			set
			{
				if (_Username != value)
				{
					SendPropertyChanging();
					_Username = value;
					SendPropertyChanged("Username");
				}
			}
		}

		[Column(Storage = "_FirstName", DbType = "NVarChar(256)")]
		[DataMember(Order = 3)]
		public string FirstName
		{
			get
			{
				return _FirstName;
			}
			set
			{
				if (_FirstName != value)
				{
					SendPropertyChanging();
					_FirstName = value;
					SendPropertyChanged("FirstName");
				}
			}
		}

		[Column(Storage = "_LastName", DbType = "NVarChar(256)")]
		[DataMember(Order = 4)]
		public string LastName
		{
			get
			{
				return _LastName;
			}
			set
			{
				if (_LastName != value)
				{
					SendPropertyChanging();
					_LastName = value;
					SendPropertyChanged("LastName");
				}
			}
		}

		[Column(Storage = "_Email", DbType = "NVarChar(256)")]
		[DataMember(Order = 5)]
		public string Email
		{
			get
			{
				return _Email;
			}
			set
			{
				if (_Email != value)
				{
					SendPropertyChanging();
					_Email = value;
					SendPropertyChanged("Email");
				}
			}
		}

		[Association(Name = "User_Favorite", Storage = "_Favorites", ThisKey = "UserID", OtherKey = "UserID")]
		public EntitySet<Favorite> Favorites
		{
			get
			{
				return _Favorites;
			}
			set
			{
				// Assign replaces the contents of the existing set, not the set itself, so
				// detach_Favorites and attach_Favorites run for each removed and each added
				// favorite.
				_Favorites.Assign(value);
			}
		}

		/// <summary>
		/// Runs when a favorite is added to the set; it raises PropertyChanging first, then points
		/// the favorite back at this user so both ends of the association agree.
		/// </summary>
		private void attach_Favorites(Favorite entity)
		{
			SendPropertyChanging();
			entity.User = this;
		}

		/// <summary>
		/// Clears the favorite's back-reference when it leaves the set, after raising
		/// PropertyChanging.
		/// </summary>
		private void detach_Favorites(Favorite entity)
		{
			SendPropertyChanging();
			entity.User = null;
		}

		[Association(Name = "User_Fund", Storage = "_Funds", ThisKey = "UserID", OtherKey = "UserID")]
		public EntitySet<Fund> Funds
		{
			get
			{
				return _Funds;
			}
			set
			{
				_Funds.Assign(value);
			}
		}

		private void attach_Funds(Fund entity)
		{
			SendPropertyChanging();
			entity.User = this;
		}

		private void detach_Funds(Fund entity)
		{
			SendPropertyChanging();
			entity.User = null;
		}


		[OnDeserializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			// Deserialization does not run the constructor, so the references are rebuilt here.
			Initialize();
		}
	}
}
