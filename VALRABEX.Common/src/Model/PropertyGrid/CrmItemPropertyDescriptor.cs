/*
 * Exposes one field of a CRM item as a typed property-grid property whose stored form is text. The
 * field type picks the property type, the converter or editor attributes and the conversions.
 * GetValue parses the stored text into DateTime, bool, double, int or an enum value, and SetValue
 * turns the grid's value back into text through the item's wrapper or module. The display field
 * supplies the category, the read-only flag, the link picker and the user-id lookup.
 */
using System;
using System.ComponentModel;
using log4net;

namespace VALRABEX.Common.Model.PropertyGrid
{
    public class CrmItemPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// The item that is read and written. The component argument of GetValue and SetValue is
        /// ignored, so each descriptor stays bound to the item it was built with.
        /// </summary>
        CrmItem _CrmItem;
        /// <summary>
        /// Public because the editors and converters read its Name through the descriptor taken
        /// from the grid context.
        /// </summary>
        public CrmFieldDescription _field;
        public CrmDisplayField _displayField;

        /// <summary>
        /// The field label becomes the property's shown name. No attributes go to the base, because
        /// Attributes is overridden below.
        /// </summary>
        internal CrmItemPropertyDescriptor(CrmItem d, CrmDisplayField displayField, CrmFieldDescription field)
            : base(field.Label, null)
        {
            _CrmItem = d;
            _displayField = displayField;
            _field= field;
        }

        /// <summary>
        /// Builds a new collection on each call holding a single attribute chosen by field type.
        /// Bool gets the checkbox painter, link gets the picker, and enum, date, time and int get a
        /// converter; other types get an empty collection.
        /// </summary>
        public override System.ComponentModel.AttributeCollection Attributes
        {
            get
            {
                
                if(_field.FieldType==CrmFieldTypeEnum.CFTBool)
                {
                    EditorAttribute attributes = new
                        EditorAttribute(typeof(CheckBoxInPropertyGridEditor),typeof(System.Drawing.Design.UITypeEditor));

                     return new AttributeCollection(new Attribute[]{attributes});
                }
                else if (_field.FieldType==CrmFieldTypeEnum.CFTLink)
                {
                    EditorAttribute attributes = new
                        EditorAttribute(typeof(CrmLinkUITypeEditor), typeof(System.Drawing.Design.UITypeEditor));

                    return new AttributeCollection(new Attribute[] { attributes });
                }
                else if (_field.FieldType==CrmFieldTypeEnum.CFTEnum)
                {
                    return new AttributeCollection(new Attribute[]{new TypeConverterAttribute(typeof(CrmEnumConverter))});
                }
                else if (_field.FieldType == CrmFieldTypeEnum.CFTDate || _field.FieldType==CrmFieldTypeEnum.CFTDateTime)
                {
                    return new AttributeCollection(new Attribute[] { new TypeConverterAttribute(typeof(DateConverter)) });
                }
                else if (_field.FieldType == CrmFieldTypeEnum.CFTTime)
                {
                    return new AttributeCollection(new Attribute[] { new TypeConverterAttribute(typeof(TimeConverter)) });
                }
                else if (_field.FieldType == CrmFieldTypeEnum.CFTInt)
                {
                    return new AttributeCollection(new Attribute[] { new TypeConverterAttribute(typeof(Int32Converter)) });
                }

                
                return new AttributeCollection(new Attribute[0]);
            }
        }
        /// <summary>
        /// Has to match what GetValue returns for each type. For example, a float field reports
        /// double because GetValue yields a double.
        /// </summary>
        public override Type PropertyType
        {
            get
            {
                if(_field.FieldType==CrmFieldTypeEnum.CFTEnum)
                {
                    return typeof(CrmEnum);
                }
                else if(_field.FieldType==CrmFieldTypeEnum.CFTBool)
                {
                    return typeof(bool);
                }
                else if(_field.FieldType==CrmFieldTypeEnum.CFTDateTime || 
                    _field.FieldType==CrmFieldTypeEnum.CFTDate || 
                    _field.FieldType==CrmFieldTypeEnum.CFTTime)
                {
                    return typeof(DateTime);
                }
                else if(_field.FieldType==CrmFieldTypeEnum.CFTFloat)
                {
                    return typeof(double);
                }
                else if (_field.FieldType == CrmFieldTypeEnum.CFTInt)
                {
                    return typeof(int);
                }
                return typeof(string);
            }
        }
        
