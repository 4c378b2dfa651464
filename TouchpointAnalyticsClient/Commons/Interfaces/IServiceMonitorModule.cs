/*
 * A monitor module the client runs as a sampler: Setup once, Run for each sample, Close at the end.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces
{
    public interface IServiceMonitorModule<T>
    {
        void Setup();

        /// <summary>
        /// Takes one sample.
        /// </summary>
        T Run();

        void Close();
    }
}
