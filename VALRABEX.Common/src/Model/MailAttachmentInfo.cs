namespace VALRABEX.Common.Model
{
    public partial class MailAttachmentInfo
    {
        public virtual string EmailId
        {
            get;
            set;
        }

        /// <summary>
        ///  user info or any other object assotiated with attachment
        /// </summary>
        public virtual object Tag
        {
            get;
            set;
        }

        /// <summary>
        /// Name of the attachment
        /// </summary>
        public virtual string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Name of the attachment.
        /// It's a name with extension(if any), like 'someimage.jpg'.
        /// </summary>
        public virtual string FileName
        {
            get;
            set;
        }

        /// <summary>
        /// Related mail item on/for which this attachment was accessed
        /// </summary>
        public virtual MailItemInfo MailItem
        {
            get;
            set;
        }

        /// <summary>
        /// Writes the attachment to a fresh temp file, reads it back and derives the MIME type from
        /// the attachment's FileName.
        /// </summary>
        public virtual byte[] ToByteArray(out string contentType)
        {
            string fileName = System.IO.Path.GetTempFileName();
            SaveAsFile(fileName);

            byte[] data = System.IO.File.ReadAllBytes(fileName);

            contentType = VALRABEX.Common.MimeHelper.GetMimeType(string.IsNullOrEmpty(FileName) ? fileName : FileName);           

            // The temp file is removed only on the normal path; if SaveAsFile or the read throws,
            // the file stays behind.
            Util.SoftDelete(fileName);
            return data;
            
        }
    }
}