        public override void SetValue(object component, object value)
        {
            //converting back to string before set

            if(_field.FieldType==CrmFieldTypeEnum.CFTDateTime ||
                _field.FieldType==CrmFieldTypeEnum.CFTDate || 
                _field.FieldType==CrmFieldTypeEnum.CFTTime)
            {
                // A DateTime is formatted by the wrapper into the CRM text form for the exact
                // field type. Any other value, such as a null, is stored as given.
                if(value is DateTime)
                {
                    if(_field.FieldType==CrmFieldTypeEnum.CFTDateTime)
                    {
                        _CrmItem[_field.Name]=_CrmItem.ToolContext.CrmWrapper.MakeCrmDateTime((DateTime)value);
                    }
                    if(_field.FieldType==CrmFieldTypeEnum.CFTDate)
                    {
                        _CrmItem[_field.Name]=_CrmItem.ToolContext.CrmWrapper.MakeCrmDate((DateTime)value);
                    }
                    if(_field.FieldType==CrmFieldTypeEnum.CFTTime)
                    {
                        _CrmItem[_field.Name]=_CrmItem.ToolContext.CrmWrapper.MakeCrmTime((DateTime)value);
                    }
                }
                else
                {
                    _CrmItem[_field.Name]=value;
                }
            }
            //if it's a checkbox...
            else if(_field.FieldType==CrmFieldTypeEnum.CFTBool)
            {
                // Stores "1" or "0", which is the form the checkbox painter tests for.
                if((bool)value)
                {
                    _CrmItem[_field.Name]="1";
                }
                else
                {
                    _CrmItem[_field.Name]="0";
                }
            }
            else if(_field.FieldType==CrmFieldTypeEnum.CFTFloat)
            {
                double d=(double)value;
                // The round-trip format with the invariant culture keeps every decimal and a dot
                // separator, and zero is stored as "0".
                _CrmItem[_field.Name]=d.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
            }
            else if(_field.FieldType==CrmFieldTypeEnum.CFTInt)
            {
                int d=(int)value;
                _CrmItem[_field.Name]=d.ToString();
            }
            else if (_field.FieldType == CrmFieldTypeEnum.CFTEnum)
            {
                // The grid hands back an option Value, which the module maps to the option name
                // that the item stores. string.Concat turns a null into empty text.
                _CrmItem[_field.Name] = _CrmItem.module.GetEnumNameByValue(_field.Name, string.Concat(value));
            }
            else
            {
                // Every type without its own branch above is stored as its ToString text.
                _CrmItem[_field.Name]=value.ToString();
            }
        }


