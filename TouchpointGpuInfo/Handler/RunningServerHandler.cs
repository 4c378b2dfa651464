/*
 * Keeps a GraphicsHelper, a device-id set, a System.Timers.Timer and a five-second ping interval,
 * together with an array of named-pipe server names. The class is marked obsolete, with a note
 * that checking whether the server is alive is not needed.
 */
using System;
using System.Linq;
using System.IO.Pipes;
using System.Timers;

using TouchpointGpuInfo.Helper;
using TouchpointGpuInfo.System.IO.Pipe;
using TouchpointGpuInfo.Util;
using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;

namespace TouchpointGpuInfo.Handler
{
    [Obsolete("No use of this, as no need check Server is alive or not.")]
    class RunningServerHandler
    {
        private readonly string[] _runningNamePipeServer;

        private readonly Timer _runningServerPingTimer;
        /// <summary>
        /// TimeSpan converts five seconds to 5000 milliseconds, the unit that System.Timers.Timer
        /// uses for its interval.
        /// </summary>
        private readonly double _pingInterval = TimeSpan.FromSeconds(5).TotalMilliseconds;
        private GraphicsHelper _graphicsMonitorHandler;
        private readonly HashSet<string> _deviceIds;

        /// <summary>
        /// The device-id set is stored by reference, so changes the caller makes to it later are
        /// visible here.
        /// </summary>
        public RunningServerHandler(GraphicsHelper graphicsMonitorHandler, HashSet<string> deviceIds)
        {
            _runningServerPingTimer = new Timer();

            _graphicsMonitorHandler = graphicsMonitorHandler;
            _deviceIds = deviceIds;
            _runningNamePipeServer = GetRunningNamePipeServers();
        }

        private string[] GetRunningNamePipeServers()
        {
            var names = new List<string>();
            if(names != null)
            {
                names.Add("TouchpointAnalyticsClientServiceTester");
                names.Add(TouchpointAnalyticsClientConstants.ServiceExeName.Replace(".exe", ""));
                return names.ToArray();
            }
            return new string[] {};
        }

        private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(RunningServerHandler));
    }
}
