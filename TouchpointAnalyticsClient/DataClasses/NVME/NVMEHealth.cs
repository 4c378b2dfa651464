/*
 * The health record the vendor's native NVMe library fills in place for one drive: whether the
 * drive was found, its identity and the SMART / health log values. Laid out sequentially for the
 * native call; strings are fixed-size character arrays.
 */
using System.Runtime.InteropServices;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.NVME
{
    /// <summary>
    /// Sequential layout means the field order and sizes must match the native structure exactly.
    /// Inserting, removing or reordering a field shifts every field after it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NVMEHealth
    {
        public int DRIVEFOUND;
        /// <summary>
        /// ByValTStr with Ansi is an inline array of 21 one-byte characters, not a pointer. The
        /// text is read up to its first zero byte.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)]
        public string SN;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 41)]
        public string MN;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
        public string FWRev;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
        public string NVMESpecVersion;
        /// <summary>
        /// VID and SSVID are ints here, while the data class stores VID and SSVID as strings.
        /// </summary>
        public int VID;
        public int SSVID;
        public int SpareSpace;
        public int TEMPERATURETHRESHOLD;
        public int RELIABILITY;
        public int READONLY;
        public int VOLATILEMEMORYBACKUPDEVICEFAILED;
        public int TEMPISSUE;
        public int CAPACITYREMAINING;
        public int CAPACITYTHRESHOLD;
        public int PERCENTAGEUSED;
        /// <summary>
        /// These four are unsigned 4-byte fields, matching the data class's uint properties.
        /// </summary>
        public uint DATAUNITREAD;
        public uint DATAUNITWRITTEN;
        public uint HOSTREAD;
        public uint HOSTWRITE;
        public int CONTROLLERBUSYTIME;
        public int POWERCYCLE;
        public int POWERONHOURS;
        public int UNSAFESHUTDOWNS;
        public int MEDIAERRORS;
        public int ERRORINFOLOGENTRYCOUNT;
        public int WCTEMP;
        public int WARNINGCOMPOSITETEMPERATURETIME;
        public int CCTEMP;
        public int CRITICALCOMPOSITETEMPERATURETIME;
        /// <summary>
        /// The native structure has plain ints for the eight sensors, so it cannot mark one as
        /// absent the way the data class's nullable sensors can.
        /// </summary>
        public int TempSens1;
        public int TempSens2;
        public int TempSens3;
        public int TempSens4;
        public int TempSens5;
        public int TempSens6;
        public int TempSens7;
        public int TempSens8;
        public int TMT1TransCount;
        public int TMT2TransCount;
        public int TotTimeTMT1;
        public int TotTimeTMT2;
        public int HCTMSupported;
        public int MinTMT;
        public int MaxTMT;
    }
}
