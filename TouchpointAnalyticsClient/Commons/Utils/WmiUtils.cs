/*
 * Single-value WMI lookups in the default namespace.
 */
using System;
using System.Globalization;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class WmiUtils
    {
        /// <summary>
        /// The property of the first instance of the class, converted to T; default(T) when the
        /// class has no instance.
        /// </summary>
        public static T GetSingleWmiValue<T>(string className, string property)
        {
            var query = new ProviderDataQuery($"SELECT {property} FROM {className}");
            return query.MoveNext() ? (T)Convert.ChangeType(query.Read(property), typeof(T), CultureInfo.InvariantCulture) : default(T);
        }
    }
}
