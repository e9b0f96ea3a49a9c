using DotNetNuke.Entities.Users;

namespace Fenrotor.Dnn.AlviDex.Models
{
    /// <summary>
    /// A user as the lookup returns it.
    /// </summary>
    public class UserModel
    {
        public int UserId { get; set; }

        public string Username { get; set; }

        public string DisplayName { get; set; }

        public string Email { get; set; }

        public string[] Roles { get; set; }

        public UserProfileModel Profile { get; set; }

        /// <summary>
        /// Copies the user's details; the role names only when asked for.
        /// </summary>
        public UserModel MapUser(UserInfo user, bool includeRoles)
        {
            UserId = user.UserID;
            Username = user.Username;
            DisplayName = user.DisplayName;
            Email = user.Email;
            Roles = includeRoles ? user.Roles : null;
            return this;
        }
    }
}
