/*
 * Turns an XML string containing attendee elements into an array of AttendeeInfo objects, and
 * formats that array back into text with one attendee per line. Init must run before ToString,
 * because ToString walks the array that Init builds.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Xml.Serialization;

namespace VALRABEX.Common.Model
{
    /// <summary>
    /// Summary description for AttendeesInfo.
    /// </summary>
    /// 
    [XmlRoot( "attendee" )]
    public class AttendeeInfo 
    {
        public string id;
        public string first_name;
        public string last_name;
        public string email1;

        public override string ToString()
        {
            // The arguments are reordered by index. For example, first "Ann", last "Lee", email
            // "e1" and id "7" produce "Lee, Ann e1#7#".
            return String.Format( "{1}, {0} {2}#{3}#", first_name, last_name, email1, id );
        }
    }

    public class AttendeesInfo 
    {
		public AttendeeInfo[] attendees; 

        public override string ToString()
        {
            string outStr = "";
            // The array is null until Init has run, so calling ToString before Init throws.
            foreach( AttendeeInfo att in attendees )
            {
                outStr += att.ToString() + "\n";
            }
            return outStr;
        }

        public void Init( string contents )
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, Load does not fetch external resources such as DTDs that the
            // string refers to.
            doc.XmlResolver = null;
            doc.Load( new StringReader( contents ) );

            // Matches attendee elements at any depth, not only the direct children of the root.
            XmlNodeList nodes = doc.GetElementsByTagName("attendee");

            XmlSerializer serializer = new XmlSerializer( typeof(AttendeeInfo) );

            ArrayList attendeesList = new ArrayList();
            foreach( XmlNode node in nodes )
            {
                // Each element is deserialized on its own, so it must be a complete attendee
                // element that the AttendeeInfo root can read.
                XmlNodeReader reader = new XmlNodeReader( node );
                AttendeeInfo att = (AttendeeInfo) serializer.Deserialize(reader);
                attendeesList.Add( att );
            }
            attendees = (AttendeeInfo[])attendeesList.ToArray( typeof( AttendeeInfo ) );
        }
	}
}
