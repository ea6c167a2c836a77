using System;
using System.Collections.Generic;
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck
{
  public partial class CompatibilityCheck
  {
    /// <summary>
    /// Selects the channels whose channel id is one of the given ids.
    /// </summary>
    private static Func<IIOChannel, bool> GetChannelMatcher(IEnumerable<string> ids)
    {
      return new IOCnetMatch(ids).IsSelected;
    }
  }
}
