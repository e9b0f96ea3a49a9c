/*
 * Builds a fixed in-process table of countries keyed by two-letter code, each with a three-letter
 * code, a display name and four flags. The static constructor also attaches to each country the
 * subdivisions returned by Subdivision.GetSubdivisions whose code begins with its two-letter code,
 * so the table and these links exist before any static method or instance member runs. Lookups go
 * through the dictionary for two-letter codes, or scan its values for three-letter codes and
 * names. The three single-country lookups return the stored objects themselves, while GetCountries
 * and GetActiveCountries pass each one through Copy. Subdivisions and ActiveSubdivisions expose
 * each country's joined list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fenrotor.Globalization
{
	/// <summary>
	/// Immutable-by-construction catalogue: instances are created only in the static constructor,
	/// so every Country a caller receives is one of these shared objects. The public setters mean a
	/// change made through any reference, including Subdivisions, is seen by every other caller for
	/// the life of the process.
	/// </summary>
	public partial class Country
	{
		/// <summary>
		/// Maps each uppercase two-letter code to the single stored Country for it. In the shown
		/// code only the static constructor writes it, and every static lookup reads it. The order
		/// of its Values is the order GetCountries, GetActiveCountries and the three-letter and
		/// name scans see, so the first match a scan returns depends on it.
		/// </summary>
		private static Dictionary<string, Country> countryDictionary;

		/// <summary>
		/// Runs once per AppDomain before first use of Country, so the dictionary and the
		/// subdivision links are complete before any lookup. An exception here (for example from
		/// Subdivision.GetSubdivisions) makes every later use of Country throw
		/// TypeInitializationException.
		/// </summary>
		static Country()
		{
			// Keys are the uppercase alpha-2 codes with the default ordinal, case-sensitive
			// comparer, which is why GetCountryByIsoAlpha2Code uppercases its argument before
			// looking up.
			countryDictionary = new Dictionary<string, Country>();
			// Arguments after the name are, in order: subdivision required, district system,
			// postal code system, active. The indexer assignment means a repeated key would
			// silently replace the earlier entry instead of throwing, so each code must appear
			// once.
			countryDictionary["AD"] = new Country("AD", "AND", "Andorra", false, false, true, true);
			// A worked reading of the argument order: the subdivision-required flag is true and
			// the postal code flag is false, so the stored "AE" object has IsSubdivisionRequired
			// true, HasDistrictSystem false, HasPostalCodeSystem false and Active true.
			countryDictionary["AE"] = new Country("AE", "ARE", "United Arab Emirates", true, false, false, true);
			countryDictionary["AF"] = new Country("AF", "AFG", "Afghanistan", false, false, false, true);
			countryDictionary["AG"] = new Country("AG", "ATG", "Antigua and Barbuda", false, false, true, true);
			countryDictionary["AI"] = new Country("AI", "AIA", "Anguilla", false, false, false, true);
			countryDictionary["AL"] = new Country("AL", "ALB", "Albania", false, false, true, true);
			countryDictionary["AM"] = new Country("AM", "ARM", "Armenia", false, false, true, true);
			countryDictionary["AN"] = new Country("AN", "ANT", "Netherlands Antilles", false, false, false, true);
			countryDictionary["AO"] = new Country("AO", "AGO", "Angola", false, false, false, true);
			countryDictionary["AQ"] = new Country("AQ", "ATA", "Antarctica", false, false, false, true);
			countryDictionary["AR"] = new Country("AR", "ARG", "Argentina", true, false, true, true);
			countryDictionary["AS"] = new Country("AS", "ASM", "American Samoa", false, false, true, true);
			countryDictionary["AT"] = new Country("AT", "AUT", "Austria", false, false, true, true);
			countryDictionary["AU"] = new Country("AU", "AUS", "Australia", true, false, true, true);
			countryDictionary["AW"] = new Country("AW", "ABW", "Aruba", false, false, false, true);
			// The name contains a non-ASCII letter. GetCountryByName finds it only when the
			// caller's text uppercases to the same characters under the current culture, so "åland
			// islands" matches but "Aland Islands" returns null.
			countryDictionary["AX"] = new Country("AX", "ALA", "Åland Islands", false, false, true, true);
			countryDictionary["AZ"] = new Country("AZ", "AZE", "Azerbaijan", false, false, true, true);
			countryDictionary["BA"] = new Country("BA", "BIH", "Bosnia and Herzegovina", false, false, true, true);
			countryDictionary["BB"] = new Country("BB", "BRB", "Barbados", false, false, false, true);
			countryDictionary["BD"] = new Country("BD", "BGD", "Bangladesh", false, false, true, true);
			countryDictionary["BE"] = new Country("BE", "BEL", "Belgium", false, false, true, true);
			countryDictionary["BF"] = new Country("BF", "BFA", "Burkina Faso", false, false, false, true);
			countryDictionary["BG"] = new Country("BG", "BGR", "Bulgaria", false, false, true, true);
			countryDictionary["BH"] = new Country("BH", "BHR", "Bahrain", false, false, true, true);
			countryDictionary["BI"] = new Country("BI", "BDI", "Burundi", false, false, false, true);
			countryDictionary["BJ"] = new Country("BJ", "BEN", "Benin", false, false, false, true);
			countryDictionary["BL"] = new Country("BL", "BLM", "Saint Barthélemy", false, false, true, true);
			countryDictionary["BM"] = new Country("BM", "BMU", "Bermuda", false, false, true, true);
			countryDictionary["BN"] = new Country("BN", "BRN", "Brunei Darussalam", false, false, true, true);
			countryDictionary["BO"] = new Country("BO", "BOL", "Bolivia", false, false, false, true);
			countryDictionary["BR"] = new Country("BR", "BRA", "Brazil", true, false, true, true);
			countryDictionary["BS"] = new Country("BS", "BHS", "Bahamas", false, false, false, true);
			countryDictionary["BT"] = new Country("BT", "BTN", "Bhutan", false, false, false, true);
			countryDictionary["BV"] = new Country("BV", "BVT", "Bouvet Island", false, false, true, true);
			countryDictionary["BW"] = new Country("BW", "BWA", "Botswana", false, false, false, true);
			countryDictionary["BY"] = new Country("BY", "BLR", "Belarus", false, false, true, true);
			countryDictionary["BZ"] = new Country("BZ", "BLZ", "Belize", false, false, false, true);
			countryDictionary["CA"] = new Country("CA", "CAN", "Canada", true, false, true, true);
			countryDictionary["CC"] = new Country("CC", "CCK", "Cocos (Keeling) Islands", false, false, true, true);
			countryDictionary["CD"] = new Country("CD", "COD", "Congo, The Democratic Republic Of The", false, false, false, true);
			countryDictionary["CF"] = new Country("CF", "CAF", "Central African Republic", false, false, false, true);
			countryDictionary["CG"] = new Country("CG", "COG", "Congo", false, false, true, true);
			countryDictionary["CH"] = new Country("CH", "CHE", "Switzerland", false, false, true, true);
			countryDictionary["CI"] = new Country("CI", "CIV", "Côte D'Ivoire", false, false, false, true);
			countryDictionary["CK"] = new Country("CK", "COK", "Cook Islands", false, false, false, true);
			countryDictionary["CL"] = new Country("CL", "CHL", "Chile", true, false, true, true);
			countryDictionary["CM"] = new Country("CM", "CMR", "Cameroon", false, false, false, true);
			countryDictionary["CN"] = new Country("CN", "CHN", "China", true, false, true, true);
			countryDictionary["CO"] = new Country("CO", "COL", "Colombia", true, false, false, true);
			countryDictionary["CR"] = new Country("CR", "CRI", "Costa Rica", false, false, true, true);
			countryDictionary["CU"] = new Country("CU", "CUB", "Cuba", false, false, true, true);
			countryDictionary["CV"] = new Country("CV", "CPV", "Cape Verde", false, false, true, true);
			countryDictionary["CX"] = new Country("CX", "CXR", "Christmas Island", false, false, true, true);
			countryDictionary["CY"] = new Country("CY", "CYP", "Cyprus", false, false, true, true);
			countryDictionary["CZ"] = new Country("CZ", "CZE", "Czech Republic", false, false, true, true);
			countryDictionary["DE"] = new Country("DE", "DEU", "Germany", false, false, true, true);
			countryDictionary["DJ"] = new Country("DJ", "DJI", "Djibouti", false, false, false, true);
			countryDictionary["DK"] = new Country("DK", "DNK", "Denmark", false, false, true, true);
			countryDictionary["DM"] = new Country("DM", "DMA", "Dominica", false, false, false, true);
			countryDictionary["DO"] = new Country("DO", "DOM", "Dominican Republic", false, false, true, true);
			countryDictionary["DZ"] = new Country("DZ", "DZA", "Algeria", false, false, true, true);
			countryDictionary["EC"] = new Country("EC", "ECU", "Ecuador", false, false, true, true);
			countryDictionary["EE"] = new Country("EE", "EST", "Estonia", false, false, true, true);
			countryDictionary["EG"] = new Country("EG", "EGY", "Egypt", true, false, true, true);
			countryDictionary["EH"] = new Country("EH", "ESH", "Western Sahara", false, false, true, true);
			countryDictionary["ER"] = new Country("ER", "ERI", "Eritrea", false, false, false, true);
			countryDictionary["ES"] = new Country("ES", "ESP", "Spain", true, false, true, true);
			countryDictionary["ET"] = new Country("ET", "ETH", "Ethiopia", false, false, true, true);
			countryDictionary["FI"] = new Country("FI", "FIN", "Finland", false, false, true, true);
			countryDictionary["FJ"] = new Country("FJ", "FJI", "Fiji", false, false, false, true);
			countryDictionary["FK"] = new Country("FK", "FLK", "Falkland Islands  (Malvinas)", false, false, true, true);
			countryDictionary["FM"] = new Country("FM", "FSM", "Micronesia, Federated States Of", true, false, true, true);
			countryDictionary["FO"] = new Country("FO", "FRO", "Faroe Islands", false, false, true, true);
			countryDictionary["FR"] = new Country("FR", "FRA", "France", false, false, true, true);
			countryDictionary["GA"] = new Country("GA", "GAB", "Gabon", false, false, true, true);
			countryDictionary["GB"] = new Country("GB", "GBR", "United Kingdom", false, false, true, true);
			countryDictionary["GD"] = new Country("GD", "GRD", "Grenada", false, false, false, true);
			countryDictionary["GE"] = new Country("GE", "GEO", "Georgia", false, false, true, true);
			countryDictionary["GF"] = new Country("GF", "GUF", "French Guiana", false, false, true, true);
			countryDictionary["GG"] = new Country("GG", "GGY", "Guernsey", false, false, true, true);
			countryDictionary["GH"] = new Country("GH", "GHA", "Ghana", false, false, false, true);
			countryDictionary["GI"] = new Country("GI", "GIB", "Gibraltar", false, false, false, true);
			countryDictionary["GL"] = new Country("GL", "GRL", "Greenland", false, false, true, true);
			countryDictionary["GM"] = new Country("GM", "GMB", "Gambia", false, false, false, true);
			countryDictionary["GN"] = new Country("GN", "GIN", "Guinea", false, false, true, true);
			countryDictionary["GP"] = new Country("GP", "GLP", "Guadeloupe", false, false, true, true);
			countryDictionary["GQ"] = new Country("GQ", "GNQ", "Equatorial Guinea", false, false, false, true);
			countryDictionary["GR"] = new Country("GR", "GRC", "Greece", false, false, true, true);
			countryDictionary["GS"] = new Country("GS", "SGS", "South Georgia and the South Sandwich Islands", false, false, true, true);
			countryDictionary["GT"] = new Country("GT", "GTM", "Guatemala", true, false, true, true);
			countryDictionary["GU"] = new Country("GU", "GUM", "Guam", false, false, true, true);
			countryDictionary["GW"] = new Country("GW", "GNB", "Guinea-Bissau", false, false, true, true);
			countryDictionary["GY"] = new Country("GY", "GUY", "Guyana", false, false, false, true);
			// Both flags before active are false here, so this entry has HasDistrictSystem and
			// HasPostalCodeSystem false, and no subdivision is required for it.
			countryDictionary["HK"] = new Country("HK", "HKG", "Hong Kong", false, false, false, true);
			countryDictionary["HM"] = new Country("HM", "HMD", "Heard and McDonald Islands", false, false, true, true);
			countryDictionary["HN"] = new Country("HN", "HND", "Honduras", false, false, true, true);
			countryDictionary["HR"] = new Country("HR", "HRV", "Croatia", false, false, true, true);
			countryDictionary["HT"] = new Country("HT", "HTI", "Haiti", false, false, true, true);
			countryDictionary["HU"] = new Country("HU", "HUN", "Hungary", false, false, true, true);
			countryDictionary["ID"] = new Country("ID", "IDN", "Indonesia", true, false, true, true);
			// The flags are independent of one another. This entry, like AE, CO, PA and PE,
			// requires a subdivision but has HasPostalCodeSystem false, so code reading these
			// flags cannot infer one from the other.
			countryDictionary["IE"] = new Country("IE", "IRL", "Ireland", true, false, false, true);
			countryDictionary["IL"] = new Country("IL", "ISR", "Israel", false, false, true, true);
			countryDictionary["IM"] = new Country("IM", "IMN", "Isle of Man", false, false, true, true);
			countryDictionary["IN"] = new Country("IN", "IND", "India", true, false, true, true);
			countryDictionary["IO"] = new Country("IO", "IOT", "British Indian Ocean Territory", false, false, true, true);
			countryDictionary["IQ"] = new Country("IQ", "IRQ", "Iraq", false, false, true, true);
			countryDictionary["IR"] = new Country("IR", "IRN", "Iran, Islamic Republic Of", false, false, true, true);
			countryDictionary["IS"] = new Country("IS", "ISL", "Iceland", false, false, true, true);
			countryDictionary["IT"] = new Country("IT", "ITA", "Italy", true, false, true, true);
			countryDictionary["JE"] = new Country("JE", "JEY", "Jersey", false, false, true, true);
			countryDictionary["JM"] = new Country("JM", "JAM", "Jamaica", false, false, false, true);
			countryDictionary["JO"] = new Country("JO", "JOR", "Jordan", false, false, true, true);
			countryDictionary["JP"] = new Country("JP", "JPN", "Japan", true, false, true, true);
			countryDictionary["KE"] = new Country("KE", "KEN", "Kenya", false, false, true, true);
			countryDictionary["KG"] = new Country("KG", "KGZ", "Kyrgyzstan", false, false, true, true);
			countryDictionary["KH"] = new Country("KH", "KHM", "Cambodia", false, false, true, true);
			countryDictionary["KI"] = new Country("KI", "KIR", "Kiribati", false, false, false, true);
			// The three-letter code "COM" is not built from the letters of the key "KM", so it
			// cannot be derived from the two-letter code. This is why GetCountryByIsoAlpha3Code
			// has to compare stored values instead of using the dictionary.
			countryDictionary["KM"] = new Country("KM", "COM", "Comoros", false, false, false, true);
			countryDictionary["KN"] = new Country("KN", "KNA", "Saint Kitts And Nevis", false, false, false, true);
			countryDictionary["KP"] = new Country("KP", "PRK", "Korea, Democratic People's Republic Of", false, false, false, true);
			countryDictionary["KR"] = new Country("KR", "KOR", "Korea, Republic of", true, false, true, true);
			countryDictionary["KW"] = new Country("KW", "KWT", "Kuwait", false, false, true, true);
			countryDictionary["KY"] = new Country("KY", "CYM", "Cayman Islands", false, false, true, true);
			countryDictionary["KZ"] = new Country("KZ", "KAZ", "Kazakhstan", false, false, true, true);
			countryDictionary["LA"] = new Country("LA", "LAO", "Lao People's Democratic Republic", false, false, true, true);
			countryDictionary["LB"] = new Country("LB", "LBN", "Lebanon", false, false, true, true);
			countryDictionary["LC"] = new Country("LC", "LCA", "Saint Lucia", false, false, false, true);
			countryDictionary["LI"] = new Country("LI", "LIE", "Liechtenstein", false, false, true, true);
			countryDictionary["LK"] = new Country("LK", "LKA", "Sri Lanka", false, false, true, true);
			countryDictionary["LR"] = new Country("LR", "LBR", "Liberia", false, false, true, true);
			countryDictionary["LS"] = new Country("LS", "LSO", "Lesotho", false, false, true, true);
			countryDictionary["LT"] = new Country("LT", "LTU", "Lithuania", false, false, true, true);
			countryDictionary["LU"] = new Country("LU", "LUX", "Luxembourg", false, false, true, true);
			countryDictionary["LV"] = new Country("LV", "LVA", "Latvia", false, false, true, true);
			countryDictionary["LY"] = new Country("LY", "LBY", "Libyan Arab Jamahiriya", false, false, false, true);
			countryDictionary["MA"] = new Country("MA", "MAR", "Morocco", false, false, true, true);
			countryDictionary["MC"] = new Country("MC", "MCO", "Monaco", false, false, true, true);
			countryDictionary["MD"] = new Country("MD", "MDA", "Moldova, Republic of", false, false, true, true);
			countryDictionary["ME"] = new Country("ME", "MNE", "Montenegro", false, false, true, true);
			countryDictionary["MF"] = new Country("MF", "MAF", "Saint Martin", false, false, true, true);
			countryDictionary["MG"] = new Country("MG", "MDG", "Madagascar", false, false, true, true);
			countryDictionary["MH"] = new Country("MH", "MHL", "Marshall Islands", true, false, true, true);
			countryDictionary["MK"] = new Country("MK", "MKD", "Macedonia, the Former Yugoslav Republic Of", false, false, true, true);
			countryDictionary["ML"] = new Country("ML", "MLI", "Mali", false, false, false, true);
			countryDictionary["MM"] = new Country("MM", "MMR", "Myanmar", false, false, true, true);
			countryDictionary["MN"] = new Country("MN", "MNG", "Mongolia", false, false, true, true);
			countryDictionary["MO"] = new Country("MO", "MAC", "Macao", false, false, false, true);
			countryDictionary["MP"] = new Country("MP", "MNP", "Northern Mariana Islands", false, false, true, true);
			countryDictionary["MQ"] = new Country("MQ", "MTQ", "Martinique", false, false, true, true);
			countryDictionary["MR"] = new Country("MR", "MRT", "Mauritania", false, false, false, true);
			countryDictionary["MS"] = new Country("MS", "MSR", "Montserrat", false, false, false, true);
			countryDictionary["MT"] = new Country("MT", "MLT", "Malta", false, false, true, true);
			countryDictionary["MU"] = new Country("MU", "MUS", "Mauritius", false, false, true, true);
			countryDictionary["MV"] = new Country("MV", "MDV", "Maldives", false, false, true, true);
			countryDictionary["MW"] = new Country("MW", "MWI", "Malawi", false, false, false, true);
			countryDictionary["MX"] = new Country("MX", "MEX", "Mexico", true, false, true, true);
			countryDictionary["MY"] = new Country("MY", "MYS", "Malaysia", true, false, true, true);
			countryDictionary["MZ"] = new Country("MZ", "MOZ", "Mozambique", false, false, true, true);
			countryDictionary["NA"] = new Country("NA", "NAM", "Namibia", false, false, false, true);
			countryDictionary["NC"] = new Country("NC", "NCL", "New Caledonia", false, false, true, true);
			countryDictionary["NE"] = new Country("NE", "NER", "Niger", false, false, true, true);
			countryDictionary["NF"] = new Country("NF", "NFK", "Norfolk Island", false, false, true, true);
			countryDictionary["NG"] = new Country("NG", "NGA", "Nigeria", true, false, true, true);
			countryDictionary["NI"] = new Country("NI", "NIC", "Nicaragua", false, false, true, true);
			countryDictionary["NL"] = new Country("NL", "NLD", "Netherlands", false, false, true, true);
			countryDictionary["NO"] = new Country("NO", "NOR", "Norway", false, false, true, true);
			countryDictionary["NP"] = new Country("NP", "NPL", "Nepal", false, false, true, true);
			countryDictionary["NR"] = new Country("NR", "NRU", "Nauru", false, false, false, true);
			countryDictionary["NU"] = new Country("NU", "NIU", "Niue", false, false, true, true);
			countryDictionary["NZ"] = new Country("NZ", "NZL", "New Zealand", true, false, true, true);
			countryDictionary["OM"] = new Country("OM", "OMN", "Oman", false, false, true, true);
			countryDictionary["PA"] = new Country("PA", "PAN", "Panama", true, false, false, true);
			countryDictionary["PE"] = new Country("PE", "PER", "Peru", true, false, false, true);
			countryDictionary["PF"] = new Country("PF", "PYF", "French Polynesia", false, false, true, true);
			countryDictionary["PG"] = new Country("PG", "PNG", "Papua New Guinea", false, false, true, true);
			countryDictionary["PH"] = new Country("PH", "PHL", "Philippines", true, false, true, true);
			countryDictionary["PK"] = new Country("PK", "PAK", "Pakistan", false, false, true, true);
			countryDictionary["PL"] = new Country("PL", "POL", "Poland", false, false, true, true);
			countryDictionary["PM"] = new Country("PM", "SPM", "Saint Pierre And Miquelon", false, false, true, true);
			countryDictionary["PN"] = new Country("PN", "PCN", "Pitcairn", false, false, true, true);
			countryDictionary["PR"] = new Country("PR", "PRI", "Puerto Rico", false, false, true, true);
			countryDictionary["PS"] = new Country("PS", "PSE", "Palestinian Territory, Occupied", false, false, true, true);
			countryDictionary["PT"] = new Country("PT", "PRT", "Portugal", true, false, true, true);
			countryDictionary["PW"] = new Country("PW", "PLW", "Palau", true, false, true, true);
			countryDictionary["PY"] = new Country("PY", "PRY", "Paraguay", false, false, true, true);
			countryDictionary["QA"] = new Country("QA", "QAT", "Qatar", false, false, true, true);
			countryDictionary["RE"] = new Country("RE", "REU", "Réunion", false, false, true, true);
			countryDictionary["RO"] = new Country("RO", "ROU", "Romania", true, false, true, true);
			countryDictionary["RS"] = new Country("RS", "SRB", "Serbia", false, false, true, true);
			countryDictionary["RU"] = new Country("RU", "RUS", "Russian Federation", true, false, true, true);
			countryDictionary["RW"] = new Country("RW", "RWA", "Rwanda", false, false, false, true);
			countryDictionary["SA"] = new Country("SA", "SAU", "Saudi Arabia", false, false, true, true);
			countryDictionary["SB"] = new Country("SB", "SLB", "Solomon Islands", false, false, false, true);
			countryDictionary["SC"] = new Country("SC", "SYC", "Seychelles", false, false, false, true);
			countryDictionary["SD"] = new Country("SD", "SDN", "Sudan", false, false, true, true);
			countryDictionary["SE"] = new Country("SE", "SWE", "Sweden", false, false, true, true);
			countryDictionary["SG"] = new Country("SG", "SGP", "Singapore", false, false, true, true);
			countryDictionary["SH"] = new Country("SH", "SHN", "Saint Helena", false, false, true, true);
			countryDictionary["SI"] = new Country("SI", "SVN", "Slovenia", false, false, true, true);
			countryDictionary["SJ"] = new Country("SJ", "SJM", "Svalbard And Jan Mayen", false, false, true, true);
			countryDictionary["SK"] = new Country("SK", "SVK", "Slovakia", false, false, true, true);
			countryDictionary["SL"] = new Country("SL", "SLE", "Sierra Leone", false, false, false, true);
			countryDictionary["SM"] = new Country("SM", "SMR", "San Marino", false, false, true, true);
			countryDictionary["SN"] = new Country("SN", "SEN", "Senegal", false, false, true, true);
			countryDictionary["SO"] = new Country("SO", "SOM", "Somalia", false, false, true, true);
			countryDictionary["SR"] = new Country("SR", "SUR", "Suriname", false, false, false, true);
			countryDictionary["ST"] = new Country("ST", "STP", "Sao Tome and Principe", false, false, false, true);
			countryDictionary["SV"] = new Country("SV", "SLV", "El Salvador", false, false, true, true);
			countryDictionary["SY"] = new Country("SY", "SYR", "Syrian Arab Republic", false, false, false, true);
			countryDictionary["SZ"] = new Country("SZ", "SWZ", "Swaziland", false, false, true, true);
			countryDictionary["TC"] = new Country("TC", "TCA", "Turks and Caicos Islands", false, false, true, true);
			countryDictionary["TD"] = new Country("TD", "TCD", "Chad", false, false, false, true);
			countryDictionary["TF"] = new Country("TF", "ATF", "French Southern Territories", false, false, true, true);
			countryDictionary["TG"] = new Country("TG", "TGO", "Togo", false, false, false, true);
			countryDictionary["TH"] = new Country("TH", "THA", "Thailand", true, false, true, true);
			countryDictionary["TJ"] = new Country("TJ", "TJK", "Tajikistan", false, false, true, true);
			countryDictionary["TK"] = new Country("TK", "TKL", "Tokelau", false, false, true, true);
			countryDictionary["TL"] = new Country("TL", "TLS", "Timor-Leste", false, false, true, true);
			countryDictionary["TM"] = new Country("TM", "TKM", "Turkmenistan", false, false, true, true);
			countryDictionary["TN"] = new Country("TN", "TUN", "Tunisia", false, false, true, true);
			countryDictionary["TO"] = new Country("TO", "TON", "Tonga", false, false, false, true);
			countryDictionary["TR"] = new Country("TR", "TUR", "Turkey", false, false, true, true);
			countryDictionary["TT"] = new Country("TT", "TTO", "Trinidad and Tobago", false, false, false, true);
			countryDictionary["TV"] = new Country("TV", "TUV", "Tuvalu", false, false, false, true);
			countryDictionary["TW"] = new Country("TW", "TWN", "Taiwan, Province Of China", false, false, true, true);
			countryDictionary["TZ"] = new Country("TZ", "TZA", "Tanzania, United Republic of", false, false, false, true);
			countryDictionary["UA"] = new Country("UA", "UKR", "Ukraine", false, false, true, true);
			countryDictionary["UG"] = new Country("UG", "UGA", "Uganda", false, false, false, true);
			countryDictionary["UM"] = new Country("UM", "UMI", "United States Minor Outlying Islands", false, false, true, true);
			// After the joining loop, each subdivision whose code starts with "US", such as
			// "US-CA", sits in this object's Subdivisions list. The first flag is true, so
			// IsSubdivisionRequired reads true for the United States.
			countryDictionary["US"] = new Country("US", "USA", "United States", true, false, true, true);
			countryDictionary["UY"] = new Country("UY", "URY", "Uruguay", false, false, true, true);
			countryDictionary["UZ"] = new Country("UZ", "UZB", "Uzbekistan", false, false, true, true);
			countryDictionary["VA"] = new Country("VA", "VAT", "Holy See (Vatican City State)", false, false, true, true);
			countryDictionary["VC"] = new Country("VC", "VCT", "Saint Vincent And The Grenedines", false, false, true, true);
			countryDictionary["VE"] = new Country("VE", "VEN", "Venezuela, Bolivarian Republic of", false, false, true, true);
			countryDictionary["VG"] = new Country("VG", "VGB", "Virgin Islands, British", false, false, true, true);
			countryDictionary["VI"] = new Country("VI", "VIR", "Virgin Islands, U.S.", false, false, true, true);
			countryDictionary["VN"] = new Country("VN", "VNM", "Viet Nam", false, false, true, true);
			countryDictionary["VU"] = new Country("VU", "VUT", "Vanuatu", false, false, false, true);
			countryDictionary["WF"] = new Country("WF", "WLF", "Wallis and Futuna", false, false, true, true);
			countryDictionary["WS"] = new Country("WS", "WSM", "Samoa", false, false, false, true);
			countryDictionary["YE"] = new Country("YE", "YEM", "Yemen", false, false, false, true);
			countryDictionary["YT"] = new Country("YT", "MYT", "Mayotte", false, false, true, true);
			// This is the only entry where the district-system flag is true.
			countryDictionary["ZA"] = new Country("ZA", "ZAF", "South Africa", true, true, true, true);
			countryDictionary["ZM"] = new Country("ZM", "ZMB", "Zambia", false, false, true, true);
			// This is the last insertion before the joining loops. An entry added after the first
			// loop would keep a null Subdivisions, and reading ActiveSubdivisions on it would
			// throw, so new countries belong above the loops.
			countryDictionary["ZW"] = new Country("ZW", "ZWE", "Zimbabwe", false, false, false, true);

			// join subdivisions to countries
			foreach (var country in countryDictionary.Values)
			{
				// Every country gets an empty list first, so Subdivisions and ActiveSubdivisions
				// never hit null, even for countries with no subdivisions.
				country.Subdivisions = new List<Subdivision>();
			}
			// Joining must come after all countries are added, otherwise subdivisions of
			// later-added countries would be dropped by the ContainsKey check.
			foreach (var sub in Subdivision.GetSubdivisions())
			{
				// The owning country is taken from the first two characters of the subdivision
				// code, for example "US-CA" gives "US". A code shorter than two characters makes
				// Substring throw, which fails the whole type initializer. The match is
				// case-sensitive against the uppercase keys.
				string countryCode = sub.IsoCode.Substring(0, 2);
				// Subdivisions whose prefix matches no listed country are skipped rather than
				// reported.
				if (countryDictionary.ContainsKey(countryCode))
				{
					// Add appends the Subdivision reference to the list created by the first loop,
					// so each country's subdivisions keep the order GetSubdivisions produced them
					// in. Add makes no duplicate check, so a subdivision returned twice would
					// appear twice in the list.
					countryDictionary[countryCode].Subdivisions.Add(sub);
				}
			}
		}

		/// <summary>
		/// Private so the static table is the only source of Country objects.
		/// </summary>
		private Country(string isoAlpha2Code, string isoAlpha3Code, string name, bool isSubdivisionRequired, bool hasDistrictSystem, 
			bool hasPostalCodeSystem, bool active)
		{
			// The arguments are stored unchanged, with no validation. Subdivisions is left null
			// here and is filled in afterwards by the static constructor. Every table entry passes
			// uppercase codes, and the ordinal comparisons in the lookups depend on that.
			this.IsoAlpha2Code = isoAlpha2Code;
			this.IsoAlpha3Code = isoAlpha3Code;
			this.Name = name;
			this.IsSubdivisionRequired = isSubdivisionRequired;
			this.HasDistrictSystem = hasDistrictSystem;
			this.HasPostalCodeSystem = hasPostalCodeSystem;
			this.Active = active;
		}

		/// <summary>
		/// Returns a new list of copies that a caller may rename without changing the table. Order
		/// follows the dictionary and is not guaranteed to be alphabetical.
		/// </summary>
		public static List<Country> GetCountries()
		{
			// Select calls Copy on every stored country, and ToList materialises the results at
			// once. The returned list is a snapshot with one element per table entry, and adding
			// to or removing from it never changes countryDictionary.
			return countryDictionary.Values.Select(c => c.Copy()).ToList();
		}

		/// <summary>
		/// Lazily evaluated: the Active flag is read on each enumeration. Yields copies a caller may
		/// rename without changing the table.
		/// </summary>
		public static IEnumerable<Country> GetActiveCountries()
		{
			// Unlike GetCountries there is no ToList, so each enumeration filters and copies
			// again. A change to a stored country's Active between two enumerations shows up in
			// the second one. Every table entry is built with active true, so unless Active is
			// changed through the setter this yields every country.
			return countryDictionary.Values.Where(c => c.Active).Select(c => c.Copy());
		}

		/// <summary>
		/// Looks up a country by two-letter code through the dictionary and returns the stored
		/// object, not a copy, so setting a property on the result changes it for every other
		/// caller. For example, "us", "Us" and "US" all return the United States entry, while "USA"
		/// or " US" return null because no key matches.
		/// </summary>
		public static Country
GetCountryByIsoAlpha2Code(string isoAlpha2Code)
		{
			// Null and empty both yield null rather than throwing, so callers only need a single
			// null check on the result.
			if (string.IsNullOrEmpty(isoAlpha2Code))
			{
				return null;
			}

			// The null initialiser only satisfies definite assignment, because TryGetValue assigns
			// the out parameter whether or not the key is found.
			Country country = null;
			// ToUpperInvariant ignores the current culture, so even under a culture with special
			// casing rules, such as Turkish, a lowercase code like "id" matches "ID". A miss
			// leaves country null through TryGetValue.
			countryDictionary.TryGetValue(isoAlpha2Code.ToUpperInvariant(), out country);
			// An unknown two-letter code gives null here, not a KeyNotFoundException, because
			// TryGetValue is used instead of the indexer.
			return country;
		}

		/// <summary>
		/// Finds a country by three-letter code and returns the stored object itself, as the
		/// two-letter lookup does. Surrounding whitespace is not trimmed, so "USA " returns null.
		/// The work grows with the size of the table, since each entry is compared in turn until
		/// the first match.
		/// </summary>
		public static Country GetCountryByIsoAlpha3Code(string isoAlpha3Code)
		{
			// Null or empty input yields null, matching the alpha-2 lookup.
			if (string.IsNullOrEmpty(isoAlpha3Code))
			{
				return null;
			}

			// Linear scan over all countries, since the dictionary is keyed only by alpha-2. The
			// argument is uppercased for each element compared, and the comparison is ordinal
			// against the stored uppercase code, so "usa" finds "USA". Returns null when nothing
			// matches.
			return countryDictionary.Values.Where(c => c.IsoAlpha3Code == isoAlpha3Code.ToUpperInvariant()).FirstOrDefault();
		}

		/// <summary>
		/// Finds a country by its full display name and returns the stored object itself. Only the
		/// table's exact text matches: "United Kingdom" and "Viet Nam" are found, while short forms
		/// or other spellings such as "UK" or "Vietnam" return null.
		/// </summary>
		public static Country GetCountryByName(string name)
		{
			// Null or empty input yields null instead of throwing.
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}

			// Case-insensitive only through culture-sensitive ToUpper on both sides. The name must
			// otherwise match exactly, including punctuation and spacing, for example "Falkland
			// Islands  (Malvinas)" carries two spaces. Returns the first match in dictionary
			// order, or null.
			return countryDictionary.Values.Where(c => c.Name.ToUpper() == name.ToUpper()).FirstOrDefault();
		}


		/// <summary>
		/// This is the display string from the table and the only value GetCountryByName compares.
		/// Renaming a stored object through this setter changes what that lookup matches for every
		/// caller.
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// The dictionary key was taken from this value at construction. Changing it later does not
		/// move the dictionary entry, so GetCountryByIsoAlpha2Code still finds the object under its
		/// old key.
		/// </summary>
		public string IsoAlpha2Code { get; set; }
		/// <summary>
		/// GetCountryByIsoAlpha3Code compares against this value as stored and uppercases only its
		/// argument. A lowercase value set through this setter would therefore never match.
		/// </summary>
		public string IsoAlpha3Code { get; set; }
		/// <summary>
		/// GetActiveCountries reads this flag on each enumeration, and ActiveSubdivisions does not
		/// consult it.
		/// </summary>
		public bool Active { get; set; }
		/// <summary>
		/// This is a stored flag only. Nothing in this class reads it beyond the constructor, so
		/// the flag does not affect any lookup here.
		/// </summary>
		public bool HasPostalCodeSystem { get; set; }
		/// <summary>
		/// This is a stored flag only. Nothing here checks it against Subdivisions, so an entry can
		/// have it true while its joined list is empty.
		/// </summary>
		public bool IsSubdivisionRequired { get; set; }
		public bool HasDistrictSystem { get; set; }
		/// <summary>
		/// Filled by the static constructor with the subdivisions whose code starts with this
		/// country's alpha-2 code. The list is shared, so additions or removals by any caller
		/// affect all callers.
		/// </summary>
		public List<Subdivision> Subdivisions { get; set; }
		/// <summary>
		/// Filters the country's current list by each Subdivision's Active flag. The Where wraps
		/// the list object held when the getter runs, so subdivisions added to that list before
		/// enumeration are included. If Subdivisions is later replaced with another list, an
		/// earlier result still reads the old one.
		/// </summary>
		public IEnumerable<Subdivision> ActiveSubdivisions
		{
			get
			{
				// Evaluated on each enumeration against the current list; throws if Subdivisions
				// has been set to null through the public setter.
				return Subdivisions.Where(s => s.Active);
			}
		}
	}
}
