// The host's part of the start: finds the plug-in's serializer, comparer and entry classes by their
// attributes and hands them topology files and device files.
using System;
using System.IO;
using System.Linq;
using System.Xml;
using torneTec.HostCoreServer.AssemblyLoad;
using torneTec.HostCoreServer.HardwareDeviceAccess;
using torneTec.HostCoreServer.HWSystem.Browser;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Hil;
using torneTec.HostCoreServer.HWSystem.Hil.Hardware;
using torneTec.HostCoreServer.HWSystem.Hil.Interfaces;
using torneTec.HostCoreServer.HWSystem.Serialization;

public static class Host
{
    static Host()
    {
        // The host loads its plug-in.
        typeof(SystemPlugin).Assembly.GetTypes();
    }

    /// <summary>Reads a topology file with the serializer registered for its system and initializes it.</summary>
    public static ITopology Open(string file)
    {
        var doc = new XmlDocument();
        doc.Load(file);
        var topology = Serializer(doc.DocumentElement.GetAttribute("System")).Deserialize(file);
        topology.InitializeStructure();
        return topology;
    }

    public static void Save(ITopology topology, string file)
    {
        ((ISerializer)Serializer(((Topology)topology).System)).Serialize(topology, file);
    }

    public static IDeserializer Serializer(string system)
    {
        var type = AssemblyLoader.FindTypes<SerializerAttribute>(a => a.Name == system).First();
        return (IDeserializer)Activator.CreateInstance(type);
    }

    /// <summary>Connects the plug-in to a copy of the device file, so that the file itself stays as it is, and syncs the names.</summary>
    public static DeviceHandle Connect(string device)
    {
        var copy = Path.Combine(Path.GetTempPath(), "smarthil-" + Guid.NewGuid().ToString("N") + ".xml");
        File.Copy(device, copy);
        var handle = new DeviceHandle(copy);
        new SystemPlugin(handle);
        var topology = (ITopology)handle.Device ?? throw new InvalidOperationException("The plug-in built no topology for " + device);
        ((HardwareAccess)topology.HardwareAccess).Sync();
        return handle;
    }

    /// <summary>The comparer whose attribute names the system and context; without a context, the one that names none.</summary>
    public static ModulePositionCompare Comparer(string system, string context)
    {
        var type = AssemblyLoader.FindTypes<ModulePositionCompareAttribute>(a => a.Context == context && (a.System == null || a.System == system))
            .OrderBy(t => t.GetCustomAttributes(typeof(ModulePositionCompareAttribute), false).Cast<ModulePositionCompareAttribute>().Any(a => a.System == null))
            .First();
        return (ModulePositionCompare)Activator.CreateInstance(type);
    }

    /// <summary>The positions of a topology's objects and of the channels of its IO nodes.</summary>
    public static ModulePosition[] Positions(ITopology topology)
    {
        return topology.GetElements().Select(e => e.ModulePosition)
            .Concat(topology.GetElements("IONode").OfType<IIONode>().SelectMany(n => n.Components.SelectMany(c => c.Channels)
                .Select(c => IOChannelAdapter.MakeModulePosition(n.ModulePosition, c.ChannelNumber))))
            .ToArray();
    }

    /// <summary>Puts a library object into the topology's first unit at the slot, runs its init tasks and the editing update, and routes again.</summary>
    public static IHardwareObject Insert(ITopology topology, IHardwareObject board, uint slot)
    {
        var unit = topology.GetElements("Unit").First().ModulePosition;
        var template = board.ModulePosition;
        var position = (ModulePosition)Activator.CreateInstance(template.GetType(), unit.System, unit.Rack, unit.Layer, template.Board, slot,
            template.DSNumber, template.ModuleType, template.Channel);
        foreach (var property in position.GetType().GetProperties().Where(p => p.CanWrite && p.DeclaringType == unit.GetType()))
        {
            property.SetValue(position, property.GetValue(unit));
        }
        var inserted = ((IHWObjectCloneable)board).Clone(position, topology);
        foreach (var task in Topology.InitTasks.Take(3).Concat(new[] { "Editing.Update" }))
        {
            ((IRunTask)inserted).Run(task);
        }
        foreach (var element in topology.GetElements())
        {
            ((IRunTask)element).Run(element.ModulePosition.ModuleType == "CON" ? "Init.InitModule" : "Undo.Init.Routing");
        }
        foreach (var element in topology.GetElements("Unit"))
        {
            ((IRunTask)element).Run("Init.Routing");
        }
        return inserted;
    }
}
