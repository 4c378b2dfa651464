/*
 * The client start: creates the providers, gives each its state file in the state folder and a
 * collector that prints every record as a JSON line, and runs one collection pass of each, or of
 * those named on the command line. Files lie under TouchpointAnalyticsClientConstants.ProgramDataPath.
 * The monitor modules run beside the pass: DisplayMonitor receives the PnP entity events of WMI, and
 * ThermalMonitor (when named, or when no name is given) takes its samples and writes their statistics.
 * Warnings and errors of the log go to standard error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Handler;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Thermal;
using IXVEVO.TouchpointAnalyticsClient.Providers.ApplicationsInstalled;
using IXVEVO.TouchpointAnalyticsClient.Providers.Biosphere;
using IXVEVO.TouchpointAnalyticsClient.Providers.Display;
using IXVEVO.TouchpointAnalyticsClient.Providers.DriverCrash;
using IXVEVO.TouchpointAnalyticsClient.Providers.HPBios;
using IXVEVO.TouchpointAnalyticsClient.Providers.NVME;
using IXVEVO.TouchpointAnalyticsClient.Providers.System;
using IXVEVO.TouchpointAnalyticsClient.Providers.Thermal;
using IXVEVO.TouchpointAnalyticsClient.Providers.WindowsEvents;
using IXVEVO.TouchpointAnalyticsClient.Providers.WindowsUpdates;
using IXVEVO.TouchpointAnalyticsClient.Commons.Statistic;
using IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;

namespace IXVEVO.TouchpointAnalyticsClient.Service
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var providers = new List<Provider>
            {
                new Providers.WindowsEvents.WindowsEventsProvider(), new WindowsUpdatesProvider(), new ApplicationsInstalledProvider(),
                new Providers.Display.DisplayProvider(), new ThermalProvider(), new HPBiosProvider(), new DriverCrashProvider(),
                new NVMEProvider(), new BiosphereProvider(), new SystemProvider()
            };
            var selected = providers.Where(provider => args.Length == 0 || args.Contains(provider.Name, StringComparer.OrdinalIgnoreCase)).ToList();
            BasicConfigurator.Configure(new ConsoleAppender { Target = ConsoleAppender.ConsoleError, Threshold = Level.Warn, Layout = new PatternLayout("%level %logger: %message%newline") });
            var collector = new JsonLineCollector(Console.Out);
            int failures = 0;
            var pnpWatcher = new PnPEntityWatcher();
            new DisplayMonitor().Subscribe(pnpWatcher);
            pnpWatcher.Start();
            foreach (var provider in selected)
            {
                try
                {
                    provider.CollectNewDataClasses(StateFile(provider), collector);
                }
                catch (Exception e)
                {
                    failures++;
                    Console.Error.WriteLine($"{provider.Name}: {e.Message}");
                }
                Console.Error.WriteLine($"{provider.Name}: {provider.DataClassCollected} record(s)");
            }
            pnpWatcher.Stop();
            // The pass is over: the GPU helper that Thermal started stops, so ThermalMonitor starts its own.
            new GPUProcessInfoHandler().StopGpuProcess();
            if (args.Length == 0 || args.Contains("ThermalMonitor", StringComparer.OrdinalIgnoreCase))
            {
                RunThermalMonitor(collector);
            }
            return failures == 0 ? 0 : 1;
        }

        private static void RunThermalMonitor(JsonLineCollector collector)
        {
            var monitor = new ThermalMonitor();
            var samples = new List<ThermalMonitorDataClass>();
            monitor.Setup();
            for (int sample = 0; sample < 3; sample++)
            {
                samples.AddRange(monitor.Run() ?? new List<ThermalMonitorDataClass>());
            }
            monitor.Close();
            StatisticUtils.Aggregate(samples).ForEach(record => collector.Collect(monitor, record, true));
        }

        private static ProviderStateFile StateFile(Provider provider)
        {
            return new ProviderStateFile(Path.Combine(TouchpointAnalyticsClientConstants.ProviderStateFolderPath, provider.Name + ".state"));
        }
    }
}
