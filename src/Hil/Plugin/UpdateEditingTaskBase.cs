/*
 * Applies each injected modifier to the task's hardware object, in enumeration order; subclasses
 * only supply the modifiers.
 */
using torneTec.HostCoreServer.HWSystem.Hil.Download.Interfaces;

namespace torneTec.HostCoreServer.HWSystem.Hil.Plugin
{
	internal abstract class UpdateEditingTaskBase : HardwareObjectTaskBase
	{
		protected UpdateEditingTaskBase(System.Collections.Generic.IEnumerable<Builder.Interfaces.IModifier> modifiers)
		{
			this.modifiers = modifiers;
		}

		public override string FullName
		{
			get { return "Editing.Update"; }
		}

		public override bool Execute()
		{
			// A modifier that throws ends the loop, and the later ones do not run.
			foreach (var modifier in this.modifiers)
			{
				modifier.Modify(HWObject);
			}

			return false;
		}

		private readonly System.Collections.Generic.IEnumerable<Builder.Interfaces.IModifier> modifiers;
	}
}
