/*
 * Stores per-session key/value pairs in one of four back ends, chosen by the "SessionProvider" app
 * setting on every call: a database table holding a Base64 binary-serialized dictionary, the
 * process-wide MemoryCache, the DNN data cache, or ASP.NET session state itself. Every GetValue
 * and SetValue overload ends in the two-ID form, which uses the current request's session ID when
 * none is given. The table back end keeps the dictionary in HttpContext.Items for the rest of the
 * request, so a read after a write in the same request sees the new values without another query.
 * In the session-state back end, a session other than the current one is reached through the
 * session module's private store by reflection, with a wait while another request holds its lock.
 */
namespace Fenrotor.Dnn
{
    using DotNetNuke.Data;
    using Fenrotor.Collections.Generic;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Caching;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Security.Permissions;
    using System.Web;
    using System.Web.SessionState;

    public class SessionStore
    {
        private const string SessionProviderAppSettingsKey = "SessionProvider";
        private const string SessionTimeoutAppSettingsKey = "SessionTimeout";
        private const string sessionCacheKey = "Fenrotor.Dnn.Session";
        /// <summary>
        /// Sliding lifetime used by the SetValue overloads that take no TimeSpan; the static
        /// constructor may replace it.
        /// </summary>
        private static TimeSpan defaultSlidingExpiration = TimeSpan.FromMinutes(20);

        private SessionStore() { }

        /// <summary>
        /// Runs once, before the first use of the type. The SessionTimeout setting, in whole
        /// minutes, takes precedence over the current session's timeout; for example, "30" gives 30
        /// minutes. Int32.Parse throws on non-numeric text, which surfaces as a
        /// TypeInitializationException from any member. If neither source exists, the 20 minutes
        /// stay.
        /// </summary>
        static SessionStore()
        {
            if (ConfigurationManager.AppSettings[SessionTimeoutAppSettingsKey] != null)
            {
                defaultSlidingExpiration = TimeSpan.FromMinutes(Int32.Parse(ConfigurationManager.AppSettings[SessionTimeoutAppSettingsKey]));
            }
            else if (HttpContext.Current != null && HttpContext.Current.Session != null)
            {
                defaultSlidingExpiration = TimeSpan.FromMinutes(HttpContext.Current.Session.Timeout);
            }
        }

        public static object GetValue(string key)
        {
            return SessionStore.GetValue(null, key);
        }

        /// <summary>
        /// Reads one key for the given session, or for the current request's session when sessionID
        /// is null or empty. Every back end returns null for a missing session or key, so a stored
        /// null and an absent key look the same.
        /// </summary>
        public static object GetValue(string sessionID, string key)
        {
            if (String.IsNullOrEmpty(sessionID) && HttpContext.Current != null && HttpContext.Current.Session != null)
            {
                sessionID = HttpContext.Current.Session.SessionID;
            }

