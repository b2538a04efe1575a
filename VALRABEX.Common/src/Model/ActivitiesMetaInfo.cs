/*
 * Loads the activity metadata from the resource ActivitiesMetaInfo.xml and keeps one deserialized
 * copy in a static field, so only the first call to GetActivitiesMetaInfo reads the stream. It
 * also holds static choice tables whose entries pair a setting, a label and a period in seconds.
 * IsAutoRefresh and GetRefreshRate both read the integer option "refreshIn" from the tool context.
 * GetRefreshRate uses that option directly as a position in the schedulers table.
 */
using System.IO;
using System.Xml.Serialization;

using log4net;
using Microsoft.JScript;

using VALRABEX.Common;
using VALRABEX.Common.Locale;

namespace VALRABEX.Common.Model
{
    /// <summary>
    /// Summary description for ActivitiesMetaInfo.
    /// </summary>
	
	[ XmlRoot( "activities" ) ]
    public class ActivitiesMetaInfo 
    {
        #region log
        private static ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion


        /// <summary>
        /// Null until the first GetActivitiesMetaInfo call. After that it is never reassigned, so
        /// every later call and every ToolContext gets the same instance.
        /// </summary>
        private static ActivitiesMetaInfo activitiesMetaInfo = null; 
        /// <summary>
        /// Filled by XmlSerializer from the child elements of the activities root. It stays null if
        /// the class is built with the empty constructor and never deserialized.
        /// </summary>
        public ActivityMetaInfo[] all_activities; 


        // Statics
        public static SchedulerInfo[] schedulers = {
                new SchedulerInfo( ShedulerSettings.SSManually  , ml.ml_string( 111, "Manually" )   , 0 ),
                new SchedulerInfo( ShedulerSettings.SS10Minutes , ml.ml_string( 112, "10 minutes" ) , 10*60 ),
                new SchedulerInfo( ShedulerSettings.SS30Minutes , ml.ml_string( 113, "30 minutes" ) , 30*60 ),
                new SchedulerInfo( ShedulerSettings.SS1Hour     , ml.ml_string( 114, "1 hour" )     , 60*60 )
            };


        /// <summary>
        /// The third value is the period in seconds, for example RS10Minutes carries 10*60 = 600.
        /// The labels pass through ml.ml_string with a numeric key and an English fallback.
        /// </summary>
        public static ReminderInfo[] reminders = {
            new ReminderInfo( ReminderSettings.RSNever  , ml.ml_string( 115, "Never remind" )                    , 0 ),
            new ReminderInfo( ReminderSettings.RSReminder, ml.ml_string( 116, "Use \"Reminder\" settings for each item" )  , 1 ),
            new ReminderInfo( ReminderSettings.RS1Minute, ml.ml_string( 117, "Remind 1 minute prior" )          , 60 ),
            new ReminderInfo( ReminderSettings.RS5Minutes  , ml.ml_string( 118, "Remind 5 minutes prior" ) , 5*60 ),
            new ReminderInfo( ReminderSettings.RS10Minutes , ml.ml_string( 119, "Remind 10 minutes prior" ), 10*60 ),
            new ReminderInfo( ReminderSettings.RS15Minutes , ml.ml_string( 120, "Remind 15 minutes prior" ), 15*60 ),
            new ReminderInfo( ReminderSettings.RS30Minutes , ml.ml_string( 121, "Remind 30 minutes prior" ), 30*60 ),
            new ReminderInfo( ReminderSettings.RS1Hour     , ml.ml_string( 122, "Remind 1 hour prior" )    , 60*60 )
        };


        /// <summary>
        /// Unlike the two tables above, these labels are literal strings and do not go through
        /// ml.ml_string. The periods are again in seconds.
        /// </summary>
        public static ReminderInfo[] reminderMoves = {
            new ReminderInfo( ReminderSettings.RSNever             , "Show Now"                      , 0 ),
            new ReminderInfo( ReminderSettings.RS1Minute           , "Remind again in 1 minute"     , 60 ),
            new ReminderInfo( ReminderSettings.RS5Minutes          , "Remind again in 5 minutes"  , 5*60 ),
            new ReminderInfo( ReminderSettings.RS15Minutes         , "Remind again in 10 minutes", 10*60 ),
            new ReminderInfo( ReminderSettings.RS30Minutes         , "Remind again in 30 minutes", 30*60 ),
            new ReminderInfo( ReminderSettings.RS1Hour             , "Remind again in 1 hour"    , 60*60 )
        };

        public static bool IsAutoRefresh( ToolContext tc )
        {
            // The option is stored as an integer and compared with the enum cast to int, so the
            // stored value must use the same numbering as ShedulerSettings.
            int sched = tc.AddInOptions.I( "refreshIn" );
            return ( sched != (int)ShedulerSettings.SSManually );
        }

        public static int GetRefreshRate( ToolContext tc )
        {
            int sched = tc.AddInOptions.I( "refreshIn" );
            // The option value is used as an array index, so it must lie between 0 and 3. The
            // table order must match the option numbering, because a value of 2 selects the third
            // entry and returns 30*60 = 1800. A value outside the range throws
            // IndexOutOfRangeException.
            return schedulers[sched].schedulePeriod;
        }

		public ActivitiesMetaInfo()
		{
		}

        /// <summary>
        /// Lazy load: the resource is opened and deserialized only while the cache is null. The tc
        /// passed on later calls is not used.
        /// </summary>
        public static ActivitiesMetaInfo GetActivitiesMetaInfo( ToolContext tc )
        {
            if( activitiesMetaInfo == null )
            {
                Stream resourceStream = ResMgr.OpenResourceStream( tc, "ActivitiesMetaInfo.xml" );

                XmlSerializer serializer = new XmlSerializer(typeof(ActivitiesMetaInfo));
                // The cast assumes the XML root is "activities", matching the XmlRoot attribute on
                // this class.
                activitiesMetaInfo = (ActivitiesMetaInfo) serializer.Deserialize(resourceStream);
            }

            return activitiesMetaInfo; 
        }
    }
}
