/*
 * Turns the samples a monitor module took into its aggregated records: one record per group of
 * equal [GroupBy] values, carrying those values, the statistics the statistic attributes name, the
 * time of the group's last sample and, in SamplePointsActual when the record has it, the number of
 * samples in the group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Statistic.Attribute;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Statistic
{
    public static class StatisticUtils
    {
        private const string SAMPLE_COUNT_PROPERTY = "SamplePointsActual";

        /// <summary>
        /// One aggregated record per group, in the order the groups first appear in the samples.
        /// </summary>
        public static List<T> Aggregate<T>(IEnumerable<T> samples) where T : MonitorDataClass, new()
        {
            var properties = typeof(T).GetProperties();
            var groupBy = properties.Where(property => property.IsDefined(typeof(GroupByAttribute))).ToList();
            var statistics = properties.Where(property => property.IsDefined(typeof(StatisticAttribute))).ToList();
            var sampleCount = typeof(T).GetProperty(SAMPLE_COUNT_PROPERTY);

            var records = new List<T>();
            foreach (var group in samples.GroupBy(sample => JsonConvert.SerializeObject(groupBy.Select(property => property.GetValue(sample)))))
            {
                var record = new T { DateTime = group.Max(sample => sample.DateTime) };
                groupBy.ForEach(property => property.SetValue(record, property.GetValue(group.First())));
                foreach (var property in statistics)
                {
                    var sorted = group.Select(sample => Convert.ToDouble(property.GetValue(sample))).OrderBy(value => value).ToList();
                    foreach (var statistic in property.GetCustomAttributes<StatisticAttribute>())
                    {
                        record.Statistics[statistic.Name] = statistic.Compute(sorted);
                    }
                }
                sampleCount?.SetValue(record, group.Count());
                records.Add(record);
            }
            return records;
        }
    }
}
