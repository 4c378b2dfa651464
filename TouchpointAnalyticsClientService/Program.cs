/*
 * The client start: creates the providers, gives each its state file in the state folder and a
 * collector that prints every record as a JSON line, and runs one collection pass of each, or of
 * those named on the command line. Files lie under TouchpointAnalyticsClientConstants.ProgramDataPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons;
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

namespace IXVEVO.TouchpointAnalyticsClient.Service
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var providers = new List<Provider>
            {
                new WindowsEventsProvider(), new WindowsUpdatesProvider(), new ApplicationsInstalledProvider(),
                new DisplayProvider(), new ThermalProvider(), new HPBiosProvider(), new DriverCrashProvider(),
                new NVMEProvider(), new BiosphereProvider(), new SystemProvider()
            };
            var selected = providers.Where(provider => args.Length == 0 || args.Contains(provider.Name, StringComparer.OrdinalIgnoreCase)).ToList();
            var collector = new JsonLineCollector(Console.Out);
            int failures = 0;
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
            return failures == 0 ? 0 : 1;
        }

        private static ProviderStateFile StateFile(Provider provider)
        {
            return new ProviderStateFile(Path.Combine(TouchpointAnalyticsClientConstants.ProviderStateFolderPath, provider.Name + ".state"));
        }
    }
}
