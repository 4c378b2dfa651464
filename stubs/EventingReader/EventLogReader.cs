/*
 * Stand-in for System.Diagnostics.Eventing.Reader (the Windows event log query API), which Mono
 * lacks; compiled into the library. It reads the event store of Mono's own EventLog, the one that
 * MONO_EVENTLOG_TYPE names (local:<folder> keeps each log as a folder of entry files), through
 * System.Diagnostics.EventLog. A query's XPath filter is run over each entry laid out as the event
 * XML of Windows (System/Provider/@Name, EventID, Level, Task, TimeCreated/@SystemTime,
 * EventRecordID, Channel, EventData/Data). Only the members the client calls are here.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1
    }

    public class EventLogNotFoundException : Exception
    {
        public EventLogNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The local event store: its channels are the logs of Mono's store.
    /// </summary>
    public class EventLogSession
    {
        public static EventLogSession GlobalSession { get; } = new EventLogSession();

        public IEnumerable<string> GetLogNames() => EventLog.GetEventLogs().Select(log => log.Log);
    }

    public class EventLogQuery
    {
        internal string Path { get; }
        internal string Query { get; }

        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            Query = query;
        }
    }

    public class EventProperty
    {
        public object Value { get; internal set; }
    }

    /// <summary>
    /// One classic entry of the store. Mono's store keeps no provider id, version, opcode,
    /// keywords, activity id or process id, so those read as null.
    /// </summary>
    public class EventRecord
    {
        private readonly EventLogEntry _entry;

        internal EventRecord(EventLogEntry entry, string logName)
        {
            _entry = entry;
            LogName = logName;
        }

        public string LogName { get; }
        public string ProviderName => _entry.Source;
        public int Id => (int)(_entry.InstanceId & 0xFFFF);
        public long? RecordId => _entry.Index;
        public DateTime? TimeCreated => _entry.TimeGenerated;
        public int? Task => _entry.CategoryNumber;
        public IList<EventProperty> Properties => _entry.ReplacementStrings.Select(text => new EventProperty { Value = text }).ToList();

        /// <summary>
        /// The level Windows gives classic entries: error 2, warning 3, information 4, audits 0.
        /// </summary>
        public byte? Level
        {
            get
            {
                switch (_entry.EntryType)
                {
                    case EventLogEntryType.Error: return 2;
                    case EventLogEntryType.Warning: return 3;
                    case EventLogEntryType.Information: return 4;
                    default: return 0;
                }
            }
        }

        public Guid? ProviderId => null;
        public byte? Version => null;
        public short? Opcode => null;
        public long? Keywords => null;
        public Guid? ActivityId => null;
        public int? ProcessId => null;
        public string OpcodeDisplayName => null;
        public IEnumerable<string> KeywordsDisplayNames => null;

        public string FormatDescription() => _entry.Message;

        internal XDocument ToXml(long systemTime)
        {
            return new XDocument(new XElement("Event",
                new XElement("System",
                    new XElement("Provider", new XAttribute("Name", ProviderName)),
                    new XElement("EventID", Id),
                    new XElement("Level", Level),
                    new XElement("Task", Task),
                    new XElement("TimeCreated", new XAttribute("SystemTime", systemTime)),
                    new XElement("EventRecordID", RecordId),
                    new XElement("Channel", LogName)),
                new XElement("EventData", _entry.ReplacementStrings.Select(text => new XElement("Data", text)))));
        }
    }

    /// <summary>
    /// Reads the entries of one log, oldest first, that match the query.
    /// </summary>
    public class EventLogReader : IDisposable
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly EventLog _log;
        private readonly IEnumerator _entries;
        private readonly string _filter;

        public EventLogReader(EventLogQuery eventQuery)
        {
            if (!EventLog.Exists(eventQuery.Path))
            {
                throw new EventLogNotFoundException($"The specified channel could not be found: {eventQuery.Path}");
            }
            _log = new EventLog(eventQuery.Path);
            _entries = _log.Entries.GetEnumerator();
            // XPath compares numbers, not dates, so each quoted @SystemTime bound becomes ticks
            // since 1970 (UTC), as the entry's own time is written in the event XML.
            _filter = Regex.Replace(eventQuery.Query ?? "*", @"(@SystemTime\s*[<>=!]+\s*)'([^']*)'",
                match => match.Groups[1].Value + SystemTime(DateTime.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)));
        }

        /// <summary>
        /// The next matching entry, or null after the last.
        /// </summary>
        public EventRecord ReadEvent()
        {
            while (_entries.MoveNext())
            {
                var record = new EventRecord((EventLogEntry)_entries.Current, _log.Log);
                if ((bool)record.ToXml(SystemTime(record.TimeCreated.Value)).XPathEvaluate($"boolean({_filter})"))
                {
                    return record;
                }
            }
            return null;
        }

        public void Dispose()
        {
            _log.Dispose();
        }

        private static long SystemTime(DateTime time) => (time.ToUniversalTime() - Epoch).Ticks;
    }
}
