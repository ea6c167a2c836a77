/*
 * Filters data events for the wiring handler. Any WiringConstraint matches another, and a value
 * matches when it is named InternalWiring and has a hardware description.
 */
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.Hil.Plugin
{
    class WiringConstraint : IDataEventConstraint
    {
        public bool Match(IDataEventConstraint constraint)
        {
            return constraint is WiringConstraint;
        }

        public bool Match(IValue value)
        {
            return null != value.HardwareDescription && value.Name == "InternalWiring";
        }
    }
}
