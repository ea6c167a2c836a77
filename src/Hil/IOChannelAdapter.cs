/*
 * Adapts an IO channel to IChannelAdapter. At construction it reads the rack and unit names from
 * the parent's module position. Pins builds an identifier string from the channel's signals and
 * the names connected to them. ModulePosition derives a per-channel position from the parent's
 * position. Both values are recomputed on every read, so they follow later changes to the channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Hil.Interfaces;

namespace torneTec.HostCoreServer.HWSystem.Hil
{
  public class IOChannelAdapter : IChannelAdapter
  {
    private readonly IIOChannel channel;
    private readonly string rackName;
    private readonly string unitName;
    private readonly ModulePosition position;

    public IOChannelAdapter(IIOChannel channel)
    {
      this.channel = channel;
      position = channel.Parent.ModulePosition;
      // Rack and unit are known only when the parent position is a SmartHilId. In every other
      // case, and for null ids, they fall back to empty strings below, so Rack and Unit never
      // return null.
      var hilPosition = position as SmartHilId;
      if (null != hilPosition){
        rackName = hilPosition.RackId;
        unitName = hilPosition.UnitId;
      }
      rackName = rackName ?? string.Empty;
      unitName = unitName ?? string.Empty;
    }

    public string Unit
    {
      get { return unitName; }
    }

    public string Rack
    {
      get { return rackName; }
    }

    public string Pins
    {
      get { return GetPins(channel, Unit); }
    }

    public ModulePosition ModulePosition
    {
      get { return MakeModulePosition(position, channel.ChannelNumber); }
    }

    /// <summary>
    /// Copies system, rack, layer, board, slot and DS number from the parent, then sets the module
    /// type to IOChannel and the channel number as the last value.
    /// </summary>
    public static ModulePosition MakeModulePosition(ModulePosition parent, uint number)
    {
      return new ModulePosition(parent.System, parent.Rack, parent.Layer, parent.Board, parent.Slot, parent.DSNumber, "IOChannel", number);
    }

    private static string GetPins(IIOChannel channel, string unitName)
    {
      // If any signal has no connected names, the whole id is empty rather than partial. A channel
      // with no signals passes this check, and MakeId then also yields an empty string.
      if (channel.Signals.Any(x => x.Connected.Count() == 0)) {
        return string.Empty;
      } else {
        // Signals are sorted by pin type and each signal's connected names by name, so the id does
        // not depend on the order in which connections were enumerated.
        var signalPins =
          from signal in channel.Signals
          orderby signal.Pin.Type
          select new KeyValuePair<string, IEnumerable<string>>(
            signal.Pin.Type,
            from connected in signal.Connected
            orderby connected.Name
            select connected.Name);

        return MakeId(signalPins, unitName);
      }
    }

    /// <summary>
    /// Each pin becomes its key followed by braces that enclose "E,unit,unit,name" entries
    /// separated by ';'. For example, key A with names X and Y and unit U gives A{E,U,U,X;E,U,U,Y}.
    /// </summary>
    public static string MakeId(IEnumerable<KeyValuePair<string, IEnumerable<string>>> sortedPins, string unitName)
    {
      var result = new System.Text.StringBuilder();
      foreach (var pin in sortedPins) {
        result.Append(pin.Key);
        result.Append("{");
        foreach (var value in pin.Value) {
          result.Append("E,");
          result.Append(unitName);
          result.Append(',');
          result.Append(unitName);
          result.Append(',');
          result.Append(value);
          result.Append(';');
        }
        // Drops the separator after the last entry. For a pin with no names the last character is
        // '{', which is kept, giving A{}.
        if (result[result.Length - 1] == ';') {
          result.Remove(result.Length - 1, 1);
        }
        result.Append("}");
      }
      return result.ToString();
    }
  }
}
