using System;
using torneTec.HostCoreServer.AssemblyLoad;
using torneTec.HostCoreServer.HWSystem.Builder.Interfaces;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Hil.Inventory;
using torneTec.HostCoreServer.HWSystem.Log;
using torneTec.HostCoreServer.HWSystem.Messages;

namespace torneTec.HostCoreServer.HWSystem.Builder
{
    class IocnetModifier : IModifier
    {
        private const string LegacyChannelPathPattern = "Component 0\\Channel {0}\\IOCNET\\IOCNET_ADDRESS";
        private const string ChannelPathPattern = "Component 0\\Channel {0}\\IOCNET_ADDRESS";

        /// <summary>
        /// Walks channels 1, 2, 3 and so on. It stops at the first channel that has neither the
        /// current nor the legacy path, so a gap in numbering ends the scan.
        /// </summary>
        public void Modify(IHardwareObject obj)
        {
            var channel = 1;
            while (true)
            {
                var iocnet = BuildIoCnetAddress();
                // For channel 2 this yields "Component 0\Channel 2\IOCNET_ADDRESS".
                var path = String.Format(ChannelPathPattern, channel);
                var found = SetIoCnet(obj, path, iocnet);
                var legacyPath = String.Format(LegacyChannelPathPattern, channel);
                // Both paths are set where they exist, so a channel that has only one of them is
                // updated too.
                if (!SetIoCnet(obj, legacyPath, iocnet) && !found)
                {
                    break;
                }
                channel++;
            }
        }

        /// <summary>
        /// Returns false when the path is not a property, which ends the channel loop. Nothing else
        /// is changed in that case.
        /// </summary>
        private static bool SetIoCnet(IHardwareObject obj, string path, String iocnet)
        {
            IValue valueSetter;
            var found = obj.Properties.TryGetValue(path, out valueSetter);
            if (found)
            {
                valueSetter.SetValue(iocnet);
            }
            return found;
        }

        private static string BuildIoCnetAddress()
        {
            // The "{0}" placeholder is stored as it is; this method fills in no value.
            return "0,{0},0";
        }

    }
}
