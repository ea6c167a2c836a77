/*
 * Compares the selected channels of a reference topology against a second topology and collects
 * the differences into a diff tree. Compare resolves the selection to the reference IO nodes that
 * own those channels. It pairs each node with a counterpart in the other topology and adds a board
 * diff for the pair. The board is then either marked missing or passed through every registered
 * check, using a channel predicate built from the resolved channel ids. Every "CN" element also
 * gets an object diff. The method returns null when nothing is selected or when the root diff
 * reports no difference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Diffs;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Interfaces;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Traverse;
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck
{
  public partial class CompatibilityCheck : ICompatibilityCheck
  {
    /// <summary>
    /// Compare strategies that DiffHWObjects runs in order; the constructor fills it with one
    /// IOChannelCompare.
    /// </summary>
    private readonly IEnumerable<IHWObjectCompare> checks;

    public CompatibilityCheck()
    {
      checks = new[] { new IOChannelCompare() };
    }
    #region ICompatibilityCheck Members

    ///<summary>
    /// Compares the given Hw-Objects of the reference topology with the hardware objects of a topology.
    ///</summary>
    ///<param name="reference">the reference topology.</param>
    ///<param name="topology">topology to compare with the reference topology.</param>
    ///<param name="selectedElements">selected elements from the reference objects.</param>
    ///<returns>
    /// A <see cref="IHWObjectResult"/> with the result of the compare. <code>null</code> if there are no differences.
    ///</returns>
    public IHWObjectResult Compare(ITopology reference, ITopology topology, ICollection<string> selectedElements)
    {
      ICheckResult checkResult = new CheckResult();
      // A null or empty selection returns null before any diff exists, the same result as "no
      // differences".
      if (selectedElements == null || selectedElements.Count == 0)
      {
        return null;
      }

      // All board and object diffs hang under this root, and its HasDifference alone decides what
      // is returned.
      var result = checkResult.CreateDiff(reference.Name);
      foreach (var node in GetObjectsToCheck(reference, selectedElements))
      {
        var compareObject = GetCompareObject(topology, node, selectedElements);
        var nodeResult = result.CreateBoardDiff((IIONode)node);
        // Each selected entry is resolved to a channel id; an entry that resolves to nothing
        // becomes the literal "0,{0},0", so the array keeps one element per selection.
        CompareHWObjects(nodeResult, GetChannelMatcher(selectedElements.Select(element => GetChannelId(reference, element) ?? "0,{0},0")
                                                                       .ToArray()), node, compareObject);
      }
      // Every "CN" element of the reference gets an object diff, whether or not it was selected.
      foreach (var refCn in reference.GetElements("CN"))
      {
        var compareCn = GetCompareObject(topology, refCn, selectedElements);
        result.CreateHWObjectDiff(refCn);
      }
      return result.HasDifference ? result : null;
    }

    #endregion

    /// <summary>
    /// An IO node is paired with the first topology node whose channel ids form the same set,
    /// checked with Except in both directions, so order and duplicates are ignored. For example,
    /// {A,B} matches {B,A,A}, while {A} leaves B over and fails. Other objects are found by module
    /// position, and null means no counterpart.
    /// </summary>
    protected virtual IHardwareObject GetCompareObject(ITopology topology, IHardwareObject referenceObject,
                                                              IEnumerable<string> selected)
    {
      var referenceNode = referenceObject as IIONode;
      if (referenceNode != null)
      {
        Func<IIONode, IEnumerable<string>> channelFunc = node => node.Components.Select(component => component.Channels)
                                                                     .SelectMany(x => x)
                                                                     .Select(channel => {
                                                                       var result =
                                                                         GetChannelId(channel);
                                                                       // A channel without a built id falls back to its
                                                                       // channel number as text.
                                                                       if (result == null)
                                                                         result =
                                                                           channel.ChannelNumber.
                                                                              ToString();
                                                                       return result;});
        // The query is deferred, so it is enumerated again for every candidate node.
        IEnumerable<string> ioChannels = channelFunc(referenceNode);
        return topology.GetElements("IONode").OfType<IIONode>().Select(node => new
        { node, channels = channelFunc(node) })
                              .Where(
                                      b =>
                                      b.channels.Except(ioChannels).FirstOrDefault() == null &&
                                      ioChannels.Except(b.channels).FirstOrDefault() == null).Select(
                                        b => b.node).FirstOrDefault();
      }
      return topology.GetHWObject(referenceObject.ModulePosition);
    }

    /// <summary>
    /// A missing reference object produces nothing. A missing counterpart marks the board missing
    /// and adds a diff for every reference channel, but only channels accepted by ids are flagged
    /// missing.
    /// </summary>
    private void CompareHWObjects(IBoardDiff result, Func<IIOChannel, bool> ids,
                                  IHardwareObject referenceObject, IHardwareObject compareObject)
    {
      if (compareObject == null && referenceObject == null)
      {
        return;
      }
      if (referenceObject == null)
      {
        return;
      }
      if (compareObject == null)
      {
        result.SetMissing();
        var node = referenceObject as IIONode;
        if (node != null)
        {
          foreach (var comp in node.Components)
          {
            foreach (var channel in comp.Channels)
            {
              var channelResult = (ChannelDiff)result.CreateChannelDiff(channel);
              if (ids(channel))
              {
                channelResult.SetMissing();
              }
            }
          }
        }
      }
      else
      {
        DiffHWObjects(result, ids, referenceObject, compareObject);
      }
    }

    /// <summary>
    /// Every check gets the same inputs and writes into the same board diff.
    /// </summary>
    private void DiffHWObjects(IBoardDiff result, Func<IIOChannel, bool> ids,
                               IHardwareObject referenceObject, IHardwareObject compareObject)
    {
      foreach (var check in checks)
      {
        check.Compare(referenceObject, compareObject, ids, result);
      }
    }

    private static string GetChannelId(ITopology reference, string iocnetAddress)
    {
      var channelId = reference.GetElements("IONode")
                               .OfType<IIONode>()
                               .SelectMany(
                                            ioNode => ioNode.Components,
                                            (ioNode, component) => new { ioNode, component })
                               .SelectMany(b => b.component.Channels,
                                           (b, channel) => new { b, channel })
                               .Select(b => new { b, value = b.channel.Properties.Get("IOCNET_ADDRESS") }
                                      ).Where(b => b.value != null && (string)b.value.Value == iocnetAddress
                                             ).Select(b => GetChannelId(b.b.channel)).FirstOrDefault();
      if (channelId == null)
      {
        var match = Regex.Match(iocnetAddress, @"(.*) /\*<properties><id>(.*)</id></properties>\*/");
        if (match.Success)
        {
          channelId = match.Groups[2].Value;
        }
      }
      return channelId;
    }

    /// <summary>
    /// Callers treat a null result as "no id".
    /// </summary>
    static internal string GetChannelId(IIOChannel channel)
    {
      return new HostCoreServer.HWSystem.Hil.ChannelIdBuilder().CreateChannelId(new HostCoreServer.HWSystem.Hil.IOChannelAdapter(channel));
    }

    /// <summary>
    /// Builds two lookup tables over the reference, address to node and channel id to node. It then
    /// yields each matching node once, in the order of the first selected entry that hits it.
    /// Because this is an iterator, the tables are built on first enumeration.
    /// </summary>
    protected virtual IEnumerable<IHardwareObject> GetObjectsToCheck(ITopology reference, IEnumerable<string> ids)
    {
      var alreadyProcessed = new List<IHardwareObject>();
      var iocNetAddress = new Dictionary<string, IHardwareObject>();
      var idDictionary = new Dictionary<string, IHardwareObject>();
      foreach (IIONode node in reference.GetElements("IONode"))
      {
        foreach (IIOComponent comp in node.Components)
        {
          foreach (IIOChannel channel in comp.Channels)
          {
            IValue property;
            string address;
            if (channel.Properties.TryGetValue("IOCNET_ADDRESS", out property))
            {
              address = (string)property.Value;
              var id = GetChannelId(channel);
              // For a repeated id the first node found keeps the entry.
              if (id != null && !idDictionary.ContainsKey(id))
              {
                idDictionary.Add(id, node);
              }
            }
            else
            {
              address = null;
            }
            const string setup = "0,{0},0";
            // Empty addresses and the "0,{0},0" value are not indexed. Any other address must be
            // unique, since Add throws on a repeat.
            if (!string.IsNullOrEmpty(address) && address != setup)
            {
              iocNetAddress.Add(address, node);
            }
          }
        }
      }
      foreach (var iocnet in ids)
      {
        // An entry carrying the id suffix is looked up by its address part (group 1) first and
        // then by its id (group 2). A plain entry is looked up whole.
        var match = Regex.Match(iocnet, @"(.*) /\*<properties><id>(.*)</id></properties>\*/");
        IHardwareObject hardwareObject;
        if (iocNetAddress.TryGetValue(match.Success ? match.Groups[1].Value : iocnet, out hardwareObject)
            || (match.Success && idDictionary.TryGetValue(match.Groups[2].Value, out hardwareObject)))
        {
          // Several selected channels on one node would otherwise yield that node repeatedly.
          if (!alreadyProcessed.Contains(hardwareObject))
          {
            alreadyProcessed.Add(hardwareObject);
            yield return hardwareObject;
          }
        }
      }
    }

    /// <summary>
    /// Selects a channel when its built id occurs in the given sequence.
    /// </summary>
    private struct IOCnetMatch : Hil.Compatibility.IIOCnetMatch
    {
      private readonly IEnumerable<string> iocnets;

      internal IOCnetMatch(IEnumerable<string> iocnets)
      {
        this.iocnets = iocnets;
      }

      public bool IsSelected(IIOChannel channel)
      {
        var id = CompatibilityCheck.GetChannelId(channel);
        return iocnets.Contains(id);
      }
    }
  }
}
