// Stand-in for Microsoft SQL Server's ADO.NET provider (System.Data.SqlClient): the provider
// factory, connection and transaction, over a SQLite database file (Mono.Data.Sqlite).
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace SqlServer.StandIn
{
    /// <summary>
    /// Registered under &lt;system.data&gt;&lt;DbProviderFactories&gt; with the invariant name
    /// "SqlServer.StandIn"; a connection string with that providerName points the code here.
    /// </summary>
    public sealed class SqlStandInFactory : DbProviderFactory
    {
        public const string ProviderInvariantName = "SqlServer.StandIn";

        public static readonly SqlStandInFactory Instance = new SqlStandInFactory();

        private SqlStandInFactory() { }

        public override DbConnection CreateConnection() { return new SqlStandInConnection(); }
        public override DbCommand CreateCommand() { return new SqlStandInCommand(); }
        public override DbParameter CreateParameter() { return new SqlStandInParameter(); }
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new DbConnectionStringBuilder(); }
    }

    /// <summary>
    /// A connection to a SQLite file given by "Data Source=path" (SQLite's connection string).
    /// Reports a SQL Server 2008 version so that LINQ to SQL emits its Sql2008 dialect.
    /// </summary>
    public sealed class SqlStandInConnection : DbConnection
    {
        private string connectionString;
        private System.Transactions.Transaction enlisted;

        static SqlStandInConnection() { TSqlFunctions.Register(); }

        public SqlStandInConnection() { }

        public SqlStandInConnection(string connectionString) { ConnectionString = connectionString; }

        internal SqliteConnection Inner { get; private set; }

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        public override string Database { get { return "main"; } }

        public override string DataSource
        {
            get
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = connectionString ?? "" };
                object source;
                return builder.TryGetValue("Data Source", out source) ? (string)source : "";
            }
        }

        public override string ServerVersion { get { return "10.50.1600"; } }

        public override ConnectionState State { get { return Inner == null ? ConnectionState.Closed : Inner.State; } }

        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException("A SQLite file holds one database."); }

        public override void Open()
        {
            if (State == ConnectionState.Open) return;
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString ?? "" };
            // Guids are kept as text so that literals in SQL compare with them.
            builder["BinaryGUID"] = "False";
            if (!builder.ContainsKey("Journal Mode")) builder["Journal Mode"] = "WAL";
            Inner = new SqliteConnection(builder.ConnectionString);
            Inner.Open();
            // SQLite, like SqlClient, enlists by itself on Open in the current TransactionScope.
            enlisted = System.Transactions.Transaction.Current;
            using (var pragma = Inner.CreateCommand())
            {
                // Concurrent connections wait for each other, as SQL Server's locks do, and an
                // open reader does not keep writers out (write-ahead log).
                pragma.CommandText = "PRAGMA busy_timeout = 30000";
                pragma.ExecuteNonQuery();
            }
        }

        public override void Close()
        {
            if (Inner != null)
            {
                Inner.Dispose();
                Inner = null;
                enlisted = null;
            }
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (State != ConnectionState.Open) throw new InvalidOperationException("The connection is not open.");
            return new SqlStandInTransaction(this, Inner.BeginTransaction());
        }

        /// <summary>
        /// Joins the ambient TransactionScope (as LINQ to SQL asks when one is open): SQLite's own
        /// enlistment begins a transaction here and commits or rolls it back with the scope. The
        /// transaction already joined on Open is joined once, as SqlClient does.
        /// </summary>
        public override void EnlistTransaction(System.Transactions.Transaction transaction)
        {
            if (State != ConnectionState.Open) throw new InvalidOperationException("The connection is not open.");
            if (transaction != null && transaction.Equals(enlisted)) return;
            Inner.EnlistTransaction(transaction);
            enlisted = transaction;
        }

        protected override DbCommand CreateDbCommand() { return new SqlStandInCommand { Connection = this }; }

        protected override DbProviderFactory DbProviderFactory { get { return SqlStandInFactory.Instance; } }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlStandInTransaction : DbTransaction
    {
        private readonly SqlStandInConnection connection;

        internal SqlStandInTransaction(SqlStandInConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        internal SqliteTransaction Inner { get; private set; }

        public override IsolationLevel IsolationLevel { get { return IsolationLevel.Serializable; } }

        protected override DbConnection DbConnection { get { return connection; } }

        public override void Commit() { Inner.Commit(); }

        public override void Rollback() { Inner.Rollback(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
