/*
 * Receives each record a provider collects.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces
{
    public interface IDataClassCollector
    {
        void Collect(Provider provider, DataClass dataClass, bool isNew);
    }
}
