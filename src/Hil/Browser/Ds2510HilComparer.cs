/*
 * Tagged for system SmartHil2510 in context HardwareFlat, this passes the HilHardware2510 resource
 * to HilComparer and adds nothing else.
 */
using torneTec.HostCoreServer.AssemblyLoad;
using torneTec.HostCoreServer.HWSystem.Browser;
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.Hil.Browser
{
  [ModulePositionCompare(System = "SmartHil2510", Context = "HardwareFlat")]
  public class Ds2510HilComparer : HilComparer
  {
    public Ds2510HilComparer() : base(Resource1.HilHardware2510)
    {
    }
  }
}
