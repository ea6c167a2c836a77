using System;
using System.Text;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Hil.Inventory.Interfaces;

namespace torneTec.HostCoreServer.HWSystem.Hil
{
	/// <summary>
	///     Creates a channel id based on the properties of the element
	/// </summary>
	public class ChannelIdBuilder : IChannelIdBuilder
	{
		/// <summary>
		/// Creates a channel id based on the properties of the element
		/// </summary>
		/// <param name="adapter"></param>
		/// <returns>The channel id</returns>
		public String CreateChannelId(IChannelAdapter adapter)
		{
			// A null adapter yields an empty id rather than an exception.
			if (adapter == null)
			{
				return "";
			}


			var unit = adapter.Unit;
			var rack = adapter.Rack;
			var pins = adapter.Pins;

			//Format: Rack,DS-Number,W,{Pins}
			//        Rack,DS-Number,A,Unit,Default,Slot,Module-Type,Channel

			var builder = new StringBuilder(rack);
			builder.Append(',');
			builder.Append(adapter.ModulePosition.DSNumber);
			builder.Append(',');

			// An adapter with pins gets a wiring id "Rack,DS,W,{Pins}"; without pins an address id
			// such as "R1,DS2601,A,U1,Default,3,M,5".
			if (!String.IsNullOrEmpty(pins))
			{
				builder.Append("W,");
				builder.Append("{");
				builder.Append(pins);
				builder.Append("}");
			}
			else
			{
				builder.Append("A,");
				builder.Append(unit);
				builder.Append(',');
				// The literal "Default" is always written at this position of the address form.
				builder.Append("Default");
				builder.Append(',');
				builder.Append(adapter.ModulePosition.Slot);
				builder.Append(',');
				builder.Append(adapter.ModulePosition.ModuleType);
				builder.Append(',');
				builder.Append(adapter.ModulePosition.Channel);
			}

			return builder.ToString();
		}
	}
}
