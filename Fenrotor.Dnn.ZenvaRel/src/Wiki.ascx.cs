/*
 * Holds WikiPortalModuleBase, the base class of the module's controls, and the search view. The
 * base finds a module context by climbing the control tree when its own context has no
 * configuration, which lets nested controls such as the topic drop-down reach the hosting module's
 * configuration. On load it also sets the calendar of the thread's cultures to Gregorian.
 * WikiSearchView fills its query box from the query string on the first request, and on search it
 * redirects to the current page with a rebuilt query string: existing keys are kept except query,
 * topic and a few framework keys, and the new query is appended when the box is not empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using System.Web;
using System.Web.Security;
using System.Globalization;
using System.Threading;
using DotNetNuke.Common;
using System.Security.Cryptography;

namespace Fenrotor.Dnn.ZenvaRel
{
    /* Base */

	public class WikiPortalModuleBase : PortalModuleBase
	{
        /// <summary>
        /// The base context is used only when it carries a Configuration; otherwise the parents are
        /// searched.
        /// </summary>
        public new DotNetNuke.UI.Modules.ModuleInstanceContext ModuleContext
        {
            get
            {
                return base.ModuleContext != null && base.ModuleContext.Configuration != null ? base.ModuleContext : GetModuleInstanceContext(this);
            }
        }

        /// <summary>
        /// Returns the first PortalModuleBase, starting at the given control and moving up through
        /// its parents, whose context has a Configuration, or null once it runs past the top of the
        /// tree.
        /// </summary>
        private DotNetNuke.UI.Modules.ModuleInstanceContext GetModuleInstanceContext(System.Web.UI.Control control)
        {
            if (control == null)
            {
                return null;
            }
            else
            {
                if (control is PortalModuleBase)
                {
                    if (((PortalModuleBase)control).ModuleContext == null || ((PortalModuleBase)control).ModuleContext.Configuration == null)
                    {
                        return GetModuleInstanceContext(control.Parent);
                    }
                    else
                    {
                        return ((PortalModuleBase)control).ModuleContext;
                    }
                }
                else
                {
                    return GetModuleInstanceContext(control.Parent);
                }
            }
        }
        
        /// <summary>
        /// Needs some context to be found; when ModuleContext is null, reading Configuration
        /// throws.
        /// </summary>
        public ModuleInfo ModuleConfiguration
        {
            get
            {
                return this.ModuleContext.Configuration;
            }
        }

        /// <summary>
        /// The calendars are set before base.OnLoad raises Load, so Page_Load handlers already
        /// format dates with the Gregorian calendar.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.Calendar = new GregorianCalendar();
            System.Threading.Thread.CurrentThread.CurrentUICulture.DateTimeFormat.Calendar = new GregorianCalendar();

            base.OnLoad(e);
        }
    }

    /* Search View */

    public partial class WikiSearchView : WikiPortalModuleBase, IActionable
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs only on the first request, so a postback keeps the text the user typed.
            if (!IsPostBack)
            {
                QueryTextBox.Text = Request.QueryString["query"];
            }
        }

        protected void SearchLinkButton_Click(object sender, EventArgs e)
        {
            List<string> parameterList = new List<string>();

            foreach (string key in Request.QueryString.AllKeys)
            {
                // AllKeys holds null for value-only entries such as "?foo", and those are dropped;
                // query and topic are compared case-insensitively and the other keys exactly; for
                // example, "?a=1&query=old&topic=3" with the box text "wiki page" becomes
                // "a=1&query=wiki+page".
                if (key != null && key.ToLower() != "query" && key.ToLower() != "topic" && key != "searchHistory[]" && key != "__dnnVariable" && key != "ScrollTop")
                {
                    parameterList.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(Request.QueryString[key]));

                }
            }

            if (QueryTextBox.Text != "")
            {
                parameterList.Add("query=" + HttpUtility.UrlEncode(QueryTextBox.Text));
            }

            UriBuilder uriBuilder = new UriBuilder(Globals.NavigateURL(""));
            uriBuilder.Query = string.Join("&", parameterList.ToArray());

            // Passing false ends the request without aborting the thread, so the rest of the page
            // lifecycle still runs.
            Response.Redirect(uriBuilder.Uri.AbsoluteUri, false);
        }

        /// <summary>
        /// An empty collection, so the module adds no menu actions.
        /// </summary>
        public ModuleActionCollection ModuleActions
        {
            get
            {
                ModuleActionCollection actions = new ModuleActionCollection();
                return actions;
            }
        }
    }
}
