/*
 * Writes the client's notices to the event log (Mono: MONO_EVENTLOG_TYPE picks the store).
 */
using System;
using System.Diagnostics;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class EventLogUtils
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(EventLogUtils));
        public const string Source = "TouchpointAnalyticsClient";

        public static void WriteEntryInEvents(string message, EventLogEntryType type, WindowsEventCodes code,
            string providerName = null, EventLogEntryType minimumType = EventLogEntryType.Information)
        {
            try
            {
                // The code's numeric value becomes the event id, and a provider name prefixes the
                // text in brackets, giving "[DiskCheck] Started" for provider DiskCheck.
                EventLog.WriteEntry(Source, providerName == null ? message : $"[{providerName}] {message}", type, (int)code);
            }
            catch (Exception ex)
            {
                // Any failure to write is only logged at debug level and never reaches the caller,
                // so a notice cannot stop the code that sends it.
                LOG.Debug("Unable to write event: " + message, ex);
            }
        }
    }
}
