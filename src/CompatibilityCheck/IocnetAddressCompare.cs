/*
 * Records an IOCNET address change when the reference channel's address property differs from the
 * address the diff holds.
 */
namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck
{
    using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Diffs;
    using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Interfaces;
    using torneTec.HostCoreServer.HWSystem.Frame;
    using torneTec.HostCoreServer.HWSystem.Hil;

    internal class IocnetAddressCompare : IIOChannelCompare
    {
        private const string IocnetAddress = "IOCNET_ADDRESS";

        public void CompareChannels(IIOChannel reference, IIOChannel compare, IChannelDiff result)
        {
        // Other IChannelDiff types, or a reference without the property, add no entry.
        if (result is ChannelDiff diff && reference.Properties.TryGetValue(IocnetAddress, out IValue referenceAddress) && !Equals(diff.Address, referenceAddress.Value))
        {
        // A reference value equal to "0,{0},0" is replaced by a channel id built from the
        // reference channel.
        diff.AddChanged("IOCNET Address", Equals(referenceAddress.Value, "0,{0},0") ? new ChannelIdBuilder().CreateChannelId(new IOChannelAdapter(reference)) : referenceAddress.Value, diff.Address);
        }
        }
    }
}
