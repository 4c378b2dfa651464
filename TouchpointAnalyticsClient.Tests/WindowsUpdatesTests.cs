/*
 * WindowsUpdates: the provider asks the update agent (stand-in over WUA_UPDATES_FILE)
 * with its own criteria and hands on only records not already in its state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.WindowsUpdates;
using IXVEVO.TouchpointAnalyticsClient.Providers.WindowsUpdates;
using Newtonsoft.Json;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    public class WindowsUpdatesTests
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        private static object Update(string id, string title, bool hidden = false, bool installed = true, bool downloaded = true,
            object priority = null, string deployment = "Installation")
        {
            return new
            {
                UpdateID = id, Title = title, Description = "d", Type = "utSoftware", IsHidden = hidden, IsInstalled = installed,
                IsDownloaded = downloaded, MinDownloadSize = 0, MaxDownloadSize = 2048, MsrcSeverity = "Important",
                DownloadPriority = priority ?? "dpNormal", DeploymentAction = deployment
            };
        }

        private List<WindowsUpdatesDataClass> Collect(ProviderStateFile state, params object[] updates)
        {
            Directory.CreateDirectory(_folder);
            var file = Path.Combine(_folder, "updates.json");
            File.WriteAllText(file, JsonConvert.SerializeObject(updates));
            Environment.SetEnvironmentVariable("WUA_UPDATES_FILE", file);
            var collector = new RecordingCollector();
            new WindowsUpdatesProvider().CollectNewDataClasses(state, collector);
            return collector.Records.Cast<WindowsUpdatesDataClass>().ToList();
        }

        [Fact]
        public void UpdatesMatchingTheCriteriaBecomeRecords_SecondPassOnlyNewOrChanged()
        {
            var state = new ProviderStateFile(Path.Combine(_folder, "WindowsUpdates.state"));
            var first = Collect(state,
                Update("a", "Cumulative Update (KB5034122)"),
                Update("b", "Defender update", hidden: true, installed: false),
                Update("c", "Removed update (KB5032339)", deployment: "Uninstallation"));

            Assert.Equal(new[] { "a", "b" }, first.Select(record => record.Id));
            Assert.Equal("7.29", first[0].DataClassKey);
            Assert.Equal("Installed", first[0].Status);

            var second = Collect(state,
                Update("a", "Cumulative Update (KB5034122)"),
                Update("b", "Defender update", hidden: true, installed: true),
                Update("d", "New update (KB5035845)"));

            Assert.Equal(new[] { "b", "d" }, second.Select(record => record.Id));
        }

        [Fact]
        public void RowConversion_KbFromTitle_InstalledBeforeDownloaded_UnnamedPrioritySkipsOnlyThatUpdate()
        {
            var records = Collect(new ProviderStateFile(Path.Combine(_folder, "WindowsUpdates.state")),
                Update("kb", "Update for KB4023057 and KB5001716", installed: true, downloaded: false, priority: "dpExtraHigh"),
                Update("none", "Driver update 11.0.6000", installed: false, downloaded: false),
                Update("odd", "Odd priority (KB1)", priority: 5));

            Assert.Equal(new[] { "kb", "none" }, records.Select(record => record.Id));
            Assert.Equal(new[] { "KB4023057", null }, records.Select(record => record.KBCode));
            Assert.Equal(new[] { "Installed", "Not Downloaded" }, records.Select(record => record.Status));
            Assert.Equal("ExtraHigh", records[0].DownloadPriority);
        }
    }
}
