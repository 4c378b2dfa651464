/*
 * Size unit conversions.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class FileSizeConvertor
    {
        /// <summary>
        /// Binary units, divided as doubles so fractions stay: 1572864 bytes give 1.5.
        /// </summary>
        public static double ConvertByteToMB(long bytes) => bytes / 1024d / 1024d;

        public static double ConvertKbToMb(int kilobytes) => kilobytes / 1024d;
    }
}
