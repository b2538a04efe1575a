using System;
using System.Reflection;

namespace VALRABEX.Common {
	/// <summary>
	/// Interface to DateTime conversions
	/// </summary>
	public class DTUtils {
		private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Caching formats for optimization
		/// </summary>
		static string dateISO8601Format = "yyyy-MM-dd";
		static string dateTimeISO8601Format = "yyyy-MM-dd HH:mm:ss,fff";

		static string sugarDateTimeFormatISO8601 = "yyyy-MM-dd HH:mm:ss,fff";
		static string sugarDateTimeFormatISO8601Dot = "yyyy-MM-dd HH:mm:ss.fff";
		static string sugarDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
		static string sugarDateFormat = "yyyy-MM-dd";
		static string sugarTimeFormat = "HH:mm:ss";

		/// <summary>
		/// The first format that matches wins. A bare time such as "14:30:00" parses to that time
		/// on today's date.
		/// </summary>
		static string[] sugarDateParseFormats = new string[] { sugarDateTimeFormat, sugarDateTimeFormatISO8601, sugarDateTimeFormatISO8601Dot, sugarDateFormat, sugarTimeFormat };

		public static DateTime parseDateTime(string dt) {
			return parseSugarDateTime(dt);
		}

		/// <summary>
		/// Convert date to ISO 8601 date format
		/// </summary>
		/// <param name="dt">Date Time</param>
		/// <returns>Date in ISO 8601 date format</returns>
		public static string makeIsoDate(DateTime dt) {
			return dt.ToString(dateISO8601Format);
		}
		
		/// <summary>
		/// Convert date-time to ISO 8601 date-time format
		/// </summary>
		/// <param name="dt">Date Time</param>
		/// <returns>Date-time in ISO 8601 date format</returns>
		public static string makeIsoDateTime(DateTime dt) {
			return dt.ToString(dateTimeISO8601Format);
		}
		
		/// <summary>
		/// Convert date time to SugarCRM date time format
		/// </summary>
		/// <param name="date">Date Time</param>
		/// <param name="zero">What to return if date is 0.0.0</param>
		/// <returns>String with SugarCRM date time</returns>
		public static string makeSugarDateTime(DateTime date, string zero) {
			// Years outside 1000..4000 are treated as "no date", so DateTime.MinValue (year 1)
			// yields the caller's zero string rather than "0001-01-01 00:00:00".
			if (date.Year < 1000 || date.Year > 4000) {
				return zero;
			}
			return date.ToString(sugarDateTimeFormat);
		}

		/// <summary>
		/// Convert date time to SugarCRM date time format
		/// </summary>
		/// <param name="dt">String with date time</param>
		/// <param name="zero">What to return if date is 0.0.0</param>
		/// <returns>String with SugarCRM date time</returns>
		public static string makeSugarDateTime(string dt, string zero) {
			// On a FormatException d stays at MinValue, which the overload below turns into the
			// zero string. A null dt does not throw; Convert.ToDateTime returns MinValue for it.
			DateTime d = DateTime.MinValue;
			try {
				// Convert.ToDateTime uses the current culture, so the accepted input forms depend
				// on the user's regional settings.
				d = Convert.ToDateTime(dt);
			}
			catch(FormatException fe) {
				if(Verbose.VerboseSugarInfo)
				log.Debug("Error parsing date/time:" + fe.Message);
			}
			return makeSugarDateTime(d, zero);
		}

		/// <summary>
		/// Convert date time to SugarCRM date format
		/// </summary>
		/// <param name="date">Date Time</param>
		/// <param name="zero">What to return if date is 0.0.0</param>
		/// <returns>String with SugarCRM date</returns>
		public static string makeSugarDate(DateTime date, string zero) {
			if (date.Year < 1000 || date.Year > 4000) {
				return zero;
			}
			return date.ToString(sugarDateFormat);
		}

		/// <summary>
		/// Convert date time to SugarCRM date format
		/// </summary>
		/// <param name="dt">String with date</param>
		/// <param name="zero">What to return if date is 0.0.0</param>
		/// <returns>String with SugarCRM date</returns>
		public static string makeSugarDate(string dt, string zero) {
			DateTime d = DateTime.MinValue;
			try {
				d = Convert.ToDateTime(dt);
			}
			catch(FormatException fe) {
				if(Verbose.VerboseSugarInfo)
				log.Debug("Error parsing date/time:" + fe.Message);
			}
			return makeSugarDate(d, zero);
		}

		/// <summary>
		/// Convert date time to SugarCRM time format
		/// </summary>
		/// <param name="date">Date Time</param>
		/// <returns>String with SugarCRM time</returns>
		public static string makeSugarTime(DateTime date) {
			return date.ToString(sugarTimeFormat);
		}

		/// <summary>
		/// Convert date time to SugarCRM time format
		/// </summary>
		/// <param name="dt">String with date</param>
		/// <returns>String with SugarCRM time</returns>
		public static string makeSugarTime(string dt) {
			DateTime d = DateTime.MinValue;
			try {
				d = Convert.ToDateTime(dt);
			}
			catch(FormatException fe) {
				if (Verbose.VerboseSugarInfo)
				log.Debug("Error parsing date/time:" + fe.Message);
			}
			return makeSugarTime(d);
		}

		/// <summary>
		/// Parse string with date-time into C# DateTime object
		/// </summary>
		/// <param name="dt">Date-time in SugarCRM format</param>
		/// <returns>C# DateTime object</returns>
		public static DateTime parseSugarDateTime(string dt) {
			try {
				// The parsed value has DateTimeKind.Unspecified, and ToLocalTime treats it as UTC.
				// So "2020-01-01 12:00:00" read on a UTC+2 machine becomes 14:00 local.
				DateTime ret = DateTime.ParseExact(dt, sugarDateParseFormats, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
				return ret.ToLocalTime();
			}
			catch(Exception e) {
				if (Verbose.VerboseSugarInfo)
				log.Debug("Error parsing:" + dt + ":" + e.Message + ", using DateTime.MinValue" );
				// Every parse failure, including null input, returns DateTime.MinValue rather than
				// throwing.
				return DateTime.MinValue;
			}
		}

		/// <summary>
		/// Parse string with date into C# DateTime object
		/// </summary>
		/// <param name="dt">Date in SugarCRM format</param>
		/// <returns>C# DateTime object</returns>
		public static DateTime parseSugarDate(string dt) {
			try {
				// Unlike parseSugarDateTime, this does no time-zone conversion and logs failures
				// even when VerboseSugarInfo is off.
				return DateTime.ParseExact(dt, sugarDateParseFormats, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
			}
			catch(Exception e) {
				log.Debug("Error parsing:" + dt + ":" + e.Message + ", using DateTime.MinValue" );
				return DateTime.MinValue;
			}
		}

		/// <summary>
		/// Parse string with time into C# DateTime object
		/// </summary>
		/// <param name="dt">Time in SugarCRM format</param>
		/// <returns>C# DateTime object</returns>
		public static DateTime parseSugarTime(string dt) {
			log.Debug("parseSugarTime:" + dt);
			try {
				return DateTime.ParseExact(dt, sugarDateParseFormats, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
			}
			catch(Exception e) {
				log.Debug("Error parsing:" + dt + ":" + e.Message + ", using DateTime.MinValue" );
				return DateTime.MinValue;
			}
		}
	}
}
