/*
 * Enumerations shared by the client and the GPU helper program (TouchpointGpuInfo).
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons
{
    public static class TouchpointGraphicEnums
    {
        /// <summary>
        /// The method the GPU helper is started for (its -m argument). NOTSUPPORTED is the default
        /// an unknown name parses to.
        /// </summary>
        public enum MethodNameEnum
        {
            NOTSUPPORTED = 0,
            REGISTER_DEVICEIDS,
            GWMI,
            NO_ARG,
            GetGPUTemperature
        }
    }
}
