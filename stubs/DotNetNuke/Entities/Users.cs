// Stands in for the DNN platform (a plain stand-in): DotNetNuke.Entities.Users and .Entities.Profile,
// users kept in the site store, sign-in through ASP.NET forms authentication.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Framework;
using DotNetNuke.Security.Membership;
using DotNetNuke.Security.Roles;
using DotNetNuke.StandIn;

namespace DotNetNuke.Entities.Users
{
    public enum UserValidStatus
    {
        VALID = 0,
        EXPIRED = 1,
        PASSWORDEXPIRED = 2,
        PASSWORDEXPIRING = 3,
        UPDATEPROFILE = 4,
        UPDATEPASSWORD = 5,
        MUSTAGREETOTERMS = 6
    }

    public class UserMembership
    {
        public bool Approved { get; set; }
        public bool LockedOut { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedDate { get; set; }
        public string Password { get; set; }
        public bool UpdatePassword { get; set; }

        // The password as kept: a salted hash (PBKDF2), made when the user is created.
        internal string PasswordHash;
        internal string PasswordSalt;

        internal static string Hash(string password, string salt)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password ?? string.Empty, Convert.FromBase64String(salt), 10000))
                return Convert.ToBase64String(pbkdf2.GetBytes(32));
        }

        internal void SetPasswordHash()
        {
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(salt);
            PasswordSalt = Convert.ToBase64String(salt);
            PasswordHash = Hash(Password, PasswordSalt);
        }

        internal bool IsPassword(string password)
        {
            return PasswordHash != null && PasswordSalt != null && Hash(password, PasswordSalt) == PasswordHash;
        }
    }

    /// <summary>The profile: named properties over the property collection.</summary>
    public class UserProfile
    {
        private ProfilePropertyDefinitionCollection properties = new ProfilePropertyDefinitionCollection();

        public ProfilePropertyDefinitionCollection ProfileProperties
        {
            get { return properties; }
        }

        /// <summary>Takes the portal's property definitions, keeping values already set.</summary>
        public void InitialiseProfile(int portalId)
        {
            var initialised = new ProfilePropertyDefinitionCollection();
            foreach (ProfilePropertyDefinition definition in ProfileController.GetPropertyDefinitionsByPortal(portalId, true, false))
            {
                var current = properties.GetByName(definition.PropertyName);
                definition.PropertyValue = current != null ? current.PropertyValue : definition.DefaultValue;
                initialised.Add(definition);
            }
            foreach (ProfilePropertyDefinition current in properties)
                if (initialised.GetByName(current.PropertyName) == null) initialised.Add(current);
            properties = initialised;
        }

        public ProfilePropertyDefinition GetProperty(string propName)
        {
            return properties.GetByName(propName);
        }

        public string GetPropertyValue(string propName)
        {
            var property = properties.GetByName(propName);
            return property == null ? null : property.PropertyValue;
        }

        public void SetProfileProperty(string propName, string propValue)
        {
            var property = properties.GetByName(propName);
            if (property == null)
            {
                property = new ProfilePropertyDefinition { PropertyName = propName };
                properties.Add(property);
            }
            property.PropertyValue = propValue;
        }

        public string FirstName { get { return GetPropertyValue("FirstName"); } set { SetProfileProperty("FirstName", value); } }
        public string LastName { get { return GetPropertyValue("LastName"); } set { SetProfileProperty("LastName", value); } }
        public string Street { get { return GetPropertyValue("Street"); } set { SetProfileProperty("Street", value); } }
        public string Unit { get { return GetPropertyValue("Unit"); } set { SetProfileProperty("Unit", value); } }
        public string City { get { return GetPropertyValue("City"); } set { SetProfileProperty("City", value); } }
        public string Region { get { return GetPropertyValue("Region"); } set { SetProfileProperty("Region", value); } }
        public string Country { get { return GetPropertyValue("Country"); } set { SetProfileProperty("Country", value); } }
        public string PostalCode { get { return GetPropertyValue("PostalCode"); } set { SetProfileProperty("PostalCode", value); } }
        public string Telephone { get { return GetPropertyValue("Telephone"); } set { SetProfileProperty("Telephone", value); } }
        public string Cell { get { return GetPropertyValue("Cell"); } set { SetProfileProperty("Cell", value); } }
        public string Website { get { return GetPropertyValue("Website"); } set { SetProfileProperty("Website", value); } }
        public string PreferredLocale { get { return GetPropertyValue("PreferredLocale"); } set { SetProfileProperty("PreferredLocale", value); } }
        public string Photo { get { return GetPropertyValue("Photo"); } set { SetProfileProperty("Photo", value); } }

        public string PhotoURL
        {
            get
            {
                string photo = Photo;
                return string.IsNullOrEmpty(photo) ? Common.Globals.ApplicationPath + "/images/no_avatar.gif" : photo;
            }
        }

        public TimeZoneInfo PreferredTimeZone
        {
            get
            {
                string id = GetPropertyValue("PreferredTimeZone");
                if (string.IsNullOrEmpty(id)) return TimeZoneInfo.Local;
                try { return TimeZoneInfo.FindSystemTimeZoneById(id); } catch (Exception) { return TimeZoneInfo.Local; }
            }
            set { SetProfileProperty("PreferredTimeZone", value == null ? null : value.Id); }
        }
    }

    public class UserInfo
    {
        public UserInfo()
        {
            UserID = -1;
            PortalID = -1;
            Membership = new UserMembership();
            Profile = new UserProfile();
        }

        public int UserID { get; set; }
        public int PortalID { get; set; }
        public string Username { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool IsSuperUser { get; set; }
        public bool IsDeleted { get; set; }
        public int AffiliateID { get; set; }
        public UserMembership Membership { get; set; }
        public UserProfile Profile { get; set; }

        /// <summary>Names of the roles the user is in, from the site store.</summary>
        public string[] Roles
        {
            get
            {
                lock (Site.SyncRoot)
                    return Site.UserRoles.Where(r => r.UserID == UserID && (r.PortalID == PortalID || PortalID < 0))
                        .Select(r => r.RoleName ?? (Site.Roles.FirstOrDefault(x => x.RoleID == r.RoleID) ?? new RoleInfo()).RoleName)
                        .Where(n => n != null).Distinct().ToArray();
            }
        }

        /// <summary>Super users are in every role; everyone is in "All Users"; signed-in users in "Registered Users".</summary>
        public bool IsInRole(string role)
        {
            if (IsSuperUser) return true;
            if (string.IsNullOrEmpty(role)) return false;
            if (role == Common.Globals.glbRoleAllUsersName) return true;
            if (role == Common.Globals.glbRoleUnauthUserName) return UserID < 0;
            if (UserID < 0) return false;
            return Roles.Any(r => string.Equals(r, role, StringComparison.OrdinalIgnoreCase));
        }
    }

    public interface IUserController
    {
        UserInfo GetCurrentUserInfo();
        UserInfo GetUser(int portalId, int userId);
        UserInfo GetUserById(int portalId, int userId);
        IList<UserInfo> GetUsersBasicSearch(int portalId, int pageIndex, int pageSize, string sortColumn, bool sortAscending, string propertyName, string propertyValue);
        IList<UserInfo> GetUsersAdvancedSearch(int portalId, int userId, int filterUserId, int filterRoleId, int relationTypeId, bool isAdmin, int pageIndex, int pageSize, string sortColumn, bool sortAscending, string propertyNames, string propertyValues);
    }

    public class UserController : ServiceLocator<IUserController, UserController>, IUserController
    {
        private static IEnumerable<UserInfo> PortalUsers(int portalId)
        {
            return Site.Users.Where(u => u.PortalID == portalId || u.IsSuperUser);
        }

        /// <summary>The signed-in user of the request (forms authentication), else an anonymous user (UserID -1).</summary>
        public UserInfo GetCurrentUserInfo()
        {
            var context = HttpContext.Current;
            if (context != null && context.User != null && context.User.Identity != null && context.User.Identity.IsAuthenticated)
            {
                var settings = PortalSettings.Current;
                var user = GetUserByName(settings != null ? settings.PortalId : Site.DefaultPortalId, context.User.Identity.Name);
                if (user != null) return user;
            }
            return new UserInfo();
        }

        public UserInfo GetUser(int portalId, int userId)
        {
            return GetUserById(portalId, userId);
        }

        UserInfo IUserController.GetUserById(int portalId, int userId)
        {
            return GetUserById(portalId, userId);
        }

        public static UserInfo GetUserById(int portalId, int userId)
        {
            lock (Site.SyncRoot) return PortalUsers(portalId).FirstOrDefault(u => u.UserID == userId);
        }

        public static UserInfo GetUserByName(string username)
        {
            var settings = PortalSettings.Current;
            return GetUserByName(settings != null ? settings.PortalId : Site.DefaultPortalId, username);
        }

        public static UserInfo GetUserByName(int portalId, string username)
        {
            lock (Site.SyncRoot) return PortalUsers(portalId).FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));
        }

        public static ArrayList GetUsersByEmail(int portalId, string emailToMatch, int pageIndex, int pageSize, ref int totalRecords)
        {
            List<UserInfo> found;
            lock (Site.SyncRoot)
                found = PortalUsers(portalId).Where(u => u.Email != null && u.Email.StartsWith(emailToMatch ?? string.Empty, StringComparison.OrdinalIgnoreCase)).ToList();
            totalRecords = found.Count;
            if (pageSize > 0 && pageIndex >= 0) found = found.Skip(pageIndex * pageSize).Take(pageSize).ToList();
            return new ArrayList(found);
        }

        public static string GeneratePassword()
        {
            const string chars = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789!@#$%*";
            var bytes = new byte[12];
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(bytes);
            return new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
        }

        public static UserCreateStatus CreateUser(ref UserInfo user)
        {
            if (user == null || string.IsNullOrEmpty(user.Username)) return UserCreateStatus.InvalidUserName;
            if (string.IsNullOrEmpty(user.Membership.Password)) return UserCreateStatus.InvalidPassword;
            lock (Site.SyncRoot)
            {
                string name = user.Username;
                int portalId = user.PortalID;
                if (Site.Users.Any(u => (u.PortalID == portalId || u.IsSuperUser) && string.Equals(u.Username, name, StringComparison.OrdinalIgnoreCase)))
                    return UserCreateStatus.DuplicateUserName;
                if (user.Membership.CreatedDate == DateTime.MinValue) user.Membership.CreatedDate = DateTime.Now;
                if (string.IsNullOrEmpty(user.DisplayName)) user.DisplayName = (user.FirstName + " " + user.LastName).Trim();
                user.Membership.SetPasswordHash();
                user.UserID = Site.UsesDatabase ? SiteDatabase.AddUser(user) : Site.NextId();
                Site.Users.Add(user);
            }
            return UserCreateStatus.Success;
        }

        public static void UpdateUser(int portalId, UserInfo user)
        {
            lock (Site.SyncRoot)
            {
                int index = Site.Users.FindIndex(u => u.UserID == user.UserID);
                if (index >= 0)
                {
                    if (user.Membership.PasswordHash == null)
                    {
                        user.Membership.PasswordHash = Site.Users[index].Membership.PasswordHash;
                        user.Membership.PasswordSalt = Site.Users[index].Membership.PasswordSalt;
                    }
                    if (Site.UsesDatabase) SiteDatabase.UpdateUser(user);
                    Site.Users[index] = user;
                }
            }
            Common.Utilities.DataCache.ClearUserCache(portalId, user.Username);
        }

        /// <summary>Nothing expires here; a user asked to change the password is told so unless that is ignored.</summary>
        public static UserValidStatus ValidateUser(UserInfo objUser, int portalId, bool ignoreExpiring)
        {
            if (objUser.Membership.UpdatePassword && !ignoreExpiring) return UserValidStatus.UPDATEPASSWORD;
            return UserValidStatus.VALID;
        }

        /// <summary>The user of that name and password, if approved, not locked out and not deleted (else null, and the status says why).</summary>
        public static UserInfo ValidateUser(int portalId, string Username, string Password, string VerificationCode, string PortalName, string IP, ref UserLoginStatus loginStatus)
        {
            var user = GetUserByName(portalId, Username);
            loginStatus = UserLoginStatus.LOGIN_FAILURE;
            if (user == null || user.IsDeleted || !user.Membership.IsPassword(Password)) return null;
            if (user.Membership.LockedOut) { loginStatus = UserLoginStatus.LOGIN_USERLOCKEDOUT; return null; }
            if (!user.Membership.Approved) { loginStatus = UserLoginStatus.LOGIN_USERNOTAPPROVED; return null; }
            loginStatus = user.IsSuperUser ? UserLoginStatus.LOGIN_SUPERUSER : UserLoginStatus.LOGIN_SUCCESS;
            return user;
        }

        /// <summary>Signs the user in with the forms authentication cookie (and for the rest of this request).</summary>
        public static void UserLogin(int portalId, UserInfo user, string portalName, string ip, bool createPersistentCookie)
        {
            // This stub only sets the forms cookie and the principal of the current request, and
            // it ignores portalId, portalName and ip; DNN's UserLogin also records the login on
            // the user, such as the last IP address.
            FormsAuthentication.SetAuthCookie(user.Username, createPersistentCookie);
            var context = HttpContext.Current;
            if (context != null) context.User = new GenericPrincipal(new GenericIdentity(user.Username, "Forms"), user.Roles);
        }

        private static string PropertyOf(UserInfo user, string propertyName)
        {
            switch ((propertyName ?? string.Empty).ToLowerInvariant())
            {
                case "username": return user.Username;
                case "userid": return user.UserID.ToString(CultureInfo.InvariantCulture);
                case "email": return user.Email;
                case "displayname": return user.DisplayName;
                case "firstname": return user.FirstName ?? user.Profile.FirstName;
                case "lastname": return user.LastName ?? user.Profile.LastName;
                default: return user.Profile.GetPropertyValue(propertyName);
            }
        }

        private static bool Matches(UserInfo user, string propertyName, string propertyValue)
        {
            if (string.IsNullOrEmpty(propertyValue)) return true;
            if (string.IsNullOrEmpty(propertyName))
                return new[] { user.Username, user.DisplayName }.Any(v => v != null && v.StartsWith(propertyValue, StringComparison.OrdinalIgnoreCase));
            string value = PropertyOf(user, propertyName);
            if (string.Equals(propertyName, "UserId", StringComparison.OrdinalIgnoreCase)) return value == propertyValue.Trim();
            return value != null && value.StartsWith(propertyValue, StringComparison.OrdinalIgnoreCase);
        }

        private static IList<UserInfo> Page(IEnumerable<UserInfo> users, int pageIndex, int pageSize, string sortColumn, bool sortAscending)
        {
            var sorted = string.IsNullOrEmpty(sortColumn) ? users : sortAscending
                ? users.OrderBy(u => PropertyOf(u, sortColumn), StringComparer.OrdinalIgnoreCase)
                : users.OrderByDescending(u => PropertyOf(u, sortColumn), StringComparer.OrdinalIgnoreCase);
            if (pageSize > 0) sorted = sorted.Skip(Math.Max(pageIndex, 0) * pageSize).Take(pageSize);
            return sorted.ToList();
        }

        public IList<UserInfo> GetUsersBasicSearch(int portalId, int pageIndex, int pageSize, string sortColumn, bool sortAscending, string propertyName, string propertyValue)
        {
            lock (Site.SyncRoot)
                return Page(Site.Users.Where(u => u.PortalID == portalId && Matches(u, propertyName, propertyValue)).ToList(), pageIndex, pageSize, sortColumn, sortAscending);
        }

        /// <summary>propertyNames and propertyValues are comma lists taken pairwise.</summary>
        public IList<UserInfo> GetUsersAdvancedSearch(int portalId, int userId, int filterUserId, int filterRoleId, int relationTypeId, bool isAdmin, int pageIndex, int pageSize, string sortColumn, bool sortAscending, string propertyNames, string propertyValues)
        {
            var names = (propertyNames ?? string.Empty).Split(',');
            var values = (propertyValues ?? string.Empty).Split(',');
            lock (Site.SyncRoot)
            {
                var users = Site.Users.Where(u => u.PortalID == portalId);
                if (filterUserId > 0) users = users.Where(u => u.UserID == filterUserId);
                if (filterRoleId >= 0) users = users.Where(u => Site.UserRoles.Any(r => r.UserID == u.UserID && r.RoleID == filterRoleId));
                for (int i = 0; i < names.Length; i++)
                {
                    string name = names[i].Trim(), value = i < values.Length ? values[i].Trim() : string.Empty;
                    if (name.Length == 0 && value.Length == 0) continue;
                    users = users.Where(u => Matches(u, name, value));
                }
                return Page(users.ToList(), pageIndex, pageSize, sortColumn, sortAscending);
            }
        }
    }

    public class UserRoleInfo : RoleInfo
    {
        public int UserRoleID { get; set; }
        public int UserID { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public DateTime EffectiveDate { get; set; }
        public DateTime ExpiryDate { get; set; }
    }
}

