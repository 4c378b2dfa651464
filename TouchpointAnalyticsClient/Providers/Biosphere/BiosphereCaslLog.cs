/*
 * Gives the shape that Newtonsoft.Json fills from the audit log JSON: a version string plus a list
 * of entries, each mapped from its snake_case key to a property.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Biosphere
{
    public class BiosphereCaslLog
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("log_entries")]
        public List<BiosphereCaslLogEntry> Entries { get; set; }

        /// <summary>
        /// Nested, so outside code refers to it as BiosphereCaslLog.BiosphereCaslLogEntry.
        /// </summary>
        public class BiosphereCaslLogEntry
        {
            [JsonProperty("id")]
            public long ID { get; set; }

            [JsonProperty("status")]
            public string Status { get; set; }

            /// <summary>
            /// Nullable because BiosphereDateTimeConverter returns null for the all-zero
            /// placeholder date; a real value is parsed with the two-digit-year pattern.
            /// </summary>
            [JsonProperty("timestamp")]
            [JsonConverter(typeof(BiosphereDateTimeConverter))]
            public DateTime? Timestamp { get; set; }

            [JsonProperty("timestamp_accuracy")]
            public string TimestampAccuracy { get; set; }

            [JsonProperty("system_state")]
            public string SystemState { get; set; }

            [JsonProperty("msgnum")]
            public int MsgNum { get; set; }

            [JsonProperty("source")]
            public string Source { get; set; }

            [JsonProperty("event_id")]
            public long EventID { get; set; }

            [JsonProperty("description")]
            public string Description { get; set; }

            [JsonProperty("severity")]
            public string Severity { get; set; }
        }
    }
}
