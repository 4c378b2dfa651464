/*
 * DriverCrash (007), NVMe (008) and Biosphere (009): the file check that gates the dump parser and
 * the NVMe library, the parsing of dump parser output, and the firmware audit log entries newer
 * than the saved time (firmware interface stand-in over CASL_READINGS_FILE).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Biosphere;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.DriverCrash;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.NVME;
using IXVEVO.TouchpointAnalyticsClient.Providers.Biosphere;
using IXVEVO.TouchpointAnalyticsClient.Providers.DriverCrash;
using IXVEVO.TouchpointAnalyticsClient.Providers.NVME;
using log4net.Appender;
using Newtonsoft.Json;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    /// <summary>
    /// In the WMI_REPOSITORY collection: it sets that variable, TOUCHPOINT_DATA and CASL_READINGS_FILE.
    /// </summary>
    [Collection("WMI_REPOSITORY")]
    public class GatedProvidersTests
    {
        /// <summary>
        /// Static, so it collects log events from every test in the class; Logged may therefore
        /// match a message an earlier test wrote.
        /// </summary>
        private static readonly MemoryAppender Log = new MemoryAppender();
        private readonly string _data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        static GatedProvidersTests()
        {
            // Attaches the appender to the log repository of the provider assembly, which is where
            // the providers' messages go.
            log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(DriverCrashProvider).Assembly), Log);
        }

        public GatedProvidersTests()
        {
            // xUnit creates a new instance for each test, so each test gets its own data root; the
            // folder itself is created later by PrepareDump, Readings or the test.
            Environment.SetEnvironmentVariable("TOUCHPOINT_DATA", _data);
        }

        private static bool Logged(string text) => Log.GetEvents().Any(e => e.RenderedMessage.Contains(text));

        /// <summary>
        /// State files sit under &lt;data&gt;/State/&lt;name&gt;.state, so a test can read back
        /// what a provider saved.
        /// </summary>
        private ProviderStateFile State(string name) => new ProviderStateFile(Path.Combine(_data, "State", name + ".state"));

        private class CheckedDriverCrashProvider : DriverCrashProvider
        {
            // The tests begin behind the parser's file check.
            protected override bool ExecutableIsSigned() => true;
        }

        /// <summary>
        /// Exposes the protected GetNVMEData so the test can call the gated read directly.
        /// </summary>
        private class NVMEData : NVMEProvider
        {
            public List<NVMEDataClass> Read() => GetNVMEData();
        }

        /// <summary>
        /// Puts a parser in the provider's folder that prints the given output, and one dump.
        /// </summary>
        private string PrepareDump(string parserOutput)
        {
            var parserFolder = Path.Combine(_data, "ProviderData", "DriverCrash", "x64");
            Directory.CreateDirectory(parserFolder);
            File.WriteAllText(Path.Combine(parserFolder, "output.txt"), parserOutput);
            var parser = Path.Combine(parserFolder, "dumpchk.exe");
            // A dump given its own output file (<dump name>.txt) gets that output.
            File.WriteAllText(parser, "#!/bin/sh\ncat \"$(dirname \"$0\")/$(basename \"$1\").txt\" 2>/dev/null || cat \"$(dirname \"$0\")/output.txt\"\n");
            // The script must be executable for the provider to start it, and this uses the system
            // chmod command.
            Process.Start("chmod", "+x \"" + parser + "\"").WaitForExit();
            var dumps = Path.Combine(_data, "AdditionalData", "DriverCrash");
            Directory.CreateDirectory(dumps);
            var dump = Path.Combine(dumps, "Mini011524-01.dmp");
            File.WriteAllBytes(dump, new byte[] { 0x4d, 0x44, 0x4d, 0x50 });
            return dump;
        }

        /// <summary>
        /// {0} is the session time text; the register lines after it give the bug check code and
        /// its four parameters.
        /// </summary>
        private const string Header = "Debug session time: {0} (UTC + 1:00)\nSystem Uptime: 0 days 3:12:45.678\n" +
            "BugCheckCode 000000d1\nBugCheckParameter1 0000000000000028\nBugCheckParameter2 0000000000000002\n" +
            "BugCheckParameter3 0000000000000000\nBugCheckParameter4 fffff8054a2b1c3d\n";
        private const string CallSite = "RetAddr           : Args to Child                                                           : Call Site\n";
        private const string NtFrame = "fffff805`47a0b229 : 00000000`0000000a 00000000`00000028 00000000`00000002 00000000`00000000 : nt+0x3f9a30\n";

        [Fact]
        public void DriverCrash_ParsesNewDumpOutput_DeletesDump_SecondPassNone()
        {
            var dump = PrepareDump("Loading Dump File [Mini011524-01.dmp]\n" + string.Format(Header, "Mon Jan 15 08:00:01.123 2024") + "\n" + CallSite + NtFrame +
                "ffffa08c`1e2f3a40 : 00000000`00000000 00000000`00000000 00000000`00000000 00000000`00000000 : mydrv+0x1a2\n" + NtFrame);
            var collector = new RecordingCollector();

            new CheckedDriverCrashProvider().CollectNewDataClasses(State("DriverCrash"), collector);

            var record = Assert.IsType<DriverCrashDataClass>(Assert.Single(collector.Records));
            Assert.Equal(new[] { "000000d1", "0000000000000028", "0000000000000002", "0000000000000000", "fffff8054a2b1c3d" },
                new[] { record.BugCheckCode, record.BugCheckParameter1, record.BugCheckParameter2, record.BugCheckParameter3, record.BugCheckParameter4 });
            // No version can be found for mydrv, and the record carries "Driver Not Found".
            Assert.Equal(("mydrv", "0x1a2", "Driver Not Found"), (record.CausedByDriver, record.CrashOffset, record.DriverVersion));
            // The printed clock time is kept as it stands: "(UTC + 1:00)" does not shift
            // 08:00:01.123.
            Assert.Equal(new DateTime(2024, 1, 15, 8, 0, 1, 123), record.DateTime);
            // A parsed dump is deleted, and its file name is written to the state.
            Assert.False(File.Exists(dump));
            Assert.Equal("Mini011524-01.dmp", State("DriverCrash").ReadFile());

            // A dump with a name already in the state is skipped and left on disk.
            File.WriteAllBytes(dump, new byte[] { 0x4d, 0x44, 0x4d, 0x50 });
            var second = new RecordingCollector();
            new CheckedDriverCrashProvider().CollectNewDataClasses(State("DriverCrash"), second);
            Assert.Empty(second.Records);
            Assert.True(File.Exists(dump));
        }

        [Fact]
        public void DriverCrash_OnlyKernelFramesGiveNtoskrnl_NoCallSiteGivesPlaceholders_PaddedDayParses()
        {
            // Only nt frames follow the call-site header, and the image line names ntoskrnl; the
            // day is padded ("Jan  8") and ".5" stands for 500 ms.
            PrepareDump(string.Format(Header, "Mon Jan  8 23:59:59.5 2024") + "Unable to load image \\SystemRoot\\system32\\ntoskrnl.exe, Win32 error 0n2\n" +
                CallSite + NtFrame + NtFrame);
            var collector = new RecordingCollector();
            new CheckedDriverCrashProvider().CollectNewDataClasses(State("DriverCrash"), collector);
            var kernel = (DriverCrashDataClass)Assert.Single(collector.Records);
            Assert.Equal(("ntoskrnl", null), (kernel.CausedByDriver, kernel.CrashOffset));
            Assert.Equal(new DateTime(2024, 1, 8, 23, 59, 59, 500), kernel.DateTime);

            PrepareDump(string.Format(Header, "Mon Jan 15 08:00:01.123 2024"));
            collector = new RecordingCollector();
            // The first dump's name is already in the DriverCrash state, so a new state file is
            // needed for this same-named dump to be read.
            new CheckedDriverCrashProvider().CollectNewDataClasses(State("DriverCrash-none"), collector);
            var unknown = (DriverCrashDataClass)Assert.Single(collector.Records);
            // With no call-site section, all three driver fields take the placeholder text.
            Assert.Equal(("Unable to determine", "Unable to determine", "Unable to determine"), (unknown.CausedByDriver, unknown.CrashOffset, unknown.DriverVersion));
        }

        [Fact]
        public void DriverCrash_DumpsWithTruncatedOrNoOutputLeaveTheOtherRecordsAndAreAllDone()
        {
            var dump = PrepareDump(string.Format(Header, "Mon Jan 15 08:00:01.123 2024"));
            // Each extra dump gets its own output file, which the script prints in place of
            // output.txt.
            foreach (var output in new[] { ("Mini011624-01.dmp", "BugCheckCode\n"), ("Mini011724-01.dmp", "") })
            {
                File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(dump), output.Item1), new byte[] { 0x4d, 0x44, 0x4d, 0x50 });
                File.WriteAllText(Path.Combine(_data, "ProviderData", "DriverCrash", "x64", output.Item1 + ".txt"), output.Item2);
            }
            var collector = new RecordingCollector();

            new CheckedDriverCrashProvider().CollectNewDataClasses(State("DriverCrash"), collector);

            // The dump without output is still a crash, with no code and no session time.
            Assert.Equal(new[] { "000000d1", null }, collector.Records.Cast<DriverCrashDataClass>().Select(record => record.BugCheckCode).OrderBy(code => code == null));
            // Every dump is deleted, including the one that gave no record.
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(dump)));
            // The state holds one dump name per line, three in all.
            Assert.Equal(3, State("DriverCrash").ReadFile().Split(new[] { Environment.NewLine }, StringSplitOptions.None).Length);
        }

        [Fact]
        public void VerifyFileSignature_ComparesBase64Sha512OfTheContent()
        {
            Directory.CreateDirectory(_data);
            var file = new FileInfo(Path.Combine(_data, "tool.exe"));
            File.WriteAllText(file.FullName, "abc");
            // The expected digest for the three bytes "abc", given in Base64.
            const string abc = "3a81oZNherrMQXNJriBBMRLm+k6JqX6iCp7u5ktV05ohkpkqJ0/BqDa6PCOj/uu9RU1EI2Q86A4qmslPpUyknw==";

            Assert.True(SecurityUtils.VerifyFileSignature(file, abc));
            File.AppendAllText(file.FullName, "d");
            // One extra byte changes the digest, so the check fails.
            Assert.False(SecurityUtils.VerifyFileSignature(file, abc));
            // A missing file gives false rather than an exception.
            Assert.False(SecurityUtils.VerifyFileSignature(new FileInfo(Path.Combine(_data, "absent.exe")), abc));
        }

        [Fact]
        public void StandInToolsFailTheFileCheck_DriverCrashAndNVMeCollectNothing()
        {
            var dump = PrepareDump(string.Format(Header, "Mon Jan 15 08:00:01.123 2024"));
            var collector = new RecordingCollector();
            // The base provider runs its real file check, and the shell script does not pass it.
            new DriverCrashProvider().CollectNewDataClasses(State("DriverCrash"), collector);
            Assert.Empty(collector.Records);
            Assert.True(File.Exists(dump));
            // Nothing was processed, so no state was written.
            Assert.Null(State("DriverCrash").ReadFile());
            Assert.True(Logged("Minidump parser is not signed"));

            var wmi = Path.Combine(_data, "wmi.json");
            // The NVMe provider needs an operating system row in the repository before it reaches
            // its library check.
            File.WriteAllText(wmi, JsonConvert.SerializeObject(new { namespaces = new Dictionary<string, object>
                { ["root\\cimv2"] = new { Win32_OperatingSystem = new[] { new { Version = "10.0.19045" } } } } }));
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", wmi);
            // The provider joins these with '\', a plain name character here.
            var platform = Environment.Is64BitOperatingSystem ? "x64" : "Win32";
            Directory.CreateDirectory(Path.Combine(_data, "ProviderData", "NVME\\" + platform));
            // A text file in place of the library, so the file check must fail.
            File.WriteAllText(Path.Combine(_data, "ProviderData", "NVME\\" + platform + "\\NVMEHealthInfo" + platform + ".dll"), "stand-in");

            // A library that fails the check gives null rather than an empty list.
            Assert.Null(new NVMEData().Read());
            Assert.True(Logged("NVMEHealthInfo" + platform + ".dll is not Signned"));
        }

        /// <summary>
        /// The audit log is JSON text stored as a string value inside the readings file, so it is
        /// serialized twice.
        /// </summary>
        private void Readings(string version, params object[] entries)
        {
            Directory.CreateDirectory(_data);
            var file = Path.Combine(_data, "casl.json");
            File.WriteAllText(file, JsonConvert.SerializeObject(new
            {
                version,
                values = new Dictionary<string, object> { ["EmbeddedController.AuditLog.JSON"] = JsonConvert.SerializeObject(
                    new { embedded_controller_audit_log = new { version = "1.0", log_entries = entries } }) }
            }));
            Environment.SetEnvironmentVariable("CASL_READINGS_FILE", file);
        }

        /// <summary>
        /// msgnum equals number, so the collected MessageNumber values show which entries passed
        /// the filter.
        /// </summary>
        private static object Entry(int number, string timestamp) => new
        {
            id = number, status = "valid", timestamp, timestamp_accuracy = "accurate", system_state = "S0",
            msgnum = number, source = "EC", event_id = 8192 + number, description = "entry " + number, severity = "info"
        };

        private static List<int> Collect(ProviderStateFile state)
        {
            var collector = new RecordingCollector();
            new BiosphereProvider().CollectNewDataClasses(state, collector);
            return collector.Records.Cast<BiosphereDataClass>().Select(record => record.MessageNumber).ToList();
        }

        [Fact]
        public void Biosphere_EntriesNewerThanSavedTime_SecondPassNone()
        {
            Readings("6.3.2.1", Entry(1, "24-01-10 09:12:44"), Entry(2, "24-01-15 08:00:00"), Entry(3, "24-01-15 08:00:01"), Entry(4, "24-02-02 17:45:30"));
            var state = State("Biosphere");
            // Convert.ToString uses the current culture, as does DateTime.Parse below, so the
            // saved time round-trips.
            state.WriteFile(Convert.ToString(new DateTime(2024, 1, 15, 8, 0, 0)));

            // Entry 2 equals the saved time and is left out; entry 3, one second later, is kept,
            // so only strictly newer entries count.
            Assert.Equal(new[] { 3, 4 }, Collect(state));
            // The state moves on to the newest entry's time.
            Assert.Equal(new DateTime(2024, 2, 2, 17, 45, 30), DateTime.Parse(state.ReadFile()));
            // With the state at the newest time, a second pass finds nothing newer.
            Assert.Empty(Collect(state));
        }

        [Fact]
        public void Biosphere_PlaceholderTimeKeptOnlyWithoutSavedTime_AndNeverSaved()
        {
            Readings("6.3.0.0", Entry(1, "00-00-00 00:00:00"), Entry(2, "24-01-15 08:00:00"));
            var state = State("Biosphere");

            // With no saved time, the all-zero timestamp entry is collected along with entry 2.
            Assert.Equal(new[] { 1, 2 }, Collect(state));
            // The saved time is entry 2's, not the placeholder's.
            Assert.Equal(new DateTime(2024, 1, 15, 8, 0, 0), DateTime.Parse(state.ReadFile()));
            Assert.Empty(Collect(state));
        }

        [Fact]
        public void Biosphere_NoInterfaceOrVersionBelow63_CollectsNothing()
        {
            var state = State("Biosphere");
            // A readings file that does not exist stands for no firmware interface.
            Environment.SetEnvironmentVariable("CASL_READINGS_FILE", Path.Combine(_data, "absent.json"));
            Assert.Empty(Collect(state));

            Readings("6.2.9.0", Entry(1, "24-01-15 08:00:00"));
            Assert.Empty(Collect(state));
            // Neither pass writes a state.
            Assert.Null(state.ReadFile());
        }
    }
}
