/*
 * Collection runs from CollectNewDataClasses through GetNVMEData, which stops early with null
 * unless the OS version check, the helper path lookup and the signature check all pass.
 * GetNVMECapacity then walks every Win32_DiskDrive row and calls the native export once per read
 * through GetNVMEDriverData, which loads and frees the library on each call. It holds no mutable
 * state between calls: retry counts and intervals are re-read from configuration for each drive,
 * and all values live in locals. Both retry loops block the calling thread with Thread.Sleep, so
 * one collection can take minutes on a slow or partly answering drive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.NVME;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.NVME
{
    public class NVMEProvider : Commons.Provider
    {
        /// <summary>
        /// Bytes per mebibyte (1024 * 1024), used to turn the WMI byte counts into whole megabytes.
        /// </summary>
        private const long OneMb = 1048576L;

        /// <summary>
        /// WMI class name.
        /// </summary>
        private const string Win32_DiskDrive = "Win32_DiskDrive";

        /// <summary>
        /// WMI class name.
        /// </summary>
        private const string Win32_DiskDriveToDiskPartition = "Win32_DiskDriveToDiskPartition";

        /// <summary>
        /// WMI class name.
        /// </summary>
        private const string Win32_LogicalDiskToPartition = "Win32_LogicalDiskToPartition";

        // Retry number when nvme command returns 0
        private const int LoopRetryCount = 3;

        /// <summary>
        /// Default wait between retries, 30 seconds; with the default of 3 retries one loop can add
        /// up to 90 seconds per drive.
        /// </summary>
        private const int LoopIntervalInMS = 30000;

        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(NVMEProvider));

        /// <summary>
        /// Kernel32 imports used to load the helper by full path, resolve its export by name and
        /// release it after each call.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(String dllToLoad);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Must match the native export exactly: cdecl calling convention, a BSTR return value and
        /// a BSTR out parameter for the error text, with the health record filled in place through
        /// the ref argument.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private delegate string GetNvmeHealthDataSource(
            string driveName,
            [MarshalAs(UnmanagedType.BStr)] out string error,
            ref NVMEHealth nvmeHealth);

        /// <summary>
        /// Queries WMI for the OS version string and reports true when it contains a "1", another
        /// digit and a dot, so "10.0.19045" passes and "6.3.9600" does not.
        /// </summary>
        private bool IsOsWindows10OrHigher
        {
            get
            {
                string osVersion = string.Empty;
                ProviderDataQuery osVersionQuery = new ProviderDataQuery("SELECT Version FROM Win32_OperatingSystem");
                // If WMI returns several rows the last Version read wins; with no rows the string
                // stays empty and the check fails.
                while (osVersionQuery.MoveNext())
                {
                    osVersion = osVersionQuery.ReadString("Version");
                }

                Regex regex = new Regex("[1][0-9][.]");
                if (regex.Match(osVersion).Success)
                {
                    LOG.Debug($"Device OS OSDescription \"{osVersion}\"");
                    return true;
                }

                LOG.Debug($"Device OS OSDescription \"{osVersion}\"");

                return false;
            }
        }

        /// <summary>
        /// Find nvmeHealthInfo dll which are having the code to get the nvme capacity and return the path.
        /// </summary>
        /// <returns>path of dll containing method to get nvme health data.</returns>
        private string GetNVMEHealthInfoDllPath()
        {
            string nvmeHealthInfoDllPath = string.Empty;
            // The bitness of the OS picks both the subfolder and the file suffix, e.g. on 64-bit
            // Windows: ProviderDataSourceFolder\x64\NVMEHealthInfox64.dll.
            string platformtype = Environment.Is64BitOperatingSystem ? "x64" : "Win32";
            string nvmeDllName = "\\NVMEHealthInfo" + platformtype + ".dll";
            string nvmeDllDirPath = ProviderDataSourceFolder + "\\" + platformtype;
            try
            {
                // Returns an empty string when the folder or file is missing or the lookup throws;
                // GetNVMEData treats empty as "skip collection".
                if (Directory.Exists(nvmeDllDirPath))
                {
                    string fullPath = nvmeDllDirPath + nvmeDllName;
                    if (File.Exists(fullPath))
                    {
                        LOG.Debug($"{nvmeDllName} found at path {fullPath} ");
                        nvmeHealthInfoDllPath = fullPath;
                    }
                    else
                    {
                        LOG.Debug($"No {nvmeDllName} found at path {fullPath} ");
                    }
                }
                else
                {
                    LOG.Debug("No Folder found at path : " + nvmeDllDirPath);
                }
            }
            catch (Exception e)
            {
                string errorMessage = "Error while fetching " + nvmeDllDirPath + nvmeDllName + " Path : " + e.Message;
                LOG.Error(errorMessage, e);
                Commons.Utils.EventLogUtils.WriteEntryInEvents(errorMessage, EventLogEntryType.Warning, WindowsEventCodes.DataProviderEventLogDetailedError);
            }

            return nvmeHealthInfoDllPath;
        }

        /// <summary>
        /// Call method from dll file which is having code to get the nvme data.
        /// </summary>
        /// <param name="driveName"></param>
        /// <param name="errorString"></param>
        /// <param name="nvmeHealthInfoDllPath"></param>
        /// <returns>NVMEHealth object, data fetched from dll file.</returns>
        private NVMEHealth GetNVMEDriverData(string driveName, out string errorString, string nvmeHealthInfoDllPath)
        {
            // Call some not managed dll file
            NVMEHealth nvmeHealth = new NVMEHealth();
            string errorStr = string.Empty;
            try
            {
                // LoadLibrary yields IntPtr.Zero on failure; the method then returns the untouched
                // default record, whose DRIVEFOUND the caller tests before using any field.
                IntPtr handle = LoadLibrary(nvmeHealthInfoDllPath);
                if (handle != IntPtr.Zero)
                {
                    LOG.Debug($"Dll loaded successfully at path {nvmeHealthInfoDllPath} ");
                    IntPtr fp = GetProcAddress(handle, "GetNvmeHealthDataSource");
                    // The raw export address is wrapped in the cdecl delegate declared above so
                    // the runtime marshals the string arguments and the BSTR results.
                    GetNvmeHealthDataSource getNvmeHealthDataSource = (GetNvmeHealthDataSource)Marshal.GetDelegateForFunctionPointer(fp, typeof(GetNvmeHealthDataSource));
                    getNvmeHealthDataSource(driveName, out errorStr, ref nvmeHealth);
                    // Freeing after every call means each drive read, including each retry, loads
                    // the library afresh.
                    bool freed = FreeLibrary(handle);
                    LOG.Debug("Free Libarry function retuned " + freed);
                }
                else
                {
                    LOG.Debug($"Dll not loaded successfully at path {nvmeHealthInfoDllPath} ");
                }
            }
            catch (Exception e)
            {
                LOG.Error(e.Message);
            }
            // Exceptions are only logged, so the caller always gets a record and an error string,
            // possibly empty.
            errorString = errorStr;
            return nvmeHealth;
        }

        /// <summary>
        ///  Util function to add nvme nvmedataclass to list.
        /// </summary>
        /// <param name="errorValue"></param>
        /// <param name="nvmeHealthInfoDllPath"></param>
        /// <returns></returns>
        private List<NVMEDataClass> GetNVMECapacity(out string errorValue, string nvmeHealthInfoDllPath)
        {
            NVMEDataClass nvmeData = null;
            List<NVMEDataClass> diskData = new List<NVMEDataClass>();
            errorValue = string.Empty;
            string error;
            var diskQuery = new ProviderDataQuery($"select * from {Win32_DiskDrive}");
            string diskDrive = string.Empty;
            // Each row is one physical disk; DeviceID (a path like \\.\PHYSICALDRIVE0) is the name
            // handed to the native helper.
            while (diskQuery.MoveNext())
            {
                diskDrive = diskQuery.ReadString("DeviceID");
                if (string.IsNullOrWhiteSpace(diskDrive))
                {
                    continue;
                }

                NVMEHealth nvmeHealth = GetNVMEDriverData(diskDrive, out error, nvmeHealthInfoDllPath);

                // Error texts from every drive are appended without a separator into one string
                // that GetNVMEData logs as a warning.
                errorValue += error;

                // Only drives the helper recognises produce a record; others are logged and
                // skipped.
                if (Convert.ToBoolean(nvmeHealth.DRIVEFOUND))
                {
                    int capacityThreshold = 0;
                    uint diskUnitRead = 0;
                    uint hostRead = 0;
                    int powerOnHrs = 0;

                    // Configuration values override the constants; a missing key falls back to 3
                    // retries and 30000 ms.
                    int retriesLeftInput = TaConfigurationFile.Instance.ReadInt("providers.NVME.loopRetryCount") ?? LoopRetryCount;
                    int intervalInputInMS = TaConfigurationFile.Instance.ReadInt("providers.NVME.loopIntervalInMS") ?? LoopIntervalInMS;
                    try
                    {
                        // Retries until the capacity threshold, data units read, host reads and
                        // power-on hours are all positive, or retries run out.
                        while (true)
                        {
                            // A positive value from any earlier read is kept when a later read
                            // returns 0. Example: first read has hours 0 and the rest positive;
                            // after a 30 s sleep the re-read gives hours 1200, and the loop
                            // breaks.
                            capacityThreshold = nvmeHealth.CAPACITYTHRESHOLD > 0 ? nvmeHealth.CAPACITYTHRESHOLD : capacityThreshold;
                            diskUnitRead = nvmeHealth.DATAUNITREAD > 0 ? nvmeHealth.DATAUNITREAD : diskUnitRead;
                            hostRead = nvmeHealth.HOSTREAD > 0 ? nvmeHealth.HOSTREAD : hostRead;
                            powerOnHrs = nvmeHealth.POWERONHOURS > 0 ? nvmeHealth.POWERONHOURS : powerOnHrs;

                            if (capacityThreshold > 0 && diskUnitRead > 0 && hostRead > 0 && powerOnHrs > 0)
                            {
                                break;
                            }

                            if (retriesLeftInput <= 0)
                            {
                                break;
                            }

                            retriesLeftInput--;
                            Thread.Sleep(intervalInputInMS);
                            // The whole record is replaced by the re-read, so every other field
                            // comes from the last read while these four keep their latest positive
                            // values.
                            nvmeHealth = GetNVMEDriverData(diskDrive, out error, nvmeHealthInfoDllPath);
                        }

                        // Writes the retained values back so the mapping below sees them even when
                        // the final read returned 0 for some.
                        nvmeHealth.CAPACITYTHRESHOLD = capacityThreshold;
                        nvmeHealth.DATAUNITREAD = diskUnitRead;
                        nvmeHealth.HOSTREAD = hostRead;
                        nvmeHealth.POWERONHOURS = powerOnHrs;
                    }
                    catch (Exception exc)
                    {
                        string errorMessage = "Error while fetching NVME Data: " + exc.Message;
                        LOG.Error(errorMessage, exc);
                        Commons.Utils.EventLogUtils.WriteEntryInEvents(errorMessage, EventLogEntryType.Warning, WindowsEventCodes.DataProviderEventLogDetailedError);
                    }

                    LOG.Debug($"{Name} drive found at : " + diskDrive);

                    // Free and total space are summed over every logical disk on this drive's
                    // partitions, in bytes, then turned into megabytes.
                    ulong free = 0;
                    ulong size = 0;
                    double totalSize = 0;
                    double freeSpace = 0;
                    // freeSpaceDone and totalSizeDone stop further accumulation of free and total
                    // bytes once each has a result, so a retry pass does not add the same volumes
                    // twice.
                    var freeSpaceDone = false;
                    var totalSizeDone = false;
                    var retriesLeftResult = TaConfigurationFile.Instance.ReadInt("providers.NVME.loopRetryCount") ?? LoopRetryCount;
                    var intervalInMS = TaConfigurationFile.Instance.ReadInt("providers.NVME.loopIntervalInMS") ?? LoopIntervalInMS;
                    try
                    {
                        while (true)
                        {
                            // WMI association query from this physical disk to its
                            // Win32_DiskPartition instances.
                            var partitionQuery = new ProviderDataQuery($"associators of {{Win32_DiskDrive.DeviceID='{diskDrive}'}} where AssocClass = {Win32_DiskDriveToDiskPartition}");
                            while (partitionQuery.MoveNext())
                            {
                                // Builds the list of partition object paths that appear as
                                // Antecedent in Win32_LogicalDiskToPartition; the list is rebuilt
                                // for every partition.
                                List<string> relativePaths = GenerateRelativePaths(Win32_LogicalDiskToPartition);
                                foreach (string logicalPath in relativePaths)
                                {
                                    // Matches by substring: a partition named "Disk #0, Partition
                                    // #1" selects the path Win32_DiskPartition.DeviceID="Disk #0,
                                    // Partition #1".
                                    if (!logicalPath.Contains(partitionQuery.ReadString("Name")))
                                    {
                                        continue;
                                    }

                                    // Follows the partition to its logical disks (drive letters),
                                    // which carry FreeSpace and Size.
                                    var queryLogical = new ProviderDataQuery(
                                        $"associators of {{{logicalPath}}} where AssocClass = {Win32_LogicalDiskToPartition}");

                                    while (queryLogical.MoveNext())
                                    {
                                        if (!freeSpaceDone)
                                        {
                                            free += queryLogical.ReadUlong("FreeSpace");
                                        }

                                        if (!totalSizeDone)
                                        {
                                            size += queryLogical.ReadUlong("Size");
                                        }
                                    }
                                }
                            }

                            // Converts only while still zero. Example: 3,145,728 bytes / 1,048,576
                            // gives 3 MB, rounded to a whole number.
                            if (freeSpace == 0)
                            {
                                freeSpace = Math.Round(free / (double)OneMb, 0);
                            }

                            if (totalSize == 0)
                            {
                                totalSize = Math.Round(size / (double)OneMb, 0);
                            }

                            // freeSpace is never negative, so freeSpaceDone becomes true after the
                            // first pass; totalSizeDone needs a positive total, so a drive with no
                            // lettered volume keeps retrying until retries run out.
                            freeSpaceDone = freeSpaceDone || freeSpace >= 0;
                            totalSizeDone = totalSizeDone || totalSize > 0;

                            if ((freeSpaceDone && totalSizeDone) || retriesLeftResult <= 0)
                            {
                                break;
                            }

                            retriesLeftResult--;
                            Thread.Sleep(intervalInMS);
                        }
                    }
                    catch (Exception exc)
                    {
                        string errorMessage = "Error while fetching NVME Data: " + exc.Message;
                        LOG.Error(errorMessage, exc);
                        Commons.Utils.EventLogUtils.WriteEntryInEvents(errorMessage, EventLogEntryType.Warning, WindowsEventCodes.DataProviderEventLogDetailedError);
                    }

                    // Maps the native record into the data class; most fields are copied or turned
                    // into strings, sizes come from the WMI sums above.
                    nvmeData = new NVMEDataClass();

                    nvmeData.DriveSN = nvmeHealth.SN;
                    nvmeData.ModelNumber = nvmeHealth.MN;
                    nvmeData.VID = Convert.ToString(nvmeHealth.VID);
                    nvmeData.SSVID = Convert.ToString(nvmeHealth.SSVID);
                    nvmeData.TNVMCAP = Convert.ToInt32(totalSize);
                    nvmeData.UNVMCAP = Convert.ToInt32(freeSpace);
                    nvmeData.CompTemp = nvmeHealth.TEMPISSUE;
                    nvmeData.SpareSpace = Convert.ToString(nvmeHealth.SpareSpace);
                    nvmeData.TempIssue = Convert.ToString(nvmeHealth.TEMPERATURETHRESHOLD);
                    nvmeData.Reliability = Convert.ToString(nvmeHealth.RELIABILITY);
                    nvmeData.ReadOnly = Convert.ToString(nvmeHealth.READONLY);
                    nvmeData.VMBDevice = Convert.ToString(nvmeHealth.VOLATILEMEMORYBACKUPDEVICEFAILED);
                    nvmeData.CapacityRem = nvmeHealth.CAPACITYREMAINING;
                    nvmeData.CapactyThres = nvmeHealth.CAPACITYTHRESHOLD;
                    nvmeData.PercentUsed = nvmeHealth.PERCENTAGEUSED;
                    nvmeData.UnitsRead = nvmeHealth.DATAUNITREAD;
                    nvmeData.UnitsWrite = nvmeHealth.DATAUNITWRITTEN;
                    nvmeData.HostReads = nvmeHealth.HOSTREAD;
                    nvmeData.HostWrite = nvmeHealth.HOSTWRITE;
                    nvmeData.ContBusyTime = nvmeHealth.CONTROLLERBUSYTIME;
                    nvmeData.PowCycles = nvmeHealth.POWERCYCLE;
                    nvmeData.PowOnHrs = nvmeHealth.POWERONHOURS;
                    nvmeData.UnsafeShdwns = nvmeHealth.UNSAFESHUTDOWNS;
                    nvmeData.MDIEErrors = nvmeHealth.MEDIAERRORS;
                    nvmeData.NumEILE = nvmeHealth.ERRORINFOLOGENTRYCOUNT;
                    nvmeData.WCTEMP = nvmeHealth.WCTEMP;
                    nvmeData.WCTEMPTime = nvmeHealth.WARNINGCOMPOSITETEMPERATURETIME;
                    nvmeData.CCTEMP = nvmeHealth.CCTEMP;
                    nvmeData.CCTEMPTime = nvmeHealth.CRITICALCOMPOSITETEMPERATURETIME;

                    // Sensor readings of 0 become null and other values become Celsius, e.g. 318 K
                    // gives 44.85, rounded to 45.
                    nvmeData.TempSens1 = KelvinToCelsius(nvmeHealth.TempSens1);
                    nvmeData.TempSens2 = KelvinToCelsius(nvmeHealth.TempSens2);
                    nvmeData.TempSens3 = KelvinToCelsius(nvmeHealth.TempSens3);
                    nvmeData.TempSens4 = KelvinToCelsius(nvmeHealth.TempSens4);
                    nvmeData.TempSens5 = KelvinToCelsius(nvmeHealth.TempSens5);
                    nvmeData.TempSens6 = KelvinToCelsius(nvmeHealth.TempSens6);
                    nvmeData.TempSens7 = KelvinToCelsius(nvmeHealth.TempSens7);
                    nvmeData.TempSens8 = KelvinToCelsius(nvmeHealth.TempSens8);
                    nvmeData.TMT1TransCount = nvmeHealth.TMT1TransCount;
                    nvmeData.TMT2TransCount = nvmeHealth.TMT2TransCount;
                    nvmeData.TotTimeTMT1 = nvmeHealth.TotTimeTMT1;
                    nvmeData.TotTimeTMT2 = nvmeHealth.TotTimeTMT2;
                    nvmeData.HCTMSupported = nvmeHealth.HCTMSupported;
                    // These two keep a value even when 0, which converts to -273.
                    nvmeData.MinTMT = KelvinToCelsiusNonNull(nvmeHealth.MinTMT);
                    nvmeData.MaxTMT = KelvinToCelsiusNonNull(nvmeHealth.MaxTMT);
                    nvmeData.FWRev = nvmeHealth.FWRev;
                    nvmeData.NVMESpecVersion = nvmeHealth.NVMESpecVersion;
                    // diskQuery is still positioned on this drive's row, because the inner
                    // partition and logical disk queries use their own query objects.
                    nvmeData.Index = diskQuery.ReadString("Index");

                    diskData.Add(nvmeData);
                }
                else
                {
                    LOG.Debug($"{Name} drive not found at : " + diskDrive);
                }
            }
            return diskData;
        }

        /// <summary>
        /// Generate the path based on the class parameter.
        /// </summary>
        /// <param name="wmiClassName"></param>
        /// <returns></returns>
        private List<string> GenerateRelativePaths(string wmiClassName)
        {
            // Returns distinct relative object paths taken from each association's Antecedent
            // reference; any class other than the two handled cases yields an empty list.
            List<string> relativePaths = new List<string>();
            var query = "Select * from " + wmiClassName;
            ProviderDataQuery queryData = null;
            string partition = string.Empty;

            switch (wmiClassName)
            {
                case Win32_DiskDriveToDiskPartition:
                    queryData = new ProviderDataQuery(query);
                    break;

                case Win32_LogicalDiskToPartition:
                    queryData = new ProviderDataQuery(query);
                    break;
            }

            if (queryData != null)
            {
                while (queryData.MoveNext())
                {
                    partition = queryData.ReadString("Antecedent");

                    // An Antecedent looks like
                    // \\HOST\root\cimv2:Win32_DiskPartition.DeviceID="Disk #0, Partition #1";
                    // splitting on ":" leaves the namespace part and the relative path.
                    if (partition.Contains(":"))
                    {
                        string[] arr = partition.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        // Paths are kept only when exactly two pieces result, so any reference
                        // with more colons is dropped, and duplicates are skipped.
                        if (arr != null && arr.Length == 2 && !relativePaths.Contains(arr[1]))
                        {
                            relativePaths.Add(arr[1]);
                        }
                    }
                }
            }

            return relativePaths;
        }

        /// <summary>
        /// Checks the helper file against the embedded key through SecurityUtils and writes an
        /// event log entry whether it passes or fails.
        /// </summary>
        private bool ExecutableIsSigned(string nvmeHealthInfoDllPath)
        {
            string errorString = string.Empty;
            // At least we should check if the downloaded file is also valid signed with our key
            FileInfo fileInfo = new FileInfo(nvmeHealthInfoDllPath);
            bool status = SecurityUtils.VerifyFileSignature(fileInfo, "ltIeoabx6sZpCYtMVqVijvLX1V5z13IUSHfe0f+k9Ugu4Oe831hjLbAgZytxD/QcC6VXJRphRf8TaXgeKUMHKQ==");
            if (!status)
            {
                errorString = $"{fileInfo.Name} is not Signned found at \"{fileInfo.DirectoryName}\".";
                LOG.Debug(errorString);
                EventLogUtils.WriteEntryInEvents(errorString, EventLogEntryType.Warning, WindowsEventCodes.DataProviderEventLogDetailedError);
                return status;
            }

            errorString =
                $"{fileInfo.Name} is Signned Successfully found at \"{fileInfo.DirectoryName}\".";
            LOG.Debug(errorString);
            EventLogUtils.WriteEntryInEvents(errorString, EventLogEntryType.Information, WindowsEventCodes.DataProviderEventLogDetailedError);
            return status;
        }

        /// <summary>
        /// Returns null on every early exit (old OS, missing helper, failed signature); otherwise
        /// returns the list, possibly empty.
        /// </summary>
        protected virtual List<NVMEDataClass> GetNVMEData()
        {
            List<NVMEDataClass> diskDriveData = null;

            if (!IsOsWindows10OrHigher)
            {
                LOG.Debug("Device has lower version than Windows 10");
                return diskDriveData;
            }

            string nvmeHealthInfoDllPath = GetNVMEHealthInfoDllPath();
            if (string.IsNullOrEmpty(nvmeHealthInfoDllPath))
            {
                return diskDriveData;
            }

            // The native library is loaded only after the signature check passes, because
            // GetNVMECapacity is reached only from here.
            if (!ExecutableIsSigned(nvmeHealthInfoDllPath))
            {
                return diskDriveData;
            }

            string error;
            diskDriveData = GetNVMECapacity(out error, nvmeHealthInfoDllPath);
            if (!string.IsNullOrWhiteSpace(error))
            {
                LOG.Warn(error);
            }

            if (diskDriveData != null && diskDriveData.Count > 0)
            {
                // Remove capacity if this contains extra
                if (diskDriveData.Capacity > diskDriveData.Count)
                {
                    // Shrinks the list's backing array to its count before it is handed on.
                    diskDriveData.TrimExcess();
                }

                // ToList forces the lambda to run so every record is stamped with the local time
                // of this collection.
                diskDriveData.Select(item =>
                {
                    item.DateTime = DateTime.Now;
                    return item;
                }).ToList();
            }
            else
            {
                // Reached for an empty list after the gates passed, i.e. no drive the helper
                // recognised.
                string errorMsg = "No NVME Data found.";
                EventLogUtils.WriteEntryInEvents(errorMsg, EventLogEntryType.Warning, WindowsEventCodes.DataProviderGenericEventId);
                LOG.Info(errorMsg);
            }

            return diskDriveData;
        }

        public override string Name => "NVME";

        public override Type DataClassType => typeof(NVMEDataClass);

        public override WindowsEventCodes DefaultErrorCode => WindowsEventCodes.DataProviderEventLogError;

        /// <summary>
        /// Any exception from collection is logged and written to the event log instead of
        /// propagating to the caller.
        /// </summary>
        public override void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector)
        {
            try
            {
                List<NVMEDataClass> nvmeDataClasses = GetNVMEData();
                if (nvmeDataClasses != null && nvmeDataClasses.Count > 0)
                {
                    // Hands the records and the provider state file to the base class only when
                    // there is at least one record.
                    CollectOnlyNewDataclasses(nvmeDataClasses, providerStateFile, dataClassCollector);
                }
            }
            catch (Exception exc)
            {
                string errorMessage = "Error while fetching NVME Data: " + exc.Message;
                LOG.Error(errorMessage, exc);
                Commons.Utils.EventLogUtils.WriteEntryInEvents(errorMessage, EventLogEntryType.Warning, WindowsEventCodes.DataProviderEventLogDetailedError);
            }
        }

        /// <summary>
        /// Returns null for 0, used as "no sensor reading"; otherwise subtracts 273.15 and rounds
        /// with Convert.ToInt32, e.g. 300 K gives 26.85, rounded to 27.
        /// </summary>
        private int? KelvinToCelsius(int KelvinVal)
        {
            if (KelvinVal == 0)
            {
                return null;
            }
            return Convert.ToInt32(KelvinVal - 273.15);
        }
        /// <summary>
        /// Same conversion without the zero check, so 0 K gives -273.
        /// </summary>
        private int KelvinToCelsiusNonNull(int KelvinVal)
        {
            return Convert.ToInt32(KelvinVal - 273.15);
        }
    }
}
