/*
 * Files a PnP monitor module keeps in its data source folder (<ProviderData>/<name>): the baseline
 * (the records seen last, as a JSON list) and the hot-plug entries (one JSON record per line, in a
 * file per day named by the date format). Entries read for collection are removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    public class PnPMonitorHelper
    {
        private readonly string _name;
        private readonly string _dateFormat;

        public PnPMonitorHelper(string name, string dateFormat = "yyyyMMdd")
        {
            _name = name;
            _dateFormat = dateFormat;
        }

        private string _folder => Path.Combine(TouchpointAnalyticsClientConstants.ProviderDataFolderPath, _name);

        private string BaseLinePath => Path.Combine(_folder, _name + "_baseline.json");

        /// <summary>
        /// MD5 of the baseline file, null when there is none.
        /// </summary>
        public string GetFileHash()
        {
            if (!File.Exists(BaseLinePath))
            {
                return null;
            }

            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(BaseLinePath)));
            }
        }

        public List<T> GetBaseLine<T>()
        {
            return File.Exists(BaseLinePath) ? JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(BaseLinePath)) : null;
        }

        public void SaveBaseLine<T>(List<T> baseLine)
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(BaseLinePath, JsonConvert.SerializeObject(baseLine));
        }

        public void SaveEntry(string entry)
        {
            Directory.CreateDirectory(_folder);
            File.AppendAllText(Path.Combine(_folder, _name + "_" + DateTime.Now.ToString(_dateFormat) + ".entries"), entry + Environment.NewLine);
        }

        /// <summary>
        /// The saved entries, oldest file first; null when there are none.
        /// </summary>
        public IEnumerable<string> GetEntries(bool forCollection)
        {
            if (!Directory.Exists(_folder))
            {
                return null;
            }

            var files = Directory.GetFiles(_folder, _name + "_*.entries").OrderBy(f => f).ToList();
            var entries = files.SelectMany(File.ReadAllLines).Where(line => line.Length > 0).ToList();
            if (forCollection)
            {
                files.ForEach(File.Delete);
            }

            return entries;
        }
    }
}
