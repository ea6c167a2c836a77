// The start: a short console program that does the host's part and no more. It reads topology files
// with the serializer registered for their system, connects device files through the device
// stand-in, hands them to the plug-in's entry classes and prints what comes back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using torneTec.Common.MessageHandler;
using torneTec.HostCoreServer.AssemblyLoad;
using torneTec.HostCoreServer.DeviceListProvider;
using torneTec.HostCoreServer.HardwareDeviceAccess;
using torneTec.HostCoreServer.HWSystem.Browser;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Output;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Traverse;
using torneTec.HostCoreServer.HWSystem.DataStorage;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Hil;
using torneTec.HostCoreServer.HWSystem.Hil.Hardware;
using torneTec.HostCoreServer.HWSystem.HWLib.SmartHil;
using torneTec.HostCoreServer.HWSystem.Messages;
using torneTec.HostCoreServer.HWSystem.Serialization;

public static class Program
{
    public static int Main(string[] args)
    {
        // Every message submitted during the run is echoed to the console, so messages raised
        // inside the plug-in appear among the command's own output.
        MessageFactory.MessageManager.Submitted += message => Console.WriteLine("MESSAGE " + message);
        try
        {
            // With no arguments FirstOrDefault yields null; no case matches, and control falls
            // through to the usage text with exit code 2, as it does for an unknown command.
            switch (args.FirstOrDefault())
            {
                case "open":
                    Print(Host.Open(args[1]));
                    return 0;
                case "save":
                    // The topology is read and written back through the serializer registered for
                    // its system, so the output is a round trip of the input.
                    Host.Save(Host.Open(args[1]), args[2]);
                    Console.WriteLine("Saved " + args[2]);
                    return 0;
                case "library":
                    foreach (var element in new HilHWLib().GetAllElements())
                    {
                        Print(element);
                    }
                    return 0;
                case "connect":
                    Connect(args[1]);
                    return 0;
                case "set":
                    Set(args[1], args[2], args[3], args[4]);
                    return 0;
                case "change":
                    Change(args[1], args[2]);
                    return 0;
                case "check":
                    // Every argument after the two files is an address to select; with none, an
                    // empty list is passed.
                    Check(args[1], args[2], args.Skip(3).ToList());
                    return 0;
                case "tree":
                    // Context and channel are optional: ElementAtOrDefault gives null when they
                    // are absent instead of throwing.
                    Tree(args[1], args[2], args.ElementAtOrDefault(3), args.ElementAtOrDefault(4));
                    return 0;
                case "insert":
                    // A non-numeric DS number or slot throws FormatException, which is reported as
                    // an error with exit code 1, not as usage.
                    Insert(args[1], uint.Parse(args[2]), uint.Parse(args[3]), args[4]);
                    return 0;
            }
        }
        catch (Exception e) when (!(e is IndexOutOfRangeException))
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
        catch (IndexOutOfRangeException)
        {
        }
        Console.Error.WriteLine("usage: open FILE | save FILE OUT | library | connect DEVICE | set DEVICE OBJECT PATH VALUE"
            + " | change DEVICE NEWDEVICE | check REF NEW ADDRESS... | tree FILE SYSTEM [CONTEXT [CHANNEL]] | insert FILE DSNUMBER SLOT OUT");
        return 2;
    }

    private static ITopology Connect(string device)
    {
        // Host.Connect works on a temporary copy, so the device parameters printed afterwards show
        // the state after the plug-in built the topology and synced names, while the input file is
        // untouched.
        var handle = Host.Connect(device);
        var topology = (ITopology)handle.Device;
        Print(topology);
        PrintDevice(handle);
        return topology;
    }

    private static void Set(string device, string objectName, string path, string value)
    {
        var handle = Host.Connect(device);
        var topology = (ITopology)handle.Device;
        // First throws when no object has this name, which ends in exit code 1.
        var element = topology.GetElements().First(e => e.Name == objectName);
        var property = element.Properties.GetValue(path);
        // The text is converted to the runtime type of the current value using the invariant
        // culture; "2.5" becomes the double 2.5 when the current value is a double. A null current
        // value leaves the text as a string.
        var typed = property.Value == null ? value : Convert.ChangeType(value, property.Value.GetType(), System.Globalization.CultureInfo.InvariantCulture);
        // The result of SetValue is reported as taken or refused; the printouts that follow show
        // whether the change reached the device memory.
        Console.WriteLine("Set {0} {1} = {2}: {3}", objectName, path, value, property.SetValue(typed) ? "taken" : "refused");
        Print(topology);
        PrintDevice(handle);
    }

