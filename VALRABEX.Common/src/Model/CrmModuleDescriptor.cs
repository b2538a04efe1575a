/*
 * Describes how one CRM module is shown and listed: its display fields, list columns, filter
 * fields and default sort. The layout is read with XmlSerializer from vardefs\<name>.xml under the
 * root name SugarModuleDescriptor. Init adds the live field list from the CRM wrapper.
 * GetDescriptor caches one descriptor per module name in a static table. If loading the file
 * fails, it builds a descriptor from the live fields, and Dump generates and writes a layout file.
 * The lookup helpers all go through moduleFields, which is not serialized and is set only by Init.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml;

using log4net;
using Microsoft.JScript;

using VALRABEX.Common;
using VALRABEX.Common.Model;


namespace VALRABEX.Common.Model
{
    /// <summary>
    /// Summary description for CrmModuleDescriptor.
    /// </summary>
    
	[XmlRoot("DisplayField")]
    public class CrmDisplayField
    {
        /// <summary>
        /// Every member of this class is written as an XML attribute on a DisplayField element.
        /// </summary>
        [XmlAttribute] 
        public string name;
        [XmlAttribute] 
        public string category;
        [XmlAttribute] 
        public bool readOnly;
        /// <summary>
        /// When true, CrmItem.Save reads idField and relatedModule for the relation check.
        /// </summary>
        [XmlAttribute] 
        public bool link;
        [XmlAttribute] 
        public bool isUserId;
        [XmlAttribute] 
        public bool required;

        /// <summary>
        /// Dump writes the literal "*MOD*" for generated link fields, and "Users" for the assigned,
        /// created and modified user fields.
        /// </summary>
        [XmlAttribute] 
        public string relatedModule;
        [XmlAttribute] 
        public string displayField;
        /// <summary>
        /// The name of this module's field that holds the related record's id. Save compares its
        /// value before and after the reload.
        /// </summary>
        [XmlAttribute] 
        public string idField;
        [XmlAttribute] 
        public string relatedIdField;
        [XmlAttribute] 
        public string relatedNameFields;
        [XmlAttribute] 
        public string relatedOutlookProperties;
    }

	/// <summary>
	/// A list column: the field name, its width and whether the column can be sorted. Dump gives
	/// every generated column width 50 and sortable true.
	/// </summary>
	[XmlRoot("ListField")]
    public class CrmListField
    {
        [XmlAttribute] 
        public string name;
        [XmlAttribute] 
        public int width;
        [XmlAttribute] 
        public bool sortable;
    }
	
	
	/// <summary>
	/// GetDescriptor and Dump both override this root with SugarModuleDescriptor, so on those paths
	/// the XML root is that name.
	/// </summary>
	[XmlRoot("CrmModuleDescriptor")]
	public class CrmModuleDescriptor
	{
        [XmlAttribute] 
        public string name;
        /// <summary>
        /// Not part of the XML. It is filled only by Init, and the lookup helpers return their
        /// fallbacks while it is null.
        /// </summary>
        [XmlIgnore] 
		public CrmFieldsList moduleFields;

        /// <summary>
        /// Written as repeated DisplayField elements directly under the root, with no wrapper
        /// element around the array.
        /// </summary>
        [XmlElement("DisplayField")]
        public CrmDisplayField[] displayFields;

        [XmlElement("ListField")]
        public CrmListField[] listFields;

        [XmlElement("FilterByField")]
        public string[] filterFields;

        [XmlIgnore]
        public ToolContext ToolContext { get; set; }

        /// <summary>
        /// The XML attribute name differs from the field name, so files must use defaultSortBy.
        /// </summary>
        [XmlAttribute( "defaultSortBy" )]
        public string defaultOrderBy;
        [XmlAttribute( "defaultSortAsc" )]
        public bool defaultSortAsc;


        /// <summary>
        /// XmlSerializer needs a parameterless constructor to create the instance before it fills
        /// in the XML values.
        /// </summary>
        public CrmModuleDescriptor(){}


        /// <summary>
        /// Produces a descriptor with live fields but no layout arrays. Dump fills those in.
        /// </summary>
        public CrmModuleDescriptor( ToolContext tc, string name )
        {
            this.name = name;
            Init( tc );
        }

        public void Init( ToolContext tc )
        {
            this.ToolContext = tc;
            // Calls the CRM wrapper each time. GetDescriptor calls Init after deserializing,
            // because moduleFields is never read from XML.
            moduleFields = tc.CrmWrapper.GetModuleFields(name);
        }

        /// <summary>
        /// Returns "" unless the field exists, is an enum and has at least one option. In that case
        /// it returns the name of option 0.
        /// </summary>
        public string GetEnumFirstName( string fieldName )
        {
            CrmFieldDescription field = FindField( fieldName );
            if( field != null )
            {
                if( field.FieldType == CrmFieldTypeEnum.CFTEnum &&
                    field.Options.Count > 0 )
                {
                    return field.Options[0].Name;
                }
                return "";
            }
            return "";
        }

        /// <summary>
        /// Looks up the option by its name through Options.Find and returns its value. It returns
        /// "" for a missing field, a non-enum field or an unknown name.
        /// </summary>
        public string GetEnumValueByName( string fieldName, string enumName ) // free, busy
        {
            CrmFieldDescription field = FindField(fieldName);
            if (field != null)
            {
                if (field.FieldType == CrmFieldTypeEnum.CFTEnum)
                {
                    CrmNameValue nv = field.Options.Find(enumName);
                    if (nv != null)
                    {
                        return nv.Value;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// A linear scan that returns the name of the first option whose value equals enumValue. It
        /// returns "" when nothing matches.
        /// </summary>
        public string GetEnumNameByValue( string fieldName, string enumValue ) // free, busy
        {
            CrmFieldDescription field = FindField(fieldName);
            if (field != null)
            {
                if (field.FieldType == CrmFieldTypeEnum.CFTEnum)
                {
                    foreach (CrmNameValue v in field.Options)
                    {
                        if (v.Value.Equals (enumValue) )
                        {
                            return v.Name;
                        }
                    }
                }
            }
            return "";
        }

        public CrmFieldDescription FindField( string name )
        {
            // Null before Init, so every caller below falls back to its default.
            if( moduleFields != null )
                return moduleFields.Find( name );
            else
                return null;
        }

        /// <summary>
        /// Falls back to the raw field name, so callers always get a displayable string.
        /// </summary>
        public string FindLabel( string fieldName )
        {
            CrmFieldDescription desc = FindField( fieldName );
            if( desc != null )
                return desc.Label;
            else
                return fieldName;
        }

        /// <summary>
        /// Unknown fields are treated as plain strings.
        /// </summary>
        public CrmFieldTypeEnum FindType( string fieldName )
        {
            CrmFieldDescription desc = FindField( fieldName );
            if( desc != null )
                return desc.FieldType;
            else
                return CrmFieldTypeEnum.CFTString;
        }
        
        // This is a weak attempt to get a standard order to fields, roughly in 
        // the way the Crm UI displays them.  So for example, first and last names 
        // tend to be near the beginning, and the date and user fields settle at the end.
        private int ItemNamePos(string name)
        {
            // Gives each field name a rank, and lower ranks sort earlier. For example, "name" gets
            // 0, "home_phone" gets 101 because it contains "phone", "description" gets 1*1000+100
            // = 1100, other fields get 1000 and the audit fields get 10000.
            switch( name )
            {
                case "date_modified": 
                case "date_entered": 
                case "modified_user_id":
                case "created_by":
                    return 10000;

                case "name":         return 0;
                case "last_name":    return 1;
                case "first_name":   return 2;
                case "salutation":   return 3;
                case "title":        return 4;
                case "department":   return 5;

                case "assigned_user_id": return 30;

                case "description": 
                    return 1 * 1000 + 100;

                default:
                {
                    // The order of these checks matters: a name containing both "email" and
                    // "phone" ranks 100.
                    if( name.IndexOf( "email" ) >= 0 ) return 100;
                    if( name.IndexOf( "phone" ) >= 0 ) return 101;
                    if( name.IndexOf( "fax" ) >= 0 ) return 102;
                    return 1000;
                }
            }
        }
        
        /// <summary>
        /// Builds a default layout from the live field list, then sorts it and writes it to
        /// vardefs\&lt;name&gt;.xml. The file is written under the root name SugarModuleDescriptor.
        /// </summary>
        public void Dump()
        {
            // Every generated layout sorts by name in ascending order, whatever the module.
            defaultOrderBy = "name";
            defaultSortAsc = true;


            ArrayList display = new ArrayList();
            ArrayList list = new ArrayList();

            foreach (CrmFieldDescription field in moduleFields)
            {
                // The deleted and id fields never appear in a generated layout.
                if( field.Name == "deleted" 
                    || field.Name == "id" ) 
                    continue;
                // IndexOf > 0 only matches when the text does not start the name.
                if( field.Name.IndexOf( "accept_status_field" ) > 0 ) continue;


                CrmDisplayField disField = new CrmDisplayField();

                disField.name = field.Name;
                disField.category = "All";

                // Only fields typed as links get the link settings below. The check for
                // assigned_user_id later forces them as well.
                disField.link = ( field.FieldType == CrmFieldTypeEnum.CFTLink );
                if( disField.link )
                {
                    // Both values default to the field's own name, and the two suffix checks below
                    // can change them.
                    String displayLink = field.Name;
                    String idLink = field.Name;

                    // check it is not a relationship field  _name _id
                    if( field.Name.EndsWith( "_name" ) 
                        && FindField( field.Name.Substring( 0, field.Name.Length - 5 ) + "_id" )
                            != null )
                    {
                        // For example, "account_name" with an "account_id" field present links the
                        // display "account_name" to the id "account_id".
                        displayLink = field.Name;
                        idLink = field.Name.Substring( 0, field.Name.Length - 5 ) + "_id";
                    }

                    // check it is not a relationship field name id
                    if( field.Name.EndsWith( "_name" ) 
                        && FindField( field.Name.Substring( 0, field.Name.Length - 5 ) )
                            != null )
                    {
                        // This runs after the check above, so if a bare "account" field also
                        // exists, the id becomes "account".
                        displayLink = field.Name;
                        idLink = field.Name.Substring( 0, field.Name.Length - 5 );
                    }

                    // исправление имени связанных полей
                    if( field.Name.EndsWith( "_id" ) 
                        && FindField( field.Name.Substring( 0, field.Name.Length - 3 ) + "_name" )
                            != null
                     || field.Name.EndsWith( "_id" ) 
                        && FindField( field.Name + "_name" ) != null )
                    {
                        // скипаем такие связанные поля - НЕ СОХРАНЯТЬ
                        continue;
                    }


                    // Reaching this point means the field was not an "_id" field paired with a
                    // "_name" field. For example, "account_id" is skipped when "account_name"
                    // exists, so only the name side is written.
                    disField.idField = idLink;
                    disField.displayField = displayLink;
                    disField.relatedNameFields = "name";
                    disField.relatedIdField = "id";
                    disField.relatedModule = "*MOD*";
                }
                
                // Reset for every field, because the new object's default is already false and
                // only the audit fields below set it to true.
                disField.readOnly = false;
                if( field.Name == "date_modified" 
                    || field.Name == "date_entered" 
                    || field.Name == "modified_user_id"
                    || field.Name == "created_by" )
                {
                    // Audit fields are grouped under Other and marked read-only.
                    disField.category = "Other";
                    disField.readOnly = true;
                }

                if( field.Name == "assigned_user_id" )
                {
                    // Forced to be a link to the Users module even when the field type is not a
                    // link.
                    disField.link = true;
                    disField.idField = "assigned_user_id";
                    disField.displayField = "assigned_user_name";
                    disField.relatedModule = "Users";
                    disField.relatedNameFields = "user_name";
                    disField.relatedIdField = "id";
                }

                if( field.Name == "created_by"
                    || field.Name.StartsWith( "modified_by" ) )
                {
                    // Only the related module is set here. The id and display settings stay as
                    // they were.
                    disField.relatedModule = "Users";
                }

                // IndexOf > 0 requires the word after the first character. For example,
                // "primary_address_street" falls under Address.
                if( field.Name.IndexOf( "address" ) > 0 )
                {
                    disField.category = "Address";
                    if( field.Name.IndexOf( "billing" ) > 0 ) disField.category = "Billing Address";
                    if( field.Name.IndexOf( "shipping" ) > 0 ) disField.category = "shipping";
                }
                // This runs last, so a phone, email or fax name overrides any category set above,
                // including Address and Other.
                if( ( field.Name.IndexOf( "phone" ) >= 0 )
                    || ( field.Name.IndexOf( "email" ) >= 0 )
                    || ( field.Name.IndexOf( "fax" ) >= 0 )
                    )
                {
                    disField.category = "Contact Information";
                }
                
                // Every field that passes the skips above becomes a display field.
                display.Add(disField);

                // List columns leave out address fields and any field ending in "_id".
                if( field.Name.IndexOf( "address" ) < 0 
                        && !field.Name.EndsWith( "_id" ) )
                {
                    CrmListField listField = new CrmListField();
                    listField.name = disField.name;
                    listField.sortable = true;
                    listField.width = 50;
                    list.Add( listField );
                }
            }

            displayFields = (CrmDisplayField[])display.ToArray(typeof(CrmDisplayField));
            listFields = (CrmListField[]) list.ToArray( typeof(CrmListField));

            // The same two filter fields are written for every module.
            filterFields = new string[] { 
                    "last_name", 
                    "first_name"
                };

            // In this exercise extremely crude sorting of the field lists will occur.
            // For each item, its position value will be looked up in the
            // ItemNamePos function above.  So for example, first and last name 
            // are first and second, and the date_modified is last.
            // Basically, it will approximate to the standard order Crm uses for
            // Contacts.
            for( int i=0; i<displayFields.Length; ++i )
            {
                // An exchange sort by rank that swaps whenever an earlier entry ranks higher. It
                // is quadratic in the number of fields, and fields with equal ranks may not keep
                // their original order.
                for( int j=i+1; j<displayFields.Length;++j )
                {
                    if( ItemNamePos(displayFields[i].name) > ItemNamePos(displayFields[j].name) )
                    {
                        CrmDisplayField t = displayFields[i];
                        displayFields[i] = displayFields[j];
                        displayFields[j] = t;
                    }
                }
            }
            
            // The same ranking is applied to the list columns.
            for( int i=0; i<listFields.Length; ++i )
            {
                for( int j=i+1; j<listFields.Length;++j )
                {
                    if( ItemNamePos(listFields[i].name) > ItemNamePos(listFields[j].name) )
                    {
                        CrmListField t = listFields[i];
                        listFields[i] = listFields[j];
                        listFields[j] = t;
                    }
                }
            }
    

            // Create truncates any existing file, so no old bytes remain at its end.
            Stream stm = File.Create( Path.Combine( ResMgr.LocalResourceRoot, "vardefs\\" + name + ".xml" ) ); 

            // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpref/html/frlrfSystemXmlSerializationXmlSerializer.asp
            XmlSerializer serializer = new XmlSerializer( typeof( CrmModuleDescriptor ), new XmlRootAttribute( "SugarModuleDescriptor" ) );
            // The root is written as SugarModuleDescriptor so that GetDescriptor, which reads with
            // the same root, can load the file back.
            serializer.Serialize( stm, this );
            stm.Close(); 
        }
        /// <summary>
        /// A static cache keyed by module name and shared by every ToolContext. Once an entry is
        /// added, it is never replaced.
        /// </summary>
        private static Hashtable moduleDescriptors = new Hashtable();
        
        public static CrmModuleDescriptor GetDescriptor( ToolContext tc, string name )
        {
            // The Hashtable indexer returns null for a name that is not cached, which starts the
            // load path.
            CrmModuleDescriptor md = (CrmModuleDescriptor)moduleDescriptors[name];
            if( md == null )
            {
                Stream stm = null;
                try
                {
                    stm = ResMgr.OpenResourceStream( tc, "vardefs\\" + name + ".xml" );

                    // The root override matches the one Dump writes with. Without it,
                    // deserialization would expect the CrmModuleDescriptor root.
                    XmlRootAttribute xRoot = new XmlRootAttribute( "SugarModuleDescriptor" );
                    XmlAttributes xAttrs = new XmlAttributes();
                    xAttrs.XmlRoot = xRoot;
                    XmlAttributeOverrides xaors = new XmlAttributeOverrides();
                    xaors.Add(typeof(CrmModuleDescriptor) , xAttrs );

                    XmlSerializer serializer = new XmlSerializer( typeof( CrmModuleDescriptor ), xaors );
                    // The `as` cast yields null if the result is not a descriptor. The Init call
                    // then throws, which sends control to the catch block.
                    md = serializer.Deserialize( stm ) as CrmModuleDescriptor;
                    stm.Close(); 
                    // The descriptor is cached only after Init succeeds.
                    md.Init( tc );
                    moduleDescriptors[name] = md;
                }
                catch( Exception )
                {
                    // Closes the stream if the failure happened before the close in the try block.
                    if( stm != null ) stm.Close();
                    // Fallback: a descriptor built from the live fields only.
                    md = new CrmModuleDescriptor( tc, name );
                    md.Init( tc );
                    moduleDescriptors[name] = md;
                    // The descriptor is cached before Dump runs. If Dump throws, the exception
                    // leaves GetDescriptor, but later calls still get the cached descriptor.
                    md.Dump(); // works at least for contact
                }
            }

            return md;
        }
	}
}
