/*
 * Runs under Init.InitModule on an IO node and switches three power-supply properties of each
 * channel on or off. Each channel's PSCPIGGYBACK property decides the state for that channel.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer.HWSystem.DataStorage;
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.Hil.Plugin
{
    public class DisablePiggyback : HardwareObjectTaskBase
    {
        /// <summary>
        /// Holds the full property paths, for example HARDWARE\POWER_SUPPLY\PS_MODEL. The lazy
        /// Select is evaluated again each time the paths are enumerated.
        /// </summary>
        private readonly IEnumerable<string> disable;

        public DisablePiggyback()
        {
            // disable them (read only)
            disable = new[] { "PS_CURRENT_MAX", "PS_MODEL", "PS_VOLTAGE_MAX" }.Select(x => "HARDWARE\\POWER_SUPPLY\\" + x);
        }

        public override bool Execute()
        {
            // HWObject is cast to IIONode, so this task expects an IO node, and all channels of
            // all components are gathered first.
            List<IIOChannel> channels =
                ((IIONode)HWObject).Components.SelectMany(comp => comp.Channels).ToList();
            foreach (IIOChannel channel in channels) {
                // True only when the channel has PSCPIGGYBACK. Channels without it get all three
                // values disabled.
                var isEnabled = channel.Properties.Contains("PSCPIGGYBACK");

                foreach (var path in disable){
                    IValue value;
                    if (channel.Properties.TryGetValue(path, out value)){
                        IDataModelValue modelValue = value as IDataModelValue;
                            // Paths the channel lacks, and values that are not data-model values,
                            // are left as they are.
                            if (null != modelValue){
                                modelValue.ConsistentValue.Enabled = isEnabled;
                            }
                        }
                    }
                  }

            return false;
        }

        public override string FullName
        {
            get { return "Init.InitModule"; }
        }
    }
}
