/*
 * Builds the HIL system plugin for a device handle. It creates an inventory reader by type name
 * through the assembly loader and passes both to SystemPluginCore.
 */
using torneTec.HostCoreServer.HWSystem.Hil.Hardware;
using torneTec.HostCoreServer.HWSystem.Hil.Inventory.Interfaces;
using torneTec.HostCoreServer.HardwareDeviceAccess;

namespace torneTec.HostCoreServer.HWSystem.Hil
{
    public class SystemPlugin
    {
        public SystemPlugin(IHimDeviceHandle deviceHandle)
        {
            var inventoryReader = CreateInventoryReader();

            // The core object is not kept; its constructor does the work by setting the device on
            // the handle.
            new SystemPluginCore(deviceHandle, inventoryReader);
        }

        internal static IInventoryReader CreateInventoryReader()
        {
            return AssemblyLoad.AssemblyLoader.CreateObject<IInventoryReader>(
                    "torneTec.HostCoreServer.HWSystem.Hil.Inventory.InventoryReader", new object[0]);
        }
     }
}
