/*
 * Compares a reference topology with a new one over the selected elements, using a supplied
 * comparer, and returns the outcome.
 */
namespace torneTec.HostCoreServer.HWSystem.Hil.Download.Interfaces
{
    using torneTec.HostCoreServer.DeviceListProvider;
    using torneTec.HostCoreServer.HWSystem.Frame;
    using System.Collections.Generic;

    public interface IDownloadCompatibilityCheck
    {
        IResult Check(ITopology reference, ITopology newTopology, ICollection<string> selectedElements, ITopologyComparer comparer);
    }
}