            // The provider setting is read on each call. Any value other than "table", "cache" or
            // "dnncache", including no setting at all, falls through to ASP.NET session state.
            if (ConfigurationManager.AppSettings[SessionProviderAppSettingsKey] == "table")
            {
                // Try first to get from cache. This is important when the session id is new
                // because the row has not been inserted at the first SetValue trial.
                var values = (SerializableDictionary<string, object>)HttpContext.Current.Items[sessionCacheKey];
                if (values == null)
                {
                    // Rows past ExpirationDate are ignored here but not deleted; the
                    // {databaseOwner} and {objectQualifier} tokens are left for DNN's data
                    // provider to fill in.
                    var query = @"SELECT Value FROM {databaseOwner}[{objectQualifier}Fenrotor_Session] 
                    WHERE SessionID = '"+ sessionID.Replace("'", "''") +"' " +
                        "AND ExpirationDate >= GETUTCDATE()";

                    IDataReader reader = DataProvider.Instance().ExecuteSQL(query);

                    // With no live row, nothing is cached, so each later read in this request
                    // queries again until a SetValue caches a dictionary.
                    if (reader.Read())
                    {
                        // The Value column holds the Base64 text of the BinaryFormatter output
                        // that SetValue writes.
                        using (MemoryStream ms = new MemoryStream(Convert.FromBase64String((string)reader[0])))
                        {
                            BinaryFormatter formatter = new BinaryFormatter();

                            values = (SerializableDictionary<string, object>)formatter.Deserialize(ms);
                            // A deserialized null is cached as an empty dictionary so later reads
                            // in this request skip the query; values itself stays null, so this
                            // call returns null.
                            if (values == null)
                            {
                                HttpContext.Current.Items[sessionCacheKey] = new SerializableDictionary<string, object>();
                            }
                            else
                            {
                                HttpContext.Current.Items[sessionCacheKey] = values;
                            }
                        }
                    }
                }

                if (values == null || !values.ContainsKey(key))
                {
                    return null;
                }
                else
                {
                    return values[key];
                }
            }
            else if (ConfigurationManager.AppSettings[SessionProviderAppSettingsKey] == "cache")
            {
                // Cache entries are keyed "Fenrotor.Dnn.Session|" plus the session ID, so one
                // process-wide cache holds all sessions.
                var values = (SerializableDictionary<string, object>)MemoryCache.Default.Get(sessionCacheKey + "|" + sessionID);

                // A missing or expired cache entry reads as null.
                if (values == null || !values.ContainsKey(key))
                {
                    return null;
                }
                else
                {
                    return values[key];
                }
            }
            else if (ConfigurationManager.AppSettings[SessionProviderAppSettingsKey] == "dnncache")
            {
                // Uses the same key format as the MemoryCache branch, but the entry lives in DNN's
                // DataCache with the lifetime SetValue gives it.
                var values = (SerializableDictionary<string, object>)DotNetNuke.Common.Utilities.DataCache.GetCache(sessionCacheKey + "|" + sessionID);

                if (values == null || !values.ContainsKey(key))
                {
                    return null;
                }
                else
                {
                    return values[key];
                }
            }
            else
            {
                // Session-state back end: the current session is read directly, and any other ID
                // is read through GetForeignSession, but only when
                // SessionStorePermission.HasReflectionPermission is true.
                if (HttpContext.Current.Session == null)
                {
                    return null;
                }
                else if (HttpContext.Current.Session.SessionID == sessionID)
                {
                    return HttpContext.Current.Session[key];
                }
                else if (SessionStorePermission.HasReflectionPermission)
                {
                    var data = GetForeignSession(sessionID);

                    // The session item collection returns null for a key it does not hold.
                    if (data != null)
                        return data.Items[key];
                }

                return null;
            }
        }

        public static T GetValue<T>(string key)
        {
            return SessionStore.GetValue<T>(null, key);
        }

        /// <summary>
        /// Casts the object result. A missing key gives null, which suits reference and nullable
        /// types; for a non-nullable value type T, unboxing null throws a NullReferenceException.
        /// </summary>
        public static T GetValue<T>(string sessionID, string key)
        {
            return (T)GetValue(sessionID, key);
        }

        /// <summary>
        /// Overloads without a TimeSpan use defaultSlidingExpiration, and those without a session
        /// ID target the current session.
        /// </summary>
        public static void SetValue(string key, object value)
        {
            SessionStore.SetValue(null, key, value, defaultSlidingExpiration);
        }

        public static void SetValue(string sessionID, string key, object value)
        {
            SessionStore.SetValue(sessionID, key, value, defaultSlidingExpiration);
        }

        public static void SetValue(string key, object value, TimeSpan slidingExpiration)
        {
            SessionStore.SetValue(null, key, value, slidingExpiration);
        }

        /// <summary>
        /// A text value with its expiration; without it (key, text, expiration) would match both
        /// the (sessionID, key, value) and the (key, value, expiration) forms.
        /// </summary>
        public static void SetValue(string key, string value, TimeSpan slidingExpiration)
        {
            SessionStore.SetValue(null, key, value, slidingExpiration);
        }

