/*
 * Defines the telemetry record built for each collected event-log entry or diagnostic log line.
 * Its fifteen data fields are serialized under the numeric JSON keys "1" to "15" rather than their
 * property names. Equality and hashing cover exactly those fifteen fields and leave out DateTime
 * and ClassVersion, so two records that differ only in their timestamp compare equal and hash
 * alike.
 */
using System;
using Newtonsoft.Json;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.WindowsEvents
{
    [DataClassKey("7.14")]
    public class WindowsEventsDataClass : DataClass
    {
        public override string ClassVersion => "1.2";
        public override DateTime DateTime { get; set; }

        /// <summary>
        /// The numeric key, not the property name, is what appears in the JSON, so renaming a
        /// property leaves the output unchanged while changing a number changes the field.
        /// </summary>
        [JsonProperty("1")]
        public string ProviderName { get; set; }
        [JsonProperty("2")]
        public string ProviderEventGuid { get; set; }
        [JsonProperty("3")]
        public int? Version { get; set; }
        [JsonProperty("4")]
        public int? Level { get; set; }
        /// <summary>
        /// Unlike the other small integer fields, Task is not nullable, so an unset value reads 0
        /// rather than null; the same holds for EventRecordId.
        /// </summary>
        [JsonProperty("5")]
        public int Task { get; set; }
        [JsonProperty("6")]
        public int? Opcode { get; set; }
        [JsonProperty("7")]
        public string Keywords { get; set; }
        [JsonProperty("8")]
        public long EventRecordId { get; set; }
        [JsonProperty("9")]
        public string CorrelationActivityId { get; set; }
        [JsonProperty("10")]
        public int? ExecutionProcessId { get; set; }
        [JsonProperty("11")]
        public string Channel { get; set; }
        [JsonProperty("12")]
        public int? WinEventID { get; set; }
        [JsonProperty("13")]
        public string Message { get; set; }
        [JsonProperty("14")]
        public string OpcodeDisplayName { get; set; }
        [JsonProperty("15")]
        public string KeywordsDisplayNames { get; set; }
        /// <summary>
        /// Joins thirteen fields with ", ". Null strings and empty nullables become empty text
        /// between the separators, while Task and EventRecordId show 0 when unset.
        /// </summary>
        public override string ToString()
        {
            return ProviderName + ", " + ProviderEventGuid + ", " + Version + ", " + Level + ", " + Task + ", " +
                   Opcode + ", " + Keywords + ", " + EventRecordId + ", " + CorrelationActivityId + ", " +
                   ExecutionProcessId + ", " + Channel + ", " + WinEventID + ", " + Message;
        }

        /// <summary>
        /// Compares all fifteen data fields. Strings compare ordinally, with two nulls equal.
        /// Nullable numbers use lifted ==, so null matches null but not 0.
        /// </summary>
        protected bool Equals(WindowsEventsDataClass other)
        {
            return string.Equals(ProviderName, other.ProviderName) && string.Equals(ProviderEventGuid, other.ProviderEventGuid) && Version == other.Version && Level == other.Level && Task == other.Task && Opcode == other.Opcode && string.Equals(Keywords, other.Keywords) && EventRecordId == other.EventRecordId && string.Equals(CorrelationActivityId, other.CorrelationActivityId) && ExecutionProcessId == other.ExecutionProcessId && string.Equals(Channel, other.Channel) && WinEventID == other.WinEventID && string.Equals(Message, other.Message) && string.Equals(OpcodeDisplayName, other.OpcodeDisplayName) && string.Equals(KeywordsDisplayNames, other.KeywordsDisplayNames);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so a derived-class instance never equals a base
            // instance, even with identical fields.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((WindowsEventsDataClass) obj);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the repeated multiply-and-xor wrap on overflow instead of throwing,
            // whatever the build's overflow setting.
            unchecked
            {
                var hashCode = (ProviderName != null ? ProviderName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ProviderEventGuid != null ? ProviderEventGuid.GetHashCode() : 0);
                // A nullable without a value hashes to 0, like a null string above.
                hashCode = (hashCode * 397) ^ Version.GetHashCode();
                hashCode = (hashCode * 397) ^ Level.GetHashCode();
                hashCode = (hashCode * 397) ^ Task;
                hashCode = (hashCode * 397) ^ Opcode.GetHashCode();
                hashCode = (hashCode * 397) ^ (Keywords != null ? Keywords.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ EventRecordId.GetHashCode();
                hashCode = (hashCode * 397) ^ (CorrelationActivityId != null ? CorrelationActivityId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ ExecutionProcessId.GetHashCode();
                hashCode = (hashCode * 397) ^ (Channel != null ? Channel.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ WinEventID.GetHashCode();
                hashCode = (hashCode * 397) ^ (Message != null ? Message.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (OpcodeDisplayName != null ? OpcodeDisplayName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (KeywordsDisplayNames != null ? KeywordsDisplayNames.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
