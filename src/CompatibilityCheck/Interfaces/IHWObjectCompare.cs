/*
 * Contract for comparing two hardware objects on only the channels a predicate selects, and
 * recording the differences in a board diff.
 */
namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Interfaces
{
    using System;
    using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Diffs;
    using torneTec.HostCoreServer.HWSystem.Frame;

    public interface IHWObjectCompare
    {
        void Compare(IHardwareObject reference, IHardwareObject compare, Func<IIOChannel, bool> selectedElements, IBoardDiff result);
    }
}
