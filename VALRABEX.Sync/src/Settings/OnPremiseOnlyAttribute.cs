/*
 * Marker attribute for properties that carries no data; its ToString returns the fixed text
 * "OnPremiseOnly".
 */
using System;

namespace VALRABEX.Sync.Settings
{
#region [AttributeUsage(AttributeTargets.Property)] public class OnPremiseOnlyAttribute : Attribute
	[AttributeUsage(AttributeTargets.Property)]
	public class OnPremiseOnlyAttribute : Attribute
	{
        public override string ToString()
        {
            return "OnPremiseOnly";
        }
	} 
#endregion
}
