/*
 * Runs a single-instance GPU helper process. A static constructor first configures log4net and
 * fetches the shared GraphicsHelper, then Main parses the command line through ArgumentParser and
 * acts on the chosen method. REGISTER_DEVICEIDS passes the -a value to the graphics helper, GWMI
 * connects the graphics and thermal pipe clients, and NO_ARG or any other value does nothing
 * extra. After that the graphics provider handler is started and a Windows Forms message loop
 * keeps the process alive. Exceptions on this path are logged, and the finally block releases the
 * instance mutex.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using log4net.Repository.Hierarchy;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Test;
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;

namespace TouchpointGpuInfo
{
    public class Program : NameMutexHelper
    {
        private static log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(Program));
        /// <summary>
        /// The Global\ prefix puts the name in the machine-wide kernel namespace, so instances in
        /// different user sessions see the same mutex.
        /// </summary>
        private static readonly string INSTANCE_MUTEX_UUID = "Global\\{80ED9C2B-48AF-4093-8186-79124E5AFF1E}_TouchpointGPU";
        /// <summary>
        /// Although it is initialised to null, the static constructor assigns it, which a readonly
        /// static field allows.
        /// </summary>
        private static readonly Helper.GraphicsHelper _graphicsHelper = null;
        private static TouchpointGraphicEnums.MethodNameEnum _methodName = TouchpointGraphicEnums.MethodNameEnum.NOTSUPPORTED;
        private static string _argument = string.Empty;

        public override string CallerName => "TouchpointGpuInfo";

        /// <summary>
        /// Runs before Main because Main is a static member. InitializeLog comes first so the start
        /// message goes to the configured appenders.
        /// </summary>
        static Program()
        {
            InitializeLog();
            LOG.Info("*************Touchpoint GPU started*************" + Environment.NewLine);

            _graphicsHelper = Helper.GraphicsHelper.Instance;
        }

        /// <summary>
        /// Hands the fixed mutex name to the NameMutexHelper base, whose mutex calls Main uses.
        /// </summary>
        public Program() : base(INSTANCE_MUTEX_UUID)
        {
        }

        #region Private methods

        private static void Main(string[] args)
        {
            var program = new Program();
            try
            {
                // The body runs only when GetInstanceMutexOpenExisting returns false. Otherwise
                // Main goes straight to the finally block.
                if (!program.GetInstanceMutexOpenExisting())
                {
                    // Throws ArgumentNullException when started with no arguments, and the catch
                    // below logs it before the process ends.
                    TouchpointGpuInfo.Util.ArgumentParser.SplitMethodInfo(args);
                    _methodName = TouchpointGpuInfo.Util.ArgumentParser.MethodName;
                    _argument  = TouchpointGpuInfo.Util.ArgumentParser.Arguments;

                    switch (_methodName)
                    {
                        case TouchpointGraphicEnums.MethodNameEnum.NOTSUPPORTED:
                            // Throwing here lands in the outer catch, so neither the provider
                            // handler nor the message loop starts.
                            throw new NotSupportedException($"'{_methodName}' not Supported.");
                        case TouchpointGraphicEnums.MethodNameEnum.REGISTER_DEVICEIDS:                            
                            // An empty or missing -a value throws as well, with the same effect.
                            if (!string.IsNullOrEmpty(_argument))
                            {
                                LOG.Info($"Creating Delegate for '{_argument}'");
                                _graphicsHelper.CreateGpuHardwareInstance(_argument);
                            }
                            else
                            {
                                throw new ArgumentNullException();
                            }
                            break;
                        case TouchpointGraphicEnums.MethodNameEnum.GWMI:
                            new System.IO.Pipe.GraphicsMonitorNamePipeClient().Connect();                          
                            new System.IO.Pipe.ThermalMonitorNamePipeClient().Connect();                           
                            break;
                        case TouchpointGraphicEnums.MethodNameEnum.NO_ARG:
                        default:                            
                            break;
                    }                   
                    // The null-conditional call skips the handler if Instance gave null.
                    _graphicsHelper?.StartGraphicsProviderHandler();
                    RunApplication();
                }
            }
            catch(Exception ex)
            {
                LOG.Error("Error while Running Touchpoint GPU : " + ex.Message);
            }
            finally
            {
                program?.ReleaseInstanceMutex();
                LOG.Info("*************Touchpoint GPU stopped*************");
            }
        }

        private static void RunApplication()
        {
            try
            {
                // Application.Run with no form pumps messages on this thread until the loop is
                // told to exit. Any exception escaping it is logged here, and Main then reaches
                // its finally block.
                Application.Run();
            }
            catch(Exception ex)
            {
                LOG.Error(ex.Message ?? "");
            }
        }


        internal static void Exit(int exitCode = 0)
        {
            // Ends the process at once with the given exit code.
            Environment.Exit(exitCode);
        }

        #region Debug

        public static void InitializeLog()
        {
            try
            {
                // TestMode picks the embedded debug or release log4net configuration. Any
                // exception is swallowed, so a logging setup failure never stops startup.
                if (TestingProperties.Instance.TestMode)
                    using (var input = Assembly.GetExecutingAssembly().GetManifestResourceStream("TouchpointGpuInfo.Resources.log4net_debug.xml"))
                        log4net.Config.XmlConfigurator.Configure(input);
                else
                    using (var input = Assembly.GetExecutingAssembly().GetManifestResourceStream("TouchpointGpuInfo.Resources.log4net_release.xml"))
                        log4net.Config.XmlConfigurator.Configure(input);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #endregion
    }
}
