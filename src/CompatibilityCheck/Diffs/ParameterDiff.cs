/*
 * Collects the differences found when comparing parameters into three lists (added, changed and
 * missing), each filled only by its own Add method. HasDifference reports whether any list holds
 * an entry. The three properties expose read-only views of the same lists. ToString renders one
 * line per entry: changed entries first, then missing, then added.
 */
using System;
using System.Collections.Generic;
using System.Text;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Traverse;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Diffs 
{

    public class ParameterDiff : IParameterDiff, IParameterResult
    {
        /// <summary>
        /// Entries keep the order of their Add calls, and a name added twice gives two entries.
        /// </summary>
        private readonly List<NewParameter> added = new List<NewParameter>();
        private readonly List<ChangedParameter> changed = new List<ChangedParameter>();
        private readonly List<MissingParameter> missing = new List<MissingParameter>();


        public virtual bool HasDifference
        {
            get { return (missing.Count > 0 || added.Count > 0 || changed.Count > 0); }
        }

        public void AddChanged(string name, object reference, object newValue)
        {
            changed.Add(new ChangedParameter(name, reference, newValue));
        }

        public void AddMissing(string name, object value)
        {
            missing.Add(new MissingParameter(name, value));
        }

        public void AddAdded(string name, object value)
        {
            added.Add(new NewParameter(name, value));
        }

        public IEnumerable<MissingParameter> Missing
        {
            // AsReadOnly wraps the live list, so a caller holding this view later sees entries
            // added afterwards but cannot change the list through it.
            get { return missing.AsReadOnly(); }
        }

        public IEnumerable<NewParameter> Added
        {
            get { return added.AsReadOnly(); }
        }

        public IEnumerable<ChangedParameter> Changed
        {
            get { return changed.AsReadOnly(); }
        }

        public override string ToString()
        {
            var result = new StringBuilder();
            foreach (var diff in changed)
            {
                // Example: an entry named Gain with Value 1 and ChangedValue 2 prints Changed
                // 'Gain': '1' => '2', followed by a line break.
                result.AppendFormat("Changed '{0}': '{1}' => '{2}'", diff.Name, diff.Value, diff.ChangedValue);
                result.AppendLine();
            }
            foreach (var diff in missing)
            {
                result.AppendFormat("Missing '{0}': '{1}'", diff.Name, diff.Value);
                result.AppendLine();
            }
            foreach (var diff in added)
            {
                result.AppendFormat("Added '{0}': '{1}'", diff.Name, diff.Value);
                result.AppendLine();
            }
            return result.ToString();
        }

        /// <summary>
        /// Returns an empty string for null or empty input; otherwise every newline becomes a tab,
        /// so the value fits on one line.
        /// </summary>
        protected static string NullSafeReplace(string input)
        {
            var result = "";
            if (!String.IsNullOrEmpty(input))
            {
                result = input.Replace('\n', '\t');
            }
            return result;
        }
    }
}
