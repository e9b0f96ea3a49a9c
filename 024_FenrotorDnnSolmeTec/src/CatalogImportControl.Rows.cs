using System;
using System.Data;
using System.Linq;

namespace Fenrotor.Dnn.SolmeTec
{
    public partial class CatalogImportControl
    {
        /// <summary>
        /// True when a row of the imported sheet holds at least one non-blank cell; blank rows
        /// (such as trailing ones) are skipped.
        /// </summary>
        private static bool RowHasValues(DataRow row)
        {
            return row.ItemArray.Any(value => value != null && value != DBNull.Value && !string.IsNullOrWhiteSpace(value.ToString()));
        }

        private static bool IsRowNotEmpty(DataRow row)
        {
            return RowHasValues(row);
        }

        private static bool NAADGLDLIONDFGOMHGKPILGCCAKKJOONFHBH(DataRow row)
        {
            return RowHasValues(row);
        }
    }
}