    private static void Change(string device, string newDevice)
    {
        var handle = Host.Connect(device);
        var topology = (ITopology)handle.Device;
        var access = (HardwareAccess)topology.HardwareAccess;
        // The handlers are attached before ChangeInventory so that any event it raises is printed.
        access.TopologyChanged += (sender, e) => Console.WriteLine("TopologyChanged fired");
        access.Disconnected += (sender, e) => Console.WriteLine("Disconnected fired");
        handle.ChangeInventory(newDevice);
        Print(topology);
        PrintDevice(handle);
        // Runs after the printouts, so the last line shows how the access reports the device
        // becoming inaccessible.
        handle.BecomeInaccessible();
        Console.WriteLine("Hardware access denied: " + access.HardwareAccessDenied);
    }

    private static void Check(string reference, string compare, ICollection<string> addresses)
    {
        var referenceTopology = Host.Open(reference);
        var compareTopology = Host.Open(compare);
        // The download check reports its differences to PrintingComparer and returns the flags and
        // channel lists printed below.
        var result = new torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Download.CompatibilityCheck()
            .Check(referenceTopology, compareTopology, addresses, new PrintingComparer());
        // The structural compare returns a result tree; null is printed as no difference, and
        // Boards yields nothing for it.
        var diff = new torneTec.HostCoreServer.HWSystem.CompatibilityCheck.CompatibilityCheck().Compare(referenceTopology, compareTopology, addresses);
        Console.WriteLine("Diff:");
        Console.WriteLine(diff == null ? "(no difference)" : diff.ToString());
        Console.WriteLine("Incompatible: " + result.Incompatible);
        Console.WriteLine("Patching needed: " + result.IsPatchingNeeded);
        Console.WriteLine("Missing channels: " + string.Join(" | ", result.MissingChannels));
        Console.WriteLine("Output pins changed: {0}: {1}", result.HasOutputPinsChanged, string.Join(" | ", result.ChannelsWithChangedPins));
        Console.WriteLine("Internal load changed: {0}: {1}", result.HasInternalLoadChanged, string.Join(" | ", result.ChannelsWithChangedInternalLoad));
        Console.WriteLine("Changed addresses: " + string.Join(" | ", result.ChannelsWithChangedAddress.Select(a => a.Key + " => " + a.Value)));
        foreach (var board in Boards(diff))
        {
            Console.WriteLine("Board " + board.Name + ":");
            Printer.Print(board);
        }
    }

    private static IEnumerable<IBoardResult> Boards(IHWObjectResult result)
    {
        if (result == null)
        {
            return Enumerable.Empty<IBoardResult>();
        }
        // Non-board nodes become null through the cast and are dropped. The walk then continues
        // into every child, so boards at any depth are listed, each before the boards nested under
        // it.
        return new[] { result as IBoardResult }.Where(b => b != null).Concat(result.Children.SelectMany(Boards));
    }

    private static void Tree(string file, string system, string context, string channel)
    {
        // Without a context only comparers whose attribute names no context match, and a comparer
        // naming the system is preferred over one naming none.
        var compare = Host.Comparer(system, context);
        Console.WriteLine("Comparer: " + compare.GetType().Name);
        var info = new CompareInfo(Host.Positions(Host.Open(file)));
        // Each module that the comparer gives no parent is printed as the root of its own tree.
        foreach (var root in info.Modules.Where(m => compare.GetParent(m, info) == null))
        {
            PrintTree(compare, info, root, "", new List<ModulePosition>());
        }
        if (channel != null)
        {
            // The channel is given as layer, slot and channel number: "1,3,7" selects the
            // IOChannel at layer 1, slot 3, channel 7. Fewer than three numbers throws
            // IndexOutOfRangeException and leads to the usage text.
            var numbers = channel.Split(',').Select(uint.Parse).ToArray();
            var position = info.Modules.First(m => m.ModuleType == "IOChannel" && m.Layer == numbers[0] && m.Slot == numbers[1] && m.Channel == numbers[2]);
            Console.WriteLine("Complete tree part of " + position + ":");
            foreach (var part in compare.GetCompleteTreePart(position, info))
            {
                Console.WriteLine("  " + part);
            }
        }
    }

