/*
 * Provider contract: Run takes settings and returns an int, AddAttribute takes key-value pairs,
 * and Save takes a file path.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;

namespace TouchpointProcessInfo.Interfaces
{
    interface IProcessInfoProvider
    {
        int Run(ISettings settings);
        void Save(string filePath);
        void AddAttribute(string key, object value);
    }
}
