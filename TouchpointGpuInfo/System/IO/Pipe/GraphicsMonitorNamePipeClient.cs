/*
 * Answers the graphics monitor's GPU temperature requests on its pipe "TouchpointGraphicsMonitor".
 */
namespace TouchpointGpuInfo.System.IO.Pipe
{
    public class GraphicsMonitorNamePipeClient : NamePipeClient
    {
        protected override string PipeName => "TouchpointGraphicsMonitor";
    }
}
