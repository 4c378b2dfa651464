/*
 * Holds one thermal reading as a data class under key 7.17, serializing type, name, state and
 * source under the JSON names 1 to 4. Its value equality ignores the timestamp.
 */
using System;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal
{
    [DataClassKey("7.17")]
    public class ThermalDataClass : DataClass
    {
        public override string ClassVersion
        {
            get { return "1.1"; }
        }

        public override DateTime DateTime { get; set; }
        
        [JsonProperty("1")]
        public string ThermalType { get; set; }

        [JsonProperty("2")]
        public string ThermalName { get; set; }

        [JsonProperty("3")]
        public Int64 ThermalState { get; set; }

        [JsonProperty("4")]
        public string Source { get; set; }

        public override string ToString()
        {
            return ClassVersion + ", " +
                   DateTime + ", " +
                   ThermalType + ", " +
                   ThermalName + ", " +
                   ThermalState + ", " +
                   Source;
        }

        /// <summary>
        /// Returns true if other has the same type, name, state and source
        /// </summary>
        protected bool Equals(ThermalDataClass other)
        {
            // DateTime is not compared, so the same reading taken at two different times counts as
            // equal.
            return string.Equals(ThermalType, other.ThermalType) && string.Equals(ThermalName, other.ThermalName) && ThermalState == other.ThermalState && string.Equals(Source, other.Source);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // This requires an exact type match, so a subclass instance never equals a base
            // instance even when all fields are identical.
            if (obj.GetType() != GetType()) return false;
            return Equals((ThermalDataClass)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply by 397 wrap on overflow instead of throwing. Null
            // strings contribute 0, which matches Equals treating two nulls as equal.
            unchecked
            {
                int hashCode = (ThermalType != null ? ThermalType.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ThermalName != null ? ThermalName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ ThermalState.GetHashCode();
                hashCode = (hashCode * 397) ^ (Source != null ? Source.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
