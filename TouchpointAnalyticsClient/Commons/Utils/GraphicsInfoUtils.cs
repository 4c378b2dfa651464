/*
 * Graphics facts for the GPU helper program: the manufacturers of the machine's graphics cards and
 * the helper's start argument.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class GraphicsInfoUtils
    {
        /// <summary>
        /// The PCI vendor ids (upper case, e.g. 10DE) of the video controllers.
        /// </summary>
        public static HashSet<string> GetManufacturerList()
        {
            var manufacturers = new HashSet<string>();
            var query = new ProviderDataQuery("SELECT PNPDeviceID FROM Win32_VideoController");
            while (query.MoveNext())
            {
                var vendor = Regex.Match(query.ReadString("PNPDeviceID") ?? string.Empty, @"VEN_([0-9A-F]{4})", RegexOptions.IgnoreCase);
                if (vendor.Success)
                {
                    manufacturers.Add(vendor.Groups[1].Value.ToUpperInvariant());
                }
            }
            return manufacturers;
        }

        /// <summary>
        /// The helper's start argument: -m method -a "arguments[0]" -c "arguments[1]", where the first
        /// argument is the comma-joined manufacturer ids and the second the caller's name.
        /// </summary>
        public static string SetArgument(string methodName, string[] arguments)
        {
            return $"-m {methodName} -a \"{arguments[0]}\" -c \"{arguments[1]}\"";
        }
    }
}
