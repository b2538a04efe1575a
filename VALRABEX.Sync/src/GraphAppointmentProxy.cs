/*
 * Holds an appointment's fields as settable properties with defaults (a 15-minute reminder that is
 * set, busy status, empty subject and location, empty attendee collections) and writes back only
 * its attendees through the Graph adapter. Update needs Adapter and EventId assigned first; if
 * either is missing, it logs a warning and returns without sending anything. It merges required
 * and then optional attendees into one JSON array and passes that array to PatchEvent as the only
 * field of the request body, so changes to other properties are not sent.
 */
using System;
using log4net;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json.Linq;

namespace VALRABEX.Sync
{
    /// <summary>
    /// Calendar appointment backed by the Graph API instead of EWS.
    /// </summary>
    public class GraphAppointmentProxy
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(GraphAppointmentProxy));

        public AppointmentType AppointmentType { get; set; }

        public int ReminderMinutesBeforeStart { get; set; } = 15;

        public bool IsReminderSet { get; set; } = true;

        public Sensitivity Sensitivity { get; set; }

        public bool IsCancelled { get; set; }

        public bool HasAttendees { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public string Subject { get; set; } = "";

        public string Location { get; set; } = "";

        public LegacyFreeBusyStatus LegacyFreeBusyStatus { get; set; } = LegacyFreeBusyStatus.Busy;

        public EmailAddress Organizer { get; set; }

        public AttendeeCollection RequiredAttendees { get; set; } = new AttendeeCollection();

        public AttendeeCollection OptionalAttendees { get; set; } = new AttendeeCollection();

        /// <summary>Graph event ID.</summary>
        public string EventId { get; set; }

        /// <summary>Back-reference to the Graph adapter for patching.</summary>
        internal ExchangeAdapterGraph Adapter { get; set; }

        /// <summary>
        /// Fetches nothing; the properties keep whatever the caller assigned.
        /// </summary>
        public void Load()
        {
        }

        public void Update(ConflictResolutionMode conflictResolution, SendInvitationsOrCancellationsMode sendMode)
        {
            if (Adapter == null || string.IsNullOrEmpty(EventId))
            {
                log.Warn("GraphAppointmentProxy.Update: cannot update — no adapter or event ID");
                return;
            }

            // Build attendees array from RequiredAttendees + OptionalAttendees
            var attendees = new JArray();

            // A null collection adds no entries. For example, two required attendees and one
            // optional attendee give a three-element array with the required entries first.
            if (RequiredAttendees != null)
            {
                for (int i = 0; i < RequiredAttendees.Count; i++)
                {
                    var att = RequiredAttendees[i];
                    // A null address or name becomes an empty string, so every entry carries both
                    // keys.
                    attendees.Add(new JObject
                    {
                        ["emailAddress"] = new JObject
                        {
                            ["address"] = att.Address ?? "",
                            ["name"] = att.Name ?? ""
                        },
                        ["type"] = "required"
                    });
                }
            }

            if (OptionalAttendees != null)
            {
                for (int i = 0; i < OptionalAttendees.Count; i++)
                {
                    var att = OptionalAttendees[i];
                    attendees.Add(new JObject
                    {
                        ["emailAddress"] = new JObject
                        {
                            ["address"] = att.Address ?? "",
                            ["name"] = att.Name ?? ""
                        },
                        ["type"] = "optional"
                    });
                }
            }

            // When both collections are empty or null, an empty attendees array is still sent.
            var body = new JObject
            {
                ["attendees"] = attendees
            };

            Adapter.PatchEvent(EventId, body);
            // This line runs only if PatchEvent returns without throwing.
            log.Debug($"GraphAppointmentProxy.Update: patched event {EventId} with {attendees.Count} attendees");
        }
    }
}
