/*
 * Lets a property grid show a SyncItemSetting's option values as expandable sub-properties. The
 * expandable converter builds one descriptor per option in the setting's resolved options list.
 * Each descriptor reads and writes its value through that setting. The drop-down converter
 * supplies the allowed values either from the CRM backend or from the option's localized enum
 * values, and maps a chosen localized text back to its stored value. The code casts
 * context.Instance to SyncItemSetting and context.PropertyDescriptor to
 * SyncItemOptionPropertyDescriptor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using log4net;
using VALRABEX.Common.Locale;

namespace VALRABEX.Sync.Settings
{
    public class SyncItemOptionValueListPropertyGridAdapterConverter : ExpandableObjectConverter
    {
        string lastValue = "";

        /// <summary>
        /// The collapsed row shows the number of resolved options, not stored values, in
        /// parentheses: three options give "(3)".
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(String))
            {
                if (value is SyncItemOptionValueList)
                {
                    int count = ((SyncItemSetting)context.Instance).GetResolvedOptionsList().Count;
                    string newValue = "(" + count + ")";
                    if (lastValue != newValue)
                    {
                        lastValue = newValue;
                    }
                    return newValue;
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// The incoming value is not used; the rows follow the resolved options list. GetOption may
        /// return no stored value, and GetValue then falls back to the default.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            SyncItemSetting syncItem = context.Instance as SyncItemSetting;
            ExchangeSyncTemplateOptionsList opt = syncItem.GetResolvedOptionsList();
            List<SyncItemOptionPropertyDescriptor> list = new List<SyncItemOptionPropertyDescriptor>();
            foreach (ExchangeSyncTemplateOption syncTemplateOption in opt)
            {
                list.Add(new SyncItemOptionPropertyDescriptor(syncItem, syncTemplateOption, syncItem.GetOption(syncTemplateOption.Id)));
            }
            PropertyDescriptorCollection simple = new PropertyDescriptorCollection(list.ToArray());
            return simple;
        }
    }

    public class SyncItemTaskOptionUITypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // With style None no editor button is shown; the drop-down list comes from the
            // descriptor's converter.
            return UITypeEditorEditStyle.None;
        }
    }

    /// <summary>
    /// One grid row per template option. The name is the localized display name, and _value caches
    /// the stored option value.
    /// </summary>
    public class SyncItemOptionPropertyDescriptor : PropertyDescriptor
    {
        public SyncItemSetting _syncItem;

        public ExchangeSyncTemplateOption _option;

        public SyncItemOptionValue _value;

        public SyncItemOptionPropertyDescriptor(SyncItemSetting syncItem,
            ExchangeSyncTemplateOption option, SyncItemOptionValue value)
            : base(Loc.S(option.GetDisplayName()), null)
        {
            _syncItem = syncItem;
            _option = option;
            _value = value;
        }

        public override Type PropertyType
        {
            get { return typeof(string); }
        }

        public override String Category
        {
            get { return Loc.S("$syncItemOptionCategory"); }
        }

        public override string Description
        {
            get
            {
                return Loc.S(_option.Description);
            }
        }

        public override void SetValue(object component, object value)
        {
            // Appending "" turns null into an empty string. The value is fetched again afterwards
            // so GetValue returns what was stored, even when no stored value existed before.
            _syncItem.SetOptionValue(_option.Id, value + "");
            _value = _syncItem.GetOption(_option.Id);
        }

        public override object GetValue(object component)
        {
            // An unset option shows its default value, or "" when there is none.
            if (_value != null)
            {
                return _value.Value;
            }
            return _option.DefaultValue ?? "";
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override Type ComponentType
        {
            get { return null; }
        }

        /// <summary>
        /// Reset is disabled, and values are never marked as changed from their default.
        /// </summary>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        public override TypeConverter Converter
        {
            get
            {
                // A new converter is returned on each access; the converter reads its option from
                // context.PropertyDescriptor.
                return new SyncItemOptionDropDownConverter();
            }
        }

        public override AttributeCollection Attributes
        {
            get
            {
                List<Attribute> list = new List<Attribute>();
                foreach (Attribute a in AttributeArray)
                {
                    list.Add(a);
                }
                // NotifyParentProperty makes the parent row refresh its count summary, and
                // RefreshProperties.All makes the grid query all rows again after an edit.
                list.Add(new NotifyParentPropertyAttribute(true));
                list.Add(new RefreshPropertiesAttribute(RefreshProperties.All));
                return new AttributeCollection(list.ToArray());
            }
        }
    }

    public class SyncItemOptionDropDownConverter : StringConverter
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            SyncItemOptionPropertyDescriptor propDesc = context.PropertyDescriptor as SyncItemOptionPropertyDescriptor;

            // Free text is allowed unless the option is EnumOnly.
            return propDesc._option.EnumOnly;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<String> options = new List<string>();

            SyncItemOptionPropertyDescriptor propDesc = context.PropertyDescriptor as SyncItemOptionPropertyDescriptor;
            ExchangeSyncTemplateOption option = propDesc._option;
            // Dynamic is compared with "crm" ignoring case. A match asks the CRM backend for the
            // values; otherwise the option's enum values are shown in localized form.
            if ((option.Dynamic ?? "").ToLower() == "crm")
            {
                SyncItemSetting syncItem = propDesc._syncItem;
                options = CrmBackendFactory.Factory.GetOptionValues(syncItem, option.Id);
            } else
            {
                foreach (ExchangeSyncEnumValueComment enumValueComment in option.OptionValues)
                {
                    options.Add(Loc.S(enumValueComment.Value));
                }
            }
            return new TypeConverter.StandardValuesCollection(options);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            SyncItemOptionPropertyDescriptor propDesc = context.PropertyDescriptor as SyncItemOptionPropertyDescriptor;
            ExchangeSyncTemplateOption option = propDesc._option;
            // Turns a localized display text back into its stored enum value, and the last match
            // wins. Text that matches nothing passes through unchanged. Only OptionValues are
            // checked, including for CRM-backed options.
            foreach (ExchangeSyncEnumValueComment enumValueComment in option.OptionValues)
            {
                if (value + "" == Loc.S(enumValueComment.Value))
                {
                    value = enumValueComment.Value;
                } 
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
