/*
 * Sets up a device handle's topology from an inventory reader and wires hardware access into that
 * topology.
 */
using System;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Hil.Hardware;
using torneTec.HostCoreServer.HWSystem.Hil.Inventory.Interfaces;
using torneTec.HostCoreServer.HardwareDeviceAccess;
using torneTec.HostCoreServer.HWSystem.Messages;

namespace torneTec.HostCoreServer.HWSystem.Hil 
{
    public class SystemPluginCore
    {
        readonly IHimDeviceHandle deviceHandle;

        public SystemPluginCore(IHimDeviceHandle deviceHandle, IInventoryReader reader)
        {
            this.deviceHandle = deviceHandle;

            // Any exception is reported as an error message, and the device remains unset when
            // topology construction fails.
            try
            {
                ITopology topology = null;
                // Without a reader, the topology stays null and the handle's Device is set to
                // null.
                if (reader != null)
                {
                    topology = reader.CreateTopology(deviceHandle);
                    HardwareAccess hardwareAccess = new HardwareAccess(deviceHandle, topology);
                    // The steps run in a fixed order: hardware access is attached first, then the
                    // structure is initialized, and hardware events are registered only after
                    // initialization returns.
                    topology.HardwareAccess = hardwareAccess;
                    topology.InitializeStructure();
                    hardwareAccess.RegisterHardwareEvents();
                }

                deviceHandle.Device = topology;
            }
            catch (Exception e)
            {
                // Only the exception message is submitted; the exception type and stack trace are
                // not passed on.
                MessageFactory.MessageManager.Submit(new ErrorMessage(e.Message));
            }
        }

        internal IHimDeviceHandle DeviceHandle
        {
            get { return deviceHandle; }
        }
    }
}
