// Stands in for the DNN platform (a plain stand-in): DotNetNuke.ComponentModel.DataAnnotations, the
// attributes that map a class to its table for DAL2 (DotNetNuke.Data.IRepository<T>).
using System;
using System.Web.Caching;

namespace DotNetNuke.ComponentModel.DataAnnotations
{
    /// <summary>The table of the class; DAL2 puts the objectQualifier before it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableNameAttribute : Attribute
    {
        public TableNameAttribute(string tableName) { TableName = tableName; }

        public string TableName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PrimaryKeyAttribute : Attribute
    {
        public PrimaryKeyAttribute(string columnName)
        {
            ColumnName = columnName;
            AutoIncrement = true;
        }

        public string ColumnName { get; set; }

        /// <summary>The database sets the key on insert (an IDENTITY column).</summary>
        public bool AutoIncrement { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnNameAttribute : Attribute
    {
        public ColumnNameAttribute(string columnName) { ColumnName = columnName; }

        public string ColumnName { get; set; }
    }

    /// <summary>The property is not a column: it is neither read nor written.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreColumnAttribute : Attribute
    {
    }

    /// <summary>The repository's Get() is cached under the key for timeOut minutes (sliding).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CacheableAttribute : Attribute
    {
        public CacheableAttribute(string cacheKey, CacheItemPriority priority, int timeOut)
        {
            CacheKey = cacheKey;
            CachePriority = priority;
            CacheTimeOut = timeOut;
        }

        public string CacheKey { get; set; }

        public CacheItemPriority CachePriority { get; set; }

        public int CacheTimeOut { get; set; }
    }
}
