using System;
using System.Collections.Generic;
using System.Web;

namespace VALRABEX.Common.Model
{
    public class MailItemInfo : DataItem
    {
        /// <summary>
        /// Returns "" rather than null for a missing key or a null value, so the string getters
        /// below never return null.
        /// </summary>
        private string s(string id)
        {
            return this[id] + "";
        }

        public object Tag
        {
            get { return this["Tag"]; }
            set { this["Tag"] = value; }
        }
        
        /// <summary>
        /// ItemSent, SenderAndRecepientEmailAddresses and Attachments are plain fields, not
        /// hashtable entries, so InitFrom, Append and key enumeration do not carry them.
        /// </summary>
        public bool ItemSent
        {
            get;
            set;
        }

        public string Subject
        {
            get { return s("Subject"); }
            set { this["Subject"] = value; }
        }

        public string Body
        {
            get { return s("Body"); }
            set { this["Body"] = value; }
        }
        public string BodyHTML
        {
            get { return s("BodyHTML"); }
            set { this["BodyHTML"] = value; }
        }

        public string FromAddr
        {
            get { return s("FromAddr"); }
            set { this["FromAddr"] = value; }
        }

        public string SenderName
        {
            get { return s("SenderName"); }
            set { this["SenderName"] = value; }
        }

        public string AddrTo
        {
            get { return s("AddrTo"); }
            set { this["AddrTo"] = value; }
        }

        public string AddrNameTo
        {
            get { return s("AddrNameTo"); }
            set { this["AddrNameTo"] = value; }
        }

        public string AddrCC
        {
            get { return s("AddrCC"); }
            set { this["AddrCC"] = value; }
        }

        public string AddrNameCC
        {
            get { return s("AddrNameCC"); }
            set { this["AddrNameCC"] = value; }
        }

        public string AddrBCC
        {
            get { return s("AddrBCC"); }
            set { this["AddrBCC"] = value; }
        }
        public string AddrNameBCC
        {
            get { return s("AddrNameBCC"); }
            set { this["AddrNameBCC"] = value; }
        }
        public string MessageId
        {
            get { return s("MessageId"); }
            set { this["MessageId"] = value; }
        }

        public DateTime MessageDate
        {
            // Throws until a value is assigned, because unboxing null to DateTime fails and the
            // constructor never sets this key.
            get { return (DateTime)this["MessageDate"]; }
            set { this["MessageDate"] = value; }
        }

        public List<string> SenderAndRecepientEmailAddresses
        {
            get;
            set;
        }

        public MailAttachmentInfoList Attachments
        {
            get;
            set;
        }

        /// <summary>
        /// Only the module name is set; Module stays null for this type. Each assignment below goes
        /// through the logging indexer, so with VerboseFieldValues on, construction logs every
        /// field, cut to 32 characters.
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
