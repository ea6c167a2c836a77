/*
 * Applies the shared empty-name check to the RACKNAME property and reports it under the
 * TypeATopology rack name display text.
 */
using TypeATopology = torneTec.HostCoreServer.HWSystem.Hil.Inventory.Resources.TypeATopology;

namespace torneTec.HostCoreServer.HWSystem.Hil.Checks
{
    public class EmptyRackNameCheck : EmptyNameCheckBase
    {
        protected override string DisplayName
        {
            get { return TypeATopology.Name_RACKNAME; }
        }

        protected override string Path
        {
            get { return "RACKNAME"; }
        }
    }
}
