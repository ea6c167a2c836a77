/*
 * Copies the hardware object's module-position slot into its Info\Slot property when that property
 * exists; objects without it are left unchanged.
 */
using torneTec.HostCoreServer.HWSystem.Builder.Interfaces;
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.Builder
{
    internal class SlotModifier : IModifier
    {
        public void Modify(IHardwareObject hwObject)
        {
            IValue value;
            if (hwObject.Properties.TryGetValue(@"Info\Slot", out value))
                value.SetValue(hwObject.ModulePosition.Slot);
        }
    }
}
