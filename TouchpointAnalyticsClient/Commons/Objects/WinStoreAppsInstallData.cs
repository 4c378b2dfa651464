/*
 * Holds one installed store app's index, resource string and display name, serialized to XML under
 * short tags.
 */
using System;
using System.Xml.Serialization;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    [XmlRoot("h")]
    public class WinStoreAppsInstallData
    {
        [XmlElement("w1")]
        public int Index { get; set; }

        [XmlElement("w2")]
        public string ResourceString { get; set; }

        [XmlElement("w3")]
        public string DisplayName { get; set; }
    }
}
