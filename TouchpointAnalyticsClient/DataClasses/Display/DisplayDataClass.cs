/*
 * Holds one display record as the JSON payload sent by the provider, with each property serialized
 * under a short numeric key. Equality compares every serialized field plus DateTime, and the hash
 * mixes the same fields without DateTime. Ordering uses DateTime alone, so records sort by time.
 */
namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Display
{
    using global::System;
    using Commons.Interfaces;
    using Commons.Json;
    using Commons.Objects;
    using Commons.Objects.Attributes;
    using Newtonsoft.Json;

    [DataClassKey("7.33")]
    public class DisplayDataClass : DataClass, IDetectable, IComparable
    {
        public override string ClassVersion => "2.0";

        public override DateTime DateTime { get; set; }

        /// <summary>
        /// Defaults to "0.0", so records not filled from EDID still carry a version string.
        /// </summary>
        [JsonProperty("18")]
        public string EDIDVersion { get; set; } = "0.0";

        public string ID
        {
            get
            {
                // String concatenation treats null parts as empty, so a record without a product
                // ID or serial still yields an ID. The ID takes no part in equality or hashing.
                return DeviceID + DisplayProductID + DisplaySerialNumber;
            }
        }

        [JsonProperty("1")]
        public string Detected { get; set; }

        [JsonProperty("2")]
        public string DisplayName { get; set; }

        [JsonProperty("3")]
        public string InstanceName { get; set; }

        [JsonProperty("4")]
        public string DeviceID { get; set; }

        [JsonProperty("5")]
        public string MonitorType { get; set; }

        [JsonProperty("6")]
        public string DisplayType { get; set; }

        [JsonProperty("7")]
        public string DisplaySerialNumber { get; set; }

        [JsonProperty("8")]
        public string Manufacturer { get; set; }

        [JsonProperty("9")]
        [JsonConverter(typeof(TouchpointAnalyticsClientDateTimeConverter))]
        public DateTime? ManufactureDate { get; set; }

        [JsonProperty("10")]
        public string DisplayProductID { get; set; }

        [JsonProperty("11")]
        public uint ScreenHeight { get; set; }

        [JsonProperty("12")]
        public uint ScreenWidth { get; set; }

        [JsonProperty("15")]
        public string Status { get; set; }

        [JsonProperty("17")]
        public string VideoOutput { get; set; }

        protected bool Equals(DisplayDataClass other)
        {
            // Every property except ID is compared, DateTime included, so two readings of the same
            // monitor taken at different times are not equal.
            return String.Equals(this.DisplayName, other.DisplayName) && String.Equals(this.Manufacturer, other.Manufacturer) && String.Equals(this.DeviceID, other.DeviceID) && DateTime.Equals(this.DateTime, other.DateTime) && this.ScreenHeight.Equals(other.ScreenHeight) && this.ScreenWidth.Equals(other.ScreenWidth) && String.Equals(this.Status, other.Status) && String.Equals(this.VideoOutput, other.VideoOutput) && String.Equals(this.Detected, other.Detected) && String.Equals(this.InstanceName, other.InstanceName) && String.Equals(this.DisplaySerialNumber, other.DisplaySerialNumber) && Equals(this.ManufactureDate, other.ManufactureDate) && String.Equals(this.DisplayProductID, other.DisplayProductID) && String.Equals(this.MonitorType, other.MonitorType) && String.Equals(this.EDIDVersion, other.EDIDVersion) && String.Equals(this.DisplayType, other.DisplayType);
        }

        /// <summary>
        /// Compares the object and determines if they are equal.
        /// </summary>
        /// <param name="obj">The object to compare to.</param>
        /// <returns>True if the objects are equal; otherwise, false.</returns>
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

            // The runtime types must match exactly, so a subclass instance never equals a base
            // DisplayDataClass.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((DisplayDataClass)obj);
        }

        /// <summary>
        /// Generates a hash code for the DisplayDataClass.
        /// </summary>
        /// <returns>An Integer indicating the hash code of the instance.</returns>
        public override int GetHashCode()
        {
            // Unchecked lets the multiply-by-397 chain wrap on overflow instead of throwing; each
            // field is folded in as the running hash times 397, XOR the field's hash.
            unchecked
            {
                int hashCode = (DisplayName != null ? DisplayName.GetHashCode() : 0);
                // Null and empty strings both add 0, and DateTime is left out. Equal objects still
                // hash alike, because Equals compares a superset of these fields.
                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty(Manufacturer) ? Manufacturer.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty(DeviceID) ? DeviceID.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ ScreenHeight.GetHashCode();
                hashCode = (hashCode * 397) ^ ScreenWidth.GetHashCode();
                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty(Status) ? Status.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Detected != null ? Detected.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (!string.IsNullOrEmpty(InstanceName) ? InstanceName.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (!string.IsNullOrEmpty(DisplaySerialNumber) ? DisplaySerialNumber.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (ManufactureDate.HasValue ? ManufactureDate.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (!string.IsNullOrEmpty(DisplayProductID) ? DisplayProductID.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (!string.IsNullOrEmpty(VideoOutput) ? VideoOutput.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (!string.IsNullOrEmpty(MonitorType) ? MonitorType.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (!string.IsNullOrEmpty(DisplayType) ? DisplayType.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (!string.IsNullOrEmpty(EDIDVersion) ? EDIDVersion.GetHashCode() : 0);
                return hashCode;
            }
        }

        public int CompareTo(DisplayDataClass obj)
        {
            // Orders by DateTime only; sorting a list with this comparison puts the oldest record
            // first.
            return DateTime.CompareTo(obj.DateTime);
        }

        public int CompareTo(object obj)
        {
            // Returns -1 for any object whose runtime type is not exactly DisplayDataClass, which
            // places this record before that object.
            if (obj.GetType() != typeof(DisplayDataClass))
            {
                return -1;
            }

            return CompareTo((DisplayDataClass)obj);
        }
    }
}
