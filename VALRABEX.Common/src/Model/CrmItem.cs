/*
 * Holds one CRM record as a hashtable of field names to values. The record is bound to a module
 * descriptor, whose field list drives loading and saving, and to a ToolContext, whose CrmWrapper
 * does the remote calls. Load takes one of two paths. When there is no id, it fills defaults for a
 * new record. When there is an id, it fetches the record's fields and merges them in. Save sends
 * every module field plus the id, then reloads the saved record. For each link field whose id came
 * back empty, it retries the relation. Both constructors set module and ToolContext, which Load
 * and Save need.
 */
using System.Collections;
using System.Windows.Forms;
using System.Xml.Serialization;

using log4net;
using Microsoft.JScript;

using VALRABEX.Common;
using VALRABEX.Common.Model;
using System;

using System.Collections.Generic;

namespace VALRABEX.Common.Model
{
    /// <summary>
    /// Summary description for CrmItem.
    /// </summary>
    public class CrmItem: Hashtable
    {
        #region log
        /// <summary>
        /// A logger named after this class, used by Save to trace the relation check.
        /// </summary>
        private static ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        /// <summary>
        /// Supplies moduleFields for Load and Save, and displayFields for the relation check in
        /// Save.
        /// </summary>
        public CrmModuleDescriptor module;


        /// <summary>
        /// Null means the record does not exist in the CRM yet. Load tests it to choose between
        /// filling defaults and fetching.
        /// </summary>
        private string id;


        public static string DisplayFieldsFilter { get; set; }
        public ToolContext ToolContext { get; set; }


        /// <summary>
        /// Get Id
        /// </summary>
        public string Id
        {
            get
            {
                return id;
            }
            set {
                id = value;
            }
        }

        /// <summary>
        /// The last name takes precedence over the name field. For example, last "Lee" and first
        /// "Ann" give "Lee Ann". A missing first name gives "Lee " with a trailing space. Only name
        /// "Acme" gives "Acme", and neither field gives "?".
        /// </summary>
        public string GuessItemName()
        {
            string result = "?";
            if( this["last_name"] != null )
            {
                result = this["last_name"].ToString() + " " + this["first_name"];
            }
            else if( this["name"] != null )
            {
                result = this["name"].ToString();
            }
            return result;
        }

        /// <summary>
        /// Both a missing key and a null value come back as "", because the Hashtable indexer
        /// returns null for a key that is absent.
        /// </summary>
        public string StrVal( string key ) 
        {
            Object o = this[key];
            if( o == null ) return "";
            return o.ToString();
        }

        /// <summary>
        /// CrmItem constructor #1. In this case we have only itemId.
        /// Item must be downloaded from CRM.
        /// </summary>
        /// <parameter name="tc">Текущий контекст. Для получения середовища и других критических 
        /// данных типа session к примеру</parameter>
        /// <parameter name="modName">Имя модуля</parameter>
        /// <parameter name="id">ID существующего элемента</parameter>
        public CrmItem( ToolContext tc, string modname, string id )
        {
            // GetDescriptor returns a cached descriptor per module name, so records of the same
            // module share one descriptor.
            this.module = CrmModuleDescriptor.GetDescriptor( tc, modname);
            this.id = id;
            this.ToolContext = tc;       
        }


        /// <summary>
        /// CrmItem constructor #2. We have not ID, item must be uploaded later.
        /// </summary>
        /// <parameter name="tc">Текущий контекст. Для получения середовища и других критических 
        /// данных типа session к примеру</parameter>
        /// <parameter name="module">CrmModuleDescriptor - описалово модуля CRM</parameter>
        /// <parameter name="id">ID существующего элемента</parameter>
        public CrmItem( ToolContext tc, CrmModuleDescriptor module, string id )
        {
            this.module = module;
            this.id = id;
            this.ToolContext = tc;       
        }

        public void Load()
        {
            // Loads every field of the module, with nothing suppressed.
            Load( new List<string>() );
        }

