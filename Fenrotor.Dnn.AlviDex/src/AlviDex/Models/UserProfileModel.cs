using System.Collections.Generic;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;

namespace Fenrotor.Dnn.AlviDex.Models
{
    /// <summary>
    /// A user's profile as the lookup returns it: each profile property by name.
    /// </summary>
    public class UserProfileModel
    {
        public Dictionary<string, string> Properties { get; set; }

        public UserProfileModel MapUserProfile(UserProfile profile)
        {
            Properties = new Dictionary<string, string>();
            foreach (ProfilePropertyDefinition property in profile.ProfileProperties)
            {
                Properties[property.PropertyName] = property.PropertyValue;
            }
            return this;
        }
    }
}
