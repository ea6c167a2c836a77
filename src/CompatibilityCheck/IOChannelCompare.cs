/*
 * Compares the channels of a reference I/O node with those of a compare node and writes
 * per-channel results into a board diff. Channels are gathered from every component of a node.
 * Each reference channel is matched against compare channels with the same channel number that
 * also pass the caller's selection. Every match gets its own channel diff, filled in turn by the
 * load, wiring and address comparers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Diffs;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Interfaces;
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck
{
    public class IOChannelCompare : AbstractIONodeCompare
    {
        private readonly IEnumerable<IIOChannelCompare> channelComparers;

        public IOChannelCompare()
        {
            // This order fixes the order in which each channel diff is filled: internal load, then
            // wiring, then address.
            channelComparers = new IIOChannelCompare[]
                               {
                                   new InternalLoadCompare(),
                                   new InternalWiringCompare(),
                                   new IocnetAddressCompare()
                               };
        }

        protected override void CompareIONode(IIONode ioReference, IIONode ioCompare, Func<IIOChannel, bool> selectedElements, IBoardDiff result)
        {
            foreach (IIOChannel reference in GetChannels(ioReference))
            {
                Func<IIOChannel, bool> filter = channel => reference.ChannelNumber == channel.ChannelNumber;

                // A reference channel with no matching compare channel creates no diff here; two
                // compare channels with the same number each get one.
                foreach (IIOChannel compare in GetChannels(ioCompare, new[] { filter, selectedElements }))
                {
                    var channelDiff = result.CreateChannelDiff(compare);
                    foreach (var channelComparer in channelComparers)
                    {
                        channelComparer.CompareChannels(reference, compare, channelDiff);
                    }
                }
            }
        }

        private static IEnumerable<IIOChannel> GetChannels(IIONode ioNode, IEnumerable<Func<IIOChannel,bool>> filters)
        {
            // A channel is kept only when every filter accepts it, and nothing is evaluated until
            // the sequence is enumerated.
            var channels = GetChannels(ioNode).Where(channel => filters.All(filter => filter(channel)));
            foreach (var channel in channels)
            {
                yield return channel;
            }
        }

        private static IEnumerable<IIOChannel> GetChannels(IIONode ioNode)
        {
            foreach (var component in ioNode.Components)
            {
                foreach (var channel in component.Channels)
                {
                    yield return channel;
                }
            }
        }
    }
}
