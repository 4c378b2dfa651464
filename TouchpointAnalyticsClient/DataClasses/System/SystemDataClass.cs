/*
 * Defines the versioned system record that the provider fills. Its string, int and date properties
 * are serialized by Newtonsoft.Json under numeric keys, and three of the dates go through the
 * client's own date converter. The class also provides a semicolon-joined text form for logging,
 * plus value equality with a matching hash code. Equality and hashing cover the hardware and
 * product properties but leave out the DateTime timestamp, so two records read at different times
 * with the same content compare equal and hash alike.
 */
namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.System
{
    using global::System;

    using Commons.Objects;
    using Commons.Objects.Attributes;
    using Commons.Json;

    using Newtonsoft.Json;

    /// <summary>
    /// DataClasses                 which host the available 'Data Class' classes, which hold subsets of the
    ///                             device hardware information.
    /// DataClasses.System          System 'Data Class'
    /// 
    /// SystemDataClass             Data Class containing information about system status and properties.
    /// </summary>
    [DataClassKey("7.6")]
    public class SystemDataClass : DataClass
    {
        /// <summary>
        /// <para>
        /// Gets the Class Version used for this data class properties set and format.
        /// </para>
        /// </summary>
        public override string ClassVersion
        {
            // Returned as a constant, so every instance reports the same version whichever
            // properties were filled.
            get { return "2.0"; }
        }

        /// <summary>
        /// Gets or sets the timestamp for event data containterized in SystemDataClass object.
        /// </summary>
        public override DateTime DateTime { get; set; }

        /// <summary>
        /// Gets or sets Brand Name.
        /// </summary>
        [JsonProperty("2")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets Manufacturer's Name.
        /// </summary>
        [JsonProperty("3")]
        public string Manufacturer { get; set; }

        /// <summary>
        /// Gets or sets Device Model Name.
        /// </summary>
        [JsonProperty("4")]
        public string Model { get; set; }

        /// <summary>
        /// Gets or sets Name of the Type of device, as reported by the BIOS .
        /// </summary>
        [JsonProperty("5")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets Number of Processors (or Processor cores).
        /// </summary>
        [JsonProperty("6")]
        public int Processors { get; set; }

        /// <summary>
        /// Gets or sets Device's Manufacturing/Production date (from serial number).
        /// </summary>
        [JsonProperty("7")]
        [JsonConverter(typeof(TouchpointAnalyticsClientDateTimeConverter))]
        public DateTime? MfgDate { get; set; }

        /// <summary>
        /// Gets or sets Processor 1 Name readings from WMI.
        /// </summary>
        [JsonProperty("8")]
        public string Processor1 { get; set; }

        /// <summary>
        /// Gets or sets Processor 2 Name.
        /// </summary>
        [JsonProperty("9")]
        public string Processor2 { get; set; }

        /// <summary>
        /// Gets or sets First 8 characters of computer system serial #.
        /// </summary>
        [JsonProperty("10")]
        public string PlatformID { get; set; }

        /// <summary>
        /// Gets or sets Last 16 characters of computer system serial #.
        /// </summary>
        [JsonProperty("11")]
        public string CTNumber { get; set; }

        /// <summary>
        /// Gets or sets Retrieved from the BIOS (ProductDate).
        /// </summary>
        [JsonProperty("12")]
        [JsonConverter(typeof(TouchpointAnalyticsClientDateTimeConverter))]
        public DateTime? BornOnDate { get; set; }

        /// <summary>
        /// Gets or sets Assembly from Serial number.
        /// </summary>
        [JsonProperty("13")]
        public string CTAssembly { get; set; }

        /// <summary>
        ///  Gets or sets Revision Level from Serial number.
        /// </summary>
        [JsonProperty("14")]
        public string CTRevision { get; set; }

        /// <summary>
        /// Gets or sets Supplier Code from Serial number.
        /// </summary>
        [JsonProperty("15")]
        public string CTSupplier { get; set; }

        /// <summary>
        /// Gets or sets Week of Manufacture from Serial Number.
        /// </summary>
        [JsonProperty("16")]
        [JsonConverter(typeof(TouchpointAnalyticsClientDateTimeConverter))]
        public DateTime CTMfgWeek { get; set; }

        /// <summary>
        /// Gets or sets Device Release Cycle ("base", "refresh", etc).
        /// </summary>
        [JsonProperty("17")]
        public string ReleaseCycle { get; set; }

        /// <summary>
        /// Gets or sets Device Form Factor from Hardware Table.
        /// </summary>
        [JsonProperty("18")]
        public string HardwareType { get; set; } 

        /// <summary>
        /// Gets or sets Build ID, usually includes Revision Level.
        /// </summary>
        [JsonProperty("19")]
        public string BuildId { get; set; } 

        /// <summary>
        /// Gets or sets PCode / Platform Code/ Product Code (MkTng name).
        /// </summary>
        [JsonProperty("20")]
        public string ProductlineCode { get; set; }

        /// <summary>
        /// Gets or sets Marketing Name; BOM Quote Name.
        /// </summary>
        [JsonProperty("21")]
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets Internal Platform Name; Project Code Name; Quote Project Name.
        /// </summary>
        [JsonProperty("22")]
        public string InternalPlatformName { get; set; }

        /// <summary>
        /// Gets or sets Code for Internal Platform.
        /// </summary>
        [JsonProperty("23")]
        public string InternalPlatformVersion { get; set; }

        /// <summary>
        /// Gets or sets Consumer vs Commercial.
        /// </summary>
        [JsonProperty("24")]
        public string Segment { get; set; } 

        /// <summary>
        /// Gets or sets Geographic Region Code where device is intended to home (LA, WW, etc).
        /// </summary>
        [JsonProperty("25")]
        public string RegionShipped { get; set; } 

        /// <summary>
        /// Gets or sets Ability to be able to hash/id device characteristics (see SI co).
        /// </summary>
        [JsonProperty("26")]
        public string FeatureByte { get; set; } 

        /// <summary>
        /// The ToString.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public override string ToString()
        {
            // Joins the values with "; ", starting with ClassVersion. MfgDate, Processor1,
            // Processor2, BornOnDate and the DateTime timestamp are left out, and a null string
            // gives an empty segment. For example, a record with only Name "X" set starts "2.0; X;
            // ; ; ; 0; ...".
            return this.ClassVersion + "; " + this.Name + "; " + this.Manufacturer + "; " + this.Model + "; " + this.Type + "; " + this.Processors
                   + "; " + this.PlatformID + "; " + this.CTNumber + "; " + this.CTAssembly + "; " + this.CTRevision + "; " + this.CTSupplier + "; " + this.CTMfgWeek
                   + "; " + this.ReleaseCycle + "; " + this.HardwareType + "; " + this.BuildId + "; " + this.ProductlineCode + "; " + this.ProductName + "; " + this.InternalPlatformName
                   + "; " + this.InternalPlatformVersion + "; " + this.Segment + "; " + this.RegionShipped + "; " + this.FeatureByte;
        }

        /// <summary>
        /// Field-by-field comparison reached from the object overload, which has already ruled out
        /// null and a different runtime type. It expects a non-null other, since it reads other's
        /// properties directly.
        /// </summary>
        protected bool Equals(SystemDataClass other)
        {
            // Static string.Equals compares ordinally and treats two nulls as equal. The nullable
            // dates go through object.Equals, so two null MfgDate values match while null and a
            // set date do not. The DateTime timestamp takes no part.
            return string.Equals(this.Name, other.Name) && string.Equals(this.Manufacturer, other.Manufacturer) && string.Equals(this.Model, other.Model) && string.Equals(this.Type, other.Type) && this.Processors == other.Processors 
                                 && Equals(this.MfgDate, other.MfgDate) && string.Equals(this.Processor1, other.Processor1) && string.Equals(this.Processor2, other.Processor2) && string.Equals(this.PlatformID, other.PlatformID) && string.Equals(this.CTNumber, other.CTNumber)
                                 && Equals(this.BornOnDate, other.BornOnDate) && string.Equals(this.CTAssembly, other.CTAssembly) && string.Equals(this.CTRevision, other.CTRevision) && string.Equals(this.CTSupplier, other.CTSupplier) && Equals(this.CTMfgWeek, other.CTMfgWeek)
                                 && string.Equals(this.ReleaseCycle, other.ReleaseCycle) && string.Equals(this.HardwareType, other.HardwareType) && string.Equals(this.BuildId, other.BuildId) && string.Equals(this.ProductlineCode, other.ProductlineCode) && string.Equals(this.ProductName, other.ProductName)
                                 && string.Equals(this.InternalPlatformName, other.InternalPlatformName) && string.Equals(this.InternalPlatformVersion, other.InternalPlatformVersion) && string.Equals(this.Segment, other.Segment) && string.Equals(this.RegionShipped, other.RegionShipped) && string.Equals(this.FeatureByte, other.FeatureByte);
        }

        /// <summary>
        /// Null gives false, and the same reference gives true without any field comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Uses an exact runtime type check rather than a cast test, so an instance of a
            // derived class is never equal to a base instance even when all fields match.
            if (obj.GetType() != this.GetType()) return false;
            return this.Equals((SystemDataClass)obj);
        }

        /// <summary>
        /// Combines exactly the properties that Equals compares, so equal records produce equal
        /// hash codes. Each step multiplies the running value by 397 and XORs in the next
        /// property's hash.
        /// </summary>
        public override int GetHashCode()
        {
            // unchecked lets the repeated multiplication wrap around on overflow instead of
            // throwing, even in a build that turns on overflow checking.
            unchecked
            {
                // A null string contributes 0. Worked example with Name null and Manufacturer
                // hashing to 5: the first step gives 0, the second gives 0 * 397 ^ 5 = 5, and the
                // third starts from 5 * 397 = 1985.
                var hashCode = (this.Name != null ? this.Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.Manufacturer != null ? this.Manufacturer.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.Model != null ? this.Model.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.Type != null ? this.Type.GetHashCode() : 0);
                // The processor count is XORed in as its own integer value.
                hashCode = (hashCode * 397) ^ (this.Processors);
                // The comparison with DateTime.MinValue is lifted for the nullable date. A null
                // date is not equal to MinValue, so it takes Nullable's GetHashCode, which is 0. A
                // date equal to MinValue also yields 0.
                hashCode = (hashCode * 397) ^ (this.MfgDate != DateTime.MinValue ? this.MfgDate.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.Processor1 != null ? this.Processor1.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.Processor2 != null ? this.Processor2.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.PlatformID != null ? this.PlatformID.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.CTNumber != null ? this.CTNumber.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.BornOnDate != DateTime.MinValue ? this.BornOnDate.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.CTAssembly != null ? this.CTAssembly.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.CTRevision != null ? this.CTRevision.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.CTSupplier != null ? this.CTSupplier.GetHashCode() : 0);
                // CTMfgWeek is a plain DateTime, so its unset default, DateTime.MinValue,
                // contributes 0 here.
                hashCode = (hashCode * 397) ^ (this.CTMfgWeek != DateTime.MinValue ? this.CTMfgWeek.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.ReleaseCycle != null ? this.ReleaseCycle.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.HardwareType != null ? this.HardwareType.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.BuildId != null ? this.BuildId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.ProductlineCode != null ? this.ProductlineCode.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.ProductName != null ? this.ProductName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.InternalPlatformName != null ? this.InternalPlatformName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.InternalPlatformVersion != null ? this.InternalPlatformVersion.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.Segment != null ? this.Segment.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.RegionShipped != null ? this.RegionShipped.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.FeatureByte != null ? this.FeatureByte.GetHashCode() : 0);

                // The result depends on the order of the steps above, so reordering them changes
                // the hash produced for the same data.
                return hashCode;
            }
        }
    }
}
