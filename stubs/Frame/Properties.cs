// Stand-in for the host framework (HWSystem.Frame, DataStorage, DataModelActions): properties as a
// tree of nodes and values addressed with backslash paths. A value change is checked by the
// validators of the owner's topology and then handed to its data event handlers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using torneTec.HostCoreServer.DataModelActions;
using torneTec.HostCoreServer.HWSystem.DataStorage;

namespace torneTec.HostCoreServer.HWSystem.Frame
{
    public interface IHardwareDescription
    {
    }

    public interface IValue
    {
        string Name { get; }
        object Value { get; }
        string Unit { get; }
        IHardwareDescription HardwareDescription { get; set; }

        /// <summary>Sets the value; false when a check refused it.</summary>
        bool SetValue(object value);
    }

    public interface INode
    {
        string Name { get; }
        IEnumerable<IValue> Values { get; }
        IEnumerable<INode> Nodes { get; }
        bool Contains(string path);
        IValue Get(string path);
        IValue GetValue(string path);
        bool TryGetValue(string path, out IValue value);
        bool TryGetNode(string path, out INode node);
        IValue AddOrUpdateValue(string path, object value);
        IValue AddOrUpdateValue(string path, object value, string unit);
    }

    public class PropertyValue : IDataModelValue, IConsistentValue, IWorkingValue
    {
        internal PropertyValue(PropertyNode parent, string name, object value, string unit)
        {
            Parent = parent;
            Name = name;
            Value = value;
            Unit = unit;
        }

        public string Name { get; }
        public object Value { get; private set; }
        public string Unit { get; private set; }
        public IHardwareDescription HardwareDescription { get; set; }
        public IRange Range { get; set; }
        public bool Enabled { get; set; } = true;
        public bool ReadOnly { get; set; }
        public PropertyNode Parent { get; }
        public IConsistentValue ConsistentValue => this;
        IConsistentNode IConsistentElement.Parent => Parent;
        IWorkingNode IWorkingElement.Parent => Parent;

        public event EventHandler<ActionEventArgs> ActionEvent;

        public bool SetValue(object value)
        {
            if (Equals(Value, value))
            {
                return true;
            }
            if (Range != null && !Range.Contains(value))
            {
                return false;
            }
            var owner = Parent.Root.Owner;
            var broker = owner?.HWTopology?.DataEventBroker as DataEventBroker;
            if (broker != null && !broker.Validate(new Change(owner, Path, Value, value)))
            {
                return false;
            }
            var old = Value;
            Value = value;
            PropertyNode.Raise(ActionEvent, this, ActionTarget.ValueCheckPassed1, new Level2CheckPassedActionEventArgs(value));
            broker?.Notify(this, old);
            return true;
        }

        internal void SetUnit(string unit)
        {
            Unit = unit ?? Unit;
        }

        /// <summary>The path from the owner's property root.</summary>
        public string Path => Parent.Path.Length == 0 ? Name : Parent.Path + "\\" + Name;

        internal PropertyValue Copy(PropertyNode parent)
        {
            return new PropertyValue(parent, Name, Value, Unit)
            {
                HardwareDescription = HardwareDescription,
                Range = Range,
                Enabled = Enabled,
                ReadOnly = ReadOnly
            };
        }

        public override string ToString() => Name + " = " + Value;
    }

    public class PropertyNode : IDataModelNode, IConsistentNode, IConsistentElementAccess, IWorkingNode, ICloneable
    {
        private readonly List<object> children = new List<object>();

        public PropertyNode(string name) : this(name, null)
        {
        }

        private PropertyNode(string name, PropertyNode parent)
        {
            Name = name;
            Parent = parent;
        }

        public string Name { get; private set; }
        public PropertyNode Parent { get; }
        IConsistentNode IConsistentElement.Parent => Parent;
        IWorkingNode IWorkingElement.Parent => Parent;
        public IConsistentNode ConsistentNode => this;

        /// <summary>The hardware object whose property root this is.</summary>
        public IHardwareObject Owner { get; set; }

        public PropertyNode Root => Parent == null ? this : Parent.Root;
        public string Path => Parent == null ? "" : Parent.Path.Length == 0 ? Name : Parent.Path + "\\" + Name;

        public IEnumerable<IValue> Values => children.OfType<PropertyValue>().ToList();
        public IEnumerable<INode> Nodes => children.OfType<PropertyNode>().ToList();

        public event EventHandler<ActionEventArgs> ActionEvent;

        public void SetName(string name)
        {
            Name = name;
        }

        public bool Contains(string path) => Find(path) != null;

        public IValue Get(string path) => Find(path) as IValue;

        public IValue GetValue(string path)
        {
            return Get(path) ?? throw new KeyNotFoundException(path);
        }

        public bool TryGetValue(string path, out IValue value)
        {
            value = Get(path);
            return value != null;
        }

        public bool TryGetValue(string name, out IWorkingValue value)
        {
            value = Get(name) as IWorkingValue;
            return value != null;
        }

