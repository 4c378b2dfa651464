/*
 * Turns crash dump files into driver crash records. Each run builds the path to the bundled parser
 * for the OS bitness, checks that file against a stored hash, and stops if the check fails. It
 * then lists *.dmp files, skips names already in the saved provider state, runs the parser on each
 * remaining dump and deletes that dump, also when its parse fails. The records go to
 * CollectAndSaveInProviderState together with the names of all dumps seen in this run.
 * _minidumpParserPath is set at the start of CollectNewDataClasses, and ExecutableIsSigned and
 * ParseMinidump both read it.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.DriverCrash
{
    public class DriverCrashProvider : Provider
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(DriverCrashProvider));

        /// <summary>
        /// This is the expected value passed with the parser file to
        /// SecurityUtils.VerifyFileSignature. When that call returns false, no dump is read.
        /// </summary>
        private const string CONTENT_HASH = "12IgoX25YyDP/209xNsct9k3ZCd5ODho1r+67xH8A8TPKYo2eWhi0qkm8GNciq8e16LM4bauFP7RAx5nOGVFjw==";

        #region Variables
        private string _minidumpParserPath;

        /// <summary>
        /// If the parser output has a line starting with this text, ntoskrnl becomes the fallback
        /// driver name in ParseMinidump.
        /// </summary>
        private const string defaultDriverString = "Unable to load image \\SystemRoot\\system32\\ntoskrnl.exe";
        #endregion

        public override string Name { get { return "DriverCrash"; } }
        public override Type DataClassType { get { return typeof(DataClasses.DriverCrash.DriverCrashDataClass); } }
        public override WindowsEventCodes DefaultErrorCode { get { return WindowsEventCodes.DriverCrashProviderError; } }

        public override void CollectNewDataClasses(ProviderStateFile providerStateFile,IDataClassCollector dataClassCollector)
        {

            // Environment.Is64BitOperatingSystem reports the bitness of the OS, not of this
            // process, so a 32-bit process on 64-bit Windows still gets the x64 copy.
            _minidumpParserPath = Path.Combine(ProviderDataSourceFolder, Environment.Is64BitOperatingSystem ? "x64" : "x86", "dumpchk.exe");
            LOG.DebugFormat("Minidump parser path is {0}", _minidumpParserPath);

            // Returning here leaves the state file unread and unchanged.
            if (!ExecutableIsSigned())
            {
                LOG.Warn("Minidump parser is not signed, won't collect data classes");
                return;
            }

            List<FileInfo> minidumpFiles = GetMinidumpFiles();
            List<string> newStateLines = new List<string>();

            List<DataClasses.DriverCrash.DriverCrashDataClass> newDataClasses = new List<DataClasses.DriverCrash.DriverCrashDataClass>();

            // With no dump files the state file is neither read nor rewritten, so the names saved
            // earlier stay in it.
            if (minidumpFiles.Count > 0)
            {
                string currentStateString = providerStateFile.ReadFile();
                // The state holds one file name per line. A null read gives an empty list, so
                // every dump then counts as new.
                List<string> previousStateLinesList = currentStateString != null ? currentStateString.Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries).ToList() : new List<string>();

                foreach (FileInfo minidumpFile in minidumpFiles)
                {
                    // Every listed name goes into the new state, whether it is new or already
                    // seen, including dumps deleted below. Names of files no longer present drop
                    // out of the state.
                    newStateLines.Add(minidumpFile.Name);
                    if (!previousStateLinesList.Contains(minidumpFile.Name))
                    {
                        DataClasses.DriverCrash.DriverCrashDataClass dataClass = null;
                        try
                        {
                            dataClass = ParseMinidump(minidumpFile);
                        }
                        catch (Exception e)
                        {
                            LOG.Warn("Unable to parse minidump " + minidumpFile.Name, e);
                        }

                        // A null result, or a parse that threw, adds no record, but the dump is
                        // still deleted, and the records of the other dumps are still saved.
                        if (dataClass != null)
                        {
                            newDataClasses.Add(dataClass);
                        }
                        minidumpFile.Delete();
                    }
                }

                // The newline-joined names replace the previous state along with the new records.
                CollectAndSaveInProviderState(newDataClasses, providerStateFile, dataClassCollector, string.Join(Environment.NewLine, newStateLines));
            }
        }

        /// <summary>
        /// Returns the top-level *.dmp files of AdditionalDataFolder. A folder that doesn't exist
        /// gives an empty list with no warning. A null folder, or an exception, falls through to
        /// the warning log, a Windows event and an empty list.
        /// </summary>
        protected virtual List<FileInfo> GetMinidumpFiles()
        {
            try
            {
                var minidumpFolder = AdditionalDataFolder;
                var minidumpFilter = "*.dmp";

                if (minidumpFolder != null)
                {
                    DirectoryInfo minidumpDirectory = new DirectoryInfo(minidumpFolder);
                    return minidumpDirectory.Exists ? minidumpDirectory.GetFiles(minidumpFilter).ToList() : new List<FileInfo>();
                }
            }
            catch (Exception e)
            {
                LOG.Warn("Exception while finding minidump files", e);
            }
            LOG.Warn("Unable to determine minidump folder from registry");
            LogWindowsEventWarning("Unable to determine minidump folder from registry", WindowsEventCodes.MinidumpFolderCannotBeRead);
            return new List<FileInfo>();
        }

        /// <summary>
        /// Runs the parser on one dump and picks fields from its text by line prefix. The crash
        /// code and parameters take the second space-separated token, so a line such as
        /// "BugCheckParameter1 X" yields "X", and stay null without such a line. The driver comes
        /// from the first stack frame lines after the call-site header.
        /// </summary>
        protected virtual DataClasses.DriverCrash.DriverCrashDataClass ParseMinidump(FileInfo minidumpFile)
        {

            //The output directory must exist prior to calling this application.
            DirectoryInfo outputDirectory = new DirectoryInfo(AdditionalDataFolder);
            if (!outputDirectory.Exists)
                outputDirectory.Create();

            // The dump path is wrapped in quotes so a path with spaces stays a single argument.
            // UseShellExecute must be false for RedirectStandardOutput to work.
            Process minidumpParserProcess = Process.Start(new ProcessStartInfo(_minidumpParserPath)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                WorkingDirectory = AdditionalDataFolder,
                Arguments = "\"" + minidumpFile.FullName + "\"",
                RedirectStandardOutput = true
            });

            string minidumpContents = string.Empty;
            // If Process.Start returns null, the output stays empty.
            if (minidumpParserProcess != null)
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // output pipe.
                minidumpContents = minidumpParserProcess.StandardOutput.ReadToEnd();
                minidumpParserProcess.WaitForExit();
                minidumpParserProcess.Dispose();
            }
            // Empty lines are kept, so callSiteIndex + i still counts lines of the output exactly.
            List<string> lines = minidumpContents.Split(new[] { Environment.NewLine }, StringSplitOptions.None).ToList();
            string driverString = null;
            try
            {
                if (lines.Exists(line => line.StartsWith(defaultDriverString)))
                {
                    driverString = "ntoskrnl";
                }
            }
            catch (Exception)
            {
                driverString = null;
            }

            var dataClass = new DataClasses.DriverCrash.DriverCrashDataClass
            {
                BugCheckCode = lines.Find(line => line.StartsWith("BugCheckCode"))?.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1],
                BugCheckParameter1 =  lines.Find(line => line.StartsWith("BugCheckParameter1"))?.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1],
                BugCheckParameter2 =  lines.Find(line => line.StartsWith("BugCheckParameter2"))?.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1],
                BugCheckParameter3 =  lines.Find(line => line.StartsWith("BugCheckParameter3"))?.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1],
                BugCheckParameter4 =  lines.Find(line => line.StartsWith("BugCheckParameter4"))?.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1],
            };

            string debugSessionTimeIdentifier = "Debug session time:";
            // Without the line, the label alone is left, which parses as no time.
            string debugSessionTimeString = lines.Find(line => line.StartsWith(debugSessionTimeIdentifier)) ?? debugSessionTimeIdentifier;
            // The text from "(UTC" onward, when present, is cut off, then the label is removed and
            // the result trimmed, leaving the day name, month, day, time and year.
            int utcIndex = debugSessionTimeString.IndexOf("(UTC");
            debugSessionTimeString = utcIndex >= 0 ? debugSessionTimeString.Remove(utcIndex) : debugSessionTimeString;
            debugSessionTimeString = debugSessionTimeString.Remove(0, debugSessionTimeIdentifier.Length).Trim();

            // The second pattern has two spaces before d, which matches a single-digit day padded
            // with an extra space. AssumeLocal treats the parsed time as local time.
            if (!DateTime.TryParseExact(debugSessionTimeString, "ddd MMM d HH':'mm':'ss'.'FFF yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime crashTime))
                if (!DateTime.TryParseExact(debugSessionTimeString, "ddd MMM  d HH':'mm':'ss'.'FFF yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out crashTime))
                    crashTime = minidumpFile.LastWriteTime;

            dataClass.DateTime = crashTime;

            int callSiteIndex = lines.FindIndex(line => line == "RetAddr           : Args to Child                                                           : Call Site");
            int linesToRead = 8;
            // The test is > 0, so a header found at index 0 is handled like a missing one.
            if (callSiteIndex > 0)
            {
                string driverName = null;
                string callsiteline = null;

                try
                {
                    // This looks at up to 8 lines after the header and only at lines starting with
                    // fff or 000. The text after the second colon, split at '+', gives module and
                    // offset: "a : b : mydrv+0x1a2" gives "mydrv" and "0x1a2".
                    for (int i = 1; i <= linesToRead; i++) 
                    {
                        callsiteline = lines[callSiteIndex + i];

                        if (callsiteline.StartsWith("fff") || callsiteline.StartsWith("000"))
                        {
                            driverName = callsiteline.Split(new[] { ':' })[2].Trim().Split(new[] { '+' })[0];
                            dataClass.CausedByDriver = driverName;
                            // Frames naming nt, or a raw 0x address, don't break, so the scan goes
                            // on. It ends at the first other module, or leaves the last name it
                            // checked.
                            if (!driverName.Equals("nt") && !driverName.StartsWith("0x"))
                            {
                                try
                                {
                                    // A field without '+' makes index 1 throw, which leaves the
                                    // offset null.
                                    dataClass.CrashOffset = callsiteline.Split(new[] { ':' })[2].Trim().Split(new[] { '+' })[1];
                                }
                                catch (Exception)
                                {
                                    dataClass.CrashOffset = null;
                                }

                                try
                                {
                                // The version lookup tries System32\drivers first and then
                                // System32 itself. Any exception also sets "Driver Not Found".
                                string systemDriversFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "drivers", driverName + ".sys");
                                    dataClass.DriverVersion = File.Exists(systemDriversFilePath) ? FileVersionInfo.GetVersionInfo(systemDriversFilePath).FileVersion : "Driver Not Found";

                                    if (dataClass.DriverVersion.Equals("Driver Not Found"))
                                    {
                                        LOG.Debug("Trying to find the .sys file in the parent folder as it has not found in Driver folder.");
                                        string systemDriversFilePath2 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System),
                                            driverName + ".sys");
                                        dataClass.DriverVersion = File.Exists(systemDriversFilePath2) ? FileVersionInfo.GetVersionInfo(systemDriversFilePath2).FileVersion : "Driver Not Found";
                                    }

                                    break;
                                }
                                catch (Exception)
                                {
                                    dataClass.DriverVersion = "Driver Not Found";
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception in the scan, for example an index past the end of lines, falls
                    // back to the module named on the first line after the header; null when that
                    // line is missing or names none.
                    LOG.Warn("Error occured while traversing through the dump file - 8 lines module. Error: " + e.InnerException);
                    LogWindowsEventWarning("Error occured while traversing through the dump file - 8 lines module. Error: " + e.InnerException, WindowsEventCodes.DumpFileTraverseError);
                    callsiteline = lines.ElementAtOrDefault(callSiteIndex + 1) ?? string.Empty;
                    driverName = callsiteline.Split(new[] { ':' }).ElementAtOrDefault(2)?.Trim().Split(new[] { '+' })[0];
                }

                // If no module was chosen, or it is nt or an address, and the ntoskrnl line was
                // seen, ntoskrnl is reported with no offset and the version of ntoskrnl.exe in
                // System32, and the method returns at once.
                if (driverName == null || driverName.Equals("nt") || driverName.StartsWith("0x") || driverName.StartsWith("fff"))
                {
                    if (driverString != null)
                    {
                        dataClass.CausedByDriver = driverString;
                        dataClass.CrashOffset = null;

                    string systemDriversFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), driverString + ".exe");
                        dataClass.DriverVersion = File.Exists(systemDriversFilePath) ? FileVersionInfo.GetVersionInfo(systemDriversFilePath).FileVersion : "Driver Not Found";
                        return dataClass;
                    }
                }

                // Without that line, the first frame after the header is used as is, even if it
                // names nt; a frame without a module or without a '+' offset leaves that part null.
                if ((driverName == null || driverName.Equals("nt") || driverName.StartsWith("0x") || driverName.StartsWith("fff")) && driverString == null)
                {
                    callsiteline = lines.ElementAtOrDefault(callSiteIndex + 1) ?? string.Empty;
                    driverName = callsiteline.Split(new[] {':'}).ElementAtOrDefault(2)?.Trim().Split(new[] {'+'})[0];
                    dataClass.CausedByDriver = driverName;
                    dataClass.CrashOffset = callsiteline.Split(new[] {':'}).ElementAtOrDefault(2)?.Trim().Split(new[] {'+'}).ElementAtOrDefault(1);

                    string systemDriversFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "drivers", driverName + ".sys");
                    dataClass.DriverVersion = File.Exists(systemDriversFilePath) ? FileVersionInfo.GetVersionInfo(systemDriversFilePath).FileVersion : "Driver Not Found";
                }
            }
            else
            {
                // Without a call-site header, all three driver fields get the same fixed
                // placeholder.
                dataClass.CausedByDriver = "Unable to determine";
                dataClass.CrashOffset = "Unable to determine";
                dataClass.DriverVersion = "Unable to determine";
            }

            return dataClass;
        }

        /// <summary>
        /// Checks the parser file at _minidumpParserPath against CONTENT_HASH, so it must run after
        /// that path is set.
        /// </summary>
        protected virtual bool ExecutableIsSigned()
        {
            return SecurityUtils.VerifyFileSignature(new FileInfo(_minidumpParserPath), CONTENT_HASH);
        }
    }
}
