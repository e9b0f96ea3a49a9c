/*
 * Per-item helpers for the checkout display. The country and subdivision helpers replace names
 * with localized text from DotNetNuke list entries, then add the items to the shipping or billing
 * drop-down lists. The remaining one-line predicates and selectors filter sales orders, rights,
 * vouchers and payments, or project them into values for display.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Linq;
using System.Linq;
using System.Net.Mail;
using System.Transactions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Application;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Exceptions;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Dnn;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;
using Fenrotor.Shipping;
using Fenrotor.Web.UI.WebControls;
using Fenrotor.Xml.Linq;
using Permissions = DotNetNuke.Security.Permissions;
using Fenrotor.Channel;
using Fenrotor.Fulfillment;
using Fenrotor.IO;
using DotNetNuke.Entities.Users;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard21
{
	public partial class Display : StorefrontPortalModuleBase
	{
		private void FindCountryShippingDropDownList_ItemDataBound(Country c)
		{
			// The country list entry is keyed by the ISO alpha-2 code. When no entry exists, the
			// country keeps its existing name. When one does, the Country object itself is
			// changed, so later reads of Name see the localized text.
			ListEntryInfo regionListEntryInfo = listController.GetListEntryInfo(Global.ListNames.Country, c.IsoAlpha2Code);

			if (regionListEntryInfo != null)
			{
				c.Name = regionListEntryInfo.Text;
			}
		}

		private static string FindCountryShippingDropDownList_ItemText(Country c)
		{
			return c.Name;
		}

		private bool FindCountryShippingDropDownList_AllowFn(Country c) => Configuration.GeneralCountryAllowed.Contains(c.IsoAlpha2Code);

		private void FindCountryShippingDropDownList_ItemCreated(Country c)
		{
			// The item text is the name, which may already be localized, and the value is the
			// alpha-2 code.
			ShippingCountryDropDownList.Items.Add(new ListItem(c.Name, c.IsoAlpha2Code));
		}

		private void FindCountryBillingDropDownList_ItemCreated(Country c)
		{
			BillingCountryDropDownList.Items.Add(new ListItem(c.Name, c.IsoAlpha2Code));
		}

		/// <summary>
		/// Countries are matched on alpha-2 code, not by reference. A different Country instance
		/// for the same country still counts as the default.
		/// </summary>
		private static bool FindCountryDropDownList_DefaultFn(Country c, Country defaultCountry) => c.IsoAlpha2Code == defaultCountry.IsoAlpha2Code;

		private void FindSubdivisionShippingDropDownList_ItemDataBound(Subdivision s)
		{
			// Region entries are fetched separately for each subdivision, scoped to the parent
			// country's alpha-2 code.
			IEnumerable<ListEntryInfo> regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, s.Country.IsoAlpha2Code);

			// Substring(3) drops the first three characters of the ISO code, so "US-CA" is matched
			// as "CA". A code shorter than three characters makes Substring throw.
			ListEntryInfo regionListEntryInfo = regionList.Where(c => c.Value == s.IsoCode.Substring(3)).FirstOrDefault();

			if (regionListEntryInfo != null)
			{
				s.Name = regionListEntryInfo.Text;
			}
		}

		private static string FindSubdivisionShippingDropDownList_ItemText(Subdivision c)
		{
			return c.Name;
		}

		private void FindSubdivisionShippingDropDownList_ItemCreated(Subdivision c)
		{
			// The value keeps the full ISO code, such as "US-CA", even though the lookup above
			// matched on the shortened form.
			ShippingSubdivisionDropDownList.Items.Add(new ListItem(c.Name, c.IsoCode));
		}

		private void FindSubdivisionBillingDropDownList_ItemDataBound(Subdivision s)
		{
			IEnumerable<ListEntryInfo> regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, s.Country.IsoAlpha2Code);

			ListEntryInfo regionListEntryInfo = regionList.Where(c => c.Value == s.IsoCode.Substring(3)).FirstOrDefault();

			if (regionListEntryInfo != null)
			{
				s.Name = regionListEntryInfo.Text;
			}
		}

		private static string FindSubdivisionBillingDropDownList_ItemText(Subdivision c)
		{
			return c.Name;
		}

		private void FindSubdivisionBillingDropDownList_ItemCreated(Subdivision c)
		{
			BillingSubdivisionDropDownList.Items.Add(new ListItem(c.Name, c.IsoCode));
		}

		private static bool ListItem_EnabledFn(ListItem c) => c.Enabled;

		private static bool SalesOrder_RequireShippingFn(SalesOrder c) => c.RequireShipping;

		private static bool SalesOrder_IDFn(SalesOrder so, int salesOrderID) => so.SalesOrderID == salesOrderID;

		/// <summary>
		/// A right with no sales order detail never matches any order.
		/// </summary>
		private static bool Right_SalesOrderFn(Right r, SalesOrder so) => r.SalesOrderDetail != null && r.SalesOrderDetail.SalesOrderID == so.SalesOrderID;

		private static bool Voucher_SalesOrderFn(Voucher v, SalesOrder so) => v.SalesOrderDetail.SalesOrderID == so.SalesOrderID;

		/// <summary>
		/// The seller name is empty when the order has no seller ID. Product and shipping method
		/// names go through ContentLocale, but UniversalServiceName is used as stored. The nested
		/// queries are deferred and only run when enumerated.
		/// </summary>
		private object SalesOrder_SelectItemsText(SalesOrder so) => new { SellerName = so.SellerID.HasValue ? ContentLocale.GetValue(so.Seller.Name) : "", so.SalesOrderID, ProductNames = from d in so.SalesOrderDetails select new { ProductName = ContentLocale.GetValue(d.ProductName) }, ShippingMethods = from m in so.AvailableShippingMethods select new { ShippingMethodName = ContentLocale.GetValue(m.Name), ShippingRateName = m.UniversalServiceName } };

		/// <summary>
		/// Together with the next two predicates, this one sorts payments into three groups:
		/// voucher, check and all other methods.
		/// </summary>
		private static bool SalesOrderPayment_WhereFn(SalesPayment c) => c.PaymentMethod == Global.PaymentMethods.Voucher;

		private static bool SalesOrderPayment_CheckWhereFn(SalesPayment c) => c.PaymentMethod == Global.PaymentMethods.Check;

		private static bool SalesOrderPayment_DoNotWhereFn(SalesPayment c) => c.PaymentMethod != Global.PaymentMethods.Check && c.PaymentMethod != Global.PaymentMethods.Voucher;

		/// <summary>
		/// Uses plain ordinal string equality, so the caller must pass the code in the same form as
		/// the stored VoucherCode.
		/// </summary>
		private static bool SalesOrderPayment_VoucherCodeFn(SalesPayment p, string encryptedVoucherCode) => p.VoucherCode == encryptedVoucherCode;

		private static decimal SalesOrderPayment_SelectAmount(SalesPayment c) => c.Amount;

		private static string SalesOrderValidation_SelectMessagesFn(ValidationResult c) => c.GetMessage();
	}
}
