/*
 * Editing update task set up with a single modifier, AngleChannelModifier, which is handed to the
 * shared base.
 */
using torneTec.HostCoreServer.HWSystem.Builder.Interfaces;
using torneTec.HostCoreServer.HWSystem.Hil.HWLib;

namespace torneTec.HostCoreServer.HWSystem.Hil.Plugin
{
    internal class AngleUnitUpdateTask : UpdateEditingTaskBase
    {
        public AngleUnitUpdateTask()
            : base(new IModifier[]
                       {
                           new AngleChannelModifier(),
                       })
        {
        }
    }
}
