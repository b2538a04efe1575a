/*
 * Maps file-name extensions to MIME types from a fixed table covering common text, office, image,
 * archive, calendar, contact and mail files. Lookup ignores case, so "Report.PDF" gives
 * application/pdf.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace VALRABEX.Common
{
    public static class MimeHelper
    {
        /// <summary>
        /// Keys keep the leading dot because Path.GetExtension returns it; OrdinalIgnoreCase lets
        /// ".JPG" match ".jpg".
        /// </summary>
        private static readonly Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".txt", "text/plain" }, { ".htm", "text/html" }, { ".html", "text/html" }, { ".xml", "text/xml" },
            { ".csv", "text/csv" }, { ".pdf", "application/pdf" }, { ".zip", "application/zip" },
            { ".doc", "application/msword" }, { ".xls", "application/vnd.ms-excel" }, { ".ppt", "application/vnd.ms-powerpoint" },
            { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { ".pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { ".png", "image/png" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".gif", "image/gif" },
            { ".bmp", "image/bmp" }, { ".ics", "text/calendar" }, { ".vcf", "text/vcard" }, { ".eml", "message/rfc822" },
            { ".msg", "application/vnd.ms-outlook" }
        };

        /// <summary>
        /// The MIME type for a file name's extension; application/octet-stream when unknown.
        /// </summary>
        public static string GetMimeType(string fileName)
        {
            string type;
            // A null name becomes "", whose extension is "" and has no entry. For "a.tar.gz" only
            // ".gz" is looked up, so it falls back to application/octet-stream.
            return types.TryGetValue(Path.GetExtension(fileName ?? ""), out type) ? type : "application/octet-stream";
        }
    }
}
