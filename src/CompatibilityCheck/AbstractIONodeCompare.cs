using System;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Interfaces;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Diffs;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck
{
    /// <summary>
    /// Compares all IONodes.
    /// </summary>
    public abstract class AbstractIONodeCompare : IHWObjectCompare
    {
        /// <summary>
        /// Compares the IONodes.
        /// </summary>
        /// <param name="ioReference">Reference IONode.</param>
        /// <param name="ioCompare">Compared IONode.</param>
        /// <param name="selectedElements">Determines if only the selected channels shall be compared.</param>
        /// <param name="result">The result set.</param>
        protected abstract void CompareIONode(IIONode ioReference, IIONode ioCompare, Func<IIOChannel, bool> selectedElements, IBoardDiff result);

        /// <summary>
        /// Compares the given HWObjects
        /// </summary>
        /// <param name="reference">Reference HWobject</param>
        /// <param name="compare">Compared HWobject</param>
        /// <param name="selectedElements">Determines if only the selected channels shall be compared.</param>
        /// <param name="result">The result set.</param>
        public void Compare(IHardwareObject reference, IHardwareObject compare, Func<IIOChannel, bool> selectedElements, IBoardDiff result)
        {
            // Both objects must be IO nodes; for any other pair the call returns without touching
            // the result.
            IIONode referenceIONode = reference as IIONode;
            IIONode compareIONode = compare as IIONode;
            // If either is null or not an IIONode, nothing is compared and no difference is added,
            // so such a pair looks unchanged.
            if (null != compareIONode && null != referenceIONode)
            {
                // Derived classes receive only non-null IONodes and write their differences into
                // the shared result.
                CompareIONode(referenceIONode, compareIONode, selectedElements, result);
            }
        }
    }
}
