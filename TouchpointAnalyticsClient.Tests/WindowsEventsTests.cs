/*
 * The WindowsEvents job: events of the configured channels in Mono's local event store to 7.14
 * records, one pass after another, and diagnostic log files named by events to records.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.WindowsEvents;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    /// <summary>
    /// In the WMI_REPOSITORY collection: it sets TOUCHPOINT_DATA, MONO_EVENTLOG_TYPE and the
    /// configuration file.
    /// </summary>
    [Collection("WMI_REPOSITORY")]
    public class WindowsEventsTests
    {
        /// <summary>
        /// Each instance gets its own directory, so event sources and logs created by one test are
        /// not seen by another.
        /// </summary>
        private readonly string _data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly ProviderStateFile _state;

        public WindowsEventsTests()
        {
            Environment.SetEnvironmentVariable("TOUCHPOINT_DATA", _data);
            // With the "local:" form, Mono's EventLog keeps its logs as files under the given
            // directory.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(_data, "EventLog"));
            // Both passes of a test share this state file, so the second pass continues from what
            // the first one stored.
            _state = new ProviderStateFile(Path.Combine(_data, "State", "WindowsEvents.state"));
        }

        private void Configure(JObject windowsEvents)
        {
            var path = Path.Combine(_data, "config.json");
            // The constructor does not create the data directory, so it is created here before the
            // config is written.
            Directory.CreateDirectory(_data);
            File.WriteAllText(path, new JObject { ["providers"] = new JObject { ["WindowsEvents"] = windowsEvents } }.ToString());
            // The provider reads its filters from this loaded configuration, so Configure must run
            // before Pass.
            TaConfigurationFile.Load(path);
        }

        private static JObject Channel(string name, string filter) =>
            new JObject { ["ChannelName"] = name, ["Filter"] = filter, ["LookbackDays"] = 1 };

        private WindowsEventsDataClass[] Pass()
        {
            var collector = new RecordingCollector();
            new Providers.WindowsEvents.WindowsEventsProvider().CollectNewDataClasses(_state, collector);
            return collector.Records.Cast<WindowsEventsDataClass>().ToArray();
        }

        [Fact]
        public void ChannelEventsAreCollectedOnceAndMissingChannelIsReported()
        {
            Configure(new JObject
            {
                ["filters"] = new JArray(Channel("Hardware", "*[System[(Level=2 or Level=3) and replaceme-datetime-filter]]"),
                    Channel("Absent", "*[System[replaceme-datetime-filter]]"))
            });
            // The Level filter keeps Error and Warning entries and drops the Information one.
            EventLog.CreateEventSource("Disk", "Hardware");
            EventLog.WriteEntry("Disk", "disk failed", EventLogEntryType.Error, 7, 3);
            EventLog.WriteEntry("Disk", "disk slow", EventLogEntryType.Warning, 8);
            EventLog.WriteEntry("Disk", "disk fine", EventLogEntryType.Information, 9);

            var first = Pass();

            Assert.Equal(new[] { "disk failed", "disk slow" }, first.Select(r => r.Message));
            var failed = first[0];
            // The Error entry maps to level 2, its event id 7 and category 3 come back as
            // WinEventID and Task, and it is the first record of the new log.
            Assert.Equal(("Disk", "Hardware", 2, 7, 3, 1L), (failed.ProviderName, failed.Channel, failed.Level, failed.WinEventID, failed.Task, failed.EventRecordId));
            var state = _state.ReadFile();
            // The state is expected to hold an entry only for the channel that exists.
            Assert.StartsWith("Hardware#", state);
            Assert.DoesNotContain("Absent", state);
            // The missing channel is reported as an entry in the Application log, not as an
            // exception.
            Assert.Contains(new EventLog("Application").Entries.Cast<EventLogEntry>(), e => e.Message.Contains("Channel 'Absent' does not exist"));

            // The short pause makes the next entry later than anything the first pass saw.
            System.Threading.Thread.Sleep(20);
            EventLog.WriteEntry("Disk", "disk gone", EventLogEntryType.Error, 10);
            // Only the new entry is expected, so the first pass's events are not collected again.
            Assert.Equal(new[] { "disk gone" }, Pass().Select(r => r.Message));
        }

        [Fact]
        public void DiagnosticLogFilesNamedByEventsBecomeRecords()
        {
            // sourceName matches the source of the crash event, and tmProviders matches the first
            // string of the Application Error event. maxThreshhold 2 limits each file to two
            // lines, as the assertion shows.
            Configure(new JObject
            {
                ["filters"] = new JArray(Channel("Diag", "*[System[replaceme-datetime-filter]]")),
                ["diag"] = new JObject
                {
                    ["tmDiag"] = new JObject
                    {
                        ["enable"] = true, ["sourceName"] = "Monitor", ["tmProviders"] = new JArray("AppX"),
                        ["maxThreshhold"] = 2, ["sleepInMillisec"] = 0, ["maxLogFileSizeInMB"] = 0
                    }
                }
            });
            var now = DateTime.Now;
            // This is the same layout as the first field of each log line below.
            var stamp = now.ToString("yyyy/MM/dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture);
            var serviceLog = Path.Combine(_data, "service", "service.log");
            Directory.CreateDirectory(Path.GetDirectoryName(serviceLog));
            // Only the last two lines are expected. The "bad time" line is kept even though its
            // time does not parse.
            File.WriteAllLines(serviceLog, new[] { $"{stamp}|1|INFO|started", $"{stamp}|1|WARNING|slow", "bad time|1|CRITICAL|crashed" });
            EventLog.CreateEventSource("Monitor", "Diag");
            EventLog.CreateEventSource("Application Error", "Diag");
            // The message names the provider, the crash time and the log path that the diag step
            // is expected to read.
            EventLog.WriteEntry("Monitor", $"Service crashed\r\nProvider: SvcY\r\nTime: {now.ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture)}\r\nPath: {serviceLog}\r\nException: boom",
                EventLogEntryType.Error, 1);
            // The first replacement string, AppX, matches tmProviders, and its log file sits under
            // StreamLogs\AppX.
            EventLog.WriteEvent("Application Error", new EventInstance(1000, 0, EventLogEntryType.Error), "AppX", "1.0");
            var appLog = Path.Combine(_data, "StreamLogs", "AppX", "appx.log");
            Directory.CreateDirectory(Path.GetDirectoryName(appLog));
            File.WriteAllText(appLog, $"{stamp}|2|ERROR|access violation\r\n");

            // Diagnostic records carry the Monitor source and a message starting with the
            // bracketed provider name.
            var records = Pass().Where(r => r.ProviderName == "Monitor" && r.Message.StartsWith("[")).ToList();

            // From the end of each file, at most two lines each; levels as event levels.
            records = records.OrderBy(r => r.Message, StringComparer.Ordinal).ToList();
            Assert.Equal(new[] { $"[AppX]\n{stamp}|2|ERROR|access violation", $"[SvcY]\n{stamp}|1|WARNING|slow", "[SvcY]\nbad time|1|CRITICAL|crashed" },
                records.Select(r => r.Message));
            // ERROR, WARNING and CRITICAL become levels 2, 3 and 1, matching the event levels used
            // above.
            Assert.Equal(new int?[] { 2, 3, 1 }, records.Select(r => r.Level));
            Assert.All(records, r => Assert.Equal("Diag", r.Channel));
            // The time of the "slow" record comes from its log line's stamp and is compared to the
            // second.
            Assert.Equal(now.ToString("s"), records.Single(r => r.Message.EndsWith("slow")).DateTime.ToString("s"));
        }
    }
}
