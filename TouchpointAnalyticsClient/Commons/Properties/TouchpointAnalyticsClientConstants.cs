/*
 * Where the client keeps its files. All of them lie under ProgramDataPath, which the environment
 * variable TOUCHPOINT_DATA points elsewhere (for this machine, a test or a second install).
 */
using System;
using System.IO;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Properties
{
    public static class TouchpointAnalyticsClientConstants
    {
        public const string ServiceExeName = "TouchpointAnalyticsClientService.exe";
        public const string VelvitoCalmelixRegistryPath = @"SOFTWARE\VelvitoCalmelix";

        public static string ProgramDataPath => Environment.GetEnvironmentVariable("TOUCHPOINT_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IXVEVO", "TouchpointAnalyticsClient");

        public static string ConfigurationFilePath => Path.Combine(ProgramDataPath, "config.json");
        public static string ProviderStateFolderPath => Path.Combine(ProgramDataPath, "State");
        public static string ProviderDataFolderPath => Path.Combine(ProgramDataPath, "ProviderData");
        public static string AdditionalDataFolderPath => Path.Combine(ProgramDataPath, "AdditionalData");
        public static string ApplicationLogPath => Path.Combine(ProgramDataPath, "Logs");
        public static string HPTechPulseStreamLogPath => Path.Combine(ProgramDataPath, "StreamLogs");
    }
}
