// Stand-in for the EventLogHelper of the Keysight.Ccl.Api library, which can't be had here:
// it writes to the Application event log under the name of the program that calls it.
using System.Diagnostics;
using System.Reflection;

namespace Keysight.Ccl.Api.SystemManagement
{
    /// <summary>
    /// Writes entries to the Application event log.
    /// </summary>
    public static class EventLogHelper
    {
        /// <summary>
        /// Writes an entry to the Application event log, creating the event source when missing.
        /// </summary>
        /// <param name="message">The entry's text.</param>
        /// <param name="type">Information, Warning or Error.</param>
        /// <param name="eventId">The event id.</param>
        public static void WriteEntry(string message, EventLogEntryType type, int eventId)
        {
            string source = Assembly.GetEntryAssembly().GetName().Name;
            if (!EventLog.SourceExists(source))
            {
                EventLog.CreateEventSource(source, "Application");
            }

            EventLog.WriteEntry(source, message, type, eventId);
        }
    }
}
