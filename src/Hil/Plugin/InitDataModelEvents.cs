/*
 * Keeps power supply settings read-only while the supply is disabled. Execute hooks EnabledChanged
 * onto each enabled value under the root, and hooks Created onto each channel's
 * HARDWARE\CUSTOM_POWER_SUPPLY node. Both handlers negate the enabled state and apply it to the
 * four named values beneath the affected node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer.DataModelActions;
using torneTec.HostCoreServer.HWSystem.DataStorage;
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.Hil.Plugin
{
	/// <summary>
	///     Task which registers data model events to switch the read only state of the power supply settings
	/// </summary>
	public class InitDataModelEvents : HardwareObjectTaskBase
	{
		/// <summary>
		///     Registers the data model events
		/// </summary>
		public override Boolean Execute()
		{
			var root = ((IIONode)HWObject);
			DS2907ChannelTask.IterateEnabledValue(root, AddEvents);

			var channels = root.Components.SelectMany(comp => comp.Channels);

			foreach (var channel in channels)
			{
				var powerNode = "HARDWARE\\CUSTOM_POWER_SUPPLY";
				if (channel.Properties.TryGetNode(powerNode, out INode node))
				{
					if (node is IDataModelNode dataModelNode)
					{
						// Only data model nodes expose ConsistentNode; other node kinds under this
						// path get no handler.
						dataModelNode.ConsistentNode.ActionEvent += Created;
					}
				}
			}

			return false;
		}

		[ActionAttribute(ActionTarget.ChildAdd)]
		private void Created(Object sender, DataModelActions.ActionEventArgs e)
		{
			var node = sender as IWorkingNode;
			// When a child is added, the sender's own PS_ENABLED decides the state; if that value
			// is absent, nothing changes.
			if (node != null && node.TryGetValue("PS_ENABLED", out IWorkingValue value))
			{
				// For example, PS_ENABLED false gives readOnly true, locking PS_MODEL and the
				// other listed values.
				var readOnly = !Convert.ToBoolean(value.Value);
				ChangeReadonlyState(node, readOnly);
			}
		}

		private void AddEvents(IValue arg)
		{
			var model = arg as IDataModelValue;
			if (model != null)
			{
				model.ConsistentValue.ActionEvent += EnabledChanged;
			}
		}

		[ActionAttribute(ActionTarget.ValueCheckPassed1)]
		private void EnabledChanged(Object sender, DataModelActions.ActionEventArgs e)
		{
			var element = sender as IWorkingElement;
			var actionArgs = e as DataModelActions.Level2CheckPassedActionEventArgs;
			// The parent of the changed enabled value holds the sibling settings to switch.
			if (actionArgs != null && element != null && element.Parent != null)
			{
				var readOnly = !Convert.ToBoolean(actionArgs.NewValue);
				ChangeReadonlyState(element.Parent, readOnly);
			}
		}

		private void ChangeReadonlyState(IWorkingNode parent, Boolean readOnly)
		{
			// Names match exactly and case-sensitively, and only values are changed; child nodes
			// with a listed name are ignored.
			var values = parent
				.Where(x => names.Any(y => Equals(y, x.Name)))
				.OfType<IWorkingValue>();

			foreach (var value in values)
			{
				value.ReadOnly = readOnly;
			}
		}

		/// <inheritdoc />
		public override string FullName
		{
			get { return "Init.InitModule"; }
		}

		private readonly IEnumerable<String> names = new[]
													 {
														 "PS_MODEL",
														 "PS_VOLTAGE_MAX",
														 "PS_CURRENT_MAX",
														 "PS_CONTROL_RANGE"
													 };
	}
}
