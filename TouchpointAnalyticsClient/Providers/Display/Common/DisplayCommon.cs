/*
 * Builds and persists the list of attached displays. GetNowDataClasses walks the
 * Win32_DesktopMonitor rows; for each real monitor it takes identity details from the monitor's
 * EDID, falls back to a matching WMIMonitorID record and then to "Unknown", and adds the connector
 * code from WmiMonitorConnectionParams matched on the same instance name. SaveBaseLine compares
 * that list with the snapshot on file, appends a "missing" entry for each saved display no longer
 * present, then replaces the snapshot and records its file hash for IsSnapshotDirty.
 * CollectRealTimeDataClasses reads the appended entries back as display objects.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Display;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Display.Common
{
    static class DisplayCommon
    {
        static readonly ILog LOG = LogManager.GetLogger(typeof(DisplayCommon));

        /// <summary>
        /// A row whose monitor type equals this after lower-casing is skipped.
        /// </summary>
        public const string INVALID_MONITORTYPE = "default monitor";

        /// <summary>
        /// In-memory copy of the last snapshot saved by this process; it is replaced only when a
        /// non-empty list is saved.
        /// </summary>
        static List<DisplayDataClass> _baseLine = new List<DisplayDataClass>();

        public static List<DisplayDataClass> BaseLine { get { return _baseLine ?? new List<DisplayDataClass>(); } }

        static PnPMonitorHelper _filehelper = new PnPMonitorHelper(Name);

        /// <summary>
        /// Hash taken right after the last save. A null hash or a null file hash counts as empty,
        /// so the snapshot reads as dirty when a file exists that this process has not written.
        /// </summary>
        static string _hash;
        public static bool IsSnapshotDirty
        {
            get
            {
                string current = _filehelper.GetFileHash() ?? string.Empty;
                return (_hash ?? string.Empty) != current;
            }
        }

        public static string Name
        {
            get { return "Display"; }
        }

        #region File and data operations

        /// <summary>
        /// Returns an empty list if the WMI query cannot be built or comes back null. Otherwise it
        /// loads all WMIMonitorID rows and connection rows once, then matches them by instance name
        /// for each desktop-monitor row.
        /// </summary>
        public static List<DisplayDataClass> GetNowDataClasses()
        {
            LOG.Info("Getting data classes");
            List<DisplayDataClass> ret = new List<DisplayDataClass>();

            ProviderDataQuery query;

            try
            {
                query = GetDesktopMonitorWmiQuery();

                if (query == null)
                {
                    throw new Exception(string.Format("got error {0}", Commons.Objects.WindowsEventCodes.InvalidWMIInstance));
                }
            }
            catch (Exception ex)
            {
                LOG.Info("exception getting wmi query - " + ex.Message);
                return ret;
            }

            List<WMIMonitorIdData> monitors = GetWMIMonitorData();
            List<MonitorConnectionParamData> videoOutputTechnologies = GetMonitorConnectionParam();

            while (query.MoveNext())
            {
                DisplayDataClass dc = new DisplayDataClass();
                dc.Detected = "detected";
                // Each display is stamped "detected" at collection time; SaveRTEntry later
                // overwrites both fields for logged events.
                dc.DateTime = DateTime.Now;

                try
                {
                    var displayName = query.ReadString("PNPDeviceID");
                    var monitorType = query.ReadString("monitorType");

                    // Rows without a PnP device ID, and generic monitor rows, produce no entry.
                    if (!string.IsNullOrEmpty(displayName) && !monitorType.ToLower().Equals(INVALID_MONITORTYPE))
                    {
                        dc.DisplayName = displayName;
                        dc.DeviceID = query.ReadString("DeviceID");
                        dc.MonitorType = query.ReadString("MonitorType");
                        // ReadUshort's result widens to uint for the display-type table lookup.
                        dc.DisplayType = Utils.GetDisplayType(query.ReadUshort("DisplayType"));

                        dc.Status = query.ReadString("Status");
                        dc.ScreenHeight = query.ReadUint("ScreenHeight");
                        dc.ScreenWidth = query.ReadUint("ScreenWidth");

                        var monitorName = Utils.GetMonitorId(dc.DisplayName);

                        // Looked up before TryEdid but used only if reading the EDID fails.
                        var monitorData = (monitors.Count() > 0) ? monitors.Where(x => x.InstanceName.Equals(monitorName)).FirstOrDefault() : null;

                        // EDID values win. On success TryEdid also replaces MonitorType and, when
                        // its dimensions are non-zero, the screen size just read from WMI.
                        if (TryEdid(dc))
                        {
                            LOG.Info(dc.DisplayName + " got value from EDID");
                        }
                        else if (monitorData != null)
                        {
                            LOG.Info(dc.DisplayName + " got value from monitor ID");

                            dc.Manufacturer = monitorData.ManufactureName;
                            dc.InstanceName = monitorData.InstanceName;
                            dc.DisplaySerialNumber = monitorData.SerialNumberId;
                            dc.ManufactureDate = Utils.FirstDateOfWeek(monitorData.WeekOfManufacture, monitorData.YearOfManufacture);
                            dc.DisplayProductID = monitorData.ProductCodeId;
                        }
                        else
                        {
                            LOG.Info(dc.DisplayName + " failed [Unknown]");

                            dc.Manufacturer = "Unknown";
                            dc.InstanceName = "Unknown";
                            dc.DisplaySerialNumber = "Unknown";
                            dc.ManufactureDate = null;
                            dc.DisplayProductID = "Unknown";
                        }

                        // Stores the raw numeric connector code of the first row with the same
                        // instance name. The result is null when connection rows exist but none
                        // match, and "Unknown" when there are no rows.
                        dc.VideoOutput = (videoOutputTechnologies.Count() > 0) ?
                                              videoOutputTechnologies.Where(x => x.InstanceName == monitorName).Select(i => i.VideoOutputTechnology).FirstOrDefault()
                                            : "Unknown";


                        LOG.Debug("Found " + dc);
                        ret.Add(dc);
                    }
                    else
                    {
                        LOG.Info(string.Format("Display name is null, therefore, no data will be collected."));
                    }
                }
                catch (Exception ex1)
                {
                    var log = "Exception parsing Display data provider: " + ex1.Message;
                    LOG.Warn(log, ex1);
                }
            }

            LOG.Info(string.Format("Collected new displays : {0}", ret.Count));

            return ret;
        }

        /// <summary>
        /// With no argument, every desktop monitor is returned. Otherwise backslashes and single
        /// quotes are escaped for the WQL string literal, so "A\B" is sent as 'A\\B'.
        /// </summary>
        public static ProviderDataQuery GetDesktopMonitorWmiQuery(string pnpDeviceID = null)
        {
            var queryString = "SELECT * FROM Win32_DesktopMonitor";

            if (!string.IsNullOrEmpty(pnpDeviceID))
            {
                var value = pnpDeviceID.Replace("\\", "\\\\").Replace("'", "\\'");
                queryString = queryString + " where pnpdeviceid = '" + value + "'";
            }

            return new ProviderDataQuery(queryString);
        }

        /// <summary>
        /// Runs in the ROOT\WMI namespace. A device ID filter is first passed through
        /// Utils.GetMonitorId so it matches the "_0" form of WMIMonitorID instance names.
        /// </summary>
        public static ProviderDataQuery GetMonitorIDWMIQuery(string pnpDeviceID = null)
        {
            var queryPath = @"ROOT\WMI";
            var queryString = "select * from WMIMonitorID";

            if (!string.IsNullOrEmpty(pnpDeviceID))
            {
                var value = Utils.GetMonitorId(pnpDeviceID).Replace("\\", "\\\\").Replace("'", "\\'");
                queryString = queryString + " where instancename  = '" + value + "'";
            }

            return new ProviderDataQuery(queryString, queryPath);
        }

        /// <summary>
        /// Unlike the monitor-ID query, the instance name here is used as given, apart from
        /// escaping.
        /// </summary>
        public static ProviderDataQuery GetWMIMonitorConnectionParams(string instanceName = null)
        {
            var queryPath = @"ROOT\WMI";
            var queryString = "SELECT * FROM WmiMonitorConnectionParams";

            if (!string.IsNullOrEmpty(instanceName))
            {
                var value = instanceName.Replace("\\", "\\\\").Replace("'", "\\'");
                queryString = queryString + " where InstanceName = '" + value + "'";
            }

            LOG.Debug("connection param : " + queryString);

            return new ProviderDataQuery(queryString, queryPath);
        }

        /// <summary>
        /// Returns null if the query cannot be created. Rows that fail to read are logged and
        /// skipped.
        /// </summary>
        private static List<WMIMonitorIdData> GetWMIMonitorData()
        {
            var data = new List<WMIMonitorIdData>();
            ProviderDataQuery query;
            try
            {
                query = GetMonitorIDWMIQuery();
            }
            catch (Exception ex)
            {
                var log = "Error while fetching values from MonitorID WMI: " + ex.Message;
                LOG.Warn(log, ex);
                return null;
            }

            while (query.MoveNext())
            {
                try
                {
                    WMIMonitorIdData wmiData = new WMIMonitorIdData();
                    wmiData.ManufactureName = StringUtils.ConvertASCIIToString(query.ReadUshortArray("ManufacturerName"));
                    wmiData.Active = query.ReadBool("Active");
                    // Trimmed and upper-cased to equal the key that Utils.GetMonitorId produces.
                    wmiData.InstanceName = query.ReadString("InstanceName").Trim().ToUpper();
                    wmiData.SerialNumberId = StringUtils.ConvertASCIIToString(query.ReadUshortArray("SerialNumberID"));
                    wmiData.ProductCodeId = StringUtils.ConvertASCIIToString(query.ReadUshortArray("ProductCodeID"));
                    // Week and year are kept as text; Utils.FirstDateOfWeek parses them when the
                    // record is used.
                    wmiData.WeekOfManufacture = query.ReadString("WeekOfManufacture");
                    wmiData.YearOfManufacture = query.ReadString("YearOfManufacture");

                    data.Add(wmiData);
                }
                catch (Exception ex)
                {
                    var log = "Exception parsing Monitor ID data: " + ex.Message;
                    LOG.Warn(log, ex);
                }
            }

            return data;
        }

        /// <summary>
        /// Returns null if the query cannot be created; this loop has no per-row handler.
        /// </summary>
        private static List<MonitorConnectionParamData> GetMonitorConnectionParam()
        {
            var data = new List<MonitorConnectionParamData>();
            ProviderDataQuery query;
            try
            {
                query = GetWMIMonitorConnectionParams();
            }
            catch (Exception ex)
            {
                var log = "Error while fetching values from Monitor Connetion Param WMI: " + ex.Message;
                LOG.Warn(log, ex);
                return null;
            }

            while (query.MoveNext())
            {
                MonitorConnectionParamData wmiData = new MonitorConnectionParamData();
                wmiData.InstanceName = query.ReadString("InstanceName").ToUpper();
                // Kept as the decimal code, not the description from
                // Utils.GetVideoOutputTechnology.
                wmiData.VideoOutputTechnology = query.ReadUint("VideoOutputTechnology").ToString();

                data.Add(wmiData);
            }

            return data;
        }

        #endregion

        #region EDID

        /// <summary>
        /// In full mode this fills identity fields, EDID version and screen size from the EDID;
        /// with getDimensionOnly it only updates the size. It returns true only for a valid EDID,
        /// and reading errors are logged and give false.
        /// </summary>
        public static bool TryEdid(DisplayDataClass dc, bool getDimensionOnly = false)
        {
            global::DisplayProvider.EDID edid;
            LOG.Info("For [" + dc.DisplayName + "]");
            var ret = false;
            // In dimension-only mode a non-zero height alone counts as already known, and the EDID
            // is not read.
            if (getDimensionOnly && dc.ScreenHeight != 0)
            {
                LOG.Debug("Already non-zero dimensions");
                return true;
            }
            try
            {
                edid = new global::DisplayProvider.EDID(dc.DisplayName);
                if (edid.IsValidEDID)
                {
                    LOG.Debug("Get EDID success");
                    ret = true;
                    if (!getDimensionOnly)
                    {
                        dc.MonitorType = edid.DisplayName;
                        dc.Manufacturer = edid.ManufacturerCode;
                        dc.InstanceName = Utils.GetMonitorId(dc.DisplayName);
                        dc.DisplaySerialNumber = edid.DeviceSerialNumber;
                        var year = edid.ManufactureYear;
                        var week = edid.ManufactureWeek;
                        LOG.Debug(string.Format("[{0}]/[{1}] = {2}", year, week, edid.ManufacturerDate));
                        // Week is passed first, matching FirstDateOfWeek's parameter order.
                        dc.ManufactureDate = Utils.FirstDateOfWeek(week, year);
                        dc.DisplayProductID = edid.ProductCode;
                        dc.EDIDVersion = edid.EDIDVersion.ToString();
                    }
                    var screenHeight = edid.ScreenHeight;
                    var screenWidth = edid.ScreenWidth;
                    // Zero in either EDID dimension keeps the sizes already on the object.
                    if (screenHeight != 0 && screenWidth != 0)
                    {
                        dc.ScreenHeight = screenHeight;
                        dc.ScreenWidth = screenWidth;
                    }
                }
                else
                {
                    LOG.Info("Get EDID failed [Reason:Invalid]");
                }
            }
            catch (Exception)
            {
                LOG.Info("Exception reading EDID data");
            }
            LOG.Debug(string.Format("EDID success : {0}", ret));
            return ret;
        }

        #endregion

        #region Baseline & RT

        /// <summary>
        /// The old snapshot is read before the new one is saved, so the comparison sees the
        /// previous state. If nothing is collected now, the list is not saved, so the same displays
        /// are reported missing again on the next call.
        /// </summary>
        public static void SaveBaseLine()
        {
            LOG.Debug("Getting old snapshot");
            var old = GetBaseLine();

            LOG.Debug("Getting snapshot to save");
            var now = GetNowDataClasses();

            if (old != null)
            {
                foreach (var oldItem in old)
                {
                    // Displays are matched by ID; an old entry with no match is logged as a
                    // "missing" event stamped with the current time.
                    var nowItem = now.Find(n => n.ID == oldItem.ID);
                    if (nowItem == null)
                    {
                        LOG.Info("Found [" + oldItem.ID + "] missing on comparison");
                        SaveRTEntry("missing", DateTime.Now, oldItem);
                    }
                }
            }

            SaveBaseLine(now);
        }

        static List<DisplayDataClass> GetBaseLine()
        {
            return _filehelper.GetBaseLine<DisplayDataClass>();
        }

        /// <summary>
        /// Null or empty lists are ignored. The hash is taken after writing, so IsSnapshotDirty is
        /// false right after a save.
        /// </summary>
        public static void SaveBaseLine(List<DisplayDataClass> snapshot)
        {
            if (snapshot != null && snapshot.Count > 0)
            {
                LOG.Info("Saving baseline ...");
                _baseLine = snapshot;
                _filehelper.SaveBaseLine(snapshot);
                _hash = _filehelper.GetFileHash();
            }
        }

        /// <summary>
        /// Each stored entry is deserialized from JSON, and entries that fail are skipped. A null
        /// result from the helper gives an empty list, and forCollection is passed through
        /// unchanged.
        /// </summary>
        public static List<DisplayDataClass> CollectRealTimeDataClasses(bool forCollection = true)
        {
            LOG.Info("getting persisted entries");

            var ret = new List<DisplayDataClass>();

            var events = new PnPMonitorHelper(Name, "yyyyMMdd").GetEntries(forCollection);

            foreach (var json in events ?? Enumerable.Empty<string>())
            {
                try
                {
                    var item = JsonConvert.DeserializeObject<DisplayDataClass>(json);
                    ret.Add(item);
                }
                catch (Exception ex)
                {
                    LOG.Debug("Err deserializing" + ex.Message);
                }
            }

            LOG.Info(string.Format("collected [{0}]", ret.Count));

            return ret;
        }

        /// <summary>
        /// Overwrites Detected and DateTime on the passed object itself before serializing it.
        /// Returns false for a null object or when serialization gives an empty string.
        /// </summary>
        public static bool SaveRTEntry(string eventType, DateTime eventDatetime, DisplayDataClass dataClass)
        {
            var itemAdded = false;
            if (dataClass != null)
            {
                LOG.Debug("found success; adding entry");
                dataClass.Detected = eventType;
                dataClass.DateTime = eventDatetime;
                var save = DataclassToSave(dataClass);
                if (!string.IsNullOrEmpty(save))
                {
                    _filehelper?.SaveEntry(save);
                    LOG.Debug("Addition Success");
                    itemAdded = true;
                }
            }
            else
            {
                LOG.Debug("Didn't find anything to save; skipping");
            }
            return itemAdded;
        }

        /// <summary>
        /// A serialization error gives an empty string, which SaveRTEntry treats as nothing to
        /// save.
        /// </summary>
        static string DataclassToSave(DisplayDataClass dc)
        {
            string json;
            try
            {
                json = JsonConvert.SerializeObject(dc);
            }
            catch (Exception)
            {
                return string.Empty;
            }
            return json;
        }

        #endregion
    }
}
