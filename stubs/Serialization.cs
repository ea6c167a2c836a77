// Stand-in for the host framework's topology serializer (HWSystem.Serialization): reads and writes
// a topology as plain XML and calls the hooks that a system's serializer overrides.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using torneTec.HostCoreServer.AssemblyLoad;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Frame.Builder;

namespace torneTec.HostCoreServer.HWSystem.Serialization
{
    public interface ISerializer
    {
        void Serialize(ITopology topology, string filename);
        void Serialize(ITopology topology, Stream stream);
    }

    public interface IDeserializer
    {
        ITopology Deserialize(string filename);
        ITopology Deserialize(Stream stream);
    }

    public interface IHWMemento
    {
        string Name { get; }
        ModulePosition ModulePosition { get; }
        INode Properties { get; }
    }

    public interface ICoreSerializeList
    {
        int IsAvailable(string name);
        ICoreSerializeNode Item(string name);
        ICoreSerializeNode Item(int index);
    }

    public interface ICoreSerializeNode
    {
        string Name { get; }
        int Version { get; set; }
        object Value { get; }
        ICoreSerializeList Elements { get; }
        ICoreSerializeList Nodes { get; }
    }

    public class TopologySerializer
    {
        private const string ComponentNode = "Component";

        protected ITopologyBuilder Builder { get; private set; }

        public virtual void Serialize(ITopology topology, string filename)
        {
            using (var stream = File.Create(filename))
            {
                Serialize(topology, stream);
            }
        }

        public void Serialize(ITopology topology, Stream stream)
        {
            var doc = new XmlDocument();
            var root = doc.AppendChild(doc.CreateElement("Topology"));
            ((XmlElement)root).SetAttribute("Name", topology.Name);
            ((XmlElement)root).SetAttribute("System", (topology as Topology)?.System);
            foreach (var element in topology.GetElements())
            {
                var node = new Node((XmlElement)root.AppendChild(doc.CreateElement(element.ModulePosition.ModuleType))) { Version = 1 };
                var memento = new Memento(element);
                if (element.ModulePosition.ModuleType == "Unit")
                {
                    SerializeUnit(node, memento);
                }
                else
                {
                    Write(node, memento);
                }
            }
            doc.Save(stream);
        }

        public ITopology Deserialize(string filename)
        {
            using (var stream = File.OpenRead(filename))
            {
                return Deserialize(stream);
            }
        }

        public ITopology Deserialize(Stream stream)
        {
            var doc = new XmlDocument();
            doc.Load(stream);
            var root = doc.DocumentElement;
            var topology = new Topology(root.GetAttribute("Name"), root.GetAttribute("System"));
            Builder = new TopologyBuilder();
            Builder.SetTopology(topology);
            foreach (var element in root.ChildNodes.OfType<XmlElement>())
            {
                DeserializeElement(new Node(element));
            }
            PostDeserializeHook();
            return topology;
        }

        protected virtual IHardwareObject DeserializeElement(ICoreSerializeNode rootNode)
        {
            switch (rootNode.Name)
            {
                case "Rack":
                    return DeserializeRack(rootNode);
                case "Unit":
                    return DeserializeUnit(rootNode);
                case "IocNetRouter":
                    return DeserializIocNetRouter(rootNode);
                case "CN":
                    return DeserializeCN(rootNode);
                case "IONode":
                    return DeserializeIONode(rootNode);
                case "CON":
                    return DeserializeConnector(rootNode);
                default:
                    return DeserializeHardwareObject(rootNode);
            }
        }

        protected virtual INode GetProperties(string name, ModulePosition position)
        {
            return new PropertyNode(name);
        }

        protected virtual IHardwareObject DeserializeUnit(ICoreSerializeNode node) => DeserializeHardwareObject(node);
        protected virtual IHardwareObject DeserializeRack(ICoreSerializeNode node) => DeserializeHardwareObject(node);
        protected virtual IHardwareObject DeserializeCN(ICoreSerializeNode node) => DeserializeHardwareObject(node);
        protected virtual IHardwareObject DeserializIocNetRouter(ICoreSerializeNode node) => DeserializeHardwareObject(node);

