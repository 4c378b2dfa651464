/*
 * Settings of the diagnostic-log collection of the WindowsEvents provider, read from the
 * configuration key "providers.WindowsEvents.diag.tmDiag".
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Model
{
    public class DiagnosticModel
    {
        /// <summary>
        /// Turns the collection on.
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// Event source whose messages name a diagnostic log file; also the ProviderName of the
        /// records made from log lines.
        /// </summary>
        public string SourceName { get; set; }

        /// <summary>
        /// Programs whose application-error events (first event data value) point to their stream
        /// log folder.
        /// </summary>
        public List<string> TMProviders { get; set; }

        /// <summary>
        /// Most log lines turned into records per log file and pass.
        /// </summary>
        public int MaxThreshhold { get; set; }

        /// <summary>
        /// Pause after each log line read.
        /// </summary>
        public int SleepInMillisec { get; set; }

        /// <summary>
        /// Largest log file read, in MB; 0 for no limit.
        /// </summary>
        public int MaxLogFileSizeInMB { get; set; }

        /// <summary>
        /// The settings in the given configuration object; null when there is none.
        /// </summary>
        public static DiagnosticModel FetchDiagInfo(JToken diagInfo)
        {
            return diagInfo?.ToObject<DiagnosticModel>();
        }
    }
}
