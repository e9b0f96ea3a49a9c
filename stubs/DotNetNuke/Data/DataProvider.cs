// Stands in for the DNN platform (a plain stand-in): DotNetNuke.Data.DataProvider, DNN's data
// provider, running SQL on the database of the "SiteSqlServer" connection string through the
// ADO.NET provider that connection string names (the SQL Server stand-in here, SQL Server in DNN).
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace DotNetNuke.Data
{
    public abstract class DataProvider
    {
        private static readonly DataProvider instance = new SqlDataProvider();

        public static DataProvider Instance()
        {
            return instance;
        }

        /// <summary>The name of DNN's connection string in &lt;connectionStrings&gt;.</summary>
        internal const string ConnectionStringName = "SiteSqlServer";

        internal string ConnectionString
        {
            get
            {
                var entry = ConfigurationManager.ConnectionStrings[ConnectionStringName];
                if (entry != null) return entry.ConnectionString;
                var setting = ConfigurationManager.AppSettings[ConnectionStringName];
                if (setting != null) return setting;
                throw new ConfigurationErrorsException("The connection string \"" + ConnectionStringName + "\" is not configured.");
            }
        }

        /// <summary>"dbo." unless the appSetting "databaseOwner" says otherwise.</summary>
        internal string DatabaseOwner
        {
            get
            {
                var owner = ConfigurationManager.AppSettings["databaseOwner"];
                if (string.IsNullOrEmpty(owner)) return "dbo.";
                return owner.EndsWith(".") ? owner : owner + ".";
            }
        }

        /// <summary>The table name prefix, from the appSetting "objectQualifier" (none by default).</summary>
        internal string ObjectQualifier
        {
            get
            {
                var qualifier = ConfigurationManager.AppSettings["objectQualifier"] ?? "";
                return qualifier.Length > 0 && !qualifier.EndsWith("_") ? qualifier + "_" : qualifier;
            }
        }

        internal string ReplaceTokens(string sql)
        {
            return sql.Replace("{databaseOwner}", DatabaseOwner).Replace("{objectQualifier}", ObjectQualifier);
        }

        // Read on first use and kept: outside a web host (tests), Mono's System.Web swaps in its own
        // configuration once HttpRuntime starts (DataCache), which no longer reads the app's config file.
        private DbProviderFactory factory;
        private string connectionString;

        /// <summary>An open connection made by the provider the connection string names.</summary>
        internal DbConnection OpenConnection()
        {
            if (factory == null)
            {
                var entry = ConfigurationManager.ConnectionStrings[ConnectionStringName];
                string provider = entry == null || string.IsNullOrEmpty(entry.ProviderName) ? "System.Data.SqlClient" : entry.ProviderName;
                connectionString = ConnectionString;
                factory = DbProviderFactories.GetFactory(provider);
            }
            var connection = factory.CreateConnection();
            connection.ConnectionString = connectionString;
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs a query; the reader closes its connection when it is closed. Returns null when the
        /// query fails.
        /// </summary>
        public virtual IDataReader ExecuteSQL(string sql)
        {
            DbConnection connection = null;
            try
            {
                connection = OpenConnection();
                var command = connection.CreateCommand();
                command.CommandText = ReplaceTokens(sql);
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (DbException)
            {
                if (connection != null) connection.Dispose();
                return null;
            }
        }

        /// <summary>Runs SQL whose values are passed as the parameters @p0, @p1, ... in that order.</summary>
        internal DbCommand Command(DbConnection connection, string sql, object[] values)
        {
            var command = connection.CreateCommand();
            command.CommandText = ReplaceTokens(sql);
            for (int i = 0; i < values.Length; i++)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        internal int ExecuteNonQuery(string sql, params object[] values)
        {
            using (var connection = OpenConnection())
            using (var command = Command(connection, sql, values))
                return command.ExecuteNonQuery();
        }

        internal object ExecuteScalar(string sql, params object[] values)
        {
            using (var connection = OpenConnection())
            using (var command = Command(connection, sql, values))
                return command.ExecuteScalar();
        }

        /// <summary>The reader closes its connection when it is closed.</summary>
        internal IDataReader ExecuteReader(string sql, params object[] values)
        {
            var connection = OpenConnection();
            try
            {
                return Command(connection, sql, values).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Runs a script whose batches are separated by GO lines. Each failing batch is reported
        /// in the returned text (empty when all ran).
        /// </summary>
        public virtual string ExecuteScript(string script)
        {
            string errors = "";
            using (var connection = OpenConnection())
            {
                foreach (var batch in Regex.Split(ReplaceTokens(script), @"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline))
                {
                    if (batch.Trim().Length == 0) continue;
                    try
                    {
                        using (var command = connection.CreateCommand())
                        {
                            command.CommandText = batch;
                            command.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        errors += ex + Environment.NewLine + Environment.NewLine + batch + Environment.NewLine + Environment.NewLine;
                    }
                }
            }
            return errors;
        }
    }

    /// <summary>The provider for the "SiteSqlServer" database.</summary>
    internal class SqlDataProvider : DataProvider
    {
    }
}
