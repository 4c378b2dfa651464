/*
 * Gathers one snapshot of temperature and fan readings on each Run call and returns them as a flat
 * list of timestamped records. Setup opens a sensor held in a static field that all instances
 * share, and the graphics fetch passes that sensor on; Close closes it, so the expected order is
 * Setup, Run, then Close. Run first checks the disk tool's signature, and if the check fails it
 * clears a flag that keeps hard disk readings out of that run and every later run of the instance.
 * Most categories come from one diagnostic command that returns a count byte followed by that many
 * one-byte readings.
 */
using System;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using log4net;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Interfaces.Thermal;
using IXVEVO.TouchpointAnalyticsClient.Thermal;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal
{
    public class ThermalMonitor : Provider, IServiceMonitorModule<List<ThermalMonitorDataClass>>
    {
        /// <summary>
        /// The logger is named after ThermalCommon, so this class's log lines appear under that
        /// logger.
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ThermalCommon));
        /// <summary>
        /// Because this field is static, a Setup on any instance replaces the sensor used by all
        /// instances; it stays null until Setup runs.
        /// </summary>
        private static ThermalMonitorSensor thermalSensor = null;

        /// <summary>
        /// Only Run clears this flag, and nothing here sets it back.
        /// </summary>
        private bool _canCollectHD = true; // Assume customer has not disabled data collection by excluding data collection for hard drive

        // Governance
        public override string Name { get { return "ThermalMonitor"; } }
        public override Type DataClassType { get { return typeof(ThermalMonitorDataClass); } }
        public override WindowsEventCodes DefaultErrorCode { get { return WindowsEventCodes.ThermalMonitorDataNotCollected; } }

        // Constructor
        public ThermalMonitor()
            : base()
        {
        }

	    /// <summary>
	    /// Categories are called in a fixed order, so results are grouped as CPU, GPU, battery,
	    /// hard disk, system, fan. An exception in any fetch reaches Run and discards the whole
	    /// snapshot.
	    /// </summary>
	    private List<ThermalMonitorDataClass> FetchNewValues()
	    {
            List<ThermalMonitorDataClass> current = new List<ThermalMonitorDataClass>();
		    current.AddRange(FetchCpuValues());
		    current.AddRange(FetchGpuValues());
            current.AddRange(FetchBatteryValues());
            if (_canCollectHD)
            {
                current.AddRange(FetchHardDiskValues());
            }
		    current.AddRange(FetchSystemValues());
            current.AddRange(FetchFanValues());
		    return current;
	    }

        // Get CPU values
	    private List<ThermalMonitorDataClass> FetchCpuValues()
	    {
		    LOG.Debug("Fetching CPU values [ThermalMonitor]");
            List<ThermalMonitorDataClass> thermalDataList = new List<ThermalMonitorDataClass>();
            var bytes = ThermalCommon.ExecuteCaslThermalDiagnosticCommand(0); // 0 - sensors fetch type
            // A null or empty reply yields an empty list rather than an error.
            if (bytes != null && bytes.Length > 0)
            {
                // bytes[0] is the count and bytes[1..count] are the readings. For example, {2, 45,
                // 50} gives CPU-1 = 45 and CPU-2 = 50, because the names are 1-based to match the
                // array positions.
                byte numberOfSensors = bytes[0];
                for (int index = 1; index <= numberOfSensors; index++)
                {
                    thermalDataList.Add(new ThermalMonitorDataClass()
                    {
                        DateTime = DateTime.Now,
                        ThermalType = "Sensor",
                        ThermalName = "CPU-" + index,
                        ThermalValue = bytes[index],
                        DataSource = "WMIThermalDiags"
                    });
                }
            }
            return thermalDataList;
	    }

	    // Get graphics cards values
	    private List<ThermalMonitorDataClass> FetchGpuValues()
	    {
            LOG.Debug("Fetching GPU values [ThermalMonitor]");
            List<ThermalMonitorDataClass> thermalDataList = new List<ThermalMonitorDataClass>();
            IEnumerable<ISensor> thermalGpuRecords = ThermalCommon.FetchThermalGpuHardwareValues(thermalSensor);
            // A null result is treated as no GPUs.
            foreach (var gpu in thermalGpuRecords ?? Enumerable.Empty<ISensor>())
            {
                // Convert.ToInt64 rounds the double to the nearest integer, with halves going to
                // even: 45.5 becomes 46 and 44.5 becomes 44.
                thermalDataList.Add(new ThermalMonitorDataClass()
                {
                    DateTime = DateTime.Now,
                    ThermalType = "Sensor",
                    ThermalName = "GPU-" + gpu.Name,
                    ThermalValue = Convert.ToInt64(gpu.TempValue),
                    DataSource = "HPGraphicsLibrary"
                });
            }
            return thermalDataList;
	    }

	    // Get Hard Disk values
	    private List<ThermalMonitorDataClass> FetchHardDiskValues()
	    {
            LOG.Debug("Fetching HD values [ThermalMonitor]");
            List<ThermalMonitorDataClass> thermalDataList = new List<ThermalMonitorDataClass>();
            // Passes the DiskCheck additional folder and provider data folder; Run has already
            // checked the disk tool's signature in the latter folder before this call.
            var hardDiskRecords = ThermalCommon.FetchHardDiskValues(AdditionalSharedDataFolder("DiskCheck"),
                SharedProviderDataSourceFolder("DiskCheck"),
                194);
            // Only returned disks are counted, so names run HardDisk-1, HardDisk-2 in the order
            // given, each taking the disk's AttributeRawHi as its value.
            int index = 0;
            foreach (SmartDiskAttributes disk in hardDiskRecords ?? Enumerable.Empty<SmartDiskAttributes>())
            {
                thermalDataList.Add(new ThermalMonitorDataClass()
                {
                    DateTime = DateTime.Now,
                    ThermalType = "Sensor",
                    ThermalName = "HardDisk-" + (++index),
                    ThermalValue = disk.AttributeRawHi,
                    DataSource = "GetSMART"
                });
            }

            return thermalDataList;
	    }

	    // Get battery values
	    private List<ThermalMonitorDataClass> FetchBatteryValues()
	    {
            LOG.Debug("Fetching battery values [ThermalMonitor]");
            return FetchValuesFromCasl(ThermalCommon.BATTERY_COMMAND_CODE, "Sensor", "Battery", "WMIBatteryInfo"); // battery thermal values
        }

	    // Get system values
	    private List<ThermalMonitorDataClass> FetchSystemValues()
	    {
            LOG.Debug("Fetching system values [ThermalMonitor]");
            return FetchValuesFromCasl(ThermalCommon.SYSTEM_COMMAND_CODE, "Sensor", "System", "WMIThermalDiags"); // miscellaneous thermal values
        }

        private List<ThermalMonitorDataClass> FetchFanValues()
        {
            LOG.Debug("Fetching fan values [ThermalMonitor]");
            
            return FetchValuesFromCasl(ThermalCommon.FAN_COMMAND_CODE, "Fan", "Fan", "WMIThermalDiags"); // fans rpm values
        }

        /// <summary>
        /// This is the shared parser for count-prefixed byte replies, and it is protected virtual
        /// so subclasses may override it. Each name is thermalName plus the reading's 1-based
        /// position, for example Fan-1 and Fan-2.
        /// </summary>
        protected virtual List<ThermalMonitorDataClass> FetchValuesFromCasl(byte commandCode, string thermalType, string thermalName, string source)
        {
            List<ThermalMonitorDataClass> thermalDataList = new List<ThermalMonitorDataClass>();
            var bytes = ThermalCommon.ExecuteCaslThermalDiagnosticCommand(commandCode);
            if (bytes != null && bytes.Length > 0)
            {
                byte numberOfSensors = bytes[0];
                for (int index = 1; index <= numberOfSensors; index++)
                {
                    thermalDataList.Add(new ThermalMonitorDataClass()
                    {
                        DateTime = DateTime.Now,
                        ThermalType = thermalType,
                        ThermalName = thermalName + "-" + index,
                        ThermalValue = bytes[index],
                        DataSource = source
                    });
                }
            }
            return thermalDataList;
        }

	    /// <summary>
	    /// This must run before Run for the GPU fetch to receive an opened sensor rather than null.
	    /// </summary>
	    public void Setup()
	    {
            thermalSensor = new ThermalMonitorSensor();
	        thermalSensor.Open();
	    }

        /// <summary>
        /// Returns null, after logging the error, if any exception is thrown during the signature
        /// check or fetching, because data is only assigned after FetchNewValues completes.
        /// </summary>
        public List<ThermalMonitorDataClass> Run()
	    {
		    List<ThermalMonitorDataClass> data = null;
		    try
		    {
			    string diskCheckFolder = SharedProviderDataSourceFolder("DiskCheck");
			    // The signature is checked on every call, but a failure clears _canCollectHD for
			    // good, so a later passing check does not restore disk readings.
			    if (!ThermalCommon.DiskCheckExecutableIsSigned(diskCheckFolder))
			    {

				    string diskCheckExePath = Path.Combine(diskCheckFolder, "ETD_GetSMART.exe");
				    string message = String.Format("SmartDrive executable didn't pass digital signature validation - won't collect hard drive information. [{0}]", diskCheckExePath);
				    LOG.Warn(message);
                    _canCollectHD = false;
			    }
			    data = FetchNewValues();
		    }
		    catch (Exception exception)
		    {
				LOG.Error("Error fetching thermal monitor values", exception);
				return data;
		    }
		    return data;
	    }

		/// <summary>
		/// Does nothing if Setup never ran; otherwise the static field keeps holding the closed
		/// sensor.
		/// </summary>
		public void Close()
		{
            if (thermalSensor != null)
		    {
                thermalSensor.Close();
		    }
		}

        public override void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector)
        {
        }

        /// <summary>
        /// Copies the byte at index of the CPU reply into thermalValue, so index 0 gives the
        /// sensor count. On a null reply or any exception it only logs and leaves thermalValue
        /// unchanged.
        /// </summary>
        private void GetThermalInfo(int index, ref long thermalValue)
        {
            try
            {
                byte[] cpuThermalValues = ThermalCommon.ExecuteCaslThermalDiagnosticCommand(0); // 0 - sensors fetch type
                if (cpuThermalValues != null)
                {
                    thermalValue = cpuThermalValues[index];
                }
                else
                {
                    LOG.Info("GetThermalInfo:ExecuteCaslThermalDiagnosticCommand Failed,unable to fetched the CPUthermalvalue from WMI CASL.");
                }
            }
            catch(Exception ex)
            {
                LOG.Info("Found Exception in ThermalMonitor::GetThermalInfo() with Message:" + ex.Message);
            }
        }
    }
}
