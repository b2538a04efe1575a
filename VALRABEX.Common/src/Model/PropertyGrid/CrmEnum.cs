/*
 * Wraps one enum field's current value as text so that the property grid attaches CrmEnumConverter
 * to it. ToString returns that text unchanged.
 */
using System.ComponentModel;
using log4net;

namespace VALRABEX.Common.Model.PropertyGrid
{
    [TypeConverter(typeof(CrmEnumConverter))]
    public class CrmEnum
    {
        public string currentVal="";
        
        public CrmEnum(string current)
        {
            log.Debug("Creating CrmEnum:"+current);
            currentVal = current;
        }
        public override string ToString()
        {
            return currentVal;
        }
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
