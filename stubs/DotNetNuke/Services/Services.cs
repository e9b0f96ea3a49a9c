// Stands in for the DNN platform (a plain stand-in): DotNetNuke.Services Cache, ClientCapability, Exceptions,
// Log.EventLog (kept in the site store), Mail (each mail written as a file in a pickup folder) and Personalization.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.StandIn;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;

namespace DotNetNuke.Services.Cache
{
    /// <summary>A cache dependency on a file (or files).</summary>
    public class DNNCacheDependency
    {
        public DNNCacheDependency(string fileName)
        {
            CacheDependency = new CacheDependency(fileName);
        }

        public DNNCacheDependency(string[] filenames)
        {
            CacheDependency = new CacheDependency(filenames);
        }

        public DNNCacheDependency(CacheDependency systemCacheDependency)
        {
            CacheDependency = systemCacheDependency;
        }

        public CacheDependency CacheDependency { get; private set; }
    }
}

namespace DotNetNuke.Services.ClientCapability
{
    public interface IClientCapability
    {
        bool IsMobile { get; }
        bool IsTablet { get; }
        string UserAgent { get; }
    }

    public class ClientCapability : IClientCapability
    {
        public bool IsMobile { get; set; }
        public bool IsTablet { get; set; }
        public string UserAgent { get; set; }
    }

    /// <summary>Tells phones and tablets apart by the request's user agent.</summary>
    public abstract class ClientCapabilityProvider
    {
        /// <summary>
        /// This stub decides by a few substrings of the user agent, and a tablet also counts as
        /// mobile; DNN asks its configured client capability provider instead.
        /// </summary>
        public static IClientCapability CurrentClientCapability
        {
            get
            {
                var context = HttpContext.Current;
                string agent = context == null || context.Request == null ? string.Empty : context.Request.UserAgent ?? string.Empty;
                string lower = agent.ToLowerInvariant();
                bool tablet = lower.Contains("ipad") || lower.Contains("tablet") || (lower.Contains("android") && !lower.Contains("mobile"));
                bool mobile = !tablet && (lower.Contains("mobi") || lower.Contains("iphone") || lower.Contains("android") || lower.Contains("phone"));
                return new ClientCapability { IsMobile = mobile || tablet, IsTablet = tablet, UserAgent = agent };
            }
        }
    }
}

namespace DotNetNuke.Services.Exceptions
{
    public class Exceptions
    {
        /// <summary>Writes the exception to the event log.</summary>
        public static void LogException(Exception exc)
        {
            if (exc == null) return;
            var log = new LogInfo { LogTypeKey = "GENERAL_EXCEPTION" };
            var settings = HttpContext.Current != null ? PortalSettings.Current : null;
            if (settings != null) log.LogPortalID = settings.PortalId;
            log.AddProperty("Message", exc.Message);
            log.AddProperty("StackTrace", exc.ToString());
            if (HttpContext.Current != null && HttpContext.Current.Request != null) log.AddProperty("RawURL", HttpContext.Current.Request.RawUrl);
            new EventLogController().AddLog(log);
            Trace.TraceError(exc.ToString());
        }

        /// <summary>
        /// This stub logs scheduler errors under GENERAL_EXCEPTION, whereas DNN files them under
        /// the SCHEDULER_EXCEPTION log type.
        /// </summary>
        public static void ProcessSchedulerException(Exception exc)
        {
            LogException(exc);
        }

        public static void ProcessModuleLoadException(PortalModuleBase objPortalModuleBase, Exception exc)
        {
            ProcessModuleLoadException(objPortalModuleBase, exc, true);
        }

        public static void ProcessModuleLoadException(PortalModuleBase objPortalModuleBase, Exception exc, bool DisplayErrorMessage)
        {
            ProcessModuleLoadException(string.Empty, objPortalModuleBase, exc, DisplayErrorMessage);
        }

        public static void ProcessModuleLoadException(string FriendlyMessage, PortalModuleBase ctrlModule, Exception exc, bool DisplayErrorMessage)
        {
            LogException(exc);
            if (DisplayErrorMessage && ctrlModule != null) ShowError(ctrlModule, FriendlyMessage, exc);
        }

        public static void ProcessModuleLoadException(string FriendlyMessage, Control ctrl, Exception exc)
        {
            LogException(exc);
            if (ctrl != null) ShowError(ctrl, FriendlyMessage, exc);
        }

        /// <summary>Shows the error on the control (message place or top of the control) when the control tree allows it.</summary>
        private static void ShowError(Control ctrl, string friendlyMessage, Exception exc)
        {
            string message = string.IsNullOrEmpty(friendlyMessage) ? "An error has occurred. " + HttpUtility.HtmlEncode(exc == null ? string.Empty : exc.Message) : friendlyMessage;
            try
            {
                Skin.AddModuleMessage(ctrl, message, ModuleMessage.ModuleMessageType.RedError);
            }
            catch (Exception)
            {
                // The control tree may not take new controls at this point of the page's life.
            }
        }
    }
}

namespace DotNetNuke.Services.Log.EventLog
{
    public class LogDetailInfo
    {
        public LogDetailInfo()
        {
        }

        public LogDetailInfo(string name, string value)
        {
            PropertyName = name;
            PropertyValue = value;
        }

        public string PropertyName { get; set; }
        public string PropertyValue { get; set; }
    }

    public class LogProperties : ArrayList
    {
        public override string ToString()
        {
            return string.Join("; ", this.OfType<LogDetailInfo>().Select(d => d.PropertyName + ": " + d.PropertyValue));
        }
    }

