/*
 * Filters Windows event log query rows to a time window and a configured channel, turning each
 * match into a WindowsEventsDataClass that is passed to a collector, and reads the configuration
 * and saved state this needs. When diagnostics are enabled, CollectEventViewerEvents also queues
 * HPDaaSLogHelper objects in ListFoundCriticalEvents. It does this for application-error rows that
 * name a monitored provider, paired with a stream log file, and for rows from the configured
 * source. CollectCrashEvent runs over that queue after the rows are processed, keeping the newest
 * entry per provider and letting each entry collect its own data. Most methods catch their errors
 * and return zero, null or empty results instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Model;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.WindowsEvents;
using log4net;

namespace WindowsEventsProvider.Utils
{
    internal class WindowsEventsHelper
    {
        /// <summary>
        /// The "{0}" placeholder is filled with a monitored provider name in
        /// CollectTMEventFromApplicatioError, giving each provider its own folder under the stream
        /// log path.
        /// </summary>
        private readonly string _tmStreamLogFolderFullName = Path.Combine(TouchpointAnalyticsClientConstants.HPTechPulseStreamLogPath, "{0}");
        /// <summary>
        /// Filled by the two private TM collectors while rows are processed and read by
        /// CollectCrashEvent; nothing in this class clears it, so entries build up across calls on
        /// one instance.
        /// </summary>
        public List<HPDaaSLogHelper> ListFoundCriticalEvents = new List<HPDaaSLogHelper>();
        private static readonly ILog LOG = LogManager.GetLogger(typeof(WindowsEventsHelper));

        /// <summary>
        /// Returns null when reading or deserializing the diag section throws;
        /// CollectEventViewerEvents treats a null model as crash tracking turned off.
        /// </summary>
        public DiagnosticModel FetchTMDiagInfo()
        {
            DiagnosticModel diagModel = null;
            try
            {
                // Fetch Diag Info
                diagModel = DiagnosticModel.FetchDiagInfo(TaConfigurationFile.Instance.ReadObject("providers.WindowsEvents.diag.tmDiag"));
            }
            catch (Exception ex)
            {
                LOG.Debug($"Error while Deserialize 'DiagnosticModel' Object for TMDiag from config.json.\nException : {ex}");
            }
            return diagModel;
        }

        public List<EventFilterOption> ReadFilterConfiguration()
        {
            return TaConfigurationFile.Instance.ReadList<EventFilterOption>("providers.WindowsEvents.filters");
        }

        /// <summary>
        /// Returns one entry per non-empty line of the state file; a read that throws gives an
        /// empty list, as does null or empty content.
        /// </summary>
        public List<string> GetLastSaveStateData(ProviderStateFile stateFile)
        {
            try
            {
                var sFileData = stateFile.ReadFile();
                if (!string.IsNullOrEmpty(sFileData) || !string.IsNullOrWhiteSpace(sFileData))
                {
                    return sFileData.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
            }
            catch
            {
                // ignored
            }
            return new List<string>();
        }

        /// <summary>
        /// Expects lines shaped as key, separator, date, and uses the first line whose trimmed key
        /// equals channelName. With channelName "Application", the line "Application#&lt;date&gt;"
        /// returns that date parsed. Null or empty channelName, no matching line, or text
        /// DateTime.Parse rejects all give null.
        /// </summary>
        public DateTime? ReadLastDate(string channelName, List<string> fileLines, char separator = '#')
        {
            string lastRetrieval = null;
            if (!string.IsNullOrEmpty(channelName))
            {
                foreach (var fileLine in fileLines ?? Enumerable.Empty<string>())
                {
                    var lastEntries = fileLine.Split(separator);
                    if (lastEntries[0].Trim().Equals(channelName))
                    {
                        lastRetrieval = lastEntries[1];
                        break;
                    }
                }
            }

            if (lastRetrieval == null)
            {
                return null;
            }

            try
            {
                return DateTime.Parse(lastRetrieval);
            }
            catch (Exception)
            {
                return null; // file wasn't in the proper format
            }
        }

        /// <summary>
        /// Writes a non-empty message as an Information entry with the BusinessClientEvent code
        /// under providerName; an empty message is only noted in the debug log.
        /// </summary>
        public void GetProviderLogUtilsResult(string message, string providerName)
        {
            try
            {
                if (!String.IsNullOrEmpty(message))
                {
                    EventLogUtils.WriteEntryInEvents(message, EventLogEntryType.Information, WindowsEventCodes.BusinessClientEvent, providerName, EventLogEntryType.Information);
                }
                else
                {
                    LOG.Debug("[ProvidersResultInfo] cannot be 'NULL/Empty'");
                }
            }
            catch (Exception ex)
            {
                LOG.Debug($"Error while getting ProviderLogUtils::ProcessedProvidersResult.\nException : {ex}");
            }
        }

        /// <summary>
        /// Handles one query row and returns 1 if it was collected as a general event, otherwise 0.
        /// </summary>
        public int CollectEventViewerEvents(Provider provider, ProviderDataQuery query, DateTime startDate, DateTime endDate, DiagnosticModel diagModel, IDataClassCollector collector, EventFilterOption config)
        {
            int result = 0;
            try
            {
                var eventDateTime = query.ReadDateTime("DateTime");
                var channel = query.ReadString("Channel");
                // The window excludes its start and includes its end: with start 10:00 and end
                // 11:00, an event at 10:00 is skipped and one at 11:00 is kept. The row's channel
                // must also equal the filter's ChannelName.
                if (startDate.CompareTo(eventDateTime) < 0 && endDate.CompareTo(eventDateTime) >= 0 && channel == config.ChannelName)
                {
                    var providerName = query.ReadString("ProviderName");
                    var eventDataAtIndex0 = query.ReadString("EventDataAtIndex0");
                    // A row whose first event data value is a monitored provider goes down the
                    // application-error path; otherwise a row from SourceName is queued with its
                    // message. In both cases the row is still collected below as a general event.
                    if (diagModel != null && diagModel.Enable)
                    {
                        if (diagModel.TMProviders != null && diagModel.TMProviders.Contains(eventDataAtIndex0))
                        {
                            CollectTMEventFromApplicatioError(collector, diagModel, eventDateTime, eventDataAtIndex0, provider, channel);
                        }
                        else if (providerName == diagModel.SourceName)
                        {
                            CollectTMCriticalEvents(collector, query, channel, provider, diagModel);
                        }
                    }
                    result = CollectLogEvents(collector, providerName, query, channel, eventDateTime, provider);
                }
            }
            catch (Exception ex)
            {
                LOG.Debug("Error while collecting WindowsEvent.\nException : " + ex);
            }

            return result;
        }

        public int CollectCrashEvent()
        {
            int result = 0;
            try
            {
                if (ListFoundCriticalEvents != null && ListFoundCriticalEvents.Count > 0)
                {
                    // Groups queued entries by provider name and keeps the one with the latest
                    // RecordTime in each group. For example, entries for A at times 1 and 5 and
                    // one for B give two helpers, with A's being the one from time 5. Entries with
                    // no EventInfo fall into a null-key group.
                    var lstCriticalEvents = ListFoundCriticalEvents.GroupBy(item => item?.EventInfo?.ProviderName).Select(group => group?.OrderByDescending(item => item?.EventInfo?.RecordTime)?.FirstOrDefault()).ToList();
                    foreach (var tmLog in lstCriticalEvents ?? Enumerable.Empty<HPDaaSLogHelper>())
                    {
                        if (tmLog != null)
                        {
                            // Application-error entries collect from their stream log file, and
                            // the others from the message captured from the row; the counts they
                            // return are added up.
                            if (tmLog.IsSourceApplicationError)
                            {
                                result += tmLog.CollectTMEventsFromApplicationLog();
                            }
                            else
                            {
                                result += tmLog.CollectTMCriticalEvents();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this logs only the exception message, at Error level.
                LOG.Error("Error while collecting data.Exception : " + ex.Message);
            }

            return result;
        }

        private void CollectTMEventFromApplicatioError(IDataClassCollector collector, DiagnosticModel diagModel, DateTime eventDateTime, string tmProviderName, Provider provider, string channel)
        {
            try
            {
                // If the folder is missing or empty, nothing is queued for this event.
                var dirInfo = new System.IO.DirectoryInfo(string.Format(_tmStreamLogFolderFullName, tmProviderName));
                if (dirInfo.Exists)
                {
                    var allFile = dirInfo.GetFiles();
                    if (allFile != null && allFile.Length > 0)
                    {
                        // Files are sorted by last write time so that the first one written at or
                        // after the event is chosen; if there is none, streamLogFile is null and the
                        // helper is still queued with it.
                        var filesByWriteTime = allFile.OrderBy(item => item.LastWriteTime);
                        var streamLogFile = filesByWriteTime.Where(item => item.LastWriteTime >= eventDateTime).FirstOrDefault();

                        var tmLog = new HPDaaSLogHelper(collector, provider, diagModel, streamLogFile, tmProviderName, channel);
                        // This flag sends the entry to CollectTMEventsFromApplicationLog in
                        // CollectCrashEvent.
                        tmLog.IsSourceApplicationError = true;
                        ListFoundCriticalEvents.Add(tmLog);
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Debug($"Error while reading TMEventFromApplicatioError.\nException : {ex}");
            }
        }

        private void CollectTMCriticalEvents(IDataClassCollector collector, ProviderDataQuery query, string channel, Provider provider, DiagnosticModel diagModel)
        {
            try
            {
                // The helper is built from the row's Message text; IsSourceApplicationError is not
                // set here.
                var message = query.ReadString("Message");
                var tmLog = new HPDaaSLogHelper(collector, provider, diagModel, message, channel);
                ListFoundCriticalEvents.Add(tmLog);
            }
            catch (Exception ex)
            {
                LOG.Debug($"Error while reading TMCriticalEvents.\nException : {ex}");
            }
        }

        /// <summary>
        /// Copies the row's columns into a WindowsEventsDataClass and hands it to the collector. It
        /// returns 1 on success, and 0 if reading a column or collecting throws, in which case the
        /// error goes to the debug log.
        /// </summary>
        private int CollectLogEvents(IDataClassCollector collector, string providerName, ProviderDataQuery query, string channel, DateTime eventDateTime, Provider provider)
        {
            int results = 0;
            try
            {
                var item = new WindowsEventsDataClass
                {
                    DateTime = eventDateTime,
                    ProviderName = providerName,
                    ProviderEventGuid = query.ReadString("ProviderEventGuid"),
                    Version = query.ReadNullableInt("Version"),
                    Task = query.ReadInt("Task"),
                    Opcode = query.ReadNullableInt("Opcode"),
                    Keywords = query.ReadString("Keywords"),
                    EventRecordId = query.ReadLong("EventRecordId"),
                    CorrelationActivityId = query.ReadString("CorrelationActivityId"),
                    ExecutionProcessId = query.ReadNullableInt("ExecutionProcessId"),
                    Channel = channel,
                    Level = query.ReadNullableInt("Level"),
                    WinEventID = query.ReadNullableInt("WinEventID"),
                    Message = query.ReadString("Message"),
                    OpcodeDisplayName = query.ReadString("OpcodeDisplayName"),
                    KeywordsDisplayNames = query.ReadString("KeywordsDisplayNames")
                };
                collector.Collect(provider, item, true);
                results++;
            }
            catch (Exception ex)
            {
                LOG.Debug($"Error while reading General-EventLogs.\nException : {ex}");
            }

            return results;
        }
    }
}
