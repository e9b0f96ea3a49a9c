// Stand-in for System.Data.Linq.ModelAdapter.Dnn.DotNetNukeDataContext, the LINQ to SQL adapter for
// DNN databases (an outside library that is not served): a DataContext whose connection comes from
// the connection string's provider and whose mapped tables follow DNN's table naming.
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Reflection;

namespace System.Data.Linq.ModelAdapter.Dnn
{
    /// <summary>
    /// A LINQ to SQL context for a DNN database. Given a connection string (or the name of one) from
    /// &lt;connectionStrings&gt;, it opens the connection through that entry's providerName
    /// (registered under &lt;system.data&gt;&lt;DbProviderFactories&gt;), or through SQL Server's own
    /// provider when none is named, so the same code runs on SQL Server. Mapped table names
    /// "dbo.Table" become DNN's {databaseOwner}{objectQualifier}Table, from the appSettings
    /// "databaseOwner" (default "dbo.") and "objectQualifier" (default none).
    /// </summary>
    public class DotNetNukeDataContext : DataContext
    {
        public DotNetNukeDataContext(string connection)
            : base(CreateConnection(connection), DnnMappingSource.For(new AttributeMappingSource()))
        {
            ownedConnection = Connection;
        }

        public DotNetNukeDataContext(string connection, MappingSource mapping)
            : base(CreateConnection(connection), DnnMappingSource.For(mapping))
        {
            ownedConnection = Connection;
        }

        public DotNetNukeDataContext(IDbConnection connection)
            : base(connection, DnnMappingSource.For(new AttributeMappingSource()))
        {
        }

        public DotNetNukeDataContext(IDbConnection connection, MappingSource mapping)
            : base(connection, DnnMappingSource.For(mapping))
        {
        }

        private readonly IDbConnection ownedConnection;

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && ownedConnection != null) ownedConnection.Dispose();
        }

        public static string ObjectQualifier
        {
            get
            {
                var qualifier = ConfigurationManager.AppSettings["objectQualifier"] ?? "";
                return qualifier.Length > 0 && !qualifier.EndsWith("_") ? qualifier + "_" : qualifier;
            }
        }

        public static string DatabaseOwner
        {
            get
            {
                var owner = ConfigurationManager.AppSettings["databaseOwner"];
                if (string.IsNullOrEmpty(owner)) return "dbo.";
                return owner.EndsWith(".") ? owner : owner + ".";
            }
        }

        /// <summary>
        /// The connection for a connection string or connection string name, made by the provider
        /// its &lt;connectionStrings&gt; entry names.
        /// </summary>
        public static IDbConnection CreateConnection(string connection)
        {
            var entry = ConfigurationManager.ConnectionStrings.Cast<ConnectionStringSettings>()
                .FirstOrDefault(c => c.Name == connection || c.ConnectionString == connection);
            string connectionString = entry != null && entry.Name == connection ? entry.ConnectionString : connection;
            string provider = entry == null ? null : entry.ProviderName;
            if (string.IsNullOrEmpty(provider)) provider = "System.Data.SqlClient";
            var created = DbProviderFactories.GetFactory(provider).CreateConnection();
            created.ConnectionString = connectionString;
            return created;
        }
    }

    /// <summary>
    /// Wraps a mapping so that each table's name follows DNN's naming. With the default owner and
    /// no qualifier the names stay as mapped.
    /// </summary>
    internal sealed class DnnMappingSource : MappingSource
    {
        private readonly MappingSource inner;

        private DnnMappingSource(MappingSource inner) { this.inner = inner; }

        public static MappingSource For(MappingSource mapping)
        {
            if (mapping is DnnMappingSource) return mapping;
            if (DotNetNukeDataContext.ObjectQualifier.Length == 0 && DotNetNukeDataContext.DatabaseOwner == "dbo.") return mapping;
            return new DnnMappingSource(mapping);
        }

        protected override MetaModel CreateModel(Type dataContextType) { return new DnnModel(this, inner.GetModel(dataContextType)); }

        internal static string TableName(string mapped)
        {
            string name = mapped;
            int dot = name.LastIndexOf('.');
            if (dot >= 0) name = name.Substring(dot + 1);
            name = name.Trim('[', ']');
            return DotNetNukeDataContext.DatabaseOwner + "[" + DotNetNukeDataContext.ObjectQualifier + name + "]";
        }

        private sealed class DnnModel : MetaModel
        {
            private readonly MappingSource source;
            private readonly MetaModel inner;
            private readonly Dictionary<MetaTable, MetaTable> tables = new Dictionary<MetaTable, MetaTable>();

            public DnnModel(MappingSource source, MetaModel inner) { this.source = source; this.inner = inner; }

            public override MappingSource MappingSource { get { return source; } }
            public override Type ContextType { get { return inner.ContextType; } }
            public override string DatabaseName { get { return inner.DatabaseName; } }
            public override Type ProviderType { get { return inner.ProviderType; } }
            public override MetaFunction GetFunction(MethodInfo method) { return inner.GetFunction(method); }
            public override IEnumerable<MetaFunction> GetFunctions() { return inner.GetFunctions(); }
            public override MetaType GetMetaType(Type type) { return inner.GetMetaType(type); }
            public override MetaTable GetTable(Type rowType) { return Wrap(inner.GetTable(rowType)); }
            public override IEnumerable<MetaTable> GetTables() { return inner.GetTables().Select(Wrap).ToList(); }

            private MetaTable Wrap(MetaTable table)
            {
                if (table == null) return null;
                lock (tables)
                {
                    MetaTable wrapped;
                    if (!tables.TryGetValue(table, out wrapped)) tables[table] = wrapped = new DnnTable(this, table);
                    return wrapped;
                }
            }
        }

        private sealed class DnnTable : MetaTable
        {
            private readonly MetaModel model;
            private readonly MetaTable inner;

            public DnnTable(MetaModel model, MetaTable inner) { this.model = model; this.inner = inner; }

            public override MetaModel Model { get { return model; } }
            public override string TableName { get { return TableName(inner.TableName); } }
            public override MetaType RowType { get { return inner.RowType; } }
            public override MethodInfo InsertMethod { get { return inner.InsertMethod; } }
            public override MethodInfo UpdateMethod { get { return inner.UpdateMethod; } }
            public override MethodInfo DeleteMethod { get { return inner.DeleteMethod; } }
        }
    }
}
