/*
 * Holds where one value lives on the device: its parameter address, the address that commits it,
 * its data type and whether it is written with generic access. All of these are set once through
 * the constructor; only Value can change afterwards.
 */
using torneTec.HostCoreServer.HWSystem.Hil.Inventory.Interfaces;

namespace torneTec.HostCoreServer.HWSystem.Hil.Inventory
{
    /// <summary>
    /// The device parameter behind a value, as the inventory describes it.
    /// </summary>
    public class HilHardwareDescription : IHilHardwareDescription
    {
        public HilHardwareDescription(string address, string commitAddress, string dataType, object value, bool genericHardwareAccess)
        {
            Address = address;
            CommitAddress = commitAddress;
            DataType = dataType;
            Value = value;
            GenericHardwareAccess = genericHardwareAccess;
        }

        public string Address { get; private set; }

        public string CommitAddress { get; private set; }

        public string DataType { get; private set; }

        /// <summary>
        /// The only member with a public setter, so the described value can be updated after the
        /// description is built while the addresses and data type stay fixed.
        /// </summary>
        public object Value { get; set; }

        public bool GenericHardwareAccess { get; private set; }
    }
}
