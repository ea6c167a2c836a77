// Stand-in for the host framework (HWSystem.Frame, Frame.Plugins, Frame.Builder): a topology that
// holds and finds its hardware objects, runs the plug-in's tasks, and the builder that fills it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using torneTec.HostCoreServer.AssemblyLoad;
using torneTec.HostCoreServer.HWSystem.Frame.Plugins;

namespace torneTec.HostCoreServer.HWSystem.Frame.Plugins
{
    public interface ITask
    {
        string FullName { get; }

        /// <summary>True when the task was executed externally.</summary>
        bool Execute();
    }

    public interface IPluginLoader
    {
        ICollection<ITask> GetPlugin(ModulePosition position);
        bool IsPluginInstalled(ModulePosition position);
    }
}

namespace torneTec.HostCoreServer.HWSystem.Frame
{
    public interface IHardwareAccess
    {
        void WriteToHardware(IHardwareObject position, IHardwareDescription memory);
    }

    public interface IHWObjectConfiguration
    {
    }

    public class ModulePositionsEventArgs : EventArgs
    {
    }

    public class HardwareBusyEventArgs : EventArgs
    {
    }

    public interface IDelayUpdatable
    {
        void BeginUpdate();
        void EndUpdate();
    }

    public interface ITopologyDataEvents
    {
        event EventHandler TopologyChanged;
    }

    public interface ITopology
    {
        string Name { get; }
        IDataEventBroker DataEventBroker { get; }
        IHardwareAccess HardwareAccess { get; set; }
        IEnumerable<IHardwareObject> GetElements(string moduleType = null);
        IHardwareObject GetHWObject(ModulePosition position);
        void InitializeStructure();
    }

    public class Topology : ITopology, IDelayUpdatable
    {
        /// <summary>The init tasks, in the order the host runs them.</summary>
        public static readonly string[] InitTasks = { "Init.TranslatorDomain", "Init.Mounting", "Init.InitModule", "Init.Routing" };

        private readonly List<IHardwareObject> elements = new List<IHardwareObject>();
        private readonly DataEventBroker broker = new DataEventBroker();

        public Topology(string name, string system)
        {
            Name = name;
            System = system;
        }

        public string Name { get; }

        /// <summary>The system name that chooses the plug-in.</summary>
        public string System { get; }

        public IDataEventBroker DataEventBroker => broker;
        public IHardwareAccess HardwareAccess { get; set; }

        public IEnumerable<IHardwareObject> GetElements(string moduleType = null)
        {
            return elements.Where(e => moduleType == null || e.ModulePosition.ModuleType == moduleType).ToList();
        }

        public IHardwareObject GetHWObject(ModulePosition position)
        {
            return elements.FirstOrDefault(e => e.ModulePosition.Equals(position));
        }

        public void InitializeStructure()
        {
            foreach (var task in InitTasks)
            {
                foreach (var element in GetElements())
                {
                    ((IRunTask)element).Run(task);
                }
            }
        }

        public void BeginUpdate() => broker.BeginUpdate();

        public void EndUpdate() => broker.EndUpdate();

        internal void Add(IHardwareObject element)
        {
            ((HardwareObject)element).HWTopology = this;
            elements.Add(element);
        }

        internal void Remove(ModulePosition position)
        {
            elements.RemoveAll(e => e.ModulePosition.Equals(position));
        }

        /// <summary>The plug-in loader found for each system name, so that the loaded assemblies are searched once.</summary>
        private static readonly Dictionary<string, Type> LoaderTypes = new Dictionary<string, Type>();

        /// <summary>
        /// Asks the plug-in loader registered for the system for the object's tasks, fills their
        /// parameters and executes those with the given full name.
        /// </summary>
        internal static void RunTasks(HardwareObject element, string name)
        {
            var system = (element.HWTopology as Topology)?.System ?? element.ModulePosition.Type;
            Type loaderType;
            if (!LoaderTypes.TryGetValue(system, out loaderType))
            {
                loaderType = AssemblyLoader.FindTypes<PluginLoaderAttribute>(a => a.Name == system).FirstOrDefault();
                if (loaderType == null)
                {
                    return;
                }
                LoaderTypes[system] = loaderType;
            }
            var loader = (IPluginLoader)Activator.CreateInstance(loaderType);
            var broker = (element.HWTopology as Topology)?.broker;
            foreach (var task in loader.GetPlugin(element.ModulePosition).Where(t => t.FullName == name))
            {
                FillParameters(task, element);
                if (broker != null)
                {
                    broker.RunningTasks++;
                }
                try
                {
                    task.Execute();
                }
                finally
                {
                    if (broker != null)
                    {
                        broker.RunningTasks--;
                    }
                }
            }
        }

        private static void FillParameters(ITask task, HardwareObject element)
        {
            foreach (var property in task.GetType().GetProperties().Where(p => p.CanWrite))
            {
                var parameter = property.GetCustomAttribute<ParameterAttribute>();
                object value = null;
                if (parameter?.Name == "HardwareObject")
                {
                    value = typeof(ITopology).IsAssignableFrom(property.PropertyType) ? (object)element.HWTopology : element;
                }
                else if (parameter?.Name == "Properties")
                {
                    value = element.Properties;
                }
                if (value != null && property.PropertyType.IsInstanceOfType(value))
                {
                    property.SetValue(task, value);
                }
            }
        }
    }
}

namespace torneTec.HostCoreServer.HWSystem.Frame.Builder
{
    public interface ITopologyBuilder
    {
        ITopology Topology { get; }
        void SetTopology(ITopology topology);
        IHardwareObject CreateHardwareObject(string name, ModulePosition position, INode properties, IDictionary<string, object> inventory = null);
        IHardwareObject CreateRack(string name, ModulePosition position, INode properties);
        IHardwareObject CreateIONode(string name, ModulePosition position, INode properties, IDictionary<string, object> inventory = null);
        IHardwareObject CreateConnector(string name, ModulePosition position, INode properties);
        ISignal AddSignal(IIONode node, uint component, uint channel, string name, string pinType);
        void Remove(ModulePosition position);
    }

    public class TopologyBuilder : ITopologyBuilder
    {
        private Topology topology;

        public ITopology Topology => topology;

        public void SetTopology(ITopology topology)
        {
            this.topology = (Topology)topology;
        }

        public IHardwareObject CreateHardwareObject(string name, ModulePosition position, INode properties, IDictionary<string, object> inventory = null)
        {
            return Add(new HardwareObject(name, position, properties, inventory));
        }

        public IHardwareObject CreateRack(string name, ModulePosition position, INode properties)
        {
            return Add(new HardwareObject(name, position, properties, null));
        }

        public IHardwareObject CreateIONode(string name, ModulePosition position, INode properties, IDictionary<string, object> inventory = null)
        {
            return Add(new IONode(name, position, properties, inventory));
        }

        public IHardwareObject CreateConnector(string name, ModulePosition position, INode properties)
        {
            return Add(new Connector(name, position, properties));
        }

        public ISignal AddSignal(IIONode node, uint component, uint channel, string name, string pinType)
        {
            return ((IONode)node).AddSignal(component, channel, name, pinType);
        }

        public void Remove(ModulePosition position)
        {
            topology.Remove(position);
        }

        private IHardwareObject Add(HardwareObject element)
        {
            topology.Add(element);
            return element;
        }
    }
}
