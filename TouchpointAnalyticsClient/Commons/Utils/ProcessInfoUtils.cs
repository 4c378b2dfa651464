/*
 * Store-app display names: reads the request file (an XML list of WinStoreAppsInstallData) and
 * resolves each entry's "@{...}" resource string through the shell's SHLoadIndirectString.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.ApplicationsInstalled.Util;
using log4net;

namespace TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils
{
    public static class ProcessInfoUtils
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ProcessInfoUtils));
        private const int DisplayNameCapacity = 1024;

        /// <summary>
        /// The request's entries, each with its index, and DisplayName set where the resource string
        /// resolved (empty where it did not); null when the request file cannot be read. The names
        /// are resolved in this process, so the exchange folder and the run-as-user flag, which
        /// concern a separate helper process, are not used.
        /// </summary>
        public static List<WinStoreAppsInstallData> GetWinStoreAppInfo(string folderPath, string requestFile, bool processAsUser)
        {
            try
            {
                List<WinStoreAppsInstallData> entries;
                using (var reader = new StreamReader(requestFile))
                {
                    entries = (List<WinStoreAppsInstallData>)new XmlSerializer(typeof(List<WinStoreAppsInstallData>)).Deserialize(reader);
                }
                foreach (var entry in entries)
                {
                    var name = new StringBuilder(DisplayNameCapacity);
                    int result = StoreAppHelper.SHLoadIndirectString(entry.ResourceString, name, name.Capacity, IntPtr.Zero);
                    entry.DisplayName = result == 0 ? name.ToString() : string.Empty;
                    if (result != 0)
                        LOG.Info(string.Format("Unable to resolve '{0}': HRESULT 0x{1:X8}", entry.ResourceString, result));
                }
                return entries;
            }
            catch (Exception ex)
            {
                LOG.Error("Failed to resolve the store app names of " + requestFile + ". Error " + ex.Message);
                return null;
            }
        }
    }
}
