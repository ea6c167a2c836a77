/*
 * Migration task that writes a default wiring into a hardware object's inventory when the object's
 * DS number appears in a fixed table.
 */
using System.Collections.Generic;
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.Hil.Plugin
{
  ///<summary>
  /// Adds the default wiring to all IOUnits.
  ///</summary>
  class IONodeDefaultWiring:HardwareObjectTaskBase
  {
    /// <summary>
    /// Keyed by ModulePosition.DSNumber and filled once in the static constructor.
    /// </summary>
    private static readonly Dictionary<uint, string> DefaultWirings;

    static IONodeDefaultWiring()
    {
      DefaultWirings = new Dictionary<uint, string>();
      DefaultWirings.Add(2601, Wiring.Wiring.DS2601);
      DefaultWirings.Add(2621, Wiring.Wiring.DS2621);
      DefaultWirings.Add(2642, Wiring.Wiring.DS2642);
      DefaultWirings.Add(2671, Wiring.Wiring.DS2671);
    }

    public override string FullName
    {
      get { return "Migrate.DefaultWiring"; }
    }

    public override bool Execute()
    {
      string wiring;
      // DS numbers without an entry leave the object unchanged.
      if (DefaultWirings.TryGetValue(HWObject.ModulePosition.DSNumber, out wiring))
      {
        logger.DebugFormat("Adding default wiring for {0}", HWObject.ModulePosition);
        ((IUpdateInventory)HWObject).Update("Wiring", wiring);
      }
      // Returns false whether or not a wiring was written.
      return false;
    }
  }
}
