/*
 * Maps a platform user record into a plain object for service responses and treats two models as
 * equal when their UserID matches. MapUser leaves Profile unset, and callers fill it separately.
 */
using DotNetNuke.Entities.Users;
using System;

namespace Fenrotor.Dnn.ZenvaRel.Models
{
    public class UserModel
    {
        /// <summary>
        /// With publicView true the Email assignment is skipped, so a fresh model keeps it null;
        /// the other fields are copied every time.
        /// </summary>
        public UserModel MapUser(UserInfo user, bool publicView)
        {
            this.DisplayName = user.DisplayName;

            if (!publicView)
            {
                this.Email = user.Email;
            }

            this.FirstName = user.FirstName;
            this.LastName = user.LastName;
            this.UserID = user.UserID;
            this.Username = user.Username;

            return this;
        }

        /// <summary>
        /// Compares only UserID, so two models for the same user with different names are equal. A
        /// subclass instance never equals a base one because the types must match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            var other = obj as UserModel;
            return this.UserID.Equals(other.UserID);
        }

        public override int GetHashCode()
        {
            return this.UserID.GetHashCode();
        }

        // overriding the == and != operators
        public static bool operator ==(UserModel x, UserModel y)
        {
            if (ReferenceEquals(x, y)) {
                return true;
            }
            if ((object)x == null || (object)y == null) {
                return false;
            }

            return x.Equals(y);
        }

        public static bool operator !=(UserModel x, UserModel y)
        {
            return !(x == y);
        }

        public int UserID { get; set; }
        public string Username { get; set;  }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set;  }
        public string LastName { get; set; }
        public UserProfileModel Profile { get; set; }
    }
}
