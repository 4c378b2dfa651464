/*
 * A class's channel to the client's Windows event log entries.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper
{
    public interface IEventLog
    {
        void LogWindowsEventError(string message, WindowsEventCodes code);
        void LogWindowsEventWarning(string message, WindowsEventCodes code);
    }
}
