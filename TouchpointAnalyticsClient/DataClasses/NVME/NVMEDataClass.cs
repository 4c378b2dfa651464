/*
 * One NVMe drive's record: identity, capacity and free space in megabytes from WMI, and the health
 * values the vendor library reports (temperatures in Celsius), each under a short numeric JSON key.
 * Two records are equal when all their JSON fields are, whatever their DateTime.
 */
using System;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.NVME
{
    [DataClassKey("7.48")]
    public class NVMEDataClass : DataClass
    {
        public override string ClassVersion => "1.0";
        public override DateTime DateTime { get; set; }

        /// <summary>
        /// The JSON keys are the numbers "1" to "47", not the property names. Renaming a property
        /// leaves the output unchanged, but changing a number changes the JSON every collector
        /// writes.
        /// </summary>
        [JsonProperty("1")] public string Index { get; set; }
        [JsonProperty("2")] public string DriveSN { get; set; }
        [JsonProperty("3")] public string ModelNumber { get; set; }
        [JsonProperty("4")] public string VID { get; set; }
        [JsonProperty("5")] public string SSVID { get; set; }
        /// <summary>
        /// Megabytes in an int reach at most 2,147,483,647 MB, about 2 PB.
        /// </summary>
        [JsonProperty("6")] public int TNVMCAP { get; set; }
        [JsonProperty("7")] public int UNVMCAP { get; set; }
        [JsonProperty("8")] public int CompTemp { get; set; }
        [JsonProperty("9")] public string SpareSpace { get; set; }
        [JsonProperty("10")] public string TempIssue { get; set; }
        [JsonProperty("11")] public string Reliability { get; set; }
        [JsonProperty("12")] public string ReadOnly { get; set; }
        [JsonProperty("13")] public string VMBDevice { get; set; }
        [JsonProperty("14")] public int CapacityRem { get; set; }
        [JsonProperty("15")] public int CapactyThres { get; set; }
        [JsonProperty("16")] public int PercentUsed { get; set; }
        /// <summary>
        /// These counters are unsigned 32-bit, like the native fields, so they hold values up to
        /// 4,294,967,295.
        /// </summary>
        [JsonProperty("17")] public uint UnitsRead { get; set; }
        [JsonProperty("18")] public uint UnitsWrite { get; set; }
        [JsonProperty("19")] public uint HostReads { get; set; }
        [JsonProperty("20")] public uint HostWrite { get; set; }
        [JsonProperty("21")] public int ContBusyTime { get; set; }
        [JsonProperty("22")] public int PowCycles { get; set; }
        [JsonProperty("23")] public int PowOnHrs { get; set; }
        [JsonProperty("24")] public int UnsafeShdwns { get; set; }
        [JsonProperty("25")] public int MDIEErrors { get; set; }
        [JsonProperty("26")] public int NumEILE { get; set; }
        [JsonProperty("27")] public int WCTEMP { get; set; }
        [JsonProperty("28")] public int WCTEMPTime { get; set; }
        [JsonProperty("29")] public int CCTEMP { get; set; }
        [JsonProperty("30")] public int CCTEMPTime { get; set; }
        /// <summary>
        /// The sensors are nullable, so one can be written as null ("31": null). Equals compares
        /// that null like any other value.
        /// </summary>
        [JsonProperty("31")] public int? TempSens1 { get; set; }
        [JsonProperty("32")] public int? TempSens2 { get; set; }
        [JsonProperty("33")] public int? TempSens3 { get; set; }
        [JsonProperty("34")] public int? TempSens4 { get; set; }
        [JsonProperty("35")] public int? TempSens5 { get; set; }
        [JsonProperty("36")] public int? TempSens6 { get; set; }
        [JsonProperty("37")] public int? TempSens7 { get; set; }
        [JsonProperty("38")] public int? TempSens8 { get; set; }
        [JsonProperty("39")] public int TMT1TransCount { get; set; }
        [JsonProperty("40")] public int TMT2TransCount { get; set; }
        [JsonProperty("41")] public int TotTimeTMT1 { get; set; }
        [JsonProperty("42")] public int TotTimeTMT2 { get; set; }
        [JsonProperty("43")] public int HCTMSupported { get; set; }
        [JsonProperty("44")] public int MinTMT { get; set; }
        [JsonProperty("45")] public int MaxTMT { get; set; }
        [JsonProperty("46")] public string FWRev { get; set; }
        [JsonProperty("47")] public string NVMESpecVersion { get; set; }

        /// <summary>
        /// Both sides are serialized on every call. Because GetType must match exactly, a subclass
        /// instance never equals an NVMEDataClass, even with the same JSON.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType() && JsonConvert.SerializeObject(obj) == JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Hashes the same JSON text Equals compares, so equal records hash alike. Setting any JSON
        /// property changes the hash, so a record must not be changed while it is a key in a
        /// HashSet or Dictionary.
        /// </summary>
        public override int GetHashCode()
        {
            return JsonConvert.SerializeObject(this).GetHashCode();
        }
    }
}
