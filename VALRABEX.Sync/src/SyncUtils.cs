/*
 * Holds static helpers for sync conversion rules: logging, option checks, item rendering,
 * country-code lookup, creating, finding and deleting items through a sync adapter, and zipping a
 * folder. Shared state sits in static properties (the tool context and the source and destination
 * adapters and options), which must be assigned before the helpers that read them are called.
 * CreateNewItem and DeleteItem notify SyncProcessor.ProcessorInstance when one exists.
 * FindOrCreate and Create, with their Src and Dst forms, wrap CreateNewItem. ZipFolder feeds each
 * matching file to AddFileToZip, which opens the archive, adds one part and closes it again.
 */
using System;
using System.Collections.Generic;
using log4net;
using VALRABEX.Common;
using log4net.Config;
using log4net.Layout;
using log4net.Appender;
using log4net.Core;
using log4net.Repository;
using System.Collections;
using VALRABEX.Common.Sync;
using System.Globalization;
using VALRABEX.Common.Model;
using VALRABEX.Sync.Processor;
using System.IO.Packaging;
namespace VALRABEX.Sync
{
    public class SyncUtils
    {
        static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Writes only when ConversionRules.VerboseRules is on, and then at Debug level with a
        /// "JScript:" prefix.
        /// </summary>
        public static void Log(string txt)
        {
            if (ConversionRules.VerboseRules)
                log.Debug("JScript:" + txt);
        }

        /// <summary>
        /// Tests only whether the key exists in the CRM or mail options, so an option that is
        /// present with an empty or false value still counts as set.
        /// </summary>
        public static bool IsSet(string name)
        {
            return ToolContext.CrmOptions.ContainsKey(name) || ToolContext.MailOptions.ContainsKey(name);
        }

        public static string RenderItem(string moduleName, string id, string editCaption, 
            int numColumns, bool showCategories, bool skipEmpty)
        {
            if(ConversionRules.VerboseRules)
                log.Debug("Rendering item: " + moduleName + "/"+id );
            // Loads the item through the shared ToolContext, so ToolContext must be assigned
            // first.
            CrmItem di = new CrmItem(ToolContext, moduleName, id);

            di.Load();

            string html = VALRABEX.Common.Util.ToHTMLTable(di, editCaption, numColumns, showCategories, false);

            if (ConversionRules.VerboseRules)
                log.Debug("Render result: "+(html ?? "").Length);
            return html;
        }

        /// <summary>
        /// These static properties are state shared by every caller. FindOrCreateSrc/Dst and
        /// CreateSrc/Dst pass SrcAdapter or DstAdapter straight through without checking them.
        /// </summary>
        public static ToolContext ToolContext { get; set; }
        public static SynchAdapter SrcAdapter { get; set; }
        public static SynchAdapter DstAdapter { get; set; }
        public static SynchAdapterOptions SrcOptions {get;set;}
        public static SynchAdapterOptions DstOptions {get;set;}

        public static string ConvertHTMLToText(string Source)
        {
            return VALRABEX.Common.Util.ConvertHTMLToText(Source);   
            
        }
        
        /// <summary>
        /// An input that is null, empty or matches no region falls back to "US". Matching ignores
        /// case. For example "deu", "Germany" or "DE" all come back as "DE", assuming the culture
        /// data has that region.
        /// </summary>
        public static string ConvertCountryNameToTwoLetterName(string name)
        {
            if (String.IsNullOrEmpty(name))
                return "US";
            name = name.ToUpper();
            CultureInfo[] cInfoList = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
            foreach (CultureInfo cInfo in cInfoList)
            {
                // Builds the region from each specific culture's name, so one region is checked
                // once per culture that maps to it; the first match wins.
                RegionInfo r = new RegionInfo(cInfo.Name);
                if (r.TwoLetterISORegionName.ToUpper() == name)
                    return r.TwoLetterISORegionName;
                if (r.ThreeLetterISORegionName.ToUpper() == name)
                    return r.TwoLetterISORegionName;
                if (r.EnglishName.ToUpper() == name)
                    return r.TwoLetterISORegionName;
                if (r.NativeName.ToUpper() == name)
                    return r.TwoLetterISORegionName;
            }
            return "US";
        }