        /// <summary>
        /// Writes one key, or removes it when value is null, and renews the session's lifetime by
        /// slidingExpiration in the chosen back end. It does nothing when no session ID is given
        /// and the request has no session.
        /// </summary>
        public static void SetValue(string sessionID, string key, object value, TimeSpan slidingExpiration)
        {
            if (String.IsNullOrEmpty(sessionID) && HttpContext.Current != null && HttpContext.Current.Session != null)
            {
                sessionID = HttpContext.Current.Session.SessionID;
            }

            if (String.IsNullOrEmpty(sessionID))
                return;

            if (ConfigurationManager.AppSettings[SessionProviderAppSettingsKey] == "table")
            {
                // Works on the dictionary cached for this request by GetValue or an earlier
                // SetValue; if there is none yet, an empty one is created and cached.
                var values = (SerializableDictionary<string, object>)HttpContext.Current.Items[sessionCacheKey];
                if (values == null)
                {
                    values = new SerializableDictionary<string, object>();
                    HttpContext.Current.Items[sessionCacheKey] = values;
                }

                // A null value removes the key rather than storing null; the empty catch discards
                // any error from the removal.
                if (value == null)
                {
                    try
                    {
                        if (values.ContainsKey(key))
                            values.Remove(key);
                    }
                    catch { }
                }
                else
                {
                    values[key] = value;
                }

                // Expiration is UTC now plus the sliding window, so 20 minutes at 10:00 UTC gives
                // 10:20; each write pushes it forward, and GetValue compares it with GETUTCDATE().
                var expiration = DateTime.UtcNow + slidingExpiration;
                var serializedValues = "";
                
                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                
                    formatter.Serialize(ms, values);
                
                    serializedValues = Convert.ToBase64String(ms.ToArray());
                }

                // Update-then-insert in one batch: @@ROWCOUNT is 0 when no row has this SessionID,
                // so the first write creates the row. Single quotes are doubled to fit the SQL
                // string literals, and the timestamp format has no fractional seconds.
                var command = @"UPDATE {databaseOwner}[{objectQualifier}Fenrotor_Session] 
                        SET Value = '"+ serializedValues.Replace("'", "''") + "', " +
                        "ExpirationDate = '" + expiration.ToString("yyyy-MM-dd HH:mm:ss") + "' " +
                        "WHERE SessionID = '" + sessionID.Replace("'", "''") + "' " +
                    @"
                    IF (@@ROWCOUNT = 0)
                        INSERT INTO {databaseOwner}[{objectQualifier}Fenrotor_Session] 
                        (SessionID, Value, ExpirationDate) VALUES
                        ('" + sessionID.Replace("'", "''") + "'," +
                           "'" + serializedValues.Replace("'", "''") + "', " +
                           "'" + expiration.ToString("yyyy-MM-dd HH:mm:ss") + "')";

                DataProvider.Instance().ExecuteScript(command);
            }
            else if (ConfigurationManager.AppSettings[SessionProviderAppSettingsKey] == "cache")
            {
                // Reads the dictionary, changes it and stores it again with Set, which restarts
                // the sliding window; NotRemovable keeps memory trimming from evicting the entry,
                // so it leaves the cache only through expiration.
                var cache = MemoryCache.Default;
                var values = (SerializableDictionary<string, object>)cache.Get(sessionCacheKey + "|" + sessionID);

                if (values == null)
                {
                    // A new dictionary is stored only by the Set below.
                    values = new SerializableDictionary<string, object>();
                }
                
                if (value == null)
                {
                    try
                    {
                        if (values.ContainsKey(key))
                            values.Remove(key);
                    }
                    catch { }
                }
                else
                {
                    values[key] = value;
                }

                CacheItemPolicy policy = new CacheItemPolicy();
                policy.Priority = CacheItemPriority.NotRemovable;
                policy.SlidingExpiration = slidingExpiration;

                cache.Set(sessionCacheKey + "|" + sessionID, values, policy, null);
            }
            else if (ConfigurationManager.AppSettings[SessionProviderAppSettingsKey] == "dnncache")
            {
                // The same read, change and store steps as the MemoryCache branch, using DNN's
                // DataCache with no absolute expiration and the given sliding window.
                var values = (SerializableDictionary<string, object>)DotNetNuke.Common.Utilities.DataCache.GetCache(sessionCacheKey + "|" + sessionID);

                if (values == null)
                {
                    values = new SerializableDictionary<string, object>();
                }
                
                if (value == null)
                {
                    try
                    {
                        if (values.ContainsKey(key))
                            values.Remove(key);
                    }
                    catch { }
                }
                else
                {
                    values[key] = value;
                }

                DotNetNuke.Common.Utilities.DataCache.SetCache(sessionCacheKey + "|" + sessionID, values, (DotNetNuke.Services.Cache.DNNCacheDependency)null, System.Web.Caching.Cache.NoAbsoluteExpiration, slidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
            }
            else
            {
                // Session-state back end: the current session is written directly. Another session
                // is loaded with GetForeignSession, changed, and written back by
                // SetForeignSession, which takes its exclusive lock. If the session is not found,
                // nothing is written.
                if (HttpContext.Current.Session.SessionID == sessionID)
                {
                    HttpContext.Current.Session[key] = value;
                }
                else if (SessionStorePermission.HasReflectionPermission)
                {
                    var data = GetForeignSession(sessionID);

                    if (data != null)
                    {
                        data.Items[key] = value;

                        SetForeignSession(sessionID, data);
                    }
                }
            }

            // ASP.NET gives a session that holds no values a new ID on each request; storing any
            // entry keeps the ID stable, and the back ends keyed by session ID depend on that.
            if (HttpContext.Current != null && HttpContext.Current.Session != null)
            {
                HttpContext.Current.Session[sessionCacheKey] = "1";
            }
        }

        /// <summary>
        /// Reads another session's data straight from the session-state provider that the "Session"
        /// module keeps in its private _store field. Returns null when the module or the store is
        /// not found, or when the provider has no such session.
        /// </summary>
        private static SessionStateStoreData GetForeignSession(string sessionID)
        {
            var stateModule = HttpContext.Current.ApplicationInstance.Modules["Session"] as SessionStateModule;
            if (stateModule == null)
                return null;
            
            var store = typeof(SessionStateModule).GetField(
                "_store",
                BindingFlags.NonPublic | BindingFlags.Instance).GetValue(stateModule) as SessionStateStoreProviderBase;
            
            if (store == null)
                return null;

            var getLocked = false;
            var getLockAge = TimeSpan.Zero;
            var getLockOut = new object();
            var getActions = new SessionStateActions();

            // GetItem reads without taking the lock, but reports null data and locked as true
            // while another request holds the item.
            var data = store.GetItem(HttpContext.Current, sessionID, out getLocked, out getLockAge, out getLockOut, out getActions);

            var counter = 0d;
            // Polls every 500 ms while the item stays locked, for up to Server.ScriptTimeout
            // seconds; a timeout of 110 gives at most 220 retries.
            while ((data == null) & (getLocked == true) && counter < HttpContext.Current.ApplicationInstance.Server.ScriptTimeout)
            {
                System.Threading.Thread.Sleep(500);
                counter += 0.5;
                data = store.GetItem(HttpContext.Current, sessionID, out getLocked, out getLockAge, out getLockOut, out getActions);
            }
            // If the item is still locked after the wait, the lock is released with the lock ID
            // from the last GetItem, and the read is tried once more.
            if ((data == null) & (getLocked == true))
            {
                store.ReleaseItemExclusive(HttpContext.Current, sessionID, getLockOut);
                data = store.GetItem(HttpContext.Current, sessionID, out getLocked, out getLockAge, out getLockOut, out getActions);
            }

            return data;
        }

        /// <summary>
        /// Writes data back for another session. It takes the exclusive lock with the same
        /// wait-then-release steps as GetForeignSession, and SetAndReleaseItemExclusive then stores
        /// data and frees the lock. Nothing is written if the item cannot be obtained.
        /// </summary>
        private static void SetForeignSession(string sessionID, SessionStateStoreData data)
        {
            var stateModule = HttpContext.Current.ApplicationInstance.Modules["Session"] as SessionStateModule;
            if (stateModule == null)
                return;
            
            var store = typeof(SessionStateModule).GetField(
                "_store",
                BindingFlags.NonPublic | BindingFlags.Instance).GetValue(stateModule) as SessionStateStoreProviderBase;
            
            if (store == null)
                return;

            var getLocked = false;
            var getLockAge = TimeSpan.Zero;
            var getLockOut = new object();
            var getActions = new SessionStateActions();

            var getData = store.GetItemExclusive(HttpContext.Current, sessionID, out getLocked, out getLockAge, out getLockOut, out getActions);

            var counter = 0d;
            while ((getData == null) & (getLocked == true) && counter < HttpContext.Current.ApplicationInstance.Server.ScriptTimeout)
            {
                System.Threading.Thread.Sleep(500);
                counter += 0.5;
                getData = store.GetItemExclusive(HttpContext.Current, sessionID, out getLocked, out getLockAge, out getLockOut, out getActions);
            }
            if ((getData == null) & (getLocked == true))
            {
                store.ReleaseItemExclusive(HttpContext.Current, sessionID, getLockOut);
                getData = store.GetItemExclusive(HttpContext.Current, sessionID, out getLocked, out getLockAge, out getLockOut, out getActions);
            }

            if (getData != null)
            {
                // newItem is false because the item already exists; the lock ID returned by
                // GetItemExclusive must be passed back for the store to accept the write and
                // release the lock.
                store.SetAndReleaseItemExclusive(HttpContext.Current, sessionID, data, getLockOut, false);
            }
        }
    }
}
