using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.HWSystem.Frame.Plugins;
using System;
using System.Linq;

namespace torneTec.HostCoreServer.HWSystem.Hil.Plugin
{
	using torneTec.HostCoreServer.AssemblyLoad;
	using torneTec.HostCoreServer.HWSystem.Frame.Plugins;
	using torneTec.HostCoreServer.HWSystem.Hil;
	using torneTec.HostCoreServer.HWSystem.DataStorage;

	/// <summary>
	/// This tasks iterates over all channels of all components of an IO node and 
	/// assures that all their properties in the group <c>"HARDWARE\CUSTOM_POWER_SUPPLY\PS_ENABLED"</c>
	/// are able to contain the values <c>0</c> and <c>1</c>. This is specific BC DS2907.
	/// </summary>
	class DS2907ChannelTask : ITask
	{
		IIONode node;

		/// <summary>
		/// The <see cref="IIONode"/> which custom properties will be worked on.
		/// </summary>
		[ParameterAttribute("HardwareObject")]
		public IIONode Node { set { node = value; } } //"IONode node" expected by the resource manager

		#region ITask Members

		public string FullName
		{
			get { return "Init.Mounting"; }
		}
		public bool Execute()
		{
			IterateEnabledValue(node, new Action<IValue>(AddRange));
			// Always returns false, whatever ranges were set.
			return false;
		}

		#endregion

		internal static void IterateEnabledValue(IIONode node, Action<IValue> action)
		{
			// Channels of all components are scanned; channels without the property are left as
			// they are.
			foreach (var c in node.Components.SelectMany(comp => comp.Channels))
			{
				// check the range of the component values "HARDWARE\\CUSTOM_POWER_SUPPLY\\PS_ENABLED"
				// in any of the port's channels
				IValue val;
				if (c.Properties.TryGetValue(@"HARDWARE\CUSTOM_POWER_SUPPLY\PS_ENABLED", out val))
				{
					action(val);
				}
			}
		}

		/// <summary>
		/// The value must be an IDataModelValue or the cast throws; any earlier range is replaced
		/// by {0, 1}.
		/// </summary>
		static void AddRange(IValue val)
		{
			((IDataModelValue)val).ConsistentValue.Range = new ItemRange<uint>(new uint[] { 0, 1 });
		}
	}
}
