/*
 * Turns wiring text into Connection pairs. Comments are removed, lines are cut into
 * whitespace-separated tokens, and each token with exactly one ';' becomes a connection of its two
 * trimmed sides. For board wiring, the relative slot digit in each token is first rewritten as an
 * absolute slot.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace torneTec.HostCoreServer.HWSystem.Hil.Wiring
{
	public static class Parser
	{
		delegate string Modify(string original);
		static readonly Regex connectionRegex = new Regex("(?<Start>.*;)(?<Slot>[0-9])(?<End>,.*)");

		public static IList<Connection> ParseBoardWiring(string boardWiring, uint slot)
		{
			return ReadConnections(new StringReader(boardWiring),
				(s) =>
				{
					var match = connectionRegex.Match(s);
					// Slot digits count from 1: with slot 5, "A;2,3" becomes "A;6,3". A token with
					// no digit between a ';' and a comma leaves Slot empty, and Convert.ToUInt32
					// then throws FormatException.
					uint rel = Convert.ToUInt32(match.Groups["Slot"].Value) - 1;
					return String.Format("{1}{0}{2}", slot + rel, match.Groups["Start"].Value, match.Groups["End"].Value);
				});
		}

		public static IList<Connection> ParseInternalWiring(string wiring)
		{
			return ReadConnections(new StringReader(wiring), null);
		}

		static IList<Connection> ReadConnections(TextReader reader, Modify modify)
		{
			var result = new List<Connection>();
			foreach (var line in IterateConnectionsStrings(reader))
			{
				var str = line;
				if (modify != null)
				{
					str = modify(str);
				}

				var parts = str.Split(new char[] { ';' });
				// A token with no ';' or with more than one is skipped.
				if (parts.Length == 2)
				{
					result.Add(new Connection(parts[0].Trim(), parts[1].Trim()));
				}
			}
			return result;
		}

		static IEnumerable<string> IterateConnectionsStrings(TextReader reader)
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				// remove comments
				line = line.Trim();
				// Lines that start with '#' or ']' are skipped whole; elsewhere, a '#' cuts off
				// the rest of the line.
				if (System.Text.RegularExpressions.Regex.IsMatch(line, @"^[ \t]*#.*")
						|| System.Text.RegularExpressions.Regex.IsMatch(line, @"^[ \t]*]")
							|| string.IsNullOrEmpty(line))
					continue;
				int comment;
				if ((comment = line.IndexOf('#')) >= 0)
				{
					line = line.Substring(0, comment);
				}

				// remove whitespace
				string[] entries = line.Split(new char[] { ' ', '\t' });
				foreach (string e in entries)
				{
					string entry = e.Trim();
					if (string.IsNullOrEmpty(entry))
						continue;
					// only return not empty values
					yield return entry;
				}
			}
		}
	}
}