        /// <summary>
        /// Returns null rather than throwing. This happens when the repository or the module is
        /// unknown, and also for any exception, such as the ConversionException for an unknown
        /// field, because the catch below logs it at Debug level only.
        /// </summary>
        public static DataItem CreateNewItem(SynchAdapter adpt, string moduleName, Hashtable vals)
        {
            try
            {
                RepositoryInfo rf = VALRABEX.Common.Model.RepositoryInfo.Get(adpt.RepositoryName);
                if (rf != null)
                {
                    ModuleInfo mi = rf[moduleName];
                    if (mi != null)
                    {
                        // A null id marks a new item, and the id is expected to be set by
                        // SaveItem. The timestamp is the current time.
                        DataItem d = new DataItem(mi, null, DateTime.Now);
                        foreach (string field in vals.Keys)
                        {
                            if (mi[field] != null)
                            {
                                d[field] = vals[field];
                            }
                            else
                            { // fields could look like Source.Company, then we strip the pre-dot
                                // Only the last dot-separated token is kept. For example
                                // "Source.Company" gives "Company", and a key with no dot gives
                                // the key itself, which has already failed the lookup and so leads
                                // to the exception.
                                string[] tokens = field.Split('.');
                                string simpleField = tokens[tokens.Length - 1];
                                if (mi[simpleField] != null)
                                {
                                    d[simpleField] = vals[field];
                                }
                                else
                                    throw new ConversionException("Error in FindOrCreate: module '"
                                        + moduleName + "' does not contain field named " + field +" (or "+ simpleField+")" 
                                        + "\nModule has the following fields:" + mi.GetFieldList("\n"));
                            }
                        }
                        // The change time is taken just before the save, and the same value goes
                        // to the processor notification.
                        DateTime changedDate = DateTime.Now;
                        adpt.SaveItem(d);
                        // Notification happens only after SaveItem returns without throwing. If
                        // the save fails, the processor is not told.
                        if (SyncProcessor.ProcessorInstance != null)
                            SyncProcessor.ProcessorInstance.OnNewItemCreated(moduleName, d, changedDate);
                        return d;
                    }
                }
                else
                    log.Error("Cannot find repository:"+ adpt.RepositoryName);
            }
            catch (Exception e)
            {
                log.Debug("Error creating new item:", e);
            }
            return null;
        }

        /// <summary>
        /// Like CreateNewItem, the processor is notified only when one exists; the item is deleted
        /// either way.
        /// </summary>
        public static bool DeleteItem(SynchAdapter adpt, DataItem item)
        {
            try
            {
                DateTime changedDate = DateTime.Now;
                adpt.DeleteItem(item);
                if (SyncProcessor.ProcessorInstance != null)
                    SyncProcessor.ProcessorInstance.OnItemDeleted(item.Module.name, item, changedDate);
                return true;
            }
            catch (Exception e)
            {
                // Failures are logged at Debug level only, so callers must check the false return
                // to notice them.
                log.Debug("Error deleting an item:", e);
            }
            return false;

        }

        public static string FindOrCreate(SynchAdapter adpt, string moduleName, Hashtable vals, bool create)
        {
            // The third argument limits the search to one id. When several items match, the first
            // returned wins.
            string[] ids = adpt.FindItems(moduleName, vals, 1);
            if (ids.Length > 0)
                return ids[0];

            if (create)
            {
                DataItem d = CreateNewItem(adpt, moduleName, vals);
                if (d != null)
                    return d.Id;
            }

            // An empty string means that nothing was found and that either create was false or
            // CreateNewItem returned null.
            return "";
        }

        public static string FindOrCreateSrc(string moduleName, Hashtable vals, bool create)
        {
            return FindOrCreate(SrcAdapter, moduleName, vals, create);
        }

        public static string FindOrCreateDst(string moduleName, Hashtable vals, bool create)
        {
            return FindOrCreate(DstAdapter, moduleName, vals, create);
        }

        /// <summary>
        /// Unlike FindOrCreate, this always creates a new item, even when a matching one exists. It
        /// returns "" when creation fails.
        /// </summary>
        public static string Create(SynchAdapter adpt, string moduleName, Hashtable vals)
        {
            DataItem d = CreateNewItem(adpt, moduleName, vals);
            if (d != null)
                return d.Id;
            return "";
        }

        public static string CreateSrc(string moduleName, Hashtable vals)
        {
            return Create(SrcAdapter, moduleName, vals);
        }

        public static string CreateDst(string moduleName, Hashtable vals)
        {
            return Create(DstAdapter, moduleName, vals);
        }

        public static string LimitString(string val, int maxLen, bool allowNewlines)
        {
            return VALRABEX.Common.Util.LimitString(val , maxLen , allowNewlines);
        }


        [Obsolete("For back comaptibility", false)]
        public static string GetEnumKey(DataItem di , string fieldName , object value)
        {
            if (ToolContext.CrmWrapper != null)
                return ToolContext.CrmWrapper.GetEnumKey(di, fieldName, value);
            // Without a CRM wrapper, the value is returned as its string form, and null becomes
            // "".
            return ""+value;
        }

        [Obsolete("For back comaptibility", false)]
        public static string GetEnumValue(DataItem di, string fieldName, object enumKey)
        {
            if (ToolContext.CrmWrapper != null)
                return ToolContext.CrmWrapper.GetEnumValue(di, fieldName, enumKey);
            return ""+enumKey;
        }

