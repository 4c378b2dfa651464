/*
 * Collects one round of thermal readings and hands them to the data class collector.
 * CollectNewDataClasses first checks the disk-check tool's signature, which decides whether drive
 * readings are taken later. When a supported graphics manufacturer is present, it makes sure the
 * graphics helper process is running and asks it for each manufacturer's temperatures through
 * shared memory guarded by two named semaphores. Afterwards, even if the graphics step failed,
 * FetchNewValues reads processor, battery, drive, system and fan values, the graphics records are
 * appended, and everything goes out in one CollectDataClasses call. Each firmware reply is a byte
 * array whose first byte counts the readings after it.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Providers.Thermal
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Diagnostics;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Threading;

    using Commons;
    using Newtonsoft.Json;
    using Commons.Utils;
    using Commons.Helper;
    using Commons.Handler;
    using Commons.Interfaces;
    using Commons.Configuration;
    using Commons.Objects;
    using Commons.Objects.Attributes;
    using Commons.SharedMemory;
    using Commons.Utils.Diagnosis;
    using Commons.TouchpointGraphicDataModel;
    using DataClasses.Thermal;
    using static Commons.TouchpointGraphicEnums;

    /// <summary>
    /// Thermal Provider
    /// </summary>
    public class ThermalProvider : Provider
    {
        /// <summary>
        /// Log for thermal Provider
        /// </summary>
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(ThermalProvider));

        /// <summary>
        /// Determines that we can collect HardDisk values.
        /// Hard drive data collection can depend on compensating controls.
        /// </summary>
        private bool _canCollectHD = true;
        /// <summary>
        /// Both helpers are public fields that get new instances at the start of every
        /// CollectNewDataClasses call, so state set on them, such as RequestedHardwareId, lasts
        /// only for one collection round.
        /// </summary>
        public GPUProcessInfoHandler GPUProcessHandler;
        public IGraphicsManufacturerHelper _manufacturerHelper;

        /// <summary>
        /// Provider Name
        /// </summary>
        public override string Name
        {
            // This name is passed to the graphics helper as part of its start argument, used in
            // the per-id working-status check, and appears in log and event text.
            get { return "Thermal"; }
        }

        /// <summary>
        /// Provider Data Classes Type
        /// </summary>
        public override Type DataClassType
        {
            get { return typeof(ThermalDataClass); }
        }

        /// <summary>
        /// Event code exposed as this provider's default error; it names the case where no thermal
        /// data is found.
        /// </summary>
        public override Commons.Objects.WindowsEventCodes DefaultErrorCode
        {
            get
            {
                return Commons.Objects.WindowsEventCodes.EVENT_CATEGORY_Thermal_NOTHING_FOUND;
            }
        }

        /// <summary>
        /// Collect data via shared memory
        /// </summary>
        /// <param name="id">Graphics id</param>
        /// <param name="sharedMemory">Shared memory instance.</param>
        /// <param name="processCanReadSemaphore">Read Semaphore</param>
        /// <param name="processCanWriteSemaphore">Write Semaphore</param>
        /// <param name="graphicsTemperature">Graphics Temperature List</param>
        /// <returns>Success.</returns>
        private bool CollectDataViaSharedMemory(string id, SharedMemoryHelper sharedMemory, Semaphore processCanReadSemaphore, Semaphore processCanWriteSemaphore, List<GraphicsTemperaturesModel> graphicsTemperature)
        {
            // Starts true and is cleared only on a timeout or an exception. Readings are appended
            // to graphicsTemperature in place, so the return value reports only whether the helper
            // answered in time.
            bool success = true;
            try
            {
                // The request is the manufacturer id written at offset 0 of the shared view. It is
                // written before the read semaphore is released, so the request is already in
                // place when the helper is signalled.
                sharedMemory.CreateOrOpenViewStreamWrite(id, 0);
                // Signals the helper that a request is waiting. Both semaphores have a maximum
                // count of 1, so releasing while the count is already 1 throws
                // SemaphoreFullException, which is caught below.
                processCanReadSemaphore.Release();
                // Blocks for up to one minute until the helper signals that its answer is written.
                // A false return means no answer came, and the caller marks the id as failed.
                if (processCanWriteSemaphore.WaitOne(TimeSpan.FromMinutes(1)))
                {
                    // The response is read as a JSON array of GraphicsTemperaturesModel. An empty
                    // or null string adds nothing but still counts as success.
                    string streamValue = sharedMemory.CreateOrOpenViewStreamRead(256);
                    LOG.Info("Got response : " + streamValue);
                    if (!string.IsNullOrEmpty(streamValue))
                    {
                        graphicsTemperature.AddRange(JsonConvert.DeserializeObject<List<GraphicsTemperaturesModel>>(streamValue));
                    }
                }
                else
                {
                    success = false;
                    LOG.Info("Timed out while waiting for response from Graphics client.");
                }
            }
            catch (ObjectDisposedException objdisposedEx)
            {
                // Both semaphore-related failures are logged at Info level and reported as a
                // failed exchange instead of being rethrown, so the caller's loop moves on to the
                // next id.
                LOG.Info("Graphics client killed or not responding: " + objdisposedEx.Message);
                success = false;
            }
            catch (SemaphoreFullException semaFullEx)
            {
                LOG.Info("Graphics client killed or not responding: " + semaFullEx.Message);
                success = false;
            }
            catch (Exception exception)
            {
                // Any other failure is swallowed as well, including a JsonConvert error on a
                // malformed reply, so one bad id does not stop the remaining ones.
                success = false;
                LOG.Info($"Exception getting data for {id} : {exception}");
            }
            return success;
        }

        /// <summary>
        /// Collects New Data Class
        /// </summary>
        public override void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector)
        {
            // These are created here, so anything that uses the two fields must run after this
            // point within the same call.
            GPUProcessHandler = new GPUProcessInfoHandler();
            _manufacturerHelper = new GraphicsManufacturerHelper();

            // A failed signature check turns off only the drive readings for this instance, since
            // nothing in the class sets _canCollectHD back to true. The warning is written to both
            // the Windows event log and the log file, and the rest of the collection continues.
            string diskCheckToolsPath = SharedProviderDataSourceFolder("DiskCheck");
            if (!ThermalCommon.DiskCheckExecutableIsSigned(diskCheckToolsPath))
            {
                string message = string.Format("SmartDrive executable didn't pass digital signature validation " +
                    "- won't collect hard drive information. [{0}]", Path.Combine(diskCheckToolsPath, "ETD_GetSMART.exe"));
                EventLogUtils.WriteEntryInEvents(message, EventLogEntryType.Warning, WindowsEventCodes.EVENT_SMART_DRIVE_EXECUTABLE_DIGITAL_SIGNATURE);
                LOG.Warn(message);
                this._canCollectHD = false;
            }

            HashSet<string> manufacturersIdsList = new HashSet<string>();
            // Stays null when no supported manufacturer is found, when the helper can't be
            // started, or when an exception is thrown before the list is created. FetchGpuValues
            // treats null as no readings.
            List<GraphicsTemperaturesModel> graphicsTemperatures = null;
            try
            {
                manufacturersIdsList = GraphicsInfoUtils.GetManufacturerList();
                if (GPUProcessHandler.IsSupportedManufacturerPresent(manufacturersIdsList))
                {
                    LOG.Debug($"Found graphics cards to collect data");
                    // These ids are both the ones requested one by one below and, joined with
                    // commas, part of the helper's start argument together with the provider name;
                    // for example, ids X and Y become "X,Y".
                    List<string> manufacturerIdsForRetrievingCurrentTemp = GPUProcessHandler.GetSupportedManufacturers(manufacturersIdsList);
                    bool gpuProcessStatus = false;
                    // A helper that is already running is reused as it is and gets no new start
                    // argument. Only a freshly started helper receives this provider's id list.
                    if (!GPUProcessHandler.TouchpointGPUProcessisRunning())
                    {
                        string processArgument = GraphicsInfoUtils.SetArgument(MethodNameEnum.GetGPUTemperature.ToString(), new[] { string.Join(",", manufacturerIdsForRetrievingCurrentTemp), Name });
                        gpuProcessStatus = GPUProcessHandler.StartGpuProcess(processArgument);
                    }
                    else
                    {
                        gpuProcessStatus = true;
                    }
                    if (gpuProcessStatus)
                    {
                        List<string> unavailableManufacturerIdsList = new List<string>();
                        SharedMemoryHelper sharedMemory = new SharedMemoryHelper(SharedMemoryHelper.GraphicsTemperatureType);
                        graphicsTemperatures = new List<GraphicsTemperaturesModel>();

                        Semaphore processCanReadSemaphore;
                        // Each named semaphore is opened if another process already created it;
                        // otherwise it is created with count 0 and maximum 1. Because of this, the
                        // first wait blocks until the helper releases the write semaphore.
                        if (!Semaphore.TryOpenExisting("GPUTemperatureRead", out processCanReadSemaphore))
                        {
                            processCanReadSemaphore = new Semaphore(0, 1, "GPUTemperatureRead");
                        }
                        Semaphore processCanWriteSemaphore;
                        if (!Semaphore.TryOpenExisting("GPUTemperatureWrite", out processCanWriteSemaphore))
                        {
                            processCanWriteSemaphore = new Semaphore(0, 1, "GPUTemperatureWrite");
                        }
                        // Ids are handled one at a time, each with a full request and response
                        // through the same shared memory and semaphore pair. A null id list
                        // produces no requests.
                        foreach (string id in manufacturerIdsForRetrievingCurrentTemp ?? Enumerable.Empty<string>())
                        {   //To handle duplicate process.
                            // An id whose working status is false for this provider is skipped
                            // without any exchange and is only logged at Debug level.
                            if (_manufacturerHelper.CheckWorkingStatusResponsibility(Name, id))
                            {
                                LOG.Debug($"Collect data for '{id}'");
                                // The handler records which id and provider the current exchange
                                // is for before the shared-memory round trip starts.
                                GPUProcessHandler.RequestedHardwareId = id;
                                GPUProcessHandler.RequestedProviderName = Name;
                                if (!CollectDataViaSharedMemory(id, sharedMemory, processCanReadSemaphore, processCanWriteSemaphore, graphicsTemperatures))
                                {
                                    LOG.Debug($"No data returned for '{id}'");
                                    // Failed ids are gathered here, and readings already appended
                                    // for earlier ids are kept.
                                    unavailableManufacturerIdsList.Add(id);
                                }
                            }
                            else
                            {
                                LOG.Debug($"Working Status is 'False' for provider : '{Name}' and Id : '{id}'");
                            }
                        }
                        processCanReadSemaphore.Dispose();
                        processCanWriteSemaphore.Dispose();
                    }
                }
            }
            catch (Exception exp)
            {
                // Any exception from manufacturer discovery, helper start-up or semaphore setup
                // lands here. It is logged and written to the event log, and collection then goes
                // on with the firmware sources below.
                string exceptionMsg = $"Error collecting data for {Name}";
                LOG.Warn(exceptionMsg, exp);
                EventLogUtils.WriteEntryInEvents(exceptionMsg, EventLogEntryType.Warning, WindowsEventCodes.EVENT_THERMAL_HPGRAPHICS_LIB_NOT_RETURNED_ANY_DATA);
            }

            // Firmware and drive records come first and graphics records last, and the combined
            // list is handed over in a single call.
            List<Commons.Objects.DataClass> thermalValues = this.FetchNewValues();
            thermalValues.AddRange(FetchGpuValues(graphicsTemperatures));
            CollectDataClasses(thermalValues, dataClassCollector);
        }

        /// <summary>
        /// Gathers new values from various sources
        /// </summary>
        /// <returns>List of data classes</returns>
        List<Commons.Objects.DataClass> FetchNewValues()
        {
            // Sources are read in the order CPU, battery, hard disk, system and fan, with hard
            // disk included only when the signature check passed. Each source gives an empty list,
            // not null, when it yields nothing.
            List<Commons.Objects.DataClass> dataClassCol = new List<Commons.Objects.DataClass>();

            dataClassCol.AddRange(FetchCpuValues());
            dataClassCol.AddRange(FetchBatteryValues());

            if (this._canCollectHD)
            {
                dataClassCol.AddRange(FetchHardDiskValues());
            }

            dataClassCol.AddRange(FetchSystemValues());
            dataClassCol.AddRange(FetchFanValues());

            return dataClassCol;
        }

        /// <summary>
        /// Fetches cpu values
        /// </summary>
        /// <returns>List of data classes</returns>
        List<Commons.Objects.DataClass> FetchCpuValues()
        {
            LOG.Debug("Fetching CPU values");
            List<Commons.Objects.DataClass> cpuDataClasses = new List<Commons.Objects.DataClass>();
            // Command code 0 asks the firmware diagnostics for processor temperatures. A null
            // reply, which ExecuteCaslThermalDiagnosticCommand returns when CASL is absent, or an
            // empty one gives an empty list.
            byte[] temperatures = ThermalCommon.ExecuteCaslThermalDiagnosticCommand(0);

            if (temperatures != null && temperatures.Length != 0)
            {
                // The first byte is the count and the readings follow it, so names are 1-based: a
                // reply of {2, 45, 50} gives CPU-1 = 45 and CPU-2 = 50. Because the count is a
                // byte, there are at most 255 readings.
                byte qttTemperatures = temperatures[0];
                for (int i = 1; i <= qttTemperatures; i++)
                {
                    cpuDataClasses.Add(new ThermalDataClass()
                    {
                        DateTime = DateTime.Now,
                        ThermalType = "Sensor",
                        ThermalName = "CPU-" + i,
                        ThermalState = temperatures[i],
                        Source = "WMIThermalDiags"
                    });
                }
            }

            return cpuDataClasses;
        }

        /// <summary>
        /// Fetches GPU values
        /// </summary>
        /// <returns>List of data classes</returns>
        List<Commons.Objects.DataClass> FetchGpuValues(List<GraphicsTemperaturesModel> graphicsTemperatures)
        {
            LOG.Debug("Fetching GPU values");
            List<Commons.Objects.DataClass> gpuDataClasses = new List<Commons.Objects.DataClass>();

            // Null input, as when the graphics step was skipped or failed, gives an empty list.
            // Each model becomes one record named after its manufacturer id, so id X gives GPU-X.
            foreach (var graphicsTemp in graphicsTemperatures ?? Enumerable.Empty<GraphicsTemperaturesModel>())
            {
                gpuDataClasses.Add(new ThermalDataClass()
                {
                    DateTime = DateTime.Now,
                    ThermalType = "Sensor",
                    ThermalName = "GPU-" + graphicsTemp.ManufacturerId,
                    ThermalState = graphicsTemp.GPUTemperatures,
                    Source = "HPGraphicsLibrary"
                });
            }
            return gpuDataClasses;
        }

        /// <summary>
        /// Fetches hard disk values
        /// </summary>
        /// <returns>List of data classes</returns>
        List<Commons.Objects.DataClass> FetchHardDiskValues()
        {
            LOG.Debug("Fetching HD Values");
            List<Commons.Objects.DataClass> hardDiskDataClasses = new List<Commons.Objects.DataClass>();
            // Reads through the shared data folder and the executable folder, both for DiskCheck.
            // The result is already filtered to attribute 194 and is null on failure, which gives
            // no records.
            var smartDiskAttributes = ThermalCommon.FetchHardDiskValues(AdditionalSharedDataFolder("DiskCheck"), SharedProviderDataSourceFolder("DiskCheck"), 194);
            // Disks are numbered in the order the returned set enumerates them, and the
            // pre-increment makes the first record HardDisk-1. The value stored is AttributeRawHi.
            int hddCount = 0;
            foreach (var smartAttribute in smartDiskAttributes ?? Enumerable.Empty<SmartDiskAttributes>())
            {
                hardDiskDataClasses.Add(new ThermalDataClass()
                {
                    DateTime = DateTime.Now,
                    ThermalType = "Sensor",
                    ThermalName = "HardDisk-" + ++hddCount,
                    ThermalState = smartAttribute.AttributeRawHi,
                    Source = "GetSMART"
                });
            }

            return hardDiskDataClasses;
        }

        /// <summary>
        /// Fetches battery values
        /// </summary>
        /// <returns>List of data classes</returns>
        List<Commons.Objects.DataClass> FetchBatteryValues()
        {
            LOG.Debug("Fetching battery values");
            // Battery, system and fan readings all go through FetchValuesFromCasl and differ only
            // in command code, thermal type, name prefix and source label.
            return FetchValuesFromCasl(
                ThermalCommon.BATTERY_COMMAND_CODE,
                "Sensor",
                "Battery",
                "WMIBatteryInfo");
        }

        /// <summary>
        /// Fetches system values
        /// </summary>
        /// <returns>List of data classes</returns>
        List<Commons.Objects.DataClass> FetchSystemValues()
        {
            LOG.Debug("Fetching system values");
            return FetchValuesFromCasl(
                ThermalCommon.SYSTEM_COMMAND_CODE,
                "Sensor",
                "System",
                "WMIThermalDiags");
        }

        /// <summary>
        /// Fetches fan values
        /// </summary>
        /// <returns>List of data classes</returns>
        List<Commons.Objects.DataClass> FetchFanValues()
        {
            LOG.Debug("Fetching fan values");
            // Fan records use the thermal type Fan, while every other firmware source uses Sensor.
            return FetchValuesFromCasl(
                ThermalCommon.FAN_COMMAND_CODE,
                "Fan",
                "Fan",
                "WMIThermalDiags");
        }

        /// <summary>
        /// Fetches values from Casl for cpu, battery or fan
        /// </summary>
        /// <returns>List of data classes</returns>
        protected virtual List<Commons.Objects.DataClass> FetchValuesFromCasl(byte commandCode, string thermalType, string thermalName, string source)
        {
            // Being virtual, this method can be overridden to supply readings without calling the
            // firmware. A null or empty reply gives no records. Otherwise the first byte is the
            // count: {1, 38} with the name Battery gives Battery-1 = 38.
            List<Commons.Objects.DataClass> dataClasses = new List<Commons.Objects.DataClass>();
            byte[] temperatures = ThermalCommon.ExecuteCaslThermalDiagnosticCommand(commandCode);

            if (temperatures != null && temperatures.Length != 0)
            {
                byte qttTemperatures = temperatures[0];
                for (int i = 1; i <= qttTemperatures; i++)
                {
                    dataClasses.Add(new ThermalDataClass()
                    {
                        DateTime = DateTime.Now,
                        ThermalType = thermalType,
                        ThermalName = thermalName + "-" + i,
                        ThermalState = temperatures[i],
                        Source = source
                    });
                }
            }
            return dataClasses;
        }

        /// <summary>
        /// No service module is provided; the property always returns null.
        /// </summary>
        public override Commons.Interfaces.IProviderServiceModule ServiceModule { get { return null; } }
    }
}
