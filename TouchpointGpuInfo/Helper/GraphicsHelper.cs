/*
 * The GPU helper's access to the graphics cards: one vendor library object per registered
 * manufacturer (PCI vendor id 10DE NVIDIA, 1002 AMD, 8086 Intel), kept in a State, and the answer
 * to a GPU temperature request, a JSON array of GraphicsTemperaturesModel. The graphics provider
 * handler serves the thermal provider's requests through shared memory: it waits on the
 * "GPUTemperatureRead" semaphore, reads the manufacturer id, writes the answer and releases
 * "GPUTemperatureWrite".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IXVEVO.TouchpointAnalyticsClient.Commons.SharedMemory;
using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel;
using Newtonsoft.Json;
using TouchpointGpuInfo.Model;

namespace TouchpointGpuInfo.Helper
{
    public class GraphicsHelper
    {
        private static log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(GraphicsHelper));

        public static GraphicsHelper Instance { get; } = new GraphicsHelper();

        private readonly State _state = new State();
        private Thread _providerHandler;

        /// <summary>
        /// Registers the comma-separated manufacturer ids, e.g. "10DE,8086"; unknown ids are skipped.
        /// </summary>
        public void CreateGpuHardwareInstance(string deviceIds)
        {
            foreach (string id in deviceIds.Split(','))
            {
                if (GetVendor(id) == null)
                {
                    LOG.Warn($"Unsupported graphics manufacturer '{id}'");
                }
            }
        }

        /// <summary>
        /// The vendor library object of the manufacturer id, registered at its first use; null for an
        /// unsupported id.
        /// </summary>
        private HPGraphicsAnalytics.GraphicsVendor GetVendor(string id)
        {
            lock (_state)
            {
                switch (id.Trim().ToUpperInvariant())
                {
                    case "10DE": return _state.nvidia ?? (_state.nvidia = new HPGraphicsAnalytics.Nvidia.Nvidia());
                    case "1002": return _state.amd ?? (_state.amd = new HPGraphicsAnalytics.AMD.AMD());
                    case "8086": return _state.intel ?? (_state.intel = new HPGraphicsAnalytics.Intel.Intel());
                    default: return null;
                }
            }
        }

        /// <summary>
        /// The manufacturer's GPU temperatures as a JSON array of GraphicsTemperaturesModel; "[]" when
        /// the id is unsupported or the library gives no reading.
        /// </summary>
        public string GetGPUTemperature(string id)
        {
            var temperatures = new List<GraphicsTemperaturesModel>();
            try
            {
                var vendor = GetVendor(id);
                if (vendor != null)
                {
                    temperatures.AddRange(vendor.GetTemperatures().Select(adapter => new GraphicsTemperaturesModel
                    {
                        ManufacturerId = id.Trim().ToUpperInvariant(),
                        GPUTemperatures = adapter.Value,
                        GraphicsName = adapter.Key
                    }));
                }
            }
            catch (Exception ex)
            {
                LOG.Error($"Error reading GPU temperatures of '{id}' : {ex.Message}");
            }
            return JsonConvert.SerializeObject(temperatures);
        }

        /// <summary>
        /// Starts serving the shared-memory requests on a background thread; nothing when already started.
        /// </summary>
        public void StartGraphicsProviderHandler()
        {
            if (_providerHandler == null)
            {
                _providerHandler = new Thread(ServeSharedMemory) { IsBackground = true, Name = "GraphicsProviderHandler" };
                _providerHandler.Start();
            }
        }

        private void ServeSharedMemory()
        {
            try
            {
                var sharedMemory = new SharedMemoryHelper(SharedMemoryHelper.GraphicsTemperatureType);
                Semaphore processCanReadSemaphore = OpenOrCreateSemaphore(SharedMemoryHelper.ReadSemaphoreName);
                Semaphore processCanWriteSemaphore = OpenOrCreateSemaphore(SharedMemoryHelper.WriteSemaphoreName);
                while (processCanReadSemaphore.WaitOne())
                {
                    string id = sharedMemory.CreateOrOpenViewStreamRead(256);
                    LOG.Debug($"GPU temperature requested for '{id}'");
                    sharedMemory.CreateOrOpenViewStreamWrite(GetGPUTemperature(id), 0);
                    processCanWriteSemaphore.Release();
                }
            }
            catch (Exception ex)
            {
                LOG.Error($"Graphics provider handler stopped : {ex.Message}");
            }
        }

        private static Semaphore OpenOrCreateSemaphore(string name)
        {
            Semaphore semaphore;
            return Semaphore.TryOpenExisting(name, out semaphore) ? semaphore : new Semaphore(0, 1, name);
        }
    }
}
