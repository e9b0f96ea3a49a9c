/*
 * Connects the block module's stored HTML content to DNN site search, module upgrades and
 * import/export. GetModifiedSearchDocuments turns one module's published content into at most one
 * search document. It uses CollectTermTags to flatten the module's taxonomy terms into tags.
 * ExportModule writes the content row as a small versioned XML tree. ImportModule reads that same
 * shape back and either inserts a content row for the target module or updates the existing one.
 * Every read and write goes through ContentController by module ID, one content row per module.
 */
using Fenrotor.Business.Fenrotor.DrameLor;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Search.Entities;
using DotNetNuke.Services.Search.Internals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Reflection;
using DotNetNuke.Entities.Content.Taxonomy;

namespace Fenrotor.Dnn.DrameLor
{
    /// ----------------------------------------------------------------------------- 
    /// <summary> 
    /// Dnn DrameLor Implementation.
    /// </summary> 
    /// ----------------------------------------------------------------------------- 
    public class DrameLorController : ModuleSearchBase, IUpgradeable, IPortable
    {

        #region Optional Interfaces

        /// ----------------------------------------------------------------------------- 
        /// <summary> 
        /// UpgradeModule implements the IUpgradeable Interface 
        /// </summary> 
        /// ----------------------------------------------------------------------------- 
        public string UpgradeModule(string version)
        {
            // The returned text is only the upgrade message shown to the installer; nothing else
            // is changed.
            return string.Format("Upgraded to version {0}.<br/>", version);
        }

        #endregion
        /// <summary>
        /// Gets the SearchDocuments
        /// </summary>
        /// <param name="modInfo"></param>
        /// <param name="beginDate"></param>
        /// <returns></returns>
        public override IList<SearchDocument> GetModifiedSearchDocuments(ModuleInfo modInfo, DateTime beginDate)
        {
            // An empty list is returned when the module has another definition, is deleted, or has
            // nothing newer than beginDate, so the indexer gets nothing for it.
            var docs = new List<SearchDocument>();
            if ((modInfo.ModuleDefinition.DefinitionName == "DrameLor") && !modInfo.IsDeleted)
            {
                var blockContent = new ContentController().GetContentByModule(modInfo.ModuleID);
                // The row must exist, be published and have been updated after beginDate;
                // otherwise no document is made.
                if (blockContent != null && blockContent.Published && blockContent.UpdateDate > beginDate)
                {
                    // HtmlUtils.Clean strips the markup, so the body indexed is plain text.
                    var body = HtmlUtils.Clean(blockContent.Html, false);
                    var keywords = new List<string>();
                    if (modInfo.Terms != null && modInfo.Terms.Count > 0)
                    {
                        keywords = CollectTermTags(modInfo.Terms);
                    }
                    // A body of up to 200 characters is used whole. A 350-character body is
                    // shortened by HtmlUtils.Shorten to 200 with "..." added.
                    var description = (body.Length <= 200) ? body : HtmlUtils.Shorten(body, 200, "...");
                    // The module ID serves as the UniqueKey, giving one key per module.
                    // ModifiedTimeUtc is the row's UpdateDate converted to UTC.
                    var searchDoc = new SearchDocument
                    {
                        Body = body,
                        Description = description,
                        IsActive = true,
                        ModifiedTimeUtc = blockContent.UpdateDate.ToUniversalTime(),
                        ModuleId = modInfo.ModuleID,
                        PortalId = modInfo.PortalID,
                        Title = modInfo.ModuleTitle,
                        UniqueKey = modInfo.ModuleID.ToString(),
                        Tags = keywords
                    };
                    docs.Add(searchDoc);
                }
            }
            return docs;
        }

        /// <summary>
        /// Walks the terms depth first, adding each term's name and then the names of all its
        /// children. Terms A (with children B and C) then D yield A, B, C, D.
        /// </summary>
        private static List<string> CollectTermTags(List<Term> terms)
        {
            // The delegate is declared as null first so that the lambda can call itself through
            // collectTagsFunc.
            Func<List<Term>, List<string>, List<string>> collectTagsFunc = null;
            collectTagsFunc = (ts, tags) =>
            {
                if (ts != null && ts.Count > 0)
                {
                    foreach (var term in ts)
                    {
                        tags.Add(term.Name);
                        // Each child level fills a fresh list, which is appended right after its
                        // parent's name.
                        tags.AddRange(collectTagsFunc(term.ChildTerms, new List<string>()));
                    }
                }
                return tags;
            };
            return collectTagsFunc(terms, new List<string>());
        }

        #region IPortable Members
        public string ExportModule(int ModuleID)
        {
            // The root element carries this assembly's version; ImportModule parses it with
            // Version.Parse.
            var content = new XElement("settings", new XAttribute("version", Assembly.GetExecutingAssembly().GetName().Version.ToString()));
            var datanode = new XElement("data", new XAttribute("version", "1.0"));
            content.Add(datanode);

            var block = new XElement("block", new XAttribute("version", "1.0"));
            var blockRow = new ContentController().GetContentByModule(ModuleID);
            // With no content row for the module, the export is an empty string rather than XML.
            if (blockRow == null)
            {
                return string.Empty;
            }
            // The Published flag is written with bool.ToString, which bool.Parse reads back on
            // import.
            block.Add(new XElement("content",
                new XElement("html", blockRow.Html),
                new XElement("published", blockRow.Published.ToString())));

            datanode.Add(block);

            return content.ToString();
        }

        public void ImportModule(int ModuleID, string Content, string Version, int UserID)
        {
            // Expects the settings, data, block and content shape that ExportModule writes.
            var content = XElement.Parse(Content);

            var contentVersion = System.Version.Parse(content.Attribute("version").Value);

            // Only import V1.0 settings.
            if (contentVersion.Major >= 1)
            {
                var controller = new ContentController();
                // Takes the first data element whose version attribute is exactly "1.0".
                var data = content.Elements("data").Where(o => o.Attribute("version").Value == "1.0").FirstOrDefault();
                var block = data.Element("block");
                var rowContent = block.Element("content");

                Content row = controller.GetContentByModule(ModuleID);
                // If the target module has no content yet, a new row is built. Its create and
                // update stamps are both the current UTC time and the importing user.
                if (row == null)
                {
                    row = new Content
                    {
                        CreateDate = DateTime.UtcNow,
                        CreatedByUserID = UserID,
                        Html = rowContent.Element("html").Value,
                        ModuleID = ModuleID,
                        Published = bool.Parse(rowContent.Element("published").Value),
                        UpdateDate = DateTime.UtcNow,
                        UpdatedByUserID = UserID,
                        Version = null
                    };
                    controller.Insert(row);
                }
                else
                {
                    // An existing row keeps its creation details; only content, published flag and
                    // update stamps change.
                    row.Html = rowContent.Element("html").Value;
                    row.Published = bool.Parse(rowContent.Element("published").Value);
                    row.UpdateDate = DateTime.UtcNow;
                    row.UpdatedByUserID = UserID;
                    // Version is cleared on both the insert and the update path.
                    row.Version = null;
                    controller.Update(row);
                }
            }
        }

        #endregion
    }
}
