/*
 * Extension methods that turn a DNN user profile's Region and Country properties, which hold list
 * entry IDs, into ISO codes. Each parses the property as an integer ID, finds the entry in the
 * matching DNN list, and checks the resulting code against the Subdivision or Country lookup. Any
 * missing or unmatched step yields an empty string.
 */
namespace Fenrotor.Dnn
{
    using DotNetNuke.Common.Lists;
    using DotNetNuke.Entities.Users;
    using Fenrotor.Globalization;
    using System.Runtime.Caching;

    public static class UserProfileExtension
    {
        public static string GetRegionCode(this UserProfile profile)
        {
            var value = profile.GetProperty("Region");
            int listEntryId;
            if (value != null && int.TryParse(value.PropertyValue, out listEntryId))
            {
                var listController = new ListController();
                var listEntryInfo = listController.GetListEntryInfo("Region", listEntryId);
                if (listEntryInfo != null)
                {
                    // The region entry's ParentID points to its country entry; the two values
                    // joined with a hyphen, for example "US" and "CA" giving "US-CA", form the
                    // subdivision code that is looked up.
                    var countryListEntryInfo = listController.GetListEntryInfo("Country", listEntryInfo.ParentID);
                    if (countryListEntryInfo != null)
                    {
                        var subdivision = Subdivision.GetSubdivisionByIsoCode(countryListEntryInfo.Value + "-" + listEntryInfo.Value);
                        if (subdivision != null)
                        {
                            // Returns the code from the subdivision record rather than the string
                            // built above.
                            return subdivision.IsoCode;
                        }
                    }
                }
            }

            return string.Empty;
        }

        public static string GetCountryCode(this UserProfile profile)
        {
            var value = profile.GetProperty("Country");
            int listEntryId;
            if (value != null && int.TryParse(value.PropertyValue, out listEntryId))
            {
                var listController = new ListController();
                var listEntryInfo = listController.GetListEntryInfo("Country", listEntryId);
                if (listEntryInfo != null)
                {
                    // The list entry's Value is used as an alpha-2 code; a code that is not found
                    // gives an empty result.
                    var country = Country.GetCountryByIsoAlpha2Code(listEntryInfo.Value);
                    if (country != null)
                    {
                        return country.IsoAlpha2Code;
                    }
                }
            }

            return string.Empty;
        }
    }
}