        public override object GetValue(object component)
        {
            //converting all our current strings into strongly typed
            //stuff
            if(_field.FieldType==CrmFieldTypeEnum.CFTDateTime ||
                _field.FieldType==CrmFieldTypeEnum.CFTDate || _field.FieldType==CrmFieldTypeEnum.CFTTime)
            {
                string val= string.Concat(_CrmItem[_field.Name]);
				// A null or empty stored date gives null, so the grid shows a blank cell and not a
				// date.
				if (val.Length == 0) return null;
                
                try
                {
                    if(_field.FieldType==CrmFieldTypeEnum.CFTDateTime)
                    {
                        return _CrmItem.ToolContext.CrmWrapper.ParseCrmDateTime(val);
                    }
                    if(_field.FieldType==CrmFieldTypeEnum.CFTDate)
                    {
                        return _CrmItem.ToolContext.CrmWrapper.ParseCrmDate(val);
                    }
                    if(_field.FieldType==CrmFieldTypeEnum.CFTTime)
                    {
                        return _CrmItem.ToolContext.CrmWrapper.ParseCrmTime(val);
                    }
                }
                catch(Exception){
                    // Text that the wrapper cannot parse shows as the current time instead of
                    // raising an error in the grid.
                    return System.DateTime.Now;
                }
            }
            else if(_field.FieldType==CrmFieldTypeEnum.CFTBool)
            {
                string val=string.Concat(_CrmItem[_field.Name]);
                // Only "1" or "on" count as true; "0", empty text or anything else is false.
                return val.Equals("1")|| val.Equals("on");
            }
            else if(_field.FieldType==CrmFieldTypeEnum.CFTFloat)
            {
                // ha, we first parse from crm in the ENUS format,
                // now we have to parse into the standard format of the 
                // local culture
                string val=string.Concat(_CrmItem[_field.Name]).Replace(",",".").Replace(" ","");
                // Stays 0 when parsing fails. For example, "1 234,5" becomes "1234.5" and parses
                // to 1234.5, while "1,234.5" becomes "1.234.5", fails, and shows 0.
                double d=0;
                try
				                {
                    d = Convert.ToDouble(val, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch(Exception ){
                    log.Debug("Error converting ToDouble val:"+val);
                }
                return d;
            }
            else if(_field.FieldType==CrmFieldTypeEnum.CFTInt)
            {
                // The same cleanup as for floats: "1 000" becomes "1000" and parses to 1000, while
                // "1,000" becomes "1.000", which Convert.ToInt32 rejects, so the result is 0.
                string val=string.Concat(_CrmItem[_field.Name]).Replace(",",".").Replace(" ","");
                int d=0;
                try{d=Convert.ToInt32(val);}
                catch(Exception ){
                    log.Debug("Error converting ToInt32 val:"+val);
                }
                return d;
            }
            else if(_field.FieldType==CrmFieldTypeEnum.CFTEnum) 
            {
                // Shown as "?" if the module lookup throws.
                string val="?";
				try{
                    // Maps the stored option name to its Value, which is the inverse of SetValue.
                    val =_CrmItem.module.GetEnumValueByName(_field.Name,  string.Concat(_CrmItem[_field.Name]));
				}
				catch(Exception ex)
				{
					log.Error("Error retrieving enum value",ex);
				}
                return val;
            }
            else if (_displayField.isUserId)
            {
                return _CrmItem.ToolContext.CrmWrapper.GetUserNameById(string.Concat(_CrmItem[_field.Name]));
            }

           
            //string data
            return _CrmItem[_field.Name];
            
        }

        public override bool IsReadOnly
        {
            get {
                
                return _displayField.readOnly;
            }
        }

        public override Type ComponentType
        {
            get
            {
                
                return null;
            }
        }

        /// <summary>
        /// With no reset and ShouldSerializeValue false, the grid never treats a value as changed
        /// from a default.
        /// </summary>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component) {}

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        /// <summary>
        /// A link display field gets the picker whatever its field type. Otherwise the editor is
        /// looked up by PropertyType through TypeDescriptor.
        /// </summary>
        public override object GetEditor(Type editorBaseType)
        {
            if(_displayField.link)
            {
                return new CrmLinkUITypeEditor();
            }
            
            return TypeDescriptor.GetEditor(PropertyType, editorBaseType);
        }

        /// <summary>
        /// Enum fields get a new CrmEnumConverter on each call. Other fields use the base lookup,
        /// which takes the TypeConverterAttribute from Attributes or else the converter for
        /// PropertyType.
        /// </summary>
        public override TypeConverter Converter
        {
            get
            {
                if(_field.FieldType==CrmFieldTypeEnum.CFTEnum)
                {

                    return new CrmEnumConverter();
                }
                return base.Converter;
            }
            
        }

        public override string Category
        {
            get { return this._displayField.category; }
        }


        /// <summary>
        /// Fills the grid's help pane with the field name, the raw stored value, the field type and
        /// one line per option. Each option line is a tab, the name, a tab and the value.
        /// </summary>
        public override string Description
        {
            //just a little hackery to see stuff
            get
            {
                string opts="";

               foreach(CrmNameValue val in _CrmItem.module.FindField(_field.Name).Options)
                {
                    opts+="\t"+val.Name+":\t"+val.Value+"\n";
                }


                return _field.Name+"\n"+_CrmItem[_field.Name]+"\n"+_field.FieldType+"\nopts:\n"+opts;

                
            }
        }

        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    }

    
}
