/*
 * Describes activity modules such as meetings, calls and tasks, and turns each fetched record into
 * a runtime reminder item. An ActivityMetaInfo, read from an activity XML element, names the
 * record columns for one module. GetFields lists the columns to request, and Init reads a
 * Hashtable keyed by those columns into an ActivityInfo. ActivityInfo then holds the per-item
 * reminder state, which IsBlinking, SetRemindAgain and StopBlinking read and change. SchedulerInfo
 * and ReminderInfo pair a settings value with a caption and a number.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using System.Reflection;
using System.Resources;
using System.Xml.Serialization;
using System.Windows.Forms;
using VALRABEX.Common.Model;
using ILog = log4net.ILog;
using LogManager = log4net.LogManager;

namespace VALRABEX.Common.Model {
	public class SchedulerInfo {
		public ShedulerSettings ss;
		public string strCaption;
		public int schedulePeriod;

		public SchedulerInfo(ShedulerSettings ss, string strCaption, int schedulePeriod) {
			this.ss = ss;
			this.strCaption = strCaption;
			this.schedulePeriod=schedulePeriod;
		}
		
		/// <summary>
		/// Returns only the caption, so wherever the object is shown as text the caption is what
		/// appears.
		/// </summary>
		public override string ToString()
		{
			return strCaption;
		}
		
		static ILog log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
	}

	
	
	public class ReminderInfo {
		public ReminderSettings ss;
		public string strCaption;
		/// <summary>
		/// Seconds: SetRemindAgain adds it to the current time, and IsBlinking uses it as the lead
		/// time before the start.
		/// </summary>
		public int reminderDelay;

		public ReminderInfo(ReminderSettings ss, string strCaption, int reminderDelay) {
			this.ss = ss;
			this.strCaption = strCaption;
			this.reminderDelay=reminderDelay;
		}
		
		public override string ToString()
		{
			return strCaption;
		}
		
		static ILog log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
	}

	/// <summary>
	/// Each public field maps to a child element of the same name under an activity element. Most
	/// hold column names of a fetched record, and a null or empty one means the module lacks that
	/// column.
	/// </summary>
	[XmlRoot("activity")]
	public class ActivityMetaInfo {
		public string module_name;
		public string module_table;
		public string status_query;
		public string today_query;
		public string due_date_field;
		public string due_time_field;
		public string duration_hours_field;
		public string duration_minutes_field;
		public string start_date_field;
		public string start_time_field;
		public string subject_field;
		public string description_field;
		public string remind_field;
		public string flag_due_field;
		public string flag_start_field;
		public string parent_type;
		public bool has_attendees;
		public int image_index;

		public string GetModuleNameLocalized() {
			switch (module_name) {
				case "Meetings":
					return VALRABEX.Common.Locale.ml.ml_string(108,"Meetings");

				case "Calls":
					return VALRABEX.Common.Locale.ml.ml_string(109,"Calls");

				case "Tasks":
					return VALRABEX.Common.Locale.ml.ml_string(110,"Tasks");

				case "ProjectTask":
					return VALRABEX.Common.Locale.ml.ml_string(92,"Project Tasks");
			}

			return module_name;
		}

		/// <summary>
		/// A fixed parent_type configured for the module wins; otherwise the type comes from the
		/// record itself.
		/// </summary>
		public string GetParentType(Hashtable data) {
			if (IsSet(parent_type))
				return parent_type;
			return data["parent_type"].ToString();
		}

		/// <summary>
		/// Adds only non-empty names not already present, so blank optional columns drop out and a
		/// column shared by two settings is requested once.
		/// </summary>
		private void AddNE(ArrayList al, string item) {
			if (item != null && item.Length > 0)
				if (!al.Contains(item))
					al.Add(item);
		}

		private bool IsSet(object item){
			return item != null && item.ToString().Length > 0;
		}

		//id, date_modified, parent_id, parent_type, parent_name, start_time
		public string[] GetFields() {
			// The fixed columns come first in this order, followed by whichever configured columns
			// are set.
			ArrayList al = new ArrayList();
			al.Add("id");
			al.Add("date_modified");
			al.Add("parent_id");
			al.Add("parent_type");
			al.Add("parent_name");
			al.Add("assigned_user_id");
			al.Add("assigned_user_name");
			AddNE(al, due_date_field);
			AddNE(al, due_time_field);
			AddNE(al, duration_hours_field);
			AddNE(al, duration_minutes_field);
			AddNE(al, start_date_field);
			AddNE(al, start_time_field);
			AddNE(al, flag_due_field);
			AddNE(al, flag_start_field);
			AddNE(al, subject_field);
			AddNE(al, description_field);
			AddNE(al, remind_field);
			return (string[]) al.ToArray(typeof(string));
		}

		/// <summary>
		/// Picks the date and time columns by priority: a set due flag in the record, then a set
		/// start flag, then the start columns if the module has no due date column, then a
		/// non-empty due date, then the start columns. If no case applies, the string stays empty.
		/// </summary>
		private DateTime DetermineStartTime(Hashtable data)
		{
			try{	
		   					
				string start_time="";
				
				if(IsSet(this.flag_due_field) && (IsSet(data[flag_due_field])))		   {
					start_time=data[due_date_field]+" "+data[due_time_field];
				} else 
					if(IsSet(this.flag_start_field) && (IsSet(data[flag_start_field])))	{
						start_time=data[start_date_field]+" "+data[start_time_field];					
					} else 
						if(IsSet(this.start_date_field) && !IsSet(this.due_date_field)){
							start_time=data[start_date_field]+" "+data[start_time_field];
						} else 
	        				if(IsSet(this.due_date_field) && data.ContainsKey(due_date_field) && IsSet(data[this.due_date_field])){
	        					start_time=data[due_date_field]+" "+data[due_time_field];
	        				} 
						    else 
						        if(IsSet(this.start_date_field)){
							       start_time=data[start_date_field]+" "+data[start_time_field];					
						        } 
							
				// An empty result, e.g. when both columns are missing and only the joining space
				// is left, yields a sentinel ten days before DateTime.MaxValue. That value never
				// counts as late or today and leaves room for IsBlinking to add ten minutes
				// without overflow.
				if(start_time.Trim(new char[]{' '}).Equals(""))
				    return DateTime.MaxValue.AddDays(-10);
					    
				// A date with no time value arrives as the date plus a trailing space, which is
				// removed here before parsing.
				start_time=start_time.TrimEnd(new char[]{' ','\t'});
				return DTUtils.parseSugarDateTime(start_time);			
				}
			catch(Exception ex){
				log.Error("Error checking start time:",ex);
				return DateTime.MaxValue.AddDays(-10);
			}
		}
		
		/// <summary>
		/// Builds the item from a record whose keys match GetFields. Missing plain columns become
		/// empty strings through string concatenation rather than null.
		/// </summary>
		public ActivityInfo Init(Hashtable data) {
			ActivityInfo ai = new ActivityInfo(this);

			//id, date_modified, parent_id, parent_type, parent_name, start_time
			ai.id = ""+data["id"];
			ai.assigned_user_id = ""+data["assigned_user_id"];
			ai.assigned_user_name = ""+data["assigned_user_name"];
			ai.date_modified = ""+data["date_modified"];
			ai.subject = ""+data[subject_field];
			ai.description = ""+data[description_field];
			ai.start_time = DetermineStartTime(data);
			ai.parent_name = ""+data["parent_name"];
			if (has_attendees) {
				ai.attendees = ""+data["attendees"];
			}
			// remind_in stays 0 when the module has no remind column or the record holds no value;
			// a non-numeric value makes int.Parse throw out of Init.
			if (IsSet(remind_field)) {
				if (data[remind_field] != null) {
					ai.remind_in = int.Parse(""+data[remind_field]);
				}
			}
			return ai;
		}
		
		public string GetTodayOnlyQuery(){
			return today_query; 			
		}

		static ILog log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
	}

    public class ActivityInfo {
       public ActivityInfo(ActivityMetaInfo meta_info) {
	   	this.meta_info = meta_info;
       }

       public string id = "";
       public string parent_name = "";
       public string assigned_user_id =  "";
       public string assigned_user_name = "";
       public string subject = "";
       public string attendees = "";
       public string description = "";
       public DateTime start_time = DateTime.Now;
       public ActivityMetaInfo meta_info;
       public int remind_in = 0;
       public DateTime remind_again = DateTime.MinValue;
       public bool timeless = false;
       public bool blink_stopped = false;
       public bool note_shown = false;
	   public string date_modified = "";

       public bool IsLate() {
            return start_time < DateTime.Now;
       }

       public bool IsToday() {
            return start_time.Date == DateTime.Today;
       }

       public bool IsShown() {
       		return note_shown;
       }

       public void SetShown() {
       		note_shown = true;
       }
       
       /// <summary>
       /// Snoozes the item: unless reminders are disabled, it blinks again once the delay in
       /// seconds has passed, and its note is shown again.
       /// </summary>
       public void SetRemindAgain(ReminderInfo inf) {
       	if(inf.ss==ReminderSettings.repDisable) return;       	
       		
       	remind_again = DateTime.Now.AddSeconds(inf.reminderDelay);
       	
       	note_shown = false;
       }
       
       /// <summary>
       /// Clearing remind_again as well as setting the flag ends both the scheduled and any snoozed
       /// blinking.
       /// </summary>
       public void StopBlinking() {
       	blink_stopped = true;
       	remind_again = DateTime.MinValue;
       }

       /// <summary>
       /// Order matters: a stopped item never blinks, a snoozed item blinks only once its snooze
       /// time passes, and only otherwise does the remindIn option decide.
       /// </summary>
       public bool IsBlinking(ToolContext tc) {
       		// This local shadows the field of the same name, which is read through this below.
       		int remind_in = 0;
       		if (blink_stopped)
       			return false;
       		if (this.remind_again != DateTime.MinValue) {
       			if (DateTime.Now > this.remind_again) {
       				return true;
       			}
       			return false;
       		}
       		int remind_in_val = tc.AddInOptions.I("remindIn");
       		if (remind_in_val == (int)ReminderSettings.RSNever) {
       			return false;
       		}

            if(remind_in_val == (int)ReminderSettings.RSReminder){
                remind_in=this.remind_in;
            }
            else{
                // Any other option value is an index into the shared reminder table, whose delay
                // replaces the per-item one.
                remind_in=ActivitiesMetaInfo.reminders[remind_in_val].reminderDelay;
            }
       		// The item blinks from remind_in seconds before start until ten minutes after; e.g. a
       		// start of 10:00 with remind_in 900 blinks from 9:45 to 10:10.
       		DateTime time_comp = start_time.AddSeconds(-remind_in);
       		// ignore all activitines that are older than 10 minutes.
       		bool result = DateTime.Now > time_comp;
       		result &= DateTime.Now < start_time.AddSeconds(10 * 60);
       		return result;
       	}

		static ILog log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
	}
}
