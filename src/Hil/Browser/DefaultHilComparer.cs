/*
 * Tagged for system SmartHil in context HardwareFlat, this passes the HilHardware resource to
 * HilComparer and adds nothing else.
 */
using torneTec.HostCoreServer.HWSystem.Browser;
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.Hil.Browser
{
    [ModulePositionCompare(System = "SmartHil", Context = "HardwareFlat")]
    public class DefaultHilComparer : HilComparer
    {
        public DefaultHilComparer() : base(Resource1.HilHardware)
        {
        }
    }
}
