/*
 * Loader contract that returns either all hardware objects or those matching a given ds number.
 */
namespace torneTec.HostCoreServer.HWSystem.HWLib
{
using torneTec.HostCoreServer.HWSystem.Frame;
using System.Collections.Generic;

    internal interface IOfflineLoader
    {
    IList<IHardwareObject> GetAllObjects();
    IList<IHardwareObject> GetObjectByDsNumber(string dsNumber);
    }
}
