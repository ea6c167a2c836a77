using System;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Hil.Inventory.Interfaces;

namespace torneTec.HostCoreServer.HWSystem.Hil.Hardware
{
	/// <summary>
	/// Constraint which checks if the hardware of a value allows generic hardware access.
	/// </summary>
	public struct GenericHardwareConstraint : IDataEventConstraint
	{
		/// <inheritdoc />
		public Boolean Match(IValue value)
		{
			// Values whose hardware description is not a HIL description never match, even if
			// generic access would otherwise apply.
			var description = value.HardwareDescription as IHilHardwareDescription;
			return description != null && description.GenericHardwareAccess;
		}

		/// <inheritdoc />
		public Boolean Match(IDataEventConstraint constraint)
		{
			// The struct has no fields, so any other GenericHardwareConstraint is equal and any
			// other constraint type is not.
			return Equals(constraint);
		}
	}
}
