/*
 * Thermal (005): 7.17 records from the firmware interface stand-in (CASL_READINGS_FILE), the
 * stand-in SMART tool failing its signature check, a failing command giving no records, the GPU
 * helper (011) serving GPU temperatures (under Xvfb, for its message loop), and the ThermalMonitor
 * samples aggregated into 7.46 records by the statistic attributes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Handler;
using IXVEVO.TouchpointAnalyticsClient.Commons.Statistic;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal;
using IXVEVO.TouchpointAnalyticsClient.Providers.Thermal;
using log4net.Appender;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    /// <summary>
    /// In the WMI_REPOSITORY collection: it sets that variable, TOUCHPOINT_DATA and CASL_READINGS_FILE.
    /// </summary>
    [Collection("WMI_REPOSITORY")]
    public class ThermalTests
    {
        /// <summary>
        /// The appender is static, so every test logs into the same list and events from earlier
        /// tests remain in it. That is why the assertions check for a matching message rather than
        /// a count.
        /// </summary>
        private static readonly MemoryAppender Log = new MemoryAppender();
        private readonly string _data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        static ThermalTests()
        {
            // The static constructor runs once and routes the logging repository of the provider
            // assembly into Log.
            log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(ThermalProvider).Assembly), Log);
        }

        public ThermalTests()
        {
            // The directory has to exist before the files below are written into it. The first
            // test places the SMART tool under ProviderData\DiskCheck here, and the provider is
            // expected to find it through TOUCHPOINT_DATA.
            Directory.CreateDirectory(_data);
            Environment.SetEnvironmentVariable("TOUCHPOINT_DATA", _data);
            // No graphics card: the GPU helper is not asked.
            VideoControllers();
        }

        /// <summary>
        /// Writes the WMI repository with the given video controllers.
        /// </summary>
        private void VideoControllers(params object[] controllers)
        {
            // The file holds only the root\cimv2 namespace with a Win32_VideoController array;
            // with no arguments that array is empty.
            var wmi = Path.Combine(_data, "wmi.json");
            File.WriteAllText(wmi, JsonConvert.SerializeObject(new { namespaces = new Dictionary<string, object>
                { ["root\\cimv2"] = new { Win32_VideoController = controllers } } }));
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", wmi);
        }

        /// <summary>
        /// Writes the thermal command replies, keyed by command code, to the readings file.
        /// </summary>
        private void Readings(Dictionary<byte, byte[]> replies)
        {
            var file = Path.Combine(_data, "casl.json");
            // Each command key is its code as two lowercase hex digits followed by six zeros, so
            // code 6 gives "06000000", and each reply is stored as base64. Every call rewrites the
            // file, so a later call replaces all earlier replies.
            File.WriteAllText(file, JsonConvert.SerializeObject(new
            {
                version = "6.3.0.0",
                commands = new Dictionary<string, object> { ["Diags.ThermalDiagnostics"] = replies.ToDictionary(
                    reply => reply.Key.ToString("x2") + "000000", reply => Convert.ToBase64String(reply.Value)) }
            }));
            Environment.SetEnvironmentVariable("CASL_READINGS_FILE", file);
        }

        private static List<string> Collect()
        {
            var collector = new RecordingCollector();
            new ThermalProvider().CollectNewDataClasses(null, collector);
            // Each record is flattened into "type name state source", so one assertion checks both
            // the content and the order of the records.
            return collector.Records.Cast<ThermalDataClass>().Select(r => $"{r.ThermalType} {r.ThermalName} {r.ThermalState} {r.Source}").ToList();
        }

        [Fact]
        public void ThermalProvider_ReadingsGive717_StandInSmartToolFailsSignature()
        {
            // The expected list ties key 0 to the CPU sensors, 4 to the battery, 6 to the system
            // sensors and 3 to the fans. Each gets one record per byte after the first, so {2, 45,
            // 50} yields CPU-1 45 and CPU-2 50.
            Readings(new Dictionary<byte, byte[]>
            {
                [0] = new byte[] { 2, 45, 50 }, [4] = new byte[] { 1, 31 }, [6] = new byte[] { 2, 38, 41 }, [3] = new byte[] { 2, 32, 35 }
            });
            var tool = Path.Combine(_data, "ProviderData", "DiskCheck", "ETD_GetSMART.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(tool));
            // The script prints a one-attribute JSON array, but the expected records contain no
            // disk entry, so its output is not used.
            File.WriteAllText(tool, "#!/bin/sh\necho '[{\"AttributeID\":194,\"AttributeRawHi\":36}]'\n");

            Assert.Equal(new[]
            {
                "Sensor CPU-1 45 WMIThermalDiags", "Sensor CPU-2 50 WMIThermalDiags", "Sensor Battery-1 31 WMIBatteryInfo",
                "Sensor System-1 38 WMIThermalDiags", "Sensor System-2 41 WMIThermalDiags", "Fan Fan-1 32 WMIThermalDiags", "Fan Fan-2 35 WMIThermalDiags"
            }, Collect());
            Assert.Contains(Log.GetEvents(), e => e.RenderedMessage.StartsWith("SmartDrive executable didn't pass digital signature validation"));
        }

        [Fact]
        public void ThermalProvider_FailingCommandOrEmptyReplyGivesNoRecords_NoInterfaceNone()
        {
            // The stand-in fails the commands the file holds no reply to.
            Readings(new Dictionary<byte, byte[]> { [0] = new byte[] { 1, 47 } });
            // Only key 0 has a reply, and the other commands fail and are logged. The CPU record
            // still appears, so a failing command drops only its own group.
            Assert.Equal(new[] { "Sensor CPU-1 47 WMIThermalDiags" }, Collect());
            Assert.Contains(Log.GetEvents(), e => e.RenderedMessage.StartsWith("Error executing ThermalDiagnostics command"));

            // An empty processor reply gives no processor records; the other sources still count.
            Readings(new Dictionary<byte, byte[]> { [0] = new byte[0], [3] = new byte[] { 1, 30 } });
            // The empty reply for key 0 removes the CPU records while the fan reply still gives
            // Fan-1.
            Assert.Equal(new[] { "Fan Fan-1 30 WMIThermalDiags" }, Collect());

            // With the readings file missing and no video controllers, no record is expected at
            // all.
            Environment.SetEnvironmentVariable("CASL_READINGS_FILE", Path.Combine(_data, "absent.json"));
            Assert.Empty(Collect());
        }

        [Fact]
        public void GpuHelper_RefusesRegisterWithoutIds_ServesThermalTemperatures_RunsOnce()
        {
            var helper = new GPUProcessInfoHandler();
            helper.StartGpuProcess("-m REGISTER_DEVICEIDS");
            // SpinUntil returns false if the helper is still running after ten seconds, which
            // fails the assertion.
            Assert.True(SpinWait.SpinUntil(() => !helper.TouchpointGPUProcessisRunning(), 10000));

            // The VEN_ part of this PNP id matches the vendorId in the temperatures file, and the
            // resulting GPU record is expected after the CPU record.
            VideoControllers(new { PNPDeviceID = "PCI\\VEN_10DE&DEV_25B8" });
            var temperatures = Path.Combine(_data, "gpu.json");
            File.WriteAllText(temperatures, "[{ \"vendorId\": \"10DE\", \"name\": \"RTX\", \"temperature\": 57 }]");
            Environment.SetEnvironmentVariable("GPU_TEMPERATURES_FILE", temperatures);
            Readings(new Dictionary<byte, byte[]> { [0] = new byte[] { 1, 45 } });

            Assert.Equal(new[] { "Sensor CPU-1 45 WMIThermalDiags", "Sensor GPU-10DE 57 HPGraphicsLibrary" }, Collect());
            // The first helper keeps running, so another start ends at once.
            helper.StartGpuProcess("-m GetGPUTemperature -a \"10DE\" -c \"Thermal\"");
            Assert.True(SpinWait.SpinUntil(() => !helper.TouchpointGPUProcessisRunning(), 10000));
        }

        [Fact]
        public void ThermalMonitor_RunsAggregateTo746WithSampleStatistics()
        {
            var monitor = new ThermalMonitor();
            var samples = new List<ThermalMonitorDataClass>();
            monitor.Setup();
            foreach (byte cpu in new byte[] { 50, 40, 47 })
            {
                // The file is rewritten before each Run, so the three samples see CPU values 50,
                // 40 and 47 and a constant fan value of 30.
                Readings(new Dictionary<byte, byte[]> { [0] = new byte[] { 1, cpu }, [3] = new byte[] { 1, 30 } });
                samples.AddRange(monitor.Run());
            }
            // Close comes after all Run calls and before aggregation. Setup must precede the first
            // Run.
            monitor.Close();

            // Each record serializes to numbered properties. For the CPU: "9" is the count 3 and
            // "5" is (50+40+47)/3 = 45.666…. "6" is the median 47, and "7" and "8" are 40 and 50,
            // the middles of the lower and upper halves {40} and {50}.
            var records = StatisticUtils.Aggregate(samples).Select(record => JObject.FromObject(record).ToString(Formatting.None));
            Assert.Equal(new[]
            {
                "{\"1\":null,\"2\":\"Sensor\",\"3\":\"CPU-1\",\"4\":\"WMIThermalDiags\",\"9\":3,\"5\":45.666666666666664,\"6\":47.0,\"7\":40.0,\"8\":50.0}",
                "{\"1\":null,\"2\":\"Fan\",\"3\":\"Fan-1\",\"4\":\"WMIThermalDiags\",\"9\":3,\"5\":30.0,\"6\":30.0,\"7\":30.0,\"8\":30.0}"
            }, records);
        }

        /// <summary>
        /// Every sample shares type and source, so only group and name separate the aggregates.
        /// </summary>
        private static ThermalMonitorDataClass Sample(string name, long value, string group = null) =>
            new ThermalMonitorDataClass { MonitorGroup = group, ThermalType = "Sensor", ThermalName = name, DataSource = "WMIThermalDiags", ThermalValue = value, DateTime = DateTime.Now };

        [Fact]
        public void Aggregate_GroupsByAllKeys_MedianAndQuartilesForOddEvenAndSingleCounts()
        {
            // The null and "" groups are kept apart, so "Odd" appears in three groups. The output
            // follows the order in which each group first appears.
            var samples = new[] { 47, 40, 50, 42, 45 }.Select(v => Sample("Odd", v))
                .Concat(new[] { 39, 30, 36, 31 }.Select(v => Sample("Even", v)))
                .Concat(new[] { Sample("Odd", 90, "other"), Sample("Odd", 0, "") }).ToList();

            var records = StatisticUtils.Aggregate(samples)
                .Select(r => (r.MonitorGroup, r.ThermalName, r.SamplePointsActual, r.Statistics["5"], r.Statistics["6"], r.Statistics["7"], r.Statistics["8"]));

            // Sorted Odd values 40,42,45,47,50 give a mean of 224/5 = 44.8, a median of 45, a
            // lower quartile of (40+42)/2 = 41 and an upper quartile of (47+50)/2 = 48.5. Even
            // values 30,31,36,39 give 34, 33.5, 30.5 and 37.5. A single sample gives its own value
            // four times.
            Assert.Equal(new[]
            {
                ((string)null, "Odd", 5, 44.8, 45.0, 41.0, 48.5),
                (null, "Even", 4, 34.0, 33.5, 30.5, 37.5),
                ("other", "Odd", 1, 90.0, 90.0, 90.0, 90.0),
                ("", "Odd", 1, 0.0, 0.0, 0.0, 0.0)
            }, records);
        }
    }
}
