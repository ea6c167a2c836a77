/*
 * Records, for one signal, which connected pin names are identical, missing from the compare side
 * or added there, and reports them as a signal result. Callers fill the three lists through
 * Identical, Missing and Added, and HasDifference and the text form are derived from them.
 */
using System.Collections.Generic;
using System.Text;

using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Traverse;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Diffs
{
    public class SignalDiff : ISignalDiff, ISignalResult
    {
        private readonly string name;
        /// <summary>
        /// Duplicates are kept, and no name is checked against the other lists.
        /// </summary>
        private readonly List<string> added = new List<string>();
        private readonly List<string> identical = new List<string>();
        private readonly List<string> missing = new List<string>();

        public SignalDiff(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// AsReadOnly wraps the live list, so later additions show through while callers cannot
        /// modify it.
        /// </summary>
        public ICollection<string> AddedPins
        {
            get { return added.AsReadOnly(); }
        }

        public ICollection<string> MissingPins
        {
            get { return missing.AsReadOnly(); }
        }

        public ICollection<string> IdenticalPins
        {
            get { return identical.AsReadOnly(); }
        }

        public string Name
        {
            get { return name; }
        }

        public void Identical(string signal)
        {
            identical.Add(signal);
        }

        public void Missing(string signal)
        {
            missing.Add(signal);
        }

        public void Added(string signal)
        {
            added.Add(signal);
        }

        public bool HasDifference
        {
            get
            {
                // Identical entries never count, so a signal with only identical pins reports no
                // difference.
                bool hasDifference = added.Count != 0 || missing.Count != 0;
                return hasDifference;
            }
        }

        /// <summary>
        /// These explicit ISignalResult members expose the same lists as read-only sequences.
        /// </summary>
        IEnumerable<string> ISignalResult.Missing
        {
            get { return missing.AsReadOnly(); }
        }

        IEnumerable<string> ISignalResult.Added
        {
            get { return added.AsReadOnly(); }
        }

        IEnumerable<string> ISignalResult.Identical
        {
            get { return identical.AsReadOnly(); }
        }

        public override string ToString()
        {
            // The name line comes first, then one tab-indented line per entry: identical first,
            // then missing, then added. For example, signal S with missing 'A' and added 'C' gives
            // three lines.
            var builder = new StringBuilder();
            builder.Append(name);
            builder.AppendLine();

            foreach (string identicalElement in identical)
            {
                builder.AppendFormat("\tIdentical: '{0}'", identicalElement);
                builder.AppendLine();
            }

            foreach (string missingElement in missing)
            {
                builder.AppendFormat("\tMissing: '{0}'", missingElement);
                builder.AppendLine();
            }

            foreach (string addedElement in added)
            {
                builder.AppendFormat("\tAdded: '{0}'", addedElement);
                builder.AppendLine();
            }

            return builder.ToString();
        }
    }
}
