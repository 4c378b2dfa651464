/*
 * Turns the lines of a diagnostic log file into event records and passes each to the collector, up
 * to a cap per pass. The file is named by EventInfo, which the constructors build either from a
 * text block or from a file and provider name. Both public collect methods run the same reader. It
 * picks a file from the same folder by creation time and size, reads all its lines and walks them
 * from the last line backward. Each line becomes one record, with time and level taken from its
 * "|"-separated fields, and the number of records collected is returned.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Model;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.WindowsEvents;
using log4net;

namespace WindowsEventsProvider.Utils
{
    internal class HPDaaSLogHelper
    {
        private static readonly string[] _tmCriticalDateTimePatterns =
        {
            @"dddd MMMM dd HH:mm:ss yyyy", @"ddd MMMM dd HH:mm:ss yyyy", @"yyyy/MM/dd HH:mm:ss.ffffff"
        };

        private static readonly ILog LOG = LogManager.GetLogger(typeof(HPDaaSLogHelper));

        private readonly DiagnosticModel _diagModel;
        private readonly Provider _provider;
        private readonly IDataClassCollector _collector;

        public bool IsSourceApplicationError;

        public HPDaaSEventLogInfo EventInfo { get; private set; }

        private readonly string _content = string.Empty;
        private readonly string _logName = string.Empty;

        public HPDaaSLogHelper(IDataClassCollector collector, Provider provider, DiagnosticModel diagModel, string content, string logName)
        {
            _content = content;
            _logName = logName;
            _diagModel = diagModel;
            _provider = provider;
            _collector = collector;
            EventInfo = new HPDaaSEventLogInfo(_content);
            EventInfo.FetchHPDassEventInfo();
        }

        public HPDaaSLogHelper(IDataClassCollector collector, Provider provider, DiagnosticModel diagModel,
            FileInfo fileInfo, string providerName, string logName)
        {
            _diagModel = diagModel;
            _provider = provider;
            _collector = collector;
            _logName = logName;
            EventInfo = new HPDaaSEventLogInfo(fileInfo, providerName);
        }

        public int CollectTMCriticalEvents()
        {
            return ReadFromTMLogs();
        }

        public int CollectTMEventsFromApplicationLog()
        {
            return ReadFromTMLogs();
        }

        private int ReadFromTMLogs()
        {

            WindowsEventsDataClass wdc = null;
            FileInfo fileInfo = null;
            // Counts records handed to the collector; it is both the cap compared with
            // MaxThreshhold and the return value.
            var collectedCount = 0;

            try
            {
                // Path.Combine with one argument returns it unchanged. A null FileFullName throws
                // here and ends in the catch below, returning 0.
                fileInfo = new FileInfo(Path.Combine(EventInfo.FileFullName));
                if (fileInfo.Exists)
                {
                    // This can switch to another file in the same folder, so the lines read may
                    // come from a newer file than the one named.
                    fileInfo = FilterLogFile(fileInfo);
                    var logContent = FileSystemUtils.ReadLineWithPermission(fileInfo)?.
                        Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    if (logContent != null && logContent.Length > 0)
                    {
                        // Walking from the end means a cap of 100 over a 250-line file collects
                        // only the last 100 lines; a cap of 0 collects none.
                        for (int lineIndex = logContent.Length - 1; lineIndex >= 0; lineIndex--)
                        {
                            if (collectedCount >= _diagModel.MaxThreshhold)
                            {
                                break;
                            }
                            wdc = new WindowsEventsDataClass();
                            if (StreamLogContentParser(wdc, logContent[lineIndex]))
                            {
                                _collector.Collect(_provider, wdc, true);
                                collectedCount++;
                            }
                            // Sleeps after every line read, so a pass takes at least that many
                            // lines times SleepInMillisec.
                            Thread.Sleep(_diagModel.SleepInMillisec);
                        }
                    }
                }
                else
                {
                    LOG.Debug("FilePath not Exists : " + fileInfo?.FullName);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged only at debug level. Records already collected stay
                // collected, and their count is still returned.
                var logmessage = "Error while parsing TM-StreamLogs.\n";
                logmessage += @"FilePath : " + fileInfo?.FullName + "\n";
                logmessage += $@"Exception : {ex}";
                LOG.Debug(logmessage);
            }

            return collectedCount;

        }

        private bool StreamLogContentParser(WindowsEventsDataClass wdc, string logData)
        {
            var isValidLog = false;
            // Empty fields are dropped, so in "a||ERROR|x" ERROR sits at index 1 and the level is
            // read from x, giving dbg. Split never returns null, so every line becomes a record.
            var content = logData.Split(@"|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (content != null)
            {
                // An unparsable first field gives the current time instead of rejecting the line.
                if (DateTime.TryParseExact(content.ElementAtOrDefault(0)?.Trim(), _tmCriticalDateTimePatterns, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeLocal, out var dateValue))
                {
                    wdc.DateTime = dateValue;
                }
                else
                {
                    wdc.DateTime = DateTime.Now;
                }
                wdc.Level = ParseLevel(content.ElementAtOrDefault(2)?.Trim()).GetHashCode();
                wdc.Message = FormatMessage(logData);
                // ProviderName comes from the diagnostic settings; EventInfo's provider name
                // appears only in the message header.
                wdc.ProviderName = _diagModel.SourceName;
                wdc.Channel = _logName;
                isValidLog = true;
            }
            return isValidLog;
        }

        /// <summary>
        /// Matches case-insensitively, so "warning" gives warn. Anything else, including null and
        /// "WARN", maps to dbg.
        /// </summary>
        private LogLevelEnum ParseLevel(string levelName)
        {
            var level = LogLevelEnum.dbg;
            switch (levelName?.ToUpper())
            {
                case "INFO":
                    level = LogLevelEnum.info;
                    break;
                case "VERBOSE":
                    level = LogLevelEnum.verbose;
                    break;
                case "ERROR":
                    level = LogLevelEnum.error;
                    break;
                case "WARNING":
                    level = LogLevelEnum.warn;
                    break;
                case "CRITICAL":
                    level = LogLevelEnum.fatal;
                    break;
                default:
                    break;
            }

            return level;
        }

        /// <summary>
        /// Lists every file in the folder created at or after the given one, including itself,
        /// oldest first. It takes the first that still exists and is within MaxLogFileSizeInMB, and
        /// a limit of 0 takes the first existing one. If none fits, the last existing one checked,
        /// the newest, is returned. With a limit of 3 and converted sizes of 5 then 2, the second
        /// file is chosen.
        /// </summary>
        private FileInfo FilterLogFile(FileInfo fileInfo)
        {
            fileInfo.Refresh();
            if (fileInfo.Exists)
            {
                var directoryInfo = fileInfo.Directory;
                if (directoryInfo != null)
                {
                    var info = directoryInfo.GetFiles();
                    if (info != null && info.Length > 0)
                    {
                        var fileInfoCollection = info.Where(item => item.CreationTime >= fileInfo.CreationTime)
                            .OrderBy(item => item.CreationTime);
                        foreach (var fileInfoItem in fileInfoCollection ?? Enumerable.Empty<FileInfo>())
                        {
                            fileInfoItem.Refresh();
                            if (fileInfoItem.Exists)
                            {
                                fileInfo = fileInfoItem;
                                var size = _diagModel.MaxLogFileSizeInMB;
                                if (size == 0)
                                {
                                    break;
                                }

                                if (FileSizeConvertor.ConvertByteToMB(fileInfo.Length) <= size)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            
            return fileInfo;
        }

        /// <summary>
        /// Puts the provider name in brackets and a newline before the whole raw line, not just its
        /// message field. A null provider name gives [].
        /// </summary>
        private string FormatMessage(string logData)
        {
            var message = new StringBuilder();
            message.AppendFormat(@"[{0}]" + "\n" + "{1}", EventInfo?.ProviderName, logData);
            return Convert.ToString(message);
        }
    }
}
