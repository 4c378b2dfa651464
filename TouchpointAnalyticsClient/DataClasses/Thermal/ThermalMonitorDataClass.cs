/*
 * Defines the summarised thermal monitoring record, with key 7.46 and version 1.1. The four string
 * properties are grouping keys, ThermalValue is reported as mean, median, first quartile and third
 * quartile under JSON keys 5 to 8, and SamplePointsActual goes out under key 9. Equality and
 * hashing use all six values.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using IXVEVO.TouchpointAnalyticsClient.Commons.Statistic.Attribute;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal
{
    /// <summary>
    /// Gets or sets the thermal monitor data class.
    /// </summary>
    [DataClassKey("7.46")]
    public class ThermalMonitorDataClass : MonitorDataClass
    {
        /// <summary>
        /// Gets the class version
        /// </summary>
        public override string ClassVersion
        {
            get { return "1.1"; }
        }

        /// <summary>
        /// Gets the class id
        /// </summary>
        public override string ClassID
        {
            // Must match the DataClassKey attribute on the class, so change the two together.
            get { return "7.46"; }
        }

        /// <summary>
        /// Gets or sets the monitor group.
        /// </summary>
        /// <value>
        /// The monitor group.
        /// </value>
        [GroupBy]
        [JsonProperty("1")]
        public string MonitorGroup
        {
            // Serialised under the short key "1" instead of the property name, as are the other
            // JSON-keyed properties. Renaming a property leaves the output unchanged, but changing
            // a key number does not.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the type of the thermal.
        /// </summary>
        /// <value>
        /// The type of the thermal.
        /// </value>
        [GroupBy]
        [JsonProperty("2")]
        public string ThermalType
        {
            get; set;
        }
        /// <summary>
        /// Gets or sets the name of the thermal.
        /// </summary>
        /// <value>
        /// The name of the thermal.
        /// </value>
        [GroupBy]
        [JsonProperty("3")]
        public string ThermalName
        {
            get; set;
        }
        /// <summary>
        /// Gets or sets the data source.
        /// </summary>
        /// <value>
        /// The data source.
        /// </value>
        [GroupBy]
        [JsonProperty("4")]
        public string DataSource
        {
            get; set;
        }
        /// <summary>
        /// Gets or sets the value of the thermal.
        /// </summary>
        /// <value>
        /// The value of the thermal.
        /// </value>
        [Mean("5")]
        [Median("6")]
        [FirstQuartile("7")]
        [ThirdQuartile("8")]
        public long ThermalValue 
        { 
            // Has no JsonProperty of its own; its output keys come from the four statistic
            // attributes, 5 to 8.
            get; 
            set; 
        }
        /// <summary>
        /// Gets or sets the sample points actual.
        /// </summary>
        /// <value>
        /// The sample points actual.
        /// </value>
        [JsonProperty("9")]
        public int SamplePointsActual
        {
            get; set;
        }

        protected bool Equals(ThermalMonitorDataClass other)
        {
            // Strings are compared ordinally, and null equals only null. All six fields must match
            // for two records to be equal.
            return string.Equals(MonitorGroup, other.MonitorGroup) 
                && string.Equals(ThermalType, other.ThermalType) 
                && string.Equals(ThermalName, other.ThermalName) 
                && string.Equals(DataSource, other.DataSource) 
                && ThermalValue.Equals(other.ThermalValue) 
                && SamplePointsActual.Equals(other.SamplePointsActual);
        }

        public override bool Equals(object obj)
        {
            // Requires exactly the same runtime type, so a derived instance never equals a base
            // instance even when all values match.
            if (ReferenceEquals(null, obj)) 
            {
                return false;
            }
            if (ReferenceEquals(this, obj)) 
            {
                return true;
            }
            if (obj.GetType() != GetType()) 
            {
                return false;
            }
            return Equals((ThermalMonitorDataClass) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Null and empty strings both add 0, which keeps equal records hashing alike.
                // Values are combined by multiplying by 397 and XOR-ing, with overflow left to
                // wrap inside unchecked.
                int hashCode = (!string.IsNullOrEmpty(MonitorGroup) ? MonitorGroup.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (!string.IsNullOrEmpty(MonitorGroup) ? MonitorGroup.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (!string.IsNullOrEmpty(ThermalType) ? ThermalType.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (!string.IsNullOrEmpty(ThermalName) ? ThermalName.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (!string.IsNullOrEmpty(DataSource) ? DataSource.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ ThermalValue.GetHashCode();
                hashCode = (hashCode*397) ^ SamplePointsActual.GetHashCode();
                return hashCode;
            }
        }
    }
}
