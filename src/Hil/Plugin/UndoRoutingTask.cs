/*
 * Runs as Undo.Init.Routing: it logs at debug level and clears the connections of every signal pin
 * of its hardware object. RecalculateWiring runs this task name on the topology's elements before
 * routing again.
 */
using torneTec.HostCoreServer.HWSystem.DataStorage;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Log;

namespace torneTec.HostCoreServer.HWSystem.Hil.Plugin
{
    class UndoRoutingTask : HardwareObjectTaskBase
    {
        public override string FullName { get { return "Undo.Init.Routing"; } }

        public override bool Execute()
        {
            // Clear signal connections in hardware structure
            var hilLogger = LoggerFactory.GetLogger(typeof (UndoRoutingTask));
            hilLogger.Debug("Undo Routing");
            foreach (var signal in HWObject.SignalPins){
                signal.ClearConnected();
            }
            return false;
        }
		
    }
}
