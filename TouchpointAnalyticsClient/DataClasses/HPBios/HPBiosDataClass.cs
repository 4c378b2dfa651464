/*
 * Defines the single telemetry record for firmware settings: string and integer properties that
 * the provider fills, each serialized under a numeric JSON key. Equality and hashing cover every
 * setting and the firmware version but leave out DateTime, so two records read at different
 * moments with identical settings compare equal and hash alike. String fields compare by exact
 * value, while the hash treats null and empty strings the same, which keeps equal records on equal
 * hashes. The three integer fields hold -1 when the source value was missing or not a number.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using Newtonsoft.Json;
using System;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.HPBios
{
    [DataClassKey("7.40")]
    public class HPBiosDataClass : DataClass
    {
        /// <summary>
        /// Fixed at "3.0" for every instance; it does not depend on any property value.
        /// </summary>
        public override string ClassVersion
        {
            get
            {
                return "3.0"; 
            }
        }
        /// <summary>
        /// Set to the local time when the provider builds the record. It is not part of Equals or
        /// GetHashCode, so it never makes two records differ.
        /// </summary>
        public override global::System.DateTime DateTime { get; set; }

        /// <summary>
        /// Each property is serialized under the numeric string in its JsonProperty attribute
        /// rather than its own name, so "1" through "38" are the field names a consumer sees;
        /// renumbering or reusing one changes the serialized output.
        /// </summary>
        [JsonProperty("1")]
        public string SecUUID { get; set; }
        /// <summary>
        /// Filled from the "Feature Byte" setting, or from "Enter Feature Byte" only when the first
        /// is absent (null); an empty first value is kept.
        /// </summary>
        [JsonProperty("2")]
        public string SecFB { get; set; }
        [JsonProperty("3")]
        public string SecBuildID { get; set; }
        [JsonProperty("4")]
        public string RunPowMgmt { get; set; }
        [JsonProperty("5")]
        public string IdlPowSvngs { get; set; }
        [JsonProperty("6")]
        public string PS2MsWakeup { get; set; }
        [JsonProperty("7")]
        public string SlpStBlnkRts { get; set; }
        [JsonProperty("8")]
        public string S5MaxPowSav { get; set; }
        [JsonProperty("9")]
        public string SATAPowMgmt { get; set; }
        [JsonProperty("10")]
        public string Multiprocessor { get; set; }
        [JsonProperty("11")]
        public string Hyperthreading { get; set; }
        [JsonProperty("12")]
        public string IntgVideo { get; set; }
        [JsonProperty("13")]
        public string TurboMode { get; set; }
        [JsonProperty("14")]
        public string VTx { get; set; }
        [JsonProperty("15")]
        public string ChasisSN { get; set; }
        [JsonProperty("16")]
        public string FamilyName { get; set; }
        [JsonProperty("17")]
        public string MEFWVer { get; set; }
        [JsonProperty("18")]
        public string MEMgmtMd { get; set; }
        [JsonProperty("19")]
        public string AstTrackNo { get; set; }
        /// <summary>
        /// Holds the "IsSet" value of the "Setup Password" entry converted to int; -1 when the
        /// entry or its value is missing or is not a valid integer, so null and "abc" both give -1.
        /// </summary>
        [JsonProperty("20")]
        public int BIOSAPS { get; set; }
        [JsonProperty("21")]
        public int POSTPS { get; set; }
        [JsonProperty("22")]
        public string RBIOSDGU { get; set; }
        [JsonProperty("23")]
        public string FASTBOOT { get; set; }
        [JsonProperty("24")]
        public string USBSBoot { get; set; }
        [JsonProperty("25")]
        public string NetPXEBoot { get; set; }
        /// <summary>
        /// Legacy boot order with commas replaced by '|', so "A,B" becomes "A|B"; null when the
        /// setting reads "&lt;no legacy boot options available&gt;".
        /// </summary>
        [JsonProperty("26")]
        public string LBO { get; set; }
        [JsonProperty("27")]
        public string UEFIBO { get; set; }
        [JsonProperty("28")]
        public string SSBIOSSP { get; set; }
        [JsonProperty("29")]
        public string EHPFIPD { get; set; }
        [JsonProperty("30")]
        public string SSSEP { get; set; }
        [JsonProperty("31")]
        public string VTD { get; set; }
        [JsonProperty("32")]
        public string FASTCHARGE { get; set; }
        [JsonProperty("33")]
        public string DPTF { get; set; }
        /// <summary>
        /// Video memory size as an int after the provider strips " MB", so "512 MB" becomes 512; -1
        /// when neither size setting yields a number.
        /// </summary>
        [JsonProperty("34")]
        public int VMS { get; set; }
        [JsonProperty("35")]
        public string BHM { get; set; }
        [JsonProperty("36")]
        public string LANWLANswitching { get; set; }
        [JsonProperty("37")]
        public string LANWWANswitching { get; set; }
        /// <summary>
        /// Firmware version from Win32_BIOS SMBIOSBIOSVersion; null when that query fails or
        /// returns no rows.
        /// </summary>
        [JsonProperty("38")]
        public string Version { get; set; }

        /// <summary>
        /// Compares every setting and Version field by field: strings with ordinal String.Equals,
        /// where null equals only null, and the three ints by value. DateTime is not compared.
        /// other must not be null; the public overload checks that first.
        /// </summary>
        protected bool Equals(HPBiosDataClass other)
        {
            return String.Equals(SecUUID, other.SecUUID) && String.Equals(SecFB, other.SecFB) && String.Equals(SecBuildID, other.SecBuildID) && String.Equals(RunPowMgmt, other.RunPowMgmt) && String.Equals(IdlPowSvngs, other.IdlPowSvngs) && String.Equals(PS2MsWakeup, other.PS2MsWakeup) && String.Equals(SlpStBlnkRts, other.SlpStBlnkRts) && String.Equals(S5MaxPowSav, other.S5MaxPowSav) && String.Equals(SATAPowMgmt, other.SATAPowMgmt) && String.Equals(Multiprocessor, other.Multiprocessor) && String.Equals(Hyperthreading, other.Hyperthreading) && String.Equals(IntgVideo, other.IntgVideo) && String.Equals(TurboMode, other.TurboMode) && String.Equals(VTx, other.VTx) && String.Equals(ChasisSN, other.ChasisSN) && String.Equals(FamilyName, other.FamilyName) && String.Equals(MEFWVer, other.MEFWVer) && String.Equals(MEMgmtMd, other.MEMgmtMd) && String.Equals(AstTrackNo, other.AstTrackNo) && BIOSAPS == other.BIOSAPS && POSTPS == other.POSTPS && String.Equals(RBIOSDGU, other.RBIOSDGU) && String.Equals(FASTBOOT, other.FASTBOOT) && String.Equals(USBSBoot, other.USBSBoot) && String.Equals(NetPXEBoot, other.NetPXEBoot) && String.Equals(LBO, other.LBO) && String.Equals(UEFIBO, other.UEFIBO) && String.Equals(SSBIOSSP, other.SSBIOSSP) && String.Equals(EHPFIPD, other.EHPFIPD) && String.Equals(SSSEP, other.SSSEP) && String.Equals(VTD, other.VTD) && String.Equals(FASTCHARGE, other.FASTCHARGE) && String.Equals(DPTF, other.DPTF) && VMS == other.VMS && String.Equals(BHM, other.BHM) && String.Equals(LANWLANswitching, other.LANWLANswitching) && String.Equals(LANWWANswitching, other.LANWWANswitching) && String.Equals(Version, other.Version);
        }

        /// <summary>
        /// Rejects null, accepts the same reference, and requires the exact same runtime type, so
        /// an instance of a derived class never equals a base instance even with identical fields.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((HPBiosDataClass)obj);
        }

        /// <summary>
        /// Folds the same fields Equals compares, in declaration order, as hash = hash * 397 XOR
        /// field; unchecked lets the multiplication wrap instead of throwing. A null SecUUID gives
        /// 0, and a SecFB with hash h then gives 0*397 ^ h = h. Any change to the field list must
        /// be made here and in Equals together.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = GetStringHash(SecUUID);
                hashCode = (hashCode * 397) ^ GetStringHash(SecFB);
                hashCode = (hashCode * 397) ^ GetStringHash(SecBuildID);
                hashCode = (hashCode * 397) ^ GetStringHash(RunPowMgmt);
                hashCode = (hashCode * 397) ^ GetStringHash(IdlPowSvngs);
                hashCode = (hashCode * 397) ^ GetStringHash(PS2MsWakeup);
                hashCode = (hashCode * 397) ^ GetStringHash(SlpStBlnkRts);
                hashCode = (hashCode * 397) ^ GetStringHash(S5MaxPowSav);
                hashCode = (hashCode * 397) ^ GetStringHash(SATAPowMgmt);
                hashCode = (hashCode * 397) ^ GetStringHash(Multiprocessor);
                hashCode = (hashCode * 397) ^ GetStringHash(Hyperthreading);
                hashCode = (hashCode * 397) ^ GetStringHash(IntgVideo);
                hashCode = (hashCode * 397) ^ GetStringHash(TurboMode);
                hashCode = (hashCode * 397) ^ GetStringHash(VTx);
                hashCode = (hashCode * 397) ^ GetStringHash(ChasisSN);
                hashCode = (hashCode * 397) ^ GetStringHash(FamilyName);
                hashCode = (hashCode * 397) ^ GetStringHash(MEFWVer);
                hashCode = (hashCode * 397) ^ GetStringHash(MEMgmtMd);
                hashCode = (hashCode * 397) ^ GetStringHash(AstTrackNo);
                hashCode = (hashCode * 397) ^ BIOSAPS;
                hashCode = (hashCode * 397) ^ POSTPS;
                hashCode = (hashCode * 397) ^ GetStringHash(RBIOSDGU);
                hashCode = (hashCode * 397) ^ GetStringHash(FASTBOOT);
                hashCode = (hashCode * 397) ^ GetStringHash(USBSBoot);
                hashCode = (hashCode * 397) ^ GetStringHash(NetPXEBoot);
                hashCode = (hashCode * 397) ^ GetStringHash(LBO);
                hashCode = (hashCode * 397) ^ GetStringHash(UEFIBO);
                hashCode = (hashCode * 397) ^ GetStringHash(SSBIOSSP);
                hashCode = (hashCode * 397) ^ GetStringHash(EHPFIPD);
                hashCode = (hashCode * 397) ^ GetStringHash(SSSEP);
                hashCode = (hashCode * 397) ^ GetStringHash(VTD);
                hashCode = (hashCode * 397) ^ GetStringHash(FASTCHARGE);
                hashCode = (hashCode * 397) ^ GetStringHash(DPTF);
                hashCode = (hashCode * 397) ^ VMS;
                hashCode = (hashCode * 397) ^ GetStringHash(BHM);
                hashCode = (hashCode * 397) ^ GetStringHash(LANWLANswitching);
                hashCode = (hashCode * 397) ^ GetStringHash(LANWWANswitching);
                hashCode = (hashCode * 397) ^ GetStringHash(Version);
                return hashCode;
            }
        }

        /// <summary>
        /// Maps both null and empty to 0, so neither adds anything distinct to the hash; other
        /// strings use their own hash code. Because "" and null already differ in Equals, sharing a
        /// hash is allowed.
        /// </summary>
        private int GetStringHash(string input)
        {
            if (string.IsNullOrEmpty(input))
                return 0;

            return input.GetHashCode();
        }
    }
}
