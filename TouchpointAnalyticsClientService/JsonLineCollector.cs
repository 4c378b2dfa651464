/*
 * Writes every record it receives as one JSON line: the provider, the record's DataClassKey and
 * its JSON properties.
 */
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Service
{
    public class JsonLineCollector : IDataClassCollector
    {
        private readonly TextWriter _writer;

        public JsonLineCollector(TextWriter writer)
        {
            _writer = writer;
        }

        /// <summary>
        /// The "data" object takes the record's JsonProperty names, so an NVMe record appears under
        /// the keys "1" to "47".
        /// </summary>
        public void Collect(Provider provider, DataClass dataClass, bool isNew)
        {
            var line = new JObject
            {
                ["provider"] = provider.Name,
                ["key"] = dataClass.DataClassKey,
                ["data"] = JObject.FromObject(dataClass)
            };
            // Formatting.None keeps each record on one line. The writer is neither flushed nor
            // disposed here; the caller owns it.
            _writer.WriteLine(line.ToString(Formatting.None));
        }
    }
}
