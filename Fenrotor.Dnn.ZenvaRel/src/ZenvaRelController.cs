/*
 * Runs version-specific upgrade steps for a DotNetNuke module and turns its topics into search
 * documents for the platform's search indexer. UpgradeModule is keyed on exact version strings:
 * one version registers a daily scheduled task if it is not already present, and another rewrites
 * a host name inside every topic's stored XML. GetModifiedSearchDocuments loads the module's
 * indexable topics changed since a given date. For each topic it builds one document per portal
 * locale that has content, tagged with the module's taxonomy terms and pointing at the localized
 * page.
 */
namespace Fenrotor.Dnn.ZenvaRel
{
    using global::DotNetNuke.Services.Search.Entities;
    using System;
    using System.Linq;
    using System.Web;
    using System.Xml.Linq;
    using global::DotNetNuke.Entities.Modules.Actions;
    using global::DotNetNuke.Entities.Modules;
    using global::DotNetNuke.Web.Api;

    using Fenrotor.Dnn;
    using global::DotNetNuke.Web.UI.WebControls;

    using global::DotNetNuke.Services.Deployment; using global::DotNetNuke.Services.Install; using global::DotNetNuke.Entities.Tabs; using global::DotNetNuke.Services.Localization; using global::System.IO; using global::System.Web.Hosting; using global::DotNetNuke.Services.Exceptions; using global::DotNetNuke.Security.Membership; using global::DotNetNuke.Entities.Portals; using global::DotNetNuke.Entities.Users; using global::DotNetNuke.Common;
    using global::DotNetNuke.Services.Scheduling;
    using Fenrotor.Business.Fenrotor.ZenvaRel;
    using Fenrotor.Data.Dnn;

    using System.Collections.Generic;

	/// <summary>
	/// The platform calls UpgradeModule through IUpgradeable and GetModifiedSearchDocuments through
	/// ModuleSearchBase, so the class needs no constructor arguments or shared state.
	/// </summary>
	public class ZenvaRelController : global::DotNetNuke.Entities.Modules.ModuleSearchBase, global::DotNetNuke.Entities.Modules.IUpgradeable

    {

        public string UpgradeModule(string version)
        {
            // Versions are matched as exact strings, so a step runs only when the platform reports
            // that precise version.
            if (version == "10.07.02") {
                ScheduleItem item = SchedulingProvider.Instance().GetSchedule("Fenrotor.Business.DNN.Fenrotor.FenrotorEngine.Tasks.IndexBuilder", null);
                // The lookup by type name keeps a repeated upgrade from adding a second schedule
                // for the same task.
                if (item == null) {
                    item = new ScheduleItem();
                    item.FriendlyName = "Fenrotor Engine";
                    item.TypeFullName = "Fenrotor.Business.DNN.Fenrotor.FenrotorEngine.Tasks.IndexBuilder";
                    item.TimeLapse = 1;
                    item.TimeLapseMeasurement = "d";
                    item.RetryTimeLapse = -1;
                    item.RetryTimeLapseMeasurement = "m";
                    item.RetainHistoryNum = 50;
                    item.AttachToEvent = "";
                    item.CatchUpEnabled = false;
                    item.Enabled = true;
                    item.ObjectDependencies = "";
                    item.Servers = "";
                    SchedulingProvider.Instance().AddSchedule(item);
                }

            } else if (version == "10.07.03") {
                TopicController tc = new TopicController();
                foreach (Topic t in tc.GetTopics()) {
                    string strXML = t.TopicContent.ToString();
                    // Only topics whose serialized XML contains the old host are re-parsed and
                    // saved, so unchanged topics are not written back.
                    if (strXML != null && strXML.Contains("legacy-editor.example")) {
                        strXML = strXML.Replace("legacy-editor.example", "docs-site.example");
                        t.TopicContent = XElement.Parse(strXML);
                        tc.Update(t);
                    }
                }
            }

            // This message is returned for every version, including ones that match no branch and
            // run no step.
            return string.Format("Version {0} has been successfully installed.", version);
        }

        #region Optional Interfaces

