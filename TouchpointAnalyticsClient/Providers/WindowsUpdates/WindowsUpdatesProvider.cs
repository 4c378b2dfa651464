/*
 * Gathers the locally known updates and passes the new ones on. CollectNewDataClasses runs
 * GetWindowsUpdates on a background thread and allows it three minutes. It then turns each raw
 * string row into a WindowsUpdatesDataClass and hands the list, with the provider state file, to
 * CollectOnlyNewDataclasses. GetWindowsUpdates queries the update agent offline and returns one
 * dictionary per update. A failure on one update, in either stage, is logged and only that update
 * is skipped. On a timeout nothing is passed on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.WindowsUpdates;
using Interop.WUApiLib;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.WindowsUpdates
{
    public class WindowsUpdatesProvider : Provider
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(WindowsUpdatesProvider));

        public override string Name
        {
            get { return "WindowsUpdates"; }     
        }

        public override Type DataClassType
        {
            get { return typeof(WindowsUpdatesDataClass); }          
        }

        public override WindowsEventCodes DefaultErrorCode
        {
            get { return WindowsEventCodes.WindowsUpdatesProviderError; }          
        }

        public override void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector)
        {
            WindowsUpdatesDataClass dataClass;
            // Holds only the rows that converted without an exception.
            List<WindowsUpdatesDataClass> currentDataClasses = new List<WindowsUpdatesDataClass>();

            // Written by the worker thread and read only after Join has returned.
            List<Dictionary<string,string>> windowsUpdates = null;
            // Exceptions are caught inside the thread, because an unhandled exception on a worker
            // thread would end the whole process.
            var windowsUpdateThread = new Thread(() =>
            {
                try
                {
                    windowsUpdates = GetWindowsUpdates();
                }
                catch (Exception exception)
                {
                    LOG.Warn("Error getting Windows updates", exception);
                }
            });
            // A background thread does not keep the process alive, so a hung COM query cannot
            // block exit.
            windowsUpdateThread.IsBackground = true;
            windowsUpdateThread.Start();
            // Waits at most three minutes and returns as soon as the thread finishes.
            windowsUpdateThread.Join(TimeSpan.FromMinutes(3));
            // A thread still alive after the wait counts as a timeout. The method then logs a
            // warning and returns, so CollectOnlyNewDataclasses is not called and the state file is
            // not passed on in this run.
            if (windowsUpdateThread.IsAlive)
            {
                windowsUpdateThread.Abort();

                string timeoutMessage = "Unable to get WindowsUpdate information in able time";
                LOG.Warn(timeoutMessage);
                EventLogUtils.WriteEntryInEvents(timeoutMessage, EventLogEntryType.Warning, WindowsEventCodes.WindowsUpdatesTimeOut);
                return;
            }
            // The worker failed before it had a list; the state file is left as it is.
            if (windowsUpdates == null)
            {
                return;
            }

            foreach (var update in windowsUpdates)
            {
                dataClass = new WindowsUpdatesDataClass();
                
                try
                {
                    dataClass.Id = update["Id"];
                    // Takes the first "KB" followed by digits anywhere in the title. Group 1 is
                    // the whole match: a title "Security Update (KB5005565)" gives "KB5005565".
                    // With no match, KBCode stays null.
                    Regex rx = new Regex(@"(KB(\d)+)");
                    Match match = rx.Match(update["Name"]);
                    if (match.Success)
                    {
                        dataClass.KBCode = match.Groups[1].ToString();
                    }
                    dataClass.Name = update["Name"];
                    dataClass.Description = update["Description"];
                    dataClass.DownloadPriority = update["DownloadPriority"];
                    dataClass.Type = update["Type"];
                    dataClass.Status = update["Status"];
                    // The sizes were stored as text by GetWindowsUpdates and are parsed back here.
                    // A missing key or a parse error goes to the catch below and drops only this
                    // update.
                    dataClass.MinDownloadSize = decimal.Parse(update["MinDownloadSize"]);
                    dataClass.MaxDownloadSize = decimal.Parse(update["MaxDownloadSize"]);
                    dataClass.Severity = update["Severity"];
                    // The stamp is the time of collection, not the time of install.
                    dataClass.DateTime = DateTime.Now;
                    currentDataClasses.Add(dataClass);
                }
                catch (Exception exception)
                {
                    // The update is skipped, and the loop goes on with the rest.
                    LOG.Error("Unexpected value querying Windows update", exception);
                    EventLogUtils.WriteEntryInEvents(String.Format("Unexpected value querying Windows update: {0}", exception.ToString()), EventLogEntryType.Error,
                        WindowsEventCodes.WindowsUpdatesProviderError);
                }

            }

            // Filtering against earlier sends, by way of the state file, happens in this call.
            CollectOnlyNewDataclasses(currentDataClasses, providerStateFile, dataClassCollector);
        }

        /// <summary>
        /// Virtual, so a subclass can supply the rows without touching the update agent.
        /// </summary>
        protected virtual List<Dictionary<string, string>> GetWindowsUpdates()
        {
            List<Dictionary<string, string>> windowsUpdates = new List<Dictionary<string, string>>();

            IUpdateSession oUpdateSession = new UpdateSession();
            IUpdateSearcher oUpdateSearcher = oUpdateSession.CreateUpdateSearcher();
            // With Online set to false, the search uses only update data already on the machine
            // and does not contact the update service.
            oUpdateSearcher.Online = false;

            try
            {
                // The criterion matches both hidden and visible updates. It has no install filter,
                // so installed and not-installed updates both come back.
                ISearchResult uResults = oUpdateSearcher.Search("IsHidden = 0 OR IsHidden = 1");

                LOG.DebugFormat("WUApiLib returned {0} Windows Updates", uResults.Updates.Count);
                // The count also goes to the event log as Information.
                EventLogUtils.WriteEntryInEvents(String.Format("WUApiLib returned {0} Windows Updates", uResults.Updates.Count), EventLogEntryType.Information, WindowsEventCodes.WindowsUpdatesLog, this.Name, EventLogEntryType.Error);
               
                foreach (IUpdate update in uResults.Updates)
                {
                    try
                    {
                        Dictionary<string,string> row = new Dictionary<string, string>();
                        
                        row["Id"] = update.Identity.UpdateID;
                        row["Name"] = update.Title;
                        row["Description"] = update.Description;
                        // Substring(2) strips the two-letter enum prefix: dpNormal gives "Normal".
                        // A value with no named member prints as digits, for example "5", and
                        // Substring(2) then throws, so that row is skipped.
                        row["DownloadPriority"] = update.DownloadPriority.ToString().Substring(2);
                        // Substring(2) strips the prefix here too: utDriver gives "Driver".
                        row["Type"] = update.Type.ToString().Substring(2);
                        // Installed takes precedence: an installed update reads "Installed"
                        // whatever IsDownloaded says. Otherwise it is "Downloaded" or "Not
                        // Downloaded".
                        row["Status"] = update.IsInstalled ? "Installed" : (update.IsDownloaded ? "Downloaded" : "Not Downloaded");
                        row["MinDownloadSize"] = update.MinDownloadSize.ToString();
                        row["MaxDownloadSize"] = update.MaxDownloadSize.ToString();
                        row["Severity"] = update.MsrcSeverity;
                       
                        windowsUpdates.Add(row);
                    }
                    catch (Exception exception)
                    {
                        // Only this update is skipped, and the others still go into the list.
                        LOG.Warn("Error getting Windows update", exception);
                        EventLogUtils.WriteEntryInEvents(String.Format("Error getting Windows update: {0}", exception.ToString()), EventLogEntryType.Warning,
                            WindowsEventCodes.WindowsUpdatesProviderWarning);
                    }
                }
            }
            catch (Exception exception)
            {
                // Returns the rows gathered before the failure, which is an empty list if Search
                // itself threw.
                LOG.Warn("Error getting Windows updates", exception);
                EventLogUtils.WriteEntryInEvents(String.Format("Error getting Windows updates: {0}", exception.ToString()), EventLogEntryType.Warning,
                    WindowsEventCodes.WindowsUpdatesLog);
            }

            return windowsUpdates;
        }

    }
}
