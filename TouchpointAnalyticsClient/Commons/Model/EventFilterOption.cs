/*
 * One entry of the configuration list "providers.WindowsEvents.filters": an event channel, the
 * XPath filter its events are read with, and how far back the first read goes.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.Model
{
    public class EventFilterOption
    {
        public string ChannelName { get; set; }

        /// <summary>
        /// The placeholder "replaceme-datetime-filter" in it is replaced by the time window of
        /// the pass, e.g. "*[System[(Level=1 or Level=2) and replaceme-datetime-filter]]".
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Days read back when the channel has no saved time.
        /// </summary>
        public int LookbackDays { get; set; }
    }
}