        /// <summary>
        /// Only modules whose definition name matches and that are not deleted produce documents;
        /// any other module gets an empty list.
        /// </summary>
        public override IList<SearchDocument> GetModifiedSearchDocuments(ModuleInfo modInfo, System.DateTime beginDate)
        {
            var searchDocuments = new List<SearchDocument>();
            #region Search Items for topics Collection

            if (modInfo.ModuleDefinition.DefinitionName == "ZenvaRel" && !modInfo.IsDeleted) {
                // The portal settings built from the primary alias are what NavigateURL later uses
                // to form absolute links.
                var portalAlias = new PortalAliasController().GetPortalAliasesByPortalId(modInfo.PortalID).Where(pa => pa.IsPrimary).FirstOrDefault();
                var portalSetting = new PortalSettings(modInfo.TabID, portalAlias);

                var topics = new TopicController().GetIndexableTopicsByModule(modInfo.ModuleID, beginDate);
                foreach (Topic t in topics) {
                    // The body joins the topic's name in every locale, then its content in every
                    // locale, so each culture's document shares the same searchable text.
                    string contentData = string.Join(",", t.Name.GetAllValueAnyLocale().ToArray());
                    contentData += " " + string.Join(",", t.TopicContent.GetAllValueAnyLocale().ToArray());

                    contentData = DotNetNuke.Common.Utilities.HtmlUtils.Clean(contentData, false);

                    List<string> tags = new List<string>();
                    // Tags come from the module's terms rather than the topic, so every document
                    // for this module carries the same tag list.
                    if (modInfo.Terms != null && modInfo.Terms.Count > 0) {
                        tags = CollectTags(modInfo.Terms);
                    }

                    // A culture whose cleaned topic content is empty is skipped, so a topic yields
                    // at most one document per portal locale.
                    foreach (var cultureCode in new LocaleController().GetLocales(modInfo.PortalID).Keys) {
                        string title = t.TopicContent.GetValue(cultureCode);
                        title = string.IsNullOrEmpty(title) ? "" : DotNetNuke.Common.Utilities.HtmlUtils.Clean(title, false);

                        if (!string.IsNullOrEmpty(title)) {
                            // The unique key pairs topic and culture, so topic 42 in en-US becomes
                            // TopicId=42:en-US and re-indexing replaces that document rather than
                            // duplicating it.
                            var searchDoc = new SearchDocument {
                                Body = contentData,
                                CultureCode = cultureCode,
                                Description = title,
                                IsActive = true,
                                ModifiedTimeUtc = t.UpdateDate.ToUniversalTime(),
                                ModuleId = modInfo.ModuleID,
                                NumericKeys = new Dictionary<string, int> { { "TopicID", t.TopicID } },
                                PortalId = modInfo.PortalID,
                                TabId = modInfo.TabID,
                                Title = t.Name.GetValue(cultureCode),

                                UniqueKey = "TopicId=" + t.TopicID.ToString() + ":" + cultureCode
                            };

                            // The topic's URL name is used when it is set for this culture, and
                            // its display name otherwise, as the input for the WikiTopic query
                            // value.
                            var queryStringParams = new List<string> {
                            "&WikiTopic=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(t.TopicID.ToString(),
                                string.IsNullOrEmpty(t.UrlName.GetValue(cultureCode))
                                ? t.Name.GetValue(cultureCode) : t.UrlName.GetValue(cultureCode)))
                        };

                            // The tab ID is localized per culture so each document links to that
                            // culture's version of the page.
                            searchDoc.Url = DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(modInfo.TabID, modInfo.PortalID, cultureCode),
                                portalSetting, null, queryStringParams.ToArray());

                            searchDoc.Tags = tags;

                            searchDocuments.Add(searchDoc);
                        }
                    }
                }
            }

            #endregion
            return searchDocuments;
        }

        /// <summary>
        /// Flattens a term tree depth-first. Terms A (child B) and D give A, B, D.
        /// </summary>
        private static List<string> CollectTags(List<DotNetNuke.Entities.Content.Taxonomy.Term> terms)
        {
            // The delegate is declared as null first so the lambda can call itself through the
            // variable.
            Func<List<DotNetNuke.Entities.Content.Taxonomy.Term>, List<string>, List<string>> collectTagsFunc = null;
            collectTagsFunc = (ts, tgs) => {
                if (ts != null && ts.Count > 0) {
                    foreach (DotNetNuke.Entities.Content.Taxonomy.Term term in ts) {
                        tgs.Add(term.Name);
                        // Each child list is gathered into a fresh list and then appended, so a
                        // parent's name always precedes all of its descendants.
                        tgs.AddRange(collectTagsFunc.Invoke(term.ChildTerms, new List<string>()));
                    }
                }
                return tgs;
            };
            return collectTagsFunc.Invoke(terms, new List<string>());
        }


        #endregion
    }
}
