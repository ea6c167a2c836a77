// Stand-in for the host framework (HWSystem.Frame): hardware objects, IO nodes with their
// components, channels and signals, connectors and their pins. An IO node's channels keep their
// properties in the node's own property tree, at "Component <c>\Channel <n>".
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.HostCoreServer.HWSystem.Frame
{
    public interface IHWSystemTreeItem
    {
        INode Properties { get; }
    }

    public interface IInventoryInfo
    {
        object GetInventoryData(string key);
    }

    public interface IUpdateInventory
    {
        void Update(string key, object value);
    }

    public interface IRunTask
    {
        /// <summary>Runs the plug-in tasks of this object that carry the given full name.</summary>
        void Run(string name);
    }

    public interface IHWObjectCloneable
    {
        /// <summary>Copies the object to the position in the topology; with no topology the copy stands alone.</summary>
        IHardwareObject Clone(ModulePosition position, ITopology topology);
    }

    public interface ITopologyGetter
    {
        ITopology HWTopology { get; }
    }

    public interface IHardwareObject : IHWSystemTreeItem, IInventoryInfo, ITopologyGetter
    {
        string Name { get; }
        ModulePosition ModulePosition { get; }
        uint DSNumber { get; }
        IEnumerable<ISignal> SignalPins { get; }
    }

    public sealed class Pin
    {
        public Pin(string id, string type)
        {
            Id = id;
            Type = type;
        }

        public string Id { get; }
        public string Type { get; }

        public override bool Equals(object obj) => obj is Pin other && other.Id == Id && other.Type == Type;
        public override int GetHashCode() => (Id + "|" + Type).GetHashCode();
        public static bool operator ==(Pin a, Pin b) => Equals(a, b);
        public static bool operator !=(Pin a, Pin b) => !Equals(a, b);
        public override string ToString() => Id + "(" + Type + ")";
    }

    public interface ISignal
    {
        string Name { get; }
        Pin Pin { get; }
        ISignal[] Connected { get; }
        void ClearConnected();
    }

    public interface IInternalSignal : ISignal
    {
        void Add(ISignal signal);
    }

    public class Signal : IInternalSignal
    {
        private readonly List<ISignal> connected = new List<ISignal>();

        public Signal(string name, Pin pin)
        {
            Name = name;
            Pin = pin;
        }

        public string Name { get; }
        public Pin Pin { get; }
        public ISignal[] Connected => connected.ToArray();

        public void Add(ISignal signal)
        {
            if (!connected.Contains(signal))
            {
                connected.Add(signal);
            }
        }

        public void ClearConnected() => connected.Clear();

        public override string ToString() => Name;
    }

    public interface IIOChannel
    {
        uint ChannelNumber { get; }
        INode Properties { get; }
        IEnumerable<ISignal> Signals { get; }
        IHardwareObject Parent { get; }
        ISignal GetSignal(Pin pin);
    }

    public interface IIOComponent
    {
        IEnumerable<IIOChannel> Channels { get; }
    }

    public interface IIONode : IHardwareObject
    {
        IEnumerable<IIOComponent> Components { get; }
        IEnumerable<ISignal> Signals { get; }
    }

    public struct SignalPosition
    {
        public SignalPosition(uint board, uint slot, string name)
        {
            Board = board;
            Slot = slot;
            Name = name;
        }

        public uint Board { get; }
        public uint Slot { get; }
        public string Name { get; }
    }

    public interface IConnectorPinCreator
    {
        void AddSignal(string name, SignalPosition position);
    }

    public interface IConnector : IHardwareObject
    {
        IConnectorPinCreator GetConnectorPinCreator();
        ISignal GetSignal(SignalPosition position);
    }

    public class HardwareObject : IHardwareObject, IRunTask, IUpdateInventory, IHWObjectCloneable
    {
        private readonly Dictionary<string, object> inventory;

        public HardwareObject(string name, ModulePosition position, INode properties, IDictionary<string, object> inventory)
        {
            Name = name;
            ModulePosition = position;
            Properties = properties ?? new PropertyNode(name);
            ((PropertyNode)Properties).Owner = this;
            this.inventory = inventory == null ? new Dictionary<string, object>() : new Dictionary<string, object>(inventory);
        }

        public string Name { get; }
        public ModulePosition ModulePosition { get; }
        public uint DSNumber => ModulePosition.DSNumber;
        public INode Properties { get; }
        public ITopology HWTopology { get; internal set; }
        public IDictionary<string, object> InventoryData => inventory;
        public virtual IEnumerable<ISignal> SignalPins => Enumerable.Empty<ISignal>();

        public object GetInventoryData(string key)
        {
            object value;
            return inventory.TryGetValue(key, out value) ? value : null;
        }

        public void Update(string key, object value)
        {
            inventory[key] = value;
        }

        public void Run(string name)
        {
            Topology.RunTasks(this, name);
        }

        public IHardwareObject Clone(ModulePosition position, ITopology topology)
        {
            var copy = Copy(position, (INode)((ICloneable)Properties).Clone());
            ((Topology)topology)?.Add(copy);
            return copy;
        }

        protected virtual HardwareObject Copy(ModulePosition position, INode properties)
        {
            return new HardwareObject(Name, position, properties, inventory);
        }

        public override string ToString() => Name + " " + ModulePosition;
    }

    public class IONode : HardwareObject, IIONode
    {
        private readonly List<KeyValuePair<string, Signal>> signals = new List<KeyValuePair<string, Signal>>();

        public IONode(string name, ModulePosition position, INode properties, IDictionary<string, object> inventory)
            : base(name, position, properties, inventory)
        {
        }

        public IEnumerable<IIOComponent> Components =>
            Properties.Nodes.Where(n => n.Name.StartsWith("Component ")).Select(n => new Component(this, n)).ToList();

        public IEnumerable<ISignal> Signals => signals.Select(s => s.Value).ToList();
        public override IEnumerable<ISignal> SignalPins => Signals;

        /// <summary>Adds an internal signal to the channel at "Component c\Channel n", creating its property node.</summary>
        public ISignal AddSignal(uint component, uint channel, string name, string pinType)
        {
            var path = string.Format("Component {0}\\Channel {1}", component, channel);
            INode node;
            if (!Properties.TryGetNode(path, out node))
            {
                Properties.AddOrUpdateValue(path + "\\CHANNEL_NUMBER", channel.ToString());
            }
            var signal = new Signal(name, new Pin(string.Format("{0}.{1}.{2}", component, channel, pinType), pinType));
            signals.Add(new KeyValuePair<string, Signal>(path, signal));
            return signal;
        }

        protected override HardwareObject Copy(ModulePosition position, INode properties)
        {
            var copy = new IONode(Name, position, properties, InventoryData);
            copy.signals.AddRange(signals.Select(s => new KeyValuePair<string, Signal>(s.Key, new Signal(s.Value.Name, s.Value.Pin))));
            return copy;
        }

        private class Component : IIOComponent
        {
            private readonly IONode owner;
            private readonly INode node;

            public Component(IONode owner, INode node)
            {
                this.owner = owner;
                this.node = node;
            }

            public IEnumerable<IIOChannel> Channels =>
                node.Nodes.Where(n => n.Name.StartsWith("Channel ")).Select(n => new Channel(owner, node.Name + "\\" + n.Name, n)).ToList();
        }

        private class Channel : IIOChannel
        {
            private readonly IONode owner;
            private readonly string path;

            public Channel(IONode owner, string path, INode properties)
            {
                this.owner = owner;
                this.path = path;
                Properties = properties;
                ChannelNumber = uint.Parse(properties.Name.Substring("Channel ".Length));
            }

            public uint ChannelNumber { get; }
            public INode Properties { get; }
            public IHardwareObject Parent => owner;
            public IEnumerable<ISignal> Signals => owner.signals.Where(s => s.Key == path).Select(s => s.Value).ToList();
            public ISignal GetSignal(Pin pin) => Signals.FirstOrDefault(s => s.Pin == pin);
        }
    }

    public class Connector : HardwareObject, IConnector, IConnectorPinCreator
    {
        private readonly List<KeyValuePair<SignalPosition, Signal>> pins = new List<KeyValuePair<SignalPosition, Signal>>();

        public Connector(string name, ModulePosition position, INode properties)
            : base(name, position, properties, null)
        {
        }

        public override IEnumerable<ISignal> SignalPins => pins.Select(p => p.Value).ToList();

        public IConnectorPinCreator GetConnectorPinCreator() => this;

        /// <summary>Adds a pin; a pin already at that position is kept.</summary>
        public void AddSignal(string name, SignalPosition position)
        {
            if (GetSignal(position) == null)
            {
                pins.Add(new KeyValuePair<SignalPosition, Signal>(position, new Signal(name, new Pin(name, "Connector"))));
            }
        }

        public ISignal GetSignal(SignalPosition position) => pins.Where(p => p.Key.Equals(position)).Select(p => p.Value).FirstOrDefault();

        protected override HardwareObject Copy(ModulePosition position, INode properties)
        {
            return new Connector(Name, position, properties);
        }
    }
}
