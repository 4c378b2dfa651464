/*
 * Gathers firmware settings through WMI queries and turns them into at most one HPBiosDataClass
 * record per collection run. CollectNewDataClasses first calls GetBiosData, which reads every
 * HP_BIOSSetting row into name/value pairs. The Utils helpers then look each setting up by its
 * display name and convert it; a few fields are reshaped or fall back to alternate names. The
 * firmware version comes from a separate Win32_BIOS query. When no settings are read, nothing is
 * built, and the empty case is logged and written to the event log before the list is handed to
 * CollectOnlyNewDataclasses.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.HPBios;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.HPBios
{
    public class HPBiosProvider : Provider
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(HPBiosProvider));

        public override Type DataClassType
        {
            get
            {
                return typeof(HPBiosDataClass);
            }
        }

        public override WindowsEventCodes DefaultErrorCode
        {
            get
            {
                return WindowsEventCodes.HP_BIOS_PROVIDER_WMI_QUERY_ERROR;
            }
        }

        public override string Name
        {
            get
            {
                return "HPBios";
            }
        }

        /// <summary>
        /// Reads every row of HP_BIOSSetting in the ROOT\IXVEVO\InstrumentedBIOS namespace;
        /// because the method is virtual, a subclass can supply a different query.
        /// </summary>
        protected virtual ProviderDataQuery GetWMIQuery_HP_BIOSSetting()
        {
            var scope = @"ROOT\IXVEVO\InstrumentedBIOS";
            return new ProviderDataQuery("SELECT * FROM HP_BIOSSetting", scope);
        }

        /// <summary>
        /// Selects the HP_BIOSEnumeration rows whose Name equals the given text. The value is
        /// escaped before it is placed inside the single-quoted WQL literal, and a null value
        /// yields Name = ''.
        /// </summary>
        protected virtual ProviderDataQuery GetWMIQuery_HP_BIOSEnumeration(string whereClause)
        {
            var scope = @"ROOT\IXVEVO\InstrumentedBIOS";
            return new ProviderDataQuery($"SELECT * FROM HP_BIOSEnumeration where Name = '{EscapeWqlString(whereClause)}'", scope);
        }

        protected virtual ProviderDataQuery GetWMIQuery_HP_BIOSString(string whereClause)
        {
            var scope = @"ROOT\IXVEVO\InstrumentedBIOS";
            return new ProviderDataQuery($"SELECT * FROM HP_BIOSString where Name = '{EscapeWqlString(whereClause)}'", scope);
        }

        /// <summary>
        /// Doubles backslashes first, then puts a backslash before each single quote; in the
        /// reverse order the backslash added before a quote would itself be doubled. For example
        /// a\b'c becomes a\\b\'c. Null passes through as null.
        /// </summary>
        private static string EscapeWqlString(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Has no scope argument, unlike the firmware setting queries, so it runs in whatever
        /// namespace ProviderDataQuery uses by default.
        /// </summary>
        protected virtual ProviderDataQuery GetWmiQuery_BIOSVersion()
        {
            return new ProviderDataQuery($"SELECT * FROM Win32_BIOS");
        }

        /// <summary>
        /// Builds a record only when GetBiosData returns a non-empty list; otherwise dataClasses
        /// stays empty. Either way the list goes to CollectOnlyNewDataclasses, so the empty case
        /// still reaches it.
        /// </summary>
        public override void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector)
        {
            var dataClasses = new List<HPBiosDataClass>();

            var dataClass = new HPBiosDataClass();
            
            // Null means the rows could not be read. An empty list means the setting query could
            // not be built or returned no named rows. Both cases skip building the record.
            var data = GetBiosData();

            if (data != null && data.Count > 0)
            {
                dataClass.DateTime = DateTime.Now;
                dataClass.SecUUID = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("UUID"));
                // The ?? operator falls back only when the first lookup returns null, that is,
                // when no row carries that name; an empty value from the first setting is kept.
                dataClass.SecFB = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("FeatureByte")) ??
                                  Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("EnterFeatureByte"));
                dataClass.SecBuildID = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("BuildId")) ??
                                       Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("EnterBuildId"));

                dataClass.RunPowMgmt = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("RunPowMgt"));
                dataClass.Multiprocessor = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("Multiprocessor"));
                dataClass.Hyperthreading = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("Hyperthreading"));
                dataClass.TurboMode = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("TurboMode"));
                dataClass.VTx = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("VTx"));
                dataClass.ChasisSN = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("ChassisNo"));
                dataClass.FamilyName = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("FamilyName"));
                dataClass.MEFWVer = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("FirmwareVer"));
                dataClass.MEMgmtMd = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("MgtMode"));
                dataClass.AstTrackNo = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("AsstTrack"));
                dataClass.IdlPowSvngs = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("IdlePower"));
                dataClass.IntgVideo = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("IntgVideo"));
                dataClass.PS2MsWakeup = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("MouseWakeUp"));
                dataClass.SlpStBlnkRts = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("BlinkRates"));
                dataClass.S5MaxPowSav = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("PowerSavings"));
                dataClass.SATAPowMgmt = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("SATAPwrMgt"));

                // The password entries hold the IsSet value read in GetBiosData, converted to int;
                // missing or non-numeric text gives -1.
                dataClass.BIOSAPS = Utils.GetNewBiosAttributeIntValue(Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("BIOSAPS")));
                dataClass.POSTPS = Utils.GetNewBiosAttributeIntValue(Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("POSTPS")));
                dataClass.RBIOSDGU = Utils.GetNewBiosAttributeValue(Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("RBIOSDGU")));
                dataClass.FASTBOOT = Utils.GetNewBiosAttributeValue(Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("FASTBOOT")));
                dataClass.USBSBoot = Utils.GetNewBiosAttributeValue(Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("USBSBoot")));
                dataClass.NetPXEBoot = Utils.GetNewBiosAttributeValue(Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("NetPXEBoot")));
                dataClass.LBO = Utils.GetNewBiosAttributeValue(Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("LBO")));
                // The exact text "<no legacy boot options available>" counts as no value, so LBO
                // becomes null instead of that message.
                if (string.Compare(dataClass.LBO, "<no legacy boot options available>") == 0)
                {
                    dataClass.LBO = null;
                }
                // Commas in the list become '|', so "USB,Network" becomes "USB|Network"; the
                // IsNullOrEmpty check keeps null from reaching Replace.
                if (!string.IsNullOrEmpty(dataClass.LBO))
                {
                    dataClass.LBO = dataClass.LBO.Replace(',', '|');
                }
                dataClass.UEFIBO = Utils.GetNewBiosAttributeValue(Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("UEFIBO")));
                if (!string.IsNullOrEmpty(dataClass.UEFIBO))
                {
                    dataClass.UEFIBO = dataClass.UEFIBO.Replace(',', '|');
                }
                dataClass.SSBIOSSP = Utils.GetNewBiosAttributeValue(Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("SSBIOSSP")));
                dataClass.EHPFIPD = Utils.GetNewBiosAttributeValue(Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("EHPFIPD")));
                dataClass.SSSEP = Utils.GetNewBiosAttributeValue(Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("SSSEP")));
                dataClass.VTD = Utils.GetNewBiosAttributeValue(Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("VTD")));
                dataClass.FASTCHARGE = Utils.GetNewBiosAttributeValue(Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("FASTCHARGE")));
                dataClass.DPTF = Utils.GetNewBiosAttributeValue(Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("DPTF")));

                // Reads "Video Memory Size" and, if that is missing or empty, "UMA Video Memory
                // Size". The " MB" suffix is removed before conversion, so "256 MB" becomes 256,
                // while any other text that is not a plain integer gives -1.
                string vms = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("VMS"));

                if (string.IsNullOrEmpty(vms))
                {
                    vms = Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("VMSWIN7"));
                }

                if (!string.IsNullOrEmpty(vms))
                {
                    vms = vms.Replace(" MB", "");
                }

                dataClass.VMS = Utils.GetNewBiosAttributeIntValue(vms);

                dataClass.BHM = Utils.GetNewBiosAttributeValue(Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("BHM")));
                dataClass.LANWLANswitching = Utils.GetNewBiosAttributeValue(Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("LANWLANswitching")));
                dataClass.LANWWANswitching = Utils.GetNewBiosAttributeValue(Utils.GetBiosAttributeValue(data, Utils.GetBiosAttribute("LANWWANswitching")));
                // Runs a second, independent query. If it fails, GetHPBIOSVersion logs the failure
                // and Version stays null, but the record is still added.
                dataClass.Version = GetHPBIOSVersion<string>(GetWmiQuery_BIOSVersion(), "SMBIOSBIOSVersion");
                dataClasses.Add(dataClass);
            }

            var errorMessage = "No data found for HPBiosProvider, therefore, no file will be generated.";

            // The list is empty here only when no settings were read, since a non-empty settings
            // list always adds the record; the message is logged at Info and written to the event
            // log as NO_DATA_AVAILABLE.
            if (dataClasses.Count.Equals(0))
            {
                LOG.Info(errorMessage);

                EventLogUtils.WriteEntryInEvents(errorMessage, EventLogEntryType.Information, WindowsEventCodes.NO_DATA_AVAILABLE);
            }

            CollectOnlyNewDataclasses(dataClasses, providerStateFile, dataClassCollector);
        }

        /// <summary>
        /// Returns the settings as name/value pairs. It returns an empty list when building the
        /// setting query throws, and null when the query is null or reading rows throws part way;
        /// in that last case the rows already read are discarded. A row that fails on its own is
        /// skipped and reading continues.
        /// </summary>
        private List<BiosData> GetBiosData()
        {
            var data = new List<BiosData>();
            ProviderDataQuery wmiResult = null;
            try
            {
                wmiResult = GetWMIQuery_HP_BIOSSetting();
            }
            catch (Exception e)
            {
                // The failure is recorded as a warning event with the exception message appended,
                // and an empty list is returned.
                var errorMessage = "IXVEVO Bios Setting WMI does not exist for this device.";
                LOG.Info(errorMessage);

                EventLogUtils.WriteEntryInEvents(errorMessage + e.Message, EventLogEntryType.Warning, WindowsEventCodes.WMI_DOESNOT_EXIST_ON_THIS_DEVICE);

                return data;
            }

            if (wmiResult == null)
                return null;

            try
            {
                while (wmiResult.MoveNext())
                {
                    try
                    {
                        var name = wmiResult.ReadString("Name");
                        if (!string.IsNullOrEmpty(name))
                        {
                            BiosData biosData;
                            // The two password entries are read from their IsSet property rather
                            // than CurrentValue; if IsSet cannot be read, the entry is still added
                            // with a null Value.
                            if (string.Compare(name, "Setup Password") == 0 || string.Compare(name, "Power-On Password") == 0)
                            {
                                biosData = new BiosData
                                {
                                    Name = name
                                };
                                try
                                {
                                    biosData.Value = wmiResult.ReadString("IsSet");
                                }
                                catch (Exception)
                                {
                                    // Some machine do not have this object
                                }
                            }
                            else
                            {
                                biosData = new BiosData
                                {
                                    Name = name
                                };
                                // Tries CurrentValue first and falls back to Value; if Value also
                                // throws, the exception leaves this row's try block and the row is
                                // not added.
                                try
                                {
                                    biosData.Value = wmiResult.ReadString("CurrentValue");
                                }
                                catch (Exception)
                                {
                                    biosData.Value = wmiResult.ReadString("Value");
                                }
                            }

                            data.Add(biosData);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return data;
        }

        /// <summary>
        /// Returns the Value of the HP_BIOSString row named by the UUID display name, taking the
        /// last row if several match. It returns null when the query cannot be built, is null, or
        /// throws while reading.
        /// </summary>
        private string GetUUID()
        {
            string uuid = null;
            ProviderDataQuery wmiResult = null;
            try
            {
                wmiResult = GetWMIQuery_HP_BIOSString(Utils.GetBiosAttribute("UUID"));
            }
            catch (Exception e)
            {
                var errorMessage = "Bios String WMI does not exist. ";
                LOG.Info(errorMessage);

                EventLogUtils.WriteEntryInEvents(errorMessage + e.Message, EventLogEntryType.Warning, WindowsEventCodes.WMI_DOESNOT_EXIST_ON_THIS_DEVICE);

                return uuid;
            }

            if (wmiResult == null)
                return uuid;

            try
            {
                while (wmiResult.MoveNext())
                {
                    uuid = wmiResult.ReadString("Value");
                }
            }
            catch (Exception)
            {
                return null;
            }

            return uuid;
        }

        /// <returns>BIOS version. In case of error returns the default value of type T</returns>
        public T GetHPBIOSVersion<T>(ProviderDataQuery wmiResult, string propertyName)
        {
            // Keeps the converted property of the last row read, so with several Win32_BIOS rows
            // the last one wins. It returns default(T), which is null for string, when the query
            // is null, has no rows, or throws.
            T ret = default(T);

            try
            {
                if (wmiResult != null)
                {
                    while (wmiResult.MoveNext())
                    {
                        // Convert.ChangeType turns the text into T; for a value type such as int,
                        // a null or non-numeric string throws and ends in the catch below.
                        ret = (T)Convert.ChangeType(wmiResult.ReadString(propertyName), typeof(T));
                    }
                }
                else
                {
                    // A null query is only a warning; the method still returns default(T).
                    var warningMessage = @"root\CIMV2\Win32_BIOS SMBIOSBIOSVersion' return NULL";
                    LogWindowsEventWarning(warningMessage, WindowsEventCodes.WMI_DOESNOT_EXIST_ON_THIS_DEVICE);
                }
            }
            catch (Exception e)
            {
                // Any exception, whether from reading rows or from converting, is logged as an
                // error with the exception and sent to the event log without its message.
                var errorMessage = "Bios String WMI does not exist";
                LOG.Error(errorMessage, e);

                LogWindowsEventError(errorMessage, WindowsEventCodes.WMI_DOESNOT_EXIST_ON_THIS_DEVICE);
            }

            return ret;
        }
    }
}
