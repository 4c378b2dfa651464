/*
 * Reads audit log timestamps in a two-digit-year pattern into DateTime values, and returns null
 * for the all-zero placeholder.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Biosphere
{
    public class BiosphereDateTimeConverter : IsoDateTimeConverter
    {
        // 15-10-02 08:00:00 - yy-MM-dd HH:mm:ss
        private const string DATE_FORMAT = "yy-MM-dd HH:mm:ss";

        public BiosphereDateTimeConverter()
        {
            // The base converter parses with this exact pattern, so other layouts fail to
            // deserialize.
            base.DateTimeFormat = DATE_FORMAT;
        }
        
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The placeholder is matched as text first, because month and day 00 would fail exact
            // parsing.
            if (reader.Value.ToString().Equals("00-00-00 00:00:00"))
            {
                return null;
            }

            return base.ReadJson(reader, objectType, existingValue, serializer);
        }
    }
}
