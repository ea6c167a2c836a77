/*
 * Turns a topology comparison into the data a download needs, plus user messages describing each
 * change. Check runs the generic comparison of the reference and new topology, limited to the
 * selected elements, and passes the resulting diff tree to the core. The core walks that tree
 * recursively. Missing boards are reported along with each of their channels. Present nodes report
 * added, missing and changed parameters, and boards additionally report per-channel and per-signal
 * changes. Channel addresses affected by missing channels, changed internal load, changed IOCNET
 * address or pin changes are collected in the returned Result, while every message goes to the
 * comparer. Parameter names are translated through resource tables chosen by the board's DS number
 * and the channel type.
 */
using System;
using System.Collections.Generic;

using torneTec.Common.MessageHandler;
using torneTec.HostCoreServer.DeviceListProvider;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Diffs;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Messages;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Traverse;
using torneTec.HostCoreServer.HWSystem.Hil.Download.Interfaces;
using torneTec.HostCoreServer.HWSystem.Hil.Inventory;
using torneTec.HostCoreServer.HWSystem.Messages;

using System.Linq;
using System.Reflection;
using System.Resources;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Download
{
	/// <summary>
	/// Checks whether a new topology is compatible with a reference topology for download.
	/// </summary>
	public class CompatibilityCheck : IDownloadCompatibilityCheck
	{
		/// <inheritdoc />
		public IResult Check(Frame.ITopology reference, Frame.ITopology newTopology,
							 ICollection<string> selectedElements, ITopologyComparer comparer)
		{
			// A null comparer becomes the shared do-nothing instance, so AddMessage can call it
			// unconditionally; messages are then discarded and only the returned Result carries
			// information.
			comparer = comparer ?? DefaultComparer.Instance;
			// Fully qualified because this class has the same simple name as the generic comparer
			// in the enclosing namespace.
			var result = new HWSystem.CompatibilityCheck.CompatibilityCheck().Compare(reference, newTopology, selectedElements);
			return core.Check(result, comparer);
		}

		/// <summary>
		/// The core keeps no per-call state, so one instance serves every Check call.
		/// </summary>
		private readonly CompatibilityCheckCore core = new CompatibilityCheckCore();

		/// <summary>
		/// Implements the core functionality of the check process 
		/// </summary>
		/// <remarks>It is splitted from the class to get testable interface</remarks>
		public class CompatibilityCheckCore
		{
			/// <summary>
			/// Passed as the last argument of AddDifference with every message, next to PARAMETER
			/// as the difference name.
			/// </summary>
			const Boolean DELAY_MESSAGE = false;
			/// <summary>
			/// Compared literally against changed channel parameter names; the first match supplies
			/// the address string recorded in the Result.
			/// </summary>
			const String IocnetAddress = "IOCNET Address";
			const String PARAMETER = "Message";

			/// <summary>
			/// Must equal the parameter name used in the diff, or internal load changes go
			/// unrecorded.
			/// </summary>
			private readonly String INTERNAL_LOAD = Hil.Inventory.Resources.DS2601.Name_INTERNAL_LOAD;

			/// <summary>
			/// Compare the old and new topology to show the changes
			/// </summary>
			/// <param name="result">result of the compare algorithm</param>
			/// <param name="comparer"></param>
			/// <returns>The download result with the missing and changed channels</returns>
			public IResult Check(IHWObjectResult result, ITopologyComparer comparer)
			{
				// A null diff yields an empty Result rather than null.
				var downloadResult = new Result();
				if (result != null)
				{
					TraverseDiff(comparer, result, downloadResult);
				}
				return downloadResult;
			}

			private void TraverseDiff(ITopologyComparer comparer, IHWObjectResult result, Result downloadResult)
			{
				// Missing nodes are not descended into; only a missing board produces output, and
				// a missing node of any other kind produces nothing.
				if (result.IsMissing)
				{
					var boardResult = result as IBoardResult;
					if (boardResult != null)
					{
						AddMessage(comparer, new BoardIsMissing(boardResult.Name, boardResult.Slot));

						foreach (var channel in boardResult.Channels)
						{
							// One warning per channel of the missing board, located by rack, unit,
							// board name, channel type and number; the address is also recorded as
							// missing, just like a missing channel within a present board.
							var message =
								String.Format(Hil.Message.MissingChannel, boardResult.RackId,
											  boardResult.UnitId, boardResult.Name, channel.ChannelType, channel.ChannelNo);

							var addressMessage = DefaultBaseMessage.Convert(new WarningMessage(message));
							AddMessage(comparer, addressMessage);
							downloadResult.AddMissingChannel(channel.Address);
						}
					}
				}
				else
				{
					// Every present node must implement IParameterResult or this cast throws; the
					// translator uses the DS number alone, with no channel type.
					CheckParameters(comparer, (IParameterResult)result, GetTranslator(result));

					var boardResult = result as IBoardResult;
					if (boardResult != null)
					{
						TraverseBoard(comparer, boardResult, downloadResult);
					}

					// Order per node is its own parameters, then its channels if it is a board,
					// then its children depth-first.
					foreach (IHWObjectResult child in result.Children)
					{
						TraverseDiff(comparer, child, downloadResult);
					}
				}
			}

			private static Func<String, String> GetTranslator(IHWObjectResult boardResult)
			{
				// An empty channel type makes both lookups in the two-argument overload match on
				// the DS-number suffix alone.
				return GetTranslator(boardResult, "");
			}

			private static void AddMessage(ITopologyComparer comparer, torneTec.Common.MessageHandler.BaseMessage message)
			{
				comparer.AddDifference(PARAMETER, message, DELAY_MESSAGE);
			}

			private void TraverseBoard(ITopologyComparer comparer, IBoardResult boardResult, Result downloadResult)
			{
				// The checks are independent, so one address can land in several Result lists, and
				// a missing channel still has its parameters and signals reported.
				foreach (var channel in boardResult.Channels)
				{
					if (channel.IsChannelMissing)
					{
						downloadResult.AddMissingChannel(channel.Address);
					}

					if (channel.Changed.Any(param => param.Name == INTERNAL_LOAD))
					{
						downloadResult.AddChannelWithChangedInternalLoad(channel.Address);
					}

					if (channel.Changed.Any(param => param.Name == IocnetAddress))
					{
						// The Value of the first changed IOCNET entry, as a string, is paired with
						// the channel address.
						downloadResult.AddChannelWithChangedAddress(
							channel.Changed.Where(param => param.Name == IocnetAddress).First().Value.ToString(),
							channel.Address);
					}

					// Chosen per channel, so a table for the DS number plus this channel type wins
					// over the board-wide table.
					var resourceManager = GetTranslator(boardResult, channel.ChannelType);
					CheckParameters(comparer, channel, resourceManager);

					foreach (var signal in channel.Signals)
					{
						// For example, missing pins A1 and B2 join to "A1, B2"; an empty
						// collection joins to an empty string and is skipped. Each signal with
						// changes adds the address again.
						var missingPins = String.Join(", ", new List<String>(signal.Missing).ToArray());
						if (!String.IsNullOrEmpty(missingPins))
						{
							downloadResult.AddPinChanged(channel.Address);
							var message = new MissingOldPins(signal.Name, missingPins);
							AddMessage(comparer, message);
						}

						var newPins = String.Join(", ", new List<String>(signal.Added).ToArray());
						if (!String.IsNullOrEmpty(newPins))
						{
							downloadResult.AddPinChanged(channel.Address);
							var message = new NewPinconnection(signal.Name, newPins);
							AddMessage(comparer, message);
						}

						// Identical pins only produce a message; nothing is recorded in the
						// Result.
						var identicalPins = String.Join(", ", new List<String>(signal.Identical).ToArray());
						if (!String.IsNullOrEmpty(identicalPins))
						{
							var message = new ConnectionIdentical(identicalPins);
							AddMessage(comparer, message);
						}
					}
				}
			}

			private static Func<String, String> GetTranslator(IHWObjectResult boardResult, String channelType)
			{
				var assembly = typeof(InventoryReader).Assembly;
				var names = assembly.GetManifestResourceNames();

				// Manifest names like "Foo.Bar.resources" become "Foo.Bar", the base name
				// ResourceManager expects.
				var baseNames = names.Where(x => x.EndsWith(".resources"))
					.Select(x => x.Substring(0, x.LastIndexOf(".resources")))
					.ToList();

				// Suffix match, first hit in manifest order: for DS number X and channel type Y, a
				// name ending "XY" is preferred, then one ending "X".
				var resource = baseNames.Where(x => x.EndsWith(boardResult.DsNumber + channelType)).FirstOrDefault() ??
							   baseNames.Where(x => x.EndsWith(boardResult.DsNumber)).FirstOrDefault();
				if (resource != null)
				{
					var manager = new ResourceManager(resource, assembly);
					// GetString returns null for an unknown key, which CheckParameters replaces
					// with the raw parameter name.
					return manager.GetString;
				}
				// With no matching table, the key is returned unchanged.
				return (x) => x;
			}

			private static void CheckParameters(ITopologyComparer comparer, IParameterResult result,
												Func<String, String> resourceManager)
			{
				// Each name is looked up as "Name_" plus the parameter name.
				foreach (Diffs.NewParameter param in result.Added)
				{
					var name = resourceManager("Name_" + param.Name) ?? param.Name;
					var message = new Messages.NewParameter(name, param.Value);
					AddMessage(comparer, message);
				}

				foreach (MissingParameter param in result.Missing)
				{
					var name = resourceManager("Name_" + param.Name) ?? param.Name;
					var message = new ParameterIsMissing(name, param.Value);
					AddMessage(comparer, message);
				}

				foreach (ChangedParameter param in result.Changed)
				{
					var name = resourceManager("Name_" + param.Name) ?? param.Name;
					var message = new ParameterChanged(name, param.Value, param.ChangedValue);
					AddMessage(comparer, message);
				}
			}

			/// <summary>
			/// Picked by overload resolution for channels; added and missing parameters are
			/// reported as in the board overload, but changed ones become info messages carrying
			/// the channel's full location.
			/// </summary>
			private static void CheckParameters(ITopologyComparer comparer, IChannelResult result,
												Func<String, String> resourceManager)
			{
				foreach (Diffs.NewParameter param in result.Added)
				{
					var name = resourceManager("Name_" + param.Name) ?? param.Name;
					var message = new Messages.NewParameter(name, param.Value);
					AddMessage(comparer, message);
				}

				foreach (MissingParameter param in result.Missing)
				{
					var name = resourceManager("Name_" + param.Name) ?? param.Name;
					var message = new ParameterIsMissing(name, param.Value);
					AddMessage(comparer, message);
				}

				foreach (ChangedParameter param in result.Changed)
				{
					var name = resourceManager("Name_" + param.Name) ?? param.Name;
					var text = string.Format(Hil.Message.ParameterChanged,
											 name, param.Value, param.ChangedValue,
											 result.RackId, result.UnitId,
											 result.BoardName, result.ChannelType, result.ChannelNo);

					var message = DefaultBaseMessage.Convert(new InfoMessage(text));
					AddMessage(comparer, message);
				}
			}
		}

		/// <summary>
		///		Empty implementation of the TopologyComparer interface
		/// </summary>
		private class DefaultComparer : ITopologyComparer
		{
			/// <summary>
			/// Created once in the static constructor and shared by every Check call that passes no
			/// comparer.
			/// </summary>
			private static readonly DefaultComparer instance;

			static DefaultComparer()
			{
				instance = new DefaultComparer();
			}

			public static DefaultComparer Instance
			{
				get { return instance; }
			}

			/// <summary>Do nothing in the default implementaton </summary>
			/// <param name="name">The name of difference, is not used.</param>
			/// <param name="parameters">The parameters, are not used.</param>
			public void AddDifference(String name, params Object[] parameters)
			{
			}

			/// <summary>Do nothing in the default implementaton </summary>
			/// <param name="elementId">Ignored in default implementation</param>
			public void CloseMatch(String elementId)
			{
			}

			/// <summary>Do nothing in the default implementaton </summary>
			/// <param name="elementId">Ignored in default implementation</param>
			public void CloseMissing(String elementId)
			{
			}

			/// <summary>Do nothing in the default implementaton </summary>
			/// <param name="elementId">Ignored in default implementation</param>
			public void OpenMatch(String elementId)
			{
			}

			/// <summary>Do nothing in the default implementaton </summary>
			/// <param name="elementId">Ignored in default implementation</param>
			public void OpenMissing(String elementId)
			{
			}
		}
	}
}
