/*
 * Flattens a DotNetNuke user account, and optionally its profile address, into one view model.
 * MapUser always copies the account fields. With includeProfile it calls MapUserProfile with
 * overwrite on, so the profile replaces every address field. Called on its own with overwrite off,
 * MapUserProfile only fills address fields that are still empty and keeps values already set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class UserModel
    {
        public int UserID { get; set; }
        public string Username { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Street { get; set; }
        public string Unit { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string Telephone { get; set; }

        /// <summary>Maps the account; with includeProfile the profile's address fields are mapped too.</summary>
        public UserModel MapUser(DotNetNuke.Entities.Users.UserInfo user, bool includeProfile = false)
        {
            UserID = user.UserID;
            Username = user.Username;
            DisplayName = user.DisplayName;
            Email = user.Email;
            FirstName = user.FirstName;
            LastName = user.LastName;
            // A null Profile is skipped, which leaves the address properties as they were instead
            // of failing on the dereference.
            if (includeProfile && user.Profile != null)
            {
                MapUserProfile(user.Profile, true);
            }
            return this;
        }

        /// <summary>Maps the profile's address fields; without overwrite, only fields still empty are filled.</summary>
        public UserModel MapUserProfile(DotNetNuke.Entities.Users.UserProfile profile, bool overwrite)
        {
            // Example: with Street "Main 1" and profile Street "Elm 2", overwrite false keeps
            // "Main 1" and overwrite true takes "Elm 2". A null or empty Street takes "Elm 2"
            // either way, and the same rule applies to each field below.
            Street = overwrite || string.IsNullOrEmpty(Street) ? profile.Street : Street;
            Unit = overwrite || string.IsNullOrEmpty(Unit) ? profile.Unit : Unit;
            City = overwrite || string.IsNullOrEmpty(City) ? profile.City : City;
            Region = overwrite || string.IsNullOrEmpty(Region) ? profile.Region : Region;
            PostalCode = overwrite || string.IsNullOrEmpty(PostalCode) ? profile.PostalCode : PostalCode;
            Country = overwrite || string.IsNullOrEmpty(Country) ? profile.Country : Country;
            Telephone = overwrite || string.IsNullOrEmpty(Telephone) ? profile.Telephone : Telephone;
            return this;
        }
    }
}
