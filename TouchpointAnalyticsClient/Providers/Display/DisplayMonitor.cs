/*
 * Watches PnP entity events and turns monitor arrivals and removals into display records. Events
 * whose ClassGuid matches the monitor class are resolved to a DisplayDataClass, from EDID plus WMI
 * on arrival or from earlier records on removal, and then passed to DisplayCommon.SaveRTEntry.
 * Saved arrivals are also kept in _capturedEvents. Time-triggered events fold those records into
 * the DisplayCommon baseline when it is marked dirty, and OnCompleted does so every time.
 * AfterSubscribe must run first, because it creates the captured list that the other paths use.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Providers.Display
{
    using global::System;
    using global::System.Collections.Generic;
    using Commons.MonitorModels;
    using Commons.Objects;
    using Commons.Utils;
    using Newtonsoft.Json;
    using Service.EventMonitor;
    using Providers.Display.Common;
    using log4net;
    using log4net.Config;
    using DataClasses.Display;

    class DisplayMonitor : Subscriber<PnPEntityModel>
    {
        /// <summary>
        /// Compared with the event's ClassGuid by ordinal, case-sensitive string equality, so the
        /// same GUID in another letter case does not match.
        /// </summary>
        private const string _monitorClassGuid = @"{4d36e96e-e325-11ce-bfc1-08002be10318}";
        private const string _monitorClassService = @"monitor";

        private static readonly ILog LOG = LogManager.GetLogger(typeof(DisplayMonitor));

        /// <summary>
        /// The name of the Subscriber
        /// </summary>
        public override string Name => DisplayCommon.Name;


        /// <summary>
        /// Detected displays captured since the last snapshot
        /// </summary>
        private List<DisplayDataClass> _capturedEvents;

        /// <summary>
        /// Runs after the subscriber subscribes to its watcher; saves the baseline and starts a new list of captured events.
        /// </summary>
        public override void AfterSubscribe()
        {
            try
            {
                // The baseline is saved before the captured list is created. If saving throws, the
                // list stays null and the failure is rethrown as a new Exception that carries only
                // the message text.
                DisplayCommon.SaveBaseLine();
                _capturedEvents = new List<DisplayDataClass>();
            }
            catch (Exception e)
            {
                var message = "cannot start subscriber : " + e.Message;
                LOG.Info(message);
                throw new Exception(message);
            }
        }

        private static object GetManagementProperty(PnPEntityModel value, string property)
        {
            return value.Message.GetPropertyValue(property);
        }


        /// <summary>
        /// Process the state change of a monitor device, or update the snapshot on a timed event.
        /// </summary>
        /// <param name="message">The instance containing the event data for PnPEntity event.</param>
        public override void ProcessMessage(PnPEntityModel message)
        {
            if (message.Message != null)
            {
                // The null-conditional calls turn a missing ClassGuid or PNPDeviceID into null,
                // which fails the checks below instead of throwing.
                string classGuid = GetManagementProperty(message, @"ClassGuid")?.ToString();
                if (_monitorClassGuid.Equals(classGuid))
                {
                    // ok the arrive/remove event concerns a monitor
                    DisplayDataClass dataClass = null;
                    LOG.Info($@"Display was changed");
                    string instanceName = GetManagementProperty(message, @"PNPDeviceID")?.ToString();

                    if (!string.IsNullOrEmpty(instanceName))
                    {
                        LOG.Debug($@"found - {instanceName}");
                        LOG.Debug($@"Case : {message.EventType}");

                        // Only the event type "missing" counts as a removal; every other event
                        // type for a monitor is handled as an arrival.
                        dataClass = message.EventType == @"missing"
                            ? this.GetDataCaseMissing(instanceName)
                            : GetDataCaseDetected(instanceName);
                    }
                    else
                    {
                        LOG.Warn(@"No instance name found; skipping entry");
                    }

                    // The entry is passed on even when no record was found or the instance name
                    // was empty. The method then returns, so monitor events never reach the timer
                    // branch.
                    this.TrySaveEntry(message, dataClass);
                    return;
                }
            }

            // Reached for devices that are not monitors and for events without a management
            // object; only the time-triggered type leads to a snapshot update.
            if (@"timetriggered" == message.EventType)
            {
                this.UpdateSnapshot();
            }
        }

        /// <inheritdoc />
        public override void OnCompleted()
        {
            // The forced save runs before base completion, so records captured since the last
            // timer event are merged into the baseline.
            this.UpdateSnapshot(true);
            base.OnCompleted();
        }


        /// <summary>
        /// Saves the baseline together with the captured events when forced or when the snapshot is dirty.
        /// </summary>
        /// <param name="forced">Save even if the snapshot is not dirty.</param>
        private void UpdateSnapshot(bool forced = false)
        {
            try
            {
                if (forced || DisplayCommon.IsSnapshotDirty)
                {
                    // Builds a new list of baseline records followed by captured ones, and clears
                    // the captured list before saving, so each captured record is merged once.
                    List<DisplayDataClass> baseLine = new List<DisplayDataClass>();
                    baseLine.AddRange(DisplayCommon.BaseLine);
                    baseLine.AddRange(this._capturedEvents);
                    this._capturedEvents.Clear();
                    DisplayCommon.SaveBaseLine(baseLine);
                }

            }
            catch (Exception e)
            {
                LOG.Warn(e.Message + @" while updating");
            }
            LOG.Info(@"Snapshot updated");
        }

        private void TrySaveEntry(PnPEntityModel message, DisplayDataClass classToSave)
        {
            var saved = DisplayCommon.SaveRTEntry(message.EventType, message.EventTime, classToSave);
            // Only accepted entries whose Detected value is "detected" are kept, so removals and
            // rejected saves never enter the captured list.
            if (saved && classToSave.Detected == @"detected")
            {
                this._capturedEvents.Add(classToSave);
            }
        }

        /// <summary>
        /// Finds the removed display in the captured events or in the snapshot and takes it out.
        /// </summary>
        /// <returns>The removed display, or null if it was not found.</returns>
        private DisplayDataClass GetDataCaseMissing(string pnpDeviceID)
        {
            LOG.Debug(@"Looking in csv data");
            // from the last non removed instanceName entry
            DisplayDataClass missingDataClass = _capturedEvents.FindLast(delegate(DisplayDataClass csv) { return csv.DisplayName == pnpDeviceID; });
            if (missingDataClass != null)
            {
                // Removing the captured match means that a second removal event for the same
                // device falls through to the baseline search.
                this._capturedEvents.Remove(missingDataClass);
            }
            else
            {
                LOG.Debug(@"searching through snapshot");
                missingDataClass = DisplayCommon.BaseLine.Find(delegate(DisplayDataClass bl) { return bl.DisplayName == pnpDeviceID; });
                if (missingDataClass != null)
                {
                    DisplayCommon.BaseLine.Remove(missingDataClass);
                }
            }

            return missingDataClass;
        }

        private DisplayDataClass GetDataCaseDetected(string pnpdeviceid)
        {
            // DisplayName starts as the PNP device ID so that later removal events can match this
            // record; TryEdid receives the record and false, and its result picks the path below.
            DisplayDataClass displayDataClass = new DisplayDataClass() { DisplayName = pnpdeviceid };

            LOG.Debug(@"Trying get data from EDID");
            if (!DisplayCommon.TryEdid(displayDataClass, false))
            {
                GetDataClassFromWmi(ref displayDataClass);
                if (displayDataClass == null)
                {
                    // trying a new way....
                    LOG.Debug(@"Searching current collection");
                    displayDataClass = this._capturedEvents.FindLast(delegate (DisplayDataClass cap)
                    {
                        return cap.DisplayName == pnpdeviceid;
                    });
                    if (displayDataClass == null)
                    {
                        LOG.Debug(@"Finding in snapshot");
                        displayDataClass = DisplayCommon.BaseLine.Find(delegate (DisplayDataClass bl)
                        {
                            return bl.DisplayName == pnpdeviceid;
                        });
                    }
                }
            }
            else
            {
                // On the EDID path, WMI still supplies the device ID, type, status and video
                // output; it supplies screen size only when both dimensions are still 0.
                if (!GetDataFromDesktopMonitorWMI(displayDataClass, pnpdeviceid))
                {
                    // No desktop monitor row came back, so the WMI-only fields are set to
                    // "Unknown". A row of the default monitor type still counts as found and skips
                    // this step.
                    FillBasicWmiDefault(pnpdeviceid, displayDataClass);
                }
                GetDataFromConnectionParamWMI(displayDataClass);
            }

            return displayDataClass;
        }

        /// <summary>
        /// Sets the text fields to "Unknown" and leaves screen size, serial, product code and date
        /// as they are.
        /// </summary>
        private void FillBasicWmiDefault(string pnpDeviceId, DisplayDataClass dataclass)
        {
            LOG.Debug(@"getting fallback ready");

            // default match up with inf file
            dataclass.DisplayName = pnpDeviceId;
            dataclass.DeviceID = @"Unknown";
            dataclass.MonitorType = @"Unknown";
            dataclass.DisplayType = @"Unknown";
            dataclass.Status = @"Unknown";
            dataclass.VideoOutput = @"Unknown";
        }

        /// <summary>
        /// Fetch DisplayDataClass from WMI data; mdc becomes null when WMI gives no desktop monitor or fails
        /// </summary>
        /// <param name="mdc">DisplayDataClass</param>
        private void GetDataClassFromWmi(ref DisplayDataClass mdc)
        {
            string deviceId = mdc.DisplayName;
            try
            {
                LOG.Debug(@"desktopmonitor wmi");
                // The monitor ID and connection parameter queries run only after the desktop
                // monitor query returned at least one row; exceptions that escape these calls are
                // caught and logged below.
                if (GetDataFromDesktopMonitorWMI(mdc, deviceId) && mdc != null)
                {
                    LOG.Debug(@"monitorID wmi");
                    GetDataFromMonitorID(ref mdc, deviceId);
                    GetDataFromConnectionParamWMI(mdc);
                }
                else
                {
                    mdc = null;
                }
            }
            catch (Exception e)
            {
                LOG.Info(@"wmi error - " + e.Message);
                mdc = null;
            }

            LOG.Debug($@"collection wmi - end [{mdc != null}]");
        }

        /// <summary>
        /// Get data from the monitor connection params wmi query
        /// </summary>
        /// <param name="mdc">Display Data class</param>
        private static void GetDataFromConnectionParamWMI(DisplayDataClass mdc)
        {
            if (mdc != null)
            {
                // Keyed by InstanceName, which GetDataFromMonitorID fills; a null query result
                // skips the lookup, and VideoOutput keeps its value.
                ProviderDataQuery objectSearcher = DisplayCommon.GetWMIMonitorConnectionParams(mdc.InstanceName);
                if (objectSearcher != null)
                {
                    LOG.Debug(@"connectionparam wmi");
                    try
                    {
                        while (objectSearcher.MoveNext())
                        {
                            // Each returned row overwrites VideoOutput, upper-cased, so the last
                            // row wins.
                            mdc.VideoOutput = objectSearcher.ReadString(@"VideoOutputTechnology").ToUpper();
                        }
                    }
                    catch (Exception e)
                    {
                        LOG.Warn(@"WMI failure " + e.Message);
                    }
                }
            }
            LOG.Debug(@"Connection param wmi - end");
        }

        /// <summary>
        /// Get data from the monitor ID wmi query
        /// </summary>
        /// <param name="mdc">Display data class</param>
        /// <param name="pnpDeviceId">the pnp device id</param>
        private void GetDataFromMonitorID(ref DisplayDataClass mdc, string pnpDeviceId)
        {
            try
            {
                ProviderDataQuery searcher = DisplayCommon.GetMonitorIDWMIQuery(pnpDeviceId);
                // Each row overwrites the record's fields, so with several rows the last readable
                // one wins. A row that fails to parse is logged and the loop moves on; fields set
                // before the failure keep their values.
                while (searcher.MoveNext())
                {
                    try
                    {
                        mdc.Manufacturer = StringUtils.ConvertASCIIToString(searcher.ReadUshortArray(@"ManufacturerName"));
                        // InstanceName is trimmed and upper-cased here, and
                        // GetDataFromConnectionParamWMI uses it as its lookup key.
                        mdc.InstanceName = searcher.ReadString(@"InstanceName").Trim().ToUpper();
                        mdc.DisplaySerialNumber = StringUtils.ConvertASCIIToString(searcher.ReadUshortArray(@"SerialNumberID"));
                        mdc.DisplayProductID = StringUtils.ConvertASCIIToString(searcher.ReadUshortArray(@"ProductCodeID"));
                        string week = searcher.ReadString(@"WeekOfManufacture");
                        string year = searcher.ReadString(@"YearOfManufacture");
                        mdc.ManufactureDate = Utils.FirstDateOfWeek(week, year);
                    }
                    catch (Exception e)
                    {
                        string message = @"Exception parsing Monitor ID data: " + e.Message;
                        LOG.Warn(message, e);
                    }
                }
            }
            catch (Exception e)
            {
                LOG.Warn(@"Monitor ID wmi failure " + e.Message);
                mdc = null;
            }
            LOG.Debug($@"collection monitorID wmi - end [{mdc != null}]");
        }

        /// <summary>
        /// Get data from the desktop monitor wmi query
        /// </summary>
        /// <param name="mdc">display data class</param>
        /// <param name="pnpdeviceId">the pnp devceied</param>
        private bool GetDataFromDesktopMonitorWMI(DisplayDataClass mdc, string pnpdeviceId)
        {
            bool isvalid = false;
            // The query is built outside the try, so an exception while building it reaches the
            // caller instead of returning false.
            ProviderDataQuery searcher = DisplayCommon.GetDesktopMonitorWmiQuery(pnpdeviceId);

            try
            {
                while (searcher.MoveNext())
                {
                    // Set for every row, so the method returns true even when every row is skipped
                    // as a default monitor.
                    isvalid = true;
                    string monitorType = searcher.ReadString(@"MonitorType");
                    // Rows that report the generic default monitor type, in any letter case, are
                    // skipped without touching the record.
                    if (!DisplayCommon.INVALID_MONITORTYPE.Equals(monitorType.ToLower()))
                    {
                        mdc.DeviceID = searcher.ReadString(@"DeviceID");
                        mdc.MonitorType = monitorType;
                        mdc.DisplayType = Utils.GetDisplayType(searcher.ReadUshort(@"DisplayType"));
                        mdc.Status = searcher.ReadString(@"Status");
                        // Screen size is taken from WMI only when both dimensions are still 0, so
                        // sizes already filled from EDID are kept.
                        if (mdc.ScreenHeight == 0 && mdc.ScreenWidth == 0)
                        {
                            mdc.ScreenHeight = searcher.ReadUint(@"ScreenHeight");
                            mdc.ScreenWidth = searcher.ReadUint(@"ScreenWidth");
                        }
                    }
                    else
                    {
                        LOG.Info(@"Not a valid display; skipping");
                    }
                }
            }
            catch (Exception)
            {
                // Any read failure makes the method return false, but fields set from earlier rows
                // stay on the record.
                mdc = null;
                return false;
            }
            LOG.Debug(string.Format(@"collection desktop monitor wmi - end [{0}]/[{1}]", isvalid, mdc != null));
            return isvalid;
        }
    }
}
