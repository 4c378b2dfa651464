/*
 * An event a monitor module receives: its type ("detected", "missing", "timetriggered") and time.
 */
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.MonitorModels
{
    public class MonitorModel
    {
        public string EventType { get; set; }

        public DateTime EventTime { get; set; }
    }
}
