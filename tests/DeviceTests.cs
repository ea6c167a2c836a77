/*
 * Tests connecting a device file, which builds a topology onto the handle, and how that topology's
 * HardwareAccess keeps the device in step. The cases cover default names written on connect,
 * values converted and written or refused, rack and unit renames, harness choice, inventory swaps
 * and disconnects. Each test connects its own device through Host.Connect, or through a
 * DeviceHandle followed by SystemPlugin. It changes properties with SetValue and reads the device
 * back with ReadParameterValue. Variants are made by editing the device XML and saving it to a
 * temp file.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using torneTec.HostCoreServer.HardwareDeviceAccess;
using torneTec.HostCoreServer.HWSystem.DataStorage;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Hil;
using torneTec.HostCoreServer.HWSystem.Hil.Hardware;
using torneTec.HostCoreServer.HWSystem.Hil.Interfaces;
using Xunit;

public class DeviceTests
{
    /// <summary>
    /// The built topology is kept in the handle's Device, which stays null when building fails.
    /// </summary>
    private static ITopology Topology(DeviceHandle handle) => (ITopology)handle.Device;

    [Fact]
    public void ConnectBuildsTheTopologyAndWritesDefaultNamesToTheDevice()
    {
        // The second unit in this file has no names. Connecting names it Unit2 in a new rack Rack1
        // behind router 1 and writes both names to module 0 of unit 2, while unit 1 keeps Alpha.
        var handle = Host.Connect(TestData.File("device-unnamed.xml"));
        var topology = Topology(handle);

        Assert.IsType<HardwareAccess>(topology.HardwareAccess);
        var unit = (SmartHilId)topology.Element("Unit 2").ModulePosition;
        Assert.Equal(new object[] { "Rack1", "Unit2", 1u }, new object[] { unit.RackId, unit.UnitId, unit.Router });
        Assert.Equal(new[] { "RackA", "Rack1" }, topology.GetElements("Rack").Select(r => ((SmartHilId)r.ModulePosition).RackId));
        Assert.Equal("Unit2", handle.ReadParameterValue("INVENTORY/UNIT[2]/MODULE[0]/UNITNAME"));
        Assert.Equal("Rack1", handle.ReadParameterValue("INVENTORY/UNIT[2]/MODULE[0]/RACKNAME"));
        Assert.Equal("Alpha", handle.ReadParameterValue("INVENTORY/UNIT[1]/MODULE[0]/UNITNAME"));
    }

    [Fact]
    public void SyncWritesNothingWhenInSyncAndOnlyReportsWhenLockedOrFailing()
    {
        var named = File.ReadAllText(TestData.File("device.xml"));
        // A device whose names are already set gives no message on connect.
        var messages = TestData.Messages(() => Host.Connect(TestData.File("device.xml")));
        Assert.Empty(messages);

        DeviceHandle locked = null;
        // A locked device is only reported: its unnamed unit keeps an empty name on the device.
        messages = TestData.Messages(() => locked = Host.Connect(TestData.File("device-locked.xml")));
        Assert.Equal(new[] { Message.DefaultNamesPlatformLocked }, messages);
        Assert.Equal("", locked.ReadParameterValue("INVENTORY/UNIT[2]/MODULE[0]/UNITNAME"));

        // The copy is built first and its folder deleted afterwards, so the later Sync cannot
        // write the default names and reports WriteDefaultNamesFailed.
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
        var file = Path.Combine(folder.FullName, "device.xml");
        File.Copy(TestData.File("device-unnamed.xml"), file);
        var failing = new DeviceHandle(file);
        new SystemPlugin(failing);
        folder.Delete(true);
        messages = TestData.Messages(() => ((HardwareAccess)Topology(failing).HardwareAccess).Sync());
        Assert.Equal(new[] { Message.WriteDefaultNamesFailed }, messages);
    }

    [Fact]
    public void ADeviceWhoseInventoryCannotBeReadIsReportedAndGetsNoTopology()
    {
        var path = Path.GetTempFileName();
        // A DEVICE element with no inventory in it: building gives exactly one message and leaves
        // Device null.
        File.WriteAllText(path, "<DEVICE LOCKED=\"0\" />");
        var handle = new DeviceHandle(path);

        var messages = TestData.Messages(() => new SystemPlugin(handle));

        Assert.Single(messages);
        Assert.Null(handle.Device);
    }

    [Fact]
    public void AValidChangeIsWrittenToTheDeviceConvertedToItsDataType()
    {
        var handle = Host.Connect(TestData.File("device.xml"));
        var value = Topology(handle).Element("DS2907 Slot 5").Properties.GetValue(@"Component 0\Channel 1\HARDWARE\CUSTOM_POWER_SUPPLY\PS_VOLTAGE_MAX");

        // The string "20.5" is accepted and reaches the device as the double 20.5.
        Assert.True(value.SetValue("20.5"));

        Assert.Equal(20.5, handle.ReadParameterValue("INVENTORY/UNIT[1]/MODULE[5]/COMPONENT[0]/CHANNEL[1]/HARDWARE/CUSTOM_POWER_SUPPLY/PS_VOLTAGE_MAX"));
        // Int8 is signed.
        var doc = new XmlDocument();
        doc.Load(TestData.File("device.xml"));
        ((XmlElement)doc.SelectSingleNode("//MODULE[@NAME='DS2601 Slot 3']/COMPONENT/CHANNEL[@INDEX='1']/INTERNAL_LOAD")).SetAttribute("TYPE", "Int8");
        // The saved copy declares that channel's load as Int8, so -5 must arrive on the device as
        // the sbyte -5.
        var path = Path.GetTempFileName();
        doc.Save(path);
        var signed = Host.Connect(path);
        Assert.True(Topology(signed).Element("DS2601 Slot 3").Properties.GetValue(@"Component 0\Channel 1\INTERNAL_LOAD").SetValue(-5));
        Assert.Equal((sbyte)-5, signed.ReadParameterValue("INVENTORY/UNIT[1]/MODULE[3]/COMPONENT[0]/CHANNEL[1]/INTERNAL_LOAD"));
        // A value without generic hardware access is not written.
        Assert.True(Topology(handle).Element("DS2601 Slot 3").Properties.GetValue(@"Component 0\Channel 1\IOCNET_ADDRESS").SetValue("9,9,9"));
        // SetValue returned true, yet the device still holds 1,3,1.
        Assert.Equal("1,3,1", handle.ReadParameterValue("INVENTORY/UNIT[1]/MODULE[3]/COMPONENT[0]/CHANNEL[1]/IOCNET_ADDRESS"));
    }

    [Fact]
    public void NothingIsWrittenWhenTheDeviceAlreadyHoldsTheChangedValue()
    {
        var file = Path.GetTempFileName();
        File.Copy(TestData.File("device.xml"), file, true);
        var handle = new DeviceHandle(file);
        new SystemPlugin(handle);
        const string address = "INVENTORY/UNIT[1]/MODULE[3]/COMPONENT[0]/CHANNEL[1]/INTERNAL_LOAD";
        // Writes 1 to the load directly under a DefaultNames restriction, so the device already
        // holds the value SetValue will set.
        using (var restriction = handle.CreateAccessRestrictionHandle())
        {
            restriction.SetLevel(HimAccessRestrictionLevelCn.DefaultNames);
            var session = handle.CreateSession();
            handle.WriteParameterValue(session, restriction, address, 1u);
            handle.ApplyParameter(session, restriction, address);
        }
        // Moving the time stamp a day back makes any rewrite of the file show, even one within the
        // file clock's resolution.
        var stamp = File.GetLastWriteTimeUtc(file).AddDays(-1);
        File.SetLastWriteTimeUtc(file, stamp);

        Assert.True(Topology(handle).Element("DS2601 Slot 3").Properties.GetValue(@"Component 0\Channel 1\INTERNAL_LOAD").SetValue(1u));

        // An unchanged stamp shows that SetValue accepted the value without writing the file.
        Assert.Equal(stamp, File.GetLastWriteTimeUtc(file));
    }

    [Theory]
    [InlineData("Router 1", "UNITNAME", "", "The Unit name must not be empty.")]
    [InlineData("Router 1", "RACKNAME", "", "The Rack name must not be empty.")]
    [InlineData("Router 2", "UNITNAME", "Alpha", "A unit name is used more than once in a rack.|The unit name 'Alpha' is used more than once in rack 'RackB'.")]
    public void NameChecksRefuseEmptyAndDuplicateNames(string element, string path, string value, string expected)
    {
        var handle = Host.Connect(TestData.File("device.xml"));
        var topology = Topology(handle);
        // In the duplicate case, unit 2 first moves to rack A, where unit 1 is already Alpha,
        // which is why RackB in the expected text becomes RackA.
        if (path == "UNITNAME" && value == "Alpha")
        {
            Assert.True(topology.Element("Router 2").Properties.GetValue("RACKNAME").SetValue("RackA"));
        }
        var before = topology.Value(element, path);
        bool taken = true;

        var messages = TestData.Messages(() => taken = topology.Element(element).Properties.GetValue(path).SetValue(value));

        // A refused name returns false, raises the expected messages (two when the text holds a
        // '|') and leaves the old value in place.
        Assert.False(taken);
        Assert.Equal(expected.Replace("RackB", "RackA").Split('|'), messages);
        Assert.Equal(before, topology.Value(element, path));
    }

    [Theory]
    [InlineData("device-running.xml", "ApplicationRunningDuringWrite")]
    [InlineData("device-locked.xml", "HardwareInUse")]
    public void AnyChangeIsRefusedWhileAnApplicationRunsOrTheDeviceIsLocked(string device, string message)
    {
        // Running and locked devices refuse even a plain load change, with one message each.
        var topology = Topology(Host.Connect(TestData.File(device)));
        bool taken = true;

        var messages = TestData.Messages(() => taken = topology.Element("DS2601 Slot 3").Properties.GetValue(@"Component 0\Channel 1\INTERNAL_LOAD").SetValue(1u));

        Assert.False(taken);
        Assert.Equal(new[] { message }, messages);
    }

    [Fact]
    public void RackRenamesMoveTheUnitCreateNamedRacksAndRemoveUnnamedOnes()
    {
        var topology = Topology(Host.Connect(TestData.File("device.xml")));

        // Unit 2 joins rack A: rack B is named by no unit any more.
        Assert.True(topology.Element("Router 2").Properties.GetValue("RACKNAME").SetValue("RackA"));
        Assert.Equal(new[] { "RackA" }, topology.GetElements("Rack").Select(r => ((SmartHilId)r.ModulePosition).RackId));
        // Every object on layer 2, the layer this test filters for unit 2, now carries rack A.
        Assert.All(topology.GetElements().Where(e => e.ModulePosition.Layer == 2), e => Assert.Equal("RackA", ((SmartHilId)e.ModulePosition).RackId));

        // Unit 2 names rack C: its rack becomes C, and rack A, which unit 1 still names, is created again.
        Assert.True(topology.Element("Router 2").Properties.GetValue("RACKNAME").SetValue("RackC"));
        // Sorted, because the order of the racks is not part of the check.
        Assert.Equal(new[] { "RackA", "RackC" }, topology.GetElements("Rack").Select(r => ((SmartHilId)r.ModulePosition).RackId).OrderBy(x => x));
        Assert.Equal("RackA", ((SmartHilId)topology.Element("DS2601 Slot 3").ModulePosition).RackId);
        Assert.Equal("RackC", ((SmartHilId)topology.Element("DS2621 Slot 2").ModulePosition).RackId);
    }

    [Fact]
    public void AUnitRenameGivesTheUnitsObjectsTheNewUnitIdOnlyInASingleUnitTopology()
    {
        // With two units, renaming unit 1 changes only the name: its board keeps the UnitId Alpha.
        var two = Topology(Host.Connect(TestData.File("device.xml")));
        Assert.True(two.Element("Router 1").Properties.GetValue("UNITNAME").SetValue("Gamma"));
        Assert.Equal("Alpha", ((SmartHilId)two.Element("DS2601 Slot 3").ModulePosition).UnitId);

        var doc = new XmlDocument();
        doc.Load(TestData.File("device.xml"));
        // Removing unit 2 from a copy gives a single-unit device, where the rename reaches every
        // layer 1 object and the device.
        doc.SelectSingleNode("//UNIT[@INDEX='2']").ParentNode.RemoveChild(doc.SelectSingleNode("//UNIT[@INDEX='2']"));
        var path = Path.GetTempFileName();
        doc.Save(path);
        var handle = Host.Connect(path);

        Assert.True(Topology(handle).Element("Router 1").Properties.GetValue("UNITNAME").SetValue("Gamma"));
        Assert.All(Topology(handle).GetElements().Where(e => e.ModulePosition.Layer == 1), e => Assert.Equal("Gamma", ((SmartHilId)e.ModulePosition).UnitId));
        Assert.Equal("Gamma", handle.ReadParameterValue("INVENTORY/UNIT[1]/MODULE[0]/UNITNAME"));
    }

    [Fact]
    public void ChoosingAHarnessStoresItWritesItToTheDeviceAndRoutesAgain()
    {
        var handle = Host.Connect(TestData.File("device.xml"));
        var node = Topology(handle).Element("DS2601 Slot 3");

        // Choosing the Lab harness stores its text both as the board's InternalWiring inventory
        // data and on the device.
        Assert.True(node.Properties.GetValue(@"Wiring\InternalWiring").SetValue("Lab"));

        Assert.StartsWith("#Name: Lab", (string)node.GetInventoryData("InternalWiring"));
        Assert.StartsWith("#Name: Lab", (string)handle.ReadParameterValue("INVENTORY/UNIT[1]/MODULE[3]/INTERNALWIRING"));
        // Pins lists signal>pin after routing again; the DS2907 board's new pins show that the
        // routing covers the other board too.
        Assert.Equal(new[] { "Ch1_High>L21", "Ch1_Low>L22", "Ch2_High>L23", "Ch2_Low>L24" }, node.Pins());
        Assert.Equal(new[] { "Out1>L31", "Out2>L32" }, Topology(handle).Element("DS2907 Slot 5").Pins());
    }

    [Fact]
    public void AnInventoryChangeUpdatesTheTopologyAndADisconnectStopsTheWrites()
    {
        var handle = Host.Connect(TestData.File("device.xml"));
        var topology = Topology(handle);
        var access = (HardwareAccess)topology.HardwareAccess;
        var events = "";
        access.TopologyChanged += (s, e) => events += "changed ";
        access.Disconnected += (s, e) => events += "disconnected";
        var kept = topology.Element("DS2601 Slot 3");

        // After the swap, DS2907 Slot 5 is gone, DS2642 Slot 3 is added, unit 2 is named Gamma,
        // and the DS2601 object is the same instance with new pins.
        handle.ChangeInventory(TestData.File("device-new.xml"));

        Assert.DoesNotContain(topology.GetElements(), e => e.Name == "DS2907 Slot 5");
        Assert.Equal(new[] { "Load1_Pos>J3-1", "Load1_Neg>J3-2" }, topology.Element("DS2642 Slot 3").Pins());
        Assert.Equal("Gamma", topology.Value("Router 2", "UNITNAME"));
        Assert.Same(kept, topology.Element("DS2601 Slot 3"));
        Assert.Equal(new[] { "Ch1_High>B01", "Ch1_Low>B02", "Ch2_High>B03", "Ch2_Low>B04" }, kept.Pins());

        // Afterwards the two events have fired once each, in this order, access is denied and the
        // handle is dropped. SetValue still returns true, but the device keeps 0.
        handle.BecomeInaccessible();

        Assert.Equal("changed disconnected", events);
        Assert.True(access.HardwareAccessDenied);
        Assert.Null(access.DeviceHandle);
        Assert.True(kept.Properties.GetValue(@"Component 0\Channel 1\INTERNAL_LOAD").SetValue(1u));
        Assert.Equal(0u, handle.ReadParameterValue("INVENTORY/UNIT[1]/MODULE[3]/COMPONENT[0]/CHANNEL[1]/INTERNAL_LOAD"));
    }
}
