/*
 * Error code and run mode enumerations with fixed numeric values.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;

namespace TouchpointProcessInfo
{
    public enum ErrorCodes
    {
        EINVAL = 3021,
        EBADFUNC = 3022
    }

    public enum Mode
    {
        NONE = 0,
        /// <summary>
        /// Implicit value 1, and PROC_MONITOR follows as 2.
        /// </summary>
        PROC_RUNNING_TIME,
        PROC_MONITOR
    }
}
