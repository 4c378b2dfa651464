/*
 * Display: a DisplayProvider pass over the WMI stand-in with an EDID block in Mono's
 * registry (a temporary store through MONO_REGISTRY_PATH when none is set), DisplayMonitor's
 * entries for a monitor plugged and unplugged through the PnP entity watcher, and the merge of the
 * snapshot with those entries on a second pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Display;
using IXVEVO.TouchpointAnalyticsClient.Providers.Display;
using IXVEVO.TouchpointAnalyticsClient.Providers.Display.Common;
using IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor;
using Microsoft.Win32;
using Newtonsoft.Json;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    /// <summary>
    /// In the WMI_REPOSITORY collection: it sets that variable and TOUCHPOINT_DATA.
    /// </summary>
    [Collection("WMI_REPOSITORY")]
    public class DisplayTests : IDisposable
    {
        /// <summary>
        /// A data root unique to each test instance; the constructor sends TOUCHPOINT_DATA to it.
        /// </summary>
        private readonly string _data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// A GUID instance part gives each test its own Enum key, which Dispose removes.
        /// </summary>
        private readonly string _device = @"DISPLAY\GSM5B7F\" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// One collector per test instance; the two-pass test clears it between passes so that only
        /// the second pass is checked.
        /// </summary>
        private readonly RecordingCollector _collector = new RecordingCollector();

        public DisplayTests()
        {
            Directory.CreateDirectory(_data);
            Environment.SetEnvironmentVariable("TOUCHPOINT_DATA", _data);
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            {
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "display-registry-" + Guid.NewGuid()));
            }

            // A 27" monitor, 60 cm across and 34 cm high, made in week 4 of 2021, EDID 1.4.
            var edid = new byte[128];
            new byte[] { 0, 255, 255, 255, 255, 255, 255, 0, 0x1E, 0x6D, 0x7F, 0x5B, 0, 0, 0, 0, 4, 31, 1, 4, 0xA2, 60, 34 }.CopyTo(edid, 0);
            // Each descriptor is 18 bytes, so the serial and the name fill the slots that start at
            // offsets 72 and 90.
            Descriptor(255, "104NTKF3A912").CopyTo(edid, 72);
            Descriptor(252, "27QN600").CopyTo(edid, 90);
            // Sets the last byte so that all 128 bytes add up to a multiple of 256; if the other
            // bytes sum to 300, 300 % 256 = 44 and 256 - 44 = 212; the outer % 256 turns a zero
            // remainder into 0 instead of 256.
            edid[127] = (byte)((256 - edid.Sum(b => b) % 256) % 256);
            using (var key = Registry.LocalMachine.CreateSubKey($@"SYSTEM\CurrentControlSet\Enum\{_device}\Device Parameters"))
            {
                key.SetValue("EDID", edid, RegistryValueKind.Binary);
            }
        }

        public void Dispose()
        {
            // throwOnMissingSubKey false lets Dispose run even when the key is already gone.
            Registry.LocalMachine.DeleteSubKeyTree($@"SYSTEM\CurrentControlSet\Enum\{_device}", false);
            Directory.Delete(_data, true);
        }

        private static byte[] Descriptor(byte tag, string text)
        {
            // Five header bytes, then the text with "\n" added and padded with spaces to 13 bytes:
            // "27QN600" becomes 8 characters plus 5 spaces, and "104NTKF3A912" plus "\n" fills all
            // 13; text longer than 12 characters would make the block longer than 18 bytes.
            return new byte[] { 0, 0, 0, tag, 0 }.Concat(Encoding.ASCII.GetBytes((text + "\n").PadRight(13))).ToArray();
        }

        private static object Monitor(string deviceId, string pnpDeviceId)
        {
            return new { DeviceID = deviceId, MonitorType = "Generic PnP Monitor", PNPDeviceID = pnpDeviceId, DisplayType = 0, Status = "OK", ScreenHeight = 1080, ScreenWidth = 1920 };
        }

        /// <summary>
        /// Builds an instance event on a Win32_PnPEntity target; with no device given it aims at
        /// this test's EDID device.
        /// </summary>
        private object Event(string eventClass, string device = null)
        {
            return new
            {
                __NAMESPACE = @"root\cimv2",
                __CLASS = eventClass,
                __DERIVATION = new[] { "__InstanceOperationEvent" },
                TIME_CREATED = 133480000000000000,
                TargetInstance = new { __CLASS = "Win32_PnPEntity", PNPDeviceID = device ?? _device, ClassGuid = "{4d36e96e-e325-11ce-bfc1-08002be10318}" },
            };
        }

        /// <summary>
        /// Writes the monitor rows and events again and points WMI_REPOSITORY at the file, so each
        /// call replaces what later reads see.
        /// </summary>
        private void Repository(object[] monitors, params object[] events)
        {
            var file = Path.Combine(_data, "wmi.json");
            File.WriteAllText(file, JsonConvert.SerializeObject(new
            {
                namespaces = new Dictionary<string, object>
                {
                    [@"root\cimv2"] = new { Win32_DesktopMonitor = monitors },
                    [@"root\WMI"] = new { WmiMonitorID = new object[0], WmiMonitorConnectionParams = new object[0] },
                },
                events,
            }));
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", file);
        }

        private void Pass()
        {
            // Every pass uses the same state file, so a second pass compares against the first.
            new Providers.Display.DisplayProvider().CollectNewDataClasses(new ProviderStateFile(Path.Combine(_data, "Display.state")), _collector);
        }

        [Fact]
        public void PassWritesTheMonitorFromItsEdidWithWidthFromByte0x15AndHeightFrom0x16()
        {
            // The desktop monitor row points at the device whose EDID the constructor stored.
            Repository(new[] { Monitor("DesktopMonitor1", _device) });

            Pass();

            var display = Assert.IsType<DisplayDataClass>(Assert.Single(_collector.Records));
            Assert.Equal("7.33", display.DataClassKey);
            Assert.Equal(new[] { "detected", "GSM", "27QN600", "104NTKF3A912", "5B7F", "1.4" },
                new[] { display.Detected, display.Manufacturer, display.MonitorType, display.DisplaySerialNumber, display.DisplayProductID, display.EDIDVersion });
            // The expected date is the Monday of the manufacture week given in the EDID.
            Assert.Equal(new DateTime(2021, 1, 25), display.ManufactureDate);
            // The expected 23 and 13 are 60 and 34 cm in inches with the fraction dropped (60 /
            // 2.54 ≈ 23.6, 34 / 2.54 ≈ 13.4), so rounding would fail the width.
            Assert.Equal(new[] { 23u, 13u }, new[] { display.ScreenWidth, display.ScreenHeight });
        }

        [Fact]
        public void MonitorPluggedThenUnpluggedLeavesADetectedAndAMissingEntry()
        {
            // There are no desktop monitor rows, so the serial in both entries can only come from
            // the EDID under the event's device key.
            Repository(new object[0], Event("__InstanceCreationEvent"), Event("__InstanceDeletionEvent"));
            var watcher = new PnPEntityWatcher();
            new DisplayMonitor().Subscribe(watcher);

            watcher.Start();
            watcher.Stop();

            var entries = DisplayCommon.CollectRealTimeDataClasses();
            // Both entries carry the EDID serial, in event order: the creation first, then the
            // deletion.
            Assert.Equal(new[] { "detected 104NTKF3A912", "missing 104NTKF3A912" }, entries.Select(e => e.Detected + " " + e.DisplaySerialNumber));
        }

        [Fact]
        public void MonitorPluggedWithoutEdidOrDesktopMonitorRowTakesItsSnapshotRecord()
        {
            // This repository must be in place before Subscribe, because the monitor's row is
            // taken from it when subscribing.
            Repository(new[] { Monitor("DesktopMonitor1", @"DISPLAY\AUO21ED\1") });
            var watcher = new PnPEntityWatcher();
            new DisplayMonitor().Subscribe(watcher);
            // The repository is replaced after subscribing, so the plugged device has neither a
            // desktop monitor row nor an EDID key when the event arrives.
            Repository(new object[0], Event("__InstanceCreationEvent", @"DISPLAY\AUO21ED\1"));

            watcher.Start();
            watcher.Stop();

            // The entry still carries DesktopMonitor1, the device ID from the repository that was
            // in place at subscription.
            Assert.Equal(new[] { "detected DesktopMonitor1" }, DisplayCommon.CollectRealTimeDataClasses().Select(e => e.Detected + " " + e.DeviceID));
        }

        [Fact]
        public void RecordsWithoutSerialCompareEqual_AbsentConnectorIsUnknown()
        {
            // Two records with no serial and the same DisplayName must compare equal.
            Assert.True(new DisplayDataClass { DisplayName = @"DISPLAY\AUO21ED\1" }.Equals(new DisplayDataClass { DisplayName = @"DISPLAY\AUO21ED\1" }));
            Assert.Equal("Unknown", Utils.GetVideoOutputTechnology(null));
        }

        [Fact]
        public void SecondPassGivesTheHotPluggedMonitorOnceAndTheGoneOneAsMissing()
        {
            Repository(new[] { Monitor("DesktopMonitor1", @"DISPLAY\AUO21ED\1"), Monitor("DesktopMonitor2", @"DISPLAY\AUO21ED\2") });
            // The first pass saves monitors 1 and 2 as the known state.
            Pass();
            Repository(new[] { Monitor("DesktopMonitor1", @"DISPLAY\AUO21ED\1"), Monitor("DesktopMonitor3", @"DISPLAY\AUO21ED\3") });
            // Reads the current monitors from the replaced repository and picks monitor 3, which
            // stands for a monitor plugged in between passes.
            var plugged = DisplayCommon.GetNowDataClasses().Single(display => display.DeviceID == "DesktopMonitor3");
            DisplayCommon.SaveRTEntry("detected", DateTime.Now, plugged);
            _collector.Records.Clear();

            Pass();

            // Monitor 1 is unchanged and is not reported; monitor 3 appears only once, even though
            // it is both a saved real-time entry and in the snapshot; monitor 2, now gone, comes
            // back as missing.
            Assert.Equal(new[] { "DesktopMonitor3 detected", "DesktopMonitor2 missing" },
                _collector.Records.Cast<DisplayDataClass>().Select(display => display.DeviceID + " " + display.Detected));
        }
    }
}
