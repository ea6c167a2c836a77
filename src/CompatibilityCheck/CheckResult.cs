/*
 * Creates a root hardware object diff with the given name and an empty DS number, from which board
 * and object diffs are then built.
 */
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Diffs;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Interfaces;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Traverse;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck
{
	public class CheckResult : ICheckResult
	{
		public IHardwareObjectDiff CreateDiff(string name)
		{
			return new HardwareObjectDiff(name, string.Empty);
		}
	}
}
