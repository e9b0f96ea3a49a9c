/*
 * Provides small predicate and action classes for the checkout display, each holding in fields the
 * values it works on, so its fields must be set before its method is used. The region resolvers
 * take a list of DotNetNuke list entries and, for a given subdivision, copy the Text of the first
 * entry whose Value equals the subdivision's ISO code minus its first three characters into the
 * subdivision's Name. The other filters select rights by sales order, payments by voucher code,
 * and countries by two-letter code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Lists;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Security.Cryptography;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard14
{
	public partial class Display : StorefrontPortalModuleBase
	{
		private sealed partial class RegionLookup
		{
			/// <summary>
			/// Holds the subdivision to test against; s must be set before IsMatch runs, or reading
			/// IsoCode throws a NullReferenceException.
			/// </summary>
			internal sealed class RegionMatcher
			{
				public Display.RegionLookup owner;
				public Fenrotor.Globalization.Subdivision s;

				public bool IsMatch(ListEntryInfo c)
				{
					// For an IsoCode of "US-CA", Substring(3) gives "CA", so an entry whose Value
					// is "CA" matches. The comparison is ordinal and case-sensitive, and a code
					// shorter than three characters makes Substring throw
					// ArgumentOutOfRangeException.
					return c.Value == this.s.IsoCode.Substring(3);
				}
			}
		}

		private sealed class RegionNameResolverA
		{
			public IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo> regionList;

			public Display display;

			/// <summary>
			/// Changes the subdivision passed in rather than returning a value; when no entry
			/// matches, Name keeps its current value, so unmatched regions fall back to their
			/// existing name.
			/// </summary>
			public void ApplyLocalizedName(Fenrotor.Globalization.Subdivision s)
			{
				DotNetNuke.Common.Lists.ListEntryInfo c;
				Display.RegionNameResolverA.RegionMatcher e = new Display.RegionNameResolverA.RegionMatcher();
				e.owner = this;
				e.s = s;
				// FirstOrDefault stops at the first match, so if regionList holds duplicate Values
				// the earliest entry wins; regionList is enumerated from the start on every call.
				c = this.regionList.Where(new Func<DotNetNuke.Common.Lists.ListEntryInfo, bool>(e.IsMatch)).FirstOrDefault<DotNetNuke.Common.Lists.ListEntryInfo>();
				if (c != null)
				{
					e.s.Name = c.Text;
				}
			}

			internal sealed class RegionMatcher
			{
				public Display.RegionNameResolverA owner;

				public Fenrotor.Globalization.Subdivision s;

				public bool IsMatch(DotNetNuke.Common.Lists.ListEntryInfo c)
				{
					return c.Value == this.s.IsoCode.Substring(3);
				}
			}
		}

		/// <summary>
		/// Behaves the same as RegionNameResolverA but has its own matcher type, so a change to the
		/// matching rule has to be repeated in every resolver's IsMatch.
		/// </summary>
		private sealed class RegionNameResolverB
		{
			public IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo> regionList;

			public Display display;

			public void ApplyLocalizedName(Fenrotor.Globalization.Subdivision s)
			{
				DotNetNuke.Common.Lists.ListEntryInfo c;
				Display.RegionNameResolverB.RegionMatcher e = new Display.RegionNameResolverB.RegionMatcher();
				e.owner = this;
				e.s = s;
				c = this.regionList.Where(new Func<DotNetNuke.Common.Lists.ListEntryInfo, bool>(e.IsMatch)).FirstOrDefault<DotNetNuke.Common.Lists.ListEntryInfo>();
				if (c != null)
				{
					e.s.Name = c.Text;
				}
			}

			internal sealed class RegionMatcher
			{
				public Display.RegionNameResolverB owner;

				public Fenrotor.Globalization.Subdivision s;

				public bool IsMatch(DotNetNuke.Common.Lists.ListEntryInfo c)
				{
					return c.Value == this.s.IsoCode.Substring(3);
				}
			}
		}

		private sealed class RegionNameResolverC
		{
			public IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo> regionList;

			public void ApplyLocalizedName(Fenrotor.Globalization.Subdivision s)
			{
				DotNetNuke.Common.Lists.ListEntryInfo c;
				Display.RegionNameResolverC.FirstRegionMatcher e = new Display.RegionNameResolverC.FirstRegionMatcher();
				e.owner = this;
				e.s = s;
				c = this.regionList.Where(new Func<DotNetNuke.Common.Lists.ListEntryInfo, bool>(e.IsMatch)).FirstOrDefault<DotNetNuke.Common.Lists.ListEntryInfo>();
				if (c != null)
				{
					e.s.Name = c.Text;
				}
			}

			/// <summary>
			/// Gives the same result as ApplyLocalizedName; it differs only in using
			/// SecondRegionMatcher, whose test is identical.
			/// </summary>
			public void ApplyLocalizedNameAlternate(Fenrotor.Globalization.Subdivision s)
			{
				DotNetNuke.Common.Lists.ListEntryInfo c;
				Display.RegionNameResolverC.SecondRegionMatcher e = new Display.RegionNameResolverC.SecondRegionMatcher();
				e.owner = this;
				e.s = s;
				c = this.regionList.Where(new Func<DotNetNuke.Common.Lists.ListEntryInfo, bool>(e.IsMatch)).FirstOrDefault<DotNetNuke.Common.Lists.ListEntryInfo>();
				if (c != null)
				{
					e.s.Name = c.Text;
				}
			}

			internal sealed class FirstRegionMatcher
			{
				public Display.RegionNameResolverC owner;

				public Fenrotor.Globalization.Subdivision s;

				public bool IsMatch(DotNetNuke.Common.Lists.ListEntryInfo c)
				{
					return c.Value == this.s.IsoCode.Substring(3);
				}
			}

			internal sealed class SecondRegionMatcher
			{
				public Display.RegionNameResolverC owner;

				public Fenrotor.Globalization.Subdivision s;

				public bool IsMatch(DotNetNuke.Common.Lists.ListEntryInfo c)
				{
					return c.Value == this.s.IsoCode.Substring(3);
				}
			}
		}

		private sealed class SalesOrderRightFilter
		{
			public SalesOrder so;

			/// <summary>
			/// A right with no SalesOrderDetail returns false instead of throwing, so rights not
			/// tied to any order are excluded; so itself must not be null.
			/// </summary>
			public bool BelongsToSalesOrder(Right r)
			{
				SalesOrderDetail salesOrderDetail = r.SalesOrderDetail;
				return salesOrderDetail != null && salesOrderDetail.SalesOrderID == this.so.SalesOrderID;
			}
		}

		/// <summary>
		/// Same lookup and renaming as the other resolvers, with a single method and no reference
		/// back to the display.
		/// </summary>
		private sealed class RegionNameResolverD
		{
			public IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo> regionList;

			public void ApplyLocalizedName(Fenrotor.Globalization.Subdivision s)
			{
				DotNetNuke.Common.Lists.ListEntryInfo c;
				Display.RegionNameResolverD.RegionMatcher e = new Display.RegionNameResolverD.RegionMatcher();
				e.owner = this;
				e.s = s;
				c = this.regionList.Where(new Func<DotNetNuke.Common.Lists.ListEntryInfo, bool>(e.IsMatch)).FirstOrDefault<DotNetNuke.Common.Lists.ListEntryInfo>();
				if (c != null)
				{
					e.s.Name = c.Text;
				}
			}

			internal sealed class RegionMatcher
			{
				public Display.RegionNameResolverD owner;

				public Fenrotor.Globalization.Subdivision s;

				public bool IsMatch(DotNetNuke.Common.Lists.ListEntryInfo c)
				{
					return c.Value == this.s.IsoCode.Substring(3);
				}
			}
		}

		private sealed class RegionNameResolverE
		{
			public IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo> regionList;

			public void ApplyLocalizedName(Fenrotor.Globalization.Subdivision s)
			{
				DotNetNuke.Common.Lists.ListEntryInfo c;
				Display.RegionNameResolverE.RegionMatcher e = new Display.RegionNameResolverE.RegionMatcher();
				e.owner = this;
				e.s = s;
				c = this.regionList.Where(new Func<DotNetNuke.Common.Lists.ListEntryInfo, bool>(e.IsMatch)).FirstOrDefault<DotNetNuke.Common.Lists.ListEntryInfo>();
				if (c != null)
				{
					e.s.Name = c.Text;
				}
			}

			internal sealed class RegionMatcher
			{
				public Display.RegionNameResolverE owner;

				public Fenrotor.Globalization.Subdivision s;

				public bool IsMatch(DotNetNuke.Common.Lists.ListEntryInfo c)
				{
					return c.Value == this.s.IsoCode.Substring(3);
				}
			}
		}

		/// <summary>
		/// Compares its stored code as-is, with no encryption step of its own, so
		/// encryptedVoucherCode must already be in the same form as SalesPayment.VoucherCode.
		/// VoucherButtonFilter compares that same field against StringCrypt output.
		/// </summary>
		private sealed class VoucherCodeFilter
		{
			public string encryptedVoucherCode;

			public bool HasVoucherCode(SalesPayment p)
			{
				// String == is ordinal, and two nulls compare equal, so a null filter value
				// selects payments that have no voucher code.
				return p.VoucherCode == this.encryptedVoucherCode;
			}
		}

		/// <summary>
		/// Like RegionNameResolverC, it offers two methods whose matching is identical;
		/// DefaultCountryFilter points back to this type through its owner field.
		/// </summary>
		private sealed class RegionNameResolverF
		{
			public IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo> regionList;

			public Display display;

			public void ApplyLocalizedName(Fenrotor.Globalization.Subdivision s)
			{
				DotNetNuke.Common.Lists.ListEntryInfo c;
				Display.RegionNameResolverF.FirstRegionMatcher e = new Display.RegionNameResolverF.FirstRegionMatcher();
				e.owner = this;
				e.s = s;
				c = this.regionList.Where(new Func<DotNetNuke.Common.Lists.ListEntryInfo, bool>(e.IsMatch)).FirstOrDefault<DotNetNuke.Common.Lists.ListEntryInfo>();
				if (c != null)
				{
					e.s.Name = c.Text;
				}
			}

			public void ApplyLocalizedNameAlternate(Fenrotor.Globalization.Subdivision s)
			{
				DotNetNuke.Common.Lists.ListEntryInfo c;
				Display.RegionNameResolverF.SecondRegionMatcher e = new Display.RegionNameResolverF.SecondRegionMatcher();
				e.owner = this;
				e.s = s;
				c = this.regionList.Where(new Func<DotNetNuke.Common.Lists.ListEntryInfo, bool>(e.IsMatch)).FirstOrDefault<DotNetNuke.Common.Lists.ListEntryInfo>();
				if (c != null)
				{
					e.s.Name = c.Text;
				}
			}

			internal sealed class FirstRegionMatcher
			{
				public Display.RegionNameResolverF owner;

				public Fenrotor.Globalization.Subdivision s;

				public bool IsMatch(DotNetNuke.Common.Lists.ListEntryInfo c)
				{
					return c.Value == this.s.IsoCode.Substring(3);
				}
			}

			internal sealed class SecondRegionMatcher
			{
				public Display.RegionNameResolverF owner;

				public Fenrotor.Globalization.Subdivision s;

				public bool IsMatch(DotNetNuke.Common.Lists.ListEntryInfo c)
				{
					return c.Value == this.s.IsoCode.Substring(3);
				}
			}
		}

		private sealed class DefaultCountryFilter
		{
			public Display.RegionNameResolverF owner;

			public Fenrotor.Globalization.Country defaultCountry;

			public bool IsDefaultCountry(Fenrotor.Globalization.Country c)
			{
				// The comparison is case-sensitive, so "us" and "US" do not match; defaultCountry
				// must be set first, or reading its code throws.
				return c.IsoAlpha2Code == this.defaultCountry.IsoAlpha2Code;
			}
		}

		private sealed class VoucherButtonFilter
		{
			public ImageButton btn;

			public Display display;

			public bool MatchesButtonVoucher(SalesPayment p)
			{
				// Encrypts the button's CommandArgument with the configured key once for every
				// payment tested, then compares the result to the stored code. A match depends on
				// Encrypt returning the same text for the same input and key.
				return p.VoucherCode == StringCrypt.Encrypt(this.btn.CommandArgument, this.display.Configuration.DecryptedSecurityEncryptionKey);
			}
		}
	}
}
