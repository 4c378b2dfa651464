/*
 * Decides which caller of the GPU helper program handles which graphics manufacturer.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    public interface IGraphicsManufacturerHelper
    {
        /// <summary>
        /// True when the caller is to collect the manufacturer's readings.
        /// </summary>
        bool CheckWorkingStatusResponsibility(string callerName, string manufacturerId);
    }
}
