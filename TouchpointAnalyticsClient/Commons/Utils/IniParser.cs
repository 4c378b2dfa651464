/*
 * Reads settings from an INI file: "[Section]" lines open a section, "key=value" lines inside it
 * give values. Section and key names match without regard to case, as on Windows.
 */
using System;
using System.IO;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public class IniParser
    {
        private readonly string[] _lines;

        private IniParser(string[] lines)
        {
            _lines = lines;
        }

        /// <summary>
        /// Reads the whole file; a missing file throws.
        /// </summary>
        public static IniParser ForFile(string path)
        {
            return new IniParser(File.ReadAllLines(path));
        }

        /// <summary>
        /// The trimmed value of the first matching key in the section, or defaultValue when the
        /// section or key is absent.
        /// </summary>
        public string GetStringSetting(string section, string key, string defaultValue)
        {
            string current = null;
            foreach (var raw in _lines)
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                var equals = line.IndexOf('=');
                if (equals > 0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(equals + 1).Trim();
                }
            }
            return defaultValue;
        }
    }
}
