/*
 * The collection rules of the Provider base that every provider rests on, the state file and the
 * configuration reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using Newtonsoft.Json;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    /// <summary>
    /// Keeps every data class in the order it was handed over, ignoring the provider and the isNew
    /// flag, so tests can count and inspect a pass.
    /// </summary>
    public class RecordingCollector : IDataClassCollector
    {
        public List<DataClass> Records { get; } = new List<DataClass>();

        public void Collect(Provider provider, DataClass dataClass, bool isNew) => Records.Add(dataClass);
    }

    public class FrameworkTests
    {
        [DataClassKey("9.99")]
        public class Item : DataClass, IDetectable
        {
            public override string ClassVersion => "1";
            public override DateTime DateTime { get; set; }
            [JsonProperty("id")] public string ID { get; set; }
            [JsonProperty("value")] public int Value { get; set; }
            [JsonProperty("detected")] public string Detected { get; set; }

            /// <summary>
            /// Equality ignores Detected, so an item marked missing still matches its saved copy;
            /// GetHashCode uses only ID, which stays consistent because equal items share an ID.
            /// </summary>
            public override bool Equals(object obj) => obj is Item other && other.ID == ID && other.Value == Value;
            public override int GetHashCode() => ID.GetHashCode();
        }

        private class ItemProvider : Provider
        {
            /// <summary>
            /// Chooses which base collection method runs; any value other than "new" or "missing",
            /// such as "state", falls to the save-in-state path.
            /// </summary>
            public string Mode;
            public List<Item> Current = new List<Item>();
            public override string Name => "Items";
            public override Type DataClassType => typeof(Item);
            public override WindowsEventCodes DefaultErrorCode => default(WindowsEventCodes);

            public override void CollectNewDataClasses(ProviderStateFile stateFile, IDataClassCollector collector)
            {
                switch (Mode)
                {
                    case "new": CollectOnlyNewDataclasses(Current, stateFile, collector); break;
                    case "missing": CollectCurrentAndMissingDataClasses(Current, stateFile, collector); break;
                    default: CollectAndSaveInProviderState(Current, stateFile, collector, "saved"); break;
                }
            }
        }

        /// <summary>
        /// A new GUID folder for every state file keeps tests apart; the file does not exist until
        /// a pass writes it.
        /// </summary>
        private static ProviderStateFile NewStateFile() => new ProviderStateFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "/items.state"));

        private static List<DataClass> Pass(ItemProvider provider, ProviderStateFile stateFile, params Item[] current)
        {
            var collector = new RecordingCollector();
            // Replaces the current items for this pass; the state file is what carries the earlier
            // pass over.
            provider.Current = current.ToList();
            provider.CollectNewDataClasses(stateFile, collector);
            return collector.Records;
        }

        [Fact]
        public void NewOnlyHandsOnWhatTheStateLacks()
        {
            var provider = new ItemProvider { Mode = "new" };
            var state = NewStateFile();
            // With an empty state, both items count as new.
            Assert.Equal(2, Pass(provider, state, new Item { ID = "a", Value = 1 }, new Item { ID = "b", Value = 1 }).Count);
            var second = Pass(provider, state, new Item { ID = "a", Value = 1 }, new Item { ID = "b", Value = 2 });
            // Only b changed (Value 1 to 2), so it no longer equals its saved copy and is the only
            // item handed on.
            Assert.Equal("b", ((Item)Assert.Single(second)).ID);
            // The counter keeps growing across passes on the same provider: 2 on the first pass
            // plus 1 on the second.
            Assert.Equal(3, provider.DataClassCollected);
        }

        [Fact]
        public void CurrentAndMissingMarksTheGoneOnes()
        {
            var provider = new ItemProvider { Mode = "missing" };
            var state = NewStateFile();
            Pass(provider, state, new Item { ID = "a" }, new Item { ID = "b" });
            var second = Pass(provider, state, new Item { ID = "a" }).Cast<Item>().ToList();
            Assert.Equal(new[] { "a", "b" }, second.Select(item => item.ID));
            // The gone item b follows the current item a and is marked "missing".
            Assert.Equal("missing", second[1].Detected);
            // After being reported missing once, b is no longer in the state, and the third pass
            // hands on only a.
            Assert.Single(Pass(provider, state, new Item { ID = "a" }));
        }

        [Fact]
        public void SaveInStateHandsOnAllAndKeepsTheGivenText()
        {
            var provider = new ItemProvider { Mode = "state" };
            var state = NewStateFile();
            // Before any pass, reading a state file that does not exist gives null.
            Assert.Null(state.ReadFile());
            Assert.Single(Pass(provider, state, new Item { ID = "a" }));
            // The second pass hands the same item on again, so this mode does not filter against
            // the state.
            Assert.Single(Pass(provider, state, new Item { ID = "a" }));
            // The state holds the text passed in by the provider, not the items themselves.
            Assert.Equal("saved", state.ReadFile());
        }

        [Fact]
        public void ConfigurationReadsDottedKeysAndGivesNullForAbsentOnes()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "{\"providers\":{\"NVME\":{\"loopRetryCount\":3,\"on\":true,\"names\":[\"x\",\"y\"]}}}");
            var configuration = new TaConfigurationFile(path);
            // Each dot in the key steps one level down into the JSON objects.
            Assert.Equal(3, configuration.ReadInt("providers.NVME.loopRetryCount"));
            Assert.True(configuration.ReadBool("providers.NVME.on"));
            Assert.Equal(new[] { "x", "y" }, configuration.ReadList<string>("providers.NVME.names"));
            // A missing key gives null rather than an exception or zero.
            Assert.Null(configuration.ReadInt("providers.NVME.absent"));
        }
    }
}
