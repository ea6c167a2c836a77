/*
 * Collects the differences found for one I/O channel and reports them as a channel result. It
 * keeps the channel number, address, type and the board location copied from the parent board
 * diff. It holds one signal diff per signal compared, and it can be flagged as missing. A channel
 * counts as different when it is missing, when any signal diff differs, or when the base parameter
 * diff has entries; only differing signals are exposed and printed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Traverse;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Diffs
{
    public class ChannelDiff : ParameterDiff, IChannelDiff, IChannelResult, IBoardInfo
    {
        /// <summary>
        /// Every signal diff handed out by CreateSignalDiff lands here, including ones that end up
        /// with no difference; filtering happens only when reading.
        /// </summary>
        private readonly List<SignalDiff> signalDiffs = new List<SignalDiff>();
        private readonly string address;
        private bool missing;
        private readonly string channelNo;
        private readonly string type;
        private readonly string slot;
        private readonly string unitId;
        private readonly string rackId;
        private readonly string boardName;

        /// <summary>
        /// Slot, unit, rack and board name are copied once from the parent, so later changes there
        /// are not seen here; a null channel type becomes an empty string.
        /// </summary>
        public ChannelDiff(uint channelNumber, string address, BoardDiff parent, string channelType)
        {
            this.address = address;
            channelNo = channelNumber.ToString();
            type = channelType ?? string.Empty;
            slot = parent.Slot;
            unitId = parent.UnitId;
            rackId = parent.RackId;
            boardName = parent.Name;
        }

        public ISignalDiff CreateSignalDiff(string name)
        {
            var signalDiff = new SignalDiff(name);
            signalDiffs.Add(signalDiff);
            return signalDiff;
        }

        public override bool HasDifference
        {
             get
             {
                 // Starts from the missing flag. For example, a present channel with one signal
                 // showing an added pin and no parameter changes yields true.
                 bool hasDifference = IsChannelMissing;

                 foreach (var signalDiff in signalDiffs)
                 {
                     hasDifference = hasDifference || signalDiff.HasDifference;
                 }

                 hasDifference = hasDifference || base.HasDifference;

                 return hasDifference;
             }
        }

        public IEnumerable<ISignalResult> Signals
        {
            get { return signalDiffs.Where(diff => diff.HasDifference).Cast<ISignalResult>(); }
        }

        public string Address
        {
            get { return address; }
        }

        public string ChannelType
        {
            get { return type; }
        }

        public string ChannelNo
        {
            get { return channelNo; }
        }

        public bool IsChannelMissing
        {
            get { return missing; }
        }

        /// <summary>
        /// One-way flag: nothing in this class clears it again.
        /// </summary>
        internal void SetMissing()
        {
            missing = true;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // The address is always the first line, followed by the base parameter text when there
            // is any and then one block per differing signal.
            sb.AppendLine(address);

            string internalDiffs = base.ToString();
            if (!string.IsNullOrEmpty(internalDiffs))
            {
                sb.AppendFormat("{0}\n", NullSafeReplace(internalDiffs));
            }

            foreach (var signalDiff in signalDiffs.Cast<ISignalDiff>().Where(signal => signal.HasDifference))
            {
                sb.AppendLine(NullSafeReplace(signalDiff.ToString()));
            }
            return sb.ToString();
        }

        public string Slot
        {
            get { return slot; }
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
            get { return boardName; }
        }
    }
}
