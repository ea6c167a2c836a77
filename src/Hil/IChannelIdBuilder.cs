/*
 * Builds a channel id string from a channel adapter.
 */
namespace torneTec.HostCoreServer.HWSystem.Hil
{
    public interface IChannelIdBuilder
    {
        string CreateChannelId(IChannelAdapter adapter);
    }
}
