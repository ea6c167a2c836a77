/*
 * Extension that returns a channel's IOCNET_ADDRESS property as a string, or an empty string when
 * the channel has no such property.
 */
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.Hil.Compatibility
{
    static class Helper
    {
        public static string GetIocNet(this IIOChannel channel)
        {
            var iocnet = "";
            IValue value;
            if (channel.Properties.TryGetValue("IOCNET_ADDRESS",
                                               out value))
            {
                iocnet = (string) value.Value;
            }
            return iocnet;
        }
    }
}
