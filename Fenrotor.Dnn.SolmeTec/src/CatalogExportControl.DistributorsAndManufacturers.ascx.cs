/*
 * Builds two export tables for the current portal, one of distributors and one of manufacturers,
 * each as a DataTable with seventeen columns. Both methods follow the same path: load the records
 * through their controller, sort them by ID, declare the columns, then copy each record's fields
 * into one new row. Column names and the fixed first-column value come from the string table.
 * Localizable fields pass through ContentLocale.GetValue, and create and update times are shifted
 * from UTC into the portal's time zone. Each call builds a fresh table, and the two methods share
 * no state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec
{
    public partial class CatalogExportControl : StorefrontPortalModuleBase
    {
        #region "Private Methods"

        /// <summary>
        /// Gets a data table that contains the distributors of the current portal.
        /// </summary>
        /// <returns>A data table object that contains distributors.</returns>
        private DataTable GetDataTableDistributors()
        {
            // OrderBy sorts by ascending DistributorID and is evaluated only when the loop below
            // enumerates it, so the export order does not depend on the order the controller
            // returns. If the portal has no distributors, the method still returns a table with
            // all columns declared and zero rows.
            IEnumerable<Distributor> Distributors = new DistributorController().GetDistributors(PortalId).OrderBy(p => p.DistributorID);
            DataTable DataTable = new DataTable();

            // Columns are added by name only, so each one takes the default string type. Every
            // name used with the row indexer below must match one of these seventeen names,
            // otherwise the indexer throws when the row is filled.
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(392614));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(392624));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(392654));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(392686));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(392710));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(392736));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(392764));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(392798));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(392812));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(392834));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(392868));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(392896));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(392908));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(392930));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(392944));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(392966));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(392990));

            // Each distributor yields exactly one row, in sorted ID order, and fills all seventeen
            // columns.
            foreach (Distributor Distributor in Distributors)
            {
                DataRow DataRow = DataTable.NewRow();

                // The first column gets the same string-table value on every row, whatever the
                // distributor's data.
                DataRow[global::HiddenStrings.StringTable.GetString(393008)] = global::HiddenStrings.StringTable.GetString(393018);
                DataRow[global::HiddenStrings.StringTable.GetString(393024)] = Distributor.DistributorID;
                DataRow[global::HiddenStrings.StringTable.GetString(393054)] = Distributor.DistributorKey;
                // ConvertTimeFromUtc treats CreateDate as UTC and converts it into the portal's
                // configured time zone before formatting it with a string-table format. It throws
                // if the value's Kind is Local, so stored dates must be UTC or unspecified.
                DataRow[global::HiddenStrings.StringTable.GetString(393086)] = TimeZoneInfo.ConvertTimeFromUtc(Distributor.CreateDate, base.PortalSettings.TimeZone).ToString(global::HiddenStrings.StringTable.GetString(393110));
                // Localizable text such as Description goes through ContentLocale.GetValue. Plain
                // fields such as DisplayTemplate, Email, Extension and Phone are stored exactly as
                // they come from the entity.
                DataRow[global::HiddenStrings.StringTable.GetString(393152)] = ContentLocale.GetValue(Distributor.Description);
                DataRow[global::HiddenStrings.StringTable.GetString(393178)] = Distributor.DisplayOrder;
                DataRow[global::HiddenStrings.StringTable.GetString(393206)] = Distributor.DisplayTemplate;
                DataRow[global::HiddenStrings.StringTable.GetString(393240)] = Distributor.Email;
                DataRow[global::HiddenStrings.StringTable.GetString(393254)] = Distributor.Extension;
                DataRow[global::HiddenStrings.StringTable.GetString(393276)] = ContentLocale.GetValue(Distributor.MetaDescription);
                DataRow[global::HiddenStrings.StringTable.GetString(393310)] = ContentLocale.GetValue(Distributor.MetaKeywords);
                DataRow[global::HiddenStrings.StringTable.GetString(393338)] = ContentLocale.GetValue(Distributor.Name);
                DataRow[global::HiddenStrings.StringTable.GetString(393350)] = ContentLocale.GetValue(Distributor.PageTitle);
                DataRow[global::HiddenStrings.StringTable.GetString(393372)] = Distributor.Phone;
                // Published and numeric values such as DisplayOrder land in string-typed columns,
                // so the table holds their text form.
                DataRow[global::HiddenStrings.StringTable.GetString(393386)] = Distributor.Published;
                // UpdateDate is converted and formatted the same way as CreateDate, but with its
                // own string-table format id.
                DataRow[global::HiddenStrings.StringTable.GetString(393408)] = TimeZoneInfo.ConvertTimeFromUtc(Distributor.UpdateDate, base.PortalSettings.TimeZone).ToString(global::HiddenStrings.StringTable.GetString(393432));
                DataRow[global::HiddenStrings.StringTable.GetString(393474)] = ContentLocale.GetValue(Distributor.UrlName);
                // NewRow only creates a row that matches the table's schema. It does not become
                // part of the table until Rows.Add is called here.
                DataTable.Rows.Add(DataRow);
            }

            return DataTable;
        }

        /// <summary>
        /// Gets a data table that contains the manufacturers of the current portal.
        /// </summary>
        /// <returns>A data table object that contains manufacturers.</returns>
        private DataTable GetDataTableManufacturers()
        {
            // Works like GetDataTableDistributors, but with ManufacturerController and sorting by
            // ascending ManufacturerID. An empty result returns a table with its columns declared
            // and no rows.
            IEnumerable<Manufacturer> Manufacturers = new ManufacturerController().GetManufacturers(PortalId).OrderBy(p => p.ManufacturerID);
            DataTable DataTable = new DataTable();

            // Declares seventeen string-typed columns, the same count and property order as the
            // distributor table. The row keys below must name one of these columns, otherwise the
            // indexer throws.
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(393492));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(393502));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(393534));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(393568));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(393592));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(393618));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(393646));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(393680));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(393694));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(393716));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(393750));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(393778));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(393790));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(393812));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(393826));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(393848));
            DataTable.Columns.Add(global::HiddenStrings.StringTable.GetString(393872));

            foreach (Manufacturer Manufacturer in Manufacturers)
            {
                DataRow DataRow = DataTable.NewRow();

                // The first column gets the same string-table value on every manufacturer row.
                DataRow[global::HiddenStrings.StringTable.GetString(393890)] = global::HiddenStrings.StringTable.GetString(393900);
                DataRow[global::HiddenStrings.StringTable.GetString(393906)] = Manufacturer.ManufacturerID;
                DataRow[global::HiddenStrings.StringTable.GetString(393938)] = Manufacturer.ManufacturerKey;
                // Converts CreateDate from UTC into the portal's time zone, with the same rule on
                // DateTime Kind as the distributor export.
                DataRow[global::HiddenStrings.StringTable.GetString(393972)] = TimeZoneInfo.ConvertTimeFromUtc(Manufacturer.CreateDate, base.PortalSettings.TimeZone).ToString(global::HiddenStrings.StringTable.GetString(393996));
                // Description, MetaDescription, MetaKeywords, Name, PageTitle and UrlName go
                // through ContentLocale.GetValue. The other fields are copied directly.
                DataRow[global::HiddenStrings.StringTable.GetString(394038)] = ContentLocale.GetValue(Manufacturer.Description);
                DataRow[global::HiddenStrings.StringTable.GetString(394064)] = Manufacturer.DisplayOrder;
                DataRow[global::HiddenStrings.StringTable.GetString(394092)] = Manufacturer.DisplayTemplate;
                DataRow[global::HiddenStrings.StringTable.GetString(394126)] = Manufacturer.Email;
                DataRow[global::HiddenStrings.StringTable.GetString(394140)] = Manufacturer.Extension;
                DataRow[global::HiddenStrings.StringTable.GetString(394162)] = ContentLocale.GetValue(Manufacturer.MetaDescription);
                DataRow[global::HiddenStrings.StringTable.GetString(394196)] = ContentLocale.GetValue(Manufacturer.MetaKeywords);
                DataRow[global::HiddenStrings.StringTable.GetString(394224)] = ContentLocale.GetValue(Manufacturer.Name);
                DataRow[global::HiddenStrings.StringTable.GetString(394236)] = ContentLocale.GetValue(Manufacturer.PageTitle);
                DataRow[global::HiddenStrings.StringTable.GetString(394258)] = Manufacturer.Phone;
                DataRow[global::HiddenStrings.StringTable.GetString(394272)] = Manufacturer.Published;
                // Converts UpdateDate from UTC into the portal time zone and formats it with its
                // own string-table format id.
                DataRow[global::HiddenStrings.StringTable.GetString(394294)] = TimeZoneInfo.ConvertTimeFromUtc(Manufacturer.UpdateDate, base.PortalSettings.TimeZone).ToString(global::HiddenStrings.StringTable.GetString(394318));
                DataRow[global::HiddenStrings.StringTable.GetString(394360)] = ContentLocale.GetValue(Manufacturer.UrlName);
                // Adding the row makes it part of the returned table. Rows appear in ascending
                // ManufacturerID order.
                DataTable.Rows.Add(DataRow);
            }

            return DataTable;
        }

        #endregion
    }
}
