/*
 * Outcome of a download compatibility check: incompatibility and patching flags, plus the channels
 * that are missing or whose pins, internal load or address changed.
 */
namespace torneTec.HostCoreServer.HWSystem.Hil.Download.Interfaces
{
    using System.Collections.Generic;

    public interface IResult
    {
        bool Incompatible { get; }
        bool IsPatchingNeeded { get; }
        IEnumerable<string> MissingChannels { get; }
        bool HasOutputPinsChanged { get; }
        IEnumerable<string> ChannelsWithChangedPins { get; }
        bool HasInternalLoadChanged { get; }
        IEnumerable<string> ChannelsWithChangedInternalLoad { get; }
        IEnumerable<KeyValuePair<string, string>> ChannelsWithChangedAddress { get; }
    }
}
