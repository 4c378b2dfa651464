/*
 * Holds one audit log entry as a telemetry record. The six payload fields serialize under the
 * short keys "1" to "6". Equality and the hash code both cover exactly those six fields. They
 * leave out DateTime, so two records that differ only in time compare equal.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using Newtonsoft.Json;
using System;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Biosphere
{
    //version increase required when any data is changed in its data structure
    [DataClassKey("7.5")]
    public class BiosphereDataClass : DataClass
    {
        public override string ClassVersion => "1.1";
        public override DateTime DateTime { get; set; }

        /// <summary>
        /// The JSON key, not the property name, is what appears in the output, so renaming a
        /// property is harmless but changing a key changes the data structure.
        /// </summary>
        [JsonProperty("1")]
        public int MessageNumber { get; set; }

        [JsonProperty("2")]
        public string DateTimeAccuracy { get; set; }

        [JsonProperty("3")]
        public string SystemState { get; set; }

        [JsonProperty("4")]
        public string Source { get; set; }

        [JsonProperty("5")]
        public long BSEventID { get; set; }

        [JsonProperty("6")]
        public string Description { get; set; }

        /// <summary>
        /// Strings are compared ordinally, and two nulls count as equal. Keep this field list in
        /// step with GetHashCode, or equal records could hash differently.
        /// </summary>
        protected bool Equals(BiosphereDataClass other)
        {
            return MessageNumber == other.MessageNumber && string.Equals(DateTimeAccuracy, other.DateTimeAccuracy) && string.Equals(SystemState, other.SystemState) && string.Equals(Source, other.Source) && BSEventID == other.BSEventID && string.Equals(Description, other.Description);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requiring the exact runtime type means a subclass instance never equals a base
            // instance, even with identical fields.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((BiosphereDataClass)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each step multiplies the running hash by 397 and XORs in the next field, and a
                // null string adds 0. Unchecked lets the multiply wrap on overflow instead of
                // throwing.
                var hashCode = MessageNumber;
                hashCode = (hashCode * 397) ^ (DateTimeAccuracy != null ? DateTimeAccuracy.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SystemState != null ? SystemState.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Source != null ? Source.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ BSEventID.GetHashCode();
                hashCode = (hashCode * 397) ^ (Description != null ? Description.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
