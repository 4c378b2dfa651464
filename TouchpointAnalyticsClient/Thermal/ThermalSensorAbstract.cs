/*
 * Base class for thermal sensors: it turns raw graphics helper output into sensor records and
 * reads the configured blacklist of graphics manufacturer ids.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Interfaces.Thermal;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Thermal
{
    /// <summary>
    /// Abstract class to get the thermal sensor data
    /// </summary>
    internal abstract class ThermalSensorAbstract
    {
        /// <summary>
        /// The log
        /// </summary>
        static private readonly ILog LOG = LogManager.GetLogger(typeof(ThermalSensorAbstract));
        
        /// <summary>
        /// Converts the data to data class.
        /// </summary>
        /// <param name="inputData">The input data.</param>
        /// <param name="manufacturersList">The manufacturers list.</param>
        /// <returns></returns>
        protected List<ISensor> ConvertDataToDataClass(List<string> inputData,HashSet<string> manufacturersList)
        {
            // Each input row is deserialised separately. A row that fails is logged at Debug level
            // and skipped, but records already added from earlier items in that row stay. Example:
            // a row holding ids X and Y, with only X in manufacturersList, gives one sensor named
            // X carrying its GPUTemperatures and GraphicsName.
            List<ISensor> graphicTemperaturesDataClasses = new List<ISensor>();
            foreach(var inputDataRow in inputData ?? Enumerable.Empty<string>())
            {
                try
                {
                    if (!string.IsNullOrEmpty(inputDataRow))
                    {
                        foreach (GraphicsTemperaturesModel inputItem in JsonConvert.DeserializeObject<List<GraphicsTemperaturesModel>>(inputDataRow) ?? Enumerable.Empty<GraphicsTemperaturesModel>())
                        {
                            // Items whose id is not in manufacturersList are dropped. A null
                            // manufacturersList throws here, and the row's catch turns that into
                            // skipping the row.
                            if (manufacturersList.Contains(inputItem.ManufacturerId))
                            {
                                graphicTemperaturesDataClasses.Add(new ThermalMonitorSensor()
                                {
                                    Name = inputItem.ManufacturerId,
                                    TempValue = inputItem.GPUTemperatures,
                                    Source = inputItem.GraphicsName
                                });
                            }
                        }
                    }
                }
                catch(Exception exp)
                {
                    LOG.Debug($"Error in ConvertDataToDataClass.Exception :: {exp.Message}");
                }
            }
            
            return graphicTemperaturesDataClasses;
        }

        /// <summary>
        /// To get the list of graphic manufactures which are added in black list
        /// </summary>
        /// <returns></returns>
        protected static string[] GetBlackListManufacturers()
        {
            try
            {
                // Reads the list stored under the configuration key. A null list, an empty list
                // and any exception all give an empty array, so callers never get null.
                List<string> blackListed = TaConfigurationFile.Instance.ReadList<string>("GraphicsInfoProcss.BlackListedThermalMonitorId");
                if (blackListed!=null && blackListed.Count>0)
                {
                    return blackListed.ToArray();
                }
            }
            catch
            { }
            return new string[0];
        }
    }
}