        protected virtual IHardwareObject DeserializeIONode(ICoreSerializeNode node)
        {
            IHWMemento memento;
            var index = DeserializeHardwareObject(node, out memento);
            var ioNode = Builder.CreateIONode(memento.Name, memento.ModulePosition, memento.Properties);
            DeserializeIOComponent(ioNode, node.Nodes.Item(index));
            return ioNode;
        }

        protected virtual IHardwareObject DeserializeConnector(ICoreSerializeNode node)
        {
            IHWMemento memento;
            DeserializeHardwareObject(node, out memento);
            return Builder.CreateConnector(memento.Name, memento.ModulePosition, memento.Properties);
        }

        protected virtual IHardwareObject DeserializeHardwareObject(ICoreSerializeNode node)
        {
            IHWMemento memento;
            DeserializeHardwareObject(node, out memento);
            return Builder.CreateHardwareObject(memento.Name, memento.ModulePosition, memento.Properties);
        }

        /// <summary>Reads name, position and properties; returns the index of the IO component node, or -1.</summary>
        protected int DeserializeHardwareObject(ICoreSerializeNode node, out IHWMemento memento)
        {
            var element = ((Node)node).Element;
            var name = element.GetAttribute("Name");
            var position = ReadPosition((XmlElement)element["Position"]);
            var properties = GetProperties(name, position);
            var stored = element["Properties"];
            if (stored != null)
            {
                ReadProperties(stored, "", properties);
            }
            memento = new Memento(name, position, properties);
            var children = element.ChildNodes.OfType<XmlElement>().ToList();
            return children.FindIndex(c => c.Name == ComponentNode);
        }

        protected void DeserializeInternalWiring(ICoreSerializeNode node, IDictionary<string, object> inventory)
        {
            if (node.Elements.IsAvailable("InternalWiring") != 0)
            {
                inventory["InternalWiring"] = node.Elements.Item("InternalWiring").Value;
            }
        }

        protected void DeserializeIOComponent(IHardwareObject ioNode, ICoreSerializeNode componentNode)
        {
            if (componentNode == null)
            {
                return;
            }
            foreach (var signal in ((Node)componentNode).Element.ChildNodes.OfType<XmlElement>())
            {
                Builder.AddSignal((IIONode)ioNode, uint.Parse(signal.GetAttribute("Component")), uint.Parse(signal.GetAttribute("Channel")),
                    signal.GetAttribute("Name"), signal.GetAttribute("Type"));
            }
        }

        protected virtual void SerializeUnit(ICoreSerializeNode node, IHWMemento obj)
        {
            Write((Node)node, (Memento)obj);
        }

        protected virtual void PostDeserializeHook()
        {
        }

        private static void Write(Node node, Memento memento)
        {
            var element = node.Element;
            var doc = element.OwnerDocument;
            element.SetAttribute("Name", memento.Name);
            var position = (XmlElement)element.AppendChild(doc.CreateElement("Position"));
            position.SetAttribute("Class", memento.ModulePosition.GetType().FullName);
            foreach (var property in memento.ModulePosition.GetType().GetProperties().Where(p => p.Name != "Type"))
            {
                position.SetAttribute(property.Name, Convert.ToString(property.GetValue(memento.ModulePosition), CultureInfo.InvariantCulture));
            }
            WriteProperties((XmlElement)element.AppendChild(doc.CreateElement("Properties")), memento.Properties);
            var hardwareObject = memento.Object as HardwareObject;
            foreach (var data in hardwareObject?.InventoryData ?? new Dictionary<string, object>())
            {
                element.AppendChild(doc.CreateElement(data.Key)).InnerText = Convert.ToString(data.Value, CultureInfo.InvariantCulture);
            }
            var ioNode = hardwareObject as IIONode;
            if (ioNode != null)
            {
                var components = element.AppendChild(doc.CreateElement(ComponentNode));
                foreach (var component in ioNode.Components)
                {
                    foreach (var channel in component.Channels)
                    {
                        foreach (var signal in channel.Signals)
                        {
                            var item = (XmlElement)components.AppendChild(doc.CreateElement("Signal"));
                            var parts = signal.Pin.Id.Split('.');
                            item.SetAttribute("Component", parts[0]);
                            item.SetAttribute("Channel", channel.ChannelNumber.ToString());
                            item.SetAttribute("Name", signal.Name);
                            item.SetAttribute("Type", signal.Pin.Type);
                        }
                    }
                }
            }
        }

