/*
 * Turns an inventory XML tree into a topology through the topology builder. Read first creates the
 * system object, then reads each UNIT into a unit object and its module objects, and adds one rack
 * object per distinct rack id only after all units are read. Every parameter becomes a property
 * value carrying a hardware description with the element path it came from and the address that
 * commits it. CreateTopology reads the device handle's memory; CreateHardwareObjects reads a file
 * and keeps only module-level objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using torneTec.HostCoreServer.AssemblyLoad;
using torneTec.HostCoreServer.HardwareDeviceAccess;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Frame.Builder;
using torneTec.HostCoreServer.HWSystem.Hil.Hardware;
using torneTec.HostCoreServer.HWSystem.Hil.Interfaces;
using torneTec.HostCoreServer.HWSystem.Hil.Inventory.Interfaces;

namespace torneTec.HostCoreServer.HWSystem.Hil.Inventory
{
    /// <summary>
    /// Reads a device inventory: an INVENTORY element with one UNIT element per unit (INDEX is its
    /// layer, DSNUMBER, NAME, ROUTER the layer of the unit whose router connects it) holding MODULE
    /// elements (INDEX, TYPE, DSNUMBER, SLOT, NAME). An element with a VALUE child is a device
    /// parameter (TYPE its data type, GENERIC="1" for generic hardware access, COMMIT its commit
    /// address, by default the address of its unit or module); COMPONENT and CHANNEL elements hold
    /// the channel parameters and SIGNAL elements (NAME, TYPE); WIRING holds the board wiring and
    /// INTERNALWIRING the unit's internal harness.
    /// </summary>
    public class InventoryReader : IInventoryReader
    {
        /// <summary>
        /// Used both as the topology's system name and as the name of the system object that Read
        /// creates.
        /// </summary>
        private const string SystemName = "SmartHil";
        private const string DefaultRackName = "Rack1";
        /// <summary>
        /// Formatted with the unit's layer, so an unnamed unit at layer 3 becomes "Unit3".
        /// </summary>
        private const string DefaultUnitName = "Unit{0}";

        public ITopology CreateTopology(IHimDeviceHandle deviceHandle)
        {
            // The root element of the device memory document is taken as the inventory element
            // itself.
            return Read(deviceHandle.InventoryControl.ReadMemory().DocumentElement, SystemName);
        }

        public IEnumerable<IHardwareObject> CreateHardwareObjects(string filename)
        {
            var doc = new XmlDocument();
            doc.Load(filename);
            // The INVENTORY element may be the file's root or a direct child of the root.
            var inventory = doc.DocumentElement.Name == "INVENTORY" ? doc.DocumentElement : doc.DocumentElement["INVENTORY"];
            // The file name becomes the topology name, and the system, rack and unit objects are
            // filtered out, so only modules are returned.
            return Read(inventory, filename).GetElements().Where(x => !new[] { "System", "Rack", "Unit" }.Contains(x.ModulePosition.ModuleType));
        }

        private static ITopology Read(XmlElement inventory, string name)
        {
            var topology = new Topology(name, SystemName);
            var builder = AssemblyLoader.CreateObject<ITopologyBuilder>();
            builder.SetTopology(topology);
            // The system object is created before any unit, with rack, layer and slot all 0.
            builder.CreateHardwareObject(SystemName, new SmartHilId(1, 0, 0, 0, 0, 0, "System", 0) { RackId = string.Empty, UnitId = string.Empty }, null);
            var racks = new List<string>();
            foreach (var unit in Children(inventory, "UNIT"))
            {
                ReadUnit(builder, unit, racks);
            }
            // Racks are created after all units, in the order their ids were first seen.
            // CreateRack numbers each as the highest existing rack plus one, so with ids "A" then
            // "B", A gets 1 and B gets 2, matching the rack numbers already given to the units.
            foreach (var rackId in racks)
            {
                InventoryHelpers.CreateRack(builder, rackId);
            }
            return topology;
        }

        /// <summary>
        /// Reads one unit; its objects carry the number of its rack, counted in the order in
        /// which the units name their racks.
        /// </summary>
        private static void ReadUnit(ITopologyBuilder builder, XmlElement unit, IList<string> racks)
        {
            // A missing or non-numeric INDEX gives layer 0.
            var layer = Number(unit, "INDEX");
            var address = "INVENTORY/UNIT[" + layer + "]";
            // ToList is needed: the later loops must see the same property nodes and inventory
            // dictionaries that ReadParameters fills. A lazy query would build fresh, empty ones
            // on each pass.
            var modules = Children(unit, "MODULE").Select(module => new
            {
                Element = module,
                Address = address + "/MODULE[" + Number(module, "INDEX") + "]",
                Properties = (INode)new PropertyNode(module.GetAttribute("NAME")),
                Inventory = new Dictionary<string, object>()
            }).ToList();
            var unitProperties = new PropertyNode(unit.GetAttribute("NAME"));
            // Unit parameters commit to the unit's own address, and no inventory dictionary is
            // passed for the unit.
            ReadParameters(unit, address, address, unitProperties, "", null);
            foreach (var module in modules)
            {
                ReadParameters(module.Element, module.Address, module.Address, module.Properties, "", module.Inventory);
            }

            // A rack or unit that the device leaves unnamed gets a default name.
            var rackId = DefaultName(modules.Select(m => m.Properties), "RACKNAME", DefaultRackName);
            var unitId = DefaultName(modules.Select(m => m.Properties), "UNITNAME", string.Format(DefaultUnitName, layer));
            // A unit without a ROUTER attribute gets router 0.
            var router = Number(unit, "ROUTER");
            if (!racks.Contains(rackId))
            {
                racks.Add(rackId);
            }
            // The rack number is the 1-based position of the rack id in the shared list. Units
            // naming racks "A", "B", "A" get rack numbers 1, 2, 1.
            var rack = (uint)racks.IndexOf(rackId) + 1;

            // The unit object is created before its modules.
            builder.CreateHardwareObject(unit.GetAttribute("NAME"),
                new SmartHilId(1, rack, layer, 0, 0, Number(unit, "DSNUMBER"), "Unit", 0, router) { RackId = rackId, UnitId = unitId }, unitProperties);
            foreach (var module in modules)
            {
                var type = module.Element.GetAttribute("TYPE");
                // Each module takes its unit's rack, layer, router and ids. Board and channel stay
                // 0, and only slot, DS number and type come from the MODULE element.
                var position = new SmartHilId(1, rack, layer, 0, Number(module.Element, "SLOT"), Number(module.Element, "DSNUMBER"), type, 0, router)
                {
                    RackId = rackId,
                    UnitId = unitId
                };
                var moduleName = module.Element.GetAttribute("NAME");
                switch (type)
                {
                    // Both type names become IO nodes, and only these get signals.
                    case "IONode":
                    case "CN":
                        var node = (IIONode)builder.CreateIONode(moduleName, position, module.Properties, module.Inventory);
                        ReadSignals(builder, node, module.Element);
                        break;
                    case "CON":
                        builder.CreateConnector(moduleName, position, module.Properties);
                        break;
                    default:
                        builder.CreateHardwareObject(moduleName, position, module.Properties, module.Inventory);
                        break;
                }
            }
        }

        /// <summary>
        /// The first name that one of the properties gives; empty names are set to the default.
        /// </summary>
        private static string DefaultName(IEnumerable<INode> properties, string name, string defaultName)
        {
            // Collects the named property from every module that has it. For example, values ""
            // and "R2" give "R2", and the empty one is overwritten with "R2". When none is named,
            // the default is used and written into each empty value, so the properties agree with
            // the id used in the positions.
            var values = properties.Select(p => p.Get(name)).Where(v => v != null).ToList();
            var result = values.Select(v => v.Value as string).FirstOrDefault(v => !string.IsNullOrEmpty(v)) ?? defaultName;
            foreach (var value in values.Where(v => string.IsNullOrEmpty(v.Value as string)))
            {
                value.SetValue(result);
            }
            return result;
        }

        /// <summary>
        /// Walks child elements recursively, extending the element address and the property path
        /// together. The commit address is passed down unchanged unless a COMMIT attribute
        /// overrides it. GAIN inside CHANNEL 2 inside COMPONENT 1 becomes property "Component
        /// 1\Channel 2\GAIN" at address ".../COMPONENT[1]/CHANNEL[2]/GAIN".
        /// </summary>
        private static void ReadParameters(XmlElement element, string address, string commit, INode properties, string path, IDictionary<string, object> inventory)
        {
            foreach (var child in element.ChildNodes.OfType<XmlElement>())
            {
                var childAddress = address + "/" + child.Name + (child.HasAttribute("INDEX") ? "[" + child.GetAttribute("INDEX") + "]" : "");
                var value = child["VALUE"];
                switch (child.Name)
                {
                    // Nested modules and signals are skipped here; modules are read by ReadUnit
                    // and signals by ReadSignals.
                    case "MODULE":
                    case "SIGNAL":
                        break;
                    case "WIRING":
                        // The whole inner text of WIRING is stored, not a VALUE child.
                        inventory["Wiring"] = child.InnerText;
                        break;
                    case "INTERNALWIRING":
                        inventory["InternalWiring"] = value.InnerText;
                        // The property value itself is an empty string; the wiring text is kept in
                        // the inventory dictionary and in the hardware description.
                        properties.AddOrUpdateValue("Wiring\\InternalWiring", string.Empty).HardwareDescription = Describe(child, childAddress, commit, value.InnerText);
                        break;
                    case "COMPONENT":
                        ReadParameters(child, childAddress, commit, properties, path + "Component " + child.GetAttribute("INDEX") + "\\", inventory);
                        break;
                    case "CHANNEL":
                        ReadParameters(child, childAddress, commit, properties, path + "Channel " + child.GetAttribute("INDEX") + "\\", inventory);
                        break;
                    default:
                        // An element with a VALUE child is a leaf parameter. Any other element is
                        // treated as a group, and its name becomes a path segment.
                        if (value != null)
                        {
                            var description = Describe(child, childAddress, commit, value.InnerText);
                            properties.AddOrUpdateValue(path + child.Name, Typed(value.InnerText, description.DataType)).HardwareDescription = description;
                        }
                        else
                        {
                            ReadParameters(child, childAddress, commit, properties, path + child.Name + "\\", inventory);
                        }
                        break;
                }
            }
        }

        private static HilHardwareDescription Describe(XmlElement parameter, string address, string commit, string value)
        {
            // TYPE defaults to "String", and generic access is set only when GENERIC is exactly
            // "1".
            return new HilHardwareDescription(address, parameter.HasAttribute("COMMIT") ? parameter.GetAttribute("COMMIT") : commit,
                parameter.HasAttribute("TYPE") ? parameter.GetAttribute("TYPE") : "String", value, parameter.GetAttribute("GENERIC") == "1");
        }

        /// <summary>
        /// The parameter's text as a value of its data type; text that does not convert stays text.
        /// </summary>
        private static object Typed(string text, string dataType)
        {
            // Only a FormatException falls back to the raw text; any other exception from the
            // conversion propagates.
            try
            {
                return HardwareAccess.ConvertType(text, dataType);
            }
            catch (FormatException)
            {
                return text;
            }
        }

        private static void ReadSignals(ITopologyBuilder builder, IIONode node, XmlElement module)
        {
            foreach (var component in Children(module, "COMPONENT"))
            {
                foreach (var channel in Children(component, "CHANNEL"))
                {
                    foreach (var signal in Children(channel, "SIGNAL"))
                    {
                        // Signals are keyed by component and channel INDEX; a missing INDEX counts
                        // as 0.
                        builder.AddSignal(node, Number(component, "INDEX"), Number(channel, "INDEX"), signal.GetAttribute("NAME"), signal.GetAttribute("TYPE"));
                    }
                }
            }
        }

        private static IEnumerable<XmlElement> Children(XmlElement element, string name)
        {
            // Only direct children are matched, not deeper descendants.
            return element.ChildNodes.OfType<XmlElement>().Where(x => x.Name == name);
        }

        private static uint Number(XmlElement element, string attribute)
        {
            uint result;
            // A missing attribute gives an empty string, which fails to parse, as do negative or
            // too-large numbers; all of these become 0.
            return uint.TryParse(element.GetAttribute(attribute), out result) ? result : 0;
        }
    }
}
