/*
 * Answers the thermal monitor's GPU temperature requests on its pipe
 * (ThermalProviderCommunicationServer in the client).
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Handler;

namespace TouchpointGpuInfo.System.IO.Pipe
{
    public class ThermalMonitorNamePipeClient : NamePipeClient
    {
        protected override string PipeName => ThermalProviderCommunicationServer.PipeName;
    }
}
