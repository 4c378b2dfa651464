/*
 * Turns audit log entries newer than the last saved timestamp into BiosphereDataClass records. A
 * run checks that the service is present and recent enough, fetches the log as JSON text, and
 * reads the saved timestamp from the state file. It then keeps the newer entries while tracking
 * the newest timestamp seen. The records and that timestamp are passed together to
 * CollectAndSaveInProviderState. Failures while fetching or parsing log a warning and return
 * before that call, so the next run starts from the same saved point. The three protected virtual
 * methods let the presence check, the JSON source and the state reading be replaced.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Biosphere;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Biosphere
{
    public class BiosphereProvider : Provider
    {
        private readonly ILog LOG = LogManager.GetLogger(typeof(BiosphereProvider));

        public override string Name => "Biosphere";
        public override Type DataClassType => typeof(BiosphereDataClass);
        public override WindowsEventCodes DefaultErrorCode => WindowsEventCodes.ProviderBiosphereGenericError;

        public override void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector)
        {
            List<DataClass> dataClasses = new List<DataClass>();

            // Check if Biosphere is running
            if (!IsCaslPresent())
            {
                // Biosphere is not running
                return;
            }

            string jsonResult;

            try
            {
                // Any exception here is written both to log4net and as a Windows event with the
                // CASL error code, and the run collects nothing.
                jsonResult = GetJsonResult();
            }
            catch (Exception e)
            {
                LOG.Warn("Error while executing a IXVEVO CASL command:", e);
                LogWindowsEventWarning("Error while executing a IXVEVO CASL command:" + e.Message, WindowsEventCodes.ProviderBiosphereCaslError);
                return;
            }

            if (jsonResult == null)
                return;

            DateTime? mostRecentOldEntry = GetMostRecentOldEntry(providerStateFile);
            // Starting from the saved value means that when no entry is newer, the same timestamp
            // is written back unchanged.
            DateTime? mostRecentCurrent = mostRecentOldEntry;

            try
            {
                JObject jsonObject = JObject.Parse(jsonResult);

                BiosphereCaslLog caslLog = jsonObject.SelectToken("embedded_controller_audit_log", errorWhenNoMatch: false).ToObject<BiosphereCaslLog>();
                caslLog.Entries.ForEach(entry => {
                    // Only strictly later entries pass. With a saved time of 08:00:00, an entry at
                    // 08:00:00 is skipped and one at 08:00:01 is kept. An entry with a null
                    // timestamp fails the lifted comparison, so it is kept only when nothing has
                    // been saved yet.
                    if (mostRecentOldEntry == null || mostRecentOldEntry < entry.Timestamp)
                    {
                        // A null timestamp becomes the earliest DateTime value in the record.
                        BiosphereDataClass entryDataClass = new BiosphereDataClass()
                        {
                            MessageNumber = entry.MsgNum,                                   // 1
                            DateTimeAccuracy = entry.TimestampAccuracy,                     // 2
                            Description = entry.Description,                                // 6
                            SystemState = entry.SystemState,                                // 3
                            Source = entry.Source,                                          // 4
                            BSEventID = entry.EventID,                                      // 5
                            DateTime = entry.Timestamp ?? DateTime.MinValue,               // General time
                        };
                        dataClasses.Add(entryDataClass);
                    }

                    // Save most recent timestamp
                    if (mostRecentCurrent == null || mostRecentCurrent < entry.Timestamp)
                    {
                        // Null timestamps never replace the running maximum, because comparing
                        // against null is false.
                        mostRecentCurrent = entry.Timestamp;
                    }
                });
             }
            catch(Exception e)
            {
                // A failure anywhere in parsing or mapping drops every record built so far in this
                // run.
                LOG.Warn("Error while retrieving Biosphere data:", e);
                LogWindowsEventWarning("Error while retrieving Biosphere data:" + e.Message, WindowsEventCodes.ProviderBiosphereGenericError);
                return;
            }

            // The timestamp is stored as text in the current culture's format, and
            // GetMostRecentOldEntry reads it back with DateTime.Parse.
            CollectAndSaveInProviderState(dataClasses, providerStateFile, dataClassCollector, Convert.ToString(mostRecentCurrent));
        }

        protected virtual DateTime? GetMostRecentOldEntry(ProviderStateFile providerStateFile)
        {
            // A null file means there was no earlier run, so every entry is accepted. Unparseable
            // contents make DateTime.Parse throw here, outside the caller's try blocks.
            string fileContents = providerStateFile.ReadFile();

            if (fileContents != null)
                return DateTime.Parse(fileContents);

            return null;
        }

        protected virtual bool IsCaslPresent()
        {
            if (!CaslUtils.CaslPresent)
            {
                // Biosphere is not running
                return false;
            }

            Version version = new Version(CaslUtils.CaslVersion);
            if (version < new Version("6.3.0.0"))
            {
                // Biosphere version is < 6.3
                return false;
            }

            return true;
        }

        protected virtual string GetJsonResult()
        {
            // Returns the audit log as raw JSON text. The caller looks under the
            // "embedded_controller_audit_log" key for the log object.
            return CaslUtils.GetCaslValue<string>("EmbeddedController.AuditLog.JSON");
        }
    }
}
