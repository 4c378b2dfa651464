/*
 * Starts, finds and stops the GPU helper program (TouchpointGpuInfo.exe, beside the client) and
 * tells which graphics manufacturers it serves. The helper runs its Main in an AppDomain of the
 * client process, on a background thread: under Mono named semaphores, memory maps and mutexes
 * reach only the same process, and the helper answers through them. It counts as running while
 * its Main runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Handler
{
    public class GPUProcessInfoHandler
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(GPUProcessInfoHandler));

        private const string GPU_HELPER_EXE = "TouchpointGpuInfo.exe";

        /// <summary>
        /// PCI vendor ids of the manufacturers the helper reads: NVIDIA, AMD, Intel.
        /// </summary>
        private static readonly string[] SUPPORTED_MANUFACTURERS = { "10DE", "1002", "8086" };

        private static AppDomain _helperDomain;
        private static Thread _helperThread;

        /// <summary>
        /// The manufacturer id and provider of the current exchange with the helper.
        /// </summary>
        public string RequestedHardwareId { get; set; }
        public string RequestedProviderName { get; set; }

        public bool IsSupportedManufacturerPresent(HashSet<string> manufacturerIds)
        {
            return GetSupportedManufacturers(manufacturerIds).Count > 0;
        }

        /// <summary>
        /// The given ids the helper serves, in their order.
        /// </summary>
        public List<string> GetSupportedManufacturers(IEnumerable<string> manufacturerIds)
        {
            return manufacturerIds.Where(id => SUPPORTED_MANUFACTURERS.Contains(id, StringComparer.OrdinalIgnoreCase)).ToList();
        }

        public bool TouchpointGPUProcessisRunning()
        {
            return _helperThread != null && _helperThread.IsAlive;
        }

        /// <summary>
        /// Starts the helper with the argument (see Utils.GraphicsInfoUtils.SetArgument); false
        /// when the helper program is not there.
        /// </summary>
        public bool StartGpuProcess(string argument)
        {
            string helperPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GPU_HELPER_EXE);
            if (!File.Exists(helperPath))
            {
                LOG.Warn($"GPU helper not found: {helperPath}");
                return false;
            }
            LOG.Info($"Starting GPU helper with '{argument}'");
            string[] args = argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var domain = AppDomain.CreateDomain("TouchpointGpuInfo", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(helperPath) });
            _helperDomain = domain;
            _helperThread = new Thread(() =>
            {
                try
                {
                    domain.ExecuteAssembly(helperPath, args);
                }
                catch (Exception ex)
                {
                    LOG.Info($"GPU helper ended: {ex.Message}");
                }
            }) { IsBackground = true, Name = "TouchpointGpuInfo" };
            _helperThread.Start();
            return true;
        }

        public void StopGpuProcess()
        {
            if (_helperDomain != null)
            {
                LOG.Info("Stopping GPU helper");
                AppDomain.Unload(_helperDomain);
                _helperDomain = null;
                _helperThread = null;
            }
        }
    }
}
