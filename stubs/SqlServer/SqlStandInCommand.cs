// Stand-in for Microsoft SQL Server's ADO.NET command and parameters (System.Data.SqlClient):
// each command's T-SQL is rewritten for SQLite (TSqlTranslator) and run on the SQLite connection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServer.StandIn
{
    public sealed class SqlStandInCommand : DbCommand
    {
        private readonly SqlStandInParameterCollection parameters = new SqlStandInParameterCollection();
        private SqlStandInConnection connection;

        public SqlStandInCommand() { CommandType = CommandType.Text; CommandTimeout = 30; }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (SqlStandInConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }

        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// This does nothing, so a running command cannot be stopped, unlike SqlCommand.Cancel,
        /// which tries to cancel the command on the server.
        /// </summary>
        public override void Cancel() { }

        public override void Prepare() { }

        protected override DbParameter CreateDbParameter() { return new SqlStandInParameter(); }

        public override int ExecuteNonQuery()
        {
            using (var command = CreateSqliteCommand())
            {
                return command.ExecuteNonQuery();
            }
        }

        public override object ExecuteScalar()
        {
            using (var reader = ExecuteDbDataReader(CommandBehavior.Default))
            {
                return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var command = CreateSqliteCommand();
            try
            {
                return new SqlStandInDataReader(command, command.ExecuteReader(behavior & ~CommandBehavior.CloseConnection), behavior.HasFlag(CommandBehavior.CloseConnection) ? connection : null);
            }
            catch
            {
                command.Dispose();
                throw;
            }
        }

        /// <summary>The SQLite command for this command's rewritten text and parameter values.</summary>
        private SqliteCommand CreateSqliteCommand()
        {
            if (connection == null || connection.State != ConnectionState.Open) throw new InvalidOperationException("The connection is not open.");
            if (CommandType != CommandType.Text) throw new NotSupportedException("The SQL Server stand-in runs SQL text only, not " + CommandType + ".");

            var byName = parameters.Cast<SqlStandInParameter>().ToDictionary(p => Prefixed(p.ParameterName), StringComparer.OrdinalIgnoreCase);
            var command = connection.Inner.CreateCommand();
            command.CommandText = TSqlTranslator.Translate(CommandText, name =>
            {
                SqlStandInParameter p;
                return byName.TryGetValue(name, out p) && (p.Value is string || p.Value is char);
            });
            command.CommandTimeout = CommandTimeout;
            var transaction = Transaction as SqlStandInTransaction;
            if (transaction != null) command.Transaction = transaction.Inner;
            foreach (var p in byName)
            {
                if (!System.Text.RegularExpressions.Regex.IsMatch(command.CommandText, System.Text.RegularExpressions.Regex.Escape(p.Key) + @"(?![\w@#$])", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) continue;
                // Only input values are passed on: Output, InputOutput and ReturnValue parameters
                // never get a value back after execution, unlike SqlCommand, which fills them in.
                command.Parameters.Add(new SqliteParameter(p.Key, ToSqlite(p.Value.Value)));
            }
            return command;
        }

        private static string Prefixed(string name) { return name.StartsWith("@", StringComparison.Ordinal) ? name : "@" + name; }

        /// <summary>Dates as sortable text, Guids as upper-case text, enums as numbers.</summary>
        private static object ToSqlite(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is DateTime) return TSqlFunctions.FormatDate((DateTime)value);
            if (value is DateTimeOffset) return TSqlFunctions.FormatDate(((DateTimeOffset)value).DateTime);
            if (value is Guid) return ((Guid)value).ToString("D").ToUpperInvariant();
            if (value is Enum) return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if (value is System.Data.Linq.Binary) return ((System.Data.Linq.Binary)value).ToArray();
            if (value is System.Xml.Linq.XNode) return value.ToString();
            if (value is TimeSpan) return ((TimeSpan)value).ToString();
            return value;
        }
    }

    public sealed class SqlStandInParameter : DbParameter
    {
        public SqlStandInParameter() { Direction = ParameterDirection.Input; }

        public SqlStandInParameter(string name, object value) : this() { ParameterName = name; Value = value; }

        /// <summary>
        /// DbType, Size and Direction are only stored here. CreateSqliteCommand sends each value by
        /// its CLR type through ToSqlite. This is unlike SqlParameter, whose DbType sets the type
        /// the server receives.
        /// </summary>
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; }
        public override object Value { get; set; }
        /// <summary>
        /// This sets a fixed String here, unlike SqlParameter, where resetting lets the type be
        /// inferred again from Value.
        /// </summary>
        public override void ResetDbType() { DbType = DbType.String; }
    }

    public sealed class SqlStandInParameterCollection : DbParameterCollection
    {
        private readonly List<SqlStandInParameter> items = new List<SqlStandInParameter>();

        public override int Count { get { return items.Count; } }
        public override object SyncRoot { get { return ((ICollection)items).SyncRoot; } }
        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool IsSynchronized { get { return false; } }

        public override int Add(object value) { items.Add((SqlStandInParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains(value as SqlStandInParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public override int IndexOf(object value) { return items.IndexOf(value as SqlStandInParameter); }
        public override int IndexOf(string parameterName) { return items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase)); }
        public override void Insert(int index, object value) { items.Insert(index, (SqlStandInParameter)value); }
        public override void Remove(object value) { items.Remove(value as SqlStandInParameter); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        /// <summary>
        /// An unknown name gives index -1, so List throws ArgumentOutOfRangeException here and in
        /// the name-based GetParameter and SetParameter, where SqlParameterCollection throws
        /// IndexOutOfRangeException.
        /// </summary>
        public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { items[index] = (SqlStandInParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { items[IndexOf(parameterName)] = (SqlStandInParameter)value; }
    }
}
