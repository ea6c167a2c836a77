/*
 * Editing update task that hands SlotModifier and then IocnetModifier, in that order, to the
 * shared base.
 */
using torneTec.HostCoreServer.HWSystem.Builder;
using torneTec.HostCoreServer.HWSystem.Builder.Interfaces;

namespace torneTec.HostCoreServer.HWSystem.Hil.Plugin
{
	internal class UpdateEditingTask : UpdateEditingTaskBase
	{
		public UpdateEditingTask()
			: base(new IModifier[]
			       	{
			       		new SlotModifier(),
			       		new IocnetModifier(),
			       	})
		{
		}
	}
}
