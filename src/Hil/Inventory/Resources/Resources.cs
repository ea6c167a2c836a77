using System.Resources;

namespace torneTec.HostCoreServer.HWSystem.Hil.Inventory
{
    /// <summary>
    /// The localized parameter names, one table for each DS number.
    /// </summary>
    internal static class Resources
    {
        private const string BaseName = "torneTec.HostCoreServer.HWSystem.Hil.Inventory.Resources.";

        /// <summary>
        /// Localized names of the DS2601 parameters.
        /// </summary>
        internal static class DS2601
        {
            private static readonly ResourceManager Manager = new ResourceManager(BaseName + "DS2601", typeof(DS2601).Assembly);

            internal static string Name_INTERNAL_LOAD
            {
                get { return Manager.GetString("Name_INTERNAL_LOAD"); }
            }
        }

        /// <summary>
        /// Localized names of the DS2502 parameters.
        /// </summary>
        internal static class DS2502
        {
            private static readonly ResourceManager Manager = new ResourceManager(BaseName + "DS2502", typeof(DS2502).Assembly);

            internal static string Name_UNITNAME
            {
                get { return Manager.GetString("Name_UNITNAME"); }
            }
        }

        /// <summary>
        /// Localized names of the topology parameters.
        /// </summary>
        internal static class TypeATopology
        {
            private static readonly ResourceManager Manager = new ResourceManager(BaseName + "TypeATopology", typeof(TypeATopology).Assembly);

            internal static string Name_RACKNAME
            {
                get { return Manager.GetString("Name_RACKNAME"); }
            }
        }
    }
}
