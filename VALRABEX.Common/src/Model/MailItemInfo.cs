/*
 * Models an email as a DataItem in the "Emails" module. Subject, bodies, sender, recipients,
 * message id, date and Tag are stored as hashtable entries behind typed properties, so they are
 * copied and logged like any other field. ItemSent, the address list and Attachments are plain
 * auto-properties outside the hashtable. The constructor fills every string field and starts both
 * lists empty.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace VALRABEX.Common.Model
{
    public class MailItemInfo : DataItem
    {
        /// <summary>
        /// Returns "" for a missing or null entry instead of null.
        /// </summary>
        private string GetString(string id)
        {
            return this[id] + "";
        }

        public object Tag
        {
            get { return this["Tag"]; }
            set { this["Tag"] = value; }
        }
        
        public bool ItemSent
        {
            get;
            set;
        }

        public string Subject
        {
            get { return GetString("Subject"); }
            set { this["Subject"] = value; }
        }

        public string Body
        {
            get { return GetString("Body"); }
            set { this["Body"] = value; }
        }
        public string BodyHTML
        {
            get { return GetString("BodyHTML"); }
            set { this["BodyHTML"] = value; }
        }

        public string FromAddr
        {
            get { return GetString("FromAddr"); }
            set { this["FromAddr"] = value; }
        }

        public string SenderName
        {
            get { return GetString("SenderName"); }
            set { this["SenderName"] = value; }
        }

        public string AddrTo
        {
            get { return GetString("AddrTo"); }
            set { this["AddrTo"] = value; }
        }

        public string AddrNameTo
        {
            get { return GetString("AddrNameTo"); }
            set { this["AddrNameTo"] = value; }
        }

        public string AddrCC
        {
            get { return GetString("AddrCC"); }
            set { this["AddrCC"] = value; }
        }

        public string AddrNameCC
        {
            get { return GetString("AddrNameCC"); }
            set { this["AddrNameCC"] = value; }
        }

        public string AddrBCC
        {
            get { return GetString("AddrBCC"); }
            set { this["AddrBCC"] = value; }
        }
        public string AddrNameBCC
        {
            get { return GetString("AddrNameBCC"); }
            set { this["AddrNameBCC"] = value; }
        }
        public string MessageId
        {
            get { return GetString("MessageId"); }
            set { this["MessageId"] = value; }
        }

        /// <summary>
        /// The unboxing cast needs a DateTime stored under "MessageDate". The constructor never
        /// sets it, so it must be assigned before it is read.
        /// </summary>
        public DateTime MessageDate
        {
            get { return (DateTime)this["MessageDate"]; }
            set { this["MessageDate"] = value; }
        }

        /// <summary>
        /// Kept outside the hashtable, so InitFrom and Append do not carry it over to another item.
        /// </summary>
        public List<string> SenderAndRecepientEmailAddresses
        {
            get;
            set;
        }

        /// <summary>
        /// Also outside the hashtable, so it is not copied by InitFrom or Append.
        /// </summary>
        public MailAttachmentInfoList Attachments
        {
            get;
            set;
        }

        /// <summary>
        /// Uses the module-name constructor, so moduleName is "Emails" while Module stays null.
        /// Every assignment below passes through the logging indexer.
        /// </summary>
        public MailItemInfo(object tag, string subject, string body, string bodyHtml,
            string fromAddr, string senderName, 
            string addrTo, string addrNameTo,
            string addrCC, string addrNameCC,
            string addrBCC, string addrNameBCC
            )
            : base("Emails")
        {
            Tag = tag;
            Subject = subject; Body = body; BodyHTML = bodyHtml; 
            FromAddr = fromAddr; SenderName = senderName;
            AddrTo = addrTo; AddrNameTo = addrNameTo;
            AddrCC = addrCC; AddrNameCC = addrNameCC;
            AddrBCC = addrBCC; AddrNameBCC = addrNameBCC; 
            SenderAndRecepientEmailAddresses = new List<string>();
            Attachments = new MailAttachmentInfoList();
        }
    }
}
