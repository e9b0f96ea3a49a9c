// Stands in for the DNN platform (a plain stand-in): DotNetNuke.Services.Search (documents kept in the site store,
// searched by key words), .Sitemap and .Tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Services.Search.Entities;
using DotNetNuke.StandIn;

namespace DotNetNuke.Services.Search.Entities
{
    public class SearchDocumentToDelete
    {
        public SearchDocumentToDelete()
        {
            ModuleId = -1;
            PortalId = -1;
            TabId = -1;
            NumericKeys = new Dictionary<string, int>();
        }

        public string UniqueKey { get; set; }
        public int PortalId { get; set; }
        public int TabId { get; set; }
        public int ModuleId { get; set; }
        public int ModuleDefId { get; set; }
        public int SearchTypeId { get; set; } = 1;
        public string CultureCode { get; set; }
        public IDictionary<string, int> NumericKeys { get; set; }
    }

    public class SearchDocument : SearchDocumentToDelete
    {
        public SearchDocument()
        {
            Tags = new string[0];
            IsActive = true;
        }

        public string Title { get; set; }
        public string Description { get; set; }
        public string Body { get; set; }
        public string Url { get; set; }
        public DateTime ModifiedTimeUtc { get; set; }
        public bool IsActive { get; set; }
        public int AuthorUserId { get; set; }
        public IEnumerable<string> Tags { get; set; }
    }

    public class SearchResult : SearchDocument
    {
        public float Score { get; set; }
        public string DisplayScore { get; set; }
    }

    public class SearchQuery
    {
        public SearchQuery()
        {
            PageIndex = 1;
            PageSize = 10;
            PortalIds = new List<int>();
            SearchTypeIds = new List<int>();
            ModuleDefIds = new List<int>();
        }

        public string KeyWords { get; set; }
        public string CultureCode { get; set; }
        public IEnumerable<int> PortalIds { get; set; }
        public IEnumerable<int> SearchTypeIds { get; set; }
        public IEnumerable<int> ModuleDefIds { get; set; }
        public int ModuleId { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public bool WildCardSearch { get; set; }
    }

    public class SearchResults
    {
        public SearchResults()
        {
            Results = new List<SearchResult>();
        }

        public int TotalHits { get; set; }
        public IList<SearchResult> Results { get; set; }
    }
}

namespace DotNetNuke.Services.Search.Controllers
{
    public interface ISearchController
    {
        SearchResults ModuleSearch(SearchQuery searchQuery);
    }

    public class SearchController : ServiceLocator<ISearchController, SearchController>, ISearchController
    {
        /// <summary>Puts documents in the index, replacing those with the same module and unique key
        /// (the host gives it what ModuleSearchBase.GetModifiedSearchDocuments returns).</summary>
        public static void AddSearchDocuments(IEnumerable<SearchDocument> documents)
        {
            lock (Site.SyncRoot)
                foreach (var document in documents)
                {
                    if (document.ModuleDefId <= 0 && document.ModuleId >= 0)
                    {
                        var module = Site.Modules.FirstOrDefault(m => m.ModuleID == document.ModuleId);
                        if (module != null) document.ModuleDefId = module.ModuleDefID;
                    }
                    Site.SearchDocuments.RemoveAll(d => d.ModuleId == document.ModuleId && d.UniqueKey == document.UniqueKey && d.CultureCode == document.CultureCode);
                    if (document.IsActive) Site.SearchDocuments.Add(document);
                }
        }

        private static int Count(string text, string word, bool wildCard)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            string pattern = wildCard ? @"\b" + Regex.Escape(word) : @"\b" + Regex.Escape(word) + @"\b";
            return Regex.Matches(text, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Count;
        }

