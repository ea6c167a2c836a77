/*
 * Contract for comparing one reference channel with a compared channel and recording any
 * differences in a channel diff.
 */
namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Interfaces
{
    using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Diffs;
    using torneTec.HostCoreServer.HWSystem.Frame;

    public interface IIOChannelCompare
    {
        void CompareChannels(IIOChannel reference, IIOChannel compare, IChannelDiff result);
    }
}
