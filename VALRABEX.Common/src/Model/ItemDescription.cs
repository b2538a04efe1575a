using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using System.Collections;
using System.Web;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Reflection;


namespace VALRABEX.Common.Model
{
    [XmlRoot("RepositoryInfo")]
    public class RepositoryInfo
    {
        [XmlArray("Modules")]
        public ModuleInfo[] modules;
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Process-wide cache filled by Init and keyed by repository name. A later Init of the same
        /// name replaces the entry.
        /// </summary>
        public static Dictionary<string, RepositoryInfo> knownRepositories = new Dictionary<string, RepositoryInfo>();

        /// <summary>
        /// static RepositoryInfo Get - quickly get some previously initialized repository
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static RepositoryInfo Get(string name)
        {
            // Returns null for names never initialized; it does not load anything.
            if (RepositoryInfo.knownRepositories.ContainsKey(name)) return RepositoryInfo.knownRepositories[name];
            return null;
        }

        /// <summary>
        /// get repository module component by name
        /// </summary>
        public ModuleInfo this[string name]
        {
            get
            {
                // Linear, case-sensitive search by module name. It throws when modules is null, as
                // with a document that has no Modules element.
                foreach (ModuleInfo m in modules)
                    if (m.name.Equals(name)) return m;
                return null;
            }
        }
        /// <summary>
        /// loads repository data from our resource
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static RepositoryInfo Load(ToolContext tc, string name)
        {
            RepositoryInfo repInfo = null;
            try
            {
                // Reads the embedded "syncdefs\<name>.xml"; override files are not merged on this
                // path.
                Stream resource = ResMgr.OpenResourceStream(tc, "syncdefs\\" + name + ".xml");
                XmlSerializer serializer = new XmlSerializer(typeof(RepositoryInfo));
                repInfo = (RepositoryInfo)serializer.Deserialize(resource);
                repInfo.InitHierarchy();
            }
            catch (Exception)
            {
                // Any failure, deserialization included, is only logged at debug level and the
                // method returns null.
                log.Debug("Could not load repository info for:"+name);
            }
            return repInfo;
        }


        /// <summary>
        /// loads repository data file with path and name specified
        /// </summary>
        /// <param name="name"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static RepositoryInfo Load(ToolContext tc, string path, string name)
        {
            RepositoryInfo repInfo = null;
            try
            {
                Stream resource = ResMgr.OpenResourceStream(tc, path, name + ".xml");
                XmlSerializer serializer = new XmlSerializer(typeof(RepositoryInfo));
                repInfo = (RepositoryInfo)serializer.Deserialize(resource);
                repInfo.InitHierarchy();
            }
            catch (Exception)
            {
                // Unlike the other overload, this one also shows a message box, so it must run
                // where a UI thread is available.
                System.Windows.Forms.MessageBox.Show("Unable to load:" + path + "\\" + name + ".xml");
                log.Debug("Could not load repository info for:" + name);
            }
            return repInfo;
        }

        /// <summary>
        /// returns an array of files satisfied specified pattern
        /// </summary>
        /// <param name="path"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public static string[] FindFilesByPattern(string path, string pattern)
        {
            // A missing or unreadable directory yields an empty array, so the absence of a
            // template folder is not an error.
            string[] files = new string[0];
            try
            {
                files = Directory.GetFiles(path, pattern);
            }catch{
            }
            return files;
        }

        /// <summary>
        /// loads repository info from some path in the local filesystem
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static RepositoryInfo LoadLocal(string fullPath, string[] templatePaths, string templatePattern)
        {
            RepositoryInfo repInfo = null;
            try
            {
              // The stream is closed as soon as the file has been read.
              XmlSerializer serializer = new XmlSerializer(typeof(RepositoryInfo));
              using (Stream resource = File.OpenRead(fullPath))
                  repInfo = (RepositoryInfo)serializer.Deserialize(resource);
              // The hierarchy is built before overrides are merged, so modules added by an
              // override get no owner links.
              repInfo.InitHierarchy();
                // Every file matching the pattern in each template path is merged in directory
                // listing order. For equal field names the later file wins.
                if (templatePaths != null && repInfo !=null) foreach (string templatePath in templatePaths)
                {
                        foreach (string fi in FindFilesByPattern(templatePath, templatePattern))
                        {
                            log.Debug("Merging with:" + fi);
                            // Passing null template paths stops recursion, so an override file is
                            // never itself merged with further overrides.
                            RepositoryInfo temInfo = LoadLocal(fi, null, string.Empty);
                            repInfo.MergeOverride(temInfo);
                        }
                }
            }
            catch (Exception)
            {
                log.Debug("Could not load repository info from:" + fullPath);
            }
            return repInfo;
        }

