/*
 * Writes timestamped messages through System.Diagnostics.Trace to a log file named after the
 * current day under the application log path, with an optional console listener. Every Info,
 * Warning and Error call first runs InitFile, which builds today's file name. When that file does
 * not exist yet, InitFile moves the file listener to it and creates it, so output rolls to a new
 * file when the date changes. If InitFile throws, the message is silently dropped. The listeners
 * live in the process-wide Trace.Listeners collection, so they also receive trace output from
 * other code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;

namespace TouchpointGpuInfo.Util
{
    public class Log
    {
        /// <summary>
        /// Current file listener. A new one replaces it whenever InitFile switches files.
        /// </summary>
        static TextWriterTraceListener fileListener;
        static ConsoleTraceListener consoleListener;

        /// <summary>
        /// Attaches the file listener on first use of the class, even when today's file already
        /// exists from an earlier run.
        /// </summary>
        static Log()
        {
            InitFile(true);
        }

        /// <summary>
        /// The message is passed as a format argument, so braces in it print literally.
        /// </summary>
        public static void Info(string message)
        {
            if (InitFile())
            {
                Trace.TraceInformation("{0} - {1}", DateTime.Now.ToString(), message);
            }
        }

        /// <summary>
        /// Here the message is itself the format string filled from args, so literal braces in it
        /// must be doubled.
        /// </summary>
        public static void Info(string message, params object[] args)
        {
            if (InitFile())
            {
                Trace.TraceInformation(DateTime.Now.ToString() + " - " + message, args);
            }
        }

        public static void Warning(string message)
        {
            if (InitFile())
            {
                Trace.TraceWarning("{0} - {1}", DateTime.Now.ToString(), message);
            }
        }

        public static void Warning(string message, params object[] args)
        {
            if (InitFile())
            {
                Trace.TraceWarning(DateTime.Now.ToString() + " - " + message, args);
            }
        }

        public static void Error(string message)
        {
            if (InitFile())
            {
                Trace.TraceError("{0} - {1}", DateTime.Now.ToString(), message);
            }
        }

        public static void Error(string message, params object[] args)
        {
            if (InitFile())
            {
                Trace.TraceError(DateTime.Now.ToString() + " - " + message, args);
            }
        }

        #region Listeners Handler

        public static void AddConsoleListener()
        {
            // Adds a listener only when none was made yet or the last one is no longer in
            // Trace.Listeners, which prevents duplicates.
            if (consoleListener == null || !Trace.Listeners.Contains(consoleListener))
            {
                PresetListeners();

                consoleListener = new ConsoleTraceListener();
                consoleListener.Name = "consoleTraceListener";
                Trace.Listeners.Add(consoleListener);
            }
        }

        public static void RemoveConsoleListener()
        {
            Trace.Listeners.Remove("consoleTraceListener");
        }

        public static void AddFileListener(string fileName)
        {
            if (fileListener == null || !Trace.Listeners.Contains(fileListener))
            {
                PresetListeners();
                fileListener = new TextWriterTraceListener(fileName, "textWriterTraceListener");
                Trace.Listeners.Add(fileListener);
            }
        }

        public static void RemoveFileListener()
        {
            Trace.Listeners.Remove("textWriterTraceListener");
            fileListener?.Close();
        }

        /// <summary>
        /// AutoFlush makes each trace reach its target at once instead of waiting in a buffer.
        /// Removing the listener named Default stops output to the debugger.
        /// </summary>
        private static void PresetListeners()
        {
            if (!Trace.AutoFlush)
            {
                Trace.AutoFlush = true;
            }

            Trace.Listeners.Remove("Default");
        }

        #endregion

        /// <summary>
        /// Returns true once the file name is resolved and its directory exists. initCall forces
        /// the listener to be re-attached to an existing file.
        /// </summary>
        private static bool InitFile(bool initCall = false)
        {
            bool result = false;

            try
            {
                FileInfo fileInfo = new FileInfo(Path.Combine(TouchpointAnalyticsClientConstants.ApplicationLogPath
                    , "hp-touchpoint-analytics-gpuinfo." + DateTime.Now.ToString("yyyy-MM-dd") + ".log"));

                if (!fileInfo.Directory.Exists)
                {
                    fileInfo.Directory.Create();
                }

                // A missing file means a new day or a deleted file. The listener is moved first
                // and initCall is cleared so it is not re-attached below.
                if (!fileInfo.Exists)
                {
                    RemoveFileListener();
                    AddFileListener(fileInfo.FullName);
                    initCall = false;

                    using (fileInfo.Create())
                    {
                        // Use using to close handle after file is created                                 
                    }
                }

                if (initCall)
                {
                    RemoveFileListener();
                    AddFileListener(fileInfo.FullName);
                }

                result = true;
            }
            catch
            {
            }

            return result;
        }

    }
}
