/*
 * Compares what each pin of a reference channel is wired to with the same pin on the compare
 * channel. For each reference signal whose pin also exists on the compare channel, a signal diff
 * is created on the channel diff. It is filled with identical, added and missing connected signal
 * names only when the connected pins differ. Reference signals whose pin is absent on the compare
 * channel are skipped.
 */
using System;
using System.Collections.Generic;

using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Diffs;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Interfaces;
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck
{
        internal class InternalWiringCompare : IIOChannelCompare
    {
        public void CompareChannels(IIOChannel reference, IIOChannel compare, IChannelDiff result)
        {

            foreach (var referenceSignal in reference.Signals)
            {
                var signal = compare.GetSignal(referenceSignal.Pin);
                if (signal != null)
                {
                    // The signal diff is named after the compare-side signal and is created even
                    // when the wiring matches, in which case it stays empty.
                    CompareConnected(referenceSignal, signal, result.CreateSignalDiff(signal.Name));
                }
            }
        }

        private static void AddWiringResult(Action<string> resultAdder, IEnumerable<ISignal> signals)
        {
            foreach (ISignal connected in signals)
            {
                resultAdder.Invoke(connected.Name);
            }
        }

        private static WiringResult CalculateDetailedDiffs(ISignal referenceSignal, ISignal compareSignal)
        {
            List<ISignal> identicalConnectedSignals = new List<ISignal>();
            List<ISignal> missingConnectedSignals = new List<ISignal>();
            // The added list starts as all compare-side connections and loses each one whose pin
            // also appears on the reference side.
            List<ISignal> addedConnectedSignals = new List<ISignal>(compareSignal.Connected);

            foreach (ISignal signalConnected in referenceSignal.Connected)
            {
                // For example, a reference connected to pins A and B and a compare connected to B
                // and C gives identical B (the reference-side signal), missing A and added C.
                var foundSignal = Array.Find(compareSignal.Connected, signal => signalConnected.Pin == signal.Pin);
                if (null == foundSignal)
                {
                    missingConnectedSignals.Add(signalConnected);
                }
                else
                {
                    identicalConnectedSignals.Add(signalConnected);
                }
            }

            foreach (ISignal signalConnected in compareSignal.Connected)
            {
                var foundSignal = Array.Find(referenceSignal.Connected, signal => signalConnected.Pin == signal.Pin);
                if (null != foundSignal)
                {
                    addedConnectedSignals.Remove(signalConnected);
                }
            }

            return new WiringResult(identicalConnectedSignals, missingConnectedSignals, addedConnectedSignals);
        }

        private static void CompareConnected(ISignal referenceSignal, ISignal compareSignal, ISignalDiff result)
        {
            // EqualsWiring returns true when the wiring differs, so the detailed lists are
            // computed only then.
            bool differ = EqualsWiring(referenceSignal, compareSignal);
            if (differ)
            {
                WiringResult wireResult = CalculateDetailedDiffs(referenceSignal, compareSignal);
                AddWiringResult(result.Identical, wireResult.Identical);
                AddWiringResult(result.Added, wireResult.Added);
                AddWiringResult(result.Missing, wireResult.Missing);
            }
        }

        private static bool EqualsWiring(ISignal referenceSignal, ISignal signal)
        {
            bool differ = false;
            // Different counts settle it. Equal counts are compared pin by pin after sorting both
            // sides by pin Id, so the order of connections does not matter.
            if (referenceSignal.Connected.Length != signal.Connected.Length)
            {
                differ = true;
            }
            else
            {
                var refConnected = SortConnected(referenceSignal);
                var sigConnected = SortConnected(signal);

                for (int i = 0; i < refConnected.Length; i++)
                {
                    if (!refConnected[i].Pin.Equals(sigConnected[i].Pin))
                    {
                        differ = true;
                        break;
                    }
                }
            }

            return differ;
        }

        private static ISignal[] SortConnected(ISignal referenceSignal)
        {
            // Array.Sort works in place on the array the Connected property returns, and that same
            // array is returned.
            ISignal[] sortedSignals = referenceSignal.Connected;
            Array.Sort(sortedSignals, (signal1, signal2) => string.Compare(signal1.Pin.Id, signal2.Pin.Id));
            return sortedSignals;
        }
    }
}