        private static void WriteProperties(XmlElement element, INode node)
        {
            foreach (var value in node.Values)
            {
                var item = (XmlElement)element.AppendChild(element.OwnerDocument.CreateElement("Value"));
                item.SetAttribute("Name", value.Name);
                if (value.Unit != null)
                {
                    item.SetAttribute("Unit", value.Unit);
                }
                if (value.Value != null && !(value.Value is string))
                {
                    item.SetAttribute("Type", value.Value.GetType().FullName);
                }
                item.InnerText = Convert.ToString(value.Value, CultureInfo.InvariantCulture);
            }
            foreach (var child in node.Nodes)
            {
                var item = (XmlElement)element.AppendChild(element.OwnerDocument.CreateElement("Node"));
                item.SetAttribute("Name", child.Name);
                WriteProperties(item, child);
            }
        }

        private static void ReadProperties(XmlElement element, string path, INode properties)
        {
            foreach (var item in element.ChildNodes.OfType<XmlElement>())
            {
                var itemPath = path + item.GetAttribute("Name");
                if (item.Name == "Node")
                {
                    ReadProperties(item, itemPath + "\\", properties);
                }
                else
                {
                    var type = item.HasAttribute("Type") ? Type.GetType(item.GetAttribute("Type")) : typeof(string);
                    properties.AddOrUpdateValue(itemPath, Convert.ChangeType(item.InnerText, type, CultureInfo.InvariantCulture),
                        item.HasAttribute("Unit") ? item.GetAttribute("Unit") : null);
                }
            }
        }

        /// <summary>Creates the position's class by name with its numbers, then sets its other writable properties.</summary>
        private static ModulePosition ReadPosition(XmlElement element)
        {
            Func<string, uint> number = name => uint.Parse(element.GetAttribute(name), CultureInfo.InvariantCulture);
            var type = AssemblyLoader.FindType(element.GetAttribute("Class")) ?? typeof(ModulePosition);
            var position = (ModulePosition)Activator.CreateInstance(type, number("System"), number("Rack"), number("Layer"), number("Board"),
                number("Slot"), number("DSNumber"), element.GetAttribute("ModuleType"), number("Channel"));
            foreach (var property in type.GetProperties().Where(p => p.CanWrite && element.HasAttribute(p.Name)))
            {
                property.SetValue(position, Convert.ChangeType(element.GetAttribute(property.Name), property.PropertyType, CultureInfo.InvariantCulture));
            }
            return position;
        }

        private class Memento : IHWMemento
        {
            public Memento(string name, ModulePosition position, INode properties)
            {
                Name = name;
                ModulePosition = position;
                Properties = properties;
            }

            public Memento(IHardwareObject hardwareObject) : this(hardwareObject.Name, hardwareObject.ModulePosition, hardwareObject.Properties)
            {
                Object = hardwareObject;
            }

            public string Name { get; }
            public ModulePosition ModulePosition { get; }
            public INode Properties { get; }
            public IHardwareObject Object { get; }
        }

        private class Node : ICoreSerializeNode, ICoreSerializeList
        {
            public Node(XmlElement element)
            {
                Element = element;
            }

            public XmlElement Element { get; }
            public string Name => Element.Name;
            public object Value => Element.InnerText;
            public ICoreSerializeList Elements => this;
            public ICoreSerializeList Nodes => this;

            public int Version
            {
                get { return Element.HasAttribute("Version") ? int.Parse(Element.GetAttribute("Version")) : 1; }
                set { Element.SetAttribute("Version", value.ToString()); }
            }

            public int IsAvailable(string name) => Element.ChildNodes.OfType<XmlElement>().Count(e => e.Name == name);

            public ICoreSerializeNode Item(string name)
            {
                var element = Element.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == name);
                return element == null ? null : new Node(element);
            }

            public ICoreSerializeNode Item(int index)
            {
                var children = Element.ChildNodes.OfType<XmlElement>().ToList();
                return index >= 0 && index < children.Count ? new Node(children[index]) : null;
            }
        }
    }
}
