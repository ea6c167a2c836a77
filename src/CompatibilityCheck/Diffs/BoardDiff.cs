/*
 * Records the differences for one board. It holds the board's slot, rack and unit identifiers and
 * a list of channel diffs made through CreateChannelDiff. HasDifference and ToString combine the
 * board's own parameter differences with those of its channels. Both Channels and ToString include
 * only channels that report a difference.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Traverse;
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Diffs
{
    public class BoardDiff : HardwareObjectDiff, IBoardDiff
    {
        private readonly List<ChannelDiff> channelDiffs = new List<ChannelDiff>();

        private readonly uint slot;
        private readonly string unitId;
        private readonly string rackId;

        public IChannelDiff CreateChannelDiff(IIOChannel channel)
        {
            var iocnet = "";
            IValue value;
            // The channel's IOCNET_ADDRESS property becomes the address; a channel without that
            // property gets an empty address.
            if (channel.Properties.TryGetValue("IOCNET_ADDRESS", out value))
            {
                iocnet = (string) value.Value;
                if (iocnet == "0,{0},0")
                {
                    iocnet += " /*<properties><id>" +
                              global::torneTec.HostCoreServer.HWSystem.CompatibilityCheck.CompatibilityCheck.GetChannelId(channel) +
                              "</id></properties>*/";
                }
            }


            // A missing CHANNELTYPE/NAME property gives an empty channel type rather than null.
            var typeValue = channel.Properties.Get("CHANNELTYPE/NAME");
            var channelType = typeValue != null ? (string) typeValue.Value : string.Empty;
            var result = new ChannelDiff(channel.ChannelNumber, iocnet, this, channelType);
            // Each new diff is kept in channelDiffs, so differences recorded on it later still
            // count toward this board's HasDifference and its text output.
            channelDiffs.Add(result);

            return result;
        }

        public string Slot
        {
            get { return slot.ToString(); }
        }

        public string UnitId
        {
            get { return unitId; }
        }

        public string RackId
        {
            get { return rackId; }
        }

        public string BoardName
        {
            get { return Name; }
        }

        public IEnumerable<IChannelResult> Channels
        {
            // Only channels with a difference are exposed; the filter runs again on each
            // enumeration.
            get { return channelDiffs.Where(channelDiff => channelDiff.HasDifference).Cast<IChannelResult>(); }
        }

        public BoardDiff(string name, uint slot, string rackId, string unitId, string dsNumber) : base(name, dsNumber)
        {
            this.slot = slot;
            this.rackId = rackId;
            this.unitId = unitId;
        }

        public override bool HasDifference
        {
            get
            {
                // Base HasDifference already covers the missing flag, this board's parameters and
                // child object diffs; the loop adds the channel diffs. The second base check
                // cannot change the result.
                var result = base.HasDifference;
                foreach (var channelDiff in channelDiffs)
                {
                    result = result || channelDiff.HasDifference;
                }

                result = result || base.HasDifference;
                return result;
            }
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(base.ToString());
            foreach (var channelDiff in channelDiffs)
            {
                if (!channelDiff.HasDifference)
                {
                    continue;
                }

                // Only the first line of a multi-line channel text gets the tab indent.
                stringBuilder.Append('\t');
                stringBuilder.AppendLine(channelDiff.ToString());
            }

            return stringBuilder.ToString();
        }
    }
}
