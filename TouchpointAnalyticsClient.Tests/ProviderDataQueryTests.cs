/*
 * ProviderDataQuery over the WMI stand-in: the WQL the providers send picks the rows they expect
 * (escaped, case-insensitive filters, rows of derived classes, association walks).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Providers.Display.Common;
using Newtonsoft.Json;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    /// <summary>
    /// Tests that set WMI_REPOSITORY share this collection so they do not run at the same time.
    /// </summary>
    [CollectionDefinition("WMI_REPOSITORY")]
    public class WmiRepositoryCollection
    {
    }

    /// <summary>
    /// Each test gets a new instance, so the constructor writes a fresh repository file for every
    /// test and Dispose deletes it. WMI_REPOSITORY is process-wide, and the shared collection keeps
    /// the other classes that set it from running at the same time.
    /// </summary>
    [Collection("WMI_REPOSITORY")]
    public class ProviderDataQueryTests : IDisposable
    {
        /// <summary>
        /// The backslashes and '&amp;' in this id must survive the escaping the display queries do.
        /// The id is also the prefix of a WmiMonitorID instance name, which adds "_0".
        /// </summary>
        private const string Panel = @"DISPLAY\AUO21ED\4&2e0f2a1b&0&UID8388688";
        private const string External = @"DISPLAY\GSM5B7F\5&1a2b3c4d&0&UID4357";
        /// <summary>
        /// The association rows below name instances by full object path, which is this prefix
        /// followed by Class.Key="value".
        /// </summary>
        private const string Host = @"\\PC\root\cimv2:";
        /// <summary>
        /// A random file name under the temp directory keeps separate runs and instances from
        /// sharing a file.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

        public ProviderDataQueryTests()
        {
            // Turns text into its UTF-16 code units with two zero units appended. For example,
            // "AUO" gives five values, the last two zero. The display test expects
            // ConvertASCIIToString to read back only the letters.
            Func<string, ushort[]> codes = text => Array.ConvertAll((text + "\0\0").ToCharArray(), c => (ushort)c);
            // For example, partition(0, 1) gives Host followed by
            // Win32_DiskPartition.DeviceID="Disk #0, Partition #1", which matches a row of the
            // Win32_DiskPartition array.
            Func<int, int, string> partition = (disk, index) => Host + $"Win32_DiskPartition.DeviceID=\"Disk #{disk}, Partition #{index}\"";
            // In the verbatim string the key reads \\\\.\\PHYSICALDRIVE0, the object-path form
            // with each backslash doubled. The associators test expects it to resolve to the drive
            // whose DeviceID is \\.\PHYSICALDRIVE0.
            Func<int, string> drive = disk => Host + $@"Win32_DiskDrive.DeviceID=""\\\\.\\PHYSICALDRIVE{disk}""";
            // The partition rows for i = 0, 1 and 2 become Disk #0 Partition #0, Disk #0 Partition
            // #1 and Disk #1 Partition #0. Drive 0 links to the first two partitions and drive 1
            // to the third. C: sits on Disk #0 Partition #1 and D: on Disk #1 Partition #0. The
            // "Derived : Base" keys declare a class with its base class, and the empty array
            // declares a derived class with no rows.
            var repository = new
            {
                namespaces = new Dictionary<string, object>
                {
                    [@"root\cimv2"] = new Dictionary<string, object>
                    {
                        ["Win32_DesktopMonitor"] = new[]
                        {
                            new { DeviceID = "DesktopMonitor2", PNPDeviceID = Panel },
                            new { DeviceID = "DesktopMonitor3", PNPDeviceID = External },
                        },
                        ["Win32_DiskDrive"] = new[] { new { DeviceID = @"\\.\PHYSICALDRIVE0" }, new { DeviceID = @"\\.\PHYSICALDRIVE1" } },
                        ["Win32_DiskPartition"] = Array.ConvertAll(new[] { 0, 1, 2 }, i => new { DeviceID = $"Disk #{i / 2}, Partition #{i % 2}" }),
                        ["Win32_LogicalDisk"] = new[] { new { DeviceID = "C:", Size = 510803210240 }, new { DeviceID = "D:", Size = 1000202039296 } },
                        ["Win32_DiskDriveToDiskPartition"] = new[]
                        {
                            new { Antecedent = drive(0), Dependent = partition(0, 0) },
                            new { Antecedent = drive(0), Dependent = partition(0, 1) },
                            new { Antecedent = drive(1), Dependent = partition(1, 0) },
                        },
                        ["Win32_LogicalDiskToPartition"] = new[]
                        {
                            new { Antecedent = partition(0, 1), Dependent = Host + "Win32_LogicalDisk.DeviceID=\"C:\"" },
                            new { Antecedent = partition(1, 0), Dependent = Host + "Win32_LogicalDisk.DeviceID=\"D:\"" },
                        },
                    },
                    [@"root\WMI"] = new Dictionary<string, object>
                    {
                        ["WmiMonitorID"] = new[]
                        {
                            new { InstanceName = Panel + "_0", ManufacturerName = codes("AUO") },
                            new { InstanceName = External + "_0", ManufacturerName = codes("GSM") },
                        },
                    },
                    [@"root\IXVEVO\InstrumentedBIOS"] = new Dictionary<string, object>
                    {
                        ["HP_BIOSEnumeration : HP_BIOSSetting"] = new[] { new { Name = "Fast Boot", CurrentValue = "Enable" } },
                        ["HP_BIOSString : HP_BIOSSetting"] = new[] { new { Name = "Born On Date", Value = "20210315" } },
                        ["HP_BIOSPassword : HP_BIOSSetting"] = new object[0],
                    },
                },
            };
            File.WriteAllText(_file, JsonConvert.SerializeObject(repository));
            // The queries in these tests read this file through WMI_REPOSITORY.
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", _file);
        }

        public void Dispose()
        {
            // The variable keeps naming the deleted file until the next test sets it again.
            File.Delete(_file);
        }

        [Fact]
        public void DisplayQueriesPickTheMonitorByEscapedCaseInsensitiveId()
        {
            // Exactly one row is expected, DesktopMonitor3, so the filter on PNPDeviceID must
            // match despite the backslashes and '&' in the id.
            var desktop = DisplayCommon.GetDesktopMonitorWmiQuery(External);
            Assert.True(desktop.MoveNext());
            // The property is asked for as "deviceid", while the row spells it DeviceID, so reads
            // are expected to ignore case.
            Assert.Equal("DesktopMonitor3", desktop.ReadString("deviceid"));
            Assert.False(desktop.MoveNext());

            // The monitor ID query upper-cases the id; WMI's instance names keep their own case.
            var monitorId = DisplayCommon.GetMonitorIDWMIQuery(External);
            // Only the External row is expected here, not the Panel row.
            Assert.True(monitorId.MoveNext());
            Assert.Equal("GSM", StringUtils.ConvertASCIIToString(monitorId.ReadUshortArray("ManufacturerName")));
            Assert.False(monitorId.MoveNext());
        }

        [Fact]
        public void BaseClassQueryReturnsDerivedRowsWhichLackOtherClassesProperties()
        {
            // The namespace is given upper-case while the repository key is lower-case "root".
            // Querying the base class is expected to return the rows of each derived class in
            // declaration order; the password class adds none.
            var settings = new ProviderDataQuery("SELECT * FROM HP_BIOSSetting", @"ROOT\IXVEVO\InstrumentedBIOS");
            var read = new List<string>();
            while (settings.MoveNext())
            {
                string value;
                try
                {
                    // A row carries only its own class's properties. Reading an absent one throws
                    // ManagementException, so the catch falls back to Value for the string-setting
                    // row.
                    value = settings.ReadString("CurrentValue");
                }
                catch (ManagementException)
                {
                    value = settings.ReadString("Value");
                }

                read.Add(settings.ReadString("Name") + "=" + value);
            }

            Assert.Equal(new[] { "Fast Boot=Enable", "Born On Date=20210315" }, read);
            // Without the namespace argument the same query is expected to throw, because the
            // class is declared only under the BIOS namespace.
            Assert.Throws<ManagementException>(() => new ProviderDataQuery("SELECT * FROM HP_BIOSSetting"));
        }

        [Fact]
        public void AssociatorsWalkFromDiskToItsPartitionsAndTheirLogicalDisks()
        {
            // The braces use single quotes and single backslashes, while the association rows hold
            // the doubled, double-quoted form. The lookup must still treat both as the same drive,
            // and only the two partitions on disk 0 are expected.
            var partitions = new ProviderDataQuery(@"associators of {Win32_DiskDrive.DeviceID='\\.\PHYSICALDRIVE0'} where AssocClass = Win32_DiskDriveToDiskPartition");
            var names = new List<string>();
            ulong size = 0;
            while (partitions.MoveNext())
            {
                names.Add(partitions.ReadString("DeviceID"));
                // Disk #0 Partition #0 has no Win32_LogicalDiskToPartition row, so its inner loop
                // adds nothing. Partition #1 leads to C:.
                var logical = new ProviderDataQuery($"associators of {{Win32_DiskPartition.DeviceID=\"{partitions.ReadString("DeviceID")}\"}} where AssocClass = Win32_LogicalDiskToPartition");
                while (logical.MoveNext())
                {
                    // 510803210240 is beyond the int range, so Size must be read as a 64-bit
                    // value.
                    size += logical.ReadUlong("Size");
                }
            }

            Assert.Equal(new[] { "Disk #0, Partition #0", "Disk #0, Partition #1" }, names);
            // Only C: counts, since D: belongs to disk 1.
            Assert.Equal(510803210240UL, size);
        }
    }
}
