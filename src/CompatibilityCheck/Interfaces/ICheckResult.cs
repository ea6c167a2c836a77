namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Interfaces
{
    using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Diffs;

    /// <summary>
    /// The compatibility check result.
    /// </summary>
    public interface ICheckResult
    {
        /// <summary>
        /// Creates the diff.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The hardware object diff.</returns>
        IHardwareObjectDiff CreateDiff(string name);
    }
}
