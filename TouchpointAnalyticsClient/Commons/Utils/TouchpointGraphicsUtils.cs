/*
 * A caller's use of the GPU helper program over the named pipe: start the helper for the caller's
 * manufacturers (supported ones, less its blacklist), ask it for each one's temperatures, stop it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Handler;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public class TouchpointGraphicsUtils
    {
        private readonly GPUProcessInfoHandler _gpuProcess = new GPUProcessInfoHandler();
        private readonly List<string> _manufacturerIds;
        private readonly string _callerName;
        private readonly ThermalProviderCommunicationServer _server;

        public TouchpointGraphicsUtils(HashSet<string> manufacturers, string callerName, ThermalProviderCommunicationServer server, string[] blackListedManufacturers)
        {
            _manufacturerIds = _gpuProcess.GetSupportedManufacturers(manufacturers).Except(blackListedManufacturers, StringComparer.OrdinalIgnoreCase).ToList();
            _callerName = callerName;
            _server = server;
        }

        /// <summary>
        /// Opens the pipe and starts the helper, unless there is no manufacturer to ask or a helper
        /// already runs.
        /// </summary>
        public void InitiateTouchpointGraphic()
        {
            if (_manufacturerIds.Count == 0)
            {
                return;
            }
            _server.Listen();
            if (!_gpuProcess.TouchpointGPUProcessisRunning())
            {
                _gpuProcess.StartGpuProcess(GraphicsInfoUtils.SetArgument(TouchpointGraphicEnums.MethodNameEnum.GWMI.ToString(),
                    new[] { string.Join(",", _manufacturerIds), _callerName }));
            }
        }

        /// <summary>
        /// The helper's answer for each manufacturer it answered for.
        /// </summary>
        public List<string> CollectDataViaNamedpipe()
        {
            return _manufacturerIds.Select(id => _server.Request(id)).Where(answer => answer != null).ToList();
        }

        public void StopGpuProcess()
        {
            _server.Close();
            _gpuProcess.StopGpuProcess();
        }
    }
}
