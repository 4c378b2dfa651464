/*
 * Base of the records a monitor module aggregates from its samples (Statistic.StatisticUtils). The
 * record goes out as its JSON-keyed properties followed by its statistics under their JSON names;
 * a property that only carries statistic attributes is written through its statistics alone.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    [JsonConverter(typeof(MonitorDataClassConverter))]
    public abstract class MonitorDataClass : DataClass
    {
        /// <summary>
        /// The record's key, the same as its DataClassKey.
        /// </summary>
        [JsonIgnore]
        public abstract string ClassID { get; }

        public override DateTime DateTime { get; set; }

        /// <summary>
        /// The aggregated statistics by JSON name; empty on a sample.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, double> Statistics { get; } = new Dictionary<string, double>();
    }

    public class MonitorDataClassConverter : JsonConverter
    {
        public override bool CanRead => false;

        public override bool CanConvert(Type objectType) => typeof(MonitorDataClass).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (var property in value.GetType().GetProperties())
            {
                var jsonProperty = property.GetCustomAttribute<JsonPropertyAttribute>();
                if (jsonProperty != null)
                {
                    writer.WritePropertyName(jsonProperty.PropertyName);
                    serializer.Serialize(writer, property.GetValue(value));
                }
            }
            foreach (var statistic in ((MonitorDataClass)value).Statistics)
            {
                writer.WritePropertyName(statistic.Key);
                writer.WriteValue(statistic.Value);
            }
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
