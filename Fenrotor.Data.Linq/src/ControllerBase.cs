/*
 * Reads and writes rows of the LINQ to SQL entity type T through one DataContext, obtained from a
 * DB manager (shared or new) or passed in by the caller, and held in currentDataContext for every
 * method. Query methods build deferred IQueryable<T> chains and add dynamic-LINQ string sorting
 * and Skip/Take paging on top. Insert, Update and Delete attach untracked entities when needed and
 * call SubmitChanges at once. ExecutePageSortQuery writes raw ROW_NUMBER paging SQL, sorting
 * localized XML columns by culture. ExecuteLargeParameterQuery inlines parameter values as SQL
 * literals once a translated query reaches 2100 parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Linq;
using System.Reflection;
using System.Xml.XPath;
using System.Linq.Dynamic.Core;
using System.Text.RegularExpressions;
using System.Data.Common;
using System.Globalization;

namespace Fenrotor.Data.Linq
{
    /// <summary>
    /// Every method works through currentDataContext; DB is only instantiated by the bool
    /// constructor to obtain that context.
    /// </summary>
    [Serializable]
    public abstract class ControllerBase<T, DB> where T: class where DB: DataContextManagerBase, new()
    {
        /// <summary>
        /// With a shared context, SubmitChanges in the write methods commits every pending change
        /// tracked by this context, not only the entity passed in.
        /// </summary>
        protected DataContext currentDataContext;

        /// <summary>
        /// Chains to the bool constructor with false, so the default is the manager's shared
        /// context.
        /// </summary>
        public ControllerBase()
            : this(false)
        {
        }

        /// <summary>
        /// The given context is stored as is; no manager is created.
        /// </summary>
        public ControllerBase(DataContext dataContext)
        {
            this.currentDataContext = dataContext;
        }

        /// <summary>
        /// True asks GetDataContext for a context; false asks GetSharedDataContext, keyed by the
        /// type GetDataContextType returns.
        /// </summary>
        public ControllerBase(bool newDataContextInstance)
        {
            DataContextManagerBase dataContextManager = new DB();

            if (newDataContextInstance)
                this.currentDataContext = dataContextManager.GetDataContext();
            else
                this.currentDataContext = dataContextManager.GetSharedDataContext(dataContextManager.GetDataContextType());
        }

        public T GetSingle(object id)
        {
            // SingleOrDefault over the primary key members means a table with a composite key
            // makes this throw, and a table with no key returns null below.
            System.Data.Linq.Mapping.MetaDataMember primaryKey = currentDataContext.Mapping.GetTable(typeof(T)).RowType.DataMembers.SingleOrDefault(d => d.IsPrimaryKey);

            if (primaryKey == null)
            {
                return null;
            }
            else
            {
                var param = Expression.Parameter(typeof(T), "e");
                // Expression.Constant(id) takes id's runtime type, so it must equal the key
                // property type; passing 5L for an int key makes Expression.Equal throw.
                var lambda = Expression.Lambda<Func<T, bool>>(Expression.Equal(Expression.Property(param, primaryKey.Name), Expression.Constant(id)), param);

                // Translates to a WHERE on the key column; returns null when no row matches.
                return currentDataContext.GetTable<T>().SingleOrDefault(lambda);
            }
        }

        public int GetCount()
        {
            Table<T> rawQuery = currentDataContext.GetTable<T>();
            var param = Expression.Parameter(typeof(T), "T");
            // The identity Select(e => e) keeps the query an IQueryable, so Count is run by the
            // database.
            return rawQuery.Select(Expression.Lambda<Func<T, T>>(param, param)).Count();
        }

        /// <summary>
        /// The arguments are not used: the result is the row count of the whole table, not of one
        /// page.
        /// </summary>
        public int GetCount(string sortExpression, int maximumRows, int startRowIndex)
        {
            return GetAll().Count();
        }

        public IQueryable<T> GetAll()
        {
            Table<T> rawQuery = currentDataContext.GetTable<T>();
            var param = Expression.Parameter(typeof(T), "T");
            // Nothing runs until the result is enumerated; callers extend this query with Sort,
            // Skip and Take.
            return rawQuery.Select(Expression.Lambda<Func<T, T>>(param, param));
        }

        public IQueryable<T> GetAll(string sortExpression)
        {
            return Sort(GetAll(), sortExpression);
        }

        public IQueryable<T> GetAll(string sortExpression, int maximumRows, int startRowIndex)
        {
            // Skip comes before Take; startRowIndex 20 and maximumRows 10 give rows 21 to 30 of
            // the sorted order.
            return TakeMaximumRows(GetAll(sortExpression).Skip(startRowIndex), maximumRows);
        }

        public IEnumerable<T> GetAllList(string sortExpression, int maximumRows, int startRowIndex)
        {
            // AsEnumerable leaves the query deferred; SQL runs when the result is enumerated.
            return GetAll(sortExpression, maximumRows, startRowIndex).AsEnumerable();
        }

        /// <summary>
        /// sortExpression is a dynamic LINQ ordering string such as "Name DESC"; null or empty
        /// leaves the order unchanged.
        /// </summary>
        public IQueryable<T> Sort(IQueryable<T> query, string sortExpression)
        {
            if (!string.IsNullOrEmpty(sortExpression))
            {
                return query.OrderBy(sortExpression);
            }
            else
            {
                return query;
            }
        }

        /// <summary>
        /// Zero or a negative count means no limit.
        /// </summary>
        public IQueryable<T> TakeMaximumRows(IQueryable<T> query, int maximumRows)
        {
            if (maximumRows > 0)
            {
                return query.Take(maximumRows);
            }
            else
            {
                return query;
            }
        }

        public void Insert(T entity)
        {
            // With deferred loading on, association fields are cleared first so the context is
            // handed the entity itself without the objects those fields point to.
            if (this.currentDataContext.DeferredLoadingEnabled)
            {
                DetachEntityReferences(entity);
            }

            currentDataContext.GetTable<T>().InsertOnSubmit(entity);
            currentDataContext.SubmitChanges();
        }

        public void Update(T entity)
        {
            // A null original state means this context does not track the entity, for example one
            // built by the caller or loaded by another context.
            if (currentDataContext.GetTable<T>().GetOriginalEntityState(entity) == null)
            {
                if (this.currentDataContext.DeferredLoadingEnabled)
                {
                    DetachEntityReferences(entity);
                }

                currentDataContext.GetTable<T>().Attach(entity);
                // KeepCurrentValues loads database values as the originals but keeps the entity's
                // own values, so the differences are submitted as updates.
                currentDataContext.Refresh(RefreshMode.KeepCurrentValues, entity);
            }

            try
            {
                // ContinueOnConflict gathers every conflicting row instead of stopping at the
                // first.
                currentDataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
            }
            catch (ChangeConflictException)
            {
                // KeepChanges keeps the values this context changed and takes database values for
                // the rest; a conflict on the retry propagates to the caller.
                currentDataContext.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);
                currentDataContext.SubmitChanges();
            }
        }

        public void Delete(T entity)
        {
            // Same attach-and-refresh step as Update, so DeleteOnSubmit gets a tracked entity.
            if (currentDataContext.GetTable<T>().GetOriginalEntityState(entity) == null)
            {
                if (this.currentDataContext.DeferredLoadingEnabled)
                {
                    DetachEntityReferences(entity);
                }

                currentDataContext.GetTable<T>().Attach(entity);
                currentDataContext.Refresh(RefreshMode.KeepCurrentValues, entity);
            }

            currentDataContext.GetTable<T>().DeleteOnSubmit(entity);
            currentDataContext.SubmitChanges();
        }

        /// <summary>
        /// Uses reflection on the non-public instance fields of the entity's runtime type, picking
        /// them by whether the field type's name contains "EntityRef" or "EntitySet".
        /// </summary>
        private void DetachEntityReferences(T entity)
        {
            FieldInfo[] arrFieldInfo = entity.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic);

            foreach (FieldInfo fieldInfo in arrFieldInfo)
            {
                if (fieldInfo.FieldType.ToString().Contains("EntityRef") && (fieldInfo.GetValue(entity) != null))
                {
                    fieldInfo.SetValue(entity, null);
                }

                if (fieldInfo.FieldType.ToString().Contains("EntitySet"))
                {
                    var o = fieldInfo.GetValue(entity);

                    if (o != null)
                    {
                        // Clear is looked up by name and skipped when absent; the same collection
                        // instance is then written back to the field.
                        MethodInfo clearMethod = o.GetType().GetMethod("Clear");

                        if (clearMethod != null)
                        {
                            clearMethod.Invoke(o, null);
                        }

                        fieldInfo.SetValue(entity, o);
                    }
                }
            }
        }

        public IEnumerable<T> ExecutePageSortQuery(string sortExpression, int maximumRows, int startRowIndex, string criteria, string cultureCode, string fallbackCultureCode, params object[] parameters)
        {
            Type type = typeof(T);
            string subSortExpression = "";

            if (sortExpression != null)
            {
                // Accepts one word-character name with an optional " ASC" or " DESC" (one space,
                // upper case); anything else, such as "Name desc", falls through to the key
                // ordering below.
                Match sortExpressionMatch = Regex.Match(sortExpression, @"^(\w+)( ASC| DESC)?$");

                if (sortExpressionMatch.Success)
                {
                    string propertyName = sortExpressionMatch.Groups[1].Captures[0].Value;
                    string sortDirection = "";

                    // Group 2 has a capture only when a direction was given; its value keeps the
                    // leading space, so it can be appended directly.
                    if (sortExpressionMatch.Groups.Count == 3 && sortExpressionMatch.Groups[2].Captures.Count > 0)
                    {
                        sortDirection = sortExpressionMatch.Groups[2].Value;
                    }

                    // The name must match a public property exactly, case included; an unknown
                    // name leaves subSortExpression empty.
                    var firstPropertyInfo = (from p in type.GetProperties() where p.Name == propertyName select p).FirstOrDefault();

                    if (firstPropertyInfo != null)
                    {
                        if (firstPropertyInfo.PropertyType.FullName == "System.Xml.Linq.XElement")
                        {
                            // If the sort expression is a localized value (represented 
                            // as an "nvarchar(MAX)" then we must define our current culture,
                            // our fallback culture and our full fallback culture coalesce query.
                            // We use "nvarchar(MAX)" for sorting because sorting with ntext
                            // fails because ntext is not sortable.
                            string safeCultureCode = Regex.Replace(cultureCode ?? "", @"[^\w\-]", "");
                            // Only word characters and hyphens survive, so "en-US" is kept and
                            // quotes or brackets are removed before the codes go into the XPath
                            // text.
                            string safeFallbackCultureCode = Regex.Replace(fallbackCultureCode ?? "", @"[^\w\-]", "");
                            subSortExpression = propertyName + ".value('concat((/locale/@" + safeCultureCode + ")[1], (/locale/@" + safeFallbackCultureCode + ")[1], (/locale/@en-US)[1])', 'nvarchar(MAX)')" + sortDirection;
                        }
                        else
                        {
                            subSortExpression = propertyName + sortDirection;
                        }
                    }
                }
            }

            if (subSortExpression == "")
            {
                // Without a usable sort expression the rows are numbered by the table's key, so
                // that startRowIndex still skips rows.
                System.Data.Linq.Mapping.MetaDataMember key = currentDataContext.Mapping.GetTable(typeof(T)).RowType.IdentityMembers.FirstOrDefault();

                // Only the first identity member is used; without one there is no RowNumber, no
                // row skipping and no ORDER BY.
                if (key != null)
                {
                    // MappedName is the column name, because the SQL refers to EntityTable
                    // columns, not to properties.
                    subSortExpression = key.MappedName;
                }
            }

            // TOP applies to the outer query after the RowNumber filter: maximumRows 10 with
            // startRowIndex 20 returns RowNumber 21 to 30.
            string maximumRowsSql = maximumRows > 0 ? "TOP " + maximumRows.ToString() : "";
            string sql = "SELECT " + maximumRowsSql + " * FROM ( SELECT ";

            if (subSortExpression != "")
            {
                sql += @"ROW_NUMBER() OVER (ORDER BY EntityTable." + subSortExpression + ") AS RowNumber, ";
            }

            // criteria is appended verbatim after the table alias, so it must supply its own
            // keyword such as WHERE and refer to parameters as {0}, {1} in ExecuteQuery style.
            sql += @"EntityTable.* FROM " + currentDataContext.Mapping.GetTable(typeof(T)).TableName + " AS EntityTable " + criteria + ") AS PageSort";

            if (startRowIndex > 0 && subSortExpression != "")
            {
                // startRowIndex is zero-based while ROW_NUMBER starts at 1, hence the "1 +".
                sql += @" WHERE PageSort.RowNumber >= 1 + " + startRowIndex.ToString();
            }

            if (subSortExpression != "")
            {
                sql += @" ORDER BY PageSort.RowNumber";
            }

            return currentDataContext.ExecuteQuery<T>(sql, parameters);
        }

        public IEnumerable<T> ExecuteLargeParameterQuery(IQueryable<T> q)
        {
            // GetCommand only translates q; below 2100 parameters q itself is returned still
            // deferred.
            DbCommand command = CurrentDataContext.GetCommand(q);

            // $$ Too many SQL parameters cause errors.
            if (command.Parameters.Count >= 2100)
            {
                // We parse e.CommandText to remove ///@p0/// parameters and apply their representing value directly
                // into the sql statement. This allows for example IN ( @p0 ), we can also rid ourselves of the 
                // maximum of 2100 parameters issue by parsing here. Note that its a structure of single quote
                // wrapped values that we compare our parameters against because our entire dynamic controller
                // system user @p named parameters that are single quote wrapped for numbers etc.
                string commandTextFix = command.CommandText;
                // Maps each parameter name to the SQL literal that replaces it.
                Dictionary<string, string> parameterLiterals = new Dictionary<string, string>();

                foreach (var commandParameter in command.Parameters.OfType<DbParameter>())
                {
                    string literal;
                    // $$ Type safety is paramount, below we need to replace the parameter values using a single 
                    // quote wrapped (or not in the case of numeric values) string, if we do not and instead
                    // use the default .ToString() then we will get a type cast error because of the culture
                    // used, the s notation below (3000000000000.2939292) requires InvariantCulture.
                    if (commandParameter.DbType == System.Data.DbType.Boolean)
                    {
                        // Booleans become 1 or 0, unquoted.
                        literal = ((bool)commandParameter.Value == true ? "1" : "0");
                    }
                    else if (commandParameter.DbType == System.Data.DbType.Date || commandParameter.DbType == System.Data.DbType.DateTime || commandParameter.DbType == System.Data.DbType.DateTime2 || commandParameter.DbType == System.Data.DbType.DateTimeOffset || commandParameter.DbType == System.Data.DbType.Time)
                    {
                        // Dates are written quoted with milliseconds and no offset, independent of
                        // the current culture.
                        literal = @"'" + ((DateTime)commandParameter.Value).ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
                    }
                    else if (commandParameter.DbType == System.Data.DbType.AnsiString || commandParameter.DbType == System.Data.DbType.String)
                    {
                        // Strings are escaped by SanitizeSQLParameter and then wrapped in single
                        // quotes.
                        literal = @"'" + SanitizeSQLParameter((string)commandParameter.Value) + "'";
                    }
                    else if (commandParameter.DbType == System.Data.DbType.Byte || commandParameter.DbType == System.Data.DbType.Decimal || commandParameter.DbType == System.Data.DbType.Double || commandParameter.DbType == System.Data.DbType.Int16 || commandParameter.DbType == System.Data.DbType.Int32 || commandParameter.DbType == System.Data.DbType.Int64 || commandParameter.DbType == System.Data.DbType.SByte || commandParameter.DbType == System.Data.DbType.Single || commandParameter.DbType == System.Data.DbType.UInt16 || commandParameter.DbType == System.Data.DbType.UInt32 || commandParameter.DbType == System.Data.DbType.UInt64)
                    {
                        // Numbers go through double and InvariantCulture, so 1234.5m becomes
                        // 1234.5 with a dot under any culture.
                        literal = @"" + Convert.ToDouble(commandParameter.Value).ToString(CultureInfo.InvariantCulture);
                    }
                    else if (commandParameter.DbType == System.Data.DbType.Guid)
                    {
                        // The "D" format gives the hyphenated 32-digit form the database parses.
                        literal = @"'" + ((Guid)commandParameter.Value).ToString("D") + "'";
                    }
                    else
                    {
                        literal = @"'" + SanitizeSQLParameter(commandParameter.Value.ToString()) + "'";
                    }

                    // The indexer overwrites rather than throwing if a name repeats.
                    parameterLiterals[commandParameter.ParameterName] = literal;
                }

                // All parameters are replaced in a single pass over the original command text so that
                // inserted values are never scanned again.
                if (parameterLiterals.Count > 0)
                {
                    // Longer names come first and (?!\d) forbids a following digit, so @p1 never
                    // matches inside @p12 and @p12 is replaced whole.
                    string parameterPattern = "(" + string.Join("|", parameterLiterals.Keys.OrderByDescending(k => k.Length).Select(k => Regex.Escape(k))) + @")(?!\d)";
                    // Each match is looked up by its exact captured name.
                    commandTextFix = Regex.Replace(commandTextFix, parameterPattern, m => parameterLiterals[m.Groups[1].Value]);
                }

                return CurrentDataContext.ExecuteQuery<T>(commandTextFix);
            }
            else
            {
                return q;
            }
        }

        /// <summary>
        /// Turns char(39) and char(0x27) into a single quote and char(34) and char(0x22) into a
        /// double quote, case-insensitively with optional spaces and leading zeros, then doubles
        /// both quote kinds. Example: "O'Brien" becomes "O''Brien"; "CHAR( 039 )" becomes "''".
        /// Null returns null.
        /// </summary>
        public string SanitizeSQLParameter(string param)
        {
            if (param == null)
            {
                return null;
            }

            param = Regex.Replace(param, @"char\s*\(\s*0*39\s*\)", "'", RegexOptions.IgnoreCase);
            param = Regex.Replace(param, @"char\s*\(\s*0x0*27\s*\)", "'", RegexOptions.IgnoreCase);
            param = Regex.Replace(param, @"char\s*\(\s*0*34\s*\)", "\"", RegexOptions.IgnoreCase);
            param = Regex.Replace(param, @"char\s*\(\s*0x0*22\s*\)", "\"", RegexOptions.IgnoreCase);

            return param.Replace("'", "''").Replace("\"", "\"\"");
        }

        /// <summary>
        /// Exposes the context every method in this class uses, so callers can run their own
        /// queries against the same tracking state.
        /// </summary>
        public DataContext CurrentDataContext
        {
            get { return this.currentDataContext; }
        }
    }
}
