/*
 * Names the key ("7.14", "7.25", ...) under which a data class's records are written.
 */
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DataClassKeyAttribute : Attribute
    {
        public string Key { get; }

        public DataClassKeyAttribute(string key)
        {
            Key = key;
        }
    }
}
