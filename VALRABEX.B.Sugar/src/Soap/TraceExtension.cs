/*
 * Intercepts SOAP traffic as a SoapExtension. ChainStream places a MemoryStream between the
 * framework and the real stream, and ProcessMessage moves data across that buffer: outgoing text
 * via WriteOutput after serialization, incoming text via WriteInput before deserialization. Each
 * crossing goes through Copy, which strips text matching SoapFilter. When DumpSoap is set, the
 * message is also appended to the file named by the initializer. The latest text is kept in static
 * lastRequest and lastResponse, and incoming text not starting with "<?xml" is debug-logged unless
 * ExpectedError is set.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using VALRABEX.Common;
using log4net;

namespace VALRABEX.B.Sugar.Soap
{
	public class TraceExtension : SoapExtension
	{
		/// <summary>
		/// The stream supplied by the framework and the buffer handed back in its place;
		/// ChainStream must run before ProcessMessage, or both are null.
		/// </summary>
		Stream oldStream;
		Stream newStream;
		string filename;

		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Static, so turning it on makes every instance append traffic to its own filename.
		/// </summary>
		public static bool DumpSoap
		{
			get;
			set;
		}

		/// <summary>
		/// Regular expression whose matches Copy removes from every message in both directions;
		/// replaceable at runtime through SoapFilter.
		/// </summary>
		private static string soapFilter = "[^\\x09\\x0A\\x0D\\x20-\\uD7FF\\uE000-\\uFFFD\\uD800-\\uDFFF]|[\\uD800-\\uDBFF](?![\\uDC00-\\uDFFF])|(?<![\\uD800-\\uDBFF])[\\uDC00-\\uDFFF]|\\&\\#x\\d\\;";
		/// <summary>
		/// Static and shared by all instances; SugarWrapper.RelateTo sets it for the duration of a
		/// call to silence the malformed-response logging in WriteInput.
		/// </summary>
		public static bool ExpectedError = false;

		public static string SoapFilter
		{
			get
			{
				return soapFilter;
			}
			set
			{
				soapFilter = value;
			}
		}
		
		public override Stream ChainStream( Stream stream )
		{
			oldStream = stream;
			newStream = new MemoryStream();
			return newStream;
		}
		
		/// <summary>
		/// The returned filename is what the framework later passes to Initialize.
		/// </summary>
		public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute) 
		{
			return ((TraceExtensionAttribute)attribute).Filename;
		}
		
		/// <summary>
		/// Used when the extension is registered by type rather than by attribute: a service type
		/// named A.B gives "C:\A.B.log".
		/// </summary>
		public override object GetInitializer(Type WebServiceType)
		{
			return "C:\\"+WebServiceType.FullName+".log";
		}
		
		public override void Initialize(object initializer) 
		{
			filename = (string) initializer;
		}
		
		/// <summary>
		/// Static and overwritten on every message, so they hold only the most recent traffic
		/// through any instance.
		/// </summary>
		public static string lastRequest;
		public static string lastResponse;

		public override void ProcessMessage(SoapMessage message)
		{      
			switch (message.Stage) 
			{
				case SoapMessageStage.BeforeSerialize:
					break;
				case SoapMessageStage.AfterSerialize:
					WriteOutput( message );
					break;
				case SoapMessageStage.BeforeDeserialize:
					WriteInput( message );
					break;
				case SoapMessageStage.AfterDeserialize:
					break;
				default:
					throw new Exception("invalid stage");
			}
		}

		/// <summary>
		/// Rewinds the buffer before dumping because serialization leaves it at the end, then
		/// rewinds again so the cleaned text reaches the real stream in full.
		/// </summary>
		public void WriteOutput( SoapMessage message )
		{
			lastRequest = message.ToString();
			if (DumpSoap)
			{
				newStream.Position = 0;
				FileStream fs = new FileStream(filename, FileMode.Append, FileAccess.Write);
				StreamWriter w = new StreamWriter(fs);
				// On the server side the outgoing message is a response, while on a client it is a
				// request; WriteInput uses the opposite labels.
				string type = (message is SoapServerMessage)?"SoapResponse":"SoapRequest";
				w.WriteLine("-----"+type+" at " + DateTime.Now);
				w.Flush();
				Copy(newStream, fs);
				w.Close();
			}
			lastRequest = this.GetNewStreamText();
			newStream.Position = 0;
			Copy(newStream, oldStream);
		}

		/// <summary>
		/// Fills the buffer from the network first, because the deserializer reads newStream; the
		/// final rewind lets it read from the start.
		/// </summary>
		public void WriteInput( SoapMessage message )
		{
			Copy(oldStream, newStream);
			lastResponse = message.ToString();
			if (DumpSoap)
			{
				FileStream fs = new FileStream(filename, FileMode.Append, FileAccess.Write);
				StreamWriter w = new StreamWriter(fs);
				string type = (message is SoapServerMessage) ? "SoapRequest" : "SoapResponse";
				w.WriteLine("-----" + type + " at " + DateTime.Now);
				w.Flush();
				newStream.Position = 0;
				Copy(newStream, fs);
				w.Close();
			}
			lastResponse = this.GetNewStreamText();
			if (!lastResponse.StartsWith("<?xml") && !ExpectedError)
			{
				log.Debug("(((((((((( \nGot malformed SOAP response: \n" + lastResponse);
				log.Debug(")))))))))) \nRequest was: \n" + lastRequest);
			}

			newStream.Position = 0;
		}

		/// <summary>
		/// Reads the source to its end, writes the cleaned text followed by a newline, and flushes
		/// without closing, so both streams stay open.
		/// </summary>
		void Copy(Stream from, Stream to)
		{
			TextReader reader = new StreamReader(from);
			StreamWriter writer = new StreamWriter(to);
			writer.WriteLine(CleanInvalidXmlChars(reader.ReadToEnd()));
			writer.Flush();
		}

		string GetNewStreamText()
		{
			StringBuilder sb = new StringBuilder();
			StringWriter sw = new StringWriter(sb);
			newStream.Position = 0;
			TextReader reader = new StreamReader(newStream);
			sw.WriteLine(reader.ReadToEnd());
			newStream.Position = 0;
			return sb.ToString();
		}

		public static string CleanInvalidXmlChars(string text)
{
    return Regex.Replace(  text, SoapFilter, string.Empty);
}

	}

}
