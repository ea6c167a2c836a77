namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Interfaces
{
    using System.Collections.Generic;
    using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Traverse;
    using torneTec.HostCoreServer.HWSystem.Frame;

    /// <summary>
    /// Compares the selected elements of a reference topology with another topology.
    /// </summary>
    public interface ICompatibilityCheck
    {
        IHWObjectResult Compare(ITopology reference, ITopology topology, ICollection<string> selectedElements);
    }
}
