/*
 * Checks how module-position comparers arrange a topology's positions into trees. Tree renders a
 * tree as comma-separated lines, indented by one dash per level and named by Name, starting from
 * every position whose parent is null. Info opens a file from the example data and wraps its
 * positions in a CompareInfo. The tests cover which comparer Host.Comparer returns for a system
 * and context, how units attach to racks, slot order, climbing with GetCompleteTreePart, and where
 * routers hang.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer.HWSystem.Browser;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Hil.Interfaces;
using Xunit;

public class TreeTests
{
    /// <summary>
    /// The unit id appears only for SmartHilId positions other than Rack and System, and slot and
    /// channel only when non-zero. For example, a node in unit U1 at slot 4 gives "IONode U1 4",
    /// while a plain Unit position at slot 4 gives "Unit 4".
    /// </summary>
    private static string Name(ModulePosition p) => p.ModuleType + (p is SmartHilId id && p.ModuleType != "Rack" && p.ModuleType != "System" ? " " + id.UnitId : "") + (p.Slot != 0 ? " " + p.Slot : "") + (p.Channel != 0 ? "." + p.Channel : "");

    private static string Tree(ModulePositionCompare compare, CompareInfo info)
    {
        var lines = new List<string>();
        void Add(ModulePosition position, string indent)
        {
            lines.Add(indent + Name(position));
            // Children appear in the order the comparer returns them, which is what the slot-order
            // assertions depend on.
            foreach (var child in compare.GetDirectSubelements(position, info))
            {
                Add(child, indent + "-");
            }
        }
        // Every position without a parent becomes a root, in the order of info.Modules; the tree
        // without a context shows several roots side by side.
        foreach (var root in info.Modules.Where(m => compare.GetParent(m, info) == null))
        {
            Add(root, "");
        }
        return string.Join(",", lines);
    }

    private static CompareInfo Info(string file) => new CompareInfo(Host.Positions(Host.Open(TestData.File(file))));

    [Fact]
    public void TheComparerNamedBySystemAndContextBuildsTheTree()
    {
        var compare = Host.Comparer("SmartHil", "HardwareFlat");

        Assert.Equal("DefaultHilComparer", compare.GetType().Name);
        // HardwareFlat keeps U1's slot 4 before slot 2, whereas BDH in the next test sorts them as
        // 2, then 4.
        Assert.Equal("System,-Rack,--Unit U1,---IocNetRouter U1,---IONode U1 4,----IOChannel 4.1,---IONode U1 2,----IOChannel 2.1,"
            + "--Unit U2,---IocNetRouter U2,---IONode U2 3,----IOChannel 3.1,-Rack,--Unit U3,---IocNetRouter U3,---IONode U3 3,----IOChannel 3.1",
            Tree(compare, Info("tree.xml")));
        // Each system and context pair maps, in order, to the comparer type name at the same
        // position.
        Assert.Equal(new[] { "DefaultHilPfmComparer", "BDHComparer", "Ds2510Comparer", "Ds2510HilComparer" },
            new[] { ("SmartHil", null), ("SmartHil", "BDH"), ("SmartHil2510", null), ("SmartHil2510", "HardwareFlat") }.Select(c => Host.Comparer(c.Item1, c.Item2).GetType().Name));
    }

    [Fact]
    public void UnitsHangBelowTheRackOfTheirRackIdAndBdhSortsModulesBySlot()
    {
        var info = Info("tree.xml");
        ((SmartHilId)info.Modules.Single(m => m.ModuleType == "Unit" && m.Layer == 2)).RackId = "RackB";

        Assert.Equal("System,-Rack,--Unit U1,---IocNetRouter U1,---IONode U1 2,----IOChannel 2.1,---IONode U1 4,----IOChannel 4.1,"
            + "-Rack,--Unit U2,---IocNetRouter U2,---IONode U2 3,----IOChannel 3.1,--Unit U3,---IocNetRouter U3,---IONode U3 3,----IOChannel 3.1",
            Tree(Host.Comparer("SmartHil", "BDH"), info));
        // The flat views link units to racks by rack id too.
        Assert.Contains(",-Rack,--Unit U2,", Tree(Host.Comparer("SmartHil", "HardwareFlat"), info));
    }

    [Fact]
    public void BdhCompleteTreePartClimbsFromTheChannelToTheSystem()
    {
        var info = Info("tree.xml");
        var channel = info.Modules.Single(m => m.ModuleType == "IOChannel" && m.Layer == 1 && m.Slot == 4);

        // The expected order puts System right after the channel, then the node, unit, rack and
        // System again, exactly as the comparer returns them.
        Assert.Equal(new[] { "IOChannel 4.1", "System", "IONode U1 4", "Unit U1", "Rack", "System" },
            Host.Comparer("SmartHil", "BDH").GetCompleteTreePart(channel, info).Select(Name));
        // A unit given as a plain position has no rack id to climb by.
        Assert.Equal(new[] { "Unit 4", "System" },
            Host.Comparer("SmartHil", "BDH").GetCompleteTreePart(new ModulePosition(1, 1, 1, 0, 4, 0, "Unit"), info).Select(Name));
    }

    [Fact]
    public void RoutersHangBelowTheModuleOnTheLayerThatTheirUnitNamesAsRouter()
    {
        // Without a context, racks stand alone as roots, the routers of U1 and U3 are roots, U2's
        // router hangs below U1's router, and each unit hangs below its own router.
        Assert.Equal("System,Rack,Rack,IocNetRouter U1,-Unit U1,--IONode U1 4,---IOChannel 4.1,--IONode U1 2,---IOChannel 2.1,-IocNetRouter U2,"
            + "--Unit U2,---IONode U2 3,----IOChannel 3.1,IocNetRouter U3,-Unit U3,--IONode U3 3,---IOChannel 3.1",
            Tree(Host.Comparer("SmartHil", null), Info("tree.xml")));
        // In a 2510 system a CN counts as such a module.
        Assert.Contains(",-CN U1,--Unit U1,---IONode U1 4,----IOChannel 4.1,---IONode U1 2,----IOChannel 2.1,--IocNetRouter U2,",
            Tree(Host.Comparer("SmartHil2510", null), Info("tree2510.xml")));
    }
}
