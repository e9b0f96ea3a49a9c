// Stands in for the DNN platform (a plain stand-in): DotNetNuke.Common.Lists, the site's lists (countries, regions).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DotNetNuke.StandIn;

namespace DotNetNuke.Common.Lists
{
    public class ListEntryInfo
    {
        public int EntryID { get; set; }
        public string ListName { get; set; }
        public string Value { get; set; }
        public string Text { get; set; }
        public int ParentID { get; set; }
        /// <summary>"ParentList.ParentValue", e.g. "Country.US" for the regions of a country.</summary>
        public string ParentKey { get; set; }
        public int PortalID { get; set; }
        public int SortOrder { get; set; }

        public string Key
        {
            get { return (string.IsNullOrEmpty(ParentKey) ? string.Empty : ParentKey + ".") + ListName + ":" + Value; }
        }
    }

    public class ListEntryInfoCollection : CollectionBase
    {
        public void Add(ListEntryInfo entry)
        {
            List.Add(entry);
        }

        public ListEntryInfo this[int index]
        {
            get { return (ListEntryInfo)List[index]; }
        }
    }

    public class ListController
    {
        /// <summary>Fills the "Country" list from the cultures .NET knows when the host put none in.</summary>
        private static void EnsureCountries()
        {
            lock (Site.SyncRoot)
            {
                // Unlike DNN, whose ListController reads the Country list from its database, this
                // stub builds one from the specific cultures .NET knows. It does so only while no
                // "Country" entry exists, so regions added first do not stop it.
                if (Site.ListEntries.Any(e => e.ListName == "Country")) return;
                var seen = new HashSet<string>();
                foreach (var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
                {
                    RegionInfo region;
                    try { region = new RegionInfo(culture.Name); } catch (ArgumentException) { continue; }
                    if (region.TwoLetterISORegionName.Length != 2 || !seen.Add(region.TwoLetterISORegionName)) continue;
                    Site.ListEntries.Add(new ListEntryInfo { EntryID = Site.NextId(), ListName = "Country", Value = region.TwoLetterISORegionName, Text = region.EnglishName, PortalID = -1 });
                }
            }
        }

        public ListEntryInfo GetListEntryInfo(string listName, string entryValue)
        {
            EnsureCountries();
            lock (Site.SyncRoot) return Site.ListEntries.FirstOrDefault(e => e.ListName == listName && string.Equals(e.Value, entryValue, StringComparison.OrdinalIgnoreCase));
        }

        public ListEntryInfo GetListEntryInfo(string listName, int entryId)
        {
            EnsureCountries();
            lock (Site.SyncRoot) return Site.ListEntries.FirstOrDefault(e => e.ListName == listName && e.EntryID == entryId);
        }

        public IEnumerable<ListEntryInfo> GetListEntryInfoItems(string listName)
        {
            return GetListEntryInfoItems(listName, string.Empty);
        }

        public IEnumerable<ListEntryInfo> GetListEntryInfoItems(string listName, string parentKey)
        {
            EnsureCountries();
            lock (Site.SyncRoot)
                return Site.ListEntries.Where(e => e.ListName == listName && (string.IsNullOrEmpty(parentKey) || string.Equals(e.ParentKey, parentKey, StringComparison.OrdinalIgnoreCase)))
                    .OrderBy(e => e.SortOrder).ThenBy(e => e.Text).ToList();
        }

        public int AddListEntry(ListEntryInfo listEntry)
        {
            lock (Site.SyncRoot)
            {
                // The id comes from the site's in-memory counter, shared with every other NextId
                // caller (1001, 1002, ...), not from a database identity column as in DNN.
                listEntry.EntryID = Site.NextId();
                Site.ListEntries.Add(listEntry);
                return listEntry.EntryID;
            }
        }

        public void UpdateListEntry(ListEntryInfo listEntry)
        {
            lock (Site.SyncRoot)
            {
                var index = Site.ListEntries.FindIndex(e => e.EntryID == listEntry.EntryID);
                if (index >= 0) Site.ListEntries[index] = listEntry;
            }
        }
    }
}
