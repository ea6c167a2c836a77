/*
 * Opens, saves and lists hardware topologies. bench.xml from the example data is opened through
 * Host.Open and checked for the rules applied after reading. It is then saved to a temporary file
 * and opened again, and the module positions of both loads are compared. Single units built from
 * inline XML are read by a serializer whose post-deserialize hook is empty, so the version
 * conversion can be tested on its own. The last test checks the element list of the hardware
 * library.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Hil;
using torneTec.HostCoreServer.HWSystem.Hil.Interfaces;
using torneTec.HostCoreServer.HWSystem.HWLib.SmartHil;
using Xunit;

public class OpenSaveLibraryTests
{
    [Fact]
    public void OpenReadsTheFileThroughTheRegisteredSerializerAndAppliesItsRules()
    {
        var topology = Host.Open(TestData.File("bench.xml"));

        // A version-1 unit above layer 1 with DS number 0 becomes DS number 1, so its layer takes the IO_Unit1 wiring.
        Assert.Equal(1u, topology.Element("Unit 2").DSNumber);
        // Pins renders each signal pin as its name, then ">", then the names of its connected
        // pins.
        Assert.Equal(new[] { "Out1>J2-1", "Out2>J2-2" }, topology.Element("DS2621 Slot 2").Pins());
        // Every router and CN of a layer takes the first UNITNAME, and every object of the layer that unit id.
        Assert.Equal("Alpha", topology.Value("CN 1", "UNITNAME"));
        // The cast works only because every element of this file has a SmartHilId position; a
        // plain ModulePosition would throw InvalidCastException.
        Assert.All(topology.GetElements().Where(e => e.ModulePosition.Layer == 1), e => Assert.Equal("Alpha", ((SmartHilId)e.ModulePosition).UnitId));
        // Rack ids that no router names move to the first RACKNAME; named ones stay.
        Assert.Equal("RackA", ((SmartHilId)topology.Element("OldRack").ModulePosition).RackId);
        Assert.Equal("RackB", ((SmartHilId)topology.Element("RackB").ModulePosition).RackId);
        // An IO node stored without wiring gets its default wiring; properties come from the hardware library.
        Assert.Equal(torneTec.HostCoreServer.HWSystem.Hil.Wiring.Wiring.DS2601, topology.Element("DS2601 Slot 3").GetInventoryData("Wiring"));
        // DS2907 has no built-in wiring (see the default-wiring migration test), so this text is
        // the wiring stored in bench.xml.
        Assert.Equal("Out1;1,1 Out2;1,2", topology.Element("DS2907 Slot 5").GetInventoryData("Wiring"));
        Assert.Equal("DS2601 Analog IO", topology.Value("DS2601 Slot 3", @"Info\Name"));
    }

    [Fact]
    public void SaveWritesUnitsAsVersion2AndReadsBackTheSameObjects()
    {
        var file = Path.GetTempFileName();
        var topology = Host.Open(TestData.File("bench.xml"));
        Host.Save(topology, file);

        var doc = new XmlDocument();
        doc.Load(file);
        // Every Unit element in the saved XML carries Version 2, including units that were loaded
        // as version 1, so the reread below takes the version-2 path.
        Assert.All(doc.SelectNodes("//Unit").Cast<XmlElement>(), unit => Assert.Equal("2", unit.GetAttribute("Version")));
        var reread = Host.Open(file);
        // The sequence comparison depends on ModulePosition equality and on both topologies
        // listing their elements in the same order.
        Assert.Equal(topology.GetElements().Select(e => e.ModulePosition), reread.GetElements().Select(e => e.ModulePosition));
        // DSNumber 1 comes back as a stored value, not from the version-1 conversion, which the
        // theory below shows is skipped for version-2 units.
        Assert.Equal(1u, reread.Element("Unit 2").DSNumber);
    }

    /// <summary>
    /// The empty override removes the hook's rules, so any change left in the results comes from
    /// the conversion done while deserializing.
    /// </summary>
    private class WithoutHook : ScalexioSerializer.ScalexioSerializerCore
    {
        protected override void PostDeserializeHook()
        {
        }
    }

    [Theory]
    [InlineData(1, 2, 0, 1u, "2")]
    [InlineData(2, 2, 0, 0u, "")]
    [InlineData(1, 1, 0, 0u, "")]
    [InlineData(1, 2, 5, 5u, "")]
    public void OnlyAVersion1UnitAboveLayer1WithDsNumber0IsConverted(int version, int layer, int ds, uint dsNumber, string unitId)
    {
        // Only version, layer and DSNumber vary. UnitId starts empty, so a non-empty result comes
        // from the conversion. For example, version 1, layer 2 and DS 0 give DSNumber 1 and UnitId
        // "2", while version 2, layer 1 or DS 5 leave both values unchanged.
        var xml = string.Format("<Topology Name='T' System='SmartHil'><Unit Name='U' Version='{0}'><Position Class='{1}' System='1' Rack='0' Layer='{2}'"
            + " Board='0' Slot='0' DSNumber='{3}' ModuleType='Unit' Channel='0' RackId='' UnitId='' Router='0' /></Unit></Topology>",
            version, typeof(SmartHilId).FullName, layer, ds);

        // Single also checks that the inline topology holds exactly one element.
        var unit = new WithoutHook().Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(xml))).GetElements().Single();

        Assert.Equal(dsNumber, unit.DSNumber);
        Assert.Equal(unitId, ((SmartHilId)unit.ModulePosition).UnitId);
    }

    [Fact]
    public void LibraryListsTheInventoryFilesBoardsWithEmptyRackNames()
    {
        var elements = new HilHWLib().GetAllElements();

        Assert.Equal(new[] { "AngleUnit2690", "IocNetRouter2551", "IocNetRouter2680", "IONode2601" },
            elements.Select(e => e.ModulePosition.ModuleType + e.DSNumber).OrderBy(x => x));
        Assert.All(elements.Where(e => e.Properties.Contains("RACKNAME")), e => Assert.Equal("", e.Properties.GetValue("RACKNAME").Value));
        // The translation domain is "DS" plus the element's DS number, except that DS2680 takes
        // the DS2551 domain; IocNetRouter2680 therefore expects "DS2551".
        Assert.All(elements, e => Assert.Equal("DS" + (e.DSNumber == 2680 ? 2551 : e.DSNumber), e.Properties.GetValue(@"MetaInformation\Translator\TranslationDomain").Value));
    }
}
