using System.Collections.Generic;
using torneTec.HostCoreServer.HardwareDeviceAccess;
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.Hil.Inventory.Interfaces
{
    /// <summary>
    /// Reads a device inventory into hardware objects.
    /// </summary>
    public interface IInventoryReader
    {
        /// <summary>
        /// Builds the topology of the device's inventory.
        /// </summary>
        ITopology CreateTopology(IHimDeviceHandle deviceHandle);

        /// <summary>
        /// Creates the hardware objects of an inventory file.
        /// </summary>
        IEnumerable<IHardwareObject> CreateHardwareObjects(string filename);
    }
}
