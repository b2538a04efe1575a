/*
 * Adds the attachment's byte content and saves it to a file; a null Data writes an empty file.
 */
namespace VALRABEX.Common.Model
{
    public partial class MailAttachmentInfo
    {
        /// <summary>
        /// The attachment's content.
        /// </summary>
        public virtual byte[] Data
        {
            get;
            set;
        }

        public virtual void SaveAsFile(string fileName)
        {
            System.IO.File.WriteAllBytes(fileName, Data ?? new byte[0]);
        }
    }
}
