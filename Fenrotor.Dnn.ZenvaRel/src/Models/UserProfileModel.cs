/*
 * Copies the profile photo URL from a platform user profile into a serializable model.
 */
using DotNetNuke.Entities.Users;

namespace Fenrotor.Dnn.ZenvaRel.Models
{
    public class UserProfileModel
    {
        public UserProfileModel MapUserProfile(UserProfile userProfile)
        {
            this.PhotoURL = userProfile.PhotoURL;
            return this;
        }

        public string PhotoURL { get; set; }
    }
}
