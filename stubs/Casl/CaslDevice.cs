/*
 * Stand-in for the firmware command interface (CASL), a device service present only on the
 * maker's machines. Its readings are the JSON file named by the environment variable
 * CASL_READINGS_FILE; the interface is present when that file exists:
 *   {"version": "6.3.0.0",
 *    "values": {"<value name>": "<value text>" or a JSON value, reported as its JSON text},
 *    "commands": {"<command name>": {"<request bytes as lower-case hex, e.g. 03000000>": "<reply bytes, base64>"}}}
 * A reply may also be a list of replies, the readings of a sensor over time: each call takes the next.
 * A value or command request the file does not hold fails as the device fails an unknown one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Casl
{
    public static class CaslDevice
    {
        private static string ReadingsFile => Environment.GetEnvironmentVariable("CASL_READINGS_FILE");

        public static bool Present => !string.IsNullOrEmpty(ReadingsFile) && File.Exists(ReadingsFile);

        public static string Version => (string)Readings()["version"];

        public static string GetValue(string name)
        {
            var value = Readings()["values"]?[name] ?? throw new InvalidOperationException("Unknown CASL value " + name);
            return value.Type == JTokenType.String ? (string)value : value.ToString(Formatting.None);
        }

        public static byte[] Execute(string command, byte[] request)
        {
            var key = BitConverter.ToString(request).Replace("-", "").ToLowerInvariant();
            var reply = Readings()["commands"]?[command]?[key] ?? throw new InvalidOperationException($"CASL command {command} has no reply to {key}");
            if (reply is JArray trace)
            {
                Taken.TryGetValue(command + key, out int taken);
                Taken[command + key] = taken + 1;
                reply = trace[taken % trace.Count];
            }
            return Convert.FromBase64String((string)reply);
        }

        private static readonly Dictionary<string, int> Taken = new Dictionary<string, int>();

        private static JObject Readings()
        {
            return JsonConvert.DeserializeObject<JObject>(File.ReadAllText(ReadingsFile), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }
    }
}
