/*
 * Wraps the graphics helper for the thermal monitor. A static constructor builds the manufacturer
 * list, the configured blacklist and a single TouchpointGraphicsUtils, all shared by every
 * instance. Callers use Open to start the helper, FetchGPUThermalTempData to get readings
 * collected over a named pipe, and Close to stop the helper process. The same class also serves as
 * the reading record, with the manufacturer id in Name, the temperature in TempValue and the
 * graphics name in Source.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Handler;
using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Interfaces.Thermal;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace IXVEVO.TouchpointAnalyticsClient.Thermal
{
    internal class ThermalMonitorSensor : ThermalSensorAbstract, ISensor
    {
        /// <summary>
        /// These statics are assigned only in the static constructor, so an exception there makes
        /// every later use of the type throw TypeInitializationException.
        /// </summary>
        private static readonly HashSet<string> _manufacturersList = null;
        private static readonly string[] _blackListManufacturersList = null;
        private const string _callerName = "ThermalMonitor";
        private static readonly TouchpointGraphicsUtils _graphicUtils = null;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public double TempValue { get; set; }
        /// <summary>
        /// Gets or sets the graphics card sn.
        /// </summary>
        /// <value>
        /// The graphics card sn.
        /// </value>
        public string GraphicsCardSN { get; set; }
        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public string Source { get; set; }
        /// <summary>
        /// The log
        /// </summary>
        static private readonly ILog LOG = LogManager.GetLogger(typeof(ThermalMonitorSensor));

        /// <summary>
        /// Initializes static members of the <see cref="ThermalMonitorSensor"/> class.
        /// </summary>
        static ThermalMonitorSensor()
        {
            _manufacturersList = GraphicsInfoUtils.GetManufacturerList();
            _blackListManufacturersList = GetBlackListManufacturers();
            // The manufacturer list and the blacklist are built first because both are handed to
            // the graphics utilities together with the thermal provider's process instance.
            _graphicUtils = new TouchpointGraphicsUtils(_manufacturersList, _callerName, ThermalProviderCommunicationServer.ProcessInstance, _blackListManufacturersList);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThermalMonitorSensor"/> class.
        /// </summary>
        public ThermalMonitorSensor()
        {

        }

        /// <summary>
        /// Opens this instance.
        /// </summary>
        public void Open()
        {
            try
            {
                // Failures while starting the graphics helper are logged as warnings and not
                // rethrown, so a later fetch may return nothing.
                _graphicUtils.InitiateTouchpointGraphic();
            }
            catch (Exception ex)
            {
                LOG.Warn($"Error in ThermalSensor::Open.Error : {ex.Message}");
            }
        }

        /// <summary>
        /// Fetches the GPU thermal temperature data.
        /// </summary>
        /// <returns></returns>
        public List<ISensor> FetchGPUThermalTempData()
        {
            List<ISensor> dataCollection = null;
            try
            {
                // Each string from the pipe is parsed as a JSON array, and only ids found in the
                // detected manufacturer list are kept. Any exception here leaves the result null,
                // while a successful call with no matches gives an empty list.
                List<string> graphicDataCollection = _graphicUtils.CollectDataViaNamedpipe();
                dataCollection = ConvertDataToDataClass(graphicDataCollection, _manufacturersList);
            }
            catch(Exception ex)
            {
                LOG.Info($"Error while ThermalSensor::FetchGPUThermalTempData.Exception : '{ex}'");
            }
            return dataCollection;
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            // The utilities object is static, so closing any instance stops the helper process for
            // all of them.
            if (_graphicUtils != null)
            {
                _graphicUtils.StopGpuProcess();
            }
        }
    }
}
