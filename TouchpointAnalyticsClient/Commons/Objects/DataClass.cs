/*
 * Base of every record a provider collects: its class version and time. The record's key comes
 * from its DataClassKeyAttribute; its payload is its JSON properties.
 */
using System;
using System.Reflection;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    public abstract class DataClass
    {
        [JsonIgnore]
        public abstract string ClassVersion { get; }

        [JsonIgnore]
        public abstract DateTime DateTime { get; set; }

        [JsonIgnore]
        public string DataClassKey => GetType().GetCustomAttribute<DataClassKeyAttribute>()?.Key;
    }
}
