/*
 * Comparer for the SmartHil system that reads its layout from Resource1.Network and keeps the
 * default router type list.
 */
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.Hil.Browser
{
	[ModulePositionCompare(System = "SmartHil")]
	public class DefaultHilPfmComparer : HilPfmComparer
	{
		public DefaultHilPfmComparer()
			: base(Resource1.Network)
		{
		}
	}
}
