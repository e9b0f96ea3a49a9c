/*
 * Reads every result set of a data reader into one DataSet, keeping SQL Server xml columns as
 * SqlXml values, and offers two string helpers for text headed into SQL statements. The conversion
 * moves the reader forward itself and leaves it past its last result set. The helpers share no
 * state, and both return null unchanged.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text.RegularExpressions;

namespace Fenrotor.Data
{
    /// <summary>
    /// Data Layer utility class.
    /// </summary>
    public class DataUtil
    {
        /// <summary>
        /// Convert the data in an IDataReader into an ADO.NET DataSet.
        /// </summary>
        /// <param name="dataReader">IDataReader to convert into a DataSet.</param>
        /// <returns>DataSet containing the data from the IDataReader.</returns>
        public static DataSet ConvertDataReaderToDataSet(IDataReader dataReader)
        {
            DataSet ds = new DataSet();

            // A do-while reads the first result set before calling NextResult. Each pass adds one
            // table, so a reader with three result sets gives three tables, and a result set with
            // no rows still gives an empty table with its columns.
            do
            {
                DataTable schemaTable = new DataTable();
                for (int i = 0; i <= dataReader.FieldCount - 1; i++)
                {
                    // For xml columns the reader's plain field type is replaced by SqlXml, so the
                    // cell can hold the SqlXml object read below.
                    if (dataReader.GetDataTypeName(i) == "xml")
                    {
                        schemaTable.Columns.Add(dataReader.GetName(i), typeof(SqlXml));
                    }
                    else
                    {
                        schemaTable.Columns.Add(dataReader.GetName(i), dataReader.GetFieldType(i));
                    }
                }

                // Between BeginLoadData and EndLoadData, the table holds off notifications, index
                // upkeep and constraint checks while the rows load.
                schemaTable.BeginLoadData();
                while (dataReader.Read())
                {
                    DataRow dataRow = schemaTable.NewRow();
                    // The row is added to the table first and then filled; values set afterwards
                    // land in that same row.
                    schemaTable.Rows.Add(dataRow);
                    for (int i = 0; i < dataReader.FieldCount; i++)
                    {
                        if (dataReader.GetDataTypeName(i) == "xml")
                        {
                            // Casting to SqlDataReader means any reader that returns an xml column
                            // must be a SqlDataReader; otherwise this throws InvalidCastException.
                            dataRow[i] = ((SqlDataReader)dataReader).GetSqlXml(i);
                        }
                        else
                        {
                            dataRow[i] = dataReader.GetValue(i);
                        }
                    }
                }
                schemaTable.EndLoadData();

                ds.Tables.Add(schemaTable);

            }
            while (dataReader.NextResult());

            return ds;
        }

        /// <summary>
        /// Reject the input string if it contains statement separators, comments or SQL commands.
        /// </summary>
        /// <param name="expression">The string to be checked</param>
        /// <returns>the input string unchanged if it is considered safe</returns>
        public static string SanitizeSqlPartialExpression(string expression)
        {
            if (expression != null)
            {
                // Keyword checks ignore case and need a non-word character right after the
                // keyword. So "drop table" or "select(" throws, while "updated" passes because the
                // letter after UPDATE is a word character.
                if ((expression.Contains(";")) || (expression.Contains("--")) || (expression.Contains("/*")) ||
                    (expression.Contains("*/")) ||
                    Regex.Match(expression, @"ALTER\W", RegexOptions.IgnoreCase | RegexOptions.Multiline).Success ||
                    Regex.Match(expression, @"CREATE\W", RegexOptions.IgnoreCase | RegexOptions.Multiline).Success ||
                    Regex.Match(expression, @"DELETE\W", RegexOptions.IgnoreCase | RegexOptions.Multiline).Success ||
                    Regex.Match(expression, @"DROP\W", RegexOptions.IgnoreCase | RegexOptions.Multiline).Success ||
                    Regex.Match(expression, @"EXEC\W", RegexOptions.IgnoreCase | RegexOptions.Multiline).Success ||
                    Regex.Match(expression, @"INSERT\W", RegexOptions.IgnoreCase | RegexOptions.Multiline).Success ||
                    Regex.Match(expression, @"SELECT\W", RegexOptions.IgnoreCase | RegexOptions.Multiline).Success ||
                    Regex.Match(expression, @"UPDATE\W", RegexOptions.IgnoreCase | RegexOptions.Multiline).Success ||
                    Regex.Match(expression, @"TRUNCATE\W", RegexOptions.IgnoreCase | RegexOptions.Multiline).Success ||
                    Regex.Match(expression, @"\Wsp_", RegexOptions.IgnoreCase | RegexOptions.Multiline).Success ||
                    Regex.Match(expression, @"\Wxp_", RegexOptions.IgnoreCase | RegexOptions.Multiline).Success)
                {
                    throw (new InvalidExpressionException("Expression contains unsafe characters"));
                }
            }

            return expression;
        }

        /// <summary>
        /// Doubles each single quote, so O'Brien becomes O''Brien, the escaped form used inside a
        /// quoted SQL string literal.
        /// </summary>
        public static string SanitizeSqlParameter(string parameter)
        {
            if (parameter != null)
            {
                return parameter.Replace("'", "''");
            }

            return parameter;
        }
    }
}