        public void Load( List<string> suppressFields )
        {
            // New record: each field that is not suppressed gets a default value locally, with no
            // fetch from the CRM.
            if( id == null )
            {
                foreach( CrmFieldDescription fld in module.moduleFields )
                {
                    if( !suppressFields.Contains( fld.Name ) )
                    {
                        // Default for ordinary fields, which are stored as "" rather than left
                        // absent.
                        string value = "";
                        if( fld.Name.Equals( "assigned_user_id" ) )
                        {
                            // The assigned user fields default to the impersonated user.
                            value = ToolContext.CrmWrapper.GetImpersonatedUserId();
                        }
                        else if( fld.Name.Equals( "assigned_user_name" ) )
                        {
                            value = ToolContext.CrmWrapper.GetImpersonatedUserName();
                        }
                        // This runs after the user checks, so an enum field, even one named
                        // assigned_user_id, ends up with the first option name, or "" if it has no
                        // options.
                        if( fld.FieldType == CrmFieldTypeEnum.CFTEnum )
                        {
                            value = module.GetEnumFirstName( fld.Name );
                        }

                        // default dates were blank, leading to problems on save.
                        if (fld.FieldType == CrmFieldTypeEnum.CFTDate)
                        {
                            // just get the first value, which should always be today's date.
                            value = module.GetEnumFirstName( fld.Name );
                        }
                        // Every field that is not suppressed gets a key, even when its value is
                        // "".
                        this[fld.Name] = value;
                    }
                }
            }
            else
            {
                // Existing record: only the names that are not suppressed are requested from the
                // CRM.
                ArrayList fieldNames = new ArrayList();
                foreach( CrmFieldDescription fld in module.moduleFields )
                {
                    if( !suppressFields.Contains( fld.Name ) )
                    {
                        fieldNames.Add( fld.Name );                
                    }
                }
                string[] fieldNamesArray = (string[])fieldNames.ToArray( typeof(string) );
                Hashtable data = ToolContext.CrmWrapper.GetItem( module.name, this.id, fieldNamesArray );

                // Keys that are absent from the returned data keep any value the item already had.
                // Nothing is removed.
                UpdateFrom( data );
            }
        }
        /// <summary>
        /// Save item back to Crm.
        /// </summary>
        public void Save()
        {
            // The payload always carries the id, which is null for a new record, plus every module
            // field. A field never set here goes in as null.
            Hashtable data = new Hashtable();
            data.Add( "id", Id );
            foreach( CrmFieldDescription fld in module.moduleFields )
            {
                data[fld.Name] = this[fld.Name];
            }

            // SetItem returns the stored record's id, or null. On null the method ends without
            // reloading or checking relations.
            string newId = ToolContext.CrmWrapper.SetItem( module.name, data );
            if( newId != null )
            {
                Id = newId;

                // check if the relations saved.
                CrmItem crmItemReloaded = new CrmItem( ToolContext, this.module.name, newId );
                // A fresh copy is read back from the CRM, so the values compared below are the
                // stored ones, not this item's own.
                crmItemReloaded.Load();

                foreach( CrmDisplayField fld in module.displayFields )
                {
                    // Only link fields for which this item holds a non-empty id value are checked.
                    if( fld.link )
                    {
                        string firstIdV = StrVal( fld.idField );
                        if( "" != firstIdV )
                        {
                            log.Debug( "Checking if:" + fld.idField + " were properly saved" );

                            string valReread = crmItemReloaded.StrVal( fld.idField );
                            log.Debug( "Saved val:" + valReread );

                            // An empty value in the reloaded copy means the link was not stored,
                            // so it is created again with RelateTo using the id from this item.
                            if( valReread == "" )
                            {
                                log.Debug( "No. Trying to save it again" );
                                string errorMessage = string.Empty;
                                ToolContext.CrmWrapper.RelateTo(this.module.name, newId, fld.relatedModule, firstIdV, out errorMessage);
                            }
                        }
                    }
                }

            }

        }

        public  void  SetField( String name, Object value )
        {
            this[name] = value;
        }

        /// <summary>
        /// Overwrites matching keys and adds new ones. Keys that are not in data are left
        /// unchanged.
        /// </summary>
        public void UpdateFrom( Hashtable data )
        {
            foreach( string key in data.Keys )
            {
                this[key] = data[key];
            }
        }
    }
}
