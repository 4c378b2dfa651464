/*
 * The client's configuration: one JSON file (TouchpointAnalyticsClientConstants.ConfigurationFilePath)
 * read by dotted keys such as "providers.NVME.loopRetryCount". A key that is absent reads as null.
 */
using System.Collections.Generic;
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using Newtonsoft.Json.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration
{
    public class TaConfigurationFile
    {
        private static TaConfigurationFile _instance;
        private readonly JObject _root;

        public static TaConfigurationFile Instance => _instance ?? (_instance = new TaConfigurationFile(TouchpointAnalyticsClientConstants.ConfigurationFilePath));

        public TaConfigurationFile(string filePath)
        {
            _root = File.Exists(filePath) ? JObject.Parse(File.ReadAllText(filePath)) : new JObject();
        }

        /// <summary>
        /// Makes the given file the one every reader uses.
        /// </summary>
        public static void Load(string filePath)
        {
            _instance = new TaConfigurationFile(filePath);
        }

        public JToken ReadObject(string key) => _root.SelectToken(key);

        public List<T> ReadList<T>(string key) => ReadObject(key)?.ToObject<List<T>>();

        public int? ReadInt(string key) => ReadObject(key)?.ToObject<int?>();

        public bool? ReadBool(string key) => ReadObject(key)?.ToObject<bool?>();
    }
}
