/*
 * Checks the wiring parser: board wiring counts slots from the node's own slot, and internal
 * wiring keeps only tokens with exactly one separator outside comments.
 */
using System.Linq;
using torneTec.HostCoreServer.HWSystem.Hil.Wiring;
using Xunit;

public class WiringTests
{
    [Fact]
    public void BoardWiringCountsSlotsFromTheNodesOwnSlot()
    {
        var connections = Parser.ParseBoardWiring(Wiring.DS2642, 4);

        Assert.Equal(new[] { "Load1_Pos:4,1", "Load1_Neg:4,2", "Load2_Pos:5,1", "Load2_Neg:5,2" },
            connections.Select(c => c.Board + ":" + c.Connector));
    }

    [Fact]
    public void InternalWiringSkipsCommentsAndTokensWithoutOneSeparator()
    {
        // "# 3,3;A3" ends its line as a comment, and "3,5;A5;B5" has two separators.
        var connections = Parser.ParseInternalWiring("#Name: X\n3,1;A1 3,2;A2 # 3,3;A3\n]3,4;A4\nbad 3,5;A5;B5 3,6;A6\n");

        Assert.Equal(new[] { "3,1=A1", "3,2=A2", "3,6=A6" }, connections.Select(c => c.Board + "=" + c.Connector));
    }
}
