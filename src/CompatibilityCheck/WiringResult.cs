/*
 * Holds the outcome of a signal-wiring comparison, split into identical, missing and added
 * signals. The constructor replaces any null collection with one shared empty array, so the
 * properties built by it never return null.
 */
using System.Collections.Generic;
using torneTec.HostCoreServer.HWSystem.CompatibilityCheck.Traverse;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Hil.Inventory.Interfaces;

namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck
{
	/// <inheritdoc />
	struct WiringResult
	{
		private readonly ICollection<ISignal> added;
		private readonly ICollection<ISignal> identical;
		private readonly ICollection<ISignal> missing;

		internal WiringResult(ICollection<ISignal> identical, ICollection<ISignal> missing, ICollection<ISignal> added)
		{
			this.identical = SetNonNullValue(identical);
			this.missing = SetNonNullValue(missing);
			this.added = SetNonNullValue(added);
		}

		/// <inheritdoc />
		public ICollection<ISignal> Added
		{
			get { return added; }
		}

		/// <inheritdoc />
		public ICollection<ISignal> Identical
		{
			get { return identical; }
		}

		/// <inheritdoc />
		public ICollection<ISignal> Missing
		{
			get { return missing; }
		}

		/// <summary>
		/// The fallback is a zero-length array shared by all instances, so Add or Remove through
		/// such a property throws NotSupportedException instead of altering shared state.
		/// </summary>
		private static ICollection<Frame.ISignal> SetNonNullValue(ICollection<Frame.ISignal> identical)
		{
			return identical ?? EmptySignals;
		}

		/// <summary>The empty signals</summary>
		private static readonly ICollection<ISignal> EmptySignals = new Frame.ISignal[0];
	}
}