        /// <summary>
        /// merges definitoin with new definition files
        /// </summary>
        /// <param name="another"></param>
        public void MergeOverride(RepositoryInfo another)
        {
            // Merge rules: an unknown module is appended whole. For a known module, a same-named
            // field replaces the old one in its original position, and new fields are appended at
            // the end. For example, with fields a,b and override fields b',c the result is a,b',c.
            foreach(ModuleInfo anotherModule in another.modules){
                ModuleInfo foundModule = this[anotherModule.name];
                if (foundModule == null)
                {
                    
                    // Arrays are rebuilt on each addition because modules is a fixed array for XML
                    // serialization.
                    List<ModuleInfo> mil = new List<ModuleInfo>(modules);
                    mil.Add(anotherModule);
                    modules = mil.ToArray();
                    log.Debug("Loading module: " + anotherModule.name);
                }
                else{
                    // loading fields, replacing if needed
                    List<ModuleField> fdl = new List<ModuleField>();
                    foreach (ModuleField foundField in foundModule.fields)
                    {
                        ModuleField anotherField = anotherModule[foundField.name];
                        if (anotherField != null) fdl.Add(anotherField);
                        else fdl.Add(foundField);
                    }
                    foreach (ModuleField anotherField in anotherModule.fields)
                    {
                        ModuleField foundField = foundModule[anotherField.name];
                        if (foundField == null){
                            fdl.Add(anotherField);
                            log.Debug("Adding field: " + anotherModule.name + ":" + anotherField.name);
                        }
                    }
                    foundModule.fields = fdl.ToArray();
                }
            }
        }

        /// <summary>
        /// Links each module to the module named by its "Owner" attribute. An unknown owner is
        /// skipped silently.
        /// </summary>
        public void InitHierarchy()
        {
            // Calling this twice adds each subordinate twice, since AddSubordinate does not check
            // for duplicates.
            foreach (ModuleInfo mi in modules) {
                object o=mi.attr["Owner"];
                if (o != null) {
                    ModuleInfo owner = this[o.ToString()];
                    if (owner != null) { 
                        owner.AddSubordinate(mi);
                    }
                }
            }
        }

