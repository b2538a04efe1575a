/*
 * Keeps a tab-delimited journal from growing past a size limit by rotating it into numbered
 * backups before an append would overflow it. AppendLine checks the current size and, when needed,
 * RotateFiles closes the writer, renames the live file and shifts older backups under the shared
 * named mutex, then reattaches for writing and writes the column header again. The newest backups
 * stay as plain files and older ones are packed into single-entry zip packages by ZipFile.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Reflection;

namespace VALRABEX.Sync.Journal
{
    public class RollingTabDelimitedFile : TabDelimitedFile
    {

        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Compared against the byte length on disk plus the character count of the next message;
        /// rotation happens once that sum would pass it.
        /// </summary>
        public int MaxFileSize { get; set; }
        public int MaxFileBackups { get; set; }
        /// <summary>
        /// Backups numbered up to this value stay uncompressed; higher-numbered ones are zipped.
        /// </summary>
        public int MaxRawBackups { get; set; }

        /// <summary>
        /// The configured path, kept separately because Reset in the base class clears fileName.
        /// </summary>
        protected string baseFileName;

        public RollingTabDelimitedFile(string fileName)
            : base(fileName)
        {
            MaxFileSize = 1000;
            MaxFileBackups = 10;
            MaxRawBackups = 1;
            this.baseFileName = fileName;
        }

        public override void Reset()
        {
            base.Reset();
            // Restores the path that the base Reset nulls, so Close followed by AttachWrite in
            // RotateFiles reopens the same file.
            this.fileName = baseFileName;
        }

        public override void AppendLine(string msg)
        {
            if (string.IsNullOrEmpty(msg))
                return;
            FileInfo fi = new FileInfo(fileName);
            // With the default 1000, a 980-byte file and a 30-character message give 1010, so the
            // file is rotated first.
            if (fi.Length + msg.Length > MaxFileSize)
            {
                RotateFiles();
            }
            base.AppendLine(msg);
        }

        protected void RotateFiles()
        {
            // Disposes the writer and this instance's mutex handle so the file can be renamed;
            // Close also calls Reset, which restores fileName.
            Close();
            CreateMutex();
            AcquireMutex();
            bool r = false;
            try
            {
            // Moving the live file aside first means later backups are shifted only when there was
            // something to rotate.
            r = RollFile(baseFileName, baseFileName + ".tmp");
            if (r)
            {
                // Walks from the highest number down so each backup is moved before its slot is
                // overwritten. With defaults (10 backups, 1 raw), q = 9..2 shifts .9.zip to
                // .10.zip down to .2.zip to .3.zip, then q = 1 moves .1 to .2 and zips it into
                // .2.zip.
                for (int q = MaxFileBackups - 1; q >= 1; q--)
                {
                    if (q < MaxRawBackups)
                    {
                        RollFile(baseFileName + "." + q, baseFileName + "." + (q + 1));
                    }
                    else if (q == MaxRawBackups)
                    {
                        RollFile(baseFileName + "." + q, baseFileName + "." + (q + 1));
                        ZipFile(baseFileName + "." + (q + 1));
                    }
                    else
                    {
                        RollFile(baseFileName + "." + q + ".zip", baseFileName + "." + (q + 1) + ".zip");
                    }
                }
                RollFile(baseFileName + ".tmp", baseFileName + ".1");
            }
            }
            finally
            {
            // CloseMutex must run before AttachWrite, because AttachWrite refuses to attach while
            // a mutex is held.
            ReleaseMutex();
            CloseMutex();
            AttachWrite();
            }

            // A fresh file has no header, so the journal columns are written as its first line;
            // this also sets columns for dictionary appends.
            if (r)
                AppendColumns(JournalEntry.JOURNAL_COLUMNS);
        }

        /// <summary>
        /// Returns true only when the source existed and was moved; a failed move is logged and
        /// reported as false.
        /// </summary>
        protected bool RollFile(string fromFile, string toFile)
        {
            if (File.Exists(fromFile)) 
            {
                // The target is removed first because File.Move does not overwrite an existing
                // file.
                File.Delete(toFile);
                log.Debug("File deleted: \"" + toFile + "\"");
                try 
                {
                    log.Debug("Moving \"" + fromFile + "\" to \"" + toFile + "\"");
                    File.Move(fromFile, toFile);
                    return true;
                }
                catch (Exception e)
                {
                    log.Debug(e.Message);
                }
            }
            return false;
        }

        protected void ZipFile(string fromFile)
        {
            if (File.Exists(fromFile))
            {
                // The package holds one part named after the source file's name.
                Uri partUriDocument = PackUriHelper.CreatePartUri(new Uri(Path.GetFileName(fromFile), UriKind.Relative));

                using (Package os = Package.Open(fromFile + ".zip", FileMode.Create))
                {
                    PackagePart packagePartDoc = os.CreatePart(partUriDocument, "text/plain", CompressionOption.Fast);

                    using (FileStream fileStream = new FileStream(fromFile, FileMode.Open, FileAccess.Read))
                    {
                        CopyStream(fileStream, packagePartDoc.GetStream());
                    }
                }
                // The uncompressed file is deleted only after the package has been disposed and
                // written.
                File.Delete(fromFile);
                log.Debug("File deleted after Zip: \"" + fromFile + "\"");
            }
        }

        /// <summary>
        /// Copies in 4096-byte chunks until Read returns 0.
        /// </summary>
        static void CopyStream(System.IO.Stream source, System.IO.Stream target)
        {
            const int bufSize = 0x1000;
            byte[] buf = new byte[bufSize];
            int bytesRead = 0;
            while ((bytesRead = source.Read(buf, 0, bufSize)) > 0)
                target.Write(buf, 0, bytesRead);
        }

    }
}
