/*
 * Applies the empty-name check to changes at the path UNITNAME and uses the resource text for that
 * name as the label in the error.
 */
using torneTec.HostCoreServer.HWSystem.Hil.Inventory;

namespace torneTec.HostCoreServer.HWSystem.Hil.Checks
{

    public class EmptyUnitNameCheck : EmptyNameCheckBase
    {
        protected override string DisplayName
        {
            get { return torneTec.HostCoreServer.HWSystem.Hil.Inventory.Resources.DS2502.Name_UNITNAME; }
        }

        protected override string Path
        {
            get { return "UNITNAME"; }
        }
    }
}
