/*
 * Stand-in for the vendor GPU library (NVIDIA, AMD and Intel adapters) the GPU helper program reads
 * temperatures through. The adapters are the entries of a JSON file whose path the environment
 * variable GPU_TEMPERATURES_FILE gives, read at every call:
 *   [{ "vendorId": "10DE", "name": "NVIDIA RTX A2000", "temperature": 55 }, ...]
 * Each vendor class answers for the entries with its PCI vendor id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace HPGraphicsAnalytics
{
    public abstract class GraphicsVendor
    {
        private readonly string _vendorId;

        protected GraphicsVendor(string vendorId)
        {
            _vendorId = vendorId;
        }

        /// <summary>
        /// The current temperature of each of this vendor's adapters, by adapter name.
        /// </summary>
        public Dictionary<string, long> GetTemperatures()
        {
            return JArray.Parse(File.ReadAllText(Environment.GetEnvironmentVariable("GPU_TEMPERATURES_FILE")))
                .Where(adapter => string.Equals((string)adapter["vendorId"], _vendorId, StringComparison.OrdinalIgnoreCase))
                .ToDictionary(adapter => (string)adapter["name"], adapter => (long)adapter["temperature"]);
        }
    }
}

namespace HPGraphicsAnalytics.Nvidia
{
    public class Nvidia : GraphicsVendor
    {
        public Nvidia() : base("10DE") { }
    }
}

namespace HPGraphicsAnalytics.AMD
{
    public class AMD : GraphicsVendor
    {
        public AMD() : base("1002") { }
    }
}

namespace HPGraphicsAnalytics.Intel
{
    public class Intel : GraphicsVendor
    {
        public Intel() : base("8086") { }
    }
}
