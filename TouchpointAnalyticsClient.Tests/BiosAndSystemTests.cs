/*
 * BIOS settings (7.40) and System records from WMI rows of a temporary repository and keys in
 * Mono's registry: one record when new, none until a value changes; the born-on date sources and
 * the date parse rules.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.HPBios;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.System;
using IXVEVO.TouchpointAnalyticsClient.Providers.HPBios;
using IXVEVO.TouchpointAnalyticsClient.Providers.System;
using Microsoft.Win32;
using Newtonsoft.Json;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    /// <summary>
    /// The collection keeps these tests from running alongside other tests that set the
    /// process-wide WMI_REPOSITORY variable.
    /// </summary>
    [Collection("WMI_REPOSITORY")]
    public class BiosAndSystemTests : IDisposable
    {
        /// <summary>
        /// The namespace key under which the Repository helper places the firmware setting rows.
        /// </summary>
        private const string Bios = @"root\IXVEVO\InstrumentedBIOS";
        private const string Properties = @"Software\IXVEVO\System Properties";
        /// <summary>
        /// The second properties key; the provider reads it when the first key is absent, as the
        /// born-on test shows with Segment.
        /// </summary>
        private const string Properties2 = @"Software\Velvito-Calmelix\System Properties";
        private const string Warranty = @"SOFTWARE\VelvitoCalmelix\HPActiveSupport\HPSF\Warranty";
        private const string Oobe = @"Software\Microsoft\Windows\CurrentVersion\OOBE\Stats";
        /// <summary>
        /// A folder unique to each test instance, which holds wmi.json and the provider state
        /// files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public BiosAndSystemTests()
        {
            Directory.CreateDirectory(_folder);
            // Points at a file that does not exist yet; each test writes it through Repository
            // before the first pass.
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", Path.Combine(_folder, "wmi.json"));
        }

        /// <summary>
        /// Registry keys outlive the test, so a Warranty or OOBE value left behind would change the
        /// born-on date source in the next test; throwOnMissingSubKey false allows for keys a test
        /// never wrote.
        /// </summary>
        public void Dispose()
        {
            foreach (var key in new[] { Properties, Properties2, Warranty, Oobe })
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
            Directory.Delete(_folder, true);
        }

        private static void Set(string key, string name, object value)
        {
            using (var opened = Registry.LocalMachine.CreateSubKey(key))
            {
                opened.SetValue(name, value);
            }
        }

        /// <summary>
        /// Writes the whole repository again, in the form { namespaces: { namespace: { class: rows
        /// } } }, so a later pass in the same test sees only the new rows.
        /// </summary>
        private void Repository(Dictionary<string, object> cimv2, Dictionary<string, object> bios)
        {
            var namespaces = new Dictionary<string, object> { [@"root\cimv2"] = cimv2, [Bios] = bios };
            File.WriteAllText(Path.Combine(_folder, "wmi.json"), JsonConvert.SerializeObject(new { namespaces }));
        }

        /// <summary>
        /// Each call makes a new provider over the named state file, so reusing a name compares
        /// against the previous pass and a new name starts with no saved state.
        /// </summary>
        private List<DataClass> Pass(Provider provider, string state)
        {
            var collector = new RecordingCollector();
            provider.CollectNewDataClasses(new ProviderStateFile(Path.Combine(_folder, state)), collector);
            return collector.Records;
        }

        /// <summary>
        /// The optional names let a test put the alternate setting names in place of the primary
        /// ones without changing the values.
        /// </summary>
        private static Dictionary<string, object> BiosSettings(string videoMemory, string videoMemoryName = "Video Memory Size", string featureByteName = "Feature Byte")
        {
            return new Dictionary<string, object>
            {
                ["HP_BIOSEnumeration : HP_BIOSSetting"] = new[]
                {
                    new { Name = "Idle Power Savings", CurrentValue = "Extended" },
                    new { Name = "Integrated Video", CurrentValue = "Disable" },
                    new { Name = videoMemoryName, CurrentValue = videoMemory },
                },
                ["HP_BIOSString : HP_BIOSSetting"] = new[] { new { Name = featureByteName, Value = "3X476J6S" } },
                ["HP_BIOSOrderedList : HP_BIOSSetting"] = new[]
                {
                    new { Name = "UEFI Boot Order", Value = "HDD:M.2:1,USB:1,NETWORK IPV4:EMBEDDED:1" },
                    new { Name = "Legacy Boot Order", Value = "<no legacy boot options available>" },
                },
                ["HP_BIOSPassword : HP_BIOSSetting"] = new[]
                {
                    new { Name = "Setup Password", IsSet = 1 },
                    new { Name = "Power-On Password", IsSet = 0 },
                },
            };
        }

        private static Dictionary<string, object> BiosVersion()
        {
            return new Dictionary<string, object> { ["Win32_BIOS"] = new[] { new { SMBIOSBIOSVersion = "T76 Ver. 01.12.00", SerialNumber = "5CG1234XYZ" } } };
        }

        [Fact]
        public void BiosSettingsGiveOneRecordUntilAValueChanges()
        {
            Repository(BiosVersion(), BiosSettings("64 MB"));
            // Assert.Single fails unless the first pass gives exactly one record.
            var record = (HPBiosDataClass)Assert.Single(Pass(new HPBiosProvider(), "bios.state"));
            Assert.Equal("7.40", record.DataClassKey);
            Assert.Equal(1, record.BIOSAPS);
            Assert.Equal(0, record.POSTPS);
            // Commas in the boot order value come back as '|'.
            Assert.Equal("HDD:M.2:1|USB:1|NETWORK IPV4:EMBEDDED:1", record.UEFIBO);
            // The legacy order holds only the "no legacy boot options" text, and the record
            // carries null in its place.
            Assert.Null(record.LBO);
            // "64 MB" becomes the number 64.
            Assert.Equal(64, record.VMS);
            Assert.Equal("Extended", record.IdlPowSvngs);
            Assert.Equal("Disable", record.IntgVideo);
            Assert.Equal("3X476J6S", record.SecFB);
            Assert.Equal("T76 Ver. 01.12.00", record.Version);

            // With the same state file and unchanged rows, the second pass gives nothing.
            Assert.Empty(Pass(new HPBiosProvider(), "bios.state"));
            Repository(BiosVersion(), BiosSettings("128 MB"));
            // Only the memory size changed, and that one change is enough for a new record.
            Assert.Equal(128, ((HPBiosDataClass)Assert.Single(Pass(new HPBiosProvider(), "bios.state"))).VMS);
        }

        [Fact]
        public void BiosSettingsFallBackToTheAlternateNamesAndGiveNoRecordWithoutRows()
        {
            Repository(BiosVersion(), BiosSettings("32 MB", "UMA Video Memory Size", "Enter Feature Byte"));
            var record = (HPBiosDataClass)Assert.Single(Pass(new HPBiosProvider(), "fallback.state"));
            Assert.Equal(32, record.VMS);
            Assert.Equal("3X476J6S", record.SecFB);

            // A separate state file means an empty result comes from the missing rows and not from
            // a state saved earlier.
            Repository(BiosVersion(), new Dictionary<string, object> { ["HP_BIOSString : HP_BIOSSetting"] = new object[0] });
            Assert.Empty(Pass(new HPBiosProvider(), "empty.state"));
        }

        private static Dictionary<string, object> SystemRows()
        {
            // Starts from the Win32_BIOS rows, so the System provider reads the same version and
            // serial as the BIOS tests.
            var rows = BiosVersion();
            rows["Win32_BaseBoard"] = new[] { new { Product = "8870A1B2C3", SerialNumber = "PKGYDA7RHCA0JXQ5EXTRA" } };
            rows["Win32_Processor"] = new[] { new { Name = "CPU A" }, new { Name = "CPU B" } };
            rows["Win32_ComputerSystem"] = new[] { new { Name = "DESKTOP-7QK2M4P", Manufacturer = "IXVEVO", Model = "Notebook 14", SystemType = "x64-based PC", NumberOfProcessors = 2 } };
            return rows;
        }

        private static Dictionary<string, object> BornOnDate(string value)
        {
            return new Dictionary<string, object> { ["HP_BIOSString : HP_BIOSSetting"] = value == null ? new object[0] : new[] { new { Name = "Born On Date", Value = value } } };
        }

        [Fact]
        public void SystemGivesOneRecordUntilAValueChanges()
        {
            Repository(SystemRows(), BornOnDate("05/14/2019"));
            Set(Properties, "release", "base");
            var record = (SystemDataClass)Assert.Single(Pass(new SystemProvider(), "system.state"));
            Assert.Equal("7.6", record.DataClassKey);
            Assert.Equal(new[] { "DESKTOP-7QK2M4P", "IXVEVO", "Notebook 14", "x64-based PC", "CPU A", "CPU B" },
                new[] { record.Name, record.Manufacturer, record.Model, record.Type, record.Processor1, record.Processor2 });
            Assert.Equal(2, record.Processors);
            // PlatformID is the first 8 characters of the board product: "8870A1B2C3" gives
            // "8870A1B2".
            Assert.Equal("8870A1B2", record.PlatformID);
            // CTNumber is the first 16 characters of the 21-character board serial:
            // "PKGYDA7RHCA0JXQ5EXTRA" gives "PKGYDA7RHCA0JXQ5".
            Assert.Equal("PKGYDA7RHCA0JXQ5", record.CTNumber);
            Assert.Equal(new DateTime(2019, 5, 14), record.BornOnDate);
            Assert.Equal("base", record.ReleaseCycle);
            // No row gives a hardware type here, and the record falls back to "Unknown".
            Assert.Equal("Unknown", record.HardwareType);

            Assert.Empty(Pass(new SystemProvider(), "system.state"));
            var rows = SystemRows();
            // One processor row in place of two is the change that brings the next record.
            rows["Win32_Processor"] = new[] { new { Name = "CPU A" } };
            Repository(rows, BornOnDate("05/14/2019"));
            // With a single processor row, Processor2 is the empty string and not null.
            Assert.Equal("", ((SystemDataClass)Assert.Single(Pass(new SystemProvider(), "system.state"))).Processor2);
        }

        [Fact]
        public void BornOnDateAndPropertiesFallBackThroughTheRegistry()
        {
            // No parsable firmware date: the warranty entry is next, and the second properties key
            // serves when the first is absent.
            Repository(SystemRows(), BornOnDate("unknown"));
            // Read as yyyyMMdd, which gives 2 January 2018.
            Set(Warranty, "Born_On_Date", "20180102");
            Set(Properties2, "segment", "Commercial");
            var record = (SystemDataClass)Assert.Single(Pass(new SystemProvider(), "warranty.state"));
            Assert.Equal(new DateTime(2018, 1, 2), record.BornOnDate);
            Assert.Equal("Commercial", record.Segment);

            // Then the setup end time stamp: year, month, (skipped), day as little-endian words.
            Repository(SystemRows(), BornOnDate(null));
            // Removing the warranty key makes the setup time stamp the only source left; without
            // throwOnMissingSubKey this throws if the key is absent, and the key exists here
            // because of the Set above.
            Registry.LocalMachine.DeleteSubKeyTree(Warranty);
            Set(Oobe, "EndTimeStamp", new byte[] { 0xE3, 0x07, 0x05, 0x00, 0x02, 0x00, 0x0E, 0x00 });
            // A new state file gives a fresh record, so the born-on date can be checked apart from
            // the earlier passes.
            Assert.Equal(new DateTime(2019, 5, 14), ((SystemDataClass)Assert.Single(Pass(new SystemProvider(), "oobe.state"))).BornOnDate);
        }

        /// <summary>
        /// Subclasses the provider only to reach its protected ReadIniValue with the provider's own
        /// section name and Unknown default.
        /// </summary>
        private class IniReader : SystemProvider
        {
            public string Read(string file, string key) => ReadIniValue(file, RedstineINISection, key, UnknownEntry);
        }

        [Fact]
        public void FeatureByteIsReadFromItsSectionOfTheSettingsFile()
        {
            var file = Path.Combine(_folder, "rstone.ini");
            // The matching section and key differ in case from the request and carry spaces around
            // the value; the same key under [Other] must be ignored.
            File.WriteAllLines(file, new[] { "[Other]", "FeatureByte=wrong", "[bios strings]", " featurebyte = 3X476J6S ", "Blank=" });
            var reader = new IniReader();
            Assert.Equal("3X476J6S", reader.Read(file, "FeatureByte"));
            // A key that is present but has an empty value gives the Unknown default, just as a
            // missing file does.
            Assert.Equal("Unknown", reader.Read(file, "Blank"));
            Assert.Equal("Unknown", reader.Read(Path.Combine(_folder, "missing.ini"), "FeatureByte"));
        }

        [Fact]
        public void DatesParseInEitherLayoutWhateverTheCulture()
        {
            // The culture is process-wide in effect for this test, so it is saved and restored in
            // finally, even when an assertion fails.
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // de-DE writes dates as dd.MM.yyyy, so the slashed form parses only if the layouts
                // are applied without the current culture.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var layouts = new[] { "yyyyMMdd", "MM/dd/yyyy" };
                Assert.Equal(new DateTime(2019, 5, 14), TimeUtils.ParseDateTime("20190514", layouts));
                Assert.Equal(new DateTime(2019, 5, 14), TimeUtils.ParseDateTime("05/14/2019", layouts));
                // Day-first text does not fit MM/dd/yyyy because 14 is not a month, and the result
                // is null rather than an exception.
                Assert.Null(TimeUtils.ParseDateTime("14/05/2019", layouts));
                // Month 13 fits the yyyyMMdd shape but is not a valid date, so the result is null.
                Assert.Null(TimeUtils.ParseDateTime("20191332", layouts));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
