/*
 * Shared memory between the client and the GPU helper program: a named memory map per type,
 * holding one zero-terminated UTF-8 text at a time. The two named semaphores take turns on it:
 * the client writes a request and releases the read semaphore; the helper answers in the same
 * map and releases the write semaphore. Named maps and semaphores reach only the same process
 * under Mono, so there the helper runs in an AppDomain of the client (Handler.GPUProcessInfoHandler).
 */
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.SharedMemory
{
    public class SharedMemoryHelper
    {
        /// <summary>
        /// The map of the GPU temperatures exchange.
        /// </summary>
        public const string GraphicsTemperatureType = "GraphicsTemperature";
        public const string ReadSemaphoreName = "GPUTemperatureRead";
        public const string WriteSemaphoreName = "GPUTemperatureWrite";

        private const int CAPACITY = 4096;

        /// <summary>
        /// Kept open for the helper's lifetime: the named map lasts while one of its sides holds it.
        /// </summary>
        private readonly MemoryMappedFile _map;

        public SharedMemoryHelper(string type)
        {
            _map = MemoryMappedFile.CreateOrOpen(type, CAPACITY);
        }

        /// <summary>
        /// Writes the text and its terminating zero at the offset.
        /// </summary>
        public void CreateOrOpenViewStreamWrite(string value, long offset)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value + "\0");
            using (var view = _map.CreateViewStream(offset, bytes.Length))
            {
                view.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// The text at offset 0, read from at most size bytes, up to its terminating zero.
        /// </summary>
        public string CreateOrOpenViewStreamRead(int size)
        {
            byte[] bytes = new byte[size];
            using (var view = _map.CreateViewStream(0, size))
            {
                view.Read(bytes, 0, size);
            }
            return Encoding.UTF8.GetString(bytes.TakeWhile(b => b != 0).ToArray());
        }
    }
}
