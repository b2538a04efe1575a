/*
 * Serializable folder reference whose CheckId matches a bound folder only when the stored Id is
 * non-empty and equals that folder's UniqueId.
 */
using System;

using System.Xml.Serialization;
using Microsoft.Exchange.WebServices.Data;

namespace VALRABEX.Sync
{
    public class ExchangeFolder
    {
        [XmlAttributeAttribute()]
        public string Id { get; set; }

        public StringList Path { get; set; }

        [XmlAttributeAttribute()]
        public string Type { get; set; }

        public bool CheckId( Folder folder )
        {
            return ( !string.IsNullOrEmpty( Id ) && folder.Id.UniqueId == Id );
        }
    }
}
