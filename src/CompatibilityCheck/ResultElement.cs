using System.Collections.Generic;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck
{
    public struct ResultElement
    {
        private List<KeyValuePair<object, object>> differences;
        private List<string> identical;
        private List<string> missing;
        private List<string> added;

        /// <summary>
        ///     Returns true if this object contains no informations
        /// </summary>
        public bool IsEmpty
        {
            get { return differences == null && identical == null && missing == null && added == null; }
        }

        /// <summary>
        ///     Remembers a difference. Like a change in value or programming
        /// </summary>
        public void Difference(object oldValue, object changedValue)
        {
            (differences = differences ?? new List<KeyValuePair<object, object>>()).Add(new KeyValuePair<object, object>(oldValue, changedValue));
        }

        /// <summary>
        ///     Remember element which are identical on both devices (referene and compare)
        /// </summary>
        public void Identical(string name)
        {
            (identical = identical ?? new List<string>()).Add(name);
        }

        /// <summary>
        ///     Remembers if an element exists in the reference device but not in the compare
        /// </summary>
        public void Missing(string name)
        {
            (missing = missing ?? new List<string>()).Add(name);
        }

        /// <summary>
        ///     Remember if an element exists in the compare device but not in the reference
        /// </summary>
        public void New(string name)
        {
            (added = added ?? new List<string>()).Add(name);
        }
    }
}
