/*
 * Writes connector pin comparisons to the console, walking a board result's differing channels and
 * then each channel's signals.
 */
using System;
using System.Collections.Generic;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Diffs;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Traverse;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Output
{
	public class Printer
	{
		public static void Print(IBoardResult result)
		{
			foreach (var channel in result.Channels)
			{
				Print(channel);
			}
		}

		private static void Print(IChannelResult channel)
		{
			foreach (var signal in channel.Signals)
			{
				Print(signal);
			}
		}

		public static void Print(ISignalResult signal)
		{
			// Each signal prints a heading and then three groups: identical, missing and new pins.
			// Each group is a title line followed by one pin per line, and an empty group still
			// prints its title.
			Console.WriteLine(string.Format("Connector pins for signal {0}", signal.Name));
			WriteDifferences(signal.Identical, "Identical connector pins");
			WriteDifferences(signal.Missing, "Missing connector pins");
			WriteDifferences(signal.Added, "New connector pins");
		}

		private static void WriteDifferences(IEnumerable<string> pins, string message)
		{
			Console.WriteLine(message);
			foreach (var pin in pins)
			{
				Console.WriteLine(pin);
			}
		}

		public static void Print(IParameterDiff parameter)
		{
		}
	}
}
