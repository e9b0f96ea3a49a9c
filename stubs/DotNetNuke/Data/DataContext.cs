// Stands in for the DNN platform (a plain stand-in): DNN's DAL2 (DotNetNuke.Data.DataContext,
// IDataContext, IRepository<T>) on the "SiteSqlServer" database, mapping classes to tables by the
// DotNetNuke.ComponentModel.DataAnnotations attributes. SQL takes PetaPoco's positional arguments
// @0, @1, ..; {databaseOwner} and {objectQualifier} are replaced as in DNN.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.Caching;
using DotNetNuke.Common.Utilities;
using DotNetNuke.ComponentModel.DataAnnotations;

namespace DotNetNuke.Data
{
    public interface IDataContext : IDisposable
    {
        void Execute(CommandType type, string sql, params object[] args);

        IEnumerable<T> ExecuteQuery<T>(CommandType type, string sql, params object[] args);

        T ExecuteScalar<T>(CommandType type, string sql, params object[] args);

        IRepository<T> GetRepository<T>() where T : class;
    }

    public interface IRepository<T> where T : class
    {
        void Delete(T item);

        /// <summary>Rows matching a condition: "WHERE .." (may end with ORDER BY), or "AND ..".</summary>
        IEnumerable<T> Find(string sqlCondition, params object[] args);

        IEnumerable<T> Get();

        T GetById<TProperty>(TProperty id);

        void Insert(T item);

        void Update(T item);
    }

    public class DataContext
    {
        public static IDataContext Instance()
        {
            return new PetaPocoDataContext(DataProvider.Instance());
        }
    }

    /// <summary>One unit of work on the database; each call runs on its own connection.</summary>
    internal class PetaPocoDataContext : IDataContext
    {
        private static readonly Regex positional = new Regex(@"(?<![@\w])@(\d+)(?!\w)");

        internal PetaPocoDataContext(DataProvider provider) { Provider = provider; }

        internal DataProvider Provider { get; private set; }

        /// <summary>
        /// Dispose does nothing in this stub, because each call opens and closes its own
        /// connection; DNN's PetaPoco data context disposes the PetaPoco database it wraps.
        /// </summary>
        public void Dispose() { }

        public void Execute(CommandType type, string sql, params object[] args)
        {
            using (var connection = Provider.OpenConnection())
            using (var command = CreateCommand(connection, type, sql, args))
            {
                command.ExecuteNonQuery();
            }
        }

        public IEnumerable<T> ExecuteQuery<T>(CommandType type, string sql, params object[] args)
        {
            using (var connection = Provider.OpenConnection())
            using (var command = CreateCommand(connection, type, sql, args))
            using (var reader = command.ExecuteReader())
            {
                return Read<T>(reader);
            }
        }

        public T ExecuteScalar<T>(CommandType type, string sql, params object[] args)
        {
            using (var connection = Provider.OpenConnection())
            using (var command = CreateCommand(connection, type, sql, args))
            {
                return (T)ConvertTo(command.ExecuteScalar(), typeof(T));
            }
        }

        public IRepository<T> GetRepository<T>() where T : class
        {
            return new PetaPocoRepository<T>(this);
        }

        /// <summary>
        /// The command for SQL with positional arguments: each @n becomes its own parameter, as
        /// PetaPoco does.
        /// </summary>
        internal DbCommand CreateCommand(DbConnection connection, CommandType type, string sql, object[] args)
        {
            args = args ?? new object[] { null };
            var command = connection.CreateCommand();
            command.CommandType = type;
            var values = new List<object>();
            sql = positional.Replace(Provider.ReplaceTokens(sql), m =>
            {
                int index = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                if (index >= args.Length)
                    throw new ArgumentOutOfRangeException(string.Format("Parameter '@{0}' specified but only {1} parameters supplied (in `{2}`)", index, args.Length, sql));
                values.Add(args[index]);
                return "@" + (values.Count - 1).ToString(CultureInfo.InvariantCulture);
            });
            command.CommandText = sql;
            for (int i = 0; i < values.Count; i++)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@" + i.ToString(CultureInfo.InvariantCulture);
                parameter.Value = values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        /// <summary>Every row as a T: a mapped class by its columns, or a simple value from column 0.</summary>
        internal static List<T> Read<T>(IDataReader reader)
        {
            var list = new List<T>();
            var type = typeof(T);
            bool scalar = type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid) || Nullable.GetUnderlyingType(type) != null;
            var map = scalar ? null : TableMap.For(type);
            while (reader.Read())
            {
                if (scalar)
                {
                    list.Add((T)ConvertTo(reader.GetValue(0), type));
                    continue;
                }
                var item = Activator.CreateInstance(type);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    PropertyInfo property;
                    if (map.Columns.TryGetValue(reader.GetName(i), out property) && property.CanWrite)
                        property.SetValue(item, ConvertTo(reader.GetValue(i), property.PropertyType), null);
                }
                list.Add((T)item);
            }
            return list;
        }

