/*
 * Levels of diagnostic log lines. The values are the event levels of Windows (1 critical to
 * 5 verbose), as records store them; debug lies below verbose.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.Enums
{
    public enum LogLevelEnum
    {
        fatal = 1,
        error = 2,
        warn = 3,
        info = 4,
        verbose = 5,
        dbg = 6
    }
}
