/*
 * Matches data values whose name is in a fixed list; matching against another constraint only
 * checks whether it is also a DataConstraint.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.Hil.Constraint
{
    internal class DataConstraint : IDataEventConstraint
    {
        private readonly IEnumerable<string> names;

        internal DataConstraint(IEnumerable<string> names)
        {
            this.names = names;
        }

        public bool Match(IValue value)
        {
            return names.Any(x => x == value.Name);
        }

        public bool Match(IDataEventConstraint constraint)
        {
            // Any DataConstraint matches regardless of its names; other constraint types never do.
            DataConstraint typed = constraint as DataConstraint;
            if (typed == null) return false;
            return true;
        }
    }
}
