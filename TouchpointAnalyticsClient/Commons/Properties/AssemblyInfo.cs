/*
 * The client start and the tests reach the library's internal classes (DisplayMonitor, the helpers).
 */
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("TouchpointAnalyticsClientService")]
[assembly: InternalsVisibleTo("TouchpointAnalyticsClient.Tests")]
