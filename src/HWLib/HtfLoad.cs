/*
 * Loads a hardware object library from a resource embedded in this assembly and serves it as a
 * list. The first GetAllObjects call creates the dictionary and deserializes the resource. The
 * DeserializeElement override registers each produced object by its DS number, so later calls
 * reuse the cached objects. Writing is not supported.
 */
using System.Collections.Generic;
using System.Reflection;

using torneTec.HostCoreServer;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Serialization;

namespace torneTec.HostCoreServer.HWSystem.HWLib
{
    internal class HtfLoad : TopologySerializer, IOfflineLoader
    {
        private Dictionary<uint, IHardwareObject> objects;
        private const string LibraryHtf = "torneTec.HostCoreServer.HWSystem.Hil.HWLib.Library.htf";

        public IList<IHardwareObject> GetAllObjects()
        {
            if (null == objects)
            {
                // The dictionary is created before reading, so a missing resource leaves it empty
                // and no later call retries.
                objects = new Dictionary<uint, IHardwareObject>();
                var assembly = Assembly.GetAssembly(typeof (HtfLoad));
                using (var stream = assembly.GetManifestResourceStream(LibraryHtf))
                {
                    if (null != stream)
                    {
                        this.Deserialize(stream);
                    }
                }
            }
            // A new list is returned each time, so changing it does not affect the cache.
            return new List<IHardwareObject>(objects.Values);
        }

        public IList<IHardwareObject> GetObjectByDsNumber(string dsNumber)
        {
            return null;
        }

        public override void Serialize(ITopology topology, string filename)
        {
            throw new System.NotSupportedException("Serialization is not supported by this component");
        }

        protected override IHardwareObject DeserializeElement(ICoreSerializeNode rootNode)
        {
            IHardwareObject hardwareObject = null;
            switch (rootNode.Name)
            {
                // A System node yields no object and is never passed to the base deserializer.
                case "System":
                    hardwareObject = null;
                    break;
                default:
                    // If base deserialization throws, the exception is swallowed and null is
                    // returned for that element.
                    try
                    {
                        hardwareObject = base.DeserializeElement(rootNode);

                        // Objects with DS number 0 are not registered, and for a repeated DS
                        // number the first one stays.
                        if (hardwareObject != null && hardwareObject.DSNumber != 0 && !objects.ContainsKey(hardwareObject.DSNumber))
                        {
                            objects.Add(hardwareObject.DSNumber, hardwareObject);
                        }
                    }
                    catch
                    {
                            
                    }
                    
                    break;
            }
            return hardwareObject;
        }
    }
}