    public class LogInfo
    {
        public LogInfo()
        {
            LogGUID = Guid.NewGuid().ToString();
            LogPortalID = -1;
            LogUserID = -1;
            LogCreateDate = DateTime.Now;
            LogProperties = new LogProperties();
            LogServerName = Environment.MachineName;
        }

        public string LogGUID { get; set; }
        public string LogTypeKey { get; set; }
        public int LogPortalID { get; set; }
        public string LogPortalName { get; set; }
        public int LogUserID { get; set; }
        public string LogUserName { get; set; }
        public DateTime LogCreateDate { get; set; }
        public string LogServerName { get; set; }
        public LogProperties LogProperties { get; set; }

        public void AddProperty(string PropertyName, string PropertyValue)
        {
            LogProperties.Add(new LogDetailInfo(PropertyName, PropertyValue));
        }
    }

    public interface IEventLogController
    {
        void AddLog(LogInfo logInfo);
    }

    /// <summary>The event log, kept in the site store (the latest 5000 entries).</summary>
    public class EventLogController : ServiceLocator<IEventLogController, EventLogController>, IEventLogController
    {
        public enum EventLogType
        {
            USER_CREATED,
            USER_DELETED,
            LOGIN_SUCCESS,
            LOGIN_FAILURE,
            ADMIN_ALERT,
            HOST_ALERT,
            GENERAL_EXCEPTION,
            MODULE_LOAD_EXCEPTION,
            SCHEDULER_EXCEPTION,
            SCHEDULER_EVENT_COMPLETED
        }

        public const int MaxEntries = 5000;

        public void AddLog(LogInfo logInfo)
        {
            if (logInfo == null) return;
            var context = HttpContext.Current;
            if (logInfo.LogUserID < 0 && context != null && context.User != null && context.User.Identity.IsAuthenticated)
                logInfo.LogUserName = context.User.Identity.Name;
            lock (Site.SyncRoot)
            {
                Site.EventLog.Add(logInfo);
                if (Site.EventLog.Count > MaxEntries) Site.EventLog.RemoveRange(0, Site.EventLog.Count - MaxEntries);
            }
        }

        public void AddLog(string propertyName, string propertyValue, EventLogType logType)
        {
            var log = new LogInfo { LogTypeKey = logType.ToString() };
            log.AddProperty(propertyName, propertyValue);
            AddLog(log);
        }
    }
}

namespace DotNetNuke.Services.Mail
{
    public enum MailFormat
    {
        Text,
        Html
    }

    public enum MailPriority
    {
        Normal,
        Low,
        High
    }

    public class Mail
    {
        /// <summary>The folder mails are written to: Site.MailPickupFolder, else App_Data/Mail under the site.</summary>
        public static string PickupFolder
        {
            get { return string.IsNullOrEmpty(Site.MailPickupFolder) ? Site.MapPath("~/App_Data/Mail") : Site.MailPickupFolder; }
        }

        /// <summary>Writes the mail as an .eml file in the pickup folder. Returns "" when sent, else the error.
        /// bodyType "HTML" sends an HTML body; addresses are separated by ';' or ','; attachment is a file path list.</summary>
        public static string SendMail(string mailFrom, string mailTo, string bcc, string subject, string body, string attachment, string bodyType, string smtpServer, string smtpAuthentication, string smtpUsername, string smtpPassword)
        {
            // smtpServer, smtpAuthentication, smtpUsername and smtpPassword are ignored in this
            // stub, which always writes the mail to the pickup folder; DNN's SendMail uses them to
            // reach the SMTP server.
            try
            {
                if (string.IsNullOrEmpty(mailFrom)) return "No sender address";
                if (string.IsNullOrEmpty(mailTo)) return "No recipient address";
                using (var message = new MailMessage())
                {
                    message.From = new MailAddress(mailFrom);
                    foreach (string to in Split(mailTo)) message.To.Add(to);
                    foreach (string hidden in Split(bcc)) message.Bcc.Add(hidden);
                    message.Subject = subject ?? string.Empty;
                    message.Body = body ?? string.Empty;
                    message.IsBodyHtml = string.Equals(bodyType, "HTML", StringComparison.OrdinalIgnoreCase);
                    message.BodyEncoding = Encoding.UTF8;
                    message.SubjectEncoding = Encoding.UTF8;
                    foreach (string file in Split(attachment).Where(File.Exists)) message.Attachments.Add(new Attachment(file));
                    Directory.CreateDirectory(PickupFolder);
                    using (var client = new SmtpClient("localhost") { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = PickupFolder })
                        client.Send(message);
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                Exceptions.Exceptions.LogException(ex);
                return ex.Message;
            }
        }

        private static string[] Split(string addresses)
        {
            return string.IsNullOrEmpty(addresses) ? new string[0] : addresses.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()).Where(a => a.Length > 0).ToArray();
        }
    }
}

namespace DotNetNuke.Services.Personalization
{
    /// <summary>Per-user preferences, kept in the session.</summary>
    public class Personalization
    {
        /// <summary>
        /// Values here last only as long as the session; DNN keeps a signed-in user's
        /// personalization in the database across sessions.
        /// </summary>
        public static object GetProfile(string namingContainer, string key)
        {
            var session = HttpContext.Current == null ? null : HttpContext.Current.Session;
            return session == null ? null : session["Personalization:" + namingContainer + ":" + key];
        }

        public static void SetProfile(string namingContainer, string key, object value)
        {
            var session = HttpContext.Current == null ? null : HttpContext.Current.Session;
            if (session != null) session["Personalization:" + namingContainer + ":" + key] = value;
        }
    }
}
