/*
 * Reads and writes hardware topologies for the "BDH" and "SmartHil" formats by passing every call
 * to a nested TopologySerializer subclass. During deserialization its overrides rebuild each
 * element through Builder and turn most module positions into SmartHilId, pulling default
 * properties from a hardware library when one matches. Units are written with version 2, and
 * version 1 units in a certain shape are converted on load. After all elements exist,
 * PostDeserializeHook aligns unit names and ids per layer and rack ids across the topology. IO
 * nodes without stored wiring run a default wiring migration task.
 */
using System.IO;

namespace torneTec.HostCoreServer.HWSystem.Hil
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DataStorage;
    using Extension;
    using Frame;
    using Hil.Interfaces;
    using HWLib;
    using Serialization;

    [Serializer("BDH")]
    [Serializer("SmartHil")]
    public class ScalexioSerializer : ISerializer, IDeserializer
    {
        /// <summary>
        /// Built with the parameterless constructor, so this instance always looks up defaults in a
        /// HilHWLib.
        /// </summary>
        private readonly ScalexioSerializerCore core = new ScalexioSerializerCore();

        public class ScalexioSerializerCore : TopologySerializer
        {
            private const string Rackname = "RACKNAME";

            private const string Wiring = "Wiring";

            private readonly IHWLib hwLib;

            public ScalexioSerializerCore(IHWLib hwLib)
            {
                // A null library falls back to a new HilHWLib, so hwLib is never null in the
                // methods below.
                this.hwLib = hwLib ?? new HWSystem.HWLib.SmartHil.HilHWLib();
            }

            public ScalexioSerializerCore()
                : this(null)
            {
            }

            protected override INode GetProperties(string name, ModulePosition position)
            {
                // Matches on DSNumber and ModuleType only; when several library elements match,
                // the first one wins.
                var device = hwLib.GetAllElements().Where(x => x.ModulePosition.DSNumber == position.DSNumber && x.ModulePosition.ModuleType == position.ModuleType).FirstOrDefault();
                if (device != null)
                {
                    // The library element's properties are cloned before renaming, so the
                    // library's own node keeps its name and values.
                    var node = (INode)((ICloneable)device.Properties).Clone();
                    ((IConsistentElementAccess)((IDataModelNode)node).ConsistentNode).SetName(name);
                    return node;
                }

                // With no matching library element the base class supplies the properties.
                return base.GetProperties(name, position);
            }
            protected override IHardwareObject DeserializeUnit(ICoreSerializeNode rootNode)
            {
                IHWMemento memento;
                base.DeserializeHardwareObject(rootNode, out memento);

                // Convert an CLSID to the custom ModulePosition
                ModulePosition modulePosition = memento.ModulePosition;
                // Only version 1 SmartHil units above layer 1 with DSNumber 0 are rebuilt here;
                // every other unit goes through Convert unless it already is a SmartHilId.
                if (rootNode.Version == 1 && modulePosition.Layer > 1 &&
                    modulePosition.DSNumber == 0 && modulePosition.Type == "SmartHil")
                {
                    // When the position is not a SmartHilId, rack id, router and unit id stay
                    // empty or zero in the rebuilt position.
                    var clsid = modulePosition as SmartHilId;
                    var rackId = string.Empty;
                    uint router = 0;
                    var layer = string.Empty;
                    if (clsid != null)
                    {
                        rackId = clsid.RackId;
                        router = clsid.Router;
                        // Unit id falls back to the layer number as text, e.g. layer 3 with no
                        // UnitId gives UnitId "3".
                        if (string.IsNullOrEmpty(clsid.UnitId))
                        {
                            layer = modulePosition.Layer.ToString();
                        }
                        else
                        {
                            layer = clsid.UnitId;
                        }
                    }

                    // The rebuilt position keeps every coordinate but sets DSNumber to 1 and
                    // carries the router value over.
                    modulePosition = new SmartHilId(
                        modulePosition.System,
                        modulePosition.Rack,
                        modulePosition.Layer,
                        modulePosition.Board,
                        modulePosition.Slot,
                        1,
                        modulePosition.ModuleType,
                        modulePosition.Channel,
                        router)
                    {
                        RackId = rackId,
                        UnitId = layer
                    };
                }
                else
                {
                    if (!(modulePosition is SmartHilId))
                    {
                        modulePosition = Convert(modulePosition);
                    }
                }

                return Builder.CreateHardwareObject(memento.Name, modulePosition, memento.Properties);
            }

            protected override IHardwareObject DeserializeRack(ICoreSerializeNode rootNode)
            {
                IHWMemento memento;
                base.DeserializeHardwareObject(rootNode, out memento);
                return Builder.CreateRack(
                    memento.Name,
                    Convert(memento.ModulePosition),
                    memento.Properties);
            }

            protected override void SerializeUnit(ICoreSerializeNode node, IHWMemento obj)
            {
                // Units are marked version 2; DeserializeUnit applies its legacy conversion only
                // to version 1 nodes.
                node.Version = 2;
                base.SerializeUnit(node, obj);
            }

            protected override IHardwareObject DeserializeCN(ICoreSerializeNode node)
            {
                IHWMemento memento;
                base.DeserializeHardwareObject(node, out memento);
                return Builder.CreateIONode(
                    memento.Name,
                    Convert(memento.ModulePosition),
                    memento.Properties);
            }

            /// <summary>
            /// Returns an existing SmartHilId unchanged. Any other position is copied into a new
            /// SmartHilId whose UnitId is its layer as text, so the result is always a SmartHilId.
            /// </summary>
            public static ModulePosition Convert(ModulePosition id)
            {
                var clsid = id as SmartHilId;
                if (clsid != null)
                {
                    return clsid;
                }

                return new SmartHilId(id.System, id.Rack, id.Layer, id.Board, id.Slot, id.DSNumber, id.ModuleType, id.Channel)
                {
                    UnitId = id.Layer.ToString(),
                };
            }

            protected override IHardwareObject DeserializIocNetRouter(ICoreSerializeNode rootNode)
            {
                IHWMemento memento;
                base.DeserializeHardwareObject(rootNode, out memento);

                // Internal wiring read from the node is handed to the builder together with the
                // router's properties.
                var wiring = new Dictionary<string, object>();
                base.DeserializeInternalWiring(rootNode, wiring);

                return Builder.CreateHardwareObject(
                    memento.Name,
                    Convert(memento.ModulePosition),
                    memento.Properties,
                    wiring);
            }

            protected override IHardwareObject DeserializeIONode(ICoreSerializeNode rootNode)
            {
                IHWMemento memento;
                // The index returned by this overload selects the child node that later holds the
                // IO components.
                var index = this.DeserializeHardwareObject(rootNode, out memento);

                var wiring = new Dictionary<string, object>();
                var useDefaultWiring = true;
                // A non-zero result means a stored Wiring element exists; its string value is kept
                // under the "Wiring" key and the default wiring migration is skipped.
                if (rootNode.Elements.IsAvailable(Wiring) != 0)
                {
                    useDefaultWiring = false;
                    var topologyElement = rootNode.Elements.Item(Wiring);
                    var oldWiring = (string)topologyElement.Value;
                    wiring.Add(Wiring, oldWiring);
                }

                this.DeserializeInternalWiring(rootNode, wiring);

                var ioNode = Builder.CreateIONode(
                    memento.Name,
                    Convert(memento.ModulePosition),
                    memento.Properties,
                    wiring);
                // IO components are read only after the IO node exists, because they are attached
                // to that node.
                var node = rootNode.Nodes.Item(index);
                base.DeserializeIOComponent(ioNode, node);
                // Files without a Wiring element get their wiring rebuilt by the node's own
                // migration task.
                if (useDefaultWiring)
                {
                    // Migrate wiring settings gererated by old serilaizer
                    ((IRunTask)ioNode).Run("Migrate.DefaultWiring");
                }

                return ioNode;
            }

            protected override IHardwareObject DeserializeHardwareObject(ICoreSerializeNode rootNode)
            {
                IHWMemento memento;
                base.DeserializeHardwareObject(rootNode, out memento);
                ModulePosition modulePosition = memento.ModulePosition;

                // Among generic hardware objects only AngleUnit positions are converted; all
                // others keep the position as read.
                if (modulePosition.ModuleType == "AngleUnit")
                {
                    // This is an Angle. This module is always hosted inside a ScalexioUnit so we have to convert
                    // its module position
                    modulePosition = Convert(modulePosition);
                }

                return Builder.CreateHardwareObject(memento.Name, modulePosition, memento.Properties);
            }

            protected override IHardwareObject DeserializeConnector(ICoreSerializeNode rootNode)
            {
                IHWMemento memento;
                base.DeserializeHardwareObject(rootNode, out memento);
                return Builder.CreateConnector(memento.Name, Convert(memento.ModulePosition), memento.Properties);
            }

            protected override void PostDeserializeHook()
            {
                // Groups every element with a non-zero layer by that layer; Router holds the
                // group's IocNetRouter and CN elements.
                var layers = from s in Builder.Topology.GetElements()
                             where s.ModulePosition.Layer != 0
                             group s by s.ModulePosition.Layer into layerGroup
                             select new
                             {
                                 Elements = layerGroup,
                                 Router = from b in
                                              from
                                              router in layerGroup
                                              select
                                              new
                                              {
                                                  router,
                                                  id = router.ModulePosition,
                                              }
                                          where b.id.ModuleType == "IocNetRouter" || b.id.ModuleType == "CN"
                                          select b.router
                             };

                foreach (var layer in layers)
                {
                    if (layer.Router != null)
                    {
                        // Collects the distinct UNITNAME values of the layer's routers; the first
                        // becomes the layer's unit id.
                        var unitNames = (from router in layer.Router
                                         where router.Properties.Contains("UNITNAME")
                                         select (string)router.Properties.GetValue("UNITNAME").Value).Distinct();
                        var unitId = unitNames.FirstOrDefault();
                        // Conflicting names are rewritten to the first, e.g. routers named "U1"
                        // and "U2" in one layer both end up "U1".
                        if (unitNames.Count() > 1)
                        {
                            (from router in layer.Router
                             where
                                 router.Properties.Contains("UNITNAME") &&
                                 !unitId.Equals(router.Properties.GetValue("UNITNAME").Value)
                             select router).Each(router => router.Properties.GetValue("UNITNAME").SetValue(unitId));
                        }

                        // Every SmartHilId in the layer receives that unit id, which is null when
                        // no router in the layer has UNITNAME.
                        layer.Elements.Select(x => x.ModulePosition).OfType<SmartHilId>().Each(x => x.UnitId = unitId);
                    }
                }

                // Rack names come only from IocNetRouter and CN elements that carry a RACKNAME
                // property.
                var racknames = from element in Builder.Topology.GetElements()
                                select new
                                {
                                    element,
                                    id = element.ModulePosition,
                                } into b
                                where
                                    (b.id.ModuleType == "IocNetRouter" || b.id.ModuleType == "CN") &&
                                    b.element.Properties.Contains(Rackname)
                                select (string)b.element.Properties.GetValue(Rackname).Value;
                // The first found rack name is the default; with none, the default is an empty
                // string.
                var defaultRackName = racknames.FirstOrDefault() ?? string.Empty;
                // Any SmartHilId whose RackId matches no known rack name is moved to the default,
                // e.g. with names {"RackA"} an id with RackId "" becomes "RackA".
                Builder.Topology.GetElements().Select(x => x.ModulePosition).OfType<SmartHilId>().Where(id => !racknames.Any(x => x == id.RackId)).Each(id => id.RackId = defaultRackName);
            }
        }

        /// <summary>
        /// The public serialize and deserialize methods each pass their arguments straight to the
        /// shared core instance.
        /// </summary>
        public void Serialize(ITopology topology, string filename)
        {
            core.Serialize(topology, filename);
        }

        public void Serialize(ITopology topology, Stream stream)
        {
            core.Serialize(topology, stream);
        }

        public ITopology Deserialize(string filename)
        {
            return core.Deserialize(filename);
        }

        public ITopology Deserialize(Stream stream)
        {
            return core.Deserialize(stream);
        }
    }
}
