/*
 * A record that is reported as current and, once gone, as missing; ID names it across passes.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces
{
    public interface IDetectable
    {
        string ID { get; }
        string Detected { get; set; }
    }
}
