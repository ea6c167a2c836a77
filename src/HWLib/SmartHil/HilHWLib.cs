/*
 * Hardware library registered as "SmartHil". The indexer forwards to the Main library, while the
 * element list comes from an offline inventory loader.
 */
using System.Collections.Generic;
using torneTec.HostCoreServer.AssemblyLoad;
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.HWLib.SmartHil
{
  [HWLib("SmartHil")]
  public class HilHWLib : IHWLib
  {
    private IHWLib main;
    [Parameter("HWLib")]
    public IHWLib Main
    {
      get { return main; }
      // Main accepts its first non-null value; later assignments are ignored.
      set
      {
        if (main == null)
        {
          main = value;
        }
      }
    }

    #region IHWLib Members

    public IHWLib this[string index]
    {
      get { return main[index]; }
    }

    public IList<IHardwareObject> GetAllElements()
    {
      // A fresh list is returned on each call, so callers may modify it.
      return new List<IHardwareObject>(inventory.GetAllObjects());
    }

    /// <summary>
    /// Lookup by number is not supported and always throws.
    /// </summary>
    public IList<IHardwareObject> GetObjectByDsNumber(uint dsNumber)
    {
      throw new System.NotSupportedException();
    }

    #endregion

    private readonly IOfflineLoader inventory = new InventoryLoad();
  }
}