        /// <summary>Documents holding every key word (in title, description, body or tags), best first; title hits count more.</summary>
        public SearchResults ModuleSearch(SearchQuery searchQuery)
        {
            var words = (searchQuery.KeyWords ?? string.Empty).Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(w => w.Trim('"', '*')).Where(w => w.Length > 0).ToList();
            var results = new List<SearchResult>();
            if (words.Count == 0) return new SearchResults();
            List<SearchDocument> documents;
            lock (Site.SyncRoot) documents = Site.SearchDocuments.ToList();
            var portals = (searchQuery.PortalIds ?? new int[0]).ToList();
            var definitions = (searchQuery.ModuleDefIds ?? new int[0]).ToList();
            var types = (searchQuery.SearchTypeIds ?? new int[0]).ToList();
            foreach (var document in documents)
            {
                if (portals.Count > 0 && !portals.Contains(document.PortalId)) continue;
                if (definitions.Count > 0 && !definitions.Contains(document.ModuleDefId)) continue;
                if (types.Count > 0 && !types.Contains(document.SearchTypeId)) continue;
                if (searchQuery.ModuleId > 0 && document.ModuleId != searchQuery.ModuleId) continue;
                if (!string.IsNullOrEmpty(searchQuery.CultureCode) && !string.IsNullOrEmpty(document.CultureCode) && !string.Equals(document.CultureCode, searchQuery.CultureCode, StringComparison.OrdinalIgnoreCase)) continue;
                // This stub scores each document by counting key-word matches, with each title hit
                // counting three times, and sorts by that score and then by newest change. DNN
                // instead ranks search results by the score from its Lucene index.
                float score = 0;
                bool all = true;
                foreach (string word in words)
                {
                    int title = Count(document.Title, word, searchQuery.WildCardSearch);
                    int rest = Count(document.Description, word, searchQuery.WildCardSearch) + Count(document.Body, word, searchQuery.WildCardSearch)
                               + (document.Tags ?? new string[0]).Sum(t => Count(t, word, searchQuery.WildCardSearch));
                    if (title + rest == 0) { all = false; break; }
                    score += 3 * title + rest;
                }
                if (!all) continue;
                results.Add(new SearchResult
                {
                    UniqueKey = document.UniqueKey, PortalId = document.PortalId, TabId = document.TabId, ModuleId = document.ModuleId, ModuleDefId = document.ModuleDefId,
                    SearchTypeId = document.SearchTypeId, CultureCode = document.CultureCode, NumericKeys = document.NumericKeys, Title = document.Title,
                    Description = document.Description, Body = document.Body, Url = document.Url, ModifiedTimeUtc = document.ModifiedTimeUtc,
                    IsActive = document.IsActive, AuthorUserId = document.AuthorUserId, Tags = document.Tags, Score = score,
                    DisplayScore = score.ToString("0.0", CultureInfo.InvariantCulture)
                });
            }
            var sorted = results.OrderByDescending(r => r.Score).ThenByDescending(r => r.ModifiedTimeUtc).ToList();
            int pageSize = searchQuery.PageSize > 0 ? searchQuery.PageSize : sorted.Count;
            return new SearchResults { TotalHits = sorted.Count, Results = sorted.Skip(Math.Max(searchQuery.PageIndex - 1, 0) * pageSize).Take(pageSize).ToList() };
        }
    }
}

namespace DotNetNuke.Services.Sitemap
{
    public enum SitemapChangeFrequency
    {
        Always,
        Hourly,
        Daily,
        Weekly,
        Monthly,
        Yearly,
        Never
    }

    public class SitemapUrl
    {
        public string Url { get; set; }
        public DateTime LastModified { get; set; }
        public SitemapChangeFrequency ChangeFrequency { get; set; }
        public float Priority { get; set; }
    }

    public abstract class SitemapProvider
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; } = true;
        public bool OverridePriority { get; set; }
        public float Priority { get; set; }

        public abstract List<SitemapUrl> GetUrls(int portalId, PortalSettings ps, string version);
    }
}

namespace DotNetNuke.Services.Tokens
{
    public enum Scope
    {
        NoSettings = 0,
        Configuration = 1,
        DefaultSettings = 2,
        SystemMessages = 3,
        Debug = 4
    }

    public enum CacheLevel : byte
    {
        notCacheable = 0,
        secureforCaching = 1,
        fullyCacheable = 2
    }

    public interface IPropertyAccess
    {
        string GetProperty(string propertyName, string format, CultureInfo formatProvider, UserInfo accessingUser, Scope accessLevel, ref bool propertyNotFound);
        CacheLevel Cacheability { get; }
    }

    public class PropertyAccess
    {
        /// <summary>Puts the value in the format ("{0}"-style, or the format with the value appended when it has no placeholder).</summary>
        public static string FormatString(string value, string format)
        {
            if (string.IsNullOrEmpty(format)) return value;
            if (string.IsNullOrEmpty(value)) return string.Empty;
            return format.Contains("{0") ? string.Format(format, value) : format + value;
        }
    }

    /// <summary>Reads public properties of an object by name (the user, the portal, ...).</summary>
    public class ReflectionPropertyAccess : IPropertyAccess
    {
        private readonly object source;

        public ReflectionPropertyAccess(object source)
        {
            this.source = source;
        }

        public CacheLevel Cacheability
        {
            get { return CacheLevel.notCacheable; }
        }

