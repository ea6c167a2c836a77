/*
 * Finds the example data folder by climbing from the test binaries to the directory that holds the
 * solution file, and points the plug-in's installation-folder environment variable at it. It also
 * offers helpers that find elements by name, read property values, render pin connections and
 * capture submitted messages. Parallel test runs are switched off for the assembly because
 * Messages subscribes to a shared message manager and the environment variable applies to the
 * whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.Common.MessageHandler;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Messages;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The example's committed inputs, and the messages the plug-in submits while a test runs.</summary>
public static class TestData
{
    public static readonly string Folder;

    static TestData()
    {
        var root = AppContext.BaseDirectory;
        // The search climbs one directory per pass; if no ancestor holds the solution file,
        // GetDirectoryName finally returns null and Path.Combine throws.
        while (!System.IO.File.Exists(Path.Combine(root, "SmartHil.slnx")))
        {
            // BaseDirectory ends with a separator, and trimming it makes GetDirectoryName return
            // the parent rather than the same folder.
            root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
        }
        Folder = Path.Combine(root, "example", "data");
        Environment.SetEnvironmentVariable("SMARTHIL_INSTALLATION_DIR", Folder);
    }

    /// <summary>The installation folder is set before any test touches the plug-in.</summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Initialize()
    {
        // Reading Folder runs the static constructor first, so the variable is set by whichever
        // runs first.
        Environment.SetEnvironmentVariable("SMARTHIL_INSTALLATION_DIR", Folder);
    }

    public static string File(string name) => Path.Combine(Folder, name);

    /// <summary>Runs the action and returns the texts of the messages submitted meanwhile.</summary>
    public static List<string> Messages(Action action)
    {
        var messages = new List<string>();
        // A message without text is recorded by its type name.
        Action<BaseMessage> record = m => messages.Add(m.Text ?? m.GetType().Name);
        MessageFactory.MessageManager.Submitted += record;
        try
        {
            action();
        }
        finally
        {
            // Unsubscribing in finally keeps the handler from recording later messages even when
            // the action throws.
            MessageFactory.MessageManager.Submitted -= record;
        }
        return messages;
    }

    /// <summary>
    /// Single throws when no element, or more than one element, has the name.
    /// </summary>
    public static IHardwareObject Element(this ITopology topology, string name) => topology.GetElements().Single(e => e.Name == name);

    public static object Value(this ITopology topology, string name, string path) => topology.Element(name).Properties.GetValue(path).Value;

    /// <summary>
    /// Several connections are joined with "+", and a pin without connections renders as
    /// "name&gt;".
    /// </summary>
    public static string[] Pins(this IHardwareObject element) =>
        element.SignalPins.Select(s => s.Name + ">" + string.Join("+", s.Connected.Select(c => c.Name))).ToArray();
}