namespace DotNetNuke.Entities.Users.Social
{
    /// <summary>Placeholder so the namespace can be imported; nothing from it is used.</summary>
    public class RelationshipType { }
}

namespace DotNetNuke.Entities.Profile
{
    public class ProfilePropertyDefinition
    {
        public int PropertyDefinitionId { get; set; }
        public int PortalId { get; set; }
        public string PropertyCategory { get; set; }
        public string PropertyName { get; set; }
        public string PropertyValue { get; set; }
        public string DefaultValue { get; set; }
        /// <summary>EntryID of the property's data type in the "DataType" list.</summary>
        public int DataType { get; set; }
        public int Length { get; set; }
        public bool Required { get; set; }
        public bool Visible { get; set; }
        public int ViewOrder { get; set; }
        public bool Deleted { get; set; }

        public ProfilePropertyDefinition Clone()
        {
            return (ProfilePropertyDefinition)MemberwiseClone();
        }
    }

    public class ProfilePropertyDefinitionCollection : CollectionBase
    {
        public void Add(ProfilePropertyDefinition value)
        {
            List.Add(value);
        }

        public ProfilePropertyDefinition this[int index]
        {
            get { return (ProfilePropertyDefinition)List[index]; }
        }

        public ProfilePropertyDefinition this[string name]
        {
            get { return GetByName(name); }
        }

