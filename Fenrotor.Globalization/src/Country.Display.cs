// Members the store's checkout screens read and write on a country while filling the
// country drop-down lists.
using System.Web.UI.WebControls;

namespace Fenrotor.Globalization
{
	public partial class Country
	{
		/// <summary>
		/// The text shown for the country; screens set it from a localized resource. The same
		/// value as Name.
		/// </summary>
		public string Text { get { return Name; } set { Name = value; } }
		public string Title { get { return Name; } set { Name = value; } }
		public string CountryName { get { return Name; } set { Name = value; } }
		public string LocalizedName { get { return Name; } set { Name = value; } }
		public string DisplayName { get { return Name; } set { Name = value; } }
		public string OfficialName { get { return Name; } }

		/// <summary>
		/// The name the table gives the country, whatever a caller has set as Name on its copy.
		/// </summary>
		public string DefaultName { get { return defaultName ?? Name; } }
		private string defaultName;

		/// <summary>
		/// A drop-down item showing Name, whose value is the alpha-2 code.
		/// </summary>
		public ListItem ToListItem()
		{
			return new ListItem(Name, IsoAlpha2Code);
		}

		public string CountryCode { get { return IsoAlpha2Code; } }
		public string AuthorizeNetCountryCode { get { return IsoAlpha2Code; } }

		/// <summary>
		/// The table holds no sales or shipping restriction, so every active country is offered
		/// for billing and shipping.
		/// </summary>
		public bool IsActive { get { return Active; } }
		public bool IsShippingDestination { get { return Active; } }
		public bool IsShippingCountry { get { return Active; } }
		public bool IsShippable { get { return Active; } }
		public bool IsBillable { get { return Active; } }
		public bool CanShipTo { get { return Active; } }
		public bool AllowSales { get { return Active; } }

		public bool HasSubdivisions { get { return Subdivisions != null && Subdivisions.Count > 0; } }

		private Country Copy()
		{
			Country copy = (Country)MemberwiseClone();
			copy.defaultName = DefaultName;
			return copy;
		}
	}
}
