/*
 * A caller of the GPU helper program handles every manufacturer but those listed in its
 * configuration key "GraphicsInfoProcss.BlackListed<caller>Id" (e.g. BlackListedThermalMonitorId).
 */
using System;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    public class GraphicsManufacturerHelper : IGraphicsManufacturerHelper
    {
        public bool CheckWorkingStatusResponsibility(string callerName, string manufacturerId)
        {
            var blackListed = TaConfigurationFile.Instance.ReadList<string>($"GraphicsInfoProcss.BlackListed{callerName}Id");
            return blackListed == null || !blackListed.Contains(manufacturerId, StringComparer.OrdinalIgnoreCase);
        }
    }
}
