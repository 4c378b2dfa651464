/*
 * Keeps a program to one instance per machine through a named mutex (a "Global\" name reaches all
 * sessions). Mono's named mutexes reach only their own process, so the instance also holds a lock
 * on a file of the same name in the temp folder, which another process cannot take.
 */
using System.IO;
using System.Linq;
using System.Threading;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    public abstract class NameMutexHelper
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(NameMutexHelper));

        private readonly string _mutexName;
        private Mutex _instanceMutex;
        private FileStream _instanceLock;

        /// <summary>
        /// The program's name, used in the log.
        /// </summary>
        public abstract string CallerName { get; }

        protected NameMutexHelper(string mutexName)
        {
            _mutexName = mutexName;
        }

        /// <summary>
        /// True when another instance already holds the mutex; otherwise this instance takes it
        /// and keeps it until ReleaseInstanceMutex.
        /// </summary>
        public bool GetInstanceMutexOpenExisting()
        {
            bool createdNew;
            var mutex = new Mutex(true, _mutexName, out createdNew);
            string lockName = string.Concat(_mutexName.Split(Path.GetInvalidFileNameChars().Append('\\').ToArray())) + ".lock";
            var instanceLock = new FileStream(Path.Combine(Path.GetTempPath(), lockName), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                if (createdNew)
                {
                    instanceLock.Lock(0, 1);
                }
            }
            catch (IOException)
            {
                mutex.ReleaseMutex();
                createdNew = false;
            }
            if (!createdNew)
            {
                LOG.Info($"{CallerName} is already running.");
                mutex.Dispose();
                instanceLock.Dispose();
                return true;
            }
            _instanceMutex = mutex;
            _instanceLock = instanceLock;
            return false;
        }

        /// <summary>
        /// Releases the mutex this instance took; nothing when it took none.
        /// </summary>
        public void ReleaseInstanceMutex()
        {
            if (_instanceMutex != null)
            {
                _instanceLock.Dispose();
                _instanceMutex.ReleaseMutex();
                _instanceMutex.Dispose();
                _instanceMutex = null;
            }
        }
    }
}
