/*
 * Collects the outcome of a download compatibility check. It keeps lists of channel identifiers
 * that are missing or whose pins, internal load or address changed, plus an incompatible flag. The
 * internal Add methods fill the lists during the check. The public properties expose the lists and
 * derive summary flags from whether each list is empty.
 */
using System.Collections.Generic;
using torneTec.HostCoreServer.HWSystem.Hil.Download.Interfaces;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Download
{
    public class Result : IResult
    {
        private readonly List<string> channelsWithChangedInternalLoad = new List<string>();
        private readonly List<string> channelsWithChangedPins = new List<string>();
        private readonly List<KeyValuePair<string, string>> channelsWithChangedAddress = new List<KeyValuePair<string, string>>();
        private readonly List<string> missingChannel = new List<string>();
        private bool incompatible;

        public bool Incompatible
        {
            get { return incompatible; }
        }

        public IEnumerable<string> MissingChannels
        {
            get { return missingChannel; }
        }

        public IEnumerable<string> ChannelsWithChangedPins
        {
            get { return channelsWithChangedPins; }
        }

        public bool IsPatchingNeeded
        {
            // Patching is needed when any channel is missing or any address changed; pin or
            // internal load changes alone do not require it.
            get { return !IsEmpty(missingChannel) || !IsEmpty(channelsWithChangedAddress); }
        }

        public bool HasOutputPinsChanged
        {
            get { return !IsEmpty(channelsWithChangedPins); }
        }

        public bool HasInternalLoadChanged
        {
            get { return !IsEmpty(channelsWithChangedInternalLoad); }
        }

        public IEnumerable<string> ChannelsWithChangedInternalLoad
        {
            get { return channelsWithChangedInternalLoad; }
        }

        public IEnumerable<KeyValuePair<string, string>> ChannelsWithChangedAddress
        {
            get { return channelsWithChangedAddress; }
        }

        internal void AddMissingChannel(string iocnet)
        {
            // An address that is already listed is ignored, so each one appears at most once.
            if (!missingChannel.Contains(iocnet))
            {
                missingChannel.Add(iocnet);
            }
        }

        internal void AddPinChanged(string iocnet)
        {
            if (!channelsWithChangedPins.Contains(iocnet))
            {
                channelsWithChangedPins.Add(iocnet);
            }
        }

        /// <summary>
        /// The flag is one-way; nothing resets it.
        /// </summary>
        internal void SetIncompatible()
        {
            incompatible = true;
        }

        private static bool IsEmpty<T>(ICollection<T> collection)
        {
            return collection.Count == 0;
        }

        internal void AddChannelWithChangedInternalLoad(string iocnet)
        {
            if (!channelsWithChangedInternalLoad.Contains(iocnet))
            {
                channelsWithChangedInternalLoad.Add(iocnet);
            }
        }

        internal void AddChannelWithChangedAddress(string id, string addr)
        {
            // Unlike the other Add methods, this one does not skip duplicates, so the same id and
            // address pair can be recorded more than once.
            channelsWithChangedAddress.Add(new KeyValuePair<string, string>(id, addr));
        }
    }
}
