/*
 * The SMART tool (ETD_GetSMART.exe in the DiskCheck provider data folder): its Authenticode
 * signature check, and its run, which prints the drives' attributes as a JSON array of
 * SmartDiskAttributes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using log4net;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils.Diagnosis
{
    public static class DiskCheckUtils
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(DiskCheckUtils));

        private const string EXECUTABLE = "ETD_GetSMART.exe";

        /// <summary>
        /// True when the tool in the folder carries a signature whose certificate chains to a
        /// trusted root.
        /// </summary>
        public static bool ExecutableIsSigned(string executableFolder)
        {
            string path = Path.Combine(executableFolder, EXECUTABLE);
            if (!File.Exists(path))
            {
                return false;
            }
            try
            {
                var certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
                return new X509Chain().Build(certificate);
            }
            catch (Exception ex)
            {
                LOG.Info($"No valid signature on {path}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Runs the tool in the data folder and gives the attributes it prints; null when it fails.
        /// </summary>
        public static HashSet<SmartDiskAttributes> GetData(string dataFolder, string executableFolder)
        {
            Directory.CreateDirectory(dataFolder);
            var startInfo = new ProcessStartInfo(Path.Combine(executableFolder, EXECUTABLE))
            {
                WorkingDirectory = dataFolder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (var process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode == 0 ? JsonConvert.DeserializeObject<HashSet<SmartDiskAttributes>>(output) : null;
            }
        }
    }
}
