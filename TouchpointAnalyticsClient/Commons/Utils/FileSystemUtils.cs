/*
 * File reads and writes that other processes may hold open.
 */
using System.IO;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class FileSystemUtils
    {
        public static string ReadLineWithPermission(FileInfo fileInfo)
        {
            // Sharing ReadWrite and Delete lets this open a file another process holds open for
            // writing or deleting; the whole content is returned, not one line.
            using (var stream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        public static void WriteLine(string filePath, string text, bool append)
        {
            // Missing parent folders are created first so the writer can open the path.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            using (var writer = new StreamWriter(filePath, append))
            {
                writer.WriteLine(text);
            }
        }
    }
}