        internal static object ConvertTo(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value)) return value;
            if (target.IsEnum) return Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (target == typeof(Guid)) return value is byte[] ? new Guid((byte[])value) : new Guid(Convert.ToString(value, CultureInfo.InvariantCulture));
            if (target == typeof(DateTime) && value is string) return DateTime.Parse((string)value, CultureInfo.InvariantCulture);
            if (target == typeof(TimeSpan)) return TimeSpan.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            if (target == typeof(bool) && value is string) return (string)value == "1" || string.Equals((string)value, "true", StringComparison.OrdinalIgnoreCase);
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A class's table, key and columns, from its DataAnnotations attributes.</summary>
    internal class TableMap
    {
        private static readonly Dictionary<Type, TableMap> maps = new Dictionary<Type, TableMap>();

        public string TableName;
        public string PrimaryKey;
        public bool AutoIncrement;
        public PropertyInfo KeyProperty;
        public CacheableAttribute Cacheable;
        /// <summary>Column name to property, without case.</summary>
        public Dictionary<string, PropertyInfo> Columns = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);

        public static TableMap For(Type type)
        {
            lock (maps)
            {
                TableMap map;
                if (maps.TryGetValue(type, out map)) return map;
                map = new TableMap();
                var table = (TableNameAttribute)Attribute.GetCustomAttribute(type, typeof(TableNameAttribute));
                map.TableName = table != null ? table.TableName : type.Name;
                var key = (PrimaryKeyAttribute)Attribute.GetCustomAttribute(type, typeof(PrimaryKeyAttribute));
                map.Cacheable = (CacheableAttribute)Attribute.GetCustomAttribute(type, typeof(CacheableAttribute));
                foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (property.GetIndexParameters().Length > 0 || Attribute.IsDefined(property, typeof(IgnoreColumnAttribute))) continue;
                    var column = (ColumnNameAttribute)Attribute.GetCustomAttribute(property, typeof(ColumnNameAttribute));
                    map.Columns[column != null ? column.ColumnName : property.Name] = property;
                }
                map.PrimaryKey = key != null ? key.ColumnName : "ID";
                map.AutoIncrement = key == null || key.AutoIncrement;
                map.Columns.TryGetValue(map.PrimaryKey, out map.KeyProperty);
                maps[type] = map;
                return map;
            }
        }
    }

    /// <summary>DAL2's repository of one mapped class.</summary>
    internal class PetaPocoRepository<T> : IRepository<T> where T : class
    {
        private readonly PetaPocoDataContext context;
        private readonly TableMap map = TableMap.For(typeof(T));

        public PetaPocoRepository(PetaPocoDataContext context) { this.context = context; }

        private string Table { get { return "[" + context.Provider.ObjectQualifier + map.TableName + "]"; } }

        private string Select { get { return "SELECT * FROM " + Table + " "; } }

        private object[] ColumnValues(T item, IEnumerable<string> columns) { return columns.Select(c => map.Columns[c].GetValue(item, null)).ToArray(); }

        public IEnumerable<T> Get()
        {
            if (map.Cacheable == null) return context.ExecuteQuery<T>(CommandType.Text, Select);
            var cached = DataCache.GetCache<List<T>>(map.Cacheable.CacheKey);
            if (cached == null)
            {
                cached = (List<T>)context.ExecuteQuery<T>(CommandType.Text, Select);
                DataCache.SetCache(map.Cacheable.CacheKey, cached, null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(map.Cacheable.CacheTimeOut), map.Cacheable.CachePriority, null);
            }
            return cached;
        }

        public T GetById<TProperty>(TProperty id)
        {
            return context.ExecuteQuery<T>(CommandType.Text, Select + "WHERE [" + map.PrimaryKey + "] = @0", id).SingleOrDefault();
        }

        public IEnumerable<T> Find(string sqlCondition, params object[] args)
        {
            string condition = (sqlCondition ?? "").Trim();
            // A condition that goes on from another ("AND ..") follows an always-true one.
            if (Regex.IsMatch(condition, @"^(AND|OR)\b", RegexOptions.IgnoreCase)) condition = "WHERE 1 = 1 " + condition;
            return context.ExecuteQuery<T>(CommandType.Text, Select + condition, args);
        }

        public void Insert(T item)
        {
            var columns = map.Columns.Keys.Where(c => !(map.AutoIncrement && string.Equals(c, map.PrimaryKey, StringComparison.OrdinalIgnoreCase)) && map.Columns[c].CanRead).ToList();
            string sql = "INSERT INTO " + Table + " (" + string.Join(", ", columns.Select(c => "[" + c + "]")) + ") VALUES (" +
                         string.Join(", ", columns.Select((c, i) => "@" + i)) + ")";
            if (map.AutoIncrement && map.KeyProperty != null)
            {
                var id = context.ExecuteScalar<object>(CommandType.Text, sql + ";\nSELECT SCOPE_IDENTITY()", ColumnValues(item, columns));
                map.KeyProperty.SetValue(item, PetaPocoDataContext.ConvertTo(id, map.KeyProperty.PropertyType), null);
            }
            else
            {
                context.Execute(CommandType.Text, sql, ColumnValues(item, columns));
            }
            ClearCache();
        }

        public void Update(T item)
        {
            var columns = map.Columns.Keys.Where(c => !string.Equals(c, map.PrimaryKey, StringComparison.OrdinalIgnoreCase) && map.Columns[c].CanRead).ToList();
            var values = ColumnValues(item, columns).ToList();
            values.Add(map.KeyProperty.GetValue(item, null));
            string sql = "UPDATE " + Table + " SET " + string.Join(", ", columns.Select((c, i) => "[" + c + "] = @" + i)) +
                         " WHERE [" + map.PrimaryKey + "] = @" + columns.Count;
            context.Execute(CommandType.Text, sql, values.ToArray());
            ClearCache();
        }

        public void Delete(T item)
        {
            context.Execute(CommandType.Text, "DELETE FROM " + Table + " WHERE [" + map.PrimaryKey + "] = @0", map.KeyProperty.GetValue(item, null));
            ClearCache();
        }

        private void ClearCache()
        {
            if (map.Cacheable != null) DataCache.RemoveCache(map.Cacheable.CacheKey);
        }
    }
}
