/*
 * Chooses the internal wiring text for the hardware object's layer and passes it to the subclass
 * through DoExecute. The text comes first from the InternalWiring inventory data of the first
 * element on that layer that has it. Failing that, a built-in wiring is picked from the DS number
 * of the layer's Unit element. Helpers let subclasses parse wiring into connections and find the
 * connector on the same layer. Execute returns false whatever the outcome.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Hil.Inventory;
using torneTec.HostCoreServer.HWSystem.Hil.Wiring;
using torneTec.HostCoreServer.HWSystem.Log;

namespace torneTec.HostCoreServer.HWSystem.Hil.Plugin
{
    public abstract class AbstractWiringTask : HardwareObjectTaskBase
    {
        public const string InternalWiring = "InternalWiring";

        public override bool Execute()
        {
            Logger.Debug("Executing Abstract Wiring");
            var wiring = GetWiring();

            if (wiring == null)
            {
                // Example: a Unit with DSNumber 1 selects IO_Unit1, while 0 and 3 both select
                // Standard. With no Unit on the layer the lookup yields 815, which falls to
                // default, so DoExecute receives an empty string.
                switch (GetUnitDsNumber())
                {
                    case 0:
                        wiring = torneTec.HostCoreServer.HWSystem.Hil.Wiring.Wiring.Standard;
                        break;
                    case 1:
                        wiring = torneTec.HostCoreServer.HWSystem.Hil.Wiring.Wiring.IO_Unit1;
                        break;
                    case 3:
                        wiring = torneTec.HostCoreServer.HWSystem.Hil.Wiring.Wiring.Standard;
                        break;
                    case 2:
                        wiring = torneTec.HostCoreServer.HWSystem.Hil.Wiring.Wiring.London;
                        break;
                    case 4:
                        wiring = torneTec.HostCoreServer.HWSystem.Hil.Wiring.Wiring.HalfPint;
                        break;
                    default:
                        wiring = string.Empty;
                        break;
                }
            }

            DoExecute(wiring);
            return false;
        }

        protected abstract void DoExecute(string wiring);

        private uint GetUnitDsNumber()
        {
            // Only the first Unit on the layer counts, and DefaultIfEmpty stops First from
            // throwing when the layer has none.
            return HWObject.HWTopology.GetElements("Unit")
                .Where(unit => unit.ModulePosition.Layer == HWObject.ModulePosition.Layer)
                .Select(unit => unit.ModulePosition.DSNumber).DefaultIfEmpty(815u).First();
        }

        private string GetWiring()
        {
            string wiringString = null;
            // The order of GetElements decides which element wins when several on the layer carry
            // wiring, and null is returned when none does.
            foreach (IHardwareObject hardwareObject in HWObject.HWTopology.GetElements()
                .Where(hardwareObject => hardwareObject.ModulePosition.Layer == HWObject.ModulePosition.Layer))
            {
                wiringString = (string)(hardwareObject).GetInventoryData(InternalWiring);
                if (wiringString != null)
                {
                    break;
                }
            }
            return wiringString;
        }

        protected static IList<Connection> ReadConnections(string wiring)
        {
            return Parser.ParseInternalWiring(wiring);
        }

        protected IConnector GetConnector()
        {
            // Returns null when the layer has no connector, so callers must check before use.
            return HWObject.HWTopology.GetElements("CON").OfType<IConnector>().Where(
                connector => connector.ModulePosition.Layer == HWObject.ModulePosition.Layer).FirstOrDefault();
        }
    }
}
