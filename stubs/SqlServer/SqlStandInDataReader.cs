// Stand-in for Microsoft SQL Server's data reader (System.Data.SqlClient.SqlDataReader): reads
// the SQLite results and hands each value back as the CLR type the caller asks for, as SQL Server's
// typed columns would (dates and Guids stored as text, bits and ints as SQLite integers).
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlServer.StandIn
{
    public sealed class SqlStandInDataReader : DbDataReader
    {
        private readonly SqliteCommand command;
        private readonly SqliteDataReader inner;
        private readonly SqlStandInConnection closeWith;

        internal SqlStandInDataReader(SqliteCommand command, SqliteDataReader inner, SqlStandInConnection closeWith)
        {
            this.command = command;
            this.inner = inner;
            this.closeWith = closeWith;
        }

        public override int Depth { get { return 0; } }
        public override int FieldCount { get { return inner.FieldCount; } }
        public override bool HasRows { get { return inner.HasRows; } }
        public override bool IsClosed { get { return inner.IsClosed; } }
        public override int RecordsAffected { get { return inner.RecordsAffected; } }
        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }

        public override bool Read() { return inner.Read(); }
        public override bool NextResult() { return inner.NextResult(); }

        public override void Close()
        {
            if (!inner.IsClosed) inner.Close();
            command.Dispose();
            if (closeWith != null) closeWith.Close();
        }

        public override string GetName(int ordinal) { return inner.GetName(ordinal); }
        public override int GetOrdinal(string name) { return inner.GetOrdinal(name); }
        public override string GetDataTypeName(int ordinal) { return inner.GetDataTypeName(ordinal); }
        public override Type GetFieldType(int ordinal) { return IsIdentity(ordinal) ? typeof(int) : inner.GetFieldType(ordinal); }

        public override DataTable GetSchemaTable()
        {
            var table = inner.GetSchemaTable();
            if (table != null && table.Columns.Contains("DataType"))
                for (int i = 0; i < table.Rows.Count && i < FieldCount; i++)
                    if (IsIdentity(i)) table.Rows[i]["DataType"] = typeof(int);
            return table;
        }

        /// <summary>
        /// An int IDENTITY column is SQLite's INTEGER rowid alias (the only columns the scripts declare
        /// INTEGER): it is an int, as on SQL Server, also where the results are buffered in a DataTable.
        /// </summary>
        private bool IsIdentity(int ordinal)
        {
            return string.Equals(inner.GetDataTypeName(ordinal), "INTEGER", StringComparison.OrdinalIgnoreCase);
        }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }

        public override bool IsDBNull(int ordinal) { return inner.IsDBNull(ordinal); }

        public override object GetValue(int ordinal)
        {
            try
            {
                return inner.GetValue(ordinal);
            }
            catch (FormatException)
            {
                // A declared type whose stored text SQLite's reader cannot parse: hand back the text.
                return inner.GetString(ordinal);
            }
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        /// <summary>
        /// Text "1" or "true" (any case) reads as true, and any other value goes through Convert.
        /// SqlDataReader, by contrast, throws InvalidCastException unless the column is a bit.
        /// </summary>
        public override bool GetBoolean(int ordinal)
        {
            var v = GetValue(ordinal);
            var s = v as string;
            if (s != null) return s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
            return Convert.ToBoolean(v, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// These getters and GetGuid, GetString and GetDateTime convert whatever SQLite stored into
        /// the asked-for type. SqlDataReader does no such conversion and throws
        /// InvalidCastException when the column's type does not match the getter.
        /// </summary>
        public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal), CultureInfo.InvariantCulture); }
        public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal), CultureInfo.InvariantCulture); }
        public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal), CultureInfo.InvariantCulture); }
        public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal), CultureInfo.InvariantCulture); }
        public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal), CultureInfo.InvariantCulture); }
        public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal), CultureInfo.InvariantCulture); }
        public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal), CultureInfo.InvariantCulture); }
        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal), CultureInfo.InvariantCulture); }

        public override string GetString(int ordinal)
        {
            var v = GetValue(ordinal);
            if (v is Guid) return ((Guid)v).ToString("D").ToUpperInvariant();
            if (v is DateTime) return TSqlFunctions.FormatDate((DateTime)v);
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        public override DateTime GetDateTime(int ordinal) { return TSqlFunctions.ToDate(GetValue(ordinal)).Value; }

        public override Guid GetGuid(int ordinal)
        {
            var v = GetValue(ordinal);
            if (v is Guid) return (Guid)v;
            var bytes = v as byte[];
            return bytes != null ? new Guid(bytes) : new Guid(Convert.ToString(v, CultureInfo.InvariantCulture));
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var v = GetValue(ordinal);
            // A value that is not a blob is read as its UTF-8 text, where SqlDataReader throws
            // InvalidCastException for a column that is not binary.
            var bytes = v as byte[] ?? System.Text.Encoding.UTF8.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
            if (buffer == null) return bytes.Length;
            int n = (int)Math.Max(0, Math.Min(length, bytes.Length - dataOffset));
            Array.Copy(bytes, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            var chars = GetString(ordinal).ToCharArray();
            if (buffer == null) return chars.Length;
            int n = (int)Math.Max(0, Math.Min(length, chars.Length - dataOffset));
            Array.Copy(chars, dataOffset, buffer, bufferOffset, n);
            return n;
        }
    }
}
