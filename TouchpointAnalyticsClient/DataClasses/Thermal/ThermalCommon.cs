/*
 * Shared helpers for thermal collection. They run the firmware thermal diagnostics command,
 * validate and run the disk-check tool, and wrap the GPU sensor fetch, logging failures and
 * returning null instead of throwing. The public constants hold the command codes, thermal types,
 * name prefixes and source labels used when building thermal records.
 */
namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal
{
    using Commons.Objects;
    using Commons.Utils;
    using Commons.Objects.Attributes;
    using Commons.Utils.Diagnosis;
    using global::System.Collections.Generic;
    using log4net;
    using global::System;
    using global::System.Linq;
    using global::System.Diagnostics;
    using IXVEVO.TouchpointAnalyticsClient.Thermal;
    using IXVEVO.TouchpointAnalyticsClient.Interfaces.Thermal;

    /// <summary>
    /// Class that contains common methods to collect thermal values
    /// </summary>
    class ThermalCommon
    {
        /// <summary>
        /// Log for ThermalCommon class
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ThermalCommon));

        /// <summary>
        /// CASL Thermal Diagnostic command
        /// </summary>
        private const string THERMAL_DIAGNOSTICS_CASL_COMMAND = "Diags.ThermalDiagnostics";

        /// <summary>
        /// Fan command code
        /// </summary>
        public const byte FAN_COMMAND_CODE = 0x3;
        /// <summary>
        /// Battery command code
        /// </summary>
        public const byte BATTERY_COMMAND_CODE = 0x4;
        /// <summary>
        /// System command code
        /// </summary>
        public const byte SYSTEM_COMMAND_CODE = 0x6;

        /// <summary>
        /// Open hardware library
        /// </summary>
        public const string OPEN_HARDWARE_LIB = "OpenHardwareLib";
        /// <summary>
        /// WMI Thermal Diags source
        /// </summary>
        public const string WMI_THERMAL_DIAGS = "WMIThermalDiags";
        /// <summary>
        /// WMI Battery Info
        /// </summary>
        public const string WMI_BATTERY_INFO_SOURCE = "WMIBatteryInfo";

        /// <summary>
        /// Fan thermal type
        /// </summary>
        public const string THERMAL_TYPE_FAN = "Fan";
        /// <summary>
        /// Sensor thermal type
        /// </summary>
        public const string THERMAL_TYPE_SENSOR = "Sensor";

        /// <summary>
        /// Battery thermal name
        /// </summary>
        public const string THERMAL_NAME_BATTERY = "Battery";
        /// <summary>
        /// System thermal name
        /// </summary>
        public const string THERMAL_NAME_SYSTEM = "System";
        /// <summary>
        /// Fan thermal name
        /// </summary>
        public const string THERMAL_NAME_FAN = "Fan";
        /// <summary>
        /// CPU thermal name
        /// </summary>
        public const string THERMAL_NAME_CPU = "CPU";
        /// <summary>
        /// GPU thermal name
        /// </summary>
        public const string THERMAL_NAME_GPU = "GPU";
        /// <summary>
        /// HardDisk thermal name
        /// </summary>
        public const string THERMAL_NAME_HARD_DISK = "HardDisk";
        /// <summary>
        /// HardDisk thermal source
        /// </summary>
        public const string THERMAL_HARD_DISK_SOURCE = "GetSMART";
        /// <summary>
        /// IXVEVO Graphics Library source
        /// </summary>
        public const string HP_GRAPHICS_ANALYTICS_LIB = "HPGraphicsLibrary";

        /// <summary>
        /// Checks if the IXVEVO CASL is present.
        /// </summary>
        internal static bool CheckCaslPresence 
        {
            // Reads CaslUtils.CaslPresent again on every access.
            // ExecuteCaslThermalDiagnosticCommand checks it before each command.
            get { return CaslUtils.CaslPresent; }
        }

        /// <summary>
        /// Gets the S.M.A.R.T. disk attributes from a specific directory.
        /// </summary>
        /// <param name="sharedDataFolder">The shared data folder</param>
        /// <param name="sharedExecutableFolder">The shared executables folder</param>
        /// <returns>The S.M.A.R.T. disk attributes</returns>
        private static HashSet<SmartDiskAttributes> GetSmartDiskAttributes(string sharedDataFolder, string sharedExecutableFolder)
        {
            LOG.Debug("Reading disk values from smart disk executable...");
            // Passes on whatever DiskCheckUtils returns, including null, and does not catch
            // exceptions itself; FetchHardDiskValues handles both cases.
            return DiskCheckUtils.GetData(sharedDataFolder, sharedExecutableFolder);
        }

        /// <summary>
        /// Checks if the smart drive executable is signed.
        /// </summary>
        /// <param name="filePath">The shared executables folder.</param>
        /// <returns>True if the executable is signed</returns>
        internal static bool DiskCheckExecutableIsSigned(string filePath)
        {
            LOG.Debug("Validating if the disk check executable is signed...");
            // filePath is the folder that holds the disk-check executable, not the executable
            // itself. ThermalProvider calls this once per collection, before any drive reading.
            return DiskCheckUtils.ExecutableIsSigned(filePath);
        }

        /// <summary>
        /// Method to fetch the GPU temperature values
        /// </summary>
        /// <returns></returns>
        internal static List<ISensor> FetchThermalGpuHardwareValues(ThermalMonitorSensor thermalSensor)
        {
            // Any exception, including one from a null thermalSensor, is logged at Info level and
            // turned into a null result, the same result FetchGPUThermalTempData gives on its own
            // failure.
            try
            {
                return thermalSensor.FetchGPUThermalTempData();
            }
            catch(Exception ex)
            {
                LOG.Info($"Error while fetching ThermalGpu values from HPGraphicsAnalytics Lib.Exception {ex}");
            }
            return null;
        }


        /// <summary>
        /// Method to retrieve the hard drive values
        /// </summary>
        /// <returns>Hard drive smart attributes</returns>
        internal static HashSet<SmartDiskAttributes> FetchHardDiskValues(string sharedDataFolder, string sharedExecutableFolder, int AttributeID)
        {
            try
            {
                var smartHarddiskValues = ThermalCommon.GetSmartDiskAttributes(sharedDataFolder, sharedExecutableFolder);
                if (smartHarddiskValues != null)
                {
                    // Keeps only entries whose AttributeID equals 194, in a new set that may be
                    // empty.
                    return new HashSet<SmartDiskAttributes>(smartHarddiskValues.Where(smartAttribute => smartAttribute.AttributeID.Equals(194)));
                }
            }
            catch (Exception ex)
            {
                LOG.Error(ex);
            }
            // Null means either the tool returned no data or an exception was thrown and logged at
            // Error level.
            return null;
        }

        /// <summary>
        /// Method to execute CASL command
        /// </summary>
        /// <returns>Thermal values</returns>
        internal static byte[] ExecuteCaslThermalDiagnosticCommand(byte commandCode)
        {
            byte[] data = null;
            // When CASL is absent, no command runs and null is returned.
            if (CheckCaslPresence)
            {
                // The request is four bytes: the command code followed by three zero bytes. The
                // reply, whose first byte callers read as the number of readings, goes to data,
                // which stays null when the command throws.
                byte[] request = new byte[] { commandCode, 0x00, 0x00, 0x00 };
                try
                {
                    data = CaslUtils.ExecuteCaslCommand<byte[]>(THERMAL_DIAGNOSTICS_CASL_COMMAND, request);
                }
                catch (Exception exp)
                {
                    // Failures are written to the Windows event log as a warning and to the log
                    // file, and the exception is not rethrown.
                    string message = "Error executing ThermalDiagnostics command: " + exp.Message;
                    EventLogUtils.WriteEntryInEvents(message, EventLogEntryType.Warning, WindowsEventCodes.EVENT_CATEGORY_Thermal_CASL_CMD_NOT_FOUND);
                    LOG.Error(message);
                }
            }
            return data;
        }
    }
}
