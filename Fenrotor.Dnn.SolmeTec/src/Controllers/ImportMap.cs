using System.Collections.Generic;

namespace Fenrotor.Dnn.SolmeTec.Controllers
{
    /// <summary>
    /// How an import sheet maps to a record's fields: the sheet's column name for each field
    /// (the field's own name when not mapped) and the default value used when a sheet has no such
    /// column (null when none is set).
    /// </summary>
    public class ImportMap
    {
        private readonly Dictionary<string, string> columnNames = new Dictionary<string, string>();
        private readonly Dictionary<string, string> defaults = new Dictionary<string, string>();

        public void SetColumnName(string field, string columnName)
        {
            this.columnNames[field] = columnName;
        }

        public void SetDefault(string field, string value)
        {
            this.defaults[field] = value;
        }

        public string ColumnName(string field)
        {
            string columnName;
            return this.columnNames.TryGetValue(field, out columnName) ? columnName : field;
        }

        public string Default(string field)
        {
            string value;
            return this.defaults.TryGetValue(field, out value) ? value : null;
        }
    }
}
