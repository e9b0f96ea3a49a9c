/*
 * Holds the module's shared constants (cache keys, query-string names, resource keys, file paths,
 * a permission key and an RSA public key) and two groups of static helpers. Each permission check
 * calls GetApplicablePermissions, which walks from a topic up through its ancestors and then adds
 * the module-wide entries. The first matching entry with an explicit allow or deny for the
 * requested right decides the result, while super users and portal administrators skip the walk.
 * The three notifiers read the module's cached configuration and, when topic notifications are on,
 * mail the users granted the module's MODERATE permission, directly or through a role, from the
 * portal's address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using DotNetNuke.Common;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Mail;
using DotNetNuke.Entities.Portals;
using System.Diagnostics;
using Fenrotor.Dnn;
using DotNetNuke.UI.Skins;
using DotNetNuke.Security.Roles;
using DotNetNuke.Security.Permissions;
using Fenrotor.Data.Dnn;
using Fenrotor.Machine;
using Fenrotor.Machine.OpenAI;
using DotNetNuke.Framework;

namespace Fenrotor.Business.Fenrotor.ZenvaRel
{
    public class Global
    {
        /// <summary>
        /// Keys for cached data; each carries the "ZenvaRel." prefix so it stays distinct from keys
        /// that lack it.
        /// </summary>
        public struct CacheKeys
        {
            public const string Configuration = "ZenvaRel.Configuration";
            public const string Comment = "ZenvaRel.Comment";

            public const string MachineTopicEmbedding = "ZenvaRel.MachineTopicEmbedding";
            public const string Topic = "ZenvaRel.Topic";
            public const string TopicCacheLoaded = "ZenvaRel.TopicCacheLoaded";
            public const string TopicIndex = "ZenvaRel.TopicIndex";
            public const string TopicPermission = "ZenvaRel.TopicPermission";
            public const string TopicUrlName = "ZenvaRel.TopicUrlName";
        }

        public struct DesktopModuleNames
        {
            public const string Wiki = "Fenrotor.Dnn.ZenvaRel";
        }

        public struct FilePaths
        {
            /// <summary>
            /// The "~" prefix makes these paths relative to the web application root rather than to
            /// the current request.
            /// </summary>
            public const string LicenseFile = "~/DesktopModules/Fenrotor.Dnn.ZenvaRel/ZenvaRel.lic";
            public const string LocalSharedResourceFile = "~/DesktopModules/Fenrotor.Dnn.ZenvaRel/App_LocalResources/SharedResources.resx";
        }

        public struct LocalizedStrings
        {
            /// <summary>
            /// These values are resource-entry names, not the text that is displayed.
            /// </summary>
            public const string Format_PageTitle = "Format.PageTitle.Text";
            public const string Message_CommentModeration = "Message.CommentModeration.Text";
            public const string Message_ShareEmailBody = "Message.ShareEmailBody.Text";
            public const string Message_ShareEmailSubject = "Message.ShareEmailSubject.Text";
            public const string Message_TopicViewRestricted = "Message.TopicViewRestricted.Text";
        }

        public struct ModuleDefinitionsNames
        {
            public const string Index = "ZenvaRelIndex";
            public const string Search = "ZenvaRelSearch";
            public const string Wiki = "ZenvaRel";
        }

        public struct PermissionKeys
        {
            /// <summary>
            /// The notifiers compare ModulePermissionInfo.PermissionKey with this value to find the
            /// moderators to mail.
            /// </summary>
            public const string Moderate = "MODERATE";
        }

        public struct QueryStringKeys
        {
            /// <summary>
            /// Most parameter names share one fixed prefix, while ModuleID and ReturnUrl use plain
            /// names.
            /// </summary>
            public const string CommentID = "rvdwkcid";
            public const string ModuleID = "mid";
            public const string ParentTopicID = "rvdwkptid";
            public const string TopicID = "rvdwktid";
            public const string TopicVersionID = "rvdwktvid";

            public const string PageViewMode = "rvdwkpvm";
            public const string ParentCommentID = "rvdwkpcid";
            public const string ReturnUrl = "returnurl";
            public const string SearchQuery = "rvdwksq";
            public const string SearchResultPageViewNumber = "rvdwkspn";
        }

        public struct Tokens
        {
            /// <summary>
            /// The public half of an RSA key in the XML RSAKeyValue form, holding only a modulus
            /// and exponent, so it can verify signatures or encrypt but cannot sign or decrypt.
            /// </summary>
            public const string PublicKey = "<RSAKeyValue><Modulus>yack0qSlTGTTJEKBJIqbzCY2ZYnPn0Ee8UbliWhBU5ciRDxer714DKykHxktivTH/QULiqkK5Qytf0hG6PM2VkZGVflLtlYdhMM0KL8b4G+lKRUj0cTgLnN8R1PtnKUCozGmgDgtTAUy3tiMdRfr3+gKfivUQGfMXoL0vITp1Mc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        }

        /// <summary>
        /// Two minutes. Because this is a static field that is not readonly, assigning it at run
        /// time changes the value for the whole process.
        /// </summary>
        public static TimeSpan LockTimeout = TimeSpan.FromSeconds(120);

        /// <summary>
        /// Builds the ordered list of permission entries that apply to the user for a topic. First
        /// come the entries on the topic itself, then those on each ancestor up to the root, and
        /// last the entries with no topic. An entry applies when it names the user or one of the
        /// user's role IDs. Callers read the queue front to back and stop at the first entry that
        /// decides.
        /// </summary>
        static private Queue<TopicPermission> GetApplicablePermissions(int moduleID, int? topicID, UserInfo user)
        {
            // These are the role IDs the user belongs to. Extra IDs are appended next so that
            // permissions granted to those roles also match.
            var user_roles = RoleController.Instance.GetUserRoles(user, true).Select(r => r.RoleID).ToList();
            // int.Parse throws FormatException if the looked-up text is not an integer. The first
            // added ID applies to every user, and the second is added only when the user is in the
            // role named by another lookup.
            user_roles.Add(int.Parse(ResourceText.StringLookup.GetString(5592)));
            if (user.IsInRole(ResourceText.StringLookup.GetString(5600)))
                user_roles.Add(int.Parse(ResourceText.StringLookup.GetString(5646)));

            // First, find all the permissions that could be relevant to this user at least partially.
            var availableTopics = new TopicController().GetCachedSortedActiveTopics(moduleID);
            var availableTopicPermissions = new TopicPermissionController().GetCachedTopicPermissions(moduleID);

            Topic t = null;
            // When topicID is null or names no active topic, t stays null, the walk below is
            // skipped and only module-wide entries are queued.
            if (topicID.HasValue)
                t = availableTopics.Where(t2 => t2.TopicID == topicID).FirstOrDefault();

            // The queue is first-in first-out, so entries on nearer topics are read before those
            // on ancestors, and module-wide entries are read last.
            var priorityQueue = new Queue<TopicPermission>();

            // Go up the tree to the top and find all the applicable permissions and build the queue
            while (t != null)
            {
                // When one topic has several matching entries, they keep the order of the cached
                // permission list.
                foreach (var p in availableTopicPermissions.Where(tp => tp.TopicID == t.TopicID && (tp.UserID == user.UserID || (tp.RoleID.HasValue && user_roles.Contains(tp.RoleID.Value)))))
                    priorityQueue.Enqueue(p);

                // The walk stops at a root topic or when the parent is not among the active
                // topics, because FirstOrDefault then yields null.
                if (t.ParentTopicID != null)
                    t = availableTopics.Where(t2 => t2.TopicID == t.ParentTopicID).FirstOrDefault();
                else
                    t = null;
            }

            // Process permissions that are not tied to a topic
            foreach (var p in availableTopicPermissions.Where(tp => !tp.TopicID.HasValue && (tp.UserID == user.UserID || (tp.RoleID.HasValue && user_roles.Contains(tp.RoleID.Value)))))
                priorityQueue.Enqueue(p);

            return priorityQueue;
        }

        /// <summary>
        /// A flag that is neither true nor false is skipped, so the decision falls through to the
        /// next entry, and with no deciding entry the answer is false. Example: topic C under B
        /// under A, with the user's role allowed on B and denied on A and nothing on C. The queue
        /// is then [B allow, A deny], and the first entry yields true.
        /// </summary>
        public static bool HasViewTopicAccess(int moduleID, int? topicID, UserInfo user)
        {
            // Administrators are identified by the current portal's role name, so
            // PortalSettings.Current must be available, as it is during a web request.
            if (user.IsSuperUser || user.IsInRole(PortalSettings.Current.AdministratorRoleName))
                return true;

            foreach (var p in GetApplicablePermissions(moduleID, topicID, user))
                if (p.ViewTopic == true)
                    return true;
                else if (p.ViewTopic == false)
                    return false;

            return false;
        }

        /// <summary>
        /// Follows the same first-deciding-entry rule as HasViewTopicAccess, applied to the
        /// AddTopic flag.
        /// </summary>
        public static bool HasAddTopicAccess(int moduleID, int? topicID, UserInfo user)
        {
            if (user.IsSuperUser || user.IsInRole(PortalSettings.Current.AdministratorRoleName))
                return true;

            foreach (var p in GetApplicablePermissions(moduleID, topicID, user))
                if (p.AddTopic == true)
                    return true;
                else if (p.AddTopic == false)
                    return false;

            return false;
        }

        /// <summary>
        /// Follows the same rule, applied to the EditTopic flag.
        /// </summary>
        public static bool HasEditTopicAccess(int moduleID, int? topicID, UserInfo user)
        {
            if (user.IsSuperUser || user.IsInRole(PortalSettings.Current.AdministratorRoleName))
                return true;

            foreach (var p in GetApplicablePermissions(moduleID, topicID, user))
                if (p.EditTopic == true)
                    return true;
                else if (p.EditTopic == false)
                    return false;

            return false;
        }

        /// <summary>
        /// Follows the same rule, applied to the DeleteTopic flag.
        /// </summary>
        public static bool HasDeleteTopicAccess(int moduleID, int? topicID, UserInfo user)
        {
            if (user.IsSuperUser || user.IsInRole(PortalSettings.Current.AdministratorRoleName))
                return true;

            foreach (var p in GetApplicablePermissions(moduleID, topicID, user))
                if (p.DeleteTopic == true)
                    return true;
                else if (p.DeleteTopic == false)
                    return false;

            return false;
        }

        /// <summary>
        /// Follows the same rule, applied to the MoveTopic flag.
        /// </summary>
        public static bool HasMoveTopicAccess(int moduleID, int? topicID, UserInfo user)
        {
            if (user.IsSuperUser || user.IsInRole(PortalSettings.Current.AdministratorRoleName))
                return true;

            foreach (var p in GetApplicablePermissions(moduleID, topicID, user))
                if (p.MoveTopic == true)
                    return true;
                else if (p.MoveTopic == false)
                    return false;

            return false;
        }

        /// <summary>
        /// Follows the same rule, applied to the EditPermission flag, which governs changing the
        /// permission entries themselves.
        /// </summary>
        public static bool HasEditPermissionAccess(int moduleID, int? topicID, UserInfo user)
        {
            if (user.IsSuperUser || user.IsInRole(PortalSettings.Current.AdministratorRoleName))
                return true;

            foreach (var p in GetApplicablePermissions(moduleID, topicID, user))
                if (p.EditPermission == true)
                    return true;
                else if (p.EditPermission == false)
                    return false;

            return false;
        }

        public static void NotifyTopicDeleted(ModuleInfo module, Topic topic)
        {
            var cc = new ConfigurationController();

            // Nothing is built or sent unless the module's cached configuration has topic
            // notifications switched on.
            if (cc.GetCachedConfigurationByModule(module.ModuleID).TopicNotificationActive)
            {
                // The subject joins looked-up text, the localized topic name and the topic ID, and
                // ends with a closing parenthesis.
                string subject = ResourceText.StringLookup.GetString(5654) +
                    ContentLocale.GetValue(topic.Name) +
                    ResourceText.StringLookup.GetString(5720) + topic.TopicID.ToString() + ")";
                // "D" formats the update date with the current culture's long date pattern. The
                // name is HTML-encoded because the body is sent as HTML. Unlike the added and
                // updated notices, this body contains no link to the topic.
                string body = ResourceText.StringLookup.GetString(5736) + topic.UpdateDate.ToString("D") +
                    " " + HttpUtility.HtmlEncode(ContentLocale.GetValue(topic.Name)) + ResourceText.StringLookup.GetString(5932) +
                    topic.TopicID.ToString() + ")";

                // Addresses are collected into a list and checked before each add, so each address
                // appears once.
                var emails = new List<String>();

                foreach (ModulePermissionInfo p in ModulePermissionController.GetModulePermissions(module.ModuleID, module.TabID).ToList())
                {
                    // Only grants of the MODERATE key that allow access are considered, and deny
                    // entries are ignored.
                    if (p.PermissionKey == Global.PermissionKeys.Moderate && p.AllowAccess)
                    {
                        // A grant with RoleID of 0 or more is a role grant and expands to every
                        // user in that role. Otherwise a grant with UserID of 0 or more names one
                        // user, and a grant with neither is skipped.
                        if (p.RoleID >= 0)
                        {
                            foreach (var u in RoleController.Instance.GetUsersByRole(module.PortalID, p.RoleName))
                            {
                                // Lower-casing means two spellings of one address that differ only
                                // in case are mailed once.
                                var email = u.Email.ToLower();
                                if (!emails.Contains(email))
                                    emails.Add(email);
                            }
                        }
                        else if (p.UserID >= 0)
                        {
                            var email = UserController.GetUserById(module.PortalID, p.UserID).Email.ToLower();
                            if (!emails.Contains(email))
                                emails.Add(email);
                        }
                    }
                }

                // The list becomes a comma-separated recipient string, which is empty when no
                // moderator was found.
                string to = string.Join(",", emails.ToArray());

                // The portal's own email address is the sender, and the "HTML" argument sends the
                // body as HTML.
                Mail.SendMail(PortalSettings.Current.Email, to, "", subject, body, "", "HTML", "", "", "", "");
            }
        }

        public static void NotifyTopicAdded(ModuleInfo module, Topic topic)
        {
            var cc = new ConfigurationController();

            if (cc.GetCachedConfigurationByModule(module.ModuleID).TopicNotificationActive)
            {
                List<String> parameters = new List<string>();
                // The link parameter comes from Util.OptimizeQueryValue, fed the topic ID and the
                // UrlName, or the Name when the UrlName is empty, and the result is URL-encoded.
                parameters.Add("topicName=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(topic.TopicID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(topic.UrlName)) ? ContentLocale.GetValue(topic.Name) : ContentLocale.GetValue(topic.UrlName))));

                // An empty control key makes the link target the page's default view, carrying
                // only the topicName parameter.
                string topicUrl = Globals.NavigateURL("", parameters.ToArray());
                string subject = ResourceText.StringLookup.GetString(6030) +
                    ContentLocale.GetValue(topic.Name) +
                    ResourceText.StringLookup.GetString(6092) + topic.TopicID.ToString() + ")";
                // The URL is attribute-encoded for the href, and the name is HTML-encoded as the
                // link text, which ends with the topic ID in parentheses.
                string body = ResourceText.StringLookup.GetString(6108) + topic.UpdateDate.ToString("D") +
                    " <a href=\"" + HttpUtility.HtmlAttributeEncode(topicUrl) + "\">" + HttpUtility.HtmlEncode(ContentLocale.GetValue(topic.Name)) +
                    ResourceText.StringLookup.GetString(6328) +
                    topic.TopicID.ToString() + ")</a>";

                var emails = new List<String>();

                // Recipients are collected exactly as in NotifyTopicDeleted: MODERATE grants, role
                // grants expanded to their users, and addresses lower-cased and de-duplicated.
                foreach (ModulePermissionInfo p in ModulePermissionController.GetModulePermissions(module.ModuleID, module.TabID).ToList())
                {
                    if (p.PermissionKey == Global.PermissionKeys.Moderate && p.AllowAccess)
                    {
                        if (p.RoleID >= 0)
                        {
                            foreach (var u in RoleController.Instance.GetUsersByRole(module.PortalID, p.RoleName))
                            {
                                var email = u.Email.ToLower();
                                if (!emails.Contains(email))
                                    emails.Add(email);
                            }
                        }
                        else if (p.UserID >= 0)
                        {
                            var email = UserController.GetUserById(module.PortalID, p.UserID).Email.ToLower();
                            if (!emails.Contains(email))
                                emails.Add(email);
                        }
                    }
                }

                string to = string.Join(",", emails.ToArray());

                Mail.SendMail(PortalSettings.Current.Email, to, "", subject, body, "", "HTML", "", "", "", "");
            }
        }

        /// <summary>
        /// Works the same way as NotifyTopicAdded and differs only in the looked-up text used for
        /// the subject and body.
        /// </summary>
        public static void NotifyTopicUpdated(ModuleInfo module, Topic topic)
        {
            var cc = new ConfigurationController();

            if (cc.GetCachedConfigurationByModule(module.ModuleID).TopicNotificationActive)
            {
                List<String> parameters = new List<string>();

                parameters.Add("topicName=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(topic.TopicID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(topic.UrlName)) ? ContentLocale.GetValue(topic.Name) : ContentLocale.GetValue(topic.UrlName))));

                string topicUrl = Globals.NavigateURL("", parameters.ToArray());
                string subject = ResourceText.StringLookup.GetString(6434) +
                    ContentLocale.GetValue(topic.Name) +
                    ResourceText.StringLookup.GetString(6500) + topic.TopicID.ToString() + ")";
                string body = ResourceText.StringLookup.GetString(6516) + topic.UpdateDate.ToString("D") +
                    " <a href=\"" + HttpUtility.HtmlAttributeEncode(topicUrl) + "\">" + HttpUtility.HtmlEncode(ContentLocale.GetValue(topic.Name)) +
                    ResourceText.StringLookup.GetString(6740) +
                    topic.TopicID.ToString() + ")</a>";

                var emails = new List<String>();

                foreach (ModulePermissionInfo p in ModulePermissionController.GetModulePermissions(module.ModuleID, module.TabID).ToList())
                {
                    if (p.PermissionKey == Global.PermissionKeys.Moderate && p.AllowAccess)
                    {
                        if (p.RoleID >= 0)
                        {
                            foreach (var u in RoleController.Instance.GetUsersByRole(module.PortalID, p.RoleName))
                            {
                                var email = u.Email.ToLower();
                                if (!emails.Contains(email))
                                    emails.Add(email);
                            }
                        }
                        else if (p.UserID >= 0)
                        {
                            var email = UserController.GetUserById(module.PortalID, p.UserID).Email.ToLower();
                            if (!emails.Contains(email))
                                emails.Add(email);
                        }
                    }
                }

                // The recipient string is comma-separated and is empty when no moderator matched.
                string to = string.Join(",", emails.ToArray());

                Mail.SendMail(PortalSettings.Current.Email, to, "", subject, body, "", "HTML", "", "", "", "");
            }
        }
    }
}
