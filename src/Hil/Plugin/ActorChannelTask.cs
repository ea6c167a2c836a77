/*
 * Runs as task Init.Mounting on the IO node set through its HardwareObject parameter. On every
 * channel of every component that has an INTERNAL_LOAD_REJECTION property, it limits that value's
 * range to 0 and 1.
 */
using torneTec.HostCoreServer.HWSystem.DataStorage;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.AssemblyLoad;
using torneTec.HostCoreServer.HWSystem.Frame.Plugins;

namespace torneTec.HostCoreServer.HWSystem.Hil.Plugin
{
    class ActorChannelTask : ITask
    {
        private IIONode node;

        [Parameter("HardwareObject")]
        public IIONode Node {
            set { node = value; }
        }

        #region ITask Members

        public string FullName { get { return "Init.Mounting"; } }


        public bool Execute()
        {
            IValue value;

            // Node must be set before Execute runs, because it is read here without a null check.
            foreach (var component in node.Components) {
                foreach (var channel in component.Channels) {
                    if (channel.Properties.TryGetValue("INTERNAL_LOAD_REJECTION", out value)) {
                        var model = value as IDataModelValue;
                        // Channels without the property are skipped, so only existing values get
                        // the two-item range.
                        model.ConsistentValue.Range = new ItemRange<uint>(new uint[]{0, 1});
                    }
                }
            }

            return false;
        }

        #endregion
    }
}
