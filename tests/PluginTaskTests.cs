/*
 * Tests the tasks the plug-in runs on hardware objects: translator metadata, connector pins and
 * routing from internal wiring, power-supply ranges and read-only switching, harness names,
 * address updates on editing, name changes made on routers, and default-wiring migration. Build
 * assembles small topologies in memory through TopologyBuilder. Other tests open bench.xml or
 * connect to device.xml from the example data. Tasks start either through InitializeStructure or
 * by name through IRunTask.Run on a single element.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer.HWSystem.DataStorage;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Frame.Builder;
using torneTec.HostCoreServer.HWSystem.Hil.Interfaces;
using torneTec.HostCoreServer.HWSystem.Hil.Plugin;
using torneTec.HostCoreServer.HWSystem.HWLib.SmartHil;
using Xunit;

public class PluginTaskTests
{
    /// <summary>
    /// Each tuple becomes one object named after its type plus its DS number, so two tuples with
    /// the same type and DS number would make Element's Single lookup throw. All objects share
    /// system, rack and layer 1, and all have rack id "R" and unit id "U"; they differ only in
    /// slot, DS number and type.
    /// </summary>
    private static ITopology Build(params (string type, uint slot, uint ds, Dictionary<string, object> inventory, string[] values)[] objects)
    {
        var topology = new Topology("T", "SmartHil");
        var builder = new TopologyBuilder();
        builder.SetTopology(topology);
        foreach (var o in objects)
        {
            var properties = new PropertyNode(o.type);
            foreach (var value in o.values)
            {
                // A listed path is created beforehand with an empty string, which lets a test tell
                // whether a task keeps an existing value or overwrites it.
                properties.AddOrUpdateValue(value, "");
            }
            var position = new SmartHilId(1, 1, 1, 0, o.slot, o.ds, o.type, 0) { RackId = "R", UnitId = "U" };
            // Only the type "IONode" is created as an IO node; every other type, such as Rack,
            // Unit or IocNetRouter, becomes a plain hardware object.
            var element = o.type == "IONode" ? builder.CreateIONode(o.type + o.ds, position, properties, o.inventory) : builder.CreateHardwareObject(o.type + o.ds, position, properties, o.inventory);
        }
        return topology;
    }

    [Fact]
    public void TranslatorDomainIsSetUnlessAlreadyThere()
    {
        // The IO node starts with an empty translation domain and the angle unit with none, so the
        // assertions below separate keeping a value from setting one.
        var topology = Build(("IONode", 3, 2601, null, new[] { @"MetaInformation\Translator\TranslationDomain" }), ("AngleUnit", 4, 2690, null, new string[0]));
        topology.InitializeStructure();

        // The existing empty domain stays empty; only the angle unit, which had no domain, gets
        // "DS2690".
        Assert.Equal("", topology.Value("IONode2601", @"MetaInformation\Translator\TranslationDomain"));
        Assert.Equal("DS2690", topology.Value("AngleUnit2690", @"MetaInformation\Translator\TranslationDomain"));
        // Each resource file entry holds the suffix of its own name as its value, for example
        // ResourceFileDS2690AngleUnit holds DS2690AngleUnit.
        Assert.Equal("DS2690", topology.Value("AngleUnit2690", @"MetaInformation\Translator\ResourceFiles\ResourceFileDS2690"));
        Assert.Equal("DS2690AngleUnit", topology.Value("AngleUnit2690", @"MetaInformation\Translator\ResourceFiles\ResourceFileDS2690AngleUnit"));
        Assert.Equal("TypeATopology", topology.Value("AngleUnit2690", @"MetaInformation\Translator\ResourceFiles\ResourceFile"));
    }

    [Fact]
    public void ConnectorPinsAndRoutingFollowTheUnitsInternalWiring()
    {
        var topology = Host.Open(TestData.File("bench.xml"));

        // No internal wiring in the inventory: the unit's DS number chooses it (3: Standard, 1: IO_Unit1).
        Assert.Equal(48, topology.Element("Front 1").SignalPins.Count());
        Assert.Equal(32, topology.Element("Front 2").SignalPins.Count());
        // Pin names carry the board's slot: slot 3 gives S3P1, and the editing test shows slot 4
        // giving S4P1.
        Assert.Equal(new[] { "Ch1_High>S3P1", "Ch1_Low>S3P2", "Ch2_High>S3P3", "Ch2_Low>S3P4" }, topology.Element("DS2601 Slot 3").Pins());

        ((IRunTask)topology.Element("DS2601 Slot 3")).Run("Undo.Init.Routing");
        // After Undo.Init.Routing, none of the board's signal pins has a connection.
        Assert.All(topology.Element("DS2601 Slot 3").SignalPins, s => Assert.Empty(s.Connected));

        // Running RecalculateWiring twice shows the pass can be repeated: the second run must not
        // duplicate connections or front pins, so the pins and the count of 48 match the first
        // load.
        InitInternalWiringTask.RecalculateWiring(topology);
        InitInternalWiringTask.RecalculateWiring(topology);
        Assert.Equal(new[] { "Ch1_High>S3P1", "Ch1_Low>S3P2", "Ch2_High>S3P3", "Ch2_Low>S3P4" }, topology.Element("DS2601 Slot 3").Pins());
        Assert.Equal(48, topology.Element("Front 1").SignalPins.Count());
    }

    [Fact]
    public void InternalWiringOfTheInventoryChoosesConnectorPinsAndBoardWiringFallsBackToTheBuiltIn()
    {
        // Here the front pins come from the internal wiring in the inventory rather than from the
        // DS-number choice, so Front 1 holds exactly the eight named pins.
        var topology = (ITopology)Host.Connect(TestData.File("device.xml")).Device;

        Assert.Equal(new[] { "B01", "B02", "B03", "B04", "B11", "B12", "B13", "B14" }, topology.Element("Front 1").SignalPins.Select(s => s.Name));
        // The DS2907 outputs land on B11 and B12, both pins of that internal wiring.
        Assert.Equal(new[] { "Out1>B11", "Out2>B12" }, topology.Element("DS2907 Slot 5").Pins());
        // The DS2621's own wiring gives no connection, so its built-in wiring is used.
        Assert.Equal(new[] { "Out1>J2-1", "Out2>J2-2" }, topology.Element("DS2621 Slot 2").Pins());
    }

    [Fact]
    public void PowerSupplySettingsTakeOnlyZeroAndOneAndAreEnabledOnlyWithPiggyback()
    {
        var topology = Host.Open(TestData.File("bench.xml"));
        var enabled = topology.Element("DS2907 Slot 5").Properties.GetValue(@"Component 0\Channel 1\HARDWARE\CUSTOM_POWER_SUPPLY\PS_ENABLED");
        var rejection = topology.Element("DS2907 Slot 5").Properties.GetValue(@"Component 0\Channel 1\INTERNAL_LOAD_REJECTION");

        // SetValue reports through its return value whether the value was accepted; 2 lies outside
        // the 0 to 1 range of both settings.
        Assert.False(enabled.SetValue(2u));
        Assert.False(rejection.SetValue(2u));
        Assert.True(rejection.SetValue(1u));
        // POWER_SUPPLY\PS_MODEL is enabled on channel 1 but not on channel 2; per the test name,
        // this follows which channel carries a piggyback in bench.xml.
        Assert.True(((PropertyValue)topology.Element("DS2907 Slot 5").Properties.GetValue(@"Component 0\Channel 1\HARDWARE\POWER_SUPPLY\PS_MODEL")).Enabled);
        Assert.False(((PropertyValue)topology.Element("DS2907 Slot 5").Properties.GetValue(@"Component 0\Channel 2\HARDWARE\POWER_SUPPLY\PS_MODEL")).Enabled);
    }

    [Fact]
    public void PowerSupplyEnabledSwitchesTheSettingsReadOnlyAlsoWhenAChildIsAdded()
    {
        var node = Host.Open(TestData.File("bench.xml")).Element("DS2907 Slot 5").Properties;
        var model = (PropertyValue)node.GetValue(@"Component 0\Channel 1\HARDWARE\CUSTOM_POWER_SUPPLY\PS_MODEL");
        var enabled = node.GetValue(@"Component 0\Channel 1\HARDWARE\CUSTOM_POWER_SUPPLY\PS_ENABLED");

        // Setting PS_ENABLED to 0 makes that channel's CUSTOM_POWER_SUPPLY settings read-only,
        // here PS_MODEL and PS_CONTROL_RANGE, while the POWER_SUPPLY branch stays editable;
        // setting it to 1 reverses this.
        Assert.True(enabled.SetValue(0u));
        Assert.True(model.ReadOnly);
        Assert.True(((PropertyValue)node.GetValue(@"Component 0\Channel 1\HARDWARE\CUSTOM_POWER_SUPPLY\PS_CONTROL_RANGE")).ReadOnly);
        Assert.False(((PropertyValue)node.GetValue(@"Component 0\Channel 1\HARDWARE\POWER_SUPPLY\PS_MODEL")).ReadOnly);
        Assert.True(enabled.SetValue(1u));
        Assert.False(model.ReadOnly);

        // ReadOnly is forced by hand and a child is then added, which shows the read-only state is
        // recomputed from PS_ENABLED, still 1, when the node changes.
        model.ReadOnly = true;
        node.AddOrUpdateValue(@"Component 0\Channel 1\HARDWARE\CUSTOM_POWER_SUPPLY\PS_NOTE", "added");
        Assert.False(model.ReadOnly);
    }

    [Theory]
    [InlineData("#Name: Bench\n3,1;B01", "Bench")]
    [InlineData("3,1;B01", "Unknown internal harness")]
    [InlineData(null, "Undefined")]
    public void InternalWiringShowsTheHarnessNameAndOffersTheHarnessFiles(string harness, string shown)
    {
        // The shown name comes from a first line starting with "#Name:"; harness text without that
        // line shows "Unknown internal harness", and a null inventory value shows "Undefined".
        var inventory = new Dictionary<string, object> { { "InternalWiring", harness } };
        var topology = Build(("IONode", 3, 2601, inventory, new[] { @"Wiring\InternalWiring" }));
        ((IRunTask)topology.Element("IONode2601")).Run("Init.InitModule");

        var value = (PropertyValue)topology.Element("IONode2601").Properties.GetValue(@"Wiring\InternalWiring");
        Assert.Equal(shown, value.Value);
        // The range lists the harness files offered from the example data and is sorted first, so
        // their order doesn't affect the test.
        Assert.Equal(new object[] { "Bench", "Lab" }, value.Range.Items.OrderBy(x => x));
    }

    [Fact]
    public void EditingUpdateSetsSlotIocnetAddressesAndAngleChannelNumber()
    {
        var topology = Host.Open(TestData.File("bench.xml"));
        var library = new HilHWLib().GetAllElements();

        // The third argument is the slot: 4 for the board and 6 for the angle unit.
        var board = Host.Insert(topology, library.First(e => e.DSNumber == 2601), 4);
        var angle = Host.Insert(topology, library.First(e => e.DSNumber == 2690), 6);

        Assert.Equal(4u, board.Properties.GetValue(@"Info\Slot").Value);
        foreach (var path in new[] { @"Component 0\Channel 1\IOCNET_ADDRESS", @"Component 0\Channel 2\IOCNET\IOCNET_ADDRESS" })
        {
            Assert.Equal("0,{0},0", board.Properties.GetValue(path).Value);
        }
        // For the angle unit, the slot it was inserted at becomes its CHANNEL_NUMBER.
        Assert.Equal(6u, angle.Properties.GetValue("CHANNEL_NUMBER").Value);
        Assert.Equal("Ch1_High>S4P1", board.Pins()[0]);

        // Boards with only the current or only the legacy address path get every channel set.
        var current = new[] { @"Component 0\Channel 1\IOCNET_ADDRESS", @"Component 0\Channel 2\IOCNET_ADDRESS" };
        var legacy = new[] { @"Component 0\Channel 1\IOCNET\IOCNET_ADDRESS", @"Component 0\Channel 2\IOCNET\IOCNET_ADDRESS" };
        // Each board has only one of the two address path forms, and Editing.Update must fill that
        // form on every channel.
        var edited = Build(("IONode", 3, 2621, null, current), ("IONode", 4, 2642, null, legacy));
        ((IRunTask)edited.Element("IONode2621")).Run("Editing.Update");
        ((IRunTask)edited.Element("IONode2642")).Run("Editing.Update");
        Assert.All(current, path => Assert.Equal("0,{0},0", edited.Value("IONode2621", path)));
        Assert.All(legacy, path => Assert.Equal("0,{0},0", edited.Value("IONode2642", path)));
    }

    [Fact]
    public void NameChangesOfARouterListedBeforeItsUnitOrOnALayerWithoutUnit()
    {
        // The explicit uint and null casts give these tuples the exact element types of Build's
        // params tuple, so both Build calls can reuse them.
        var system = ("System", 0u, 0u, (Dictionary<string, object>)null, new string[0]);
        var router = ("IocNetRouter", 0u, 2551u, (Dictionary<string, object>)null, new[] { "RACKNAME", "UNITNAME" });
        // The router comes before its unit in the element order; the unit, with DS number 3, is
        // named Unit3.
        var topology = Build(system, router, ("Unit", 0, 3, null, new string[0]));
        topology.InitializeStructure();

        // The new UNITNAME is accepted on the router and passed to the UnitId of both the router
        // and the unit on its layer.
        Assert.True(topology.Element("IocNetRouter2551").Properties.GetValue("UNITNAME").SetValue("V"));
        Assert.Equal("V", topology.Value("IocNetRouter2551", "UNITNAME"));
        Assert.All(new[] { "IocNetRouter2551", "Unit3" }, name => Assert.Equal("V", ((SmartHilId)topology.Element(name).ModulePosition).UnitId));

        // This layer holds a rack and a router but no unit, and RACKNAME must still accept a new
        // value there.
        var alone = Build(system, ("Rack", 0, 0, null, new string[0]), router);
        alone.InitializeStructure();
        Assert.True(alone.Element("IocNetRouter2551").Properties.GetValue("RACKNAME").SetValue("R2"));
        Assert.Equal("R2", alone.Value("IocNetRouter2551", "RACKNAME"));
    }

    [Fact]
    public void DefaultWiringMigrationAddsTheBuiltInWiringOfKnownBoardsOnly()
    {
        // Neither node has wiring in its inventory, so the result of the migration depends only on
        // the DS number.
        var topology = Build(("IONode", 3, 2621, null, new string[0]), ("IONode", 5, 2907, null, new string[0]));

        ((IRunTask)topology.Element("IONode2621")).Run("Migrate.DefaultWiring");
        ((IRunTask)topology.Element("IONode2907")).Run("Migrate.DefaultWiring");

        Assert.Equal(torneTec.HostCoreServer.HWSystem.Hil.Wiring.Wiring.DS2621, topology.Element("IONode2621").GetInventoryData("Wiring"));
        // DS2907 has no built-in wiring, so its Wiring inventory entry stays null.
        Assert.Null(topology.Element("IONode2907").GetInventoryData("Wiring"));
    }
}
