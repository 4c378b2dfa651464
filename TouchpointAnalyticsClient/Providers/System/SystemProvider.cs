/*
 * Builds one system record per run from three WMI classes (baseboard, processor and computer
 * system), System Properties registry keys, a settings file and a chain of born-on date sources,
 * then passes it to the base class's CollectIfNew with the state file and collector.
 * CollectNewDataClasses first reads the baseboard and processor values into locals. It creates the
 * record only if the computer system query yields a row, and then copies those locals in. The
 * baseboard and processor reads each have their own try/catch that logs and leaves empty strings,
 * so a failure there does not stop the computer system phase. The WMI, registry and serial-number
 * readers are protected virtual and can be replaced by a subclass.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Providers.System
{
    using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
    using global::System;

    using Commons;
    using Commons.Objects;
    using Commons.Interfaces;

    using DataClasses.System;

    using log4net;
    using Microsoft.Win32;

    using Commons.Properties;

    /// <summary>
    /// Providers                   which host all available Provider classes.<para />
    /// Providers.System            Implementation of System 'Provider'
    /// <para />SystemProvider      Provider containing information about system status and properties.
    /// </summary>
    public class SystemProvider : Provider
    {
        /// <summary>
        /// Registry value name for the release cycle.
        /// </summary>
        protected const string ReleaseCycleValue = "release";

        /// <summary>
        /// Registry value name for the hardware type.
        /// </summary>
        protected const string HardwareTypeValue = "hardwaretype";

        /// <summary>
        /// Registry value name for the build id.
        /// </summary>
        protected const string BuildIdValue = "buildid";

        /// <summary>
        /// Registry value name for the product line code.
        /// </summary>
        protected const string ProductlineCodeValue = "platformcode";

        /// <summary>
        /// Registry value name for the product name.
        /// </summary>
        protected const string ProductNameValue = "productname";

        /// <summary>
        /// Registry value name for the internal platform name.
        /// </summary>
        protected const string InternalPlatformNameValue = "";

        /// <summary>
        /// Registry value name for the internal platform version.
        /// </summary>
        protected const string InternalPlatformVersionValue = "";

        /// <summary>
        /// Registry value name for the segment.
        /// </summary>
        protected const string SegmentValue = "segment";

        /// <summary>
        /// Registry value name for the shipped region.
        /// </summary>
        protected const string RegionShippedValue = "regioncode";

        /// <summary>
        /// Log4NET LOG object. 
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(SystemProvider));

        /// <summary>
        /// SystemProperties Registry Key.
        /// </summary>
        private static readonly string SystemPropertiesRegKey = @"Software\IXVEVO\System Properties\";

        /// <summary>
        /// SystemProperties (Velvito-Calmelix) Registry Key.
        /// </summary>
        private static readonly string SystemPropertiesRegKey2 = @"Software\Velvito-Calmelix\System Properties\";

        /// <summary>
        /// SystemProperties (IXVEVO Inc) Registry Key.
        /// </summary>
        private static readonly string SystemPropertiesRegKey3 = @"Software\IXVEVO Inc\System Properties\";

        /// <summary>
        /// Resetta Stone INI File.
        /// </summary>
        private static readonly string ResettaStoneINIFile = @"C:\IXVEVO\bin\rstone.ini";

        /// <summary>
        /// Redstine INI Section.
        /// </summary>
        protected static readonly string RedstineINISection = "BIOS Strings";

        /// <summary>
        /// Feature Byte INI.
        /// </summary>
        protected static readonly string FeatureByteIni = "FeatureByte";
        
        /// <summary>
        /// Unknown entry value.
        /// </summary>
        protected static readonly string UnknownEntry = "Unknown";

        /// <summary>
        /// Gets the provider name for logging purposes.
        /// </summary>
        public override string Name
        {
            get { return "System"; }
        }

        /// <summary>
        /// Identifies the best matching candidate implementing IDataClass.
        /// </summary>
        public override Type DataClassType
        {
            // Tells the base provider that the records produced here are SystemDataClass
            // instances.
            get { return typeof(SystemDataClass); }
        }

        /// <summary>
        /// Gets the default error code for this provider.
        /// </summary>
        public override WindowsEventCodes DefaultErrorCode
        {
            get { return WindowsEventCodes.ProviderError; }
        }

        /// <summary>
        /// Collects the provider data and fills out the corresponding data classes
        /// </summary>
        /// <param name="providerStateFile">A ProviderStateFile object.</param>
        /// <param name="dataClassCollector">A IDataClassCollector object.</param>
        public override void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector)
        {
            // outputTable stays null unless the computer system query returns a row, and it is
            // passed on at the end either way. The four strings start empty so that a failed
            // baseboard or processor read still leaves defined values.
            SystemDataClass outputTable = null;
            string processor1Name = string.Empty;
            string processor2Name = string.Empty;
            string platformID = string.Empty;
            string ctNumber = string.Empty;

            #region Fetch BaseBoard

            ProviderDataQuery queryResultBase = null;

            try
            {
                // A null result or a result with no rows leaves platformID and ctNumber empty.
                // Only the first baseboard row is read.
                queryResultBase = this.GetBaseBoardQueryResult();

                if (queryResultBase != null 
                    && queryResultBase.MoveNext())
                {
                    // CropField cuts Product to at most 8 characters and SerialNumber to at most
                    // 16. A blank value becomes an empty string.
                    platformID = this.CropField(queryResultBase.ReadString("Product"), 8);
                    ctNumber = this.CropField(queryResultBase.ReadString("SerialNumber"), 16);
                }
            }
            catch (Exception e)
            {
                string errorMessage = "Error while fetching values from WMI (BaseBoard table): " + e.Message;
                LOG.Warn(errorMessage, e);
                // A failure here is logged as a warning, and collection continues with the empty
                // defaults.
                this.LogWindowsEventWarning(errorMessage, WindowsEventCodes.HpsaWmiBasebordError);
            }
            #endregion 

            #region Fetch Processor
            try
            {
                ProviderDataQuery processorQueryResult = this.GetProcessorsQueryResult();

                if (processorQueryResult != null)
                {
                    // Each ReadProcessorName call advances the same query by one row, so these two
                    // calls take the first and second Win32_Processor rows in order. With a single
                    // processor row, the second call finds no row and processor2Name stays empty.
                    processor1Name = this.ReadProcessorName(processorQueryResult, "Name", String.Empty);
                    processor2Name = this.ReadProcessorName(processorQueryResult, "Name", String.Empty);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "Couldn't find processors' name";
                LOG.Error(errorMessage, ex);
                this.LogWindowsEventWarning(errorMessage, WindowsEventCodes.ProcessorValuesNotFound);
            }
            #endregion

            #region Fetch ComputerSystem

            ProviderDataQuery queryResultComputerSystem = null;

            try
            {
                queryResultComputerSystem = this.GetComputerSystemQueryResult();

                if (queryResultComputerSystem != null)
                {
                    // The manufacturing date is decoded before the row check, from
                    // GetIdentifyingNumber rather than from the baseboard serial read above.
                    DateTime? serialDate = TimeUtils.DecodeManufactureDateTimeFromSerialNumber(this.GetIdentifyingNumber());

                    // Only the first computer system row is used. With no row, no record is built
                    // and a NoDataFound warning is logged instead.
                    if (queryResultComputerSystem.MoveNext())
                    {
                        //Construct provider data class 
                        outputTable = new SystemDataClass();

                        outputTable.Name = queryResultComputerSystem.ReadString("Name");
                        outputTable.Manufacturer = queryResultComputerSystem.ReadString("Manufacturer");
                        outputTable.Model = queryResultComputerSystem.ReadString("Model");
                        outputTable.Type = queryResultComputerSystem.ReadString("SystemType");
                        outputTable.Processors = queryResultComputerSystem.ReadInt("NumberOfProcessors");
                        // Local time at collection. Equals and GetHashCode ignore it.
                        outputTable.DateTime = DateTime.Now;
                        outputTable.MfgDate = serialDate;
                        outputTable.Processor1 = processor1Name;
                        outputTable.Processor2 = processor2Name;
                        outputTable.PlatformID = platformID;
                        outputTable.CTNumber = ctNumber;
                        // ReadBornOnDate tries the BIOS string, then the registry entry, then the
                        // OOBE Stats EndTimeStamp value, and gives null if none yields a date.
                        outputTable.BornOnDate = ReadBornOnDate();

                        // The CT label fields come from the info returned for the cropped
                        // ctNumber, which is an empty string when the baseboard read failed.
                        CTLabelSingleton.CTLabelInfo ctLabelInfo = CTLabelSingleton.Instance.GetCTLabelInfo(ctNumber);

                        outputTable.CTAssembly = ctLabelInfo.AssemblyCode;
                        outputTable.CTRevision = ctLabelInfo.RevisionLevel;
                        outputTable.CTSupplier = ctLabelInfo.SupplierCode;
                        outputTable.CTMfgWeek = ctLabelInfo.ManufactureWeek;
                        // Each registry-backed field falls back to "Unknown" in three cases: no
                        // System Properties key exists, the value is missing or blank, or reading
                        // throws.
                        outputTable.ReleaseCycle =
                            this.RetrieveRegistryValue(ReleaseCycleValue, UnknownEntry);
                        outputTable.HardwareType = this.RetrieveRegistryValue(HardwareTypeValue, UnknownEntry);
                        outputTable.BuildId = this.RetrieveRegistryValue(BuildIdValue, UnknownEntry);
                        outputTable.ProductlineCode =
                            this.RetrieveRegistryValue(ProductlineCodeValue, UnknownEntry);
                        outputTable.ProductName = this.RetrieveRegistryValue(ProductNameValue, UnknownEntry);
                        outputTable.Segment = this.RetrieveRegistryValue(SegmentValue, UnknownEntry);
                        outputTable.RegionShipped =
                            this.RetrieveRegistryValue(RegionShippedValue, UnknownEntry);
                        // Read from the FeatureByte key of the BIOS Strings section of the
                        // settings file, with "Unknown" on any failure or blank value.
                        outputTable.FeatureByte = this.ReadIniValue(
                            ResettaStoneINIFile,
                            RedstineINISection,
                            FeatureByteIni,
                            UnknownEntry);
                        // The internal platform fields are not looked up and are always set to
                        // "Unknown".
                        outputTable.InternalPlatformName = UnknownEntry;
                        outputTable.InternalPlatformVersion = UnknownEntry;

                        // Logs the ToString form, which omits the dates and processor names.
                        LOG.Debug("System returning: " + outputTable);
                    }
                    else
                    {
                        string message = "No Data found for 'SystemProvider' from 'ComputerSystem' table";
                        this.LogWindowsEventWarning(message, WindowsEventCodes.NoDataFound);
                    }
                }
                else
                {
                    // Covers a null query object, which is logged as an error rather than as the
                    // no-row warning.
                    string message = "Unable to get data from WMI 'ComputerSystem' table";
                    this.LogWindowsEventError(message, WindowsEventCodes.WmiQueryReturnedNull);
                }
            }
            catch (Exception e)    
            {
                // Catches an exception from anywhere in this block, including after outputTable
                // was created. In that case the record keeps the fields already set and is still
                // passed on below. The failure is logged at information level.
                string errorMessage = "Error while fetching values from WMI (ComputerSystem table) : " + e.Message;
                LOG.Warn(errorMessage, e);
                this.LogWindowsEventInformation(errorMessage, WindowsEventCodes.HpsaWmiComputerSystemError);
            }
            #endregion

            // The record, or null when none was built, goes to the base class's CollectIfNew
            // together with the state file and collector.
            base.CollectIfNew(outputTable, providerStateFile, dataClassCollector);
        }

        /// <summary>
        /// Method to crop the parameters string if present.
        /// </summary>
        /// <param name="value">return val.</param>
        /// <param name="length">length of the parameter.</param>
        /// <returns>return string.</returns>
        private string CropField(string value, int length)
        {
           // Returns the first length characters, or the value unchanged when it is already short
           // enough. Null, empty or whitespace input gives an empty string, and padding is not
           // trimmed. For example, "ABCDEFGHIJ" with length 8 gives "ABCDEFGH", while "ABC" stays
           // "ABC".
           if (!string.IsNullOrEmpty(value) && !string.IsNullOrWhiteSpace(value))
            {
                if (value.Length > length)
                {
                    return value.Substring(0, length);
                }

                return value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Method to get the WMI query result for processor.
        /// </summary>
        /// <returns>Return processors query's result.</returns>
        protected virtual ProviderDataQuery GetProcessorsQueryResult()
        {
            // Only the Name column is selected, which is all ReadProcessorName reads. Each row is
            // one processor.
            return new ProviderDataQuery("SELECT Name FROM Win32_Processor");
        }

        /// <summary>
        /// Method to get the WMI query result for computer system.
        /// </summary>
        /// <returns>Returns WMI ComputerSystem's result.</returns>
        protected virtual ProviderDataQuery GetComputerSystemQueryResult()
        {
            return new ProviderDataQuery("SELECT * FROM Win32_ComputerSystem");
        }

        /// <summary>
        /// Method to get the WMI query result for base board.
        /// </summary>
        /// <returns>Returns WMI BaseBoard's result.</returns>
        protected virtual ProviderDataQuery GetBaseBoardQueryResult()
        {
            return new ProviderDataQuery("SELECT * FROM Win32_BaseBoard");
        }

        /// <summary>
        /// Method to get the IdentifyingNumber.
        /// </summary>
        /// <returns>To get the Identifying number.</returns>
        protected virtual string GetIdentifyingNumber()
        {
            // Supplies the serial number that is decoded into MfgDate.
            return SystemInfoUtils.DeviceSerialNumber;
        }

        /// <summary>
        /// Method to read the Born on date from HPSA registry entry.
        /// </summary>
        /// <returns>Born on date from HPSA registry entry.</returns>
        protected virtual string ReadBodFromHpsaRegistryEntry()
        {
            // Returns the raw Born_On_Date string from the Warranty subkey under the client
            // constants' registry path in HKEY_LOCAL_MACHINE. ReadBornOnDate parses it only when
            // it is non-null.
            return
                RegistryUtils.ReadValue(
                    Registry.LocalMachine,
                    TouchpointAnalyticsClientConstants.VelvitoCalmelixRegistryPath + @"\HPActiveSupport\HPSF\Warranty",
                    "Born_On_Date");
        }

        /// <summary>
        /// Method to read the Born on date from Win8 registry entry.
        /// </summary>
        /// <returns>Born on date from Win8 registry entry.</returns>
        protected virtual DateTime? ReadBodFromWin8RegistryEntry()
        {
            DateTime? outValue = null;

            try
            {
                // Registry.LocalMachine converts to its name, HKEY_LOCAL_MACHINE, so the static
                // GetValue receives a full key path. A missing key or value, a non-binary value or
                // a too-short array makes one of the following steps throw, and the empty catch
                // turns that into a null result.
                byte[] oobeTimeStampBinaryValue =
                    (byte[])
                    Registry.GetValue(
                        Registry.LocalMachine + @"\Software\Microsoft\Windows\CurrentVersion\OOBE\Stats",
                        "EndTimeStamp",
                        RegistryValueKind.Binary);
                // Year, month and day are each two bytes read by BitConverter in the machine's
                // byte order, which is little-endian on x86 and x64. Bytes 4 and 5 are skipped.
                // Example: bytes E3 07 05 00 xx xx 0E 00 give year 0x07E3 = 2019, month 5 and day
                // 14.
                byte[] yearBinary = { oobeTimeStampBinaryValue[0], oobeTimeStampBinaryValue[1] };
                var monthBinary = new byte[] { oobeTimeStampBinaryValue[2], oobeTimeStampBinaryValue[3] };
                var dayBinary = new byte[] { oobeTimeStampBinaryValue[6], oobeTimeStampBinaryValue[7] };
                var day = BitConverter.ToUInt16(dayBinary, 0);
                var month = BitConverter.ToUInt16(monthBinary, 0);
                var year = BitConverter.ToUInt16(yearBinary, 0);
                // An out-of-range year, month or day makes the DateTime constructor throw, which
                // also ends in a null result.
                outValue = new DateTime(year, month, day);
            }
            catch (Exception )
            {
            }

            return outValue;
        }

        /// <summary>
        /// Retrieve registry value from the path given.
        /// </summary>
        /// <param name="inKeyName">Key name to read.</param>
        /// <param name="defaultValue">Default value to return in case no value is found.</param>
        /// <returns>The registry value read.</returns>
        protected virtual string RetrieveRegistryValue(string inKeyName, string defaultValue)
        {
            try
            {
                // The three keys are tried in order, and the first one that opens is used. A value
                // missing from that key returns the default without looking in the later keys.
                RegistryKey oKey = Registry.LocalMachine.OpenSubKey(SystemPropertiesRegKey);
                
                // Not all PCs use 'Software\IXVEVO\System Properties\'
                // Some use 'Software\Velvito-Calmelix\System Properties\'
                if (oKey == null)
                {
                    oKey = Registry.LocalMachine.OpenSubKey(SystemPropertiesRegKey2);

                    if (oKey == null)
                    {
                        // Check if entry found in PCs that use 'Software\IXVEVO Inc\System Properties\'
                        oKey = Registry.LocalMachine.OpenSubKey(SystemPropertiesRegKey3);
                        if (oKey == null)
                        {
                            // None of the three keys exists. This is logged at debug level only,
                            // and the default is returned, once for each requested value.
                            LOG.Debug(
                                                                "System Properties not found in registry.  No extended System 2.0 data collected.");
                            return defaultValue;
                        }
                    }
                }
                // Convert.ToString turns a missing value (null) into an empty string and gives
                // non-string values such as DWORDs as text, so the blank check below also covers a
                // missing value.
                string val = Convert.ToString(oKey.GetValue(inKeyName));
                oKey.Dispose();

                if (!string.IsNullOrEmpty(val) && !string.IsNullOrWhiteSpace(val))
                {
                    return val;
                }

                return defaultValue;
            }
            catch (Exception e)
            {
                // Any exception, for example from lacking access to the key, is logged and
                // reported as a warning event, and the caller still gets the default.
                string message = "Error retrieving system properties";
                LOG.Error(message, e);
                this.LogWindowsEventWarning(message, WindowsEventCodes.SystemPropertiesRegistryValueError);
                return defaultValue;
            }
        }

        /// <summary>
        /// Read ini value.
        /// </summary>
        /// <param name="iniFile">INI file path.</param>
        /// <param name="iniSection">INI section to read from.</param>
        /// <param name="iniKey">INI Key to read.</param>
        /// <param name="defaultValue">Default value to return in case no value is found.</param>
        /// <returns>The specific value read from the INI file.</returns>
        protected virtual string ReadIniValue(string iniFile, string iniSection, string iniKey, string defaultValue)
        {
            try
            {
                // The default is also handed to the parser. A setting that comes back empty or
                // whitespace is still replaced by the default below.
                string setting = IniParser.ForFile(iniFile).GetStringSetting(iniSection, iniKey, defaultValue);

                if (!string.IsNullOrEmpty(setting) && !string.IsNullOrWhiteSpace(setting))
                {
                    return setting;
                }
            }
            catch (Exception e)
            {
                // Exceptions from the INI reader are only logged; unlike the registry reader, no
                // Windows event is raised here.
                LOG.ErrorFormat(
                    "Error retrieving data from ini file {0} with section {1} and key {2}; Error: {3} ",
                    iniFile,
                    iniSection,
                    iniKey,
                    e.Message);
            }

            return defaultValue;
        }

        /// <summary>
        /// Method to read the processor name.
        /// </summary>
        /// <param name="dataQuery">ProviderDataQuery object.</param>
        /// <param name="keyName">Key to read.</param>
        /// <param name="defaultValue">Default  value to return in case no value is found.</param>
        /// <returns> returns the processor name of the device.</returns>
        protected virtual string ReadProcessorName(ProviderDataQuery dataQuery, string keyName, string defaultValue)
        {
            try
            {
                // Advances the shared query by exactly one row per call, whether or not the value
                // read is usable. A blank name on the first row therefore still moves the next
                // call on to the second row.
                if (dataQuery.MoveNext())
                {
                    string val = dataQuery.ReadString(keyName);

                    // A blank name is treated like a missing row and yields the default.
                    if (!string.IsNullOrEmpty(val) && !string.IsNullOrWhiteSpace(val))
                    {
                        return val;
                    }
                }
            }
            catch (Exception e)
            {
                // Read failures are logged at debug level and reported as an information event,
                // and the default is returned.
                string message = "Error to read ProcessorName from table 'Win32_Processor' Key: '" + keyName
                                 + "'.\nException : " + e.Message;
                LOG.Debug(message);
                base.LogWindowsEventInformation
                    (message,
                     WindowsEventCodes.ProcessorNameNotFoundInWin32Processor);
            }

            return defaultValue;
        }

        /// <summary>
        /// Method to read the Born on date.
        /// </summary>
        /// <returns>Returns the born on date.</returns>
        private DateTime? ReadBornOnDate()
        {
            // Tries three sources in order and returns the first date obtained. The order is the
            // BIOS string read through WMI, then the value from ReadBodFromHpsaRegistryEntry, then
            // ReadBodFromWin8RegistryEntry, whose null means no date was found anywhere.
            DateTime? dt = null; 
            var bodRaw = this.GetBiosBodData();

            try
            {
                if (!string.IsNullOrWhiteSpace(bodRaw))
                {
                    // Two layouts are passed, so "20190514" and "05/14/2019" both name 14 May
                    // 2019.
                    dt = TimeUtils.ParseDateTime(bodRaw , new[] { "yyyyMMdd", "MM/dd/yyyy" });
                    if (dt.HasValue)
                    {
                        // A parsed date ends the search here, and neither registry source is read.
                        return dt;
                    }

                    // ReSharper disable once RedundantAssignment
                    bodRaw = string.Empty;
                }
            }
            catch (Exception e)
            {
                // A parse exception clears bodRaw so that the registry fallback below still runs.
                bodRaw = string.Empty;
                string message = "Getting error while BIOS  HPSA Born on Date .";
                LOG.Info(message, e);
                this.LogWindowsEventInformation(message, WindowsEventCodes.WmiHpInstrumentedServiceError);
            }

            if (string.IsNullOrWhiteSpace(bodRaw))
            {
                string bodHpsa = this.ReadBodFromHpsaRegistryEntry();

                // A null registry value skips straight to the final source, and a string that does
                // not parse also falls through to it.
                if (bodHpsa != null)
                {
                    try
                    {
                        dt = TimeUtils.ParseDateTime(bodHpsa, new[] { "yyyyMMdd", "MM/dd/yyyy" });
                        if (dt.HasValue)
                        {
                            return dt;
                        }
                    }
                    catch (Exception ex)
                    {
                        string message = "Getting error while parsing  HPSA Born on Date .";
                        LOG.Info(message, ex);
                        this.LogWindowsEventInformation(message, WindowsEventCodes.WmiHpInstrumentedServiceError);
                    }
                }
            }

            // The final source, whose result, null included, is returned as is.
            return this.ReadBodFromWin8RegistryEntry();
        }

        /// <summary>
        /// Method to get IXVEVO BIOS BOD.
        /// </summary>
        /// <param name="whereClause"> where clause.</param>
        /// <returns>Returns provider data query value.</returns>
        private static ProviderDataQuery GetWMIQuery_HP_BIOSBod(string whereClause)
        {
            // Queries the HP_BIOSString class in this WMI namespace, filtered by the Name passed
            // in. It is called only with "Born On Date".
            string location = @"ROOT\IXVEVO\InstrumentedBIOS";
            return new ProviderDataQuery(
                "SELECT * FROM HP_BIOSString where Name = '" + whereClause + "'",
                location);
        }

        /// <summary>
        /// Method to Get Bois Bod Data.
        /// </summary>
        /// <returns>Return Bios Bod Data.</returns>
        private string GetBiosBodData()
        {
            string bodRaw = string.Empty;
            ProviderDataQuery instrumentedBios = null;
            try
            {
                instrumentedBios = GetWMIQuery_HP_BIOSBod("Born On Date");

                if (instrumentedBios != null)
                {
                    // Every matching row is read and the last Value wins. With no rows, bodRaw
                    // stays empty and ReadBornOnDate moves on to the registry.
                    while (instrumentedBios.MoveNext())
                    {
                        bodRaw = instrumentedBios.ReadString("Value");
                    }
                }
                else
                {
                    string message = @"ROOT\IXVEVO\InstrumentedBIOS HP_BIOSString' return NULL";
                    this.LogWindowsEventWarning(message, WindowsEventCodes.WmiQueryReturnedNull);
                }
            }
            catch (Exception e)
            {
                // Any exception from the query is logged and reported as an error event, and the
                // empty string is returned, which also sends ReadBornOnDate to its fallbacks.
                string message = "Bios String WMI does not exist";
                LOG.Error(message, e);
                this.LogWindowsEventError(message, WindowsEventCodes.WmiHpInstrumentedServiceError);
            }
            
            return bodRaw;
        }
    }
}
