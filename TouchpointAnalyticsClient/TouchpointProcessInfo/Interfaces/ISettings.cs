/*
 * Read-only settings handed to a provider's Run: a sleep time, a caching switch and a cache file.
 */
namespace TouchpointProcessInfo.Interfaces
{
    interface ISettings
    {
        long SleepTime { get; }
        bool IsCachingEnabled { get; }
        string CacheFile { get; }
    }
}
