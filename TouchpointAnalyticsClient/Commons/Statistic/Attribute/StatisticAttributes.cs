/*
 * Attributes that tell how monitor samples are aggregated (Statistic.StatisticUtils): GroupBy marks
 * the grouping keys; Mean, Median, FirstQuartile and ThirdQuartile each give one statistic of the
 * property's samples, written out under the JSON name the attribute carries. Median and quartiles
 * follow the halves rule: the median of an even count is the mean of the two middle values; the
 * quartiles are the medians of the lower and upper halves, which leave out the middle value of an
 * odd count. A single sample is its own median and quartiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Statistic.Attribute
{
    [AttributeUsage(AttributeTargets.Property)]
    public class GroupByAttribute : global::System.Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public abstract class StatisticAttribute : global::System.Attribute
    {
        protected StatisticAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The JSON name of the statistic in the aggregated record.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The statistic of the samples, given in ascending order.
        /// </summary>
        public abstract double Compute(IList<double> sorted);

        protected static double MedianOf(IList<double> sorted, int start, int count)
        {
            int middle = start + count / 2;
            return count % 2 == 1 ? sorted[middle] : (sorted[middle - 1] + sorted[middle]) / 2;
        }
    }

    public class MeanAttribute : StatisticAttribute
    {
        public MeanAttribute(string name) : base(name)
        {
        }

        public override double Compute(IList<double> sorted) => sorted.Average();
    }

    public class MedianAttribute : StatisticAttribute
    {
        public MedianAttribute(string name) : base(name)
        {
        }

        public override double Compute(IList<double> sorted) => MedianOf(sorted, 0, sorted.Count);
    }

    public class FirstQuartileAttribute : StatisticAttribute
    {
        public FirstQuartileAttribute(string name) : base(name)
        {
        }

        public override double Compute(IList<double> sorted) => sorted.Count == 1 ? sorted[0] : MedianOf(sorted, 0, sorted.Count / 2);
    }

    public class ThirdQuartileAttribute : StatisticAttribute
    {
        public ThirdQuartileAttribute(string name) : base(name)
        {
        }

        public override double Compute(IList<double> sorted) => sorted.Count == 1 ? sorted[0] : MedianOf(sorted, (sorted.Count + 1) / 2, sorted.Count / 2);
    }
}
