// Stands in for the DNN platform (a plain stand-in): DotNetNuke.Services.Localization, texts read from .resx files
// (the module's App_LocalResources, else null as DNN does).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Caching;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.ComponentModel;
using DotNetNuke.Entities.Portals;
using DotNetNuke.StandIn;

namespace DotNetNuke.Services.Localization
{
    public class Locale
    {
        public int KeyID { get; set; }
        public string Code { get; set; }
        public string Text { get; set; }
        public string Fallback { get; set; }
    }

    public interface ILocaleController
    {
        Locale GetCurrentLocale(int PortalId);
        Locale GetDefaultLocale(int portalId);
        Locale GetLocale(string code);
        Locale GetLocale(int portalID, string code);
        Dictionary<string, Locale> GetLocales(int portalID);
    }

    public class LocaleController : ComponentBase<ILocaleController, LocaleController>, ILocaleController
    {
        /// <summary>Languages the host enabled; without any, the portal's default language alone.</summary>
        public static readonly List<Locale> Locales = new List<Locale>();

        private static Locale Make(string code)
        {
            CultureInfo culture;
            try { culture = CultureInfo.GetCultureInfo(code); } catch (CultureNotFoundException) { culture = CultureInfo.InvariantCulture; }
            return new Locale { Code = code, Text = culture.NativeName, Fallback = Localization.SystemLocale };
        }

        public Dictionary<string, Locale> GetLocales(int portalID)
        {
            List<Locale> locales;
            lock (Locales) locales = Locales.ToList();
            if (locales.Count == 0)
            {
                var portal = Site.GetPortal(portalID);
                locales.Add(Make(portal != null && !string.IsNullOrEmpty(portal.DefaultLanguage) ? portal.DefaultLanguage : Localization.SystemLocale));
            }
            var result = new Dictionary<string, Locale>(StringComparer.OrdinalIgnoreCase);
            foreach (var locale in locales) result[locale.Code] = locale;
            return result;
        }

        public Locale GetLocale(string code)
        {
            Locale locale;
            return GetLocales(Site.DefaultPortalId).TryGetValue(code ?? string.Empty, out locale) ? locale : null;
        }

        public Locale GetLocale(int portalID, string code)
        {
            Locale locale;
            return GetLocales(portalID).TryGetValue(code ?? string.Empty, out locale) ? locale : null;
        }

        public Locale GetDefaultLocale(int portalId)
        {
            var portal = Site.GetPortal(portalId);
            string code = portal != null && !string.IsNullOrEmpty(portal.DefaultLanguage) ? portal.DefaultLanguage : Localization.SystemLocale;
            return GetLocale(portalId, code) ?? Make(code);
        }

        public Locale GetCurrentLocale(int PortalId)
        {
            return GetLocale(PortalId, Thread.CurrentThread.CurrentCulture.Name) ?? GetDefaultLocale(PortalId);
        }
    }

    public class Localization
    {
        public const string LocalResourceDirectory = "App_LocalResources";
        public const string ApplicationResourceDirectory = "~/App_GlobalResources";

        public static string GlobalResourceFile
        {
            get { return ApplicationResourceDirectory + "/GlobalResources.resx"; }
        }

        public static string SharedResourceFile
        {
            get { return ApplicationResourceDirectory + "/SharedResources.resx"; }
        }

        public static string SystemLocale
        {
            get { return "en-US"; }
        }

        public static string CurrentCulture
        {
            get { return Thread.CurrentThread.CurrentUICulture.Name; }
        }

        /// <summary>The text of a key in the shared, then the global resources.</summary>
        public static string GetString(string key)
        {
            return GetString(key, SharedResourceFile) ?? GetString(key, GlobalResourceFile);
        }

        public static string GetString(string key, string resourceFileRoot)
        {
            return GetString(key, resourceFileRoot, null);
        }

        /// <summary>The text of the key (".Text" added when it has no dot) in resourceFileRoot[.culture].resx; null when absent.</summary>
        public static string GetString(string key, string resourceFileRoot, string language)
        {
            if (string.IsNullOrEmpty(key)) return null;
            if (key.IndexOf('.') < 0) key += ".Text";
            if (string.IsNullOrEmpty(resourceFileRoot)) resourceFileRoot = GlobalResourceFile;
            string root = resourceFileRoot.EndsWith(".resx", StringComparison.OrdinalIgnoreCase) ? resourceFileRoot.Substring(0, resourceFileRoot.Length - 5) : resourceFileRoot;
            string culture = string.IsNullOrEmpty(language) ? CurrentCulture : language;
            var candidates = new List<string>();
            if (!string.IsNullOrEmpty(culture))
            {
                candidates.Add(root + "." + culture + ".resx");
                if (culture.Contains("-")) candidates.Add(root + "." + culture.Split('-')[0] + ".resx");
            }
            candidates.Add(root + ".resx");
            // Only the culture, its neutral culture and the plain file are tried. DNN also looks
            // in portal-specific and host-specific override files before these.
            foreach (string file in candidates)
            {
                var texts = Load(file);
                string text;
                if (texts != null && texts.TryGetValue(key, out text)) return text;
            }
            return null;
        }

        /// <summary>The data entries of a .resx file, cached until the file changes; null when there is no such file.</summary>
        private static Dictionary<string, string> Load(string virtualFile)
        {
            string path;
            try { path = Site.MapPath(virtualFile); } catch (Exception) { return null; }
            if (path == null || !File.Exists(path)) return null;
            string cacheKey = "StandIn.Resx:" + path;
            var cached = HttpRuntime.Cache.Get(cacheKey) as Dictionary<string, string>;
            if (cached != null) return cached;
            var texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var data in XDocument.Load(path).Root.Elements("data"))
            {
                var name = (string)data.Attribute("name");
                if (name != null) texts[name] = (string)data.Element("value") ?? string.Empty;
            }
            HttpRuntime.Cache.Insert(cacheKey, texts, new CacheDependency(path));
            return texts;
        }

        /// <summary>Localizes the grid's column headers from "{HeaderText}.Header" keys.</summary>
        public static void LocalizeGridView(ref GridView gridView, string resourceFile)
        {
            foreach (DataControlField column in gridView.Columns)
            {
                if (string.IsNullOrEmpty(column.HeaderText)) continue;
                string text = GetString(column.HeaderText + ".Header", resourceFile);
                if (!string.IsNullOrEmpty(text)) column.HeaderText = text;
            }
        }
    }
}
