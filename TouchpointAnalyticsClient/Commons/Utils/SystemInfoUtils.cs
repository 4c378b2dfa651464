/*
 * Identity facts of the device, read from WMI.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class SystemInfoUtils
    {
        /// <summary>
        /// The serial number the firmware reports (Win32_BIOS SerialNumber); null when there is
        /// no BIOS instance.
        /// </summary>
        public static string DeviceSerialNumber => WmiUtils.GetSingleWmiValue<string>("Win32_BIOS", "SerialNumber");
    }
}
