/*
 * Reads installed-application entries from the Windows registry and turns each into an
 * ApplicationsInstalledDataClass appended to a caller-supplied list. Desktop programs come from
 * the machine-wide Uninstall key (64-bit and 32-bit views) and the interactive user's Uninstall
 * key under HKEY_USERS; store packages come from the user's AppModel package repository and are
 * collected only on OS versions the constructor detects as supporting them. Store packages whose
 * display name is a resource reference are queued in _winStoreAppsInstallData with their list
 * position. That queue is written as XML to a temporary folder, and a helper process run through
 * ProcessInfoUtils resolves the names. The resolved names are then written back by index, and the
 * queue and folder are cleared afterwards.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Xml;
using System.Diagnostics;
using System.Globalization;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.InteropServices;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using System.Text.RegularExpressions;
using System.Threading;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.ApplicationsInstalled.Util
{
    /// <summary>
    /// Every public entry point catches and logs its own failures, so a failed collection leaves
    /// the caller's list partly filled rather than throwing.
    /// </summary>
    internal class SoftwarePackageManager
    {
        #region GLOBAL_DECLARATION

        private static readonly ILog LOG = LogManager.GetLogger(typeof(SoftwarePackageManager));
        private static readonly IEventLog _logManager = EventLogManager.GetEventLogWrapper(typeof(SoftwarePackageManager));
        /// <summary>
        /// Fixed in the constructor from the OS version check; when false, FindStorePackages does
        /// nothing.
        /// </summary>
        private readonly bool _canCollectStoreApp;
        private readonly RegistryView _currentRegistryView;
        /// <summary>
        /// Null when the config key is absent, so store apps and desktop apps without EstimatedSize
        /// then report no size.
        /// </summary>
        private readonly int? _defaultStoreAppSize;
        private readonly TaConfigurationFile _taConfigInstance;

        private const string _uninstallRegeditKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string _storeAppRegeditKey = @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages";
        private const RegistryView _registryView32 = RegistryView.Registry32;
        private const RegistryView _registryView64 = RegistryView.Registry64;
        private const RegistryView _registryViewDefault = RegistryView.Default;
        private const string _storeAppType = "Store";
        private const string _desktopAppType = "Desktop";
        private const string _machineInstallContext = "Machine";
        private const string _userInstallContext = "User";
        private const string _winStoreAppFileName = "winStoreAppData";
        private const string _winStoreAppsXmlNode = "WinStoreAppsInstallData";
        /// <summary>
        /// Store apps whose names still need resolving; filled during collection and cleared at the
        /// end of FindStorePackages, so a later call starts empty.
        /// </summary>
        private List<WinStoreAppsInstallData> _winStoreAppsInstallData;

        private bool IsDataEncrypted
        {
            get { return true; }
        }

        /// <summary>
        /// The initializers on the readonly fields below are defaults; the constructor overwrites
        /// each one that has a config key with the configured value.
        /// </summary>
        private readonly bool _isProcessAsUser = true;
        private readonly bool _includeSystemComponents = true;
        private readonly string _currentUserSecurityId = string.Empty;
        private readonly bool _is64BitOperatingSystem = true;
        private readonly int _defaultStoreAppInstallState = (int)InstallStateEnum.Installed;
        /// <summary>
        /// Pause after each registry subkey; at 500 ms, an Uninstall key with 200 subkeys takes
        /// about 100 seconds to walk.
        /// </summary>
        private readonly int _defaultLoopingIntervalInMillSec = 500;
        private readonly bool _defaultCollectFrameworkApp = true;
        /// <summary>
        /// Exchange folder for the helper process; it is created on demand and deleted after each
        /// store-app run.
        /// </summary>
        private readonly string _appInstalledProviderDataPath = Path.Combine(TouchpointAnalyticsClientConstants.ProviderDataFolderPath, "WinStoreApps_Temp");
        /// <summary>
        /// Tried in order by ParseExact for the desktop InstallDate value.
        /// </summary>
        private readonly string[] _dateTimeFormats = new string[] { "yyyyMMdd", "yyyyddMM", "MM/dd/yyyy" };
        /// <summary>
        /// Fallback values used to derive an install folder when InstallLocation is empty; they are
        /// tried in this order.
        /// </summary>
        private readonly string[] _winAppInstallationPaths = new string[] { "UninstallString", "QuietUninstallString", "DisplayIcon" };

        #endregion GLOBAL_DECLARATION

        #region DLL_IMPORTS

        /// <summary>
        /// Windows Installer call that returns the state code of a product given its braced GUID.
        /// </summary>
        [DllImport("msi.dll", SetLastError = true)]
        public static extern int MsiQueryProductState(string product);

        #endregion DLL_IMPORTS

        #region BASE_METHODS

        /// <summary>
        /// The SID and the 64-bit flag are computed before the config is read, because registry
        /// paths and views depend on them and not on the config.
        /// </summary>
        internal SoftwarePackageManager()
        {
            _currentUserSecurityId = GetSecurityID();
            _is64BitOperatingSystem = Commons.Utils.SystemUtils.Is64BitOperatingSystem;
            _currentRegistryView = _is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            _canCollectStoreApp = CollectStoreAppForWindows8OrHigher();
            _taConfigInstance = TaConfigurationFile.Instance;
            _winStoreAppsInstallData = new List<WinStoreAppsInstallData>();
            // ReadBool and ReadInt return null for a missing key, and the ?? keeps the initializer
            // default; defaultStoreAppSize has no fallback and may stay null.
            _includeSystemComponents = _taConfigInstance.ReadBool("providers.InstalledApplications.includeSystemComponents") ?? _includeSystemComponents;
            _defaultStoreAppSize =  _taConfigInstance.ReadInt("providers.InstalledApplications.defaultStoreAppSize");
            _defaultStoreAppInstallState = _taConfigInstance.ReadInt("providers.InstalledApplications.defaultStoreAppInstallState") ?? _defaultStoreAppInstallState;
            _defaultLoopingIntervalInMillSec = _taConfigInstance.ReadInt("providers.InstalledApplications.defaultLoopingIntervalInMillSec") ?? _defaultLoopingIntervalInMillSec;
            _defaultCollectFrameworkApp = _taConfigInstance.ReadBool("providers.InstalledApplications.defaultCollectFrameworkApp") ?? _defaultCollectFrameworkApp;
            _isProcessAsUser = _taConfigInstance.ReadBool("providers.InstalledApplications.startProcessAsUser") ?? _isProcessAsUser;
        }

        #endregion BASE_METHODS

        #region STORE_APP_FUNCTION
        
        /// <summary>
        /// The order is fixed: registry collection first fills both the list and the name queue,
        /// the helper call resolves the queued names, then the queue is cleared.
        /// </summary>
        public void FindStorePackages(List<ApplicationsInstalledDataClass> installedApplications)
        {
            try
            {
                if (_canCollectStoreApp)
                {
                    // Store packages are read only for the interactive user, from
                    // HKEY_USERS\<SID>\..., with system components always included.
                    string path = string.Format("{0}\\{1}", _currentUserSecurityId, _storeAppRegeditKey);
                    GetPackagesInformation(installedApplications, RegistryHive.Users, RegistryView.Default, path, true, _userInstallContext, true);
                    try
                    {
                        InvokeProcInfoForWinStoreApps(installedApplications);
                    }
                    finally
                    {
                        // Cleared even when removing the exchange folder throws.
                        _winStoreAppsInstallData.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                string error = string.Format("Error while getting Store Package(s) Information.\nException : {0}", ex);
                LOG.Error(error);
            }

        }

        /// <summary>
        /// Serializes the pending name queue into XML text and writes it to filePath for the helper
        /// process to read; failures are logged and written to the event log rather than thrown.
        /// </summary>
        public void CreateWinStoreAppsFile(string filePath)
        {
            try
            {
                XmlSerializer serialize = new XmlSerializer(typeof(List<WinStoreAppsInstallData>));
                using (StringWriter fileWriter = new StringWriter())
                {
                    serialize.Serialize(fileWriter, _winStoreAppsInstallData);
                    FileSystemUtils.WriteLine(filePath, fileWriter.ToString(), false);
                }
            }
            catch (Exception ex)
            {
                string error = string.Format("Error while creating winStoreApp Information.\nException : {0}", ex);
                LOG.Error(error);
                _logManager.LogWindowsEventError(error, WindowsEventCodes.ERROR_2508_1Module);
            }

        }

        /// <summary>
        /// Writes resolved names back by the Index recorded at collection time, so the list must
        /// not be reordered or shrunk between collection and this call.
        /// </summary>
        public void InsertWinStoreAppsData(List<WinStoreAppsInstallData> winStoreAppsData, List<ApplicationsInstalledDataClass> installedApplications)
        {
            if (winStoreAppsData != null && winStoreAppsData.Count() > 0)
            {
                foreach (var item in winStoreAppsData)
                {
                    try
                    {                    
                        // Each item has its own try, so an out-of-range index is logged and
                        // skipped without stopping the remaining items.
                        installedApplications[item.Index].Name = item.DisplayName;
                    }catch(Exception ex)
                    {
                        LOG.Error("Failed to parse for Index="+item.Index +" with error "+ex.Message);
                    }
                }
            }
            // Runs after all names are assigned, so removals cannot shift the indexes used above;
            // store apps left without a resolved name are dropped here.
            installedApplications.RemoveAll(p => string.IsNullOrEmpty(p.Name));
        }

        /// <summary>
        /// Fills DisplayName on the queued entries from XML text, matching each queued
        /// ResourceString against the XML entries; returns false for empty text, fewer XML entries
        /// than queued items, or any failure.
        /// </summary>
        public bool CompareWinStoreAppsXmlFiles(string winStoreAppsXmlText)
        {
            bool result = true;
            try
            {
                if (!string.IsNullOrEmpty(winStoreAppsXmlText))
                {
                    XmlDocument dataFile = new XmlDocument();
                    dataFile.XmlResolver = null;
                    dataFile.LoadXml(winStoreAppsXmlText);
                    // The XML must hold at least as many entries as the queue; extra entries are
                    // allowed.
                    if (dataFile.GetElementsByTagName(_winStoreAppsXmlNode).Count >= _winStoreAppsInstallData.Count)
                    {
                        int i = 0;
                        Dictionary<string, string> resourceDetails = new Dictionary<string, string>();
                        XmlNodeList resourceNodes = dataFile.GetElementsByTagName(_winStoreAppsXmlNode);
                        for (; i < resourceNodes.Count; i++)
                        {
                            // Reads the second child element as the resource-string key and the
                            // third as the resolved name; a duplicate key makes Add throw, which
                            // the catch turns into false.
                            resourceDetails.Add(resourceNodes[i].ChildNodes[1].InnerText, resourceNodes[i].ChildNodes[2].InnerText);
                        }
                        foreach (var appData in _winStoreAppsInstallData)
                        {
                            // A resource string absent from the XML makes the indexer throw, which
                            // also ends in false; only a null value reaches the else branch.
                            var res = resourceDetails[appData.ResourceString];
                            if (res != null)
                                appData.DisplayName = res;
                            else
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                    else
                        result = false;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                LOG.Error("Failed to compare file " + winStoreAppsXmlText + " and WinStoreAppsData. Error " + ex.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Returns the exchange folder, or null if it cannot be created; an existing folder is
        /// returned unchanged, without touching its ACL.
        /// </summary>
        public DirectoryInfo CreateWinStoreAppFolderTemp()
        {
            try
            {
                DirectoryInfo directory = new DirectoryInfo(_appInstalledProviderDataPath);
                if (directory.Exists)
                    return directory;
                directory.Create();
                // When a SID is known, the user gets full control; NoPropagateInherit limits the
                // inherited rule to files and folders directly inside it.
                if (!string.IsNullOrEmpty(_currentUserSecurityId))
                {
                    DirectorySecurity dirSecurity = directory.GetAccessControl();
                    SecurityIdentifier securityIdentifier = new SecurityIdentifier(_currentUserSecurityId);
                    dirSecurity.AddAccessRule(new FileSystemAccessRule(securityIdentifier, FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
                    directory.SetAccessControl(dirSecurity);
                }
                return directory;
            }
            catch (Exception ex)
            {
                string error = "Failed to create the directory " + _appInstalledProviderDataPath + " with the error " + ex.Message;
                LOG.Error(error);
                _logManager.LogWindowsEventError(error, WindowsEventCodes.ERROR_2509_1Module);
                return null;
            }
        }

        /// <summary>
        /// Empties the folder's top-level files and then removes the folder itself.
        /// </summary>
        public void DeleteWinStoreAppFolderTemp()
        {
            var directory = new DirectoryInfo(_appInstalledProviderDataPath);
            if (directory.Exists)
            {
                foreach (var file in directory.GetFiles())
                {
                    if (file.Exists)
                        file.Delete();
                }
            }
            directory.Delete();
        }

        /// <summary>
        /// Runs the helper-process round trip for the queued store-app names and then applies the
        /// results to installedApplications.
        /// </summary>
        public void InvokeProcInfoForWinStoreApps(List<ApplicationsInstalledDataClass> installedApplications)
        {
            DirectoryInfo folderPath = CreateWinStoreAppFolderTemp();
            // Without the folder, the queued entries keep an empty Name; they are then left in the
            // list, because the RemoveAll in InsertWinStoreAppsData is not reached on this path.
            if (folderPath == null)
                return;
            // A GUID file name keeps the request file unique within the shared folder.
            var outFile = new FileInfo(Path.Combine(folderPath.FullName,Guid.NewGuid() + ".prc.tmp.del"));
            CreateWinStoreAppsFile(outFile.FullName);
            // The helper reads the request file and returns the resolved entries, which carry the
            // indexes written at collection time.
            var data = TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils.ProcessInfoUtils.GetWinStoreAppInfo(folderPath.FullName, outFile.FullName, _isProcessAsUser);
            // The request file is removed before the names are applied; a failed delete is only
            // logged, because the finally removes the folder anyway.
            if (outFile.Exists)
            {
                try
                {
                    outFile.Delete();
                }
                catch (Exception ex)
                {
                    LOG.Error("Failed to delete " + outFile.FullName + " with with error " + ex.Message);
                }
            }
            try
            {
                InsertWinStoreAppsData(data, installedApplications);
            }
            catch (Exception ex)
            {
                var error = "Failed to insert the data from " + outFile.FullName + ". Error " + ex.Message;
                LOG.Error(error);
                _logManager.LogWindowsEventError(error, WindowsEventCodes.ERROR_2510_1Module);
            }
            finally
            {
                // In a finally so the folder is removed even when applying the names fails.
                DeleteWinStoreAppFolderTemp();
            }
        }
        #endregion STORE_APP_FUNCTION

        #region FIND_WIN_NSTALLED_PACKAGES

        /// <summary>
        /// Reads the interactive user's own Uninstall key in the OS-native view; the entries are
        /// marked with the User install context.
        /// </summary>
        public void FindCurrentUserWinInstalledPackages(List<ApplicationsInstalledDataClass> installedApplications)
        {
            try
            {
                string path = string.Format("{0}\\{1}", _currentUserSecurityId, _uninstallRegeditKey);
                GetPackagesInformation(installedApplications, RegistryHive.Users, _currentRegistryView, path, _includeSystemComponents, _userInstallContext);
            }
            catch (Exception ex)
            {
                string error = string.Format("Error while getting Current-User Package(s) Information.\nException : {0}", ex);
                LOG.Error(error);
            }
        }

        /// <summary>
        /// On a 64-bit OS both registry views are read, the 64-bit view first; a 32-bit OS has only
        /// the 32-bit view.
        /// </summary>
        public void FindWinInstalledPackages(List<ApplicationsInstalledDataClass> installedApplications)
        {
            try
            {
                if (Commons.Utils.SystemUtils.Is64BitOperatingSystem)
                {
                    GetPackagesInformation(installedApplications, RegistryHive.LocalMachine, RegistryView.Registry64, _uninstallRegeditKey, _includeSystemComponents, _machineInstallContext);
                }
                GetPackagesInformation(installedApplications, RegistryHive.LocalMachine, RegistryView.Registry32, _uninstallRegeditKey, _includeSystemComponents, _machineInstallContext);
            }
            catch (Exception ex)
            {
                string error = string.Format("Error while getting FindPackagesInstalledPackages Package(s) Information.\nException : {0}", ex);
                LOG.Error(error);
            }
        }

        #endregion FIND_WIN_NSTALLED_PACKAGES

        #region BASE_METHOD

        /// <summary>
        /// Thin wrapper that only reorders arguments, putting isStoreApp last as an optional
        /// parameter.
        /// </summary>
        private void GetPackagesInformation(List<ApplicationsInstalledDataClass> installedApplications, RegistryHive registryHive, RegistryView registryView, string uninstallRegeditPath, bool includeSystemComponents, string installContext, bool isStoreApp = false)
        {
            ExtractPackageInfoFromRegedit(installedApplications, registryHive, registryView, uninstallRegeditPath, includeSystemComponents, isStoreApp, installContext);
        }

        /// <summary>
        /// Turns each subkey of the given path into at most one list entry; a null subkey list from
        /// RegistryUtils is treated as empty.
        /// </summary>
        private void ExtractPackageInfoFromRegedit(List<ApplicationsInstalledDataClass> installedApplications, RegistryHive registryHive, RegistryView registryView, string uninstallRegeditPath, bool includeSystemComponents, bool isStoreApp, string installContext)
        {
            IEnumerable<string> regeditKeyContent = RegistryUtils.GetSubKeyNames(registryHive, registryView, uninstallRegeditPath);

            foreach (string child in regeditKeyContent ?? Enumerable.Empty<string>())
            {
                var applicationRegeditKey = string.Format("{0}\\{1}", uninstallRegeditPath, child);
                using (RegistryUtils.OpenRegistry(registryHive, registryView, applicationRegeditKey))
                {
                    SetApplicationAttributes(installedApplications, registryHive, registryView, applicationRegeditKey, includeSystemComponents, isStoreApp, installContext);
                }
                // Throttles the walk with one pause per subkey, whether or not that subkey
                // produced an entry.
                Thread.Sleep(_defaultLoopingIntervalInMillSec);
            }
        }

        /// <summary>
        /// Builds one entry from one registry key and appends it only after every attribute is
        /// collected, so a failure never leaves a half-filled entry in the list.
        /// </summary>
        private void SetApplicationAttributes(List<ApplicationsInstalledDataClass> installedApplications, RegistryHive registryHive, RegistryView registryView, string applicationRegeditKey, bool includeSystemComponents, bool isStoreApp, string installContext)
        {
            if (!string.IsNullOrEmpty(applicationRegeditKey))
            {
                RegistryKey registryKey = null;
                ApplicationsInstalledDataClass applicationsInstalled = null;
                int winStoreAppIndex = 0;
                try
                {
                    registryKey = RegistryUtils.OpenRegistry(registryHive, registryView, applicationRegeditKey);
                    // Keys with no values, and system components when these are excluded, are
                    // skipped without creating an entry.
                    if (registryKey != null && registryKey.ValueCount > 0 && GetPackageNotSystemComponent(registryKey, includeSystemComponents))
                    {
                        applicationsInstalled = new ApplicationsInstalledDataClass();
                        if (isStoreApp)
                        {
                            // The entry's future position is the current count, because the Add
                            // below places it at the end; with 40 entries already present, the
                            // store app becomes index 40.
                            winStoreAppIndex = installedApplications.Count();
                            CollectStoreAppInfo(applicationsInstalled, ref registryKey, installContext, winStoreAppIndex);
                        }
                        else
                        {
                            CollectWindowsApplicationInfo(applicationsInstalled, ref registryKey, installContext);
                        }
                        // Stamps the time of collection, not the time of install.
                        applicationsInstalled.DateTime = DateTime.Now;
                        installedApplications.Add(applicationsInstalled);
                    }
                }
                catch (Exception ex)
                {
                    // A throw from any collector, such as a missing name or folder, lands here:
                    // the entry is skipped and the error is logged at Info level.
                    LOG.Info(ex);
                }
                finally
                {
                    if (registryKey != null) registryKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns true when an entry may be listed: every entry passes when system components are
        /// included; otherwise only a SystemComponent value of 1 excludes it, and an absent value
        /// counts as 0.
        /// </summary>
        private static bool GetPackageNotSystemComponent(RegistryKey registryKey, bool includeSystemComponents)
        {
            if (includeSystemComponents)
            {
                return true;
            }
            return (((int)(registryKey.GetValue("SystemComponent") ?? 0)) != 1 );
        }

        #endregion BASE_METHOD

        #region STORE_APP

        /// <summary>
        /// Fills a store-app entry; a missing PackageRootFolder or display name throws, so the
        /// caller drops the package.
        /// </summary>
        private void CollectStoreAppInfo(ApplicationsInstalledDataClass applicationsInstalled, ref RegistryKey registryKey, string installContext, int winStoreAppIndex)
        {
            try
            {
                applicationsInstalled.InstallFolder = RegistryUtils.ReadValue(registryKey, "PackageRootFolder");
                if (string.IsNullOrEmpty(applicationsInstalled.InstallFolder))
                    throw new Exception("Store App InstallFolder is 'NULL/Empty'");

                var winAppDisplayName = string.Empty;
                winAppDisplayName = GetStoreAppDisplayName(registryKey, "DisplayName");                          
                // When the helper reports the name as a resource reference, the entry keeps no
                // Name for now and is queued under its list index; otherwise the raw registry name
                // is used directly.
                if (StoreAppHelper.GetWinStoreAppsResourceString(winAppDisplayName, applicationsInstalled.InstallFolder))
                {
                    var pendingStoreApp = new WinStoreAppsInstallData();
                    pendingStoreApp.Index = winStoreAppIndex;
                    pendingStoreApp.ResourceString = winAppDisplayName;
                    pendingStoreApp.DisplayName = String.Empty;
                    _winStoreAppsInstallData.Add(pendingStoreApp);
                }
                else
                {
                    applicationsInstalled.Name = winAppDisplayName;
                }
                string vendor, version;
                DateTime? installDate;
                // Failures here are only logged, leaving the vendor and version empty and the
                // install date null.
                GetStoreAppPackageDetails(registryKey, out vendor, out version, out installDate);
                applicationsInstalled.Version = !string.IsNullOrEmpty(version) ? version : String.Empty;
                applicationsInstalled.Vendor = !string.IsNullOrEmpty(vendor) ? vendor : string.Empty;
                applicationsInstalled.InstallDate = installDate;
                // Store apps get the configured default state and size instead of values read per
                // package.
                applicationsInstalled.InstallState = _defaultStoreAppInstallState;
                applicationsInstalled.Size = _defaultStoreAppSize;
                applicationsInstalled.AppType = _storeAppType;
                applicationsInstalled.InstallContext = installContext;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Derives vendor, version and install date from the PackageID value; a missing ID is
        /// logged and leaves the defaults.
        /// </summary>
        private void GetStoreAppPackageDetails(RegistryKey registryKey, out string vendor, out string version, out DateTime? installDate)
        {
            string packageID = string.Empty;
            vendor = string.Empty;
            version = string.Empty;
            installDate = null;
            try
            {
                packageID = RegistryUtils.ReadValue(registryKey, "PackageID");
                if (!string.IsNullOrEmpty(packageID))
                {
                    vendor = GetStoreAppVendorName(packageID);
                    version = GetStoreAppVersion(packageID);
                    installDate = GetStoreAppInstallDate(packageID);
                }
                else
                {
                    throw new Exception("No Package-ID found");
                }
            }
            catch (Exception ex)
            {
                LOG.Info(string.Format("Error While fetching 'Vendor-Name', 'App-Version'. 'App-InstallDate' of Store APP for Package-ID : '{0}'\nException : {1}", packageID, ex));
            }
        }

        /// <summary>
        /// Walks the subkeys under the package's Windows.Launch ActivatableClassId key and returns
        /// the first non-empty Vendor value found; it returns an empty string when there are none.
        /// </summary>
        private string GetStoreAppVendorName(string packageID, string propertyName = "Vendor")
        {
            RegistryKey registryKey = null;
            string winAppPublisher = string.Empty;
            try
            {

                string vendorKey = _currentUserSecurityId + "\\Software\\Classes\\Extensions\\ContractId\\Windows.Launch\\PackageId\\" + packageID + "\\ActivatableClassId";
                registryKey = RegistryUtils.OpenRegistry(RegistryHive.Users, RegistryView.Default, vendorKey);
                string[] subKeys = RegistryUtils.GetSubKeyNames(registryKey);
                if (subKeys != null && subKeys.Count() > 0)
                {
                    foreach (var item in subKeys)
                    {
                        registryKey?.Dispose();
                        registryKey = RegistryUtils.OpenRegistry(RegistryHive.Users, RegistryView.Default, vendorKey + "\\" + item);
                        winAppPublisher = RegistryUtils.ReadValue(registryKey, propertyName);
                        if (!string.IsNullOrEmpty(winAppPublisher))
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // These throws only route to the log below; the caller still gets an empty
                    // string.
                    throw new Exception("No Sub-key found to get Vendor Info.");
                }
                if (string.IsNullOrEmpty(winAppPublisher))
                {
                    throw new Exception("No Vendor-Info found.");
                }

            }
            catch (Exception ex)
            {
                LOG.Info(string.Format("Error while getting Vendor Name for Package-ID {0}.\nException : {1}", packageID, ex));
            }
            finally
            {
                if (registryKey != null) registryKey.Dispose();
            }
            return winAppPublisher;
        }

        /// <summary>
        /// Reads InstallTime from the package family's repository key; it returns null when the
        /// value is missing, zero or unreadable.
        /// </summary>
        private DateTime? GetStoreAppInstallDate(string packageID)
        {
            RegistryKey registryKey = null;
            try
            {
                var packageIdsplit = packageID.Split('_');
                string packageFamilyName = packageIdsplit.First() + "_" + packageIdsplit.Last();
                string installTimeKey = _currentUserSecurityId + "\\Software\\Classes\\Local Settings\\Software\\Microsoft\\Windows\\CurrentVersion\\AppModel\\Repository\\Families\\" + packageFamilyName + "\\" + packageID;
                registryKey = RegistryUtils.OpenRegistry(RegistryHive.Users, RegistryView.Default, installTimeKey);
                Int64 installTime = RegistryUtils.ReadValue<Int64>(registryKey, "InstallTime");
                if (installTime > 0)
                {
                    DateTime time = new DateTime(1601, 1, 1, 0, 0, 0, 0);
                    // InstallTime counts 100 ns ticks since 1601-01-01, and adding that base's
                    // Ticks converts it to a DateTime; the result's Kind is left unspecified.
                    return new DateTime(installTime + time.Ticks);
                }
                else
                {
                    throw new Exception("No Install Date Found at path '" + Convert.ToString(registryKey) + "'");
                }
            }
            catch (Exception ex)
            {
                LOG.Info(ex);
            }
            finally
            {
                if (registryKey != null) registryKey.Dispose();
            }
            return null;
        }

        private string GetStoreAppVersion(string packageID)
        {
            string appVersion = string.Empty;   
            try
            {                     
                    appVersion = packageID.Split('_')[1];           
            }
            catch (Exception ex)
            {
                LOG.Info(string.Format("Error while fetching Version from package-id {0}\nException : {1}",packageID,ex));
            }
            return appVersion;
        }

        private string GetStoreAppDisplayName(RegistryKey registryKey, string propertyName) 
        {

            string displayName = string.Empty;
            try
            {
                // When framework collection is disabled, a framework package keeps an empty name,
                // which throws below and so drops the package.
                if (_defaultCollectFrameworkApp || !GetPackageIsFrameWork(registryKey, "Framework"))
                    displayName = RegistryUtils.ReadValue(registryKey, propertyName);
                if (string.IsNullOrEmpty(displayName))
                    throw new Exception("Display Name is 'NULL'");                
            }
            catch
            {
                throw;
            }
            return displayName;
        }

        /// <summary>
        /// Any non-zero value of the named DWORD counts as true.
        /// </summary>
        private bool GetPackageIsFrameWork(RegistryKey registryKey, string propertyName)
        {
            return Convert.ToBoolean(RegistryUtils.ReadValue<int>(registryKey, propertyName));
        }

        /// <summary>
        /// EstimatedSize is read in KB and converted to MB by FileSizeConvertor; when it is absent,
        /// the configured default store-app size is used, and any error leaves the size null.
        /// </summary>
        private double? GetWinApplicationPackageSize(RegistryKey registryKey, string propertyName)
        {
            double? appSize = null;
            try
            {
                int? estimatedSize = RegistryUtils.ReadValue<int?>(registryKey, propertyName);
                appSize = estimatedSize != null ? (double?)FileSizeConvertor.ConvertKbToMb(estimatedSize.Value) : _defaultStoreAppSize;
            }
            catch { 
                /*Size not found is not exception */ 
            }
            return appSize;
        }
        #endregion STORE_APP

        #region WIN_APPLICATION

        /// <summary>
        /// Only the display name is mandatory: its getter throws, while every other getter swallows
        /// its errors and returns empty or null.
        /// </summary>
        private void CollectWindowsApplicationInfo(ApplicationsInstalledDataClass applicationsInstalled, ref RegistryKey registryKey, string installContext)
        {
            try
            {
                applicationsInstalled.Name = GetWinApplicationDisplayName(registryKey, "DisplayName");
                applicationsInstalled.InstallDate = GetWinApplicationInstallDate(ref registryKey, "InstallDate");
                applicationsInstalled.InstallFolder = GetWinApplicationInstallLocation(ref registryKey, "InstallLocation");
                applicationsInstalled.Version = GetWinApplicationVersion(ref registryKey, "DisplayVersion");
                applicationsInstalled.Vendor = GetWinApplicationVendor(ref registryKey, "Publisher");
                // The key's full name is passed so the last path segment can be tested as an MSI
                // product code.
                applicationsInstalled.InstallState = GetWinApplicationInstallState(registryKey.ToString());
                applicationsInstalled.Size = GetWinApplicationPackageSize(registryKey, "EstimatedSize");
                applicationsInstalled.AppType = _desktopAppType;
                applicationsInstalled.InstallContext = installContext;               
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// An empty value or a value matching none of the formats yields null; an eight-digit value
        /// whose middle pair exceeds 12 fails yyyyMMdd and is then tried as yyyyddMM.
        /// </summary>
        private DateTime? GetWinApplicationInstallDate(ref RegistryKey registryKey, string propertyName)
        {
            DateTime? applicationInstallDate = null;
            try
            {      
                string date = RegistryUtils.ReadValue(registryKey, propertyName);
                applicationInstallDate = string.IsNullOrEmpty(date) ? (DateTime?)null : DateTime.ParseExact(date, _dateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);               
            }
            catch
            {
            }            
            return applicationInstallDate;
        }

        private string GetWinApplicationDisplayName(RegistryKey registryKey, string propertyName)
        {
            string name = string.Empty;
            try
            {
                name = RegistryUtils.ReadValue(registryKey, propertyName);
                if (string.IsNullOrEmpty(name))
                {
                    throw new Exception("No Display Name Found.");
                }
            }
            catch
            {
                throw;
            }

            // Registry strings can carry embedded null characters; only the text before the first
            // one is kept.
            return name.Split('\0').FirstOrDefault();
        }

        /// <summary>
        /// Uses InstallLocation when it is present; otherwise it takes the folder part of the first
        /// fallback value that holds a path.
        /// </summary>
        private string GetWinApplicationInstallLocation(ref RegistryKey registryKey, string propertyName)
        {
            string installLocation = null;
            installLocation = RegistryUtils.ReadValue(registryKey, propertyName);
            if (!String.IsNullOrEmpty(installLocation))
                return installLocation.Split('\0').FirstOrDefault();

            foreach (string property in _winAppInstallationPaths)
            {
                try
                {
                    installLocation = RegistryUtils.ReadValue(registryKey, property);
                    if (String.IsNullOrEmpty(installLocation))
                        continue;

                    installLocation = installLocation.Substring(0, installLocation.LastIndexOf("\\"));
                    break;
                }
                catch
                {
                    continue;
                }
            }
            return installLocation;
        }

        /// <summary>
        /// Returns the text before the last backslash of the named value, or that value unchanged
        /// when it is null or empty.
        /// </summary>
        private static string GetInstallPath(ref RegistryKey registryKey, string propertyName)
        {
            string installLocation = null;
            installLocation = RegistryUtils.ReadValue(registryKey, propertyName);
            if (!String.IsNullOrEmpty(installLocation))
                return installLocation.Substring(0, installLocation.LastIndexOf("\\"));
            return installLocation;
        }

        private string GetWinApplicationVersion(ref RegistryKey registryKey, string propertyName)
        {
            string version = string.Empty;
            try
            {
                version = RegistryUtils.ReadValue(registryKey, propertyName);
                version = string.IsNullOrEmpty(version) ? string.Empty : version.Split('\0').FirstOrDefault();
            }
            catch { }
            return version;
        }

        private string GetWinApplicationVendor(ref RegistryKey registryKey, string propertyName)
        {
            string vendor = string.Empty;
            try
            {
                vendor = RegistryUtils.ReadValue(registryKey, propertyName);
                vendor = string.IsNullOrEmpty(vendor) ? string.Empty : vendor.Split('\0').FirstOrDefault();
            }
            catch { /*failed to Get Publisher */ }
            return vendor;
        }

        /// <summary>
        /// Returns Unknown_Package's numeric value unless the key name after the last backslash
        /// parses as a GUID, in which case it returns the Windows Installer state for that product.
        /// </summary>
        private int GetWinApplicationInstallState(string productId)
        {

            // GetHashCode on an enum returns its underlying integer value.
            int productState = InstallStateEnum.Unknown_Package.GetHashCode();
            try
            {
                if (!string.IsNullOrEmpty(productId))
                {
                    var lastIndex = productId.LastIndexOf("\\");
                    Guid result;
                    // Guid.TryParse accepts the braced form used for MSI product-code key names,
                    // and ToString("B") restores the braces that MsiQueryProductState expects.
                    if (lastIndex > 0 && Guid.TryParse(productId.Substring(lastIndex + 1, productId.Length - lastIndex - 1), out result))
                    {
                        productState = MsiQueryProductState(result.ToString("B"));
                    } 
                }
            }
            catch { }
            return productState; 
        }

        #endregion WIN_APPLICATION

        #region CHECK_ENVIRONMENT

        /// <summary>
        /// The SID of the interactive user prefixes every HKEY_USERS path in this class; an empty
        /// result is reported as a warning only.
        /// </summary>
        private string GetSecurityID()
        {
            string currentUserSecurityId = TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils.InteractiveProcess.GetSid();
            if (string.IsNullOrEmpty(currentUserSecurityId))
            {
                var error = "Unable to Get Security-ID while collecting Installed Application Data.";
                LOG.Warn(error);
                _logManager.LogWindowsEventWarning(error, WindowsEventCodes.ERROR_2506_1Module);
            }
            return currentUserSecurityId;
        }

        /// <summary>
        /// Returns true only when the WMI OS version contains 6.2, 6.3, or a two-digit number
        /// starting with 1 followed by a dot, such as 10.0.x.
        /// </summary>
        private bool CollectStoreAppForWindows8OrHigher()
        {
            try
            {
                if (Environment.OSVersion.Platform.Equals(PlatformID.Win32NT))
                {
                    string osVersion = string.Empty;
                    osVersion = WmiUtils.GetSingleWmiValue<string>("Win32_OperatingSystem", "Version");
                    // The patterns are unanchored, so each one matches anywhere in the version
                    // string.
                    Regex windows_8_0_Device = new Regex(@"[6][.][2]");
                    if (windows_8_0_Device.Match(osVersion).Success)
                    {
                        LOG.Debug(string.Format("Device OS OSDescription \"{0}\"", osVersion));
                        return true;
                    }
                    Regex windows_81_Device = new Regex(@"[6][.][3]");
                    if (windows_81_Device.Match(osVersion).Success)
                    {
                        LOG.Debug(string.Format("Device OS OSDescription \"{0}\"", osVersion));
                        return true;
                    }
                    Regex windows_10_Device = new Regex(@"[1][0-9][.]");
                    if (windows_10_Device.Match(osVersion).Success)
                    {
                        LOG.Debug(string.Format("Device OS OSDescription \"{0}\"", osVersion));
                        return true;
                    }
                    LOG.Debug(string.Format("Device OS OSDescription \"{0}\"", osVersion));
                }
            }
            catch(Exception ex)
            {
               // A failed WMI query disables store-app collection for this instance, because the
               // method then returns false.
               var error = "Unable to Get Version from Win32_OperatingSystem WMI-Call";
               LOG.Warn(error +"\nException : "+ex.Message);
               EventLogUtils.WriteEntryInEvents(error, EventLogEntryType.Warning, WindowsEventCodes.ERROR_2507_1Module);
            }
            return false;
        }

        #endregion CHECK_ENVIRONMENT
    }
}
