/*
 * Shows a back link that points at the page's "returnurl" query value, but only when that value
 * passes IsLocalUrl against the current request's host. When the value fails, the link is hidden
 * instead. Page_Load decides this on the first request only. The public properties keep no state
 * of their own and read or write the hyperlink directly.
 */
#region Header
#endregion

#region Imports

using Fenrotor.Web.UI.WebUserControls.Dnn.Pages.Shared;

#endregion

namespace Fenrotor.Web.UI.WebUserControls.Dnn
{
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;

    /// <summary>
    /// A back DNN User Control.
    /// </summary>
    public class BackControl : UserControl
    {
        protected HyperLink BackHyperLink;

        /// <summary>
        /// Page load.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // On postback the link's NavigateUrl and Visible are not recomputed and keep whatever
            // the hyperlink restored for itself.
            if (!IsPostBack)
            {
                var returnUrl = Request.QueryString["returnurl"];
                // A missing or empty value, or one that fails the check, hides the link rather
                // than rendering it with a target.
                if (string.IsNullOrEmpty(returnUrl) || !IsLocalUrl(returnUrl, Request.Url))
                {
                    BackHyperLink.Visible = false;
                    return;
                }

                BackHyperLink.NavigateUrl = returnUrl;
            }
        }

        /// <summary>
        /// Returns true for relative paths and for http or https URLs on the request's host. For
        /// example, "Default.aspx?id=3" gives true, while an absolute URL on another host gives
        /// false.
        /// </summary>
        private static bool IsLocalUrl(string url, Uri requestUrl)
        {
            // A tab, CR, LF or NUL anywhere in the value rejects it outright. Trimming only
            // removes outer whitespace, so interior characters would otherwise survive.
            if (url.IndexOfAny(new[] { '\t', '\r', '\n', '\0' }) >= 0)
            {
                return false;
            }

            Uri uri;
            if (!Uri.TryCreate(url.Trim(), UriKind.RelativeOrAbsolute, out uri))
            {
                return false;
            }

            // For absolute URLs, only the scheme and the host are compared, the host
            // case-insensitively; the port is not compared.
            if (uri.IsAbsoluteUri)
            {
                return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    && string.Equals(uri.Host, requestUrl.Host, StringComparison.OrdinalIgnoreCase);
            }

            var trimmed = url.Trim();
            // Values starting with two slashes, or with slash-backslash or backslash, are refused
            // even when they parsed as relative.
            if (trimmed.StartsWith("//") || trimmed.StartsWith("/\\") || trimmed.StartsWith("\\"))
            {
                return false;
            }

            // The head is the text before the first '/', '?' or '#'. A colon in the head means a
            // scheme-like prefix: "a:b/c" has head "a:b" and is refused, while "/p?t=1:2" has an
            // empty head and passes.
            var end = trimmed.IndexOfAny(new[] { '/', '?', '#' });
            var head = end < 0 ? trimmed : trimmed.Substring(0, end);
            return !head.Contains(":");
        }

        public string Text
        {
            get { return this.BackHyperLink.Text; }
            set { this.BackHyperLink.Text = value; }
        }

        public bool Enabled
        {
            get { return this.BackHyperLink.Enabled; }
            set { this.BackHyperLink.Enabled = value; }
        }

        public string CssClass
        {
            get { return this.BackHyperLink.CssClass; }
            set { this.BackHyperLink.CssClass = value; }
        }

        public string ResourceKey
        {
            // Stored as a "resourcekey" attribute on the hyperlink, so it is written out with the
            // link's other attributes.
            get { return this.BackHyperLink.Attributes["resourcekey"]; }
            set { this.BackHyperLink.Attributes["resourcekey"] = value; }
        }
    }
}
