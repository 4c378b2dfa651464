/*
 * Holds a provider name, record time, file path and exception text that describe a diagnostic log.
 * The values come either from a text block or straight from a file's metadata. For text, the parse
 * method reads the four values from the second to fifth non-empty lines, each taken after its
 * first colon. For a file, the path and last access time come from the FileInfo, and the text
 * parse finds nothing to read.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;

namespace WindowsEventsProvider.Utils
{
    internal class HPDaaSEventLogInfo
    {
        public string ProviderName { get; private set; }
        public DateTime? RecordTime { get; private set; }
        public string Exception { get; private set; }

        public string FileFullName { get; private set; }

        private readonly string[] _format =
        {
            @"ddd MMMM dd HH:mm:ss ffffff", "ddd MMM dd HH:mm:ss yyyy"
        };

        private readonly string _fileData = string.Empty;

        public HPDaaSEventLogInfo(string fileData)
        {
            _fileData = fileData;
        }

        public HPDaaSEventLogInfo(FileInfo fileInfo, string providerName)
        {
            FileFullName = fileInfo.FullName;
            RecordTime = fileInfo.LastAccessTime;
            ProviderName = providerName;
        }
        public void FetchHPDassEventInfo()
        {
            var index = 1;
            var infoLines = _fileData?.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            if ((infoLines != null) && (infoLines.ElementAtOrDefault(index) != null))
            {
                ProviderName = GetEventData(infoLines[index]);
            }

            index++;
            // A time that matches neither format leaves RecordTime unchanged, which is null for
            // text input.
            if ((infoLines != null) && (infoLines.ElementAtOrDefault(index) != null) &&
                DateTime.TryParseExact(GetEventData(infoLines[index]),
                    _format, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var dateValue))
            {
                RecordTime = dateValue;
            }

            index++;
            if ((infoLines != null) && (infoLines.ElementAtOrDefault(index) != null))
            {
                FileFullName = GetEventData(infoLines[index]);
            }

            index++;
            if ((infoLines != null) && (infoLines.ElementAtOrDefault(index) != null))
            {
                Exception = GetEventData(infoLines[index]);
            }
        }

        /// <summary>
        /// Takes everything after the first colon, strips double quotes and trims. For example,
        /// Path: "C:\logs\a.log" gives C:\logs\a.log with its drive colon kept. A line with no
        /// colon, or one at position 0, gives null.
        /// </summary>
        private string GetEventData(string content)
        {
            var indexValue = content?.IndexOf(@":");
            return (indexValue != null) && (indexValue.Value > 0) ?
                content?.Substring(indexValue.Value + 1)?.Replace("\"", string.Empty)?.Trim() : null;
        }
    }
}
