using System;
using System.ComponentModel;
using System.Globalization;

namespace VALRABEX.Common.Model.PropertyGrid
{
    /// <summary>
    /// Shows and reads a date field's value as a date without the time.
    /// </summary>
    public class DateConverter : DateTimeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is DateTime)
                return ((DateTime)value).ToString("d", culture ?? CultureInfo.CurrentCulture);
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
