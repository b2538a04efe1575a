using System;
using System.ComponentModel;
using System.Globalization;

namespace VALRABEX.Common.Model.PropertyGrid
{
    /// <summary>
    /// Shows and reads a time field's value as a time of day.
    /// </summary>
    public class TimeConverter : DateTimeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is DateTime)
                return ((DateTime)value).ToString("t", culture ?? CultureInfo.CurrentCulture);
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
