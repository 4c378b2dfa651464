/*
 * The event log part of ProviderDataQuery: the rows of one channel that match an event filter,
 * read through System.Diagnostics.Eventing.Reader as on Windows. Each row gives the record's
 * fields under the names the event code reads (DateTime, Channel, ProviderName, Message,
 * EventDataAtIndex0, ...).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Model;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public partial class ProviderDataQuery
    {
        /// <summary>
        /// The channel is opened on the first MoveNext, so a channel that is missing or may not be
        /// read throws there (EventLogNotFoundException, UnauthorizedAccessException).
        /// </summary>
        public ProviderDataQuery(EventFilterOption option)
        {
            _rows = ReadEvents(option).GetEnumerator();
        }

        private static IEnumerable<Func<string, object>> ReadEvents(EventFilterOption option)
        {
            using (var reader = new EventLogReader(new EventLogQuery(option.ChannelName, PathType.LogName, option.Filter)))
            {
                for (var record = reader.ReadEvent(); record != null; record = reader.ReadEvent())
                {
                    yield return EventRow(record);
                }
            }
        }

        private static Func<string, object> EventRow(EventRecord record)
        {
            return name =>
            {
                switch (name)
                {
                    case "DateTime": return record.TimeCreated;
                    case "Channel": return record.LogName;
                    case "ProviderName": return record.ProviderName;
                    case "ProviderEventGuid": return record.ProviderId;
                    case "Version": return record.Version;
                    case "Level": return record.Level;
                    case "Task": return record.Task;
                    case "Opcode": return record.Opcode;
                    case "Keywords": return record.Keywords;
                    case "EventRecordId": return record.RecordId;
                    case "CorrelationActivityId": return record.ActivityId;
                    case "ExecutionProcessId": return record.ProcessId;
                    case "WinEventID": return record.Id;
                    case "Message": return record.FormatDescription();
                    case "OpcodeDisplayName": return record.OpcodeDisplayName;
                    case "KeywordsDisplayNames": return record.KeywordsDisplayNames == null ? null : string.Join(", ", record.KeywordsDisplayNames);
                    case "EventDataAtIndex0": return record.Properties.FirstOrDefault()?.Value;
                    default: throw new ArgumentException($"An event row has no field '{name}'.", nameof(name));
                }
            };
        }
    }
}
