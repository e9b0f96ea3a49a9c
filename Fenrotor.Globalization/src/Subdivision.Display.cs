// Members the store's checkout screens read and write on a subdivision while filling the
// region drop-down lists: one display text under the names the screens use, the code forms, and
// the owning country.
using System.Web.UI.WebControls;

namespace Fenrotor.Globalization
{
    public partial class Subdivision
    {
        private string code;
        private string alphaCode;
        private string countryCode;
        private string defaultName;
        private Country country;

        /// <summary>
        /// A subdivision built by a screen from a region list entry, outside the table.
        /// </summary>
        public Subdivision()
        {
        }

        /// <summary>
        /// The text shown for the subdivision; screens set it from the localized region list
        /// entry. The same value as Name.
        /// </summary>
        public string Text { get { return Name; } set { Name = value; } }
        public string Title { get { return Name; } set { Name = value; } }
        public string SubdivisionName { get { return Name; } set { Name = value; } }
        public string DisplayName { get { return Name; } set { Name = value; } }
        public string LocalizedName { get { return Name; } set { Name = value; } }
        public string LocalizedNameOrDefault { get { return Name; } }
        public string Label { get { return Name; } set { Name = value; } }
        public string CustomText { get { return Name; } set { Name = value; } }
        public string OptionName { get { return Name; } set { Name = value; } }
        public string RevisionName { get { return Name; } set { Name = value; } }
        public string AlternateName { get { return Name; } set { Name = value; } }

        /// <summary>
        /// The name the table gives the subdivision, whatever a screen has set as Name since.
        /// </summary>
        public string DefaultName { get { return defaultName ?? Name; } }

        /// <summary>
        /// The code within the country ("CA" of "US-CA"), as region list entries hold it.
        /// </summary>
        public string Code
        {
            get { return code ?? (IsoCode != null ? SubdivisionCode : null); }
            set { code = value; }
        }
        public string RegionCode { get { return Code; } set { Code = value; } }
        public string Abbreviation { get { return Code; } }
        /// <summary>
        /// The code, unless a screen has set another sort key here.
        /// </summary>
        public string AlphaCode { get { return alphaCode ?? Code; } set { alphaCode = value; } }
        public string Value { get { return Code; } }
        public string GetAbbreviation() { return Code; }

        public string ISO3166_2 { get { return IsoCode; } }

        public string CountryCode
        {
            get { return countryCode ?? (IsoCode != null ? CountryIsoAlpha2Code : null); }
            set { countryCode = value; }
        }

        public Country Country
        {
            get { return country ?? (IsoCode != null ? Country.GetCountryByIsoAlpha2Code(CountryIsoAlpha2Code) : null); }
        }

        /// <summary>
        /// Links the subdivision to the country its code names.
        /// </summary>
        public void AssignCountry()
        {
            country = Country.GetCountryByIsoAlpha2Code(CountryCode);
        }

        public bool IsDisplay { get; set; }

        /// <summary>
        /// A drop-down item showing Name, whose value is the ISO code stored on addresses and
        /// orders.
        /// </summary>
        public ListItem ToListItem()
        {
            return new ListItem(Name, IsoCode);
        }

        /// <summary>
        /// A copy the screens may rename without changing the shared table entry.
        /// </summary>
        internal Subdivision Copy()
        {
            Subdivision copy = (Subdivision)MemberwiseClone();
            copy.defaultName = DefaultName;
            return copy;
        }
    }
}
