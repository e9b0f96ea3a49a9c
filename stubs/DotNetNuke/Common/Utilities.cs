// Stands in for the DNN platform (a plain stand-in): DotNetNuke.Common.Utilities (DataCache over HttpRuntime.Cache, HtmlUtils, Null).
using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Caching;
using DotNetNuke.Services.Cache;

namespace DotNetNuke.Common.Utilities
{
    public class DataCache
    {
        /// <summary>
        /// This stub keeps entries directly in HttpRuntime.Cache under the key as given, whereas
        /// DNN's DataCache passes them through its configured caching provider.
        /// </summary>
        private static Cache Store
        {
            get { return HttpRuntime.Cache; }
        }

        public static object GetCache(string CacheKey)
        {
            return string.IsNullOrEmpty(CacheKey) ? null : Store.Get(CacheKey);
        }

        public static TObject GetCache<TObject>(string CacheKey)
        {
            object value = GetCache(CacheKey);
            return value is TObject ? (TObject)value : default(TObject);
        }

        public static void SetCache(string CacheKey, object objObject)
        {
            SetCache(CacheKey, objObject, (DNNCacheDependency)null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
        }

        public static void SetCache(string CacheKey, object objObject, TimeSpan SlidingExpiration)
        {
            SetCache(CacheKey, objObject, (DNNCacheDependency)null, Cache.NoAbsoluteExpiration, SlidingExpiration, CacheItemPriority.Normal, null);
        }

        public static void SetCache(string CacheKey, object objObject, DateTime AbsoluteExpiration)
        {
            SetCache(CacheKey, objObject, (DNNCacheDependency)null, AbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
        }

        public static void SetCache(string CacheKey, object objObject, DNNCacheDependency objDependency)
        {
            SetCache(CacheKey, objObject, objDependency, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
        }

        public static void SetCache(string CacheKey, object objObject, DNNCacheDependency objDependency, DateTime AbsoluteExpiration, TimeSpan SlidingExpiration, CacheItemPriority Priority, CacheItemRemovedCallback OnRemoveCallback)
        {
            if (string.IsNullOrEmpty(CacheKey)) return;
            if (objObject == null)
            {
                RemoveCache(CacheKey);
                return;
            }
            // The cache takes one kind of expiry only.
            if (AbsoluteExpiration != Cache.NoAbsoluteExpiration && SlidingExpiration != Cache.NoSlidingExpiration) SlidingExpiration = Cache.NoSlidingExpiration;
            // Mono's cache fails to replace an entry (its expiry and LRU lists lose the old node), so the old entry goes
            // first; replacing removes it all the same.
            Store.Remove(CacheKey);
            Store.Insert(CacheKey, objObject, objDependency == null ? null : objDependency.CacheDependency, AbsoluteExpiration, SlidingExpiration, Priority, OnRemoveCallback);
        }

        public static void RemoveCache(string CacheKey)
        {
            if (!string.IsNullOrEmpty(CacheKey)) Store.Remove(CacheKey);
        }

        /// <summary>Drops what is cached for one user (the stand-in caches users under "UserInfo_{portal}_{name}").</summary>
        public static void ClearUserCache(int PortalId, string username)
        {
            if (!string.IsNullOrEmpty(username)) RemoveCache("UserInfo_" + PortalId + "_" + username);
        }
    }

    public class HtmlUtils
    {
        private static readonly Regex Tags = new Regex("<[^>]*>", RegexOptions.Compiled);
        private static readonly Regex Blocks = new Regex(@"<(script|style)[^>]*>.*?</\1\s*>", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Spaces = new Regex(@"\s+", RegexOptions.Compiled);
        private static readonly Regex Punctuation = new Regex(@"[^\w\s]", RegexOptions.Compiled);

        /// <summary>Removes the markup (and, when asked, the punctuation) and collapses white space.</summary>
        public static string Clean(string HTML, bool RemovePunctuation)
        {
            if (string.IsNullOrEmpty(HTML)) return string.Empty;
            string text = Tags.Replace(Blocks.Replace(HTML, " "), " ");
            text = HttpUtility.HtmlDecode(text);
            if (RemovePunctuation) text = Punctuation.Replace(text, " ");
            return Spaces.Replace(text, " ").Trim();
        }

        /// <summary>Turns HTML into plain text, line breaks kept for br, p, div and li.</summary>
        public static string ConvertToText(string sourceText)
        {
            if (string.IsNullOrEmpty(sourceText)) return string.Empty;
            string text = Blocks.Replace(sourceText, string.Empty);
            text = Regex.Replace(text, @"<\s*br\s*/?\s*>|</\s*(p|div|li|h[1-6]|tr)\s*>", "\n", RegexOptions.IgnoreCase);
            text = Tags.Replace(text, string.Empty);
            text = HttpUtility.HtmlDecode(text);
            text = Regex.Replace(text, @"[ \t\r\f]+", " ");
            text = Regex.Replace(text, @" ?\n ?", "\n");
            return Regex.Replace(text, @"\n{3,}", "\n\n").Trim();
        }

        public static string Shorten(string txt, int length, string suffix)
        {
            if (txt == null || txt.Length <= length) return txt;
            return txt.Substring(0, length) + suffix;
        }
    }

    public class Null
    {
        public static int NullInteger
        {
            get { return -1; }
        }

        public static DateTime NullDate
        {
            get { return DateTime.MinValue; }
        }

        public static string NullString
        {
            get { return string.Empty; }
        }

        public static bool NullBoolean
        {
            get { return false; }
        }
    }
}
