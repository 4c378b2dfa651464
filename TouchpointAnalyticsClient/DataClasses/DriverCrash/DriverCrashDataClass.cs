/*
 * Holds one parsed crash record: the crash code, its four parameters, the faulting driver, that
 * driver's version and its offset, each serialized under a short numeric JSON key, plus a crash
 * time. Equality and hashing compare only these eight string fields and leave DateTime out, so two
 * records of the same crash at different times count as equal.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.DriverCrash
{
    [DataClassKey("7.22")]
    public class DriverCrashDataClass : DataClass
    {
        public override string ClassVersion { get { return "1.1"; } }

        /// <summary>
        /// The provider fills this from the dump's debug session time, or from the dump file's last
        /// write time when that text can't be parsed; it takes no part in Equals or GetHashCode.
        /// </summary>
        public override global::System.DateTime DateTime { get; set; }

        /// <summary>
        /// JSON keys are the strings "1" to "8" rather than the property names, so renaming a
        /// property leaves the serialized form unchanged, but changing a key number changes it.
        /// </summary>
        [JsonProperty("1")]
        public string BugCheckCode { get; set; }

        [JsonProperty("2")]
        public string BugCheckParameter1 { get; set; }

        [JsonProperty("3")]
        public string BugCheckParameter2 { get; set; }

        [JsonProperty("4")]
        public string BugCheckParameter3 { get; set; }

        [JsonProperty("5")]
        public string BugCheckParameter4 { get; set; }

        [JsonProperty("6")]
        public string CausedByDriver { get; set; }

        [JsonProperty("7")]
        public string DriverVersion { get; set; }

        [JsonProperty("8")]
        public string CrashOffset { get; set; }


        /// <summary>
        /// Static string.Equals is ordinal and accepts nulls, so two null fields match and letter
        /// case matters.
        /// </summary>
        protected bool Equals(DriverCrashDataClass other)
        {
            return string.Equals(BugCheckCode, other.BugCheckCode) && string.Equals(BugCheckParameter1, other.BugCheckParameter1) && string.Equals(BugCheckParameter2, other.BugCheckParameter2) && string.Equals(BugCheckParameter3, other.BugCheckParameter3) && string.Equals(BugCheckParameter4, other.BugCheckParameter4) && string.Equals(CausedByDriver, other.CausedByDriver) && string.Equals(DriverVersion, other.DriverVersion) && string.Equals(CrashOffset, other.CrashOffset);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // This compares exact runtime types rather than using an is check, so an instance of a
            // subclass never equals an instance of this class.
            if (obj.GetType() != GetType()) return false;
            return Equals((DriverCrashDataClass)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null field contributes 0. Each step multiplies by the prime 397 before XOR-ing
                // in the next field, so field order affects the result. unchecked lets the product
                // wrap on overflow. It covers the same eight fields as Equals, so equal records
                // hash alike.
                var hashCode = (BugCheckCode != null ? BugCheckCode.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (BugCheckParameter1 != null ? BugCheckParameter1.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (BugCheckParameter2 != null ? BugCheckParameter2.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (BugCheckParameter3 != null ? BugCheckParameter3.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (BugCheckParameter4 != null ? BugCheckParameter4.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CausedByDriver != null ? CausedByDriver.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DriverVersion != null ? DriverVersion.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CrashOffset != null ? CrashOffset.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