        /// <summary>
        /// initializes repository definition from path specified
        /// </summary>
        /// <param name="rep">- name of repository to load, can be null</param>
        /// <param name="path">- path to load from - if empty(null) - application executable path is used</param>
        public static RepositoryInfo Init(string path, string[] overridePaths, string rep)
        {
            try
            {
                // By default it looks in a "syncdefs" folder next to the executing assembly.
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "syncdefs");
                }
                // Overrides are the files named "<rep>.*.xml", so for rep "crm" a file
                // "crm.custom.xml" is merged into "crm.xml".
                RepositoryInfo repInfo = LoadLocal(Path.Combine(path, rep + ".xml"), overridePaths, rep + ".*.xml");
                // A failed load still stores null under rep, and Get then returns null for it.
                RepositoryInfo.knownRepositories[rep] = repInfo;
                return repInfo;
            }
            catch (Exception exc)
            {
                MessageBox.Show("Error loading repository definition:" + rep + " from " + path + ": " + exc.Message);
                log.Debug("Error initializing repository", exc);
            }
            return null;
        }


        //used to fill xml serializer sample xml
        public static void TestInfo()
        {
            ModuleInfo minfo = new ModuleInfo();
            minfo.name = "Mod1";
            minfo.localizedName = "Мод1";
            minfo.attr["Вид"] = "Справочник";
            minfo.attr["Тип"] = "Номенклатура";
            
            // The cast is needed because Init returns the ModuleField base type.
            ModuleFieldEnum fe = (ModuleFieldEnum)new ModuleFieldEnum().Init("fe");
            ModuleFieldEnumItem[] fei = { new ModuleFieldEnumItem("alfa", "альфа"), new ModuleFieldEnumItem("beta", "бета"), new ModuleFieldEnumItem("gamma", "гамма") };
            fe.enumValues = fei;
            ModuleFieldLink fl = new ModuleFieldLink();
            fl.Init("fl");
            fl.toModule = "Quotes";
            fl.relationshipName = "blahQuotes";
            fl.relatedFieldName = "QuoteName";
            ModuleField tf = new ModuleFieldText().Init("tf", "тф", false);
            tf.attr["attr1"] = "val1";
            tf.attr["attr2"] = "val2";
            ModuleField[] mfi = { tf, fe, 
                                new ModuleFieldInt().Init("fi", false), 
                                new ModuleFieldBool().Init("fb"), 
                                new ModuleFieldCurrency().Init("fc"), 
                                new ModuleFieldFloat().Init("ff"),
                                new ModuleFieldDate().Init("fd"),
                                new ModuleFieldTime().Init("ft"),
                                new ModuleFieldDateTime().Init("fdt"), fl };
            minfo.fields = mfi;
            RepositoryInfo rinfo = new RepositoryInfo();
            rinfo.modules = new ModuleInfo[]{minfo}; 
            try
            {
                XmlSerializer serial = new XmlSerializer(typeof(RepositoryInfo));
                // Create truncates an earlier, longer file, so no stale bytes remain.
                Stream f = File.Create("modRep.xml");
                serial.Serialize(f, rinfo);
                f.Close();
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("Exception:" + exc.Message + " :" + exc.StackTrace);
                while (exc.InnerException != null)
                {
                    exc = exc.InnerException;
                    System.Console.WriteLine("Inner Exception:" + exc.Message + " :" + exc.StackTrace);
                }
            }            
        }        
    }

    [XmlRoot("Module")]
    public class ModuleInfo
    {
        [XmlAttribute]
        public string name;                                 // module name(real)
        [XmlAttribute]
        public string localizedName;                         // one that is localized - EN/ RU versions?
        [XmlAttribute]
        public string adapterType;                      //when accessed, data will be from this adapter, instead of the conventional.


        /// <summary>
        /// Fields array
        /// </summary>
        [XmlArrayItem("Text", typeof(ModuleFieldText)),
        XmlArrayItem("Enum", typeof(ModuleFieldEnum)),
        XmlArrayItem("Int", typeof(ModuleFieldInt)),
        XmlArrayItem("Bool", typeof(ModuleFieldBool)),
        XmlArrayItem("Currency", typeof(ModuleFieldCurrency)),
        XmlArrayItem("Float", typeof(ModuleFieldFloat)),
        XmlArrayItem("Date", typeof(ModuleFieldDate)),
        XmlArrayItem("Time", typeof(ModuleFieldTime)),
        XmlArrayItem("DateTime", typeof(ModuleFieldDateTime)),
        XmlArrayItem("Link", typeof(ModuleFieldLink)),
        XmlArray("Fields")]
        public ModuleField[] fields;
        /// <summary>
        /// Wrapped in a proxy because XmlSerializer cannot serialize a Hashtable directly.
        /// </summary>
        [XmlElement("attr")]
        public HashtableSerializationProxy attr = new HashtableSerializationProxy();

        /// <summary>
        /// Runtime-only list, not serialized, and filled by InitHierarchy.
        /// </summary>
        private ArrayList subordinateModules = new ArrayList();

        public void AddSubordinate(ModuleInfo mi)
        {
            subordinateModules.Add(mi);
        }

        public ModuleInfo[] GetSubordinates()
        {
            return (ModuleInfo[])subordinateModules.ToArray(typeof(ModuleInfo));
        }

        /// <summary>
        /// Gets field description  by name
        /// </summary>
        public ModuleField this[string name] {
            get
            {
                // Throws when fields is null, as with a module declared without a Fields element.
                foreach (ModuleField fd in fields)
                    if (fd.name.Equals(name)) return fd;
                return null;
            }

        }

        /// <summary>
        /// Example: fields a and b with separator ", " give "a (A), b (B)".
        /// </summary>
        public string GetFieldList(string sep)
        {
            string res = "";
            string s = "";
            foreach (ModuleField fd in fields)
            {
                res += s + fd.name + " (" + fd.localizedName + ")";
                s = sep;
             }
            return res;
        }
    }

    /// <summary>
    /// XmlSerializer treats an ICollection as a list: it needs the int indexer and
    /// Add(DictionaryEntry), and writes each entry as a DictionaryEntry.
    /// </summary>
    public class HashtableSerializationProxy : ICollection
    {

        // Instance variables
        Hashtable _hashTable;
        IDictionaryEnumerator _enumerator;
        int _position=-1;
        public HashtableSerializationProxy()
        {
            _hashTable = new Hashtable();
            _position = -1;
        }

        // Helper Methods
        public void Add(object key, object val)
        {
            _hashTable[key] = val;
        }
        // Important - use a default indexer for access 
        // to items in the Hashtable
        public object this[object key]
        {
            get { return _hashTable[key]; }
            set { _hashTable[key] = value; }
        }

        /// <summary>
        /// Positional access walks a cached enumerator; a lower index resets it. Any change to the
        /// table after the enumerator is cached makes MoveNext throw.
        /// </summary>
        public DictionaryEntry this[int index]
        {
            get
            {
                if (_enumerator == null) _enumerator = _hashTable.GetEnumerator();
                if (index < _position) { 
                    _enumerator.Reset();
                    _position = -1;
                }
                while (_position < index)
                {
                    // An index at or past Count fails here or at Entry rather than with an index
                    // error.
                    _enumerator.MoveNext();
                    _position++;
                }
                return _enumerator.Entry;
            }
        }
        /// <summary>
        ///  generic class methods that need to be 
        ///      implemented by all abstract classes            
        /// </summary>
        public void Add(DictionaryEntry de)
        {
            _hashTable[de.Key] = de.Value;
        }
        public int Count
        {
            get { return _hashTable.Count; }
        }

        // ICollection Support
        public bool IsSynchronized
        {
            get { return _hashTable.IsSynchronized; }
        }
        public object SyncRoot
        {
            get { return _hashTable.SyncRoot; }
        }
        public void CopyTo(Array array, int index)
        {
            _hashTable.CopyTo(array, index);
        }
        public IEnumerator GetEnumerator()
        {
            return _hashTable.GetEnumerator();
        }
    }


    public abstract class ModuleField
    {
        /// <summary>
        /// UnknownType and TextType share the value 1, so the base field reports the same type as a
        /// text field.
        /// </summary>
        public enum FieldType {
            UnknownType=1,
            TextType=1,
            EnumType=2,
            IntType=3,
            BoolType=4,
            CurrencyType=5,
            FloatType=6,
            DateType=7,
            TimeType=8,
            DateTimeType=9,
            LinkType=10,
            Date=DateType,
            Time=TimeType,
            DateTime=DateTimeType
        }
        [XmlAttribute]
        public string name;                                 // field name in any repository (real)
        [XmlAttribute]
        public string accessAs;                          // access over interop field as property or method?
        [XmlAttribute]
        public string writeAs;                           // setting property as property or method?
        [XmlAttribute]
        public string localizedName;                         // localized (=русское) name
        /// <summary>
        /// When true the field can be shown but not assigned to a processed module.
        /// </summary>
        [XmlAttribute]
        public bool displayOnly;  //    could not assign to a processed module though visibility in appliers etc.
        [XmlElement("attr")]
        public HashtableSerializationProxy attr = new HashtableSerializationProxy();
        public virtual FieldType GetFieldType()
        {
            return FieldType.UnknownType;
        }
        public ModuleField Init(string name, string localizedName, bool displayOnly)
        {
            this.name = name;
            this.localizedName = localizedName;
            this.displayOnly = displayOnly;
            return this;
        }

        /// <summary>
        /// Uses the name as the localized name as well.
        /// </summary>
        public ModuleField Init(string name, bool displayOnly)
        {
            Init(name, name, displayOnly);
            return this;
        }
        /// <summary>
        /// initializes field, visible for modify  
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ModuleField Init(string name)
        {
            Init(name, name, false);
            return this;
        }

    }

    /// <summary>
    /// data field of type Text
    /// </summary>
    public class ModuleFieldText : ModuleField
    {
        public override FieldType GetFieldType()
        {
            return FieldType.TextType;
        }
    }

    /// <summary>
    /// simple struct to hold enum value together with its presentation
    /// </summary>
    public struct ModuleFieldEnumItem
    {
        /// <summary>
        /// Initializes an instance
        /// </summary>
        /// <param name="name"></param>
        /// <param name="displayName"></param>
        public ModuleFieldEnumItem(string name, string displayName)
        {
            this.dbName = name;
            this.displayName = displayName;
        }
        public ModuleFieldEnumItem(string name) : this(name, name) { }

        /// <summary>
        /// dbName is the stored value and displayName the text shown to the user.
        /// </summary>
        [XmlAttribute]
        public string dbName;
        [XmlAttribute]
        public string displayName;
    }
    /// <summary>
    /// Data field of enumerative type,
    /// </summary>
    public class ModuleFieldEnum : ModuleField
    {
        /// <summary>
        /// one of possible enums defined for this field
        /// </summary>
        [XmlElement("EnumValue")]
        public ModuleFieldEnumItem[] enumValues;

        public override FieldType GetFieldType()
        {
            return FieldType.EnumType;
        }
    }

    /// <summary>
    /// data field of type int
    /// </summary>
    public class ModuleFieldInt : ModuleField
    {
        public override FieldType GetFieldType()
        {
            return FieldType.IntType;
        }
    }

    /// <summary>
    /// data field of type bool - think, this could be abstracted to enum
    /// </summary>
    public class ModuleFieldBool : ModuleField
    {
        public override FieldType GetFieldType()
        {
            return FieldType.BoolType;
        }
    }
    /// <summary>
    /// data field of type currency
    /// </summary>
    public class ModuleFieldCurrency : ModuleField
    {
        public override FieldType GetFieldType()
        {
            return FieldType.CurrencyType;
        }
    }
    /// <summary>
    /// data field of type real number (double)
    /// </summary>
    public class ModuleFieldFloat : ModuleField
    {
        public override FieldType GetFieldType()
        {
            return FieldType.FloatType;
        }
    }
    /// <summary>
    /// data field of type date
    /// </summary>
    public class ModuleFieldDate : ModuleField
    {
        public override FieldType GetFieldType()
        {
            return FieldType.DateType;
        }
    }
    /// <summary>
    /// data field of type time
    /// </summary>
    public class ModuleFieldTime : ModuleField
    {
        public override FieldType GetFieldType()
        {
            return FieldType.TimeType;
        }
    }
    /// <summary>
    /// data field of type date+time
    /// </summary>
    public class ModuleFieldDateTime : ModuleField
    {
        public override FieldType GetFieldType()
        {
            return FieldType.DateTimeType;
        }
    }

    /// <summary>
    /// data field describing link from one data item to other
    /// </summary>
    public class ModuleFieldLink : ModuleField
    {
        /// <summary>
        /// Link target module and relationship. Serialized as attributes of the Link element.
        /// </summary>
        [XmlAttribute]
        public bool multiple;                                   // is our link multiple?
        
        [XmlAttribute]
        public string toModule;                                 // module name we point to
        [XmlAttribute]
        public string relationshipName;                                 // relationship name in the opposite module to this module
        [XmlAttribute]
        public string relatedFieldName;

        public override FieldType GetFieldType()
        {
            return FieldType.LinkType;
        }
    }
}
