/*
 * Marks a web method so the framework runs TraceExtension for it at the given Priority;
 * TraceExtension.GetInitializer reads Filename as the dump path, which defaults to c:\soaplog.txt.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace VALRABEX.B.Sugar.Soap
{
	[AttributeUsage(AttributeTargets.Method)]
	public class TraceExtensionAttribute : SoapExtensionAttribute 
	{
		private int priority;
		private string filename = @"c:\soaplog.txt";
      
		public TraceExtensionAttribute() 
		{
			priority = 0;
		}

		public override Type ExtensionType 
		{
			get { return typeof(TraceExtension); }
		}

		public override int Priority 
		{
			get { return priority; }
			set { priority = value; }
		}
      
		public string Filename 
		{
			get { return filename; }
			set { filename = value; }
		}
	}
}
