/*
 * Applies the same back-link rule as BackControl, but as a plain model instead of a control. The
 * constructor sets the default text, style, enabled state and visibility, then reads "returnurl"
 * from HttpContext.Current, so it can only be built during a request. When the value is missing or
 * not local, Visible is false and NavigateUrl stays null.
 */
namespace Fenrotor.Web.UI.WebUserControls.Dnn.Pages.Shared
{
    using System;
    using System.Web;

    public class BackViewModel
    {
        public BackViewModel()
        {
            this.CssClass = "rvdBackAction btn btn-default";
            this.Enabled = true;
            this.Visible = true;
            this.Text = "Back";

            var returnUrl = HttpContext.Current.Request.QueryString["returnurl"];
            if (string.IsNullOrEmpty(returnUrl) || !IsLocalUrl(returnUrl, HttpContext.Current.Request.Url))
            {
                Visible = false;
                return;
            }

            NavigateUrl = returnUrl;
        }

        /// <summary>
        /// Matches BackControl.IsLocalUrl line for line, so any rule change has to be made in both
        /// places.
        /// </summary>
        private static bool IsLocalUrl(string url, Uri requestUrl)
        {
            if (url.IndexOfAny(new[] { '\t', '\r', '\n', '\0' }) >= 0)
            {
                return false;
            }

            Uri uri;
            if (!Uri.TryCreate(url.Trim(), UriKind.RelativeOrAbsolute, out uri))
            {
                return false;
            }

            if (uri.IsAbsoluteUri)
            {
                return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    && string.Equals(uri.Host, requestUrl.Host, StringComparison.OrdinalIgnoreCase);
            }

            var trimmed = url.Trim();
            if (trimmed.StartsWith("//") || trimmed.StartsWith("/\\") || trimmed.StartsWith("\\"))
            {
                return false;
            }

            var end = trimmed.IndexOfAny(new[] { '/', '?', '#' });
            var head = end < 0 ? trimmed : trimmed.Substring(0, end);
            return !head.Contains(":");
        }

        /// <summary>
        /// Not set by the constructor; it stays null unless the caller assigns it.
        /// </summary>
        public string ResourceKey { get; set; }

        public string CssClass { get; set; }

        public bool Enabled { get; set; }

        public string Text { get; set; }

        public string NavigateUrl { get; set; }

        public bool Visible { get; set; }
    }
}
