/*
 * A record of one update as it is sent for analytics, serialized with the short numeric JSON keys
 * "1" to "10" and tagged with a data-class key and a class version. Equals and GetHashCode use the
 * same eight fields: Id, KBCode, DownloadPriority, both sizes, Type, Severity and Status. Name,
 * Description and DateTime are left out of both, so two records built from the same update at
 * different times compare equal.
 */
using System;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.WindowsUpdates
{
    [DataClassKey("7.29")]
    public class WindowsUpdatesDataClass : DataClass
    {
        public override string ClassVersion
        {
            get { return "1.2"; }           
        }

        public override DateTime DateTime { get; set; }
        /// <summary>
        /// The JSON names are digits, so renaming a C# property keeps the serialized form, but
        /// changing a number changes what readers see.
        /// </summary>
        [JsonProperty("1")]
        public string Id { get; set; }
        [JsonProperty("2")]
        public string Name { get; set; }
        [JsonProperty("3")]
        public string Description { get; set; }
        [JsonProperty("4")]
        public string DownloadPriority { get; set; }
        [JsonProperty("5")]
        public decimal MaxDownloadSize { get; set; }
        [JsonProperty("6")]
        public decimal MinDownloadSize { get; set; }
        [JsonProperty("7")]
        public string Type { get; set; }
        [JsonProperty("8")]
        public string Severity { get; set; }
        [JsonProperty("9")]
        public string Status { get; set; }
        [JsonProperty("10")]
        public string KBCode { get; set; }

        /// <summary>
        /// Gives the version followed by the eight compared fields, in a different order from
        /// Equals, with Name and Description left out.
        /// </summary>
        public override string ToString()
        {
            return ClassVersion + ", " + Id + ", " + DownloadPriority + ", " + KBCode + ", " + MaxDownloadSize + ", " + MinDownloadSize + ", " + Type + ", " + Severity + ", " + Status;
        }

        /// <summary>
        /// The static string.Equals returns true when both sides are null, so an update with no KB
        /// code in either record still matches.
        /// </summary>
        protected bool Equals(WindowsUpdatesDataClass other)
        {
            return string.Equals(Id, other.Id) &&
                   string.Equals(KBCode, other.KBCode) &&
                   string.Equals(DownloadPriority, other.DownloadPriority) && MaxDownloadSize == other.MaxDownloadSize && MinDownloadSize == other.MinDownloadSize &&
                   string.Equals(Type, other.Type) && string.Equals(Severity, other.Severity) && string.Equals(Status, other.Status);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type check, so an instance of a subclass never equals a base instance even
            // when every field matches.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((WindowsUpdatesDataClass)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-xor wrap on overflow instead of throwing. Null
            // strings add 0. The field list must stay the same as in Equals, so that equal records
            // hash alike.
            unchecked
            {
                var hashCode = (Id != null ? Id.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (KBCode != null ? KBCode.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (DownloadPriority != null ? DownloadPriority.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ MaxDownloadSize.GetHashCode();
                hashCode = (hashCode*397) ^ MinDownloadSize.GetHashCode();
                hashCode = (hashCode*397) ^ (Type != null ? Type.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Severity != null ? Severity.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Status != null ? Status.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
