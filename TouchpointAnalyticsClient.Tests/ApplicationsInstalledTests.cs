/*
 * Installed applications: Uninstall entries of the machine and of the interactive user
 * in Mono's registry (a temporary store through MONO_REGISTRY_PATH when none is set), turned into
 * 7.25 records and reported missing once removed; store packages of the user with names resolved
 * through the request file and the shlwapi stand-in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.ApplicationsInstalled;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.ApplicationsInstalled.Util;
using IXVEVO.TouchpointAnalyticsClient.Providers.ApplicationsInstalled;
using Microsoft.Win32;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    /// <summary>
    /// Tests in this collection run one at a time, because they all change process-wide environment
    /// variables and the same registry keys under the user SID.
    /// </summary>
    [CollectionDefinition("ApplicationsInstalled", DisableParallelization = true)]
    public class ApplicationsInstalledCollection
    {
    }

    [Collection("ApplicationsInstalled")]
    public class ApplicationsInstalledTests
    {
        /// <summary>
        /// The SID whose hive the provider reads as the interactive user; the constructor stores it
        /// as LastLoggedOnUserSID so that user Uninstall entries are read.
        /// </summary>
        private const string Sid = "S-1-5-21-1004336348-1177238915-682003330-1001";
        private const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string ProductCode = "{6F2C1A54-3B7E-4C1D-9A0B-2E5D8F7C4B31}";
        /// <summary>
        /// The indirect store display name; the resources file written in the constructor maps this
        /// exact text to "Contoso Notes".
        /// </summary>
        private const string StoreName = "@{Contoso.Notes_2.3.1.0_x64__8wekyb3d8bbwe?ms-resource://Contoso.Notes/Resources/AppName}";
        /// <summary>
        /// A folder unique to each test instance, which holds the data root, the request files and
        /// the state files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "apps-" + Guid.NewGuid());

        public ApplicationsInstalledTests()
        {
            Directory.CreateDirectory(_folder);
            // The variable is set only when it is missing, so a registry store that already exists
            // is reused and the keys below must be cleared by hand.
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "apps-registry-" + Guid.NewGuid()));
            Environment.SetEnvironmentVariable("TOUCHPOINT_DATA", _folder);
            // Maps ProductCode to install state 5, so Alpha Editor gets 5 and an entry not listed
            // here (Beta Sync) gets -1.
            Environment.SetEnvironmentVariable("MSI_PRODUCTS_FILE", Write("msi.tsv", ProductCode + "\t5\n"));
            Environment.SetEnvironmentVariable("STORE_RESOURCES_FILE", Write("resources.tsv", StoreName + "\tContoso Notes\n"));
            // With includeSystemComponents false, an entry that has SystemComponent = 1 (Hidden
            // Runtime) is left out of the records.
            TaConfigurationFile.Load(Write("config.json", "{ \"providers\": { \"InstalledApplications\": { \"includeSystemComponents\": false, \"defaultLoopingIntervalInMillSec\": 0 } } }"));
            // Removes Uninstall entries that earlier tests left in the shared store;
            // throwOnMissingSubKey false lets the first run pass when nothing is there yet.
            Registry.LocalMachine.DeleteSubKeyTree(Uninstall, false);
            Registry.Users.DeleteSubKeyTree(Sid, false);
            using (var logon = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI"))
                logon.SetValue("LastLoggedOnUserSID", Sid);
        }

        /// <summary>
        /// Writes text to a file in this test's folder and returns the full path, which the
        /// constructor passes on through environment variables.
        /// </summary>
        private string Write(string name, string text)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it, so calling this again on the same key adds or
        /// overwrites values.
        /// </summary>
        private static void Entry(RegistryKey root, string key, params (string Name, object Value)[] values)
        {
            using (var entry = root.CreateSubKey(key))
                foreach (var value in values)
                    entry.SetValue(value.Name, value.Value);
        }

        /// <summary>
        /// Runs one provider pass against the given state file and returns only what this pass
        /// handed to the collector.
        /// </summary>
        private static List<ApplicationsInstalledDataClass> Pass(ProviderStateFile state)
        {
            var collector = new RecordingCollector();
            new ApplicationsInstalledProvider().CollectNewDataClasses(state, collector);
            return collector.Records.Cast<ApplicationsInstalledDataClass>().ToList();
        }

        [Fact]
        public void UninstallEntriesBecomeRecordsAndARemovedOneIsMissing()
        {
            Entry(Registry.LocalMachine, Uninstall + "\\" + ProductCode, ("DisplayName", "Alpha Editor"), ("DisplayVersion", "4.2.0"),
                ("Publisher", "Alpha Ltd"), ("InstallDate", "20240131"), ("EstimatedSize", 2048), ("InstallLocation", @"C:\Program Files\Alpha\"));
            Entry(Registry.LocalMachine, Uninstall + "\\HiddenRuntime", ("DisplayName", "Hidden Runtime"), ("SystemComponent", 1));
            // Has no DisplayName, and the assertion below expects it to give no record.
            Entry(Registry.LocalMachine, Uninstall + "\\NoName", ("UninstallString", @"C:\Program Files\NoName\uninst.exe"));
            Entry(Registry.Users, Sid + "\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\BetaSync",
                ("DisplayName", "Beta Sync"), ("UninstallString", @"C:\Users\ana\AppData\Local\Beta\uninst.exe"));
            // The same state file serves both passes; the second pass compares against what the
            // first one saved.
            var state = new ProviderStateFile(Path.Combine(_folder, "State", "InstalledApplications.state"));

            var first = Pass(state);

            Assert.Equal(new[] { "Alpha Editor", "Beta Sync" }, first.Select(app => app.Name).OrderBy(name => name));
            var alpha = first.Single(app => app.Name == "Alpha Editor");
            // EstimatedSize 2048 comes back as Size 2.0 (2048 / 1024), and InstallDate "20240131"
            // is read as yyyyMMdd.
            Assert.Equal(("Machine", "Desktop", 5, 2.0, new DateTime(2024, 1, 31)), (alpha.InstallContext, alpha.AppType, alpha.InstallState, alpha.Size, alpha.InstallDate));
            var beta = first.Single(app => app.Name == "Beta Sync");
            // The install folder is the folder of the uninstall executable without a trailing
            // separator; Beta Sync is not in the MSI file, so its state is -1.
            Assert.Equal(("User", @"C:\Users\ana\AppData\Local\Beta", -1), (beta.InstallContext, beta.InstallFolder, beta.InstallState));

            // Removing only the user entry before the second pass makes Beta Sync the single gone
            // application.
            Registry.Users.DeleteSubKeyTree(Sid + "\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\BetaSync");
            var second = Pass(state);

            // Alpha Editor is reported again as detected, and Beta Sync, which the saved state
            // still lists, comes back marked missing.
            Assert.Equal(new[] { "Alpha Editor:detected", "Beta Sync:missing" }, second.Select(app => app.Name + ":" + app.Detected).OrderBy(text => text));
        }

        [Fact]
        public void StorePackagesOfTheUserGetResolvedNamesAndUnresolvedOnesAreDropped()
        {
            // The per-user package repository; the Packages, Families and ActivatableClassId keys
            // below all hang off the same package full name.
            const string repository = Sid + @"\Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository";
            const string notes = "Contoso.Notes_2.3.1.0_x64__8wekyb3d8bbwe";
            Entry(Registry.Users, repository + @"\Packages\" + notes, ("DisplayName", StoreName), ("PackageID", notes),
                ("PackageRootFolder", @"C:\Program Files\WindowsApps\" + notes));
            Entry(Registry.Users, repository + @"\Families\Contoso.Notes_8wekyb3d8bbwe\" + notes, ("InstallTime", 133500000000000000L));
            // Vendor comes from this ActivatableClassId value and not from the package name; the
            // assertion expects "Contoso".
            Entry(Registry.Users, Sid + @"\Software\Classes\Extensions\ContractId\Windows.Launch\PackageId\" + notes + @"\ActivatableClassId\App", ("Vendor", "Contoso"));
            // Its indirect name has no line in the resources file, so it cannot be resolved and
            // must not appear in the result.
            Entry(Registry.Users, repository + @"\Packages\Other.App_1.0.0.0_x64__abc", ("DisplayName", "@{Other.App_1.0.0.0_x64__abc?ms-resource://Other.App/Resources/Name}"),
                ("PackageRootFolder", @"C:\Program Files\WindowsApps\Other.App_1.0.0.0_x64__abc"));
            var manager = new SoftwarePackageManager();
            // The store walk runs only where the OS reports Win32NT, which Mono on Linux never does, and
            // Mono has no folder ACLs, so the exchange folder is made beforehand (an existing one is used as it is).
            Directory.CreateDirectory(Path.Combine(_folder, "ProviderData", "WinStoreApps_Temp"));
            // GetField returns null if the private field is renamed, and SetValue then throws, so
            // this line breaks with a rename.
            typeof(SoftwarePackageManager).GetField("_canCollectStoreApp", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, true);
            // The list is seeded with one desktop entry, which shows that FindStorePackages
            // appends to the list and keeps what is already in it.
            var apps = new List<ApplicationsInstalledDataClass> { new ApplicationsInstalledDataClass { Name = "Alpha Editor" } };

            manager.FindStorePackages(apps);

            var store = apps.Last();
            Assert.Equal(new[] { "Alpha Editor", "Contoso Notes" }, apps.Select(app => app.Name));
            // Only the date part of InstallDate is compared, so the time of day and the time-zone
            // offset of the stored install time do not matter.
            Assert.Equal(("Store", "User", "2.3.1.0", "Contoso", new DateTime(2024, 1, 17)), (store.AppType, store.InstallContext, store.Version, store.Vendor, store.InstallDate?.Date));
        }
    }
}
