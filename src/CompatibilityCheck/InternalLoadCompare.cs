/*
 * Compares the INTERNAL_LOAD property of two channels and records the outcome as a parameter entry
 * on the channel diff.
 */
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Diffs;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Interfaces;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Hil.Inventory;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck
{
    internal class InternalLoadCompare : IIOChannelCompare
    {
        private const string INTERNAL_LOAD = "INTERNAL_LOAD";

        public void CompareChannels(IIOChannel reference, IIOChannel compare, IChannelDiff result)
        {
            IValue referenceValue;
            reference.Properties.TryGetValue(INTERNAL_LOAD, out referenceValue);
            IValue compareValue;
            compare.Properties.TryGetValue(INTERNAL_LOAD, out compareValue);

            // Results that are not parameter diffs get nothing recorded.
            var paramResult = result as IParameterDiff;
            if (null != paramResult)
            {
                string propertyName = Resources.DS2601.Name_INTERNAL_LOAD;
                // When only the compare side has a value, it is recorded as added. When only the
                // reference side has one, it is recorded as missing. When both have values that
                // are not equal, it is recorded as changed from reference to compare. Equal values
                // or no values record nothing.
                if (null == referenceValue && null != compareValue)
                {
                    paramResult.AddAdded(propertyName, compareValue.Value);
                }
                else if (null != referenceValue && null == compareValue)
                {
                    paramResult.AddMissing(propertyName, referenceValue.Value);
                }
                else if (null != referenceValue && null != compareValue)
                {
                    if (!referenceValue.Value.Equals(compareValue.Value))
                    {
                        paramResult.AddChanged(propertyName, referenceValue.Value, compareValue.Value);
                    }
                }
            }


        }
    }
}