        public string GetProperty(string propertyName, string format, CultureInfo formatProvider, UserInfo accessingUser, Scope accessLevel, ref bool propertyNotFound)
        {
            var property = source == null ? null : source.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null || property.GetIndexParameters().Length > 0)
            {
                propertyNotFound = true;
                return string.Empty;
            }
            object value = property.GetValue(source, null);
            if (value == null) return string.Empty;
            var formattable = value as IFormattable;
            if (formattable != null && !string.IsNullOrEmpty(format)) return formattable.ToString(format, formatProvider);
            return PropertyAccess.FormatString(value.ToString(), format);
        }
    }

    /// <summary>The current date and time ([date:...], [datetime:now|format]).</summary>
    public class DateTimePropertyAccess : IPropertyAccess
    {
        public CacheLevel Cacheability
        {
            get { return CacheLevel.notCacheable; }
        }

        public string GetProperty(string propertyName, string format, CultureInfo formatProvider, UserInfo accessingUser, Scope accessLevel, ref bool propertyNotFound)
        {
            DateTime now = DateTime.Now;
            switch (propertyName.ToLowerInvariant())
            {
                case "current":
                case "now":
                    return now.ToString(string.IsNullOrEmpty(format) ? "D" : format, formatProvider);
                case "utc":
                    return now.ToUniversalTime().ToString(string.IsNullOrEmpty(format) ? "D" : format, formatProvider);
                case "ticks":
                    return now.Ticks.ToString(CultureInfo.InvariantCulture);
                default:
                    propertyNotFound = true;
                    return string.Empty;
            }
        }
    }

    public abstract class BaseTokenReplace
    {
        /// <summary>[object:property], [object:property|format] and [object:property|format|if-empty].</summary>
        protected static readonly Regex TokenizerRegex = new Regex(
            @"\[(?<object>[^\]\[:\|]+):(?<property>[^\]\[\|]+)(?:\|(?<format>[^\]\[\|]*))?(?:\|(?<ifEmpty>[^\]\[]*))?\]",
            RegexOptions.Compiled);

        protected CultureInfo FormatProvider
        {
            get { return CultureInfo.CurrentCulture; }
        }

        protected virtual string ReplaceTokens(string sourceText)
        {
            if (string.IsNullOrEmpty(sourceText)) return sourceText ?? string.Empty;
            return TokenizerRegex.Replace(sourceText, match =>
            {
                string value = replacedTokenValue(match.Groups["object"].Value, match.Groups["property"].Value, match.Groups["format"].Value);
                if (value == null) return match.Value;
                if (value.Length == 0 && match.Groups["ifEmpty"].Success) return match.Groups["ifEmpty"].Value;
                return value;
            });
        }

        /// <summary>The token's value; null leaves the token as it was.</summary>
        protected abstract string replacedTokenValue(string objectName, string propertyName, string format);
    }

    public abstract class BaseCustomTokenReplace : BaseTokenReplace
    {
        protected BaseCustomTokenReplace()
        {
            PropertySource = new Dictionary<string, IPropertyAccess>(StringComparer.OrdinalIgnoreCase);
            CurrentAccessLevel = Scope.DefaultSettings;
        }

        protected Dictionary<string, IPropertyAccess> PropertySource { get; private set; }

        public UserInfo AccessingUser { get; set; }
        public bool DebugMessages { get; set; }
        public Scope CurrentAccessLevel { get; set; }

        protected override string replacedTokenValue(string objectName, string propertyName, string format)
        {
            IPropertyAccess source;
            if (!PropertySource.TryGetValue(objectName.ToLowerInvariant(), out source)) return null;
            bool notFound = false;
            string value = source.GetProperty(propertyName, format, FormatProvider, AccessingUser, CurrentAccessLevel, ref notFound);
            if (notFound) return DebugMessages ? "Error accessing [" + objectName + ":" + propertyName + "], property not found." : string.Empty;
            return value ?? string.Empty;
        }
    }

    /// <summary>Replaces tokens of the portal, the user, the module and the date; subclasses add their own sources.</summary>
    public class TokenReplace : BaseCustomTokenReplace
    {
        public TokenReplace() : this(Scope.DefaultSettings)
        {
        }

        public TokenReplace(Scope accessLevel)
        {
            CurrentAccessLevel = accessLevel;
            ModuleId = -1;
            var settings = PortalSettings.Current;
            if (settings != null) PropertySource["portal"] = new ReflectionPropertyAccess(settings);
            if (settings != null && settings.ActiveTab != null) PropertySource["tab"] = new ReflectionPropertyAccess(settings.ActiveTab);
            PropertySource["date"] = new DateTimePropertyAccess();
            PropertySource["datetime"] = new DateTimePropertyAccess();
        }

        public int ModuleId { get; set; }

        /// <summary>Replaces the tokens of the environment (portal, tab, user, module, date).</summary>
        public string ReplaceEnvironmentTokens(string sourceText)
        {
            return ReplaceTokens(sourceText);
        }

        /// <summary>Adds the accessing user's and the module's sources, then replaces the tokens.</summary>
        protected override string ReplaceTokens(string sourceText)
        {
            if (AccessingUser != null)
            {
                PropertySource["user"] = new ReflectionPropertyAccess(AccessingUser);
                PropertySource["profile"] = new ProfilePropertyAccess(AccessingUser);
            }
            if (ModuleId >= 0)
            {
                var module = Site.GetModule(ModuleId);
                if (module != null) PropertySource["module"] = new ReflectionPropertyAccess(module);
            }
            return base.ReplaceTokens(sourceText);
        }

        private class ProfilePropertyAccess : IPropertyAccess
        {
            private readonly UserInfo user;

            public ProfilePropertyAccess(UserInfo user)
            {
                this.user = user;
            }

            public CacheLevel Cacheability
            {
                get { return CacheLevel.notCacheable; }
            }

            public string GetProperty(string propertyName, string format, CultureInfo formatProvider, UserInfo accessingUser, Scope accessLevel, ref bool propertyNotFound)
            {
                var property = user.Profile.GetProperty(propertyName);
                if (property == null)
                {
                    propertyNotFound = true;
                    return string.Empty;
                }
                return PropertyAccess.FormatString(property.PropertyValue, format);
            }
        }
    }
}
