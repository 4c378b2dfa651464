/*
 * Facts about the running system.
 */
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class SystemUtils
    {
        public static bool Is64BitOperatingSystem => Environment.Is64BitOperatingSystem;
    }
}
