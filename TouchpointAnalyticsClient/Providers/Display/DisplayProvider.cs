/*
 * Runs one collection pass for displays: it gathers a snapshot of the displays connected now and
 * the persisted hot-plug records. It saves the snapshot as the new baseline, then hands both
 * lists, the state file and the collector to MergeAndCollectDataclasses. Each gathering step has
 * its own try block, so a failure in one leaves that list empty while the other still goes
 * through.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Providers.Display
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using Commons;
    using Commons.Helper;
    using Commons.Interfaces;
    using Commons.Objects;
    using Commons.Utils;
    using Newtonsoft.Json;
    using log4net;
    using log4net.Config;
    using DataClasses.Display;
    using Common;

    public class DisplayProvider : Provider
    {
        public override Type DataClassType => typeof(DisplayDataClass);

        /// <summary>
        /// Error code : should match the event viewer
        /// </summary>
        public override WindowsEventCodes DefaultErrorCode => WindowsEventCodes.DisplayDataClassError;
        public override string Name => DisplayCommon.Name;

        private static readonly ILog LOG = LogManager.GetLogger(typeof(DisplayProvider));

        /// <summary>
        /// Collect DataClasses when Provider is run
        /// </summary>
        /// <param name="providerStateFile">The provider state tracking file used to track the last time the Provider was run.</param>
        /// <param name="dataClassCollector">Interface used to send instance of collected DataClasses to TouchpointAnalyticsClient Service.</param>
        public override void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector)
        {
            List<DisplayDataClass> snapShotEntries = new List<DisplayDataClass>();
            List<DisplayDataClass> realTimeEntries = new List<DisplayDataClass>();

            LOG.Debug(@"Collecting snap-shot");
            try
            {
                snapShotEntries.AddRange(DisplayCommon.GetNowDataClasses());
            }
            catch (Exception e)
            {
                LOG.Warn(@"Err getting new enteries : " + e.Message);
            }

            LOG.Debug(@"Collecting hot-plug entries");
            try
            {
                realTimeEntries.AddRange(DisplayCommon.CollectRealTimeDataClasses(true));
            }
            catch (Exception e)
            {
                LOG.Warn(@"Err getting persisted entries : " + e.Message);
            }
            
            LOG.Debug($@"Got {snapShotEntries.Count} connected displays");
            LOG.Debug($@"Got {realTimeEntries.Count} hot-plugged displays");

            // The baseline is saved from the snapshot before merging, and it is saved even when
            // the snapshot step threw and left the list empty.
            DisplayCommon.SaveBaseLine(snapShotEntries);
            MergeAndCollectDataclasses(snapShotEntries, realTimeEntries, providerStateFile, dataClassCollector);
        }

        /// <summary>
        /// Perform a file search for csv updated after previous run.
        /// </summary>
        /// <returns>List of display data class based on what we currently have saved in our csv file.</returns>
        private List<DisplayDataClass> CollectRealTimeDataClasses()
        {
            LOG.Info(@"getting persisted entries");
            List<DisplayDataClass> list = new List<DisplayDataClass>();

            PnPMonitorHelper helper = new PnPMonitorHelper(Name, @"yyyyMMdd");
            // A null result from GetEntries becomes an empty sequence, so the loop below needs no
            // null check.
            IEnumerable<string> csvEntries = helper.GetEntries(true) ?? Enumerable.Empty<string>();

            foreach (string csv in csvEntries)
            {
                // Each entry is deserialized as JSON on its own; one that fails is logged and
                // skipped, so the returned count can be lower than the entry count.
                try
                {
                    var dataClass = JsonConvert.DeserializeObject<DisplayDataClass>(csv);
                    list.Add(dataClass);
                }
                catch (Exception e)
                {
                    LOG.Debug(@"Err deserializing" + e.Message);
                }
            }

            LOG.Info(String.Format(@"collected [{0}]", list.Count));

            return list;
        }
    }
}
