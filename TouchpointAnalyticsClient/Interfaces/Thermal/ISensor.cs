/*
 * Describes a graphics temperature sensor with a name, a reading, a card and a source, opened and
 * closed around fetching per-GPU readings.
 */
using System.Collections.Generic;

namespace IXVEVO.TouchpointAnalyticsClient.Interfaces.Thermal
{
    internal interface ISensor
    {
        string Name { get; set; }
        double TempValue { get; set; }
        string GraphicsCardSN { get; set; }
        string Source { get; set; }
        void Open();
        void Close();
        List<ISensor> FetchGPUThermalTempData();
    }
}