    private static void PrintTree(ModulePositionCompare compare, CompareInfo info, ModulePosition position, string indent, List<ModulePosition> seen)
    {
        Console.WriteLine(indent + position);
        seen.Add(position);
        // The Where is evaluated lazily as the loop runs, so a child already printed in an earlier
        // sibling's subtree is skipped. The seen list also stops a cycle in the comparer's
        // relations from recursing without end.
        foreach (var child in compare.GetDirectSubelements(position, info).Where(c => !seen.Contains(c)))
        {
            PrintTree(compare, info, child, indent + "  ", seen);
        }
    }

    private static void Insert(string file, uint dsNumber, uint slot, string output)
    {
        var topology = Host.Open(file);
        // The library element is chosen by DS number; First throws when the library has none with
        // that number.
        var board = new HilHWLib().GetAllElements().First(e => e.DSNumber == dsNumber);
        var inserted = Host.Insert(topology, board, slot);
        Print(inserted);
        // The whole modified topology is written to the output path, and the input file stays as
        // it was.
        Host.Save(topology, output);
        Console.WriteLine("Saved " + output);
    }

    private static void Print(ITopology topology)
    {
        Console.WriteLine("Topology " + topology.Name);
        foreach (var element in topology.GetElements())
        {
            Print(element);
        }
    }

    private static void Print(IHardwareObject element)
    {
        Console.WriteLine("{0} [{1} DS{2}] {3}", element.Name, element.ModulePosition.ModuleType, element.DSNumber, element.ModulePosition);
        PrintValues(element.Properties);
        foreach (var key in new[] { "Wiring", "InternalWiring" }.Where(k => element.GetInventoryData(k) != null))
        {
            // Counts lines by splitting on newlines, so "a\nb\n" counts as 3.
            Console.WriteLine("  inventory data {0}: {1} lines", key, element.GetInventoryData(key).ToString().Split('\n').Length);
        }
        // Signals without connections are hidden, except on IO nodes, where every signal is
        // listed.
        foreach (var signal in element.SignalPins.Where(s => s.Connected.Length > 0 || element is IIONode))
        {
            Console.WriteLine("  signal {0} {1} -> {2}", signal.Name, signal.Pin, string.Join(", ", signal.Connected.Select(c => c.Name)));
        }
        if (element is IConnector)
        {
            Console.WriteLine("  connector pins: " + string.Join(" ", element.SignalPins.Select(s => s.Name)));
        }
    }

    private static void PrintValues(INode node)
    {
        // Values of each node are printed before its child nodes, depth first.
        foreach (PropertyValue value in node.Values)
        {
            Console.WriteLine("  {0} = {1}{2}{3}{4}", value.Path, value.Value, value.ReadOnly ? " [read-only]" : "",
                value.Enabled ? "" : " [disabled]", value.Range == null ? "" : " range " + value.Range);
        }
        foreach (var child in node.Nodes)
        {
            PrintValues(child);
        }
    }

    private static void PrintDevice(DeviceHandle handle)
    {
        Console.WriteLine("Device parameters:");
        foreach (XmlElement value in handle.ReadMemory().SelectNodes("//VALUE"))
        {
            // Each VALUE element is printed with its parent's path; multi-line values such as
            // wiring show only their first line.
            Console.WriteLine("  {0} = {1}", Address((XmlElement)value.ParentNode), value.InnerText.Split('\n')[0]);
        }
    }

    private static string Address(XmlElement element)
    {
        var name = element.Name + (element.HasAttribute("INDEX") ? "[" + element.GetAttribute("INDEX") + "]" : "");
        // The recursion stops at the document element, whose parent is the XmlDocument rather than
        // an element; this gives paths such as INVENTORY/UNIT[1]/MODULE[2]/GAIN.
        return element.ParentNode is XmlElement parent ? Address(parent) + "/" + name : name;
    }

    /// <summary>The host's comparer: prints every difference it is given.</summary>
    private class PrintingComparer : ITopologyComparer
    {
        public void AddDifference(string name, params object[] parameters)
        {
            // Only parameters that are BaseMessage instances are printed; the message's parameters
            // are shown when it has no text.
            foreach (var message in parameters.OfType<BaseMessage>())
            {
                Console.WriteLine("COMPARER {0}: {1} {2}/{3}/{4} {5}", name, message.Severity, message.MainModuleNumber, message.SubModuleNumber,
                    message.MessageCode, message.Text ?? string.Join(" | ", message.Parameters));
            }
        }

        /// <summary>
        /// The open and close callbacks do nothing; only the differences themselves are printed.
        /// </summary>
        public void CloseMatch(string elementId) { }
        public void CloseMissing(string elementId) { }
        public void OpenMatch(string elementId) { }
        public void OpenMissing(string elementId) { }
    }
}