        public ProfilePropertyDefinition GetByName(string name)
        {
            foreach (ProfilePropertyDefinition property in List)
                if (string.Equals(property.PropertyName, name, StringComparison.OrdinalIgnoreCase)) return property;
            return null;
        }
    }

    public class ProfileController
    {
        /// <summary>Definitions the host added per portal; a portal without any gets the common address set.</summary>
        public static readonly List<ProfilePropertyDefinition> Definitions = new List<ProfilePropertyDefinition>();

        private static readonly string[][] DefaultDefinitions =
        {
            new[] { "Name", "FirstName", "Text" }, new[] { "Name", "LastName", "Text" },
            new[] { "Address", "Street", "Text" }, new[] { "Address", "Unit", "Text" }, new[] { "Address", "City", "Text" },
            new[] { "Address", "Region", "Region" }, new[] { "Address", "Country", "Country" }, new[] { "Address", "PostalCode", "Text" },
            new[] { "Contact Info", "Telephone", "Text" }, new[] { "Contact Info", "Cell", "Text" }, new[] { "Contact Info", "Website", "Text" },
            new[] { "Preferences", "PreferredLocale", "Locale" }, new[] { "Preferences", "PreferredTimeZone", "TimeZoneInfo" },
            new[] { "Preferences", "Photo", "Image" }
        };

