/*
 * Small helpers the controls share: HTML encoding, picking the first non-empty string, reading a
 * posted boolean, JSON for data attributes, and turning a posted password into a SecureString.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Web;
using System.Web.UI;

namespace Privobex.Web
{
    public static class HtmlHelper
    {
        public static string MakeHtmlString(string text) => HttpUtility.HtmlEncode(text);

        public static void WriteEncoded(TextWriter writer, string text) => HttpUtility.HtmlEncode(text, writer);

        public static bool IsNullOrWhiteSpace(string html) => string.IsNullOrWhiteSpace(html);
    }

    public static class Utility
    {
        public static string Coalesce(params string[] values)
        {
            foreach (var value in values)
            {
                if (!string.IsNullOrEmpty(value))
                    return value;
            }

            return null;
        }
    }

    public static class MiscExtensions
    {
        public static string JsonEncode(IEnumerable<string> values)
            => "[" + string.Join(",", values.Select(v => HttpUtility.JavaScriptStringEncode(v, true))) + "]";

        public static SecureString CompressAsPassword(this Control control, string value)
        {
            var secure = new SecureString();
            foreach (char c in value ?? string.Empty)
                secure.AppendChar(c);
            secure.MakeReadOnly();
            return secure;
        }
    }
}

namespace Privobex
{
    public static class Utils
    {
        public static class Boolean
        {
            /// <summary>
            /// Reads true/false, on/off as a browser posts a checkbox, and 1/0; anything else is null.
            /// </summary>
            public static bool? TryParse(string value)
            {
                switch ((value ?? string.Empty).Trim().ToLowerInvariant())
                {
                    case "true":
                    case "on":
                    case "1":
                        return true;
                    case "false":
                    case "off":
                    case "0":
                        return false;
                    default:
                        return null;
                }
            }
        }
    }
}
