/*
 * One provider's saved state: a text file in the state folder, read at the start of a pass and
 * written at its end.
 */
using System.IO;

namespace IXVEVO.TouchpointAnalyticsClient.Commons
{
    public class ProviderStateFile
    {
        public string FilePath { get; }

        public ProviderStateFile(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// Returns null when nothing has been saved yet.
        /// </summary>
        public string ReadFile()
        {
            return File.Exists(FilePath) ? File.ReadAllText(FilePath) : null;
        }

        public void WriteFile(string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllText(FilePath, content ?? string.Empty);
        }
    }
}
