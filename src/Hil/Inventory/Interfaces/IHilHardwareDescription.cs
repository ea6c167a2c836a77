using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.Hil.Inventory.Interfaces
{
    /// <summary>
    /// Where a value lives on the device: its parameter address, the address that commits it, and
    /// its data type.
    /// </summary>
    public interface IHilHardwareDescription : IHardwareDescription
    {
        string Address { get; }
        string CommitAddress { get; }
        string DataType { get; }
        object Value { get; set; }

        /// <summary>
        /// True when a change of the value is written to the device as it is.
        /// </summary>
        bool GenericHardwareAccess { get; }
    }
}
