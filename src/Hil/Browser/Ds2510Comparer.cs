/*
 * Comparer for SmartHil2510 that reads Resource1.DS2510 and treats both IocNetRouter and CN
 * modules as having IOCNET connections.
 */
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.Hil.Browser
{
	[ModulePositionCompare(System = "SmartHil2510")]
	public class Ds2510Comparer : HilPfmComparer
	{
		public Ds2510Comparer()
			: base(Resource1.DS2510, new[] { ROUTER, "CN" })
		{
		}
	}
}
