/*
 * Runs one collection pass over the configured event channels, turning each channel's new events
 * into records for the collector and remembering how far each channel got. CollectNewDataClasses
 * first loads the saved per-channel times into _newState and reads the diagnostic settings. Then,
 * for each configured channel that exists, it builds a time-window filter starting at that
 * channel's saved time, records the window's end in _newState and runs the channel query. After
 * the loop, _newState is joined and saved under one state key, so the next pass starts where this
 * one ended. Missing channels and two kinds of read failure are reported to the Windows event log
 * and skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Threading;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.WindowsEvents;
using log4net;
using IXVEVO.TouchpointAnalyticsClient.Commons.Model;
using System.Collections.Concurrent;
using WindowsEventsProvider.Utils;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.WindowsEvents
{
    public class WindowsEventsProvider : Provider
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(WindowsEventsProvider));
        private readonly WindowsEventsHelper _helper = new WindowsEventsHelper();
        #region Constructor

        public WindowsEventsProvider()
        {
            
        }

        #endregion

        #region Provider

        public override string Name => "WindowsEvents";
        public override Type DataClassType => typeof(WindowsEventsDataClass);
        public override WindowsEventCodes DefaultErrorCode => WindowsEventCodes.Exception_WindowsEventsProvider;

        /// <summary>
        /// Holds one "channel#time" line per channel. It is filled from the saved state first,
        /// updated in place by AddToState and written back whole by WriteStates.
        /// </summary>
        protected readonly List<string> _newState = new List<string>();
        protected DiagnosticModel _tmCriticalDiagModel;

        public override void CollectNewDataClasses(ProviderStateFile stateFile, IDataClassCollector collector)
        {
            try
            {
                #region Read all Saved State Informstion into list
                // Must run before the channel loop: ReadLastDate searches _newState, so without
                // these lines every channel would fall back to its lookback window.
                _newState.AddRange(_helper.GetLastSaveStateData(stateFile));
                #endregion

                #region Read and log ProviderLogUtils result
                _helper.GetProviderLogUtilsResult(ProviderLogInfoUtils.ProvidersResultInfo(), Name);
                #endregion

                #region Read Diagnostics Information 
                // Fetched before the loop because CollectFromWindowsEventFile hands it to the
                // helper for every channel.
                _tmCriticalDiagModel = _helper.FetchTMDiagInfo();
                #endregion

                //Read from filter configuration file
                var filterConfig = ReadFilterConfiguration();
                // With no configuration nothing is collected and the state is not rewritten, so
                // the saved times stay as they were.
                if (filterConfig != null)
                {
                    foreach (var config in filterConfig)
                    {
                        // A missing channel is skipped without touching its state line, so its
                        // saved time carries over unchanged.
                        if (!CheckIfChannelExists(config.ChannelName))
                        {
                            LOG.WarnFormat("Channel '{0}' does not exist, ignoring.", config.ChannelName);
                            EventLogUtils.WriteEntryInEvents($@"Channel '{config.ChannelName}' does not exist, ignoring.",
                                EventLogEntryType.Warning, WindowsEventCodes.Warn_ChannelDoesnotExist);
                        }
                        else
                        {
                            CollectChannelDataClasses(collector, config, stateFile);
                        }
                    }
                    #region Event Subscription with event bus
                    DataClassCollected += _helper.CollectCrashEvent();
                    #endregion
                    // Saved only after every channel has been processed. An exception other than a
                    // thread abort skips this, so the next pass repeats this pass's windows.
                    WriteStates(stateFile, _newState);
                }
                else
                {
                    LOG.Error("Channel Configuration file is not valid for '" + Name + "'");
                }
            }
            catch (ThreadAbortException abEx)
            {
                // State is written on abort so the windows already recorded are kept. The runtime
                // rethrows ThreadAbortException when this catch block ends.
                WriteStates(stateFile, _newState);
                EventLogUtils.WriteEntryInEvents($@"WindowsEventProvider '{abEx.Message}' at '{DateTime.Now}'",
                    EventLogEntryType.Error, WindowsEventCodes.Exception_WindowsEventsProvider);
            }
            catch (Exception e)
            {
                string errMsg = $@"Unable to collect Info for '{Name}'";
                LOG.Error(errMsg, e); 
                EventLogUtils.WriteEntryInEvents($@"{errMsg}", EventLogEntryType.Error, WindowsEventCodes.Exception_WindowsEventsProvider);
            }
        }

        /// <summary>
        /// Joins the lines with Environment.NewLine and no leading or trailing separator:
        /// ["System#t1", "Application#t2"] becomes System#t1, a newline, then Application#t2. An
        /// empty list gives an empty string.
        /// </summary>
        protected void WriteStates(ProviderStateFile stateFile, List<string> states)
        {
            const string stateKey = "LastDates";
            SaveInProviderState(stateFile, stateKey, states?.Aggregate(string.Empty, 
                (total, next) => total + (total != "" ? Environment.NewLine : "") + next));
        }

        protected virtual List<EventFilterOption> ReadFilterConfiguration()
        {
            return _helper.ReadFilterConfiguration();
        }

        void CollectChannelDataClasses(IDataClassCollector collector, EventFilterOption config, ProviderStateFile stateFile
            , bool collectForTA = false)
        {
            var channelName = config.ChannelName;
            // The "-TA" suffix changes only the state key, giving this kind of pass its own saved
            // time; the filter and query still use the plain channel.
            if (collectForTA)
            {
                channelName += "-TA";
            }

            //Read LastDates
            var startDate = ReadLastDate(channelName);
            var endDate = DateTime.Now;
            string dateQuery;
            // No saved time, or one later than now, falls back to now minus LookbackDays; with
            // LookbackDays 7 the window covers the last seven days.
            if (startDate == null || (startDate.Value > endDate))
                startDate = DateTime.Now.AddDays(config.LookbackDays * -1);
            // Both bounds are converted to UTC in round-trip form and compared strictly, so only
            // events created between them, not at them, match.
            dateQuery =
                $" TimeCreated[@SystemTime > '{startDate.Value.ToUniversalTime():o}' and @SystemTime < '{endDate.ToUniversalTime():o}']";
            var filter = config.Filter.ToString();
            // The result goes back into config.Filter because GetDataQuery builds the query from
            // config, not from this local. Once the placeholder is replaced, a later call on the
            // same config object finds none to replace.
            if (filter.Contains("replaceme-datetime-filter"))
            {
                filter = filter.Replace("replaceme-datetime-filter", dateQuery);
            }

            //rewrite updated filter
            config.Filter = filter;

            LOG.DebugFormat(@"channelName: {0} filter: {1}", channelName, filter);
            // The end time is recorded before any events are read, so the saved state advances to
            // endDate even if reading the channel then fails.
            AddToState(channelName, endDate, _newState);

            CollectFromWindowsEventFile(collector, config, startDate.Value, endDate);
        }

        /// <summary>
        /// Replaces the first line that begins with channelName and '#', or appends a new one. For
        /// "System" the line is "System#" followed by endDate in round-trip form. Any exception is
        /// swallowed.
        /// </summary>
        protected void AddToState(string channelName, DateTime endDate, List<string> statesStore)
        {
            try
            {
                statesStore = statesStore ?? new List<string>();
                var idx = statesStore.FindIndex(item => item.StartsWith(channelName + _stateFileSeparator));
                if (idx >= 0)
                {
                    statesStore[idx] = string.Format(_lineFormat, channelName, _stateFileSeparator, endDate.ToString(@"o"));
                }
                else
                {
                    statesStore.Insert(statesStore.Count, string.Format(_lineFormat, channelName, _stateFileSeparator, endDate.ToString(@"o")));
                }
            }
            catch (Exception)
            {
                //DO NOTHING
            }
        }

        private const char _stateFileSeparator = '#';
        private const string _lineFormat = @"{0}{1}{2}";
        /// <summary>
        /// Passes the helper the current _newState and '#', so it sees both the loaded lines and
        /// any updated earlier in this pass.
        /// </summary>
        protected DateTime? ReadLastDate(string channelName)
        {
            return _helper.ReadLastDate(channelName, _newState, _stateFileSeparator);
        }

        void CollectFromWindowsEventFile(IDataClassCollector collector, EventFilterOption config, DateTime startDate, DateTime endDate)
        {
            var dataQuery = GetDataQuery(config);

            try
            {
                // On each step of the query, the handler the helper returns is added to
                // DataClassCollected. The helper also receives the window, the diagnostic settings
                // and the collector.
                while (dataQuery.MoveNext())
                {
                    #region Register WD Collect Event

                    DataClassCollected +=
                    _helper.CollectEventViewerEvents(this, dataQuery, startDate, endDate, _tmCriticalDiagModel, collector, config);

                    #endregion
                }

            }
            catch (EventLogNotFoundException e)
            {
                // Only this failure and the unauthorized one below are contained per channel: they
                // are logged, written as warnings, and the pass moves on. Any other exception
                // reaches the outer catch in CollectNewDataClasses.
                var message = string.Format(@"Error while reading the event logs for channel '{0}': {1}", config.ChannelName, e);
                LOG.Error(message);
                #region Write Error Message to Event Viewer

                EventLogUtils.WriteEntryInEvents(message,
                    EventLogEntryType.Warning, WindowsEventCodes.Warn_ChannelNotFound);

                #endregion
            }
            catch (UnauthorizedAccessException e)
            {
                var message = string.Format(@"Unauthorized operation when reading a log file for channel '{0}': {1}", config.ChannelName, e);
                LOG.Error(message);
                #region Write Error Message to Event Viewer

                EventLogUtils.WriteEntryInEvents(message,
                    EventLogEntryType.Warning, WindowsEventCodes.Exception_UnauthorizedProcess);

                #endregion
            }
        }

        protected virtual bool CheckIfChannelExists(string channelName)
        {
            // Looks the channel up by name among all event channels, classic logs and the
            // operational and analytic ones alike. This method is virtual, as is GetDataQuery, so a
            // subclass can replace channel lookup and querying.
            return EventLogSession.GlobalSession.GetLogNames().Contains(channelName, StringComparer.OrdinalIgnoreCase);
        }

        protected virtual ProviderDataQuery GetDataQuery(EventFilterOption config)
        {
            LOG.DebugFormat(@"Reading channel {0} filter {1}", config.ChannelName, config.Filter);
            return new ProviderDataQuery(config);
        }
        #endregion
    }
}
