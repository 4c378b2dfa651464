/*
 * Hands out IEventLog wrappers that write through EventLogUtils, each entry marked with the name
 * of the class that asked for the wrapper.
 */
using System;
using System.Diagnostics;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper
{
    public static class EventLogManager
    {
        public static IEventLog GetEventLogWrapper(Type type) => new EventLog(type.Name);

        private class EventLog : IEventLog
        {
            private readonly string _name;

            public EventLog(string name)
            {
                _name = name;
            }

            public void LogWindowsEventError(string message, WindowsEventCodes code) => EventLogUtils.WriteEntryInEvents(message, EventLogEntryType.Error, code, _name);

            public void LogWindowsEventWarning(string message, WindowsEventCodes code) => EventLogUtils.WriteEntryInEvents(message, EventLogEntryType.Warning, code, _name);
        }
    }
}
