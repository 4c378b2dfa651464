/*
 * Holds one monitor's upper-cased instance name and numeric connector code as text.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Providers.Display
{
    class MonitorConnectionParamData
    {
        public string VideoOutputTechnology { set; get; }
        public string InstanceName { set; get; }
    }
}
