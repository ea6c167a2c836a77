using System.Collections.Generic;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Diffs;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Traverse
{
    /// <summary>
    /// Result of the compare of one hardware object; children are listed only when they differ.
    /// </summary>
    public interface IHWObjectResult
    {
        string Name { get; }
        string DsNumber { get; }
        bool IsMissing { get; }
        IEnumerable<IHWObjectResult> Children { get; }
    }

    /// <summary>
    /// Location of a board in the system.
    /// </summary>
    public interface IBoardInfo
    {
        string Slot { get; }
        string UnitId { get; }
        string RackId { get; }
        string BoardName { get; }
    }

    /// <summary>
    /// Result of a board compare with its differing channels.
    /// </summary>
    public interface IBoardResult : IHWObjectResult, IBoardInfo
    {
        IEnumerable<IChannelResult> Channels { get; }
    }

    /// <summary>
    /// Parameters added, missing or changed in the compared object.
    /// </summary>
    public interface IParameterResult
    {
        IEnumerable<NewParameter> Added { get; }
        IEnumerable<MissingParameter> Missing { get; }
        IEnumerable<ChangedParameter> Changed { get; }
    }

    /// <summary>
    /// Result of a channel compare with its differing signals.
    /// </summary>
    public interface IChannelResult : IParameterResult, IBoardInfo
    {
        string Address { get; }
        string ChannelType { get; }
        string ChannelNo { get; }
        bool IsChannelMissing { get; }
        IEnumerable<ISignalResult> Signals { get; }
    }

    /// <summary>
    /// Connector pins of one signal, identical, missing or added in the compared topology.
    /// </summary>
    public interface ISignalResult
    {
        string Name { get; }
        IEnumerable<string> Identical { get; }
        IEnumerable<string> Missing { get; }
        IEnumerable<string> Added { get; }
    }
}
