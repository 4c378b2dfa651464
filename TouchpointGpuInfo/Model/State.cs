/*
 * Holds one field each for the Nvidia, AMD and Intel graphics analytics objects.
 */
namespace TouchpointGpuInfo.Model
{
    public class State
    {
        public HPGraphicsAnalytics.Nvidia.Nvidia nvidia;
        public HPGraphicsAnalytics.AMD.AMD amd;
        public HPGraphicsAnalytics.Intel.Intel intel;
    }
}
