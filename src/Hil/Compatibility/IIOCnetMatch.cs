/*
 * Predicate that decides whether an IO channel is selected for IOCnet matching.
 */
namespace torneTec.HostCoreServer.HWSystem.Hil.Compatibility
{
    using torneTec.HostCoreServer.HWSystem.Frame;

    internal interface IIOCnetMatch
    {
        bool IsSelected(IIOChannel channel);
    }
}
