using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using VALRABEX.Common.Model;

namespace VALRABEX.Common
{
    /// <summary>
    /// Small text, file and logging helpers shared by all parts.
    /// </summary>
    public static class Util
    {
        private static MemoryAppender memoryAppender;

        public static string MD5_ComputeHexaHash(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Cuts text to maxLength characters, ending it with "..." when cut; without
        /// allowNewlines, line breaks become spaces.
        /// </summary>
        public static string LimitString(string text, int maxLength, bool allowNewlines)
        {
            text = text ?? "";
            if (!allowNewlines) text = text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
            return text.Length <= maxLength ? text : text.Substring(0, Math.Max(0, maxLength - 3)) + "...";
        }

        /// <summary>
        /// Deletes a file, ignoring a failure.
        /// </summary>
        public static void SoftDelete(string fileName)
        {
            try
            {
                File.Delete(fileName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Undoes SQL string escaping: doubled quotes and backslash escapes.
        /// </summary>
        public static string UnescapeSqlString(string text)
        {
            text = (text ?? "").Replace("''", "'");
            return Regex.Replace(text, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value);
        }

        public static string Base64Encode(byte[] data)
        {
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Starts keeping every log event in memory, until EndMemoryLogging.
        /// </summary>
        public static void BeginMemoryLogging()
        {
            Hierarchy h = (Hierarchy)log4net.LogManager.GetRepository();
            EndMemoryLogging();
            memoryAppender = new MemoryAppender();
            memoryAppender.Layout = new PatternLayout("%date %-5level %logger - %message%newline");
            memoryAppender.ActivateOptions();
            h.Root.AddAppender(memoryAppender);
            if (h.Root.Level == null || h.Root.Level > Level.Debug) h.Root.Level = Level.Debug;
            h.Configured = true;
        }

        /// <summary>
        /// Stops memory logging and returns what was logged since BeginMemoryLogging.
        /// </summary>
        public static string EndMemoryLogging()
        {
            if (memoryAppender == null) return "";
            Hierarchy h = (Hierarchy)log4net.LogManager.GetRepository();
            h.Root.RemoveAppender(memoryAppender);
            StringWriter sw = new StringWriter();
            foreach (LoggingEvent e in memoryAppender.GetEvents())
                memoryAppender.Layout.Format(sw, e);
            memoryAppender = null;
            return sw.ToString();
        }

        public static string ConvertHTMLToText(string html)
        {
            return ConvertHTMLToText(html, true);
        }

        /// <summary>
        /// Plain text of an HTML text: scripts and styles dropped, breaks and block ends as line
        /// breaks, tags removed, entities decoded; with trim, blank runs collapsed.
        /// </summary>
        public static string ConvertHTMLToText(string html, bool trim)
        {
            string text = Regex.Replace(html ?? "", @"<(script|style)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<br\s*/?>|</p>|</div>|</tr>|</li>", "\n", RegexOptions.IgnoreCase);
            text = HttpUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            if (trim) text = Regex.Replace(text, @"[ \t]*\n\s*\n+", "\n\n").Trim();
            return text;
        }

        public static string MakeValidFileName(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }))
                name = name.Replace(c, '_');
            return name;
        }

        /// <summary>
        /// Whether value holds the filter text, ignoring case; '*' and '?' in the filter are
        /// wildcards.
        /// </summary>
        public static bool MatchString(string filter, string value)
        {
            string pattern = Regex.Escape(filter ?? "").Replace("\\*", ".*").Replace("\\?", ".");
            return Regex.IsMatch(value ?? "", pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        /// <summary>
        /// The item's display fields as an HTML table of label and value cells, numColumns pairs a
        /// row; with showCategories a row names each new category; skipEmpty leaves out empty values.
        /// </summary>
        public static string ToHTMLTable(CrmItem item, string editCaption, int numColumns, bool showCategories, bool skipEmpty)
        {
            StringBuilder sb = new StringBuilder("<table>");
            if (!String.IsNullOrEmpty(editCaption))
                sb.Append("<caption>" + HttpUtility.HtmlEncode(editCaption) + "</caption>");
            string category = null;
            int column = 0;
            foreach (CrmDisplayField df in item.module.displayFields ?? new CrmDisplayField[0])
            {
                string value = "" + item[df.link && !String.IsNullOrEmpty(df.displayField) ? df.displayField : df.name];
                if (skipEmpty && value.Length == 0) continue;
                if (showCategories && df.category != category)
                {
                    if (column > 0) sb.Append("</tr>");
                    sb.Append("<tr><th colspan=\"" + (2 * numColumns) + "\">" + HttpUtility.HtmlEncode(df.category) + "</th></tr>");
                    category = df.category;
                    column = 0;
                }
                if (column == 0) sb.Append("<tr>");
                CrmFieldDescription field = item.module.FindField(df.name);
                sb.Append("<td>" + HttpUtility.HtmlEncode(field != null ? field.Label : df.name) + "</td><td>" + HttpUtility.HtmlEncode(value) + "</td>");
                if (++column == numColumns)
                {
                    sb.Append("</tr>");
                    column = 0;
                }
            }
            if (column > 0) sb.Append("</tr>");
            return sb.Append("</table>").ToString();
        }
    }
}
