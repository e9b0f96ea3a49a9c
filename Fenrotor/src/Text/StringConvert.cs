namespace Fenrotor.Text
{
    using System;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;

    /// <summary>
    /// String conversions shared by the modules: HTML to plain text, base32 text and the repair
    /// of base64 text that went through a URL or a form.
    /// </summary>
    public static class StringConvert
    {
        private const string Base32Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>
        /// Drops tags, scripts and styles, decodes entities and collapses white space.
        /// </summary>
        public static string StripHtml(this string html)
        {
            if (string.IsNullOrEmpty(html)) return html;

            string text = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1\s*>", " ", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"<[^>]*>", " ");
            text = HttpUtility.HtmlDecode(text);
            return Regex.Replace(text, @"\s+", " ").Trim();
        }

        /// <summary>
        /// RFC 4648 base32 (A-Z, 2-7), without padding.
        /// </summary>
        public static string ToBase32String(byte[] data)
        {
            if (data == null) throw new ArgumentNullException("data");

            var sb = new StringBuilder((data.Length * 8 + 4) / 5);
            int buffer = 0, bits = 0;
            foreach (byte b in data)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    sb.Append(Base32Alphabet[(buffer >> (bits - 5)) & 31]);
                    bits -= 5;
                }
            }
            if (bits > 0)
                sb.Append(Base32Alphabet[(buffer << (5 - bits)) & 31]);
            return sb.ToString();
        }

        /// <summary>
        /// Puts back the '+' that URL decoding turned into spaces, drops line breaks and restores
        /// the '=' padding, so Convert.FromBase64String accepts the text.
        /// </summary>
        public static string RepairBase64String(this string base64)
        {
            if (base64 == null) return null;

            string s = base64.Trim().Replace(" ", "+").Replace("\r", "").Replace("\n", "").TrimEnd('=');
            int rest = s.Length % 4;
            return rest == 0 ? s : s + new string('=', 4 - rest);
        }
    }
}
