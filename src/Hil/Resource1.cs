using System.IO;

namespace torneTec.HostCoreServer.HWSystem.Hil
{
    /// <summary>
    /// The layout texts of the hardware trees: nested Module elements, each a module type below the
    /// type of its parent.
    /// </summary>
    internal static class Resource1
    {
        internal static TextReader HilHardware
        {
            get { return Open("HilHardware"); }
        }

        internal static TextReader HilHardware2510
        {
            get { return Open("HilHardware2510"); }
        }

        internal static TextReader Network
        {
            get { return Open("Network"); }
        }

        internal static TextReader DS2510
        {
            get { return Open("DS2510"); }
        }

        private static TextReader Open(string name)
        {
            return new StreamReader(typeof(Resource1).Assembly.GetManifestResourceStream("torneTec.HostCoreServer.HWSystem.Hil.Layout." + name + ".xml"));
        }
    }
}
