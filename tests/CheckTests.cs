/*
 * Tests the topology compatibility check by comparing check/reference.xml with variant files over
 * a chosen list of channel ids. Check runs the download check, whose comparer records each
 * reported message as text, and returns the flags and channel lists the tests read. Diff runs the
 * plain comparison, and a null result means the selected channels show no difference. Both helpers
 * open the two files afresh on every call.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.MessageHandler;
using torneTec.HostCoreServer.DeviceListProvider;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Traverse;
using torneTec.HostCoreServer.HWSystem.Hil.Download.Interfaces;
using Xunit;
using Download = torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Download;

public class CheckTests
{
    /// <summary>
    /// Records reported differences as text and ignores the open and close calls, so tests assert
    /// only on the message texts.
    /// </summary>
    private class Comparer : ITopologyComparer
    {
        public readonly List<string> Messages = new List<string>();

        public void AddDifference(string name, params object[] parameters)
        {
            // Each BaseMessage parameter becomes "Severity Code Text", and when Text is null its
            // parameters are joined with '|'. For example, Error with code 8 and parameters
            // Ch1_High and P8 gives "Error 8 Ch1_High|P8". Parameters of any other type are
            // dropped.
            Messages.AddRange(parameters.OfType<BaseMessage>().Select(m => m.Severity + " " + m.MessageCode + " " + (m.Text ?? string.Join("|", m.Parameters))));
        }

        public void CloseMatch(string elementId) { }
        public void CloseMissing(string elementId) { }
        public void OpenMatch(string elementId) { }
        public void OpenMissing(string elementId) { }
    }

    /// <summary>
    /// Runs the download check of check/&lt;compare&gt;.xml against the reference for the selected
    /// channel ids, reporting through the given comparer.
    /// </summary>
    private static IResult Check(string compare, Comparer comparer, params string[] selected)
    {
        return new Download.CompatibilityCheck().Check(Host.Open(TestData.File("check/reference.xml")), Host.Open(TestData.File("check/" + compare + ".xml")), selected, comparer);
    }

    /// <summary>
    /// Runs the plain comparison of the same two files; the tests read null as no difference on the
    /// selected channels.
    /// </summary>
    private static IHWObjectResult Diff(string compare, params string[] selected)
    {
        return new torneTec.HostCoreServer.HWSystem.CompatibilityCheck.CompatibilityCheck().Compare(
            Host.Open(TestData.File("check/reference.xml")), Host.Open(TestData.File("check/" + compare + ".xml")), selected);
    }

    [Fact]
    public void CheckReportsAMissingBoardWithAWarningPerSelectedChannel()
    {
        var comparer = new Comparer();

        // Going by the expected messages, the board holding both selected channels is absent: one
        // error names the board, then one warning follows per selected channel.
        var result = Check("missing", comparer, "1,3,1", "1,3,2");

        // The texts are compared exactly, including the channel 2 warning, which has no kind word
        // before "channel" where channel 1's has "Analog".
        Assert.Equal(new[]
        {
            "Error 1 DS2601 Analog IO|3",
            "Warning 0 Rack RackA, unit Alpha, board DS2601 Analog IO: the Analog channel 1 is missing.",
            "Warning 0 Rack RackA, unit Alpha, board DS2601 Analog IO: the  channel 2 is missing."
        }, comparer.Messages);
        // A missing board needs patching but counts as no pin change, no load change and no
        // incompatibility.
        Assert.Equal(new[] { "1,3,1", "1,3,2" }, result.MissingChannels);
        Assert.True(result.IsPatchingNeeded);
        Assert.False(result.HasOutputPinsChanged || result.HasInternalLoadChanged || result.Incompatible);
    }

    [Fact]
    public void EqualTopologiesAnEmptySelectionAndOneMatchingNoChannelGiveNoDifference()
    {
        // Three runs: the reference against itself with all three channels selected, the load file
        // with nothing selected, and the load file with 9,9,9, which matches no channel. Each run
        // must give no diff, no message and no flag.
        foreach (var run in new[] { ("reference", new[] { "1,3,1", "1,3,2", "1,2,1" }), ("load", new string[0]), ("load", new[] { "9,9,9" }) })
        {
            var comparer = new Comparer();
            var result = Check(run.Item1, comparer, run.Item2);

            Assert.Null(Diff(run.Item1, run.Item2));
            Assert.Empty(comparer.Messages);
            Assert.False(result.IsPatchingNeeded || result.HasOutputPinsChanged || result.HasInternalLoadChanged);
        }
    }

    [Fact]
    public void OnlySelectedChannelsAreCompared()
    {
        // The load file differs from the reference only on channel 1,3,1, so selecting 1,3,2 alone
        // hides the change.
        Assert.Null(Diff("load", "1,3,2"));
        Assert.NotNull(Diff("load", "1,3,1"));
        // The embedded form selects a channel by its id.
        Assert.NotNull(Diff("load", "0,{0},0 /*<properties><id>RackA,2601,A,Alpha,Default,3,IOChannel,1</id></properties>*/"));
    }

    [Fact]
    public void AChangedInternalLoadIsListedAndReportedUnderItsLocalizedName()
    {
        var comparer = new Comparer();

        // The load of channel 1,3,1 goes from 0 to 1. It is reported as Info under the readable
        // name "Internal load" and needs no patching.
        var result = Check("load", comparer, "1,3,1");

        Assert.Equal(new[] { "Info 0 Rack RackA, unit Alpha, board DS2601 Analog IO, Analog channel 1: Internal load changed from '0' to '1'." }, comparer.Messages);
        Assert.Equal(new[] { "1,3,1" }, result.ChannelsWithChangedInternalLoad);
        Assert.False(result.IsPatchingNeeded);
    }

    [Fact]
    public void ChangedWiringReportsMissingNewAndIdenticalPins()
    {
        var comparer = new Comparer();

        // Both channels are selected, but only 1,3,1 has changed pins, so it is the only one
        // listed.
        var result = Check("wiring", comparer, "1,3,1", "1,3,2");

        Assert.Equal(new[] { "Error 8 Ch1_High|P8", "Error 7 Ch1_High|P9", "Error 9 P1" }, comparer.Messages);
        Assert.Equal(new[] { "1,3,1" }, result.ChannelsWithChangedPins);
        // That channel's single signal yields P1, P8, P9 when its identical, missing and added
        // pins are joined in that order, so P1 is kept, P8 is gone and P9 is new.
        var signal = ((IBoardResult)Diff("wiring", "1,3,1").Children.Single()).Channels.Single().Signals.Single();
        Assert.Equal(new[] { "P1", "P8", "P9" }, signal.Identical.Concat(signal.Missing).Concat(signal.Added));
    }

    [Fact]
    public void AChangedIocnetAddressIsListedWithItsOldAndNewAddress()
    {
        var comparer = new Comparer();

        var result = Check("address", comparer, "1,3,1");

        // The entry is keyed by the selected channel id and holds the new address; an address
        // change needs patching.
        Assert.Equal(new[] { new KeyValuePair<string, string>("1,3,1", "1,3,7") }, result.ChannelsWithChangedAddress);
        Assert.True(result.IsPatchingNeeded);
        Assert.Equal(new[] { "Info 0 Rack RackA, unit Alpha, board DS2601 Analog IO, Analog channel 1: IOCNET Address changed from '1,3,1' to '1,3,7'." }, comparer.Messages);
    }

    [Fact]
    public void AddressesReadFromTwoFilesCompareByValue()
    {
        // Each file's text is its own string instance: equal addresses are no change.
        Assert.Null(Diff("load", "1,3,2"));
        // Only the load differs on 1,3,1, so the list of changes must not name the address.
        Assert.DoesNotContain(((IBoardResult)Diff("load", "1,3,1").Children.Single()).Channels.Single().Changed, c => c.Name == "IOCNET Address");
    }

    [Fact]
    public void AResultElementIsEmptyOnlyWhileItHoldsNothing()
    {
        // Each element gets a single kind of entry, so each of Difference, Identical, Missing and
        // New must end IsEmpty on its own.
        ResultElement difference = new ResultElement(), identical = new ResultElement(), missing = new ResultElement(), added = new ResultElement();
        Assert.True(difference.IsEmpty);

        difference.Difference(1, 2);
        identical.Identical("a");
        missing.Missing("b");
        added.New("c");

        Assert.False(difference.IsEmpty || identical.IsEmpty || missing.IsEmpty || added.IsEmpty);
    }
}
