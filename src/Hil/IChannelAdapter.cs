/*
 * Gives a channel's unit, rack, pins and module position, the data a channel id builder uses.
 */
namespace torneTec.HostCoreServer.HWSystem.Hil
{
    using torneTec.HostCoreServer.HWSystem.Frame;

    public interface IChannelAdapter
    {
        string Unit { get; }

        string Rack { get; }

        string Pins { get; }

        ModulePosition ModulePosition { get; }

    }
}
