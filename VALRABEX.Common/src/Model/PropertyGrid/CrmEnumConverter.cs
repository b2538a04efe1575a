/*
 * Supplies the dropdown choices for enum fields in the property grid. GetStandardValues takes the
 * field named by the grid's descriptor, looks it up in the item's module and lists each option's
 * Value. Any exception is logged, and the grid then gets whatever was collected so far, possibly
 * an empty list.
 */
using System;
using System.Collections;
using System.ComponentModel;
using log4net;


namespace VALRABEX.Common.Model.PropertyGrid
{
	public class CrmEnumConverter : TypeConverter
	{

		public CrmEnumConverter()
		{
			if (Verbose.VerboseSugarInfo) log.Debug("Creating CrmEnumConverter");
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			if (Verbose.VerboseSugarInfo)
				log.Debug("GetStandardValuesSupported");
			return true;
		}
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			if (Verbose.VerboseSugarInfo)
				log.Debug("GetStandardValues:" + context);
			ArrayList aList = new ArrayList();
			try
			{
				CrmItemPropertyGridAdapter adapter =
					context.Instance as CrmItemPropertyGridAdapter;

				string fieldName =
					((context.PropertyDescriptor as CrmItemPropertyDescriptor)._field).Name;
				foreach (CrmNameValue val in adapter._CrmItem.module.FindField(fieldName).Options)
				{
					// Values are listed rather than names, and CrmItemPropertyDescriptor.SetValue
					// maps the chosen value back to a name before storing it.
					aList.Add(val.Value);
				}
			}
			catch (Exception ex)
			{
				log.Error("GetStandardValues", ex);
			}
			StandardValuesCollection sVC = new StandardValuesCollection(aList);
			return sVC;
		}

		private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

	}
}
