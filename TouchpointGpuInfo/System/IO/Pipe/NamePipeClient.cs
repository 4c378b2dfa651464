/*
 * The GPU helper's end of a client's named pipe. Connect returns at once; a background thread
 * connects to the pipe server and answers every line it reads, a manufacturer id, with one line,
 * the JSON array of that manufacturer's GPU temperatures, until the server closes the pipe.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using TouchpointGpuInfo.Helper;

namespace TouchpointGpuInfo.System.IO.Pipe
{
    public abstract class NamePipeClient
    {
        private static log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(NamePipeClient));

        protected abstract string PipeName { get; }

        public void Connect()
        {
            new Thread(Serve) { IsBackground = true, Name = PipeName }.Start();
        }

        private void Serve()
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
                {
                    pipe.Connect();
                    LOG.Info($"Connected to '{PipeName}'");
                    var reader = new StreamReader(pipe);
                    var writer = new StreamWriter(pipe) { AutoFlush = true };
                    string id;
                    while ((id = reader.ReadLine()) != null)
                    {
                        writer.WriteLine(GraphicsHelper.Instance.GetGPUTemperature(id));
                    }
                }
                LOG.Info($"'{PipeName}' closed");
            }
            catch (Exception ex)
            {
                LOG.Error($"Error on pipe '{PipeName}' : {ex.Message}");
            }
        }
    }
}
