/*
 * Marker attribute for properties that carries no data; its ToString returns the fixed text
 * "CloudReadOnly".
 */
using System;

namespace VALRABEX.Sync.Settings
{
#region [AttributeUsage(AttributeTargets.Property)] public class CloudReadOnlyAttribute : Attribute...
	[AttributeUsage(AttributeTargets.Property)]
	public class CloudReadOnlyAttribute : Attribute
	{
        public override string ToString()
        {
            return "CloudReadOnly";
        }
	} 
#endregion
}
