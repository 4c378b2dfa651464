/*
 * Base of every data provider. A pass calls CollectNewDataClasses with the provider's state file
 * and a collector; the Collect* helpers below decide which records reach the collector and what
 * is saved for the next pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons
{
    public abstract class Provider : Utils.ProviderLogInfoUtils
    {
        public abstract override string Name { get; }
        public abstract Type DataClassType { get; }
        public abstract WindowsEventCodes DefaultErrorCode { get; }

        /// <summary>
        /// The module the provider runs in the service beside its passes; none by default.
        /// </summary>
        public virtual IProviderServiceModule ServiceModule => null;

        /// <summary>
        /// Number of records this provider handed to its collector.
        /// </summary>
        public override int DataClassCollected { get; set; }

        /// <summary>
        /// The provider's own data source and additional data folders, and those shared by name.
        /// </summary>
        protected string ProviderDataSourceFolder => SharedProviderDataSourceFolder(Name);
        protected string AdditionalDataFolder => AdditionalSharedDataFolder(Name);
        protected string SharedProviderDataSourceFolder(string name) => Path.Combine(TouchpointAnalyticsClientConstants.ProviderDataFolderPath, name);
        protected string AdditionalSharedDataFolder(string name) => Path.Combine(TouchpointAnalyticsClientConstants.AdditionalDataFolderPath, name);

        public abstract void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector);

        /// <summary>
        /// Hands on every record.
        /// </summary>
        protected void CollectDataClasses<T>(IEnumerable<T> dataClasses, IDataClassCollector collector) where T : DataClass
        {
            foreach (var dataClass in dataClasses)
            {
                collector.Collect(this, dataClass, true);
                DataClassCollected++;
            }
        }

        /// <summary>
        /// Hands on the records not in the saved state, then saves the current ones.
        /// </summary>
        protected void CollectOnlyNewDataclasses<T>(List<T> current, ProviderStateFile stateFile, IDataClassCollector collector) where T : DataClass
        {
            var saved = ReadState<T>(stateFile);
            CollectDataClasses(current.Where(item => !saved.Contains(item)), collector);
            stateFile.WriteFile(JsonConvert.SerializeObject(current));
        }

        /// <summary>
        /// Hands on the current records and, marked "missing", the saved ones no longer present.
        /// </summary>
        protected void CollectCurrentAndMissingDataClasses<T>(List<T> current, ProviderStateFile stateFile, IDataClassCollector collector) where T : DataClass, IDetectable
        {
            var saved = ReadState<T>(stateFile);
            var missing = saved.Where(old => current.All(item => item.ID != old.ID)).ToList();
            missing.ForEach(item => item.Detected = "missing");
            CollectDataClasses(current.Concat(missing), collector);
            stateFile.WriteFile(JsonConvert.SerializeObject(current));
        }

        /// <summary>
        /// Hands on the hot-plug records, the current ones in neither the saved state nor a hot-plug
        /// record and, marked "missing", the saved ones gone without a hot-plug record; then saves
        /// the current ones.
        /// </summary>
        protected void MergeAndCollectDataclasses<T>(List<T> current, List<T> realTime, ProviderStateFile stateFile, IDataClassCollector collector) where T : DataClass, IDetectable
        {
            var saved = ReadState<T>(stateFile);
            var added = current.Where(item => saved.Concat(realTime).All(old => old.ID != item.ID));
            var missing = saved.Where(old => current.Concat(realTime).All(item => item.ID != old.ID)).ToList();
            missing.ForEach(item => item.Detected = "missing");
            CollectDataClasses(realTime.Concat(added).Concat(missing), collector);
            stateFile.WriteFile(JsonConvert.SerializeObject(current));
        }

        /// <summary>
        /// Hands on every record and saves the given state text.
        /// </summary>
        protected void CollectAndSaveInProviderState<T>(List<T> dataClasses, ProviderStateFile stateFile, IDataClassCollector collector, string state) where T : DataClass
        {
            CollectDataClasses(dataClasses, collector);
            stateFile.WriteFile(state);
        }

        /// <summary>
        /// Hands on the record only when it differs from the saved one.
        /// </summary>
        protected void CollectIfNew<T>(T dataClass, ProviderStateFile stateFile, IDataClassCollector collector) where T : DataClass
        {
            CollectOnlyNewDataclasses(new List<T> { dataClass }, stateFile, collector);
        }

        protected void SaveInProviderState(ProviderStateFile stateFile, string key, string value)
        {
            stateFile.WriteFile(value);
        }

        private static List<T> ReadState<T>(ProviderStateFile stateFile)
        {
            var content = stateFile.ReadFile();
            return string.IsNullOrEmpty(content) ? new List<T>() : JsonConvert.DeserializeObject<List<T>>(content) ?? new List<T>();
        }

        protected void LogWindowsEventWarning(string message, WindowsEventCodes code) => Utils.EventLogUtils.WriteEntryInEvents(message, EventLogEntryType.Warning, code, Name);
        protected void LogWindowsEventError(string message, WindowsEventCodes code) => Utils.EventLogUtils.WriteEntryInEvents(message, EventLogEntryType.Error, code, Name);
        protected void LogWindowsEventInformation(string message, WindowsEventCodes code) => Utils.EventLogUtils.WriteEntryInEvents(message, EventLogEntryType.Information, code, Name);
    }
}