        public bool TryGetNode(string path, out INode node)
        {
            node = Find(path) as INode;
            return node != null;
        }

        public IValue AddOrUpdateValue(string path, object value) => AddOrUpdateValue(path, value, null);

        public IValue AddOrUpdateValue(string path, object value, string unit)
        {
            var parts = Split(path);
            var node = this;
            foreach (var part in parts.Take(parts.Length - 1))
            {
                node = node.Child(part) as PropertyNode ?? node.Add(new PropertyNode(part, node));
            }
            var existing = node.Child(parts.Last()) as PropertyValue;
            if (existing != null)
            {
                existing.SetUnit(unit);
                existing.SetValue(value);
                return existing;
            }
            return node.Add(new PropertyValue(node, parts.Last(), value, unit));
        }

        public object Clone() => Copy(null);

        private PropertyNode Copy(PropertyNode parent)
        {
            var copy = new PropertyNode(Name, parent);
            foreach (var child in children)
            {
                copy.children.Add(child is PropertyNode node ? (object)node.Copy(copy) : ((PropertyValue)child).Copy(copy));
            }
            return copy;
        }

        private T Add<T>(T child)
        {
            children.Add(child);
            Raise(ActionEvent, this, ActionTarget.ChildAdd, new ActionEventArgs());
            return child;
        }

        private object Child(string name)
        {
            return children.FirstOrDefault(c => (c as PropertyNode)?.Name == name || (c as PropertyValue)?.Name == name);
        }

        private object Find(string path)
        {
            object current = this;
            foreach (var part in Split(path))
            {
                current = (current as PropertyNode)?.Child(part);
            }
            return current;
        }

        private static string[] Split(string path) => path.Split('\\', '/');

        /// <summary>Calls the handlers whose <see cref="ActionAttribute"/> names the target, or that carry none.</summary>
        internal static void Raise(EventHandler<ActionEventArgs> handlers, object sender, ActionTarget target, ActionEventArgs args)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (EventHandler<ActionEventArgs> handler in handlers.GetInvocationList())
            {
                var attribute = handler.Method.GetCustomAttribute<ActionAttribute>();
                if (attribute == null || attribute.Target == target)
                {
                    handler(sender, args);
                }
            }
        }

        public IEnumerator<IWorkingElement> GetEnumerator() => children.Cast<IWorkingElement>().ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => Path;
    }
}

namespace torneTec.HostCoreServer.HWSystem.DataStorage
{
    using torneTec.HostCoreServer.HWSystem.Frame;

    public interface IRange
    {
        IEnumerable<object> Items { get; }
        bool Contains(object value);
    }

    /// <summary>A range of allowed values; a value is in it when it equals one item after conversion to the item type.</summary>
    public class ItemRange<T> : IRange
    {
        private readonly List<T> items;

        public ItemRange(IEnumerable<T> items)
        {
            this.items = items.ToList();
        }

        public IEnumerable<object> Items => items.Cast<object>();

        public bool Contains(object value)
        {
            try
            {
                return items.Contains((T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override string ToString() => "{" + string.Join(", ", items) + "}";
    }

    public interface IConsistentElement
    {
        string Name { get; }
        IConsistentNode Parent { get; }
        event EventHandler<ActionEventArgs> ActionEvent;
    }

    public interface IConsistentValue : IConsistentElement
    {
        object Value { get; }
        IRange Range { get; set; }
        bool Enabled { get; set; }
    }

    public interface IConsistentNode : IConsistentElement
    {
        IValue GetValue(string path);
    }

    public interface IConsistentElementAccess
    {
        void SetName(string name);
    }

    public interface IDataModelValue : IValue
    {
        IConsistentValue ConsistentValue { get; }
    }

    public interface IDataModelNode : INode
    {
        IConsistentNode ConsistentNode { get; }
    }

    public interface IWorkingElement
    {
        string Name { get; }
        IWorkingNode Parent { get; }
    }

    public interface IWorkingValue : IWorkingElement
    {
        object Value { get; }
        bool ReadOnly { get; set; }
    }

    public interface IWorkingNode : IWorkingElement, IEnumerable<IWorkingElement>
    {
        bool TryGetValue(string name, out IWorkingValue value);
    }
}

namespace torneTec.HostCoreServer.DataModelActions
{
    public enum ActionTarget
    {
        ChildAdd,
        ValueCheckPassed1
    }

    /// <summary>Names the action on which an action event handler is called.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : Attribute
    {
        public ActionAttribute(ActionTarget target)
        {
            Target = target;
        }

        public ActionTarget Target { get; }
    }

    public class ActionEventArgs : EventArgs
    {
    }

    public class Level2CheckPassedActionEventArgs : ActionEventArgs
    {
        public Level2CheckPassedActionEventArgs(object newValue)
        {
            NewValue = newValue;
        }

        public object NewValue { get; }
    }
}
