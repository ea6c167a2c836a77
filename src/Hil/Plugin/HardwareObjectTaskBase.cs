using torneTec.HostCoreServer.AssemblyLoad;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Frame.Plugins;
using torneTec.HostCoreServer.HWSystem.Log;

namespace torneTec.HostCoreServer.HWSystem.Hil.Plugin
{
    /// <summary>
    /// Abstract base for task plugins working with hardware objects
    /// </summary>
    public abstract class HardwareObjectTaskBase : ITask
    {

        /// <summary>
        /// Logging interface
        /// </summary>
        protected readonly ILogger logger = LoggerFactory.GetLogger(typeof(AbstractWiringTask));

        /// <summary>
        /// The allocation object, will be injected via reflection
        /// </summary>
        [Parameter("HardwareObject")]
        public IHardwareObject HWObject { get; set; }

        /// <summary>
        /// Executes the current Task. 
        /// </summary>
        /// <returns>True when the task has been executed externally.
        /// False when the task has been executed internally or an error occurred.
        /// Please use TaskException to indicate the type of error.</returns>        
        public abstract bool Execute();

        /// <summary>
        /// The full name of the task.
        /// </summary>
        public abstract string FullName { get; }

        /// <summary>
        /// Gives derived tasks read access to the shared logger. The logger is obtained for
        /// AbstractWiringTask, so every task deriving from this base logs under that type, whatever
        /// its own class is.
        /// </summary>
        protected ILogger Logger
        {
            // Returns the same instance as the protected field, so either one can be used.
            get { return logger; }
        }

    }
}
