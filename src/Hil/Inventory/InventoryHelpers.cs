using System.Linq;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Frame.Builder;
using torneTec.HostCoreServer.HWSystem.Hil.Interfaces;

namespace torneTec.HostCoreServer.HWSystem.Hil.Inventory
{
    public static class InventoryHelpers
    {
        /// <summary>
        /// Creates a rack named by the rack id, numbered after the racks the topology holds.
        /// </summary>
        public static IHardwareObject CreateRack(ITopologyBuilder builder, string rackId)
        {
            var number = builder.Topology.GetElements("Rack").Select(rack => rack.ModulePosition.Rack).DefaultIfEmpty(0u).Max() + 1;
            var position = new SmartHilId(1, number, 0, 0, 0, 0, "Rack", 0) { RackId = rackId, UnitId = string.Empty };
            return builder.CreateRack(rackId, position, null);
        }
    }
}