        [Obsolete("For back comaptibility", false)]
        public static List<string> SearchCrmItemsByEmail(string moduleName, string email)
        {
            if (ToolContext.CrmWrapper != null)
                return ToolContext.CrmWrapper.SearchCrmItemsByEmail(moduleName, email);
            return null;
        }

        [Obsolete("For back comaptibility", false)]
        public static string SearchItemByEmail(string moduleName, string email)
        {
            if (ToolContext.CrmWrapper != null)
                return ToolContext.CrmWrapper.SearchItemByEmail(moduleName, email);
            return null;
        }

        [Obsolete("For back comaptibility", false)]
        public static string ArchiveCrmEmailAttachment(string emailId, string attachmentName, string attachmentContentType, byte[] attachmentData)
        {
            if (ToolContext.CrmWrapper != null)
                return ToolContext.CrmWrapper.ArchiveCrmAttachment("Emails", emailId, attachmentName, attachmentName, attachmentContentType, attachmentData);
            return null;
        }

        /// <summary>
        /// Upper bound of the copy buffer, in bytes.
        /// </summary>
        const long BUFFER_SIZE = 4096;
        /// <summary>
        /// Opens the archive with OpenOrCreate, so parts already in it are kept. The package is
        /// written and closed when the using block ends, once per added file.
        /// </summary>
        private static void AddFileToZip(string zipFilename, string fileToAdd, string zipRootFolder)
        {
            using (Package zip = System.IO.Packaging.Package.Open(zipFilename, System.IO.FileMode.OpenOrCreate))
            {
                // The part path is relative to zipRootFolder. For example, root "C:\data" and file
                // "C:\data\sub\a.txt" give directory "C:\data\sub", sub "\sub" and prefix
                // ".\sub\". A file directly in the root keeps ".\". The relative path then goes
                // through PackUriHelper.CreatePartUri.
                string destFilename = ".\\";
                if (!String.IsNullOrEmpty(zipRootFolder) && fileToAdd.StartsWith(zipRootFolder))
                {
                    string sub = System.IO.Path.GetDirectoryName(fileToAdd).Substring(zipRootFolder.Length);
                    if (sub.Length > 0)
                        destFilename = "." + sub + "\\";
                }
                Uri uri = PackUriHelper.CreatePartUri(new Uri(destFilename + System.IO.Path.GetFileName(fileToAdd), UriKind.Relative));
                // A part of the same name is deleted first, so adding a file a second time
                // replaces its content instead of failing on the duplicate.
                if (zip.PartExists(uri))
                {
                    zip.DeletePart(uri);
                }
                PackagePart part = zip.CreatePart(uri, "", CompressionOption.Normal);

                using (System.IO.FileStream fileStream = new System.IO.FileStream(fileToAdd, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    using (System.IO.Stream dest = part.GetStream())
                    {
                        CopyStream(fileStream, dest);
                    }
                }
            }
        }

        private static void CopyStream(System.IO.FileStream inputStream, System.IO.Stream outputStream)
        {
            // The buffer is sized to the file when the file is smaller than 4096 bytes. An empty
            // file gives a zero-length buffer, Read returns 0 at once, and nothing is written.
            long bufferSize = inputStream.Length < BUFFER_SIZE ? inputStream.Length : BUFFER_SIZE;
            byte[] buffer = new byte[bufferSize];
            int bytesRead = 0;
            long bytesWritten = 0;
            // Reads continue until Read returns 0, and each chunk is written with the count
            // actually read.
            while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                outputStream.Write(buffer, 0, bytesRead);
                bytesWritten += bufferSize;
            }
        }

        /// <summary>
        /// Walks every file under the folder and all its subfolders, and adds each one whose path
        /// ends in one of the listed endings. The endings may be separated by ',', '|' or ';', and
        /// the match is case-sensitive. For example "txt;log" keeps a.txt and b.log.
        /// </summary>
        public static void ZipFolder(string zipFile, string folderPath, string allowedExtensionEndingsSemicolonSep)
        {
            string[] exts = allowedExtensionEndingsSemicolonSep.Split(new char[] { ',', '|', ';' });

            // An empty ending list becomes a single "" ending, and every path ends with "", so all
            // files are zipped.
            if (String.IsNullOrEmpty(allowedExtensionEndingsSemicolonSep))
                exts = new string[] { "" };

            // The full path is used so that GetFiles returns paths starting with this root, which
            // AddFileToZip needs to build subfolder part names.
            string zipRootFolder = (new System.IO.DirectoryInfo(folderPath)).FullName;
            foreach (var fileToZip in System.IO.Directory.GetFiles(zipRootFolder, "*.*", System.IO.SearchOption.AllDirectories))
            {
                foreach (string ext in exts)
                {
                    // A file that matches two endings is added twice. Each add replaces the part
                    // written before it.
                    if (fileToZip.EndsWith(ext))
                    {
                        AddFileToZip(zipFile, fileToZip, zipRootFolder);
                    }
                }
            }
        }

    }
}