        private static int DataTypeId(string name)
        {
            lock (Site.SyncRoot)
            {
                var entry = Site.ListEntries.FirstOrDefault(e => e.ListName == "DataType" && e.Value == name);
                if (entry == null)
                {
                    entry = new ListEntryInfo { EntryID = Site.NextId(), ListName = "DataType", Value = name, Text = name, PortalID = -1 };
                    Site.ListEntries.Add(entry);
                }
                return entry.EntryID;
            }
        }

        public static ProfilePropertyDefinitionCollection GetPropertyDefinitionsByPortal(int portalId, bool clone, bool includeDeleted)
        {
            var collection = new ProfilePropertyDefinitionCollection();
            List<ProfilePropertyDefinition> definitions;
            lock (Definitions) definitions = Definitions.Where(d => d.PortalId == portalId && (includeDeleted || !d.Deleted)).OrderBy(d => d.ViewOrder).ToList();
            // DNN reads a portal's definitions from its database, but here a portal with none gets
            // the default set built on this first lookup. That set is added to Definitions, so
            // later calls find those same objects, and DataTypeId adds any missing DataType list
            // entry to the site store.
            if (definitions.Count == 0)
            {
                int order = 0;
                definitions = DefaultDefinitions.Select(d => new ProfilePropertyDefinition
                {
                    PortalId = portalId, PropertyCategory = d[0], PropertyName = d[1], DataType = DataTypeId(d[2]), Visible = true, ViewOrder = ++order, Length = 50
                }).ToList();
                lock (Definitions) Definitions.AddRange(definitions);
            }
            foreach (var definition in definitions) collection.Add(clone ? definition.Clone() : definition);
            return collection;
        }

        public static ProfilePropertyDefinition GetPropertyDefinitionByName(int portalId, string name)
        {
            var definition = GetPropertyDefinitionsByPortal(portalId, false, false).GetByName(name);
            return definition;
        }
    }
}
