/*
 * One GPU temperature as the GPU helper program answers it, in JSON arrays of this model:
 * the manufacturer id (PCI vendor id, e.g. 10DE), the temperature and the graphics card's name.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel
{
    public class GraphicsTemperaturesModel
    {
        public string ManufacturerId { get; set; }

        public long GPUTemperatures { get; set; }

        public string GraphicsName { get; set; }
    }
}
