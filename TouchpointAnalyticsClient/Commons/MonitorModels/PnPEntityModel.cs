/*
 * A PnP entity event: the Win32_PnPEntity instance that arrived or went away, null on a timed event.
 */
using System.Management;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.MonitorModels
{
    public class PnPEntityModel : MonitorModel
    {
        public ManagementBaseObject Message { get; set; }
    }
}
