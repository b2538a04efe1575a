/*
 * Holds one CRM record as a Hashtable of field values, plus identity data (id, module, name, last
 * modification time), a dirty flag and an optional parent and children tree. Every write through
 * the indexer is logged at debug level while the static VerboseFieldValues switch is on, with the
 * value cut by Limit to its first line and 32 characters. Bulk copies through InitFrom and Append
 * also go through that indexer, so they are logged too. SetChildren links each child back to this
 * item as its parent.
 */
using System;
using System.Collections;
using System.Windows.Forms;


namespace VALRABEX.Common.Model
{
    /// <summary>
    /// Abstract piece of data. Stored in a mostly-freeform hashtable, with some support for hierarchical structures.
    /// Field names common to most CRM modules are accessible as properties.
    /// </summary>
    public class DataItem : Hashtable
    {
        public string ModuleName { get { return moduleName; } }
        // allow module to extend data objects with UI properties
        public object Adapter { get; set; }
        public bool DontSave{ get; set; }

        private ModuleInfo module;
        private string moduleName;
        public DataItem parent;
        public DataItem[] children;
        private bool dirty;
        private string id;
        private DateTime lastModificationTime;
        private string name;

        /// <summary>
        /// The two constructors fill different fields: this one sets only moduleName and leaves
        /// module null, while the other sets module and leaves moduleName null. ModuleName and
        /// ItemType therefore depend on which constructor built the item.
        /// </summary>
        public DataItem( string moduleName )
        {
            this.moduleName = moduleName;
        }

        public DataItem( ModuleInfo module, string id, DateTime lastModificationTime )
        {
            DontSave = false;
            this.module = module;
            this.id = id;
            LastModificationTime = lastModificationTime;
        }

        /// <summary>
        /// Copies id, DontSave, time, module, name and every hashtable entry, overwriting keys that
        /// already exist and keeping keys that other lacks. It does not copy moduleName, parent,
        /// children, the dirty flag or Adapter. Every key must be a string, or the foreach cast
        /// throws.
        /// </summary>
        public void InitFrom( DataItem other )
        {
            id = other.id;
            DontSave = other.DontSave;
            LastModificationTime = other.LastModificationTime;
            module = other.Module;
            name = other.name;
            foreach ( string key in other.Keys )
            {
                this[ key ] = other[ key ];
            }
        }
        public bool Dirty
        {
            get
            {
                return this.dirty;
            }
            set
            {
                dirty = value;
            }
        }
        /// <summary>
        /// Replaces any earlier children array and sets each child's parent to this item. Every
        /// element must be a DataItem, or the cast throws. An empty list gives a zero-length array,
        /// so HasChildren returns false.
        /// </summary>
        public void SetChildren( ArrayList chld )
        {
            children = new DataItem[ chld.Count ];
            int c = 0;
            foreach ( DataItem d in chld )
            {
                children[ c ] = d;
                d.parent = this;
                ++c;
            }
        }
        public bool HasChildren()
        {
            return ( children != null && children.Length > 0 );
        }
        /// <summary>
        /// Reads module.name, so it needs the item to have been built with a ModuleInfo or filled
        /// by InitFrom.
        /// </summary>
        public string ItemType
        {
            get
            {
                return module.name;
            }
        }
        public string Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }
        public DateTime LastModificationTime
        {
            get
            {
                return this.lastModificationTime;
            }
            set
            {
                this.lastModificationTime = value;
            }
        }
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }
        public ModuleInfo Module
        {
            get
            {
                return this.module;
            }
        }
        public static bool VerboseFieldValues = true;

        /// <summary>
        /// Concatenating with an empty string turns a missing or null value into "" and any other
        /// value into its ToString text.
        /// </summary>
        public string At( string key )
        {
            return this[ key ] + "";
        }
        /// <summary>
        /// Like InitFrom, it overwrites matching keys, and every key must be a string.
        /// </summary>
        public void Append( System.Collections.Hashtable ht )
        {
            foreach ( string key in ht.Keys )
                this[ key ] = ht[ key ];
        }
        /// <summary>
        /// Null or empty input comes back unchanged. With newlines disallowed, "abc" + NewLine +
        /// "def" becomes "abc...". A newline at position 0 is not cut. The length check runs
        /// afterwards, so a 40-character line with maxLen 32 becomes its first 32 characters plus
        /// "...", 35 in all.
        /// </summary>
        public static string Limit( string val, int maxLen, bool allowNewlines )
        {
            if ( !string.IsNullOrEmpty( val ) )
            {
                if ( !allowNewlines )
                {
                    int newlinePos = val.IndexOf( Environment.NewLine );
                    if ( newlinePos > 0 )
                    {
                        val = val.Substring( 0, newlinePos ) + "...";
                    }
                }
                if ( val.Length > maxLen )
                    val = val.Substring( 0, maxLen ) + "...";
            }
            return val;
        }
        /// <summary>
        /// The setter logs each assignment, including null values, which Limit passes through as
        /// "".
        /// </summary>
        public override object this[ object key ]
        {
            get
            {
                return base[ key ];
            }
            set
            {
                base[ key ] = value;
                if ( VerboseFieldValues )
                {
                    log.Debug( "[" + key + "]=" + Limit( value + "", 32, false ) );
                }
            }
        }

        /// <summary>
        /// The logger is named after the declaring type, DataItem.
        /// </summary>
        static log4net.ILog log = log4net.LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );
    }
}
